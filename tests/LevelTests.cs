/*
 * Plays the level from a script. At each "# act" the action moves the player with Place and
 * asserts on the VeinManager, EntityManager, Player or Game state. The printed text, sprite, sound
 * and music lines are checked afterwards, split into screens at each "frame ". Most tests keep a
 * step counter in the closure to choose what each act does, so the cases must stay in the same
 * order as the acts in the script.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Xunit;

namespace Inject.Tests
{
    /// <summary>
    /// The level's jobs, each reached by placing the player on a vein part through its own
    /// public members.
    /// </summary>
    public class LevelTests
    {
        /// <summary>
        /// Spline is set first, so setU places the player along the new part.
        /// </summary>
        private static void Place(Core core, int iSpline, float u)
        {
            core.Game.Player.Spline = iSpline;
            core.Game.Player.setU(u);
        }

        /// <summary>Slime landing on the valve's own spot, as often as it takes to close it.</summary>
        [Fact]
        public void FirstObjectiveIsShownAtTheForkAndSlimingTheDeadEndValveCompletesIt()
        {
            int iStep = 0;
            // The acts run as follows. Act 0 places the player at the fork, and screens[0] then
            // shows the first objective. Act 1 moves to part 7, where 3 s of F brings screens[1].
            // Act 2 follows 5 more seconds of firing. Act 3 follows 3 s of W.
            string output = GameScript.Run(GameScript.StartGame + "# act\nwait 0.2\nshow\n# act\nhold F 3\nshow\nhold F 5\n# act\nhold W 3\n# act\n", core =>
            {
                VeinManager veins = core.Game.VeinManager;
                switch (iStep++)
                {
                    case 0:
                        Place(core, 9, 0f);
                        break;
                    case 1:
                        Assert.False(veins.IsValveClosed(0));
                        Place(core, 7, 0.4f);
                        break;
                    case 2:
                        // Closing valve 0 marks part 4's exit 5 as blocked and opens part 9's
                        // valve.
                        Assert.True(veins.IsValveClosed(0));
                        Assert.Equal(5, veins.GetVeinPart(4).BlockedExit);
                        Assert.Equal(1f, veins.GetVeinPart(9).Valves[0].Open);
                        Place(core, 9, 0.8f);
                        break;
                    case 3:
                        // The message names the part the player is on if it never moved on past
                        // part 9.
                        Assert.True(core.Game.Player.getSpline() >= 10, "stuck on " + core.Game.Player.getSpline());
                        break;
                }
            });
            string[] screens = GameScript.Screens(output);
            Assert.Contains("text \"A thrombus is blocking the vein. \\n Close the smaller vein with your slime gun(F) \\n to redirect the blood stream!\"", screens[0]);
            Assert.Matches("sprite Textures\\\\compass_(go|stay)", screens[0]);
            Assert.Contains("Sounds\\open", screens[1]);
            Assert.Contains("text \"The blood clot has been pulled away. Proceed.\"", screens[1]);
        }

        [Fact]
        public void ReachingPart13SpawnsTheImmuneWaveAndTheSpawnHolesWork()
        {
            // iBefore is 0 before the first act and -1 before the second. After that it holds the
            // immune-cell count taken at the second act.
            int iBefore = 0;
            string output = GameScript.Run(GameScript.StartGame + "# act\nwait 0.1\nshow\n# act\nwait 4\n# act\n", core =>
            {
                int iImmune = 0, iOn15 = 0;
                foreach (Entity e in core.Game.EntityManager.GetEntities())
                    if (e is ImmuneCell)
                    {
                        iImmune++;
                        if (e.getSpline() == 15)
                            iOn15++;
                    }
                if (iBefore == 0)
                {
                    iBefore = -1;
                    Place(core, 13, 0.5f);
                }
                else if (iBefore == -1)
                {
                    // Reaching part 13 placed exactly 100 immune cells on part 15.
                    Assert.Equal(100, iOn15);
                    iBefore = iImmune;
                    Place(core, 14, 0.5f);
                }
                else
                    Assert.True(iImmune > iBefore, "no immune cell from the spawn holes");
            });
            Assert.Contains("text \"RUN RUN RUN!\"", output);
        }

        [Fact]
        public void EnemiesHurtThePlayerAndReproducersSpawnSmallOnes()
        {
            string output = GameScript.Run(GameScript.StartGame + "# act\nwait 8\nshow\n# act\n", core =>
            {
                // The first act is told apart by the player's part rather than a counter. It only
                // moves the player to part 22 and returns.
                if (core.Game.Player.getSpline() != 22)
                {
                    Place(core, 22, 0.1f);
                    return;
                }
                // 8 s on part 22 is enough for enemies to cost the player hit points.
                Assert.True(core.Game.Player.Hp < core.Game.Player.HpMax, "not hurt");
                int iSmall = 0;
                foreach (Entity e in core.Game.EntityManager.GetEntities())
                    if (e is Inject.Entities.SmallReproducer)
                        iSmall++;
                // At least one and at most 15 small reproducers must exist after those 8 s.
                Assert.InRange(iSmall, 1, 15);
            });
            Assert.Contains("sprite Textures\\blood", output);
            Assert.DoesNotContain("rect 0,0,128,512", output);
        }

        [Fact]
        public void SecondObjectiveOpensTheHeartWhenBothSideVeinsAreSlimed()
        {
            int iStep = 0;
            // screens[0] comes from the show after the third act, at part 31. Screens 1 to 4 come
            // from the four 2 s bursts of F on part 49.
            string output = GameScript.Run(GameScript.StartGame + "hold F12 0\n# act\nwait 8\n# act\nwait 8\n# act\nwait 0.2\nshow\n# act\nhold F 8\n# act\nhold F 2\nshow\nhold F 2\nshow\nhold F 2\nshow\nhold F 2\nshow\n# act\n", core =>
            {
                VeinManager veins = core.Game.VeinManager;
                switch (iStep++)
                {
                    case 0:
                        // The first objective must be done before the second one can start.
                        Place(core, 9, 0f);
                        break;
                    case 1:
                        // 1001 hits on part 7's valve complete the first objective.
                        GameScript.Slime(core.Game.VeinManager, 7, core.Game.VeinManager.GetVeinPart(7).Valves[0].Pos, 1001);
                        break;
                    case 2:
                        // Its messages have faded, which frees the objective texts' slots.
                        Place(core, 31, 0f);
                        break;
                    case 3:
                        Assert.Equal(0f, veins.GetVeinPart(31).Valves[0].Open);
                        Place(core, 46, 0.4f);
                        break;
                    case 4:
                        Assert.True(veins.IsValveClosed(1));
                        // Part 46's valve alone leaves the heart's valve shut.
                        Assert.Equal(0f, veins.GetVeinPart(31).Valves[0].Open);
                        Place(core, 49, 0.4f);
                        break;
                    case 5:
                        Assert.True(veins.IsValveClosed(2));
                        Assert.Equal(1f, veins.GetVeinPart(31).Valves[0].Open);
                        break;
                }
            });
            string[] screens = GameScript.Screens(output);
            Assert.Contains("text \"You're very close to the heart now!\\nClose the two smaller veins to open the path!\"", screens[0]);
            // The four screens are joined because the text may appear after any of the four
            // bursts.
            Assert.Contains("text \"The path is open. Now finish the job and blow up the heart!\"", string.Join("", screens, 1, 4));
        }

        [Fact]
        public void TheBossWakesOnPart35AndItsDeathSendsThePlayerRunning()
        {
            int iStep = 0;
            string output = GameScript.Run(GameScript.StartGame + "hold F12 0\n# act\nwait 1\nshow\nwait 15\nshow\n# act\nwait 0.5\nshow\n", core =>
            {
                if (iStep++ == 0)
                {
                    Place(core, 35, 0.5f);
                    return;
                }
                // More than 15 s have come off 320 during the waits since the boss woke.
                Assert.True(core.Game.BombTimer < 320 - 15);
                foreach (Entity e in core.Game.EntityManager.GetEntities())
                    if (e is Inject.Entities.MirrorImage)
                        e.Damage(1000);
            });
            string[] screens = GameScript.Screens(output);
            Assert.Contains("music boss01", screens[0]);
            Assert.Contains("text \"You've got company. Somebody tries to steal your fame. \\n Kill him and get the hell out of here!\"", screens[0]);
            Assert.Contains("text \"Time until detonation:\"", screens[0]);
            // 320 s is 5:20, so after about 1 s the display reads 5:19 or 5:18 with milliseconds.
            Assert.Matches("text \"5:1[89]\\.[0-9]{3}\"", screens[0]);
            Assert.Matches("model Models\\\\the_char x[2-9]", screens[0]);
            Assert.Contains("Sounds\\lasershot1", screens[1]);
            Assert.Contains("text \"RUN RUN RUN!\"", screens[2]);
            Assert.Matches("sprite Textures\\\\compass_(go|stay)", screens[2]);
        }

        [Fact]
        public void TheBombEndsTheGameWhenItsCountdownRunsOut()
        {
            int iStep = 0;
            string output = GameScript.Run(GameScript.StartGame + "hold F12 0\n# act\nwait 0.5\n# act\nwait 1\nshow\n", core =>
            {
                // The first act places the player on part 35. The second shortens BombTimer to 0.5
                // s, which the following 1 s wait outlasts.
                if (iStep++ == 0)
                    Place(core, 35, 0.5f);
                else
                    core.Game.BombTimer = 0.5f;
            });
            Assert.Contains("music interruption", output);
            Assert.Contains("text \"You are dead...\"", output);
        }

        [Fact]
        public void ReachingPart40ShowsTheHighScorePageAndEnterOpensTheCredits()
        {
            // The single act places the player on part 40. screens[0] is the high score page 0.5 s
            // later, and screens[1] follows one press of Enter.
            string output = GameScript.Run(GameScript.StartGame + "# act\nwait 0.5\nshow\nhold Enter 0.05\nwait 0.1\nshow\n", core => Place(core, 40, 0.2f));
            string[] screens = GameScript.Screens(output);
            Assert.Contains("music victory", screens[0]);
            foreach (string line in new[] { "Level Complete!", "Blood Cells Killed:", "Enemies killed:", "Enemies harvested:", "Distance Traveled:", "Time played:", "Slime shot:", "Final Score:", "Grade:", "[Press enter to continue]" })
                Assert.Contains("text \"" + line + "\"", screens[0]);
            // With this fixed script the score lands above 60000 and below the Excellent
            // threshold.
            Assert.Contains("text \"Good\"", screens[0]);
            Assert.Contains("text \"Programming, Models and Idea\"", screens[1]);
        }
    }
}
