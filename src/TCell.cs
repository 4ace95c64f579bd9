/*
 * Defines a neutral, untargetable, non-colliding flying entity that drifts along the vein network
 * with a small random velocity, at a fixed fraction of the vein's height. When it reaches the end
 * of a vein part with no children, it moves itself back to part 0.
 */
using System;
using System.Collections.Generic;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using sknmdl;

namespace Inject
{
    public class TCell : Entity
    {
        public static readonly EntityType Type = EntityType.TCell;
        int m_iThinkTimer;
        float m_fRndDirA;
        float m_fRndDirU;
        float m_fHeightPercentage;
        Entity m_friend;

        public TCell(Core core, int iSpline, float u, float a,float h)
            : base(core, iSpline, u, a,10f,Type)
        {
            m_eRole = EntityRole.Neutral;
            // h is a fraction of the vein height (Spawn passes 0.4 to 1.4), kept so that m_h can
            // be recomputed in Update as the height changes along the vein.
            m_fHeightPercentage = h;
            m_h = m_veinPart.getHeight(u) * m_fHeightPercentage;
            m_fAcc = 0.01f;
            m_fStandardScale = 0.4f;
            m_fSize = 1f;
            m_fSizeSqr = 0.16f;
            m_iThinkTimer = 0;
            // Random drift: angle speed in [0, 0.2) and u speed in [1, 1.2); the same values are
            // passed to Accelerate on every update.
            m_fVelA = m_fRndDirA = (float)MathHelper.Rnd.NextDouble() * 0.2f;
            m_fVelU = m_fRndDirU = 1f + (float)MathHelper.Rnd.NextDouble() * 0.2f;
            m_bRotationOn = true;
            m_extModel = Mod.bloodvessel;
            m_bTargetable = false;
            m_bCollisionEnabled = false;
            m_bFlying = true;
        }

        public override void Update(GameTime gameTime)
        {
            base.Update(gameTime);

            m_iThinkTimer += gameTime.ElapsedGameTime.Milliseconds;

            m_h = m_veinPart.getHeight(m_u) * m_fHeightPercentage;

            // Past u 0.99 on a part with no children, the cell restarts at u 0 on spline 0. It
            // also moves itself between the two parts' Entities lists, so the per-part queries in
            // EntityManager find it in its new part.
            if (m_veinPart.getChildren().Count == 0 && m_u > 0.99f)
            {
                m_iSpline = 0;
                m_u = 0;
                m_veinPart.Entities.Remove(this);
                m_veinPart = m_veinMan.GetVeinPart(0);
                m_veinPart.Entities.Add(this);
            }

            Accelerate(gameTime, m_fRndDirU, m_fRndDirA);
        }

        public override void Draw(GameTime gameTime)
        {
            // Animation time advances in seconds before the base draw uses it.
            float deltaTime = ((float)gameTime.ElapsedGameTime.Milliseconds) / 1000f;
            m_fAnimationTimer += deltaTime;

            base.Draw(gameTime);

        }
    }
}
