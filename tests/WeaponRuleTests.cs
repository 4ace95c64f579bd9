using Microsoft.Xna.Framework;
using Xunit;

namespace Inject.Tests
{
    /// <summary>
    /// The rules under the weapons: combo scoring, charge and fire timing, and the slime cost.
    /// </summary>
    public class WeaponRuleTests
    {
        /// <summary>Counts what Weapon.Update asks of it.</summary>
        private class CountingWeapon : Weapon
        {
            public int Charges, Fires, Holds;

            public CountingWeapon(Core core, Entity owner) : base(core, owner, 0.125f, 0.5f, 0f, 0f, 0f) { }

            public override void Fire(GameTime gameTime) { Fires++; }
            public override void Charge(float fTime) { Charges++; }
            public override void HoldFire() { Holds++; }
            public override void Draw(GameTime gameTime) { }
            public override void ImproveFiringRate() { }
            public override void ImproveDamage() { }
            public override void ImproveSpecial() { }
            public override void CleanUp() { }
        }

        [Fact]
        public void KillsInOneComboMultiplyAndTheClockMovesTheComboIntoTheScore()
        {
            string output = GameScript.Run(GameScript.StartGame + "# act\nwait 0.05\nshow\nwait 9.9\nshow\nwait 0.7\nshow\n", core =>
            {
                for (int i = 0; i < 4; i++)
                    core.Game.Score(100);
            });
            string[] screens = GameScript.Screens(output);
            // The clock counts whole milliseconds, 16 a frame. Slime 50 gives (50 + 10) / 10 = 6 times the points, times the kill count.
            Assert.Contains("text \"COMBOSCORE: 6000\"", screens[0]);
            Assert.Contains("text \"AWESOME!!!\"", screens[0]);
            Assert.Contains("text \"SCORE: 0\"", screens[1]);
            Assert.Contains("text \"SCORE: 6000\"", screens[2]);
            Assert.DoesNotContain("AWESOME", screens[2]);
        }

        [Fact]
        public void WeaponChargesThenFiresOnItsIntervalAndDischargesWhenReleased()
        {
            GameScript.Run(GameScript.StartGame + "# act\n", core =>
            {
                CountingWeapon weapon = new CountingWeapon(core, core.Game.Player);
                GameTime frame = new GameTime(System.TimeSpan.Zero, System.TimeSpan.Zero, System.TimeSpan.Zero, System.TimeSpan.FromSeconds(0.0625));
                weapon.Firing = true;
                for (int i = 0; i < 8; i++)
                    weapon.Update(frame);
                Assert.Equal(8, weapon.Charges);
                Assert.Equal(0, weapon.Fires);
                // The interval is waited out over two frames, then the third one fires.
                for (int i = 0; i < 9; i++)
                    weapon.Update(frame);
                Assert.Equal(3, weapon.Fires);

                weapon.Firing = false;
                // Released, the charge drains five times as fast, over two frames.
                weapon.Update(frame);
                weapon.Update(frame);
                Assert.Equal(0, weapon.Holds);
                weapon.Update(frame);
                Assert.Equal(1, weapon.Holds);
                Assert.Equal(10, weapon.Charges);
            });
        }

        [Fact]
        public void SlimeNeverGoesBelowZeroAndShotsWithoutSlimeAreNotCounted()
        {
            int iShots = -1;
            GameScript.Run(GameScript.StartGame + "# act\nhold F+G 1\n# act\n", core =>
            {
                if (iShots == -1)
                {
                    core.Game.Player.Slime = 0.1f;
                    iShots = 0;
                    return;
                }
                Assert.Equal(0f, core.Game.Player.Slime);
                iShots = core.Game.HighScore.MLSlimeFired;
            });
            Assert.Equal(1, iShots);
        }
    }
}
