using System;
using System.IO;

namespace Inject.Tests
{
    /// <summary>
    /// Runs the game as a player would: new Core().Run() on a command script, returning what the
    /// stand-in printed. A script line "# act" (a comment to the stand-in) calls the test's action
    /// with the running game, between frames.
    /// </summary>
    public static class GameScript
    {
        /// <summary>The script that skips the intro and chooses "Inject" on the menu.</summary>
        public const string StartGame = "hold Enter 0.05\nwait 0.3\nhold Enter 0.05\nwait 0.05\n";

        private class ScriptReader : StringReader
        {
            private readonly Action<Core> m_action;
            public Core Core;

            public ScriptReader(string script, Action<Core> action)
                : base(script)
            {
                m_action = action;
            }

            public override string ReadLine()
            {
                string line = base.ReadLine();
                if (line != null && line.Trim() == "# act")
                    m_action(Core);
                return line;
            }
        }

        public static string Run(string script, Action<Core> action = null)
        {
            TextReader oldIn = Console.In;
            TextWriter oldOut = Console.Out;
            StringWriter output = new StringWriter();
            ScriptReader reader = new ScriptReader(script, action);
            // The same random numbers each run, so that the same enemies spawn.
            MathHelper.Rnd = new Random(7);
            try
            {
                Console.SetIn(reader);
                Console.SetOut(output);
                using (reader.Core = new Core())
                {
                    reader.Core.Run();
                }
            }
            finally
            {
                Console.SetIn(oldIn);
                Console.SetOut(oldOut);
            }
            return output.ToString();
        }

        /// <summary>
        /// Leaves the player alone in the veins with one new enemy a little ahead of it, on the
        /// player's vein part and angle.
        /// </summary>
        public static Entity SpawnAloneAhead(Core core, EntityType eType, float u)
        {
            EntityManager entities = core.Game.EntityManager;
            Player player = core.Game.Player;
            Entity[] all = entities.GetEntities();
            for (int i = 0; i < all.Length; i++)
            {
                if (all[i] == null || all[i] == player)
                    continue;
                all[i].VeinPart.Entities.Remove(all[i]);
                foreach (EntityGroup group in entities.Groups)
                    if (group.Entities != null)
                        group.Entities.Remove(all[i]);
                all[i] = null;
            }
            return all[entities.Spawn(eType, player.getSpline(), u, player.getAngle(), true)];
        }

        /// <summary>Hits a part's valves with slime at vPos, iTimes over.</summary>
        public static void Slime(VeinManager veins, int iPart, Microsoft.Xna.Framework.Vector3 vPos, int iTimes)
        {
            for (int i = 0; i < iTimes; i++)
                veins.SlimeValve(iPart, ref vPos);
        }

        /// <summary>The screens that `show` printed, one string each.</summary>
        public static string[] Screens(string output)
        {
            return output.Split(new[] { "frame " }, StringSplitOptions.RemoveEmptyEntries);
        }
    }
}
