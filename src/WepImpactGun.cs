/*
 * A weapon that launches one projectile at a time and, after a travel time worked out from the
 * distance to the vein wall, places an explosion in the per-pixel spot effect. The base gets a
 * fire time of 0.001 s and no charge, so while firing, Update calls Fire roughly every second
 * frame. Fire starts a shot only when none is flying, and the travel timer advances only during
 * those calls. The other hooks do nothing.
 */
using System;

using Microsoft.Xna.Framework;

using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

using Microsoft.Xna.Framework.Audio;

namespace Inject
{
    public class WepImpactGun : Weapon
    {
        Core m_core;
        int m_iLaserID;

        float m_fTravelTime;
        float m_fTravelTimer;

        bool m_bBulletFlying;
        Vector3 m_vFutureHit;

        public WepImpactGun(Core core, Entity owner)
            : base(core, owner, 0.001f, 0f, 1f, 100f, 0.0f)
        {
            m_core = core;
            m_owner = owner;
            m_iLaserID = -1;
        }

        public override void Fire(Microsoft.Xna.Framework.GameTime gameTime)
        {
            if (!m_bBulletFlying)
            {

                m_bBulletFlying = true;
                m_vFutureHit = ComputeHit();
                m_core.Game.ProjectileManager.AddProjectile(m_owner.getU(), m_owner.VeinPart, m_owner.GunPos, m_owner.VecToTarget, m_owner.Cam.Up, 1.8f, 0.6f, new Color(0, 255, 128), 5f, 0f, m_owner);
                m_fTravelTimer = 0f;
            }

            // This is checked in the same call that launched the shot, so a zero distance explodes
            // at once; the timer advances after the check.
            if (m_fTravelTimer >=m_fTravelTime)
            {
                m_bBulletFlying = false;

                // The explosion is placed at the precomputed point, with its timer parameter set
                // to 1.
                Eff.perPixelSpotFX.Parameters["xPlosionPosition"].SetValue(m_vFutureHit);
                Eff.perPixelSpotFX.Parameters["xPlosionTimer"].SetValue(1f);
            }

            m_fTravelTimer += (float)gameTime.ElapsedGameTime.TotalSeconds;
        }

        public override void Draw(Microsoft.Xna.Framework.GameTime gameTime)
        {
        }

        public override void CleanUp()
        {
        }

        public Vector3 ComputeHit()
        {
            Vector3 origin = m_owner.HighPos;
            Vector3 end;

            // Aim at the owner's target if it has one, otherwise at a point 30 units ahead of its
            // camera.
            if (m_owner.Target != null)
                end = m_owner.Target.getHighPos();
            else
                end = m_owner.Cam.Position + m_owner.Cam.Direction * 30f;

            float[] distances = new float[10];
            int[] veins = new int[10];
            int hitVeins;

            float distance = m_owner.VeinPart.TestHitDistanceRecursive(ref origin, ref end, m_owner.getU(), veins, distances, out hitVeins, false, false, m_owner);
            // The hit point is stepped along the ray from origin to end.
            Vector3 vRay = end - origin;
            vRay.Normalize();
            Vector3 hitPos = origin + vRay * distance;
            float u, a;
            // u and a are recovered from the wall cone that was hit, so the vein centre at u gives
            // a normal pointing inward.
            m_owner.VeinPart.LastHitVein.GetUAByCone(m_owner.VeinPart.LastHitCone, ref hitPos, out u, out a);
            Vector3 normal = m_owner.VeinPart.LastHitVein.getCenter(u) - hitPos;
            normal.Normalize();

            // Travel at 5 units per second: a wall 10 units away gives 2 s. Fire sets up this
            // value by calling ComputeHit before it compares the timer.
            m_fTravelTime = distance / 5f;

            // The explosion point sits 2 units in from the wall, toward the centre.
            return hitPos + normal * 2f;
        }

        public override void Charge(float fTime)
        {
        }

        public override void HoldFire()
        {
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
