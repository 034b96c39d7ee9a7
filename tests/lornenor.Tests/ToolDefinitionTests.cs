/*
 * Loads tool definitions from the JSON files in the shipped Tools folder and checks what they
 * carry: physical data, defaults, per-machine tool numbers and the Biesse subroutine chosen for
 * each tool. It also checks that Clone copies the nested objects and that a truncated file fails
 * with an exception naming its path.
 */
using System;
using System.IO;
using System.Linq;
using lornenor.DataModels;
using lornenor.ToolDataModels;
using Xunit;

namespace lornenor.Tests
{
    /// <summary>
    /// The Tool Loader job behind the licence check: the shipped library, one file, a bad file.
    /// </summary>
    public class ToolDefinitionTests
    {
        [Fact]
        public void LoadsTheShippedLibraryAndOneFile()
        {
            var tools = ToolDefinition.LoadFromDirectory(TestPart.ToolsFolder);
            // Assert.Equal on sequences checks both count and order, so the library must hold
            // exactly these three tools in this order; tools[0] and tools[1] below rely on it.
            Assert.Equal(new[] { "DRILL_8", "ENDMILL_10", "SAW_300" }, tools.Select(t => t.ToolId));

            var saw = ToolDefinition.LoadFromFile(Path.Combine(TestPart.ToolsFolder, "saw.json"));
            Assert.Equal(ToolType.Saw, saw.Physical.Type);
            Assert.Equal(300.0, saw.Physical.Diameter);
            Assert.Equal(3, saw.Machines["kuka_kr210"].ToolNumber);
            Assert.Equal("GPRELAMA5AX", saw.GetBiesseSubroutine());
            Assert.Equal("GPREPTP", tools[0].GetBiesseSubroutine());
            Assert.Equal(10.0, tools[1].Physical.Diameter);
            Assert.Equal(0.5, tools[1].Defaults.StepOver);
        }

        [Fact]
        public void CloneIsDeep()
        {
            var tool = ToolDefinition.LoadFromFile(Path.Combine(TestPart.ToolsFolder, "endmill.json"));
            // Each change below reaches into a nested object or a dictionary entry; if Clone
            // shared them, the original would change too.
            var copy = (ToolDefinition)tool.Clone();
            copy.Physical.Diameter = 1;
            copy.Defaults.StepDown = 1;
            copy.Machines["kuka_kr210"].ToolNumber = 9;
            Assert.Equal(10.0, tool.Physical.Diameter);
            Assert.Equal(5.0, tool.Defaults.StepDown);
            Assert.Equal(2, tool.Machines["kuka_kr210"].ToolNumber);
        }

        [Fact]
        public void MalformedFileThrowsNamingTheFile()
        {
            string path = Path.Combine(Path.GetTempPath(), "broken-tool-" + Guid.NewGuid() + ".json");
            // The JSON stops after a property name and its colon, so parsing has to fail.
            File.WriteAllText(path, "{ \"ToolId\": \"X\", \"Physical\": { \"Diameter\": ");
            try
            {
                var ex = Assert.ThrowsAny<Exception>(() => ToolDefinition.LoadFromFile(path));
                Assert.Contains(path, ex.Message);
            }
            finally { File.Delete(path); }
        }
    }
}
