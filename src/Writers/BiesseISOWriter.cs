/*
 * Builds the text of a Biesse Rover program from a FabOperationList. Generate fills eleven section
 * groups for each of five stations and writes a head of [CENTROnn] blocks whose entries start as
 * twelve-character placeholders. It then appends every section and swaps each placeholder for the
 * zero-padded character offset of its section. Station 05's CONTORNATURA carries the machining:
 * for each operation in order it writes a tool change, a body chosen by the operation's runtime
 * type, and a cleanup. All block writers share the mutable _lineNum counter, stamping N{_lineNum}
 * and then adding 10. WriteSawOp also reads _previousToolName, which the operation loop sets after
 * each operation.
 */
using System;
using System.Globalization;
using System.Collections.Generic;
using System.Text;
using Rhino.Geometry;
using lornenor.DataModels;
using lornenor.ToolDataModels;

namespace lornenor.Writers
{
    /// <summary>
    /// Generates Biesse Rover Order (.mpr / ISO) code from FAB operation data.
    /// </summary>
    public class BiesseISOWriter
    {
        /// <summary>
        /// Operations are written in list order into station 05, and the list's tool names fill
        /// every UTENSILI section.
        /// </summary>
        private readonly FabOperationList _ops;
        /// <summary>
        /// Supplies the version comment of the head and the HeadConfig, NumFiles and VacuumMode
        /// values written into PARAMETRI.
        /// </summary>
        private readonly MachineProfile _profile;
        /// <summary>
        /// Stock taken from the operation list once, at construction. Its Length is also the
        /// reference for the LPY-relative Y values in surface and five-axis moves.
        /// </summary>
        private readonly MaterialDef _mat;
        /// <summary>
        /// Text placed verbatim in ATTREZZAGGIO01 only. When null or empty, that section stays
        /// empty like all the other ATTREZZAGGIO sections.
        /// </summary>
        private readonly string _attrezzaggioTemplate;
        /// <summary>
        /// Running block number shared by every writer. Each line stamped N{_lineNum} is followed
        /// by adding 10, while comment lines and :IF/:ELSE/:ENDIF lines take no number.
        /// GenerateContornatura05 sets it to 30 and later to 80, and WriteDrillOp reassigns it
        /// outright.
        /// </summary>
        private int _lineNum;
        /// <summary>
        /// Biesse name of the tool used by the operation just finished. It starts null and Generate
        /// does not clear it, so a second Generate call on the same instance first compares against
        /// the last tool of the earlier run.
        /// </summary>
        private string _previousToolName;

        /// <summary>
        /// Every number formatter uses this culture, so the decimal separator is a period whatever
        /// the machine culture is.
        /// </summary>
        static readonly CultureInfo INV = CultureInfo.InvariantCulture;

        /// <summary>
        /// Only stores references. ops is dereferenced at once for its Material, so a null ops
        /// throws here, while a null profile fails only once Generate runs.
        /// </summary>
        public BiesseISOWriter(FabOperationList ops, MachineProfile profile,
                               string attrezzaggioTemplate = null)
        {
            _ops = ops;
            _profile = profile;
            _mat = ops.Material;
            _attrezzaggioTemplate = attrezzaggioTemplate;
        }

        /// <summary>
        /// Returns the whole program as one string. All section bodies, and so every operation
        /// writer, are produced before the head is written, because each pointer needs the final
        /// position of its section.
        /// </summary>
        public string Generate()
        {
            // Build section contents for keys 01-05
            var sectionContents = new Dictionary<string, string>();
            // Tool names are joined with a bare \n, while the rest of the text uses AppendLine and
            // so Environment.NewLine. The same list goes into all five UTENSILI sections.
            string toolComment = string.Join("\n", _ops.GetToolNames());

            for (int i = 1; i <= 5; i++)
            {
                // Two-digit station suffix: 1 becomes "01", so keys run from PARAMETRI01 to
                // SEIFERT05.
                string key = i.ToString("D2");
                // The parameters do not depend on the station, so all five PARAMETRI sections hold
                // identical text.
                sectionContents["PARAMETRI" + key] = GenerateParametri();
                sectionContents["UTENSILI" + key] = toolComment;

                // Station 01 holds only the origin comment, 02 a fixed preamble, 03 and 04 the
                // same empty conditional, and 05 the full machining. GenerateContornatura05 is the
                // only call that runs the operation writers.
                switch (i)
                {
                    case 1: sectionContents["CONTORNATURA" + key] = GenerateContornatura01(); break;
                    case 2: sectionContents["CONTORNATURA" + key] = GenerateContornatura02(); break;
                    case 3: case 4: sectionContents["CONTORNATURA" + key] = GenerateContornatura0304(); break;
                    case 5: sectionContents["CONTORNATURA" + key] = GenerateContornatura05(); break;
                }

                sectionContents["FORATURA" + key] = "";
                sectionContents["TABELLEFORI" + key] = "";
                // Only station 05 gets a LABELC body, taken from the fixed text of
                // GenerateLabelC05.
                sectionContents["LABELC" + key] = (i == 5) ? GenerateLabelC05() : "";
                sectionContents["LABELF" + key] = "";
                sectionContents["CONFASSIST" + key] = "";
                sectionContents["ATTREZZAGGIO" + key] = (i == 1 && !string.IsNullOrEmpty(_attrezzaggioTemplate))
                    ? _attrezzaggioTemplate : "";
                sectionContents["CUSTOMSEZ" + key] = "";
                sectionContents["SEIFERT" + key] = "";
            }

            // Build file head
            var sb = new StringBuilder();
            // The head is a comment with the profile's version string, then five [CENTROnn]
            // blocks. Each block lists the eleven section pointers in a fixed order and is
            // followed by two blank lines.
            sb.AppendLine("[COMMENTO]");
            sb.AppendLine("; " + _profile.PpVersion);
            sb.AppendLine();

            // The twelve characters match the D12 pointer width written later. Swapping a
            // placeholder for a pointer of any other width would shift every later section, so the
            // offsets recorded in sectionOffsets would then point at the wrong place.
            const string dummy = "PLACEHOLDER_"; // 12-char placeholder, same width as the pointers

            for (int i = 1; i <= 5; i++)
            {
                string key = i.ToString("D2");
                sb.AppendLine("[CENTRO" + key + "]");
                sb.AppendLine("PARAMETRI=" + dummy);
                sb.AppendLine("UTENSILI=" + dummy);
                sb.AppendLine("LABELF=" + dummy);
                sb.AppendLine("LABELC=" + dummy);
                sb.AppendLine("FORATURA=" + dummy);
                sb.AppendLine("CONTORNATURA=" + dummy);
                sb.AppendLine("TABELLEFORI=" + dummy);
                sb.AppendLine("CONFASSIST=" + dummy);
                sb.AppendLine("ATTREZZAGGIO=" + dummy);
                sb.AppendLine("CUSTOMSEZ=" + dummy);
                sb.AppendLine("SEIFERT=" + dummy);
                sb.AppendLine();
                sb.AppendLine();
            }

            // Maps each section key to sb.Length taken just before its [KEY] line, that is, the
            // number of characters written so far, line breaks included.
            var sectionOffsets = new Dictionary<string, int>();
            // Order in which the sections are physically written. It differs from the order of the
            // pointer lines in the head, where LABELF precedes LABELC, but matching is unaffected
            // because each pointer line is found by its group name.
            string[] groupNames = { "PARAMETRI", "UTENSILI", "CONTORNATURA", "FORATURA",
                                     "TABELLEFORI", "LABELC", "LABELF", "CONFASSIST",
                                     "ATTREZZAGGIO", "CUSTOMSEZ", "SEIFERT" };
            for (int i = 1; i <= 5; i++)
            {
                string key = i.ToString("D2");
                foreach (string group in groupNames)
                {
                    string sectionKey = group + key;
                    sectionOffsets[sectionKey] = sb.Length;
                    sb.AppendLine("[" + sectionKey + "]");
                    string content = sectionContents.ContainsKey(sectionKey) ? sectionContents[sectionKey] : "";
                    // An empty section is written as its header line and the closing % line only.
                    if (!string.IsNullOrEmpty(content))
                        sb.AppendLine(content);
                    sb.AppendLine("%");
                }
            }
            // Closing marker after all 55 sections, five stations of eleven groups.
            sb.AppendLine("[]");

            // The replacements below work on this string copy, not the builder. Each Substring
            // pair rebuilds the whole text, 55 times in all.
            string isoText = sb.ToString();

            for (int i = 1; i <= 5; i++)
            {
                string key = i.ToString("D2");
                foreach (string group in groupNames)
                {
                    string sectionKey = group + key;
                    if (!sectionOffsets.ContainsKey(sectionKey)) continue;

                    // D12 zero-pads the offset to twelve digits, so an offset of 4321 becomes
                    // 000000004321.
                    string ptr = sectionOffsets[sectionKey].ToString("D12");
                    string stationHeader = "[CENTRO" + key + "]";
                    // Searching from the station's own header makes the match land in that
                    // station's block. Each group's placeholder appears once per block, and the
                    // ones in earlier stations have already been replaced.
                    int stationIdx = isoText.IndexOf(stationHeader);
                    if (stationIdx < 0) continue;

                    string dummyLine = group + "=" + dummy;
                    string ptrLine = group + "=" + ptr;
                    // The whole text group=PLACEHOLDER_ is matched, so LABELC and LABELF, whose
                    // names share a prefix, cannot be confused.
                    int lineIdx = isoText.IndexOf(dummyLine, stationIdx);
                    if (lineIdx >= 0)
                        isoText = isoText.Substring(0, lineIdx) + ptrLine + isoText.Substring(lineIdx + dummyLine.Length);
                }
            }

            return isoText;
        }

        // ══════════════════════════════════════════════════════════════════════
        //  PARAMETRI
        // ══════════════════════════════════════════════════════════════════════

        private string GenerateParametri()
        {
            // Material maps to the header as LY = Length, LX = Width and both PLPZ and LZ =
            // Thickness, each with three decimals; a Length of 600 gives LY=600.000. The other
            // keys are fixed zeros. Profile fields and the origin number use their default string
            // formatting.
            return $"N10  G71 HC={_profile.HeadConfig} LY={F3(_mat.Length)} PLPZ={F3(_mat.Thickness)} " +
                   $"PCSG=0.000 PDM=0 PUOS={_mat.OriginNumber} NFIL={_profile.NumFiles} " +
                   "BLO=0 RUO=0 PMZS=0 PMZD=0 PRUA=0 NBL=0 " +
                   $"PMBA={_profile.VacuumMode} SPIA=0 PMFI=0 ETC=0 PAMV=0 " +
                   "LZ=" + F3(_mat.Thickness) + " LX=" + F3(_mat.Width);
        }

        // ══════════════════════════════════════════════════════════════════════
        //  CONTORNATURA GENERATOR (stations 01-05)
        // ══════════════════════════════════════════════════════════════════════

        private string GenerateContornatura01()
        {
            // Station 01 carries only a comment naming the active origin taken from the material.
            return $"; ACTIVE ORIGIN = {_mat.OriginNumber}";
        }

        /// <summary>
        /// Fixed preamble for station 02 that uses no material or operation data. The only variable
        /// part is the generation time from DateTime.Now, so runs made at different seconds give
        /// different text.
        /// </summary>
        private string GenerateContornatura02()
        {
            var sb = new StringBuilder();
            sb.AppendLine("; FILE: FABGH_GENERATED");
            sb.AppendLine($"; DATE: {DateTime.Now:MM/dd/yyyy HH:mm:ss}");
            sb.AppendLine("N70 PUNI=0");
            sb.AppendLine("N10 M1 WL(PRWL)=1 WL(PRWL+1)=1 WL(PRWL+2)=5");
            sb.AppendLine("N20 M1 WL(PRWL)=2 WL(PRWL+1)=1 WL(PRWL+2)=5");
            sb.AppendLine("; PDS: disattivazione dei pulsanti di start origine");
            sb.AppendLine("N100 PDS(1)=0");
            sb.AppendLine("N110 PDS(2)=0");
            sb.AppendLine("N120 PDS(3)=0");
            sb.AppendLine("N130 PDS(4)=0");
            sb.AppendLine("N140 PSBM=0");
            sb.AppendLine("; COMANDO SU DOPPIO GRADO DI VUOTO");
            sb.AppendLine("; IMPIANTO BATTUTE FRONTALI");
            // The last line uses Append, so the section ends without a line break and Generate's
            // AppendLine supplies it.
            sb.Append("; IMPIANTO BATTUTE LATERALI");
            return sb.ToString();
        }

        /// <summary>
        /// Same content for stations 03 and 04: an empty conditional followed by a %. Generate then
        /// writes its own % line after it.
        /// </summary>
        private string GenerateContornatura0304()
        {
            var sb = new StringBuilder();
            sb.AppendLine("; TAVOLA SINISTRA");
            sb.AppendLine(":IF (__0=1)");
            sb.AppendLine(":ENDIF");
            sb.Append("%");
            return sb.ToString();
        }

        /// <summary>
        /// Station 05 program, made of a caller block, a label 100 block that tries four origins
        /// and a label 101 block holding every operation. It resets _lineNum, so numbering here
        /// does not depend on anything written before.
        /// </summary>
        private string GenerateContornatura05()
        {
            var sb = new StringBuilder();
            _lineNum = 30;
            int origin = _mat.OriginNumber;

            sb.AppendLine("; TAVOLA SINISTRA");
            // Takes numbers 30 and 40 from the counter, while the label 100 block below uses
            // literal block numbers instead.
            sb.AppendLine($"N{_lineNum} (PORD=1) L:100");
            sb.AppendLine(":IF (__0=1)");
            _lineNum += 10;
            sb.AppendLine($"N{_lineNum} L:101");
            sb.AppendLine(":ENDIF");
            sb.AppendLine("%");

            sb.AppendLine(":100");
            sb.AppendLine("; BLOCCO LAVORAZIONI DI ORDINE 1");
            sb.AppendLine("N20 L=GINFO PEX1=0");
            // Four conditional calls, numbered N30 to N60, try origins origin to origin+3 with
            // POL1 fixed at origin; OriginNumber 1 writes PORI=1 through PORI=4. Each call also
            // sets PEX1=1, the value the following :IF tests.
            for (int k = 0; k < 4; k++)
            {
                int nk = 30 + (k * 10);
                sb.AppendLine(":IF (PEX1=0)");
                sb.AppendLine($"N{nk} (PORI={origin + k}) PEX1=1 POL1={origin} L:101");
                sb.AppendLine(":ENDIF");
            }
            sb.AppendLine("%");

            sb.AppendLine(":101");
            // Operation numbering starts at N80 and from here only grows through the writers,
            // except for WriteDrillOp's reassignment.
            _lineNum = 80;

            var ops = _ops.Operations;
            for (int idx = 0; idx < ops.Count; idx++)
            {
                // Only the last operation gets the final cleanup variant. An empty list writes no
                // operation blocks, just the closing lines.
                bool isLast = (idx == ops.Count - 1);
                var op = ops[idx];

                // For each operation the order is tool change, body, then cleanup. The tool change
                // is written even when the tool matches the previous one.
                WriteToolChangeSequence(sb, op.Tool);

                // An operation of any other runtime type gets only the tool change and the cleanup
                // around an empty body.
                switch (op)
                {
                    case DrillOp drill: WriteDrillOp(sb, drill); break;
                    case SawOp saw: WriteSawOp(sb, saw); break;
                    case RouteOp route: WriteRouteOp(sb, route); break;
                    case SurfaceOp surface: WriteSurfaceOp(sb, surface); break;
                    case FiveAxisOp fiveAxis: WriteFiveAxisOp(sb, fiveAxis); break;
                }

                WriteCleanupSequence(sb, op, isLast);
                // Stored in the same Biesse-name form that WriteSawOp compares against.
                _previousToolName = op.Tool.GetBiesseToolName();
            }

            // The section ends with a blank line, a % line and a final % with no line break.
            sb.AppendLine();
            sb.AppendLine("%");
            sb.Append("%");

            return sb.ToString();
        }

        private string GenerateLabelC05()
        {
            // Fixed LABELC05 text written as is; none of it is computed from the program.
            return "101=344\n100=73";
        }

        // ══════════════════════════════════════════════════════════════════════
        //  TOOL CHANGE SEQUENCE
        // ══════════════════════════════════════════════════════════════════════

        private void WriteToolChangeSequence(StringBuilder sb, ToolDefinition tool)
        {
            // Writes six numbered lines and advances the counter by 60. Starting at 80, they are
            // N80 to N130, and the next block starts at N140.
            string toolName = tool.GetBiesseToolName();

            sb.AppendLine("; --------------------------------------------");
            sb.AppendLine(";   CAMBIO UTENSILE");
            sb.AppendLine("; --------------------------------------------");

            // PSC2 is written as 0 here and set to 1 inside the :IF when its condition holds.
            // WritePositioningBlock, WriteSawOp and WriteFiveAxisOp later branch on that machine
            // value.
            sb.AppendLine($"N{_lineNum} PAN=1 ST1=\"{toolName}\" ST2=\"NULL\" ST4=\"NULL\"  PSC2=0");
            _lineNum += 10;
            sb.AppendLine($"N{_lineNum} ST11=RDM(\"ATTREZZAGGIO\",\"TP\"+$S(PAN),\"UTE\")");
            _lineNum += 10;
            sb.AppendLine($"N{_lineNum} ST12=RDM(\"TAB_DEF\",$S(PAN),\"DeflPres\")");
            _lineNum += 10;
            sb.AppendLine($"N{_lineNum} (ST12=\"\") ST12=\"NULL\"");
            sb.AppendLine(":IF (ST1=ST11~ST4=ST12)");
            _lineNum += 10;
            sb.AppendLine($"N{_lineNum} PSC2=1");
            sb.AppendLine(":ENDIF");
            _lineNum += 10;
            sb.AppendLine($"N{_lineNum} PAN=1 ST1=\"{toolName}\" ST2=\"NULL\" ST4=\"NULL\" L=PCUA");
            _lineNum += 10;
        }

        // ══════════════════════════════════════════════════════════════════════
        //  POSITIONING BLOCK (per-tool approach moves)
        // ══════════════════════════════════════════════════════════════════════

        private void WritePositioningBlock(StringBuilder sb, ToolDefinition tool,
                                            double x, double y, double c, double b,
                                            string operationComment, bool usePANC = false)
        {
            sb.AppendLine("; ----------------------------");
            sb.AppendLine("; " + operationComment);
            sb.AppendLine("; ----------------------------");

            // Tool name, subroutine and speed all come from the tool. The spindle speed is
            // truncated to an int, so 18000.7 becomes 18000.
            string toolName = tool.GetBiesseToolName();
            string subroutine = tool.GetBiesseSubroutine();
            int speed = (int)tool.Defaults.SpindleSpeed;

            // Applies only to saw-type tools that have a biesse_rover entry. The limit and
            // fallback come from that entry and use default string formatting, while WriteSawOp
            // writes the same check with fixed values.
            if (tool.Physical.Type == ToolType.Saw && tool.Machines.ContainsKey("biesse_rover"))
            {
                var mRef = tool.Machines["biesse_rover"];
                sb.AppendLine("; FRESA COME LAMA FORZO IL RAPPORTO DIMENSIONALE");
                sb.AppendLine($"N{_lineNum} P123=RDM(\"PUNTA\",\"{toolName}\",\"DiamLenRefRatio\",-1,1)");
                _lineNum += 10;
                sb.AppendLine(":IF (RDM(\"ERR\"))");
                sb.AppendLine("; DATO NON PRESENTE");
                sb.AppendLine(":ELSE");
                sb.AppendLine($":IF (P123>{mRef.DiamLenRefRatioLimit})");
                sb.AppendLine($"N{_lineNum} RDM(\"PUNTA\",\"{toolName}\",\"DiamLenRefRatio\")={mRef.DiamLenRefRatioFallback}");
                _lineNum += 10;
                sb.AppendLine(":ENDIF");
                sb.AppendLine(":ENDIF");
            }

            // The subroutine picks the preamble. GPREPTP writes a boring block carrying C as ANC,
            // GPRELAMA5AX writes none, and any other value writes a face-0 block with G85.
            if (subroutine == "GPREPTP")
            {
                sb.AppendLine("; ----------------------------------------------------");
                sb.AppendLine("; ELECTROSPINDLE BORING");
                sb.AppendLine("; ----------------------------------------------------");
                sb.AppendLine($"N{_lineNum} ANC={F5(c)} PAN=1 UT=0 ST1=\"\" L=GPREPTP");
                _lineNum += 10;
                sb.AppendLine($"N{_lineNum} L=GSELTP ST1=\"1\"");
                _lineNum += 10;
                sb.AppendLine($"N{_lineNum} L=GALIAS");
                _lineNum += 10;
            }
            else if (subroutine != "GPRELAMA5AX")
            {
                sb.AppendLine(";------------------------------");
                sb.AppendLine("; WORK ON FACE  0");
                sb.AppendLine(";------------------------------");
                sb.AppendLine($"N{_lineNum} G85 PAN=1 UT=0 ST1=\"\"");
                _lineNum += 10;
                sb.AppendLine($"N{_lineNum} L=GSELTP ST1=\"1\"");
                _lineNum += 10;
                sb.AppendLine($"N{_lineNum} L=GALIAS");
                _lineNum += 10;
            }

            // Both branches end at x, y with the same C/B text from FormatCB. The PSC2=1 branch
            // starts the spindle while moving there; the other starts it on an X-only move, sets Z
            // and then makes the oriented move.
            sb.AppendLine(":IF (PSC2=1)");
            sb.AppendLine($"N{_lineNum} AX=X,Y,Z,C,B TRZ=0 TP=1");
            _lineNum += 10;
            sb.AppendLine($"N{_lineNum} G1 G179");
            _lineNum += 10;
            sb.AppendLine("; DEVO RUOTARE IN ALTO MENTRE MI SPOSTO");
            sb.AppendLine($"N{_lineNum} G1 G300 G380 X={F3(x)} Y={F3(y)} " + FormatCB(c, b) + $" M3 S={speed}");
            _lineNum += 10;
            sb.AppendLine(":ELSE");
            sb.AppendLine("; MOVIMENTO AL PUNTO DI LAVORO PORTANDO IN SICUREZZA");
            sb.AppendLine($"N{_lineNum} AX=X,Y,Z,C,B TRZ=0 TP=1 G1 G300 X={F3(x)} M3 S={speed} G179 FX=100 FY=100 FZ=100");
            _lineNum += 10;
            sb.AppendLine("; CALCOLO CAM IN SPINDLE POINT");
            sb.AppendLine("; ORIENTAMENTO IN MOVIMENTO");
            sb.AppendLine($"N{_lineNum} G1 G300 Z=-240.380");
            _lineNum += 10;
            sb.AppendLine($"N{_lineNum} G1 G300 G280 X={F3(x)} Y={F3(y)} " + FormatCB(c, b));
            _lineNum += 10;
            sb.AppendLine(":ENDIF");
            // Both branches are in the text, so the counter has advanced through each of them.
            // PSC2 is then cleared and G179 follows, whichever branch the machine took.
            sb.AppendLine($"N{_lineNum} PSC2=0");
            _lineNum += 10;
            sb.AppendLine($"N{_lineNum} G1 G179");
            _lineNum += 10;
            // With usePANC, C is set into the machine variable PANC and written as PANC rather
            // than a number, and B always gets five decimals.
            if (usePANC)
            {
                sb.AppendLine($"N{_lineNum} PANC={F5(c)}");
                _lineNum += 10;
            }
            // In the usePANC form the line also gets FX100 FY100. Otherwise FormatCB decides the
            // axis text, which drops C entirely when B is within 0.01 of 0.
            sb.AppendLine($"N{_lineNum} X={F3(x)} Y={F3(y)} G1 G300 G280 " + (usePANC ? "FX100 FY100 " : "") +
                         (usePANC ? "C=PANC B=" + F5(b) : FormatCB(c, b)));
            _lineNum += 10;
        }

        private void WriteRotationTranslation(StringBuilder sb, bool useDecimalPoint = true)
        {
            // Writes the PTRZ call, the translation, the rotation and G81, four numbered lines
            // that advance the counter by 40. useDecimalPoint changes only how the zeros are
            // written: 0.000 by default, or 0.0 when false, as WriteSawOp passes.
            sb.AppendLine(" ;CUFFIA NON PROGRAMMATA TESTA 5 ASSI");
            sb.AppendLine($"N{_lineNum} L=PTRZ");
            _lineNum += 10;
            string trsVal = useDecimalPoint ? "0.000" : "0.0";
            sb.AppendLine($"N{_lineNum} TRSX={trsVal} TRSY={trsVal} TRSZ=-LPZ ; DATI DELLA TRASLAZIONE");
            _lineNum += 10;
            sb.AppendLine($"N{_lineNum} ROTX={trsVal} ROTY={trsVal} ROTZ={trsVal} ; DATI DELLA ROTAZIONE ASSI");
            _lineNum += 10;
            sb.AppendLine($"N{_lineNum} G81 ; ATTIVO ROTOTRASLAZIONE");
            _lineNum += 10;
        }

        // ══════════════════════════════════════════════════════════════════════
        //  PER-OPERATION WRITERS
        // ══════════════════════════════════════════════════════════════════════

        // DRILLING (GPREPTP)
        private void WriteDrillOp(StringBuilder sb, DrillOp op)
        {
            // X and Y come from the op position. C and B are passed straight through, so FormatCB
            // decides the axis text of the approach.
            double x = op.Position.X, y = op.Position.Y;

            WritePositioningBlock(sb, op.Tool, x, y, op.CAngle, op.BAngle, "ELECTROSPINDLE BORING");
            WriteRotationTranslation(sb);

            // StartZ is both the absolute Z of the positioning line on the rototranslated plane
            // and the size of the first descent and of the final rise.
            double startZ = op.StartZ;
            sb.AppendLine($"N{_lineNum} X={F3(x)} Y={F3(y)} Z={F3(startZ)} G1 G300 ; POSIZIONE SU TERNA ROTOTRASLATA");
            _lineNum += 10;
            sb.AppendLine($"N{_lineNum} M41 ;ATTESA COMANDI ESEGUITI");
            _lineNum += 10;

            sb.AppendLine("; INIZIO GEOMETRIA DEL FORO");
            // Defaults are a step of 6.5 when there is no PeckCycle, and plunge 5.0 and retract
            // 15.0 when the tool's rates are zero or negative. The step must be positive, or the
            // loop below never reaches a positive Depth.
            double peckStep = op.PeckCycle?.StepDown ?? 6.5;
            double feed = op.Tool.Defaults.PlungeRate > 0 ? op.Tool.Defaults.PlungeRate : 5.0;
            double retract = op.Tool.Defaults.RetractRate > 0 ? op.Tool.Defaults.RetractRate : 15.0;

            // The hole is angled when |B| exceeds 0.01°. Then every Z move is paired with an X
            // move of depth·tan(B); B 30° gives tan 0.5774, so a 6.5 step moves X by 3.753.
            bool isAngled = Math.Abs(op.BAngle) > 0.01;
            double tanB = isAngled ? Math.Tan(op.BAngle * Math.PI / 180.0) : 0.0;

            // The counter is rounded down to a multiple of ten and raised by 80, so 250 becomes
            // 330. After the hole it is set to returnLine − 70, which is 260 here.
            _lineNum = ((_lineNum / 10) * 10) + 80;
            int returnLine = _lineNum;

            if (isAngled)
            {
                // The first descent covers StartZ. When angled, X moves by −StartZ·tan(B), so
                // StartZ 20 at B 30° writes XI=-11.547 ZI=-20.000.
                double xOff = -startZ * Math.Tan(op.BAngle * Math.PI / 180.0);
                double zOff = -startZ;
                sb.AppendLine($"N{_lineNum} G1 XI={F3(xOff)} ZI={F3(zOff)} F={F3(feed)}");
            }
            else
            {
                sb.AppendLine($"N{_lineNum} G1 G300 ZI={F3(-startZ)} FZ={F3(feed)}");
            }
            _lineNum += 10;

            // The first peck goes to one step depth. Each loop plunges to the depth reached at the
            // plunge feed, then backs out by it at the retract feed. With Depth 20 and step 6.5,
            // the pecks are 6.5, 13 and 19.5, and the full 20 follows after the loop.
            double depth = peckStep;
            while (depth < op.Depth)
            {
                if (isAngled)
                {
                    double xAdv = depth * tanB;
                    sb.AppendLine($"N{_lineNum} G1 XI={F3(xAdv)} ZI={F3(depth)} F={F3(feed)}");
                    _lineNum += 10;
                    sb.AppendLine($"N{_lineNum} G1 XI={F3(-xAdv)} ZI={F3(-depth)} F={F3(retract)}");
                }
                else
                {
                    sb.AppendLine($"N{_lineNum} G1 G300 ZI={F3(depth)} FZ={F3(feed)}");
                    _lineNum += 10;
                    sb.AppendLine($"N{_lineNum} G1 G300 ZI={F3(-depth)} FZ={F3(retract)}");
                }
                _lineNum += 10;
                depth += peckStep;
            }

            // With Depth 19.5 and step 6.5 the loop stops after 13, and this full-depth plunge is
            // the third one. With Depth at or below one step, this is the only plunge.
            if (isAngled)
            {
                double xFinal = op.Depth * tanB;
                sb.AppendLine($"N{_lineNum} G1 XI={F3(xFinal)} ZI={F3(op.Depth)} F={F3(feed)}");
                _lineNum += 10;
                sb.AppendLine($"N{_lineNum} G1 XI={F3(-xFinal)} ZI={F3(-op.Depth)} F={F3(retract)}");
            }
            else
            {
                sb.AppendLine($"N{_lineNum} G1 G300 ZI={F3(op.Depth)} FZ={F3(feed)}");
                _lineNum += 10;
                sb.AppendLine($"N{_lineNum} G1 G300 ZI={F3(-op.Depth)} FZ={F3(retract)}");
            }
            _lineNum += 10;

            // Undoes the first descent; when angled it writes XI=StartZ·tan(B), 11.547 in the
            // example above. Only the straight branch stops the spindle with M5 here.
            if (isAngled)
            {
                double xRet = -startZ * Math.Tan(op.BAngle * Math.PI / 180.0);
                sb.AppendLine($"N{_lineNum} G1 XI={F3(-xRet)} ZI={F3(startZ)}");
            }
            else
            {
                sb.AppendLine($"N{_lineNum} G1 G300 M5 ZI={F3(startZ)}");
            }

            sb.AppendLine(" ; SPEGNIMENTO DELL'ELETTROMANDRINO");
            sb.AppendLine(" ;USCITA DAL PIANO ROTOTRASLATO");
            _lineNum = returnLine - 70;
        }

        // SAWING (GPRELAMA5AX)
        private void WriteSawOp(StringBuilder sb, SawOp op)
        {
            // Feed defaults to 8.0 and plunge to 5.0 when the tool values are zero or negative.
            // The speed is truncated to an int.
            string toolName = op.Tool.GetBiesseToolName();
            int speed = (int)op.Tool.Defaults.SpindleSpeed;
            double feed = op.Tool.Defaults.FeedRate > 0 ? op.Tool.Defaults.FeedRate : 8.0;
            double plunge = op.Tool.Defaults.PlungeRate > 0 ? op.Tool.Defaults.PlungeRate : 5.0;

            sb.AppendLine("; ----------------------------");
            sb.AppendLine("; TAGLIO DI LAMA CON FRESA 5 ASSI O AGGREGATO A FRESARE");
            sb.AppendLine("; ----------------------------");
            sb.AppendLine("; FRESA COME LAMA FORZO IL RAPPORTO DIMENSIONALE");
            sb.AppendLine($"N{_lineNum} P123=RDM(\"PUNTA\",\"{toolName}\",\"DiamLenRefRatio\",-1,1)");
            _lineNum += 10;
            sb.AppendLine(":IF (RDM(\"ERR\"))");
            sb.AppendLine("; DATO NON PRESENTE");
            sb.AppendLine(":ELSE");
            // Same ratio check as in WritePositioningBlock, but with 99 and 5 written as fixed
            // values instead of being read from the tool.
            sb.AppendLine(":IF (P123>99)");
            sb.AppendLine($"N{_lineNum} RDM(\"PUNTA\",\"{toolName}\",\"DiamLenRefRatio\")=5");
            _lineNum += 10;
            sb.AppendLine(":ENDIF");
            sb.AppendLine(":ENDIF");
            sb.AppendLine($"N{_lineNum} PAA=1 PAY=1");
            _lineNum += 10;
            // QX and QAX are written with three decimals and QY, QZ, QAY and DDX with one. DDX
            // goes to both DDX and DDXR, and ANC is fixed at 270.00000. The GALIAS line then
            // passes PQX=QAX.
            sb.AppendLine($"N{_lineNum} PAN=1 UT=0 ST1=\"\" QX={F3(op.QX)} QY={F1(op.QY)} QZ={F1(op.QZ)} " +
                         "QAX=" + F3(op.QAX) + " QAY=" + F1(op.QAY) + " DDX=" + F1(op.DDX) + " DDY=0.0 PFAC=0 " +
                         "DDXR=" + F1(op.DDX) + " DDYR=0.0 DDZR=0.0 ANC=" + F5(270.0) + " L=GPRELAMA5AX");
            _lineNum += 10;
            sb.AppendLine($"N{_lineNum} L=GSELTP ST1=\"1\"");
            _lineNum += 10;
            sb.AppendLine($"N{_lineNum} L=GALIAS PINX=PDIG PCOX=1 PQX=QAX");
            _lineNum += 10;

            // When the same tool ran the previous operation, the PSC2 lift-and-rotate approach is
            // skipped and only the PANC move is written; it starts the spindle that the previous
            // cleanup stopped. The comparison uses the Biesse tool name, and that name is set
            // after each operation in GenerateContornatura05.
            if (_previousToolName == toolName)
            {
                sb.AppendLine($"N{_lineNum} PANC={F1(op.CAngle)}");
                _lineNum += 10;
                sb.AppendLine($"N{_lineNum} X=QAX Y=QAY G1 G300 G280 FX=100 FY=100 C=PANC B={F1(op.BAngle)} M3 S={speed}");
                _lineNum += 10;
            }
            else
            {
                sb.AppendLine(":IF (PSC2=1)");
                sb.AppendLine($"N{_lineNum} AX=X,Y,Z,C,B TRZ=0 TP=1");
                _lineNum += 10;
                sb.AppendLine($"N{_lineNum} G1 G179");
                _lineNum += 10;
                sb.AppendLine("; DEVO RUOTARE IN ALTO MENTRE MI SPOSTO");
                sb.AppendLine($"N{_lineNum} G1 G300 G380 X=QAX Y=QAY C={F1(op.CAngle)} B={F1(op.BAngle)} M3 S={speed}");
                _lineNum += 10;
                sb.AppendLine(":ELSE");
                sb.AppendLine("; MOVIMENTO AL PUNTO DI LAVORO PORTANDO IN SICUREZZA");
                sb.AppendLine($"N{_lineNum} AX=X,Y,Z,C,B TRZ=0 TP=1 G1 G300 X=QAX M3 S={speed} G179 FX=100 FY=100 FZ=100");
                _lineNum += 10;
                sb.AppendLine("; CALCOLO CAM IN SPINDLE POINT Z COSTANT");
                sb.AppendLine("; ORIENTAMENTO IN MOVIMENTO");
                // Z for the safe approach is QZ minus half the tool diameter, so QZ 50 with a
                // diameter of 200 gives Z=-50.000.
                double zAdjusted = op.QZ - (op.Tool.Physical.Diameter / 2.0);
                sb.AppendLine($"N{_lineNum} G1 G300 Z={F3(zAdjusted)}");
                _lineNum += 10;
                sb.AppendLine($"N{_lineNum} G1 G300 G280 X=QAX Y=QAY C={F1(op.CAngle)} B={F1(op.BAngle)}");
                _lineNum += 10;
                sb.AppendLine(":ENDIF");
                sb.AppendLine($"N{_lineNum} PSC2=0");
                _lineNum += 10;
                sb.AppendLine($"N{_lineNum} PANC={F1(op.CAngle)}");
                _lineNum += 10;
                sb.AppendLine($"N{_lineNum} X=QAX Y=QAY G1 G300 G280 FX=100 FY=100 C=PANC B={F1(op.BAngle)}");
                _lineNum += 10;
            }

            // Zeros are written in the 0.0 form for this operation.
            WriteRotationTranslation(sb, false);
            sb.AppendLine($"N{_lineNum} G1 G300 X=QX Y=QY Z=QZ");
            _lineNum += 10;
            sb.AppendLine($"N{_lineNum} M41 ; SINCRONIZZO COMANDI SU TP");
            _lineNum += 10;

            sb.AppendLine("; GEOMETRIA DEL TAGLIO");
            // Any B that is not within 0.01° of 90 counts as an angled cut. The Y travel is then
            // Z·cot(B). With B 45° and the fixed 34 mm first move, yInit is 34.000.
            bool isAngledCut = Math.Abs(op.BAngle - 90) > 0.01;
            // DepthPerPass is the incremental Z of each of the two cutting passes below.
            double passDepth = op.DepthPerPass;

            // The incremental moves cancel out: Y and Z travel the fixed 34 plus twice the pass
            // depth and come back by the same amounts. X goes out by DDX·PAA and back, so the head
            // ends where the cut started.
            if (isAngledCut)
            {
                double tanB = Math.Tan(op.BAngle * Math.PI / 180.0);
                // B equal to 0 gives a zero tangent; cotB is then taken as zero, as for a vertical
                // blade.
                double cotB = Math.Abs(tanB) < 1e-9 ? 0.0 : 1.0 / tanB;
                double zInit = 34.0;
                // B 60° gives cot 0.5774, so the 34 entry writes YI=19.630 ZI=34.000 and a pass of
                // 10 writes YI=5.774.
                double yInit = zInit * cotB;
                sb.AppendLine($"N{_lineNum} G1 YI={F3(yInit)} ZI={F3(zInit)} F={F1(plunge)}");
                _lineNum += 10;

                double zPass = passDepth;
                double yPass = zPass * cotB;
                sb.AppendLine($"N{_lineNum} G1 YI={F3(yPass)} ZI={F3(zPass)}");
                _lineNum += 10;
                sb.AppendLine($"N{_lineNum} G1 XI={F1(op.DDX)}*PAA F={F1(feed)}");
                _lineNum += 10;
                sb.AppendLine($"N{_lineNum} G1 YI={F3(yPass)} ZI={F3(zPass)} F={F1(plunge)}");
                _lineNum += 10;
                sb.AppendLine($"N{_lineNum} G1 XI=-{F1(op.DDX)}*PAA F={F1(feed)}");
                _lineNum += 10;
                // Returns by twice the pass depth and then by the entry, undoing both passes and
                // the 34 entry.
                sb.AppendLine($"N{_lineNum} G1 YI={F3(-yPass * 2)} ZI={F3(-zPass * 2)} F={F1(plunge)}");
                _lineNum += 10;
                sb.AppendLine($"N{_lineNum} G1 YI={F3(-yInit)} ZI={F3(-zInit)}");
            }
            else
            {
                // The vertical branch writes Z only, and its pass depths have one decimal instead
                // of the angled branch's three.
                sb.AppendLine($"N{_lineNum} G1 ZI=34.0 F={F1(plunge)}");
                _lineNum += 10;
                sb.AppendLine($"N{_lineNum} G1 ZI={F1(passDepth)}");
                _lineNum += 10;
                sb.AppendLine($"N{_lineNum} G1 XI={F1(op.DDX)}*PAA F={F1(feed)}");
                _lineNum += 10;
                sb.AppendLine($"N{_lineNum} G1 ZI={F1(passDepth)} F={F1(plunge)}");
                _lineNum += 10;
                sb.AppendLine($"N{_lineNum} G1 XI=-{F1(op.DDX)}*PAA F={F1(feed)}");
                _lineNum += 10;
                sb.AppendLine($"N{_lineNum} G1 G300 ZI=-{F1(passDepth * 2)} FZ={F1(plunge)}");
                _lineNum += 10;
                // Only this branch stops the spindle with M5 on the final rise.
                sb.AppendLine($"N{_lineNum} G1 G300 M5 ZI=-34.0");
            }

            sb.AppendLine(" ; SPEGNIMENTO DELL'ELETTROMANDRINO");
            sb.AppendLine(" ;USCITA DAL PIANO ROTOTRASLATO");
            // Advances the counter for the last numbered line, which did not add 10 itself in
            // either branch.
            _lineNum += 10;
        }

        // ROUTING
        private void WriteRouteOp(StringBuilder sb, RouteOp op)
        {
            // Feed defaults to 6.0 and plunge to 5.0 when the tool values are zero or negative.
            double feed = op.Tool.Defaults.FeedRate > 0 ? op.Tool.Defaults.FeedRate : 6.0;
            double plunge = op.Tool.Defaults.PlungeRate > 0 ? op.Tool.Defaults.PlungeRate : 5.0;

            // The approach point is the curve start shifted by the Approach deltas, or the start
            // itself without an Approach. A start of (100, 50) with deltas (−5, 0) positions at
            // X=95.000 Y=50.000.
            Point3d startPt = op.SourceCurve.PointAtStart;
            double dx = op.Approach != null ? op.Approach.DeltaX : 0;
            double dy = op.Approach != null ? op.Approach.DeltaY : 0;
            double x = startPt.X + dx;
            double y = startPt.Y + dy;

            // C and B are passed as 0, so FormatCB writes only B=0.00000.
            WritePositioningBlock(sb, op.Tool, x, y, 0.0, 0.0, "LAVORAZIONE DI FRESATURA ESEGUITA DA FRESA");
            WriteRotationTranslation(sb);

            sb.AppendLine($"N{_lineNum} G1 G300 X={F3(x)} Y={F3(y)} Z={F3(op.StartZ)}");
            _lineNum += 10;
            sb.AppendLine($"N{_lineNum} M41");
            _lineNum += 10;

            // An empty DepthPasses writes no cutting, leaving only the positioning block and the
            // closing AX line.
            for (int passIdx = 0; passIdx < op.DepthPasses.Count; passIdx++)
            {
                double passZ = op.DepthPasses[passIdx];
                // The pass depth becomes an expression on PLPZ: 5 gives (PLPZ-5.000) and −2 gives
                // (PLPZ+2.000).
                string zExpr = passZ >= 0 ? $"(PLPZ-{F3(passZ)})" : $"(PLPZ+{F3(-passZ)})";

                // G41 for Left, G42 for Right and nothing for None. The G40 on the retract line
                // cancels compensation only when it was set.
                string compStr = op.ToolCompensation == ToolCompensation.Left ? " G41"
                    : op.ToolCompensation == ToolCompensation.Right ? " G42" : "";

                // The first move undoes the approach offset and switches radius compensation on.
                sb.AppendLine($"N{_lineNum} G1 XI={F3(-dx)} YI={F3(-dy)} F={F3(plunge)}{compStr}");
                _lineNum += 10;
                sb.AppendLine($"N{_lineNum} G1 ZI={F3(-op.StartZ)}");
                _lineNum += 10;
                sb.AppendLine($"N{_lineNum} G1 ZI={zExpr}");
                _lineNum += 10;

                // Segments are relative moves replayed unchanged in every pass; CW uses G4 and CCW
                // uses G5, with the radius after R. A segment of any other type writes nothing but
                // still uses up a block number.
                foreach (var seg in op.ArcSegments)
                {
                    switch (seg.Type)
                    {
                        case ArcSegmentType.Line:
                            sb.AppendLine($"N{_lineNum} G1 XI={F3(seg.DeltaX)} YI={F3(seg.DeltaY)} F={F3(feed)}");
                            break;
                        case ArcSegmentType.CW:
                            sb.AppendLine($"N{_lineNum} G4 R{F3(seg.Radius)} XI={F3(seg.DeltaX)} YI={F3(seg.DeltaY)} F={F3(feed)}");
                            break;
                        case ArcSegmentType.CCW:
                            sb.AppendLine($"N{_lineNum} G5 R{F3(seg.Radius)} XI={F3(seg.DeltaX)} YI={F3(seg.DeltaY)} F={F3(feed)}");
                            break;
                    }
                    _lineNum += 10;
                }

                // Undoes the pass depth and then the StartZ descent, so Z is back at StartZ before
                // the retract.
                sb.AppendLine($"N{_lineNum} G1 ZI=-{zExpr} F={F3(plunge)}");
                _lineNum += 10;
                sb.AppendLine($"N{_lineNum} G1 ZI={F3(op.StartZ)}");
                _lineNum += 10;

                // With no Retract, the move repeats the approach deltas (dx, dy).
                double retractDx = op.Retract != null ? op.Retract.DeltaX : dx;
                double retractDy = op.Retract != null ? op.Retract.DeltaY : dy;
                string g40str = op.ToolCompensation != ToolCompensation.None ? " G40" : "";
                sb.AppendLine($"N{_lineNum} G1 XI={F3(retractDx)} YI={F3(retractDy)}{g40str}");
                _lineNum += 10;

                // Between passes the code leaves the rototranslated plane with G82, sets it up
                // again and repositions at the approach point. The last pass skips this, and only
                // the closing AX line follows.
                if (passIdx < op.DepthPasses.Count - 1)
                {
                    sb.AppendLine($"N{_lineNum} AX=X,Y,Z,C,B");
                    _lineNum += 10;
                    sb.AppendLine($"N{_lineNum} G82");
                    _lineNum += 10;
                    WriteRotationTranslation(sb);
                    sb.AppendLine($"N{_lineNum} G1 G300 X={F3(x)} Y={F3(y)} Z={F3(op.StartZ)}");
                    _lineNum += 10;
                    sb.AppendLine($"N{_lineNum} M41");
                    _lineNum += 10;
                }
            }

            sb.AppendLine($"N{_lineNum} AX=X,Y,Z,C,B");
            _lineNum += 10;
        }

        // SURFACE
        private void WriteSurfaceOp(StringBuilder sb, SurfaceOp op)
        {
            double plunge = op.Tool.Defaults.PlungeRate > 0 ? op.Tool.Defaults.PlungeRate : 5.0;
            // Every spiral segment uses this fixed feed of 4.8, not a value read from the tool.
            double fastFeed = 4.8;

            double x = op.StartPosition.X, y = op.StartPosition.Y, c = op.CAngle, b = op.BAngle;
            // B beyond 0.01° selects the PANC form of the final approach and lets segments carry
            // Z.
            bool isAngled = Math.Abs(b) > 0.01;

            WritePositioningBlock(sb, op.Tool, x, y, c, b, "LAVORAZIONE DI FRESATURA ESEGUITA DA FRESA", isAngled);
            WriteRotationTranslation(sb);

            // Position on rototranslated plane
            sb.AppendLine("; POSIZIONO SU PIANO ROTOTRASLATO");
            // Y is written relative to LPY as LPY minus (Length − y), so Length 600 and y 450 give
            // Y=LPY-150.000.
            sb.AppendLine($"N{_lineNum} G1 G300 X={F3(x)} Y=LPY-{F3(_mat.Length - y)} Z=14.000");
            _lineNum += 10;
            sb.AppendLine($"N{_lineNum} M41 ; SINCRONIZZO COMANDI SU TP");
            _lineNum += 10;

            // This line is numbered but holds only a ; note of the start point, and it still
            // advances the counter.
            sb.AppendLine($"N{_lineNum} ;Point X={F3(x)} Y={F3(y)} Z=-10.000");
            _lineNum += 10;
            // The entry Z moves total −2 (−22, +10, +10). Between spirals they total +2 before the
            // step and −2 after it, and the last spiral ends with +2.
            sb.AppendLine($"N{_lineNum} G1 ZI=-22.000 F={F3(plunge)}");
            _lineNum += 10;
            sb.AppendLine($"N{_lineNum} G1 ZI=10.000");
            _lineNum += 10;
            sb.AppendLine($"N{_lineNum} G1 ZI=10.000");
            _lineNum += 10;

            for (int spiralIdx = 0; spiralIdx < op.Spirals.Count; spiralIdx++)
            {
                var sp = op.Spirals[spiralIdx];
                bool isLast = (spiralIdx == op.Spirals.Count - 1);

                foreach (var seg in sp.Segments)
                {
                    string zStr = "";
                    // Z is written only on angled surfaces and only when |DeltaZ| exceeds 0.0001.
                    // X is dropped under the same threshold, but Y is always written.
                    if (isAngled && Math.Abs(seg.DeltaZ) > 0.0001)
                        zStr = " ZI=" + F3(seg.DeltaZ);

                    string xStr = Math.Abs(seg.DeltaX) > 0.0001 ? "XI=" + F3(seg.DeltaX) + " " : "";
                    sb.AppendLine($"N{_lineNum} G1 " + xStr + "YI=" + F3(seg.DeltaY) + zStr + " F=" + F3(fastFeed));
                    _lineNum += 10;
                }

                // The exit moves follow every spiral, while the entry moves are written only
                // before a following spiral.
                WriteExitArc(sb, plunge);
                if (!isLast)
                {
                    sb.AppendLine($"N{_lineNum} G1 ZI=-10.000");
                    _lineNum += 10;
                    sb.AppendLine($"N{_lineNum} G1 ZI=-10.000");
                    _lineNum += 10;
                    sb.AppendLine($"N{_lineNum} G1 ZI=22.000");
                    _lineNum += 10;
                    // The step between spirals enlarges StepOver by 0.1% in X and by 5% in Y, both
                    // negative, so StepOver 10 gives XI=-10.010 YI=-10.500.
                    double stepX = -(op.StepOver + (op.StepOver * 0.001));
                    double stepY = -(op.StepOver + (op.StepOver * 0.05));
                    sb.AppendLine($"N{_lineNum} G1 G300 XI={F3(stepX)} FX=116.324 YI={F3(stepY)} FY=116.324    ; MOVETO");
                    _lineNum += 10;
                    sb.AppendLine($"N{_lineNum} G1 ZI=-22.000");
                    _lineNum += 10;
                    sb.AppendLine($"N{_lineNum} G1 ZI=10.000");
                    _lineNum += 10;
                    sb.AppendLine($"N{_lineNum} G1 ZI=10.000");
                    _lineNum += 10;
                    WriteEntryArc(sb, plunge);
                }
                else
                {
                    sb.AppendLine($"N{_lineNum} G1 ZI=-10.000 F={F3(plunge)}");
                    _lineNum += 10;
                    sb.AppendLine($"N{_lineNum} G1 ZI=-10.000");
                    _lineNum += 10;
                    sb.AppendLine($"N{_lineNum} G1 ZI=22.000");
                    _lineNum += 10;
                }
            }

            sb.AppendLine($"N{_lineNum} AX=X,Y,Z,C,B");
            _lineNum += 10;
        }

        /// <summary>
        /// Seven fixed incremental moves that advance the counter by 70. Only the first carries a
        /// feed, and it cancels compensation with G40.
        /// </summary>
        private void WriteExitArc(StringBuilder sb, double feed)
        {
            sb.AppendLine($"N{_lineNum} G1 XI=0.248 YI=1.572 F={F3(feed)} G40"); _lineNum += 10;
            sb.AppendLine($"N{_lineNum} G1 XI=0.584 YI=1.473"); _lineNum += 10;
            sb.AppendLine($"N{_lineNum} G1 XI=0.933 YI=1.280"); _lineNum += 10;
            sb.AppendLine($"N{_lineNum} G1 XI=1.223 YI=1.007"); _lineNum += 10;
            sb.AppendLine($"N{_lineNum} G1 XI=1.436 YI=0.670"); _lineNum += 10;
            sb.AppendLine($"N{_lineNum} G1 XI=1.557 YI=0.291"); _lineNum += 10;
            sb.AppendLine($"N{_lineNum} G1 XI=0.365 YI=0.011"); _lineNum += 10;
        }

        /// <summary>
        /// Seven fixed incremental moves with no feed word, advancing the counter by 70.
        /// </summary>
        private void WriteEntryArc(StringBuilder sb, double feed)
        {
            sb.AppendLine($"N{_lineNum} G1 XI=-0.365 YI=0.011"); _lineNum += 10;
            sb.AppendLine($"N{_lineNum} G1 XI=-1.558 YI=0.290"); _lineNum += 10;
            sb.AppendLine($"N{_lineNum} G1 XI=-1.436 YI=0.669"); _lineNum += 10;
            sb.AppendLine($"N{_lineNum} G1 XI=-1.224 YI=1.006"); _lineNum += 10;
            sb.AppendLine($"N{_lineNum} G1 XI=-0.934 YI=1.280"); _lineNum += 10;
            sb.AppendLine($"N{_lineNum} G1 XI=-0.585 YI=1.472"); _lineNum += 10;
            sb.AppendLine($"N{_lineNum} G1 XI=-0.249 YI=1.572"); _lineNum += 10;
        }

        // FIVE-AXIS (toolpath playback)
        private void WriteFiveAxisOp(StringBuilder sb, FiveAxisOp op)
        {
            // Plunge defaults to 5.0 when the tool rate is zero or negative, and it is used only
            // for the ApproachStart Z move.
            double plunge = op.Tool.Defaults.PlungeRate > 0 ? op.Tool.Defaults.PlungeRate : 5.0;
            int speed = (int)op.Tool.Defaults.SpindleSpeed;

            sb.AppendLine("; ----------------------------");
            sb.AppendLine("; LAVORAZIONE DI FRESATURA ESEGUITA DA FRESA");
            sb.AppendLine("; ----------------------------");

            // The face-0 preamble and the PSC2 approach are written inline rather than through
            // WritePositioningBlock. They use InitialC and InitialB with five decimals, and only
            // the PTRZ call follows them.
            sb.AppendLine(";------------------------------");
            sb.AppendLine("; WORK ON FACE  0");
            sb.AppendLine(";------------------------------");
            sb.AppendLine($"N{_lineNum} G85 PAN=1 UT=0 ST1=\"\"");
            _lineNum += 10;
            sb.AppendLine($"N{_lineNum} L=GSELTP ST1=\"1\"");
            _lineNum += 10;
            sb.AppendLine($"N{_lineNum} L=GALIAS");
            _lineNum += 10;

            double startX = op.StartPosition.X, startY = op.StartPosition.Y;

            sb.AppendLine(":IF (PSC2=1)");
            sb.AppendLine($"N{_lineNum} AX=X,Y,Z,C,B TRZ=0 TP=1");
            _lineNum += 10;
            sb.AppendLine($"N{_lineNum} G1 G179");
            _lineNum += 10;
            sb.AppendLine("; DEVO RUOTARE IN ALTO MENTRE MI SPOSTO");
            sb.AppendLine($"N{_lineNum} G1 G300 G380 X={F3(startX)} Y={F3(startY)} C={F5(op.InitialC)} B={F5(op.InitialB)} M3 S={speed}");
            _lineNum += 10;
            sb.AppendLine(":ELSE");
            sb.AppendLine("; MOVIMENTO AL PUNTO DI LAVORO PORTANDO IN SICUREZZA");
            sb.AppendLine($"N{_lineNum} AX=X,Y,Z,C,B TRZ=0 TP=1 G1 G300 X={F3(startX)} M3 S={speed} G179 FX=100 FY=100 FZ=100");
            _lineNum += 10;
            sb.AppendLine("; CALCOLO CAM IN SPINDLE POINT");
            sb.AppendLine("; ORIENTAMENTO IN MOVIMENTO");
            sb.AppendLine($"N{_lineNum} G1 G300 Z=-240.530");
            _lineNum += 10;
            sb.AppendLine($"N{_lineNum} G1 G300 G280 X={F3(startX)} Y={F3(startY)} C={F5(op.InitialC)} B={F5(op.InitialB)}");
            _lineNum += 10;
            sb.AppendLine(":ENDIF");
            sb.AppendLine($"N{_lineNum} PSC2=0");
            _lineNum += 10;

            sb.AppendLine($"N{_lineNum} L=PTRZ");
            _lineNum += 10;

            for (int passIdx = 0; passIdx < op.Passes.Count; passIdx++)
            {
                var pass = op.Passes[passIdx];
                // Passes without points are skipped entirely; the transfer from the previous pass
                // then writes only its Z lift.
                if (pass.Points.Count == 0) continue;

                for (int pi = 0; pi < pass.Points.Count; pi++)
                {
                    var pt = pass.Points[pi];
                    // The first point's Y is written relative to LPY: Y 400 with Length 600 writes
                    // LPY-200.000, and Y 650 writes LPY+50.000. The + is added explicitly because
                    // F3 prints only a minus sign.
                    double yRel = pt.Position.Y - _mat.Length;

                    if (pi == 0)
                    {
                        // The first point is written with Z = −(LPZ − 14.000), then the optional
                        // approach moves follow. ApproachStart sets Z at the plunge feed, and
                        // ApproachMid moves to its XYZ with G28.
                        double zIntermediate = 14.0;
                        sb.AppendLine($"N{_lineNum} G1 G300 X={F3(pt.Position.X)} " +
                                     $"Y=LPY{(yRel >= 0 ? "+" : "")}{F3(yRel)} " +
                                     $"Z=-(LPZ-{F3(zIntermediate)})");
                        _lineNum += 10;
                        sb.AppendLine($"N{_lineNum} M41");
                        _lineNum += 10;

                        if (pass.ApproachStart != null)
                        {
                            sb.AppendLine($"N{_lineNum} G1 Z={F3(pass.ApproachStart.Position.Z)} F={F3(plunge)}");
                            _lineNum += 10;
                        }
                        if (pass.ApproachMid != null)
                        {
                            sb.AppendLine($"N{_lineNum} G1 X={F3(pass.ApproachMid.Position.X)} " +
                                         $"Y={F3(pass.ApproachMid.Position.Y)} " +
                                         $"Z={F3(pass.ApproachMid.Position.Z)} G28");
                            _lineNum += 10;
                        }
                    }

                    // Every point, the first included, is written with absolute X, Y and Z. The
                    // first always carries C and B, later ones only when either changed by more
                    // than 0.0001, and F only when the point has a feed.
                    var sb2 = new StringBuilder();
                    sb2.Append($"N{_lineNum} G1 X={F3(pt.Position.X)} Y={F3(pt.Position.Y)} Z={F3(pt.Position.Z)}");

                    if (pi > 0)
                    {
                        var prev = pass.Points[pi - 1];
                        if (Math.Abs(pt.CAngle - prev.CAngle) > 0.0001 || Math.Abs(pt.BAngle - prev.BAngle) > 0.0001)
                            sb2.Append(" C=" + F3(pt.CAngle) + " B=" + F3(pt.BAngle));
                    }
                    else
                    {
                        sb2.Append(" C=" + F3(pt.CAngle) + " B=" + F3(pt.BAngle));
                    }

                    if (pt.FeedRate.HasValue)
                        sb2.Append(" F=" + F3(pt.FeedRate.Value));

                    sb.AppendLine(sb2.ToString());
                    _lineNum += 10;
                }

                // Between passes the code writes Z=-10.000 and then a move at FX/FY 80 to the next
                // pass's first point with its C and B. When that pass is empty, only the lift is
                // written.
                if (passIdx < op.Passes.Count - 1)
                {
                    sb.AppendLine($"N{_lineNum} G1 Z=-10.000");
                    _lineNum += 10;
                    var nextPass = op.Passes[passIdx + 1];
                    if (nextPass.Points.Count > 0)
                    {
                        var fp = nextPass.Points[0];
                        sb.AppendLine($"N{_lineNum} G1 G300 X={F3(fp.Position.X)} FX=80 " +
                                     $"Y={F3(fp.Position.Y)} FY=80 C={F3(fp.CAngle)} B={F3(fp.BAngle)}");
                        _lineNum += 10;
                    }
                }
            }

            // Closing AX line; the last pass gets no lift of its own.
            sb.AppendLine($"N{_lineNum} AX=X,Y,Z,C,B");
            _lineNum += 10;
        }

        // CLEANUP SEQUENCE
        private void WriteCleanupSequence(StringBuilder sb, FabOperation op, bool isLast)
        {
            // The rototranslated plane is always reset with G82 first, and then one of three
            // endings is chosen.
            sb.AppendLine($"N{_lineNum} G82 ; X=X ;RESET PIANO ROTOTRASLATO");
            _lineNum += 10;

            // The contouring ending is used only for the last operation, and only when it is a
            // route, surface or five-axis op.
            bool hasContouring = isLast && (
                op.OperationType == OperationType.Route ||
                op.OperationType == OperationType.Surface ||
                op.OperationType == OperationType.FiveAxis);

            // A non-last op or a last drill gets the plain G80 and retract. A last contouring op
            // puts the M24 line before G80 and adds M5 to the retract, and a last saw or other op
            // takes the final branch.
            if (!isLast || op.OperationType == OperationType.Drill)
            {
                sb.AppendLine($"N{_lineNum} G80 ; DISATTIVO TCPM DINAMICO");
                _lineNum += 10;
                sb.AppendLine($"N{_lineNum} G1 G300 Z=PRK FX=100 FY=100 FZ=100 ");
                _lineNum += 10;
            }
            else if (hasContouring)
            {
                sb.AppendLine($"N{_lineNum} WL(PRWL)=3 WF(PRWL+1)=1 M24");
                _lineNum += 10;
                sb.AppendLine($"N{_lineNum} G80 ; DISATTIVO TCPM DINAMICO");
                _lineNum += 10;
                sb.AppendLine($"N{_lineNum} G1 G300 Z=PRK FX=100 FY=100 FZ=100 M5");
                _lineNum += 10;
            }
            else
            {
                sb.AppendLine($"N{_lineNum} G80 ; DISATTIVO TCPM DINAMICO");
                _lineNum += 10;
                sb.AppendLine($"N{_lineNum} G1 G300 Z=PRK FX=100 FY=100 FZ=100");
                _lineNum += 10;
            }

            // Non-contouring endings write the M24 rest line after the retract instead.
            if (!hasContouring)
            {
                sb.AppendLine(" ;PORTO A RIPOSO CUFFIA, ASSE Z, EVENTUALE SLITTA PNEUMATICA, SPENGO ELETTROMANDRINO");
                sb.AppendLine($"N{_lineNum} WL(PRWL)=3 WF(PRWL+1)=1 M24");
                _lineNum += 10;
            }

            sb.AppendLine(" ;RESET B IN POSIZIONE DI RIPOSO");
            if (!hasContouring)
                sb.AppendLine(";RESET C e B IN POSIZIONE DI RIPOSO");

            // Common tail for every ending: B to PRK at F=13, M24 with WL(PRWL)=1, then TP0 TRZ=0.
            sb.AppendLine($"N{_lineNum} G1 F=13 B=PRK");
            _lineNum += 10;
            sb.AppendLine($"N{_lineNum} WL(PRWL)=1 WF(PRWL+1)=0 M24");
            _lineNum += 10;
            sb.AppendLine($"N{_lineNum} TP0 TRZ=0");
            _lineNum += 10;

            // Only the contouring ending adds M211 and an AX line limited to X, Y and Z.
            if (hasContouring)
            {
                sb.AppendLine($"N{_lineNum} M211");
                _lineNum += 10;
                sb.AppendLine($"N{_lineNum} AX=X,Y,Z");
                _lineNum += 10;
            }
        }

        // FORMATTING HELPERS
        private static string F1(double v) => v.ToString("F1", INV);
        /// <summary>
        /// Fixed decimals in the invariant culture, so F3 turns 12.3456 into 12.346.
        /// </summary>
        private static string F3(double v) => v.ToString("F3", INV);
        private static string F5(double v) => v.ToString("F5", INV);
        /// <summary>
        /// Three forms depending on B. Within 0.01 of 0, only B is written, with five decimals, and
        /// C is dropped. Within 0.01 of 90, both get one decimal, otherwise five; C 45 with B 90
        /// gives C=45.0 B=90.0, and B 30 gives C=45.00000 B=30.00000.
        /// </summary>
        private static string FormatCB(double c, double b)
        {
            if (Math.Abs(b) < 0.01)
                return "B=" + F5(b);
            if (Math.Abs(b - 90) < 0.01)
                return "C=" + F1(c) + " B=" + F1(b);
            return "C=" + F5(c) + " B=" + F5(b);
        }
    }
}
