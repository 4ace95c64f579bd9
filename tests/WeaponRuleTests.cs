/*
 * Tests weapon bookkeeping inside a started game: combo scoring against the clock, and the Weapon
 * base class's charge and fire cycle seen through a counting subclass. It also covers the slime
 * floor and shot counting, sticky projectile slow-down, the hit radius, and the particle ring
 * buffer. Most of the work runs in a callback on objects built or spawned there, with the script
 * supplying only time.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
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
            /// <summary>
            /// How often Weapon.Update called each override.
            /// </summary>
            public int Charges, Fires, Holds;

            /// <summary>
            /// The frame counts in the timing test show 0.125 acting as the fire interval and 0.5
            /// as the charge time.
            /// </summary>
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
            // Four kills of 100 in one callback make one combo. Shows fall at about 0.05, 9.95 and
            // 10.65 seconds.
            string output = GameScript.Run(GameScript.StartGame + "# act\nwait 0.05\nshow\nwait 9.9\nshow\nwait 0.7\nshow\n", core =>
            {
                for (int i = 0; i < 4; i++)
                    core.Game.Score(100);
            });
            string[] screens = GameScript.Screens(output);
            // The clock counts whole milliseconds, 16 a frame. Slime 50 gives (50 + 10) / 10 = 6 times the points, times the kill count.
            Assert.Contains("text \"COMBOSCORE: 6000\"", screens[0]);
            Assert.Contains("text \"AWESOME!!!\"", screens[0]);
            // Mid-combo the main score is still 0. Once the combo clock runs out it holds 6000 and
            // the AWESOME text is gone.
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
                // Each update advances 0.0625 seconds of elapsed game time.
                GameTime frame = new GameTime(System.TimeSpan.Zero, System.TimeSpan.Zero, System.TimeSpan.Zero, System.TimeSpan.FromSeconds(0.0625));
                weapon.Firing = true;
                // 8 × 0.0625 = 0.5 seconds fills the charge, with one Charge call a frame and no
                // shot.
                for (int i = 0; i < 8; i++)
                    weapon.Update(frame);
                Assert.Equal(8, weapon.Charges);
                Assert.Equal(0, weapon.Fires);
                // The interval is waited out over two frames, then the third one fires.
                for (int i = 0; i < 9; i++)
                    weapon.Update(frame);
                // Nine frames make three three-frame cycles.
                Assert.Equal(3, weapon.Fires);

                weapon.Firing = false;
                // Released, the charge drains five times as fast, over two frames.
                weapon.Update(frame);
                weapon.Update(frame);
                Assert.Equal(0, weapon.Holds);
                weapon.Update(frame);
                // Charges ends at 10, two above the eight charge-up calls.
                Assert.Equal(1, weapon.Holds);
                Assert.Equal(10, weapon.Charges);
            });
        }

        [Fact]
        public void SlimeNeverGoesBelowZeroAndShotsWithoutSlimeAreNotCounted()
        {
            int iShots = -1;
            // F and G are held together for a second after the first callback set slime to 0.1.
            GameScript.Run(GameScript.StartGame + "# act\nhold F+G 1\n# act\n", core =>
            {
                if (iShots == -1)
                {
                    core.Game.Player.Slime = 0.1f;
                    iShots = 0;
                    return;
                }
                // Slime is held at zero rather than going negative, and only one shot is counted.
                Assert.Equal(0f, core.Game.Player.Slime);
                iShots = core.Game.HighScore.MLSlimeFired;
            });
            Assert.Equal(1, iShots);
        }

        [Fact]
        public void AStickyBeamShotSlowsWhatItHitsOnlyUntilItExpires()
        {
            Entity enemy = null;
            int iStep = 0;
            // Callbacks at the start, then after 0.3, 0.5 and 3 more seconds, step through the
            // switch.
            GameScript.Run(GameScript.StartGame + "# act\nwait 0.3\n# act\nwait 0.5\n# act\nwait 3\n# act\n", core =>
            {
                Player player = core.Game.Player;
                Lasers.ProjectileManager projectiles = core.Game.ProjectileManager;
                switch (iStep++)
                {
                    case 0:
                        enemy = GameScript.SpawnAloneAhead(core, EntityType.Reproducer, 0.4f);
                        break;
                    case 1:
                        Vector3 vDir = enemy.Pos - player.GunPos;
                        vDir.Normalize();
                        // A sticky projectile owned by the player, aimed from the gun position
                        // straight at the enemy.
                        projectiles.AddProjectile(player.getU(), player.VeinPart, player.GunPos, vDir, player.Up, 1.8f, 0.6f, Color.White, 30f, 0.5f, player);
                        break;
                    case 2:
                        Assert.Same(enemy, projectiles.Projectiles[0].stickyOn);
                        // While stuck on it, the enemy moves at 0.9 of its speed.
                        Assert.Equal(0.9f, enemy.SlowDownFactor, 3);
                        break;
                    default:
                        Assert.False(projectiles.Projectiles[0].bOn);
                        Assert.Null(projectiles.Projectiles[0].stickyOn);
                        // Once expired, the projectile is off, has let go, and the enemy's
                        // slow-down is back to 1.
                        Assert.Equal(1f, enemy.SlowDownFactor);
                        break;
                }
            });
            // Confirms that all four steps ran.
            Assert.Equal(4, iStep);
        }

        [Fact]
        public void ShotsHitWithinAnEntitysSizeAndEntitiesOnTheSameSpotAreNotPushedToNaN()
        {
            GameScript.Run(GameScript.StartGame + "# act\n", core =>
            {
                EntityManager entities = core.Game.EntityManager;
                Entity cell = GameScript.SpawnAloneAhead(core, EntityType.ImmuneCell, 0.4f);
                // The hit radius is 0.6, the root of the cell's SizeSqr.
                Vector3 vAway = Vector3.Normalize(cell.Pos - core.Game.Player.Pos);
                // 0.5 lies inside the 0.6 radius and 0.8 outside it.
                Vector3 vNear = cell.Pos + vAway * 0.5f;
                Vector3 vFar = cell.Pos + vAway * 0.8f;
                Assert.Same(cell, entities.TestForCollision(cell.VeinPart, ref vNear));
                Assert.Null(entities.TestForCollision(cell.VeinPart, ref vFar));

                // A second cell on exactly the same spline, u and angle; pushing apart two
                // entities with no distance between them must still leave real coordinates.
                Entity twin = entities.GetEntities()[entities.Spawn(EntityType.ImmuneCell, cell.getSpline(), cell.getU(), cell.getAngle(), true)];
                entities.HitDetection(cell);
                Assert.False(float.IsNaN(twin.getU()) || float.IsNaN(twin.getAngle()));
            });
        }

        [Fact]
        public void TheParticleRingDropsItsOldestWhenFullAndUpdatesEachParticleOnceAFrame()
        {
            GameScript.Run(GameScript.StartGame + "# act\n", core =>
            {
                GameTime frame = new GameTime(System.TimeSpan.Zero, System.TimeSpan.Zero, System.TimeSpan.Zero, System.TimeSpan.FromMilliseconds(16));
                // A ring with room for four particles.
                Particles.Framework.CartesianSystem ring = new Particles.Framework.CartesianSystem(core, 4);
                for (int i = 0; i < 4; i++)
                    ring.AddParticle(Vector3.Zero, Vector3.Zero, 1000, Color.White);
                Assert.False(ring.IsEmpty);
                Assert.True(ring.IsFull);

                ring = new Particles.Framework.CartesianSystem(core, 4);
                // Three short lives die in one frame; then one more wraps the tail past the end.
                for (int i = 0; i < 3; i++)
                    ring.AddParticle(Vector3.Zero, Vector3.Zero, 8, Color.White);
                ring.Update(frame);
                Assert.True(ring.IsEmpty);
                // After the three die, life 8 goes into slot 3 and life 16 wraps round to slot 0.
                ring.AddParticle(Vector3.Zero, Vector3.Zero, 8, Color.White);
                ring.AddParticle(Vector3.Zero, Vector3.Zero, 16, Color.White);
                // Life below 1300 loses 8 a 16 ms frame: slot 3 dies, slot 0 lives on at 8.
                ring.Update(frame);
                // Once slot 3 empties, FirstActive moves to slot 0, and LastActive reads 1.
                Assert.Equal(0, ring.FirstActive);
                Assert.Equal(1, ring.LastActive);
            });
        }
    }
}
