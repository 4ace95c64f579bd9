/*
 * Defines a weapon that, on each Fire call, sends a spread of four green slime projectiles through
 * the game's ProjectileManager, each aimed along the owner's look direction plus its own random
 * offset. A Player owner pays for shots from its Slime, and the remaining overrides have empty
 * bodies.
 */
using sknmdl;
using Inject.Lasers;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

namespace Inject
{
    public class WepSlimeGun : Weapon
    {
        Core m_core;
        ProjectileManager m_projMan;

        public WepSlimeGun(Core core, Entity owner) : base(core, owner, 0.0001f, 0f, 1f, 0f, 0.4f)
        {
            m_projMan = core.Game.ProjectileManager;
            m_owner = owner;
            m_core = core;
        }

        public override void Fire(GameTime gameTime)
        {
            // GetType equality matches Player exactly, so an owner of a class derived from Player
            // takes the else branch. Slime drains at 10 per second of frame time: with Slime 0.1
            // and a 0.0167 s frame it would drop to -0.067, so it is clamped to 0.
            if (m_owner.GetType() == typeof(Player) && ((Player)m_owner).Slime > 0f)
            {
                ((Player)m_owner).Slime -= 10f * (float)gameTime.ElapsedGameTime.TotalSeconds;
                if (((Player)m_owner).Slime < 0f)
                {
                    ((Player)m_owner).Slime = 0f;
                }
                // RndVectorNorm is called anew for each projectile, so the four shots spread
                // around LookDir, each offset by a tenth of its own random vector.
                m_projMan.AddSlimeProjectile(m_owner.getU(), m_owner.VeinPart, m_owner.GunPos, m_owner.LookDir + (MathHelper.RndVectorNorm() / 10f), 1, new Color(0, 255, 0), 30f, 10f, m_owner);
                m_projMan.AddSlimeProjectile(m_owner.getU(), m_owner.VeinPart, m_owner.GunPos, m_owner.LookDir + (MathHelper.RndVectorNorm() / 10f), 1, new Color(0, 255, 0), 30f, 10f, m_owner);
                m_projMan.AddSlimeProjectile(m_owner.getU(), m_owner.VeinPart, m_owner.GunPos, m_owner.LookDir + (MathHelper.RndVectorNorm() / 10f), 1, new Color(0, 255, 0), 30f, 10f, m_owner);
                m_projMan.AddSlimeProjectile(m_owner.getU(), m_owner.VeinPart, m_owner.GunPos, m_owner.LookDir + (MathHelper.RndVectorNorm() / 10f), 1, new Color(0, 255, 0), 30f, 10f, m_owner);
                // Only the paid branch adds to the high score's slime counter.
                m_core.Game.HighScore.MLSlimeFired += 1;
            }
            else
            {
                // Any other owner, or a Player whose Slime is not above zero, fires the same four
                // shots with no cost and no change to the counter.
                m_projMan.AddSlimeProjectile(m_owner.getU(), m_owner.VeinPart, m_owner.GunPos, m_owner.LookDir + (MathHelper.RndVectorNorm() / 10f), 1, new Color(0, 255, 0), 30f, 10f, m_owner);
                m_projMan.AddSlimeProjectile(m_owner.getU(), m_owner.VeinPart, m_owner.GunPos, m_owner.LookDir + (MathHelper.RndVectorNorm() / 10f), 1, new Color(0, 255, 0), 30f, 10f, m_owner);
                m_projMan.AddSlimeProjectile(m_owner.getU(), m_owner.VeinPart, m_owner.GunPos, m_owner.LookDir + (MathHelper.RndVectorNorm() / 10f), 1, new Color(0, 255, 0), 30f, 10f, m_owner);
                m_projMan.AddSlimeProjectile(m_owner.getU(), m_owner.VeinPart, m_owner.GunPos, m_owner.LookDir + (MathHelper.RndVectorNorm() / 10f), 1, new Color(0, 255, 0), 30f, 10f, m_owner);
            }
        }

        /// <summary>
        /// Draw, Charge, HoldFire, CleanUp and the upgrade methods below all have empty bodies, so
        /// calling them leaves the gun unchanged.
        /// </summary>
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

        #region IUpgradable Members

        public override void ImproveDamage()
        {
        }

        public override void ImproveFiringRate()
        {
        }

        public override void ImproveSpecial()
        {
        }

        #endregion
    }
}
