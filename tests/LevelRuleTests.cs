/*
 * Each test skips the menu, then at "# act" points drives the VeinManager and Player directly. It
 * then checks valve state, the objective texts printed in each screen, or a ray's hit distance.
 */
using Microsoft.Xna.Framework;
using Xunit;

namespace Inject.Tests
{
    /// <summary>
    /// The rules the level rests on: slime valves, objective activation and completion.
    /// </summary>
    public class LevelRuleTests
    {
        [Fact]
        public void SlimeValvesCloseAfterAThousandHitsAndOpenTheirPartnerOnlyWhenBothSourcesAreShut()
        {
            GameScript.Run(GameScript.StartGame + "# act\n", core =>
            {
                VeinManager veins = core.Game.VeinManager;
                // Part 46's valve is the one IsValveClosed(1) reports on, and its father's
                // BlockedExit records the part.
                Valve valve = veins.GetVeinPart(46).Valves[0];
                // Slime more than 2 units past the valve does not reach it.
                GameScript.Slime(veins, 46, valve.Pos + valve.Normal * 3, 1100);
                Assert.Equal(1f, valve.Open);

                GameScript.Slime(veins, 46, valve.Pos, 999);
                Assert.False(veins.IsValveClosed(1));
                // Slime 5 units behind the valve still counts, unlike slime 3 units in front.
                // These two hits bring the total to 1001 and close it.
                GameScript.Slime(veins, 46, valve.Pos - valve.Normal * 5, 2);
                Assert.True(veins.IsValveClosed(1));
                Assert.Equal(46, veins.GetVeinPart(46).getFather().BlockedExit);
                // The heart's door waits for the other side vein too.
                Assert.Equal(0f, veins.GetVeinPart(31).Valves[0].Open);

                // Only after part 49's valve also closes does part 31's valve go to 1.
                GameScript.Slime(veins, 49, veins.GetVeinPart(49).Valves[0].Pos, 1001);
                Assert.True(veins.IsValveClosed(2));
                Assert.Equal(1f, veins.GetVeinPart(31).Valves[0].Open);
            });
        }

        [Fact]
        public void ObjectivesActivateInOrderWithinTheirRangeAndCompleteOnTheirValves()
        {
            int iStep = 0;
            // Each act is followed by 0.1 s and a show, so screens[i] is the screen after act i.
            string output = GameScript.Run(GameScript.StartGame + "# act\nwait 0.1\nshow\n# act\nwait 0.1\nshow\n# act\nwait 0.1\nshow\n", core =>
            {
                Player player = core.Game.Player;
                switch (iStep++)
                {
                    case 0:
                        // The second objective's start is skipped while the first is not done.
                        player.Spline = 31;
                        player.setU(0f);
                        break;
                    case 1:
                        // Over 30 units from the start at part 9, u 0: past the range of 200 squared units.
                        player.Spline = 10;
                        player.setU(0.6f);
                        break;
                    case 2:
                        // Part 9 at u 0.2 is inside the range. Closing part 7's valve in the same
                        // act lets the screen show both the objective and its completion.
                        player.Spline = 9;
                        player.setU(0.2f);
                        GameScript.Slime(core.Game.VeinManager, 7, core.Game.VeinManager.GetVeinPart(7).Valves[0].Pos, 1001);
                        break;
                }
            });
            string[] screens = GameScript.Screens(output);
            Assert.DoesNotContain("close to the heart", screens[0]);
            Assert.DoesNotContain("thrombus", screens[1]);
            Assert.Contains("thrombus", screens[2]);
            Assert.Contains("The blood clot has been pulled away. Proceed.", screens[2]);
        }

        [Fact]
        public void AClosedValveStopsARayBeforeTheWallBehindIt()
        {
            GameScript.Run(GameScript.StartGame + "# act\n", core =>
            {
                VeinPart part = core.Game.VeinManager.GetVeinPart(46);
                Valve valve = part.Valves[0];
                Vector3 vStart = part.getCenter(0.8f);
                Vector3 vWall = part.GetExactSplinePosition(0.97f, 0.5f);
                // Doubling the vector toward the wall near u 0.97 makes the segment reach past the
                // wall, past part 46's valve.
                Vector3 vEnd = vStart + (vWall - vStart) * 2;
                int iNum;
                // The two arrays of 10 take the hits found along the recursive walk, and iNum
                // receives how many there were.
                float fDist = part.TestHitDistanceRecursive(ref vStart, ref vEnd, 0.8f, new int[10], new float[10], out iNum, false, false, null);
                Vector3 vOnValve = MathHelper.lineHitsPlane(vStart, vEnd, valve.Normal, valve.Pos).Value;
                // The distance returned equals the distance to where the segment meets the valve's
                // plane, so the valve stops the ray before the wall.
                Assert.Equal(Vector3.Distance(vStart, vOnValve), fDist, 3);
            });
        }
    }
}
