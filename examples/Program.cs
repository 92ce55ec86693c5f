// One short example per library part: Examples.exe controls|graph|utilities [files...]
using System;

namespace Examples
{
    static class Program
    {
        /// <summary>
        /// Windows Forms needs its UI thread to run in a single-threaded apartment.
        /// </summary>
        [STAThread]
        static int Main(string[] args)
        {
            // With no arguments, which is empty and falls through to the usage message.
            string which = args.Length > 0 ? args[0] : "";
            // rest holds the arguments after the part name; Math.Max keeps its length at 0 when
            // none are given.
            string[] rest = new string[Math.Max(0, args.Length - 1)];
            if (args.Length > 1) Array.Copy(args, 1, rest, 0, rest.Length);
            switch (which)
            {
                case "utilities":
                    return Utilities.Run(rest);
                case "controls": return Controls.Run(rest);
                case "graph": return Graph.Run(rest);
                default:
                    Console.Error.WriteLine("usage: Examples.exe controls|graph|utilities [files...]");
                    return 2;
            }
        }
    }
}
