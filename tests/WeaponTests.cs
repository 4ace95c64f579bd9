/*
 * Exercises each player weapon against a single red blood cell spawned ahead. Space locks on, and
 * the mouse buttons or F and G fire. It checks sounds, HUD readouts, score, slime and the
 * high-score counters. Reflection reads the laser's private beam sound instance to see it start
 * and stop.
 */
using System.Reflection;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Xunit;

namespace Inject.Tests
{
    /// <summary>
    /// The laser beam, the harvester pipes, the slime gun and the homing laser in a started game,
    /// each on a red blood cell that is alone just ahead of the player.
    /// </summary>
    public class WeaponTests
    {
        /// <summary>
        /// Shared prefix: the first callback spawns the cell, then Space is held long enough to
        /// lock on.
        /// </summary>
        private const string LockOn = "# act\nhold Space 0.3\n";

        private static Entity SpawnCell(Core core)
        {
            // A red blood cell alone at u 0.6; the spawned entity is returned.
            return GameScript.SpawnAloneAhead(core, EntityType.RedBloodCell, 0.6f);
        }

        [Fact]
        public void LaserBeamMakesTheTargetSufferKillsItAndScoresACombo()
        {
            SoundEffectInstance beam = null;
            // 1.75 seconds of beam wound the cell and 2 more bring it to 0%. After 2.5 more
            // seconds of beam, a 10.5-second wait lets the combo move into the score.
            string output = GameScript.Run(GameScript.StartGame + LockOn +
                "hold Space+LeftButton 1.75\nshow\n# act\nhold Space+LeftButton 2\nhold Space 0.5\nshow\n# act\n" +
                "hold Space+LeftButton 2.5\nshow\nwait 10.5\nshow\n", core =>
            {
                FieldInfo sound = typeof(WepLaser).GetField("m_sndBeam", BindingFlags.NonPublic | BindingFlags.Instance);
                // No target yet means spawn. The first callback with a target keeps the beam sound
                // and expects it playing; the next expects it stopped and the field cleared.
                if (core.Game.Player.getTarget() == null)
                    SpawnCell(core);
                else if (beam == null)
                {
                    beam = (SoundEffectInstance)sound.GetValue(core.Game.Player.Weapon);
                    Assert.Equal(SoundState.Playing, beam.State);
                }
                else
                {
                    Assert.Equal(SoundState.Stopped, beam.State);
                    Assert.Null(sound.GetValue(core.Game.Player.Weapon));
                }
            });
            string[] screens = GameScript.Screens(output);
            Assert.Contains("Sounds\\charge", screens[0]);
            Assert.Contains("Sounds\\beam", screens[0]);
            // After the first burst, HP reads somewhere from 1 to 99 percent.
            Assert.Matches("HP: [1-9][0-9]?%", screens[0]);
            Assert.Contains("text \"HP: 0%\\n IS SUFFERING\"", screens[1]);
            Assert.Contains("Sounds\\astral_trails", screens[2]);
            // 600 fits the combo rule at slime 50 with 100 points for the one kill.
            Assert.Contains("text \"COMBOSCORE: 600\"", screens[2]);
            Assert.Contains("text \"TIME:\"", screens[2]);
            Assert.Contains("text \"SCORE: 600\"", screens[3]);
            Assert.DoesNotContain("COMBOSCORE", screens[3]);
        }

        [Fact]
        public void HarvesterPipesDrainASufferingTargetIntoSlime()
        {
            // The beam brings the cell to suffering, then the right button extends the pipes to
            // drain it.
            string output = GameScript.Run(GameScript.StartGame + LockOn +
                "hold Space+LeftButton 3.75\nhold Space 0.5\nshow\nhold Space+RightButton 1.1\n# act\nshow\nhold Space+RightButton 1.9\nwait 0.1\n# act\nshow\n", core =>
            {
                // Spawn until there is a target; before the harvest counts, the pipes must be out,
                // and afterwards exactly one harvest is recorded.
                if (core.Game.Player.getTarget() == null && core.Game.HighScore.EnemiesHarvested == 0)
                    SpawnCell(core);
                else if (core.Game.HighScore.EnemiesHarvested == 0)
                    Assert.True(core.Game.Player.PipeSource.Extended);
                else
                    Assert.Equal(1, core.Game.HighScore.EnemiesHarvested);
            });
            string[] screens = GameScript.Screens(output);
            Assert.Contains("sprite Textures\\signal at 924,300 rect 0,0,64,64", screens[0]);
            Assert.Contains("sprite Textures\\harvest", screens[0]);
            Assert.Contains("Sounds\\pling", screens[0]);
            Assert.Contains("Sounds\\drink", screens[1]);
            Assert.DoesNotContain("Sounds\\pling", screens[1]);
            // The bar grows from 138 to 185 pixels as harvested slime is added.
            Assert.Contains("sprite Textures\\slimeBarBar at 100,50 rect 0,0,185,64", screens[2]);
            Assert.DoesNotContain("IS SUFFERING", screens[2]);
        }

        [Fact]
        public void SlimeGunCountsItsShotsAndSpendsSlime()
        {
            int iShots = 0;
            // The callback only reads the shot counter after two seconds of F.
            string output = GameScript.Run(GameScript.StartGame + "hold F 2\n# act\nshow\n", core => iShots = core.Game.HighScore.MLSlimeFired);
            // About thirty shots a second over two seconds, with slack for frame timing.
            Assert.InRange(iShots, 55, 65);
            // The slime bar drops from its starting 138 pixels to 114.
            Assert.Contains("sprite Textures\\slimeBarBar at 100,50 rect 0,0,114,64", output);
        }

        [Fact]
        public void HomingLaserFiresEveryTenthSecondForSlimeAndHurtsTheTarget()
        {
            Entity target = null;
            // Two seconds of Space+G, then half a second more after the callback empties slime.
            string output = GameScript.Run(GameScript.StartGame + LockOn + "hold Space+G 2\n# act\nshow\nhold Space+G 0.5\nshow\n", core =>
            {
                if (target == null)
                {
                    target = SpawnCell(core);
                    return;
                }
                Assert.True(target.Hp < target.HpMax || target.State == EntityState.Off, "target not hit");
                // Seventeen shots at 0.5 slime each from the starting 50, checked to one decimal.
                Assert.Equal(50f - 17 * 0.5f, core.Game.Player.Slime, 1);
                // With slime at zero the later hold fires nothing, so the second screen lacks the
                // shot sound.
                core.Game.Player.Slime = 0;
            });
            string[] screens = GameScript.Screens(output);
            Assert.Contains("Sounds\\lasershot1", screens[0]);
            Assert.DoesNotContain("Sounds\\lasershot1", screens[1]);
        }
    }
}
