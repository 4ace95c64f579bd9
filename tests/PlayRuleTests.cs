/*
 * Checks vein forks and lock-on choice directly on the game's objects inside a game started by a
 * script. Each test's callback runs at the script's "# act" marks. Forks are probed through
 * ChooseChild and ChooseSpline, and lock-on through getNextEntity with hand-spawned cells. The
 * camera tests record state over several callbacks and assert after Run returns.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Xunit;

namespace Inject.Tests
{
    /// <summary>
    /// The rules that moving and locking on rest on, checked inside a started game.
    /// </summary>
    public class PlayRuleTests
    {
        [Fact]
        public void AtTheFirstForkTheAngleChoosesTheBranchAndTheTwinTubeTakesOver()
        {
            GameScript.Run(GameScript.StartGame + "# act\n", core =>
            {
                VeinManager veins = core.Game.VeinManager;
                VeinPart fork = veins.GetVeinPart(4);
                // Angles 0.1 and 5.5 both pick child 9 while pi picks 5, so one branch covers both
                // ends of the angle range.
                Assert.Equal(9, fork.ChooseChild(0.1f));
                Assert.Equal(9, fork.ChooseChild(5.5f));
                Assert.Equal(5, fork.ChooseChild((float)Math.PI));

                VeinPart deadEndWay = veins.GetVeinPart(5);
                // A point at the centre of part 9 hands the player over to spline 9, while a point
                // on part 5's own centre keeps 5.
                Assert.Equal(9, deadEndWay.ChooseSpline(veins.GetVeinPart(9).getCenter(0.5f), 0.5f, 0));
                Assert.Equal(5, deadEndWay.ChooseSpline(deadEndWay.getCenter(0.5f), 0.5f, 0));
            });
        }

        [Fact]
        public void LockOnPrefersImmuneCellsAheadAndCyclesPastTheCurrentTarget()
        {
            GameScript.Run(GameScript.StartGame + "# act\n", core =>
            {
                EntityManager entities = core.Game.EntityManager;
                Player player = core.Game.Player;
                Entity[] all = entities.GetEntities();
                // This cell sits at u 0.05 while the other two sit at 0.6, and the last cycling
                // step must not land on it.
                Entity behind = GameScript.SpawnAloneAhead(core, EntityType.ImmuneCell, 0.05f);
                Entity cell = all[entities.Spawn(EntityType.RedBloodCell, 0, 0.6f, player.getAngle(), true)];
                Entity immune = all[entities.Spawn(EntityType.ImmuneCell, 0, 0.6f, player.getAngle(), true)];

                // With no current target, the immune cell wins over the red cell spawned at the
                // same spot.
                Assert.Same(immune, entities.getNextEntity(player, null, -3, 3, 40.0f, 3.0f, 0.0f, 1.0f));
                // Passing the current target as the second argument steps on to the other
                // candidate.
                Assert.Same(cell, entities.getNextEntity(player, immune, -10.0f, 10.0f, 20.0f, 5.0f, 0.3f, 1.0f));
                Assert.NotSame(behind, entities.getNextEntity(player, cell, -10.0f, 10.0f, 20.0f, 5.0f, 0.3f, 1.0f));
            });
        }

        [Fact]
        public void AChangeOfTargetBlendsFromTheShoulderViewAndThePointerRestoresDepthWrites()
        {
            List<Vector3> positions = new List<Vector3>();
            List<Entity> targets = new List<Entity>();
            // The first callback spawns three cells. Space locks on and Space+Q switches target,
            // and the next two callbacks record camera position and target, the last one only a
            // zero-length hold after the other.
            GameScript.Run(GameScript.StartGame + "# act\nhold Space 0.6\nhold Space+Q 0.05\n# act\nhold Space 0\n# act\n", core =>
            {
                Player player = core.Game.Player;
                if (player.getTarget() == null)
                {
                    GameScript.SpawnAloneAhead(core, EntityType.RedBloodCell, 0.6f);
                    core.Game.EntityManager.Spawn(EntityType.RedBloodCell, 1, 0.1f, player.getAngle() + 1f, true);
                    core.Game.EntityManager.Spawn(EntityType.RedBloodCell, 0, 0.9f, player.getAngle() - 1.5f, true);
                    return;
                }
                positions.Add(core.Game.camera.Position);
                targets.Add(player.getTarget());
                // Drawing the laser pointer must leave depth writes switched on for whatever is
                // drawn after it.
                player.LaserPointerSource.Draw(false);
                Assert.True(core.GraphicsDevice.RenderState.DepthBufferWriteEnable);
            });
            Assert.NotSame(targets[0], targets[1]);
            // One frame into the new lock-on the camera has barely left the old shoulder view.
            Assert.True(Vector3.Distance(positions[0], positions[1]) < 0.2f, "camera jumped " + Vector3.Distance(positions[0], positions[1]));
        }

        [Fact]
        public void ALockMadeAndDroppedUnderTheFreeCameraLeavesTheFollowCameraWorking()
        {
            Entity target = null;
            bool bBack = false;
            // F6 toggles the free camera on, Space locks on, and F6 toggles it off again. By the
            // second callback the lock must be gone and the camera position a real number.
            GameScript.Run(GameScript.StartGame + "# act\nhold F6 0.05\nhold Space 0.1\nwait 0.05\nhold F6 0.05\nwait 0.5\n# act\n", core =>
            {
                if (target == null)
                {
                    target = GameScript.SpawnAloneAhead(core, EntityType.RedBloodCell, 0.6f);
                    return;
                }
                Assert.Null(core.Game.Player.getTarget());
                Assert.False(float.IsNaN(core.Game.camera.Position.X));
                bBack = true;
            });
            // Fails if the second callback never ran.
            Assert.True(bBack);
        }
    }
}
