// Stand-in for RhinoCommon (Rhino's SDK): Rhino.RhinoApp, command-line output written to the console.
using System;

namespace Rhino
{
    public static class RhinoApp
    {
        public static void WriteLine(string message)
        {
            Console.WriteLine(message);
        }
    }
}
