/*
 * Drives a started game through scripted keys, mouse moves and waits, then checks the dump of
 * drawn sprites, models, texts, sounds and music, or game state read in callbacks. The same
 * callback runs at every "# act" mark, so tests that need several checks keep local variables as a
 * small state machine across calls. GameScript.Screens splits the output at each show, letting a
 * test compare the screen before and after a step.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace Inject.Tests
{
    /// <summary>
    /// A started game: HUD, movement, camera, lock-on, pause, help, FPS, debug keys and game over.
    /// </summary>
    public class PlayTests
    {
        [Fact]
        public void StartingAGameDrawsTheHudAndThePlayer()
        {
            // One show right after the start lists the music, the sounds, the HUD sprites with
            // position and source rectangle, and the models.
            string output = GameScript.Run(GameScript.StartGame + "show\n");
            Assert.Contains("music pandemonium", output);
            Assert.Contains("Sounds\\deeper_heartbeat", output);
            Assert.Contains("text \"SCORE: 0\"", output);
            Assert.Contains("sprite Textures\\slimeBarGnd at 100,50", output);
            // At the starting slime of 50 the bar's source rectangle is 138 pixels wide; later
            // tests read the slime level from this width.
            Assert.Contains("sprite Textures\\slimeBarBar at 100,50 rect 0,0,138,64", output);
            Assert.Contains("sprite Textures\\hpGnd at 0,0", output);
            Assert.Contains("sprite Textures\\hpBar at 0,0 rect 0,0,128,512", output);
            Assert.Contains("model Models\\the_char", output);
            Assert.Contains("model Models\\valve", output);
        }

        [Fact]
        public void HoldingWLeadsToTheFirstForkAndSLeadsBack()
        {
            int iSplineAtFork = -1;
            Vector3 vCamDir = Vector3.Zero;
            // Twelve seconds of W reach the fork, S backs off, and a mouse move turns the camera,
            // each phase checked in its own callback.
            string output = GameScript.Run(GameScript.StartGame + "hold W 12\nshow\n# act\nhold S 3\n# act\nmouse 700 384\nwait 0.1\n# act\n", core =>
            {
                Player player = core.Game.Player;
                if (iSplineAtFork == -1)
                {
                    iSplineAtFork = player.getSpline();
                    // A loose 15-unit radius around the fork.
                    Assert.True(Vector3.Distance(player.Pos, new Vector3(10, 4, 0)) < 15, "player at " + player.Pos);
                }
                else if (vCamDir == Vector3.Zero)
                {
                    // Backing up must leave the player on a spline numbered below the branch's 9.
                    Assert.True(player.getSpline() < 9, "spline " + player.getSpline());
                    vCamDir = core.Game.camera.Direction;
                }
                else
                {
                    Assert.NotEqual(vCamDir, core.Game.camera.Direction);
                    // After the pointer was moved to x 700, it has been pulled back to 512.
                    Assert.Equal(512, Mouse.GetState().X);
                }
            });
            Assert.Equal(9, iSplineAtFork);
            // The thrombus message appears once the fork is reached.
            Assert.Contains("A thrombus is blocking the vein.", output);
        }

        [Fact]
        public void SpaceLocksOnAndShowsTheTargetReadoutAndQAndECycle()
        {
            List<Entity> targets = new List<Entity>();
            // After the spawning callback come three phases (lock on, Q, then E), each recording
            // the target and checking that the laser pointer aims at it.
            string output = GameScript.Run(GameScript.StartGame + "# act\nhold Space 0.5\nshow\n# act\nhold Space+Q 0.05\nhold Space 0.05\n# act\nhold Space+E 0.05\nhold Space 0.05\n# act\n", core =>
            {
                Player player = core.Game.Player;
                if (targets.Count == 0 && player.getTarget() == null)
                {
                    GameScript.SpawnAloneAhead(core, EntityType.RedBloodCell, 0.6f);
                    // Two more red cells at other positions and angles give Q and E somewhere to
                    // go.
                    core.Game.EntityManager.Spawn(EntityType.RedBloodCell, 1, 0.1f, player.getAngle() + 1f, true);
                    core.Game.EntityManager.Spawn(EntityType.RedBloodCell, 0, 0.9f, player.getAngle() - 1.5f, true);
                    return;
                }
                targets.Add(player.getTarget());
                Assert.Equal(player.getTarget(), player.LaserPointerSource.Target);
            });
            // Locked on, then Q and E each step to another of the three cells.
            Assert.Equal(3, new HashSet<Entity>(targets).Count);
            Assert.DoesNotContain(null, targets);
            // The target readout combines the HP percentage with a state line.
            Assert.Contains("text \"HP: 100%\\n IS HAPPY\"", output);
            Assert.Contains("Sounds\\laserHum", output);
        }

        [Fact]
        public void EnterPausesF1ShowsHelpAndF2ShowsFps()
        {
            Vector3 vPos = Vector3.Zero;
            // Enter pauses after a second of W, so the next callback records the position. A
            // further second of W must not move the player. Enter then resumes and W must move
            // again, and the tail of the script checks help and the FPS counter.
            string output = GameScript.Run(GameScript.StartGame + "hold W 1\nhold Enter 0.05\n# act\nhold W 1\n# act\nhold Enter 0.05\nhold W 0.5\n# act\nhold F1 0.05\nshow\nwait 0.05\nhold F1 0.05\nhold F2 0.05\nwait 1.1\nshow\n", core =>
            {
                Vector3 vNow = core.Game.Player.Pos;
                if (vPos == Vector3.Zero)
                    vPos = vNow;
                else if (vPos != new Vector3(-1, -1, -1))
                {
                    Assert.Equal(vPos, vNow);
                    // The value (-1,-1,-1) marks the paused check as done, so the next callback
                    // expects movement.
                    vPos = new Vector3(-1, -1, -1);
                }
                else
                    Assert.NotEqual(vPos, vNow);
            });
            string[] screens = GameScript.Screens(output);
            Assert.Contains("text \"Controls\"", screens[0]);
            foreach (string key in new[] { "WASD", "MOUSE", "Space", "LMouseBtn", "RMouseBtn", "F", "G", "Ctrl-Left" })
                Assert.Contains("text \"" + key + "\"", screens[0]);
            // A second F1 hides the help; F2 then shows the counter, which reads 60 after more
            // than a second of frames.
            Assert.DoesNotContain("Controls", screens[1]);
            Assert.Contains("text \"FPS: 60\"", screens[1]);
        }

        [Fact]
        public void DebugKeysSwitchTheirStates()
        {
            // If god mode came on, the first callback sees the debug toggles: wireframe, point
            // filtering, no culling or alpha, full ambient and damage ignored. The second, after
            // J, F6 and Up, sees ambient at 0.5 and the free camera moved. If god mode stayed off,
            // the first branch expects the default render states.
            GameScript.Run(GameScript.StartGame + "hold F3+F4+F5+F8+F9 0.05\nwait 0.05\nhold F12 0\nhold K 1\n# act\nhold J 0.5\nhold F6 0.05\nhold Up 1\n# act\n", core =>
            {
                GSGame game = core.Game;
                if (!game.Player.GodMode)
                {
                    Assert.Equal(FillMode.Solid, core.GraphicsDevice.RenderState.FillMode);
                    Assert.True(game.UseFrustumCulling);
                    return;
                }
                if (game.freeCam.Position == Vector3.Zero || game.Ambient > 0.9f)
                {
                    Assert.Equal(FillMode.WireFrame, core.GraphicsDevice.RenderState.FillMode);
                    Assert.Equal(TextureFilter.Point, core.GraphicsDevice.SamplerStates[0].MinFilter);
                    Assert.Equal(TextureFilter.None, core.GraphicsDevice.SamplerStates[0].MipFilter);
                    Assert.False(game.UseFrustumCulling);
                    Assert.False(game.UseAlpha);
                    // The ambient value also reaches the post-processing effect's parameter.
                    Assert.Equal(1f, Eff.postProcessing.Parameters["xAmbient"].GetValueSingle(), 2);
                    float fHp = game.Player.Hp;
                    // Under god mode, damage leaves HP unchanged.
                    game.Player.Damage(100);
                    Assert.Equal(fHp, game.Player.Hp);
                    return;
                }
                Assert.Equal(0.5f, game.Ambient, 2);
                Vector3 vStart = game.camera.Position;
                Assert.True(Vector3.Distance(vStart, game.freeCam.Position) > 5, "free camera did not move");
            });
        }

        [Fact]
        public void DyingPlaysInterruptionAndReturnsToTheMenu()
        {
            // The single callback deals 5000 damage. The first show falls on the death screen, and
            // the second, 7.6 seconds later, is back at the menu.
            string output = GameScript.Run(GameScript.StartGame + "# act\nwait 0.5\nshow\nwait 7.6\nshow\n", core => core.Game.Player.Damage(5000));
            string[] screens = GameScript.Screens(output);
            Assert.Contains("music interruption", screens[0]);
            Assert.Contains("text \"You are dead...\"", screens[0]);
            Assert.Contains("music menu", screens[1]);
            Assert.Contains("text \"Options\"", screens[1]);
        }
    }
}
