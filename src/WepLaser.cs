/*
 * Implements a charge-up laser weapon for an entity, drawn and heard through shared effect,
 * texture and sound objects. Charge feeds a glow particle system at the gun. Once charge passes
 * half the charge time, it creates a beam in its own LaserManager, starts a looping beam sound and
 * deals damage scaled by how far past half the charge is. Fire aims the beam each frame and deals
 * damage per second at the hit point, and HoldFire removes the beam. Both damage paths hit the
 * owner's target when the hit point is close to it, and otherwise damage a group around that
 * point.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Audio;

namespace Inject
{
    public class WepLaser : Weapon
    {
        Core m_core;
        LaserManager m_laserMan;
        /// <summary>
        /// -1 means no beam exists; HoldFire sets it back to -1.
        /// </summary>
        int m_iLaserID;

        /// <summary>
        /// Tint written to the shared effect's xDiffuse while charging; CleanUp sets the effect
        /// back to white.
        /// </summary>
        Vector4 m_vLightness;

        InterpolationParticleSystem m_psSource;
        InterpolationParticleSystem m_psTarget;

        SoundEffectInstance m_sndBeam;
        SoundEffectInstance m_sndCharge;

        int m_iColor; //0-green, 1-pink

        public WepLaser(Core core, Entity owner, int iColor) :
            base(core, owner, 0.0f, 3.0f, 0.0f, 10.0f, 0.8f)
        {
            //initialization
            m_core = core;
            m_laserMan = new LaserManager(core, 3);
            m_owner = owner;
            m_iLaserID = -1;
            m_iColor = iColor;

            // Hit-point glow: 30 particles running from the origin to random end points scaled by
            // one half.
            m_psTarget = new InterpolationParticleSystem(m_core, 100, false);
            //fill particle system for target - only white ones
            Vector3 vStart, vEnd;
            for (int i = 0; i < 30; i++)
            {
                vStart = Vector3.Zero;
                vEnd = MathHelper.RndVectorNorm() / 2;
                m_psTarget.AddParticle(ref vStart, ref vEnd, (float)MathHelper.Rnd.NextDouble() * 0.001f + 0.1f, 0);
            }

            // Gun glow: 90 particles with end points scaled by a third, plus 10 with unscaled end
            // points and last argument 1.
            m_psSource = new InterpolationParticleSystem(m_core, 100, true);

            //important particles
            for (int i = 0; i < 90; i++)
            {
                vStart = Vector3.Zero;
                vEnd = MathHelper.RndVectorNorm() / 3;
                m_psSource.AddParticle(ref vStart, ref vEnd, (float)MathHelper.Rnd.NextDouble() * 0.001f + 0.4f, 0);
            }

            //whitish ones
            for (int i = 0; i < 10; i++)
            {
                vStart = Vector3.Zero;
                vEnd = MathHelper.RndVectorNorm();
                m_psSource.AddParticle(ref vStart, ref vEnd, (float)MathHelper.Rnd.NextDouble() + 0.5f, 1);
            }

            // Both systems start with AllowRespawnNum 0. Charge raises it with the charge level,
            // and HoldFire drops the target system's value back to 0.
            m_psSource.AllowRespawnNum = 0;
            m_psTarget.AllowRespawnNum = 0;

            m_vLightness = Vector4.One;
        }

        public override void Fire(GameTime gameTime)
        {
            // Frame seconds scale both the vein offset and the damage, so m_fDamage is applied per
            // second.
            float time = (float)gameTime.ElapsedGameTime.TotalSeconds;
            
            Vector3 v = ComputeHit();
            // The shifted point is used for the beam end, the target glow and the damage test
            // alike.
            v += m_core.Game.VeinManager.ComputeOffset(ref v, time);

            m_laserMan.UpdateLaserPosition(m_iLaserID, m_owner.GunPos, v);

            m_laserMan.Update(gameTime);

            m_psTarget.SetSource(v, 0);
            m_psTarget.Update(time);

            m_psSource.SetSource(m_owner.GunPos, 0);
            m_psSource.Update(time);

            if (m_owner.Target != null)
            {
                // The target counts as hit when the squared distance from the hit point to its
                // HighPos is under SizeSqr plus 2. Otherwise DamageGroup is called at the hit
                // point with 1.0 as its third argument.
                if (Vector3.DistanceSquared(v, m_owner.Target.HighPos) < m_owner.Target.SizeSqr + 2.0f)
                {
                    m_owner.Target.Damage(m_fDamage * time);
                }
                else
                {
                    m_entityMan.DamageGroup(m_owner.VeinPart.LastHitVein, v, 1.0f, m_fDamage * time);
                }
            }
            else
            {
                m_entityMan.DamageGroup(m_owner.VeinPart.LastHitVein, v, 1.0f, m_fDamage * time);
            }
        }

        /// <summary>
        /// Picks an aim point, traces from the gun toward it through the owner's vein part, and
        /// returns the point 0.2 short of the distance found.
        /// </summary>
        public Vector3 ComputeHit()
        {
            Vector3 start = m_owner.GunPos;
            Vector3 target;

            if (m_owner.Target != null)
            {
                // A player with a target aims straight at its high position. Any other owner aims
                // 100 units along VecToTarget from its HighPos, with or without a target.
                if (m_owner.GetType() == typeof(Player))
                {
                    target = m_owner.Target.getHighPos();
                }
                else
                {
                    target = m_owner.HighPos + m_owner.VecToTarget * 100.0f;
                }
            }
            else
            {
                if (m_owner.GetType() == typeof(Player))
                {
                    // A player without a target aims 100 units along the camera direction,
                    // starting from the camera position raised by Up.
                    target = m_owner.Cam.Position + m_owner.Up + m_owner.Cam.Direction * 100.0f;
                }
                else
                {
                    target = m_owner.HighPos + m_owner.VecToTarget * 100.0f;
                }
            }

            // Scratch arrays of ten entries for the recursive hit test; only its returned distance
            // is used here.
            float[] dists = new float[10];
            int[] tim = new int[10];
            int u;

            float dist = m_owner.VeinPart.TestHitDistanceRecursive(ref start, ref target, m_owner.getU(), tim, dists, out u, true, false, m_owner);
            Vector3 tar = target - start;
            tar.Normalize();

            if (m_owner.Target != null)
            {
                return start + tar * (dist - 0.2f);
            }
            else
            {
                if (m_owner.GetType() == typeof(Player))
                {
                    return start + tar * (dist - 0.2f);
                }
                else
                {
                    // This case steps along VecToTarget instead of the normalized gun-to-aim
                    // direction.
                    return start + m_owner.VecToTarget * (dist - 0.2f);
                }
            }
        }

        public override void Charge(float fTime)
        {
            m_psSource.SetSource(m_owner.GunPos, 0);

            // While charge is at or below zero, the charge sound starts if no instance is held;
            // otherwise the held instance is dropped without being stopped.
            if (m_fCharge <= 0.0f)
            {
                if (m_sndCharge == null)
                {
                    m_sndCharge = Snd.charge.Play(0.1f);
                }
                else
                {
                    m_sndCharge = null;
                }
            }

            // Gun-glow respawn follows the charge fraction, so half the charge time gives 50.
            m_psSource.AllowRespawnNum = (int)(m_fCharge / m_fChargeTime * 100.0f);
            m_psSource.Update(fTime);

            if (m_fCharge > m_fChargeTime / 2)
            {
                // diff runs from 0 at half the charge time to 1 at full charge. For a charge time
                // of 2 and a charge of 1.5, diff is 1 - 0.5/1 = 0.5.
                float diff = 1.0f - (m_fChargeTime - m_fCharge) / (m_fChargeTime / 2);

                //more green, more glow
                m_vLightness.X = 1.0f - 0.8f * diff;
                // At diff 1 the tint is (0.2, 1.2, 0.2).
                m_vLightness.Y = 1.0f + 0.2f * diff;
                m_vLightness.Z = 1.0f - 0.8f * diff;

                Eff.perPixelSpotFX.Parameters["xDiffuse"].SetValue(m_vLightness);

                // The first call past half creates the beam and starts the looping beam sound.
                // Later calls move the beam, raise its last argument by 0.2 times diff, and deal
                // damage scaled by diff.
                if (m_iLaserID == -1)
                {
                    m_iLaserID = m_laserMan.AddLaser(m_owner.GunPos, ComputeHit(), m_owner.Up, 0.0f, new Color(255, 255, 255), 1.1f);
                    m_sndBeam = Snd.beamStart.Play(0.3f, 0, 0, true);
                }
                else
                {
                    Vector3 v = ComputeHit();
                    m_laserMan.UpdateLaserPosition(m_iLaserID, m_owner.GunPos, v, m_owner.Up, 0.0f + 0.2f * diff);

                    m_psTarget.AllowRespawnNum = (int)(diff * 100.0f);
                    m_psTarget.SetSource(v, 0);
                    m_psTarget.Update(fTime);

                    if (m_owner.Target != null)
                    {
                        if (Vector3.DistanceSquared(v, m_owner.Target.HighPos) < m_owner.Target.SizeSqr + 2.0f)
                        {
                            m_owner.Target.Damage(m_fDamage * diff * fTime);
                        }
                        else
                        {
                            m_entityMan.DamageGroup(m_owner.VeinPart.LastHitVein, v, 1.0f, m_fDamage * diff * fTime);
                        }
                    }
                    else
                    {
                        m_entityMan.DamageGroup(m_owner.VeinPart.LastHitVein, v, 1.0f, m_fDamage * diff * fTime);
                    }
                }
            }
            else
            {
                // Falling back below half removes any beam.
                if (m_iLaserID != -1)
                {
                    HoldFire();
                }
            }

            // The LaserManager gets frame seconds here, while Fire passes it the GameTime.
            m_laserMan.Update(fTime);
        }

        /// <summary>
        /// Does nothing when no beam exists, and leaves the gun glow and the charge sound as they
        /// are.
        /// </summary>
        public override void HoldFire()
        {
            if (m_iLaserID != -1)
            {
                m_laserMan.RemoveLaser(m_iLaserID);

                if (m_sndBeam != null)
                {
                    m_sndBeam.Stop();
                    m_sndBeam = null;
                }
                
                m_psTarget.AllowRespawnNum = 0;

                m_iLaserID = -1;
            }
        }

        /// <summary>
        /// xTexture lives on the shared effect, so each of the three draws sets its own texture
        /// first. A color other than 0 or 1 keeps the previous texture.
        /// </summary>
        public override void Draw(GameTime gameTime)
        {
            switch (m_iColor)
            {
                case 0:
                    Eff.perPixelSpotFX.Parameters["xTexture"].SetValue(Tex.greenLaserBall);
                    break;

                case 1:
                    Eff.perPixelSpotFX.Parameters["xTexture"].SetValue(Tex.pinkLaserBall);
                    break;
            }

            m_psSource.Draw(gameTime);

            // A small negative depth bias covers the beam and the target glow, and is cleared at
            // the end.
            m_core.Game.GraphicsDevice.RenderState.DepthBias = -0.001f;

            switch (m_iColor)
            {
                case 0:
                    Eff.perPixelSpotFX.Parameters["xTexture"].SetValue(Tex.texLaser);
                    break;

                case 1:
                    Eff.perPixelSpotFX.Parameters["xTexture"].SetValue(Tex.pinkLaser);
                    break;
            }

            m_laserMan.Draw(gameTime);

            switch (m_iColor)
            {
                case 0:
                    Eff.perPixelSpotFX.Parameters["xTexture"].SetValue(Tex.greenLaserBall);
                    break;

                case 1:
                    Eff.perPixelSpotFX.Parameters["xTexture"].SetValue(Tex.pinkLaserBall);
                    break;
            }

            m_psTarget.Draw(gameTime);

            m_core.Game.GraphicsDevice.RenderState.DepthBias = 0.0f;
        }

        /// <summary>
        /// Stops the looping beam sound if one is held.
        /// </summary>
        public override void CleanUp()
        {
            if (m_sndBeam != null)
            {
                m_sndBeam.Stop();
                m_sndBeam = null;
            }

            //set back
            Eff.perPixelSpotFX.Parameters["xDiffuse"].SetValue(Vector4.One);
        }

        public override void ImproveDamage()
        {
        }

        public override void ImproveFiringRate()
        {
        }

        public override void ImproveSpecial()
        {
        }
    }
}
