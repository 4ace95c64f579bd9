/*
 * Fires a weapon whose owner, if it is a Player, must have slime left, and loses 30 slime per
 * second of elapsed game time while firing. Owners of any other type fire at no cost. Each shot is
 * a dark blue homing projectile aimed along the owner's direction to its target plus random
 * scatter, followed by a shot sound. The other overrides do nothing.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Inject.Lasers;

namespace Inject
{
    public class WepMultiLaser : Weapon
    {
        private Core m_core;
        private ProjectileManager m_projMan;

        public WepMultiLaser(Core core, Entity owner)
            : base(core, owner, 0.1f, 0f, 0.6f, 5, 0.2f)
        {
            m_projMan = core.Game.ProjectileManager;
            m_owner = owner;
        }

        public override void Fire(GameTime gameTime)
        {
            // The test is for the exact type, so an owner of a type derived from Player is not
            // charged slime.
            if (m_owner.GetType() == typeof(Player))
            {
                if (((Player)m_owner).Slime > 0)
                {
                    ((Player)m_owner).Slime -= 30 * (float)gameTime.ElapsedGameTime.TotalSeconds;
                    // A shot is allowed whenever slime is above zero, even if this frame's drain
                    // takes it below zero. The clamp then stops slime at 0, so the next call
                    // returns without firing.
                    if (((Player)m_owner).Slime < 0)
                        ((Player)m_owner).Slime = 0;
                }
                else
                    return;
            }
            if (m_owner.Target == null)
                m_projMan.AddHomingProjectile(m_owner.getU(), m_owner.VeinPart, m_owner.GunPos, m_owner.VecToTarget + MathHelper.RndVectorNorm() * m_fScatter, m_owner.Up, 1.2f, 0.3f,
                    new Color(0, 0, 128), 10f, 0f, null, m_owner);
            else
                m_projMan.AddHomingProjectile(m_owner.getU(), m_owner.VeinPart, m_owner.GunPos, m_owner.VecToTarget + MathHelper.RndVectorNorm() * m_fScatter, m_owner.Up, 1.2f, 0.3f,
                    new Color(0, 0, 128), 10f, 0f, m_owner.Target, m_owner);
            Snd.laserShot2.Play(0.2f);
        }

        public override void Draw(GameTime gameTime)
        {
        }

        public override void Charge(float fTime)
        {

        }

        public override void HoldFire()
        {
        }

        public override void CleanUp()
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
