/*
 * Runs one component of the plug-in outside Grasshopper. Arguments after the name go in as
 * strings, each at branch {0} and index 0 of the next input. The process returns 2 when no name is
 * given or nothing matches, and 0 once it has solved and printed.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;

namespace Runner
{
    /// <summary>
    /// Does Grasshopper's part: loads the plug-in assembly, creates the component named on the
    /// command line (by name or nickname), puts the other arguments on its inputs in order, solves
    /// it once and prints its runtime messages and outputs.
    /// Usage: Runner.exe "Component name" [input0 input1 ...]
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length == 0)
            {
                Console.WriteLine("Usage: Runner.exe \"Component name\" [inputs...]");
                return 2;
            }
            string pluginPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "lornenor.dll");
            var componentTypes = Assembly.LoadFrom(pluginPath).GetTypes()
                .Where(t => typeof(GH_Component).IsAssignableFrom(t) && !t.IsAbstract).ToList();
            // Components are created in type order until one matches. A type without a public
            // parameterless constructor makes CreateInstance throw.
            var component = componentTypes
                .Select(t => (GH_Component)Activator.CreateInstance(t))
                .FirstOrDefault(c => c.Name == args[0] || c.NickName == args[0]);
            if (component == null)
            {
                Console.WriteLine($"No component named '{args[0]}'. Components:");
                foreach (var t in componentTypes)
                {
                    var c = (GH_Component)Activator.CreateInstance(t);
                    Console.WriteLine($"  {c.Name} ({c.NickName})");
                }
                return 2;
            }

            // Extra arguments are dropped. For example, with two inputs and args {name, a, b, c},
            // i runs 1 to 2 and "c" is ignored. Inputs left without an argument get no data.
            for (int i = 1; i < args.Length && i - 1 < component.Params.Input.Count; i++)
                component.Params.Input[i - 1].AddVolatileData(new GH_Path(0), 0, args[i]);

            component.ComputeData();

            Console.WriteLine($"{component.Name} ({component.NickName})");
            // Messages are grouped by level, in the enum's value order.
            foreach (GH_RuntimeMessageLevel level in Enum.GetValues(typeof(GH_RuntimeMessageLevel)))
                foreach (string message in component.RuntimeMessages(level))
                    Console.WriteLine($"{level}: {message}");
            foreach (var output in component.Params.Output)
            {
                var data = output.VolatileData;
                Console.WriteLine($"{output.Name}: {data.DataCount} item(s)");
                // Paths come back in ascending order, so branches print sorted.
                foreach (var path in data.Paths)
                    foreach (var item in data.get_Branch(path))
                        Console.WriteLine($"  {path} {item}");
            }
            return 0;
        }
    }
}
