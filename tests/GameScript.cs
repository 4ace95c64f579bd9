using System;
using System.IO;

namespace Inject.Tests
{
    /// <summary>
    /// Runs the game as a player would: new Core().Run() on a command script, returning what the
    /// stand-in printed.
    /// </summary>
    public static class GameScript
    {
        public static string Run(string script)
        {
            Core core;
            return Run(script, out core);
        }

        public static string Run(string script, out Core core)
        {
            TextReader oldIn = Console.In;
            TextWriter oldOut = Console.Out;
            StringWriter output = new StringWriter();
            try
            {
                Console.SetIn(new StringReader(script));
                Console.SetOut(output);
                using (core = new Core())
                {
                    core.Run();
                }
            }
            finally
            {
                Console.SetIn(oldIn);
                Console.SetOut(oldOut);
            }
            return output.ToString();
        }

        /// <summary>The script that skips the intro and chooses "Inject" on the menu.</summary>
        public const string StartGame = "hold Enter 0.05\nwait 0.3\nhold Enter 0.05\nwait 0.05\n";

        /// <summary>The screens that `show` printed, one string each.</summary>
        public static string[] Screens(string output)
        {
            return output.Split(new[] { "frame " }, StringSplitOptions.RemoveEmptyEntries);
        }
    }
}
