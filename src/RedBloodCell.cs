/*
 * Defines a neutral, non-colliding flying entity that drifts along the vein splines at a random
 * speed. Its height is held at a fixed fraction of the local vein height. When it reaches the end
 * of a vein part that has no children, it is moved back to the start of part 0.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

namespace Inject
{
    public class RedBloodCell : Entity
    {
        public static readonly EntityType Type = EntityType.RedBloodCell;

        private int m_iThinkTimer;
        private float m_fRndDirA, m_fRndDirU;
        private float m_fHeightPercentage;

        private int m_iFixedSpline;
        private float m_fFixedA;

        private Entity m_friend;

        /// <summary>
        /// h is a fraction of the vein height at u. The random velocities are A in [0, 0.2) and U
        /// in [1, 1.2).
        /// </summary>
        public RedBloodCell(Core core, int iSpline, float u, float a, float h)
            : base(core, iSpline, u, a, 10f, RedBloodCell.Type) {

            m_eRole = EntityRole.Neutral;

            m_fHeightPercentage = h;

            m_h = m_veinPart.getHeight(u) * m_fHeightPercentage;

            m_fAcc = 0.01f;

            m_fStandardScale = .4f;

            m_fSize = 1.0f;
            m_fSizeSqr = 0.16f;

            m_iFixedSpline = -1;

            m_iThinkTimer = 0;

            m_fVelA = m_fRndDirA = ((float)MathHelper.Rnd.NextDouble() * 0.2f);
            m_fVelU = m_fRndDirU = 1f + ((float)MathHelper.Rnd.NextDouble() * 0.2f);

            m_bRotationOn = true;

            m_extModel = Mod.bloodvessel;

            m_bCollisionEnabled = false;

            m_bFlying = true;
            
        }

        public override void Update(GameTime gameTime) {
            base.Update(gameTime);
            

            m_iThinkTimer += gameTime.ElapsedGameTime.Milliseconds;


            // Height is recomputed every frame so the cell follows changes in the vein radius.
            m_h = m_veinPart.getHeight(m_u) * m_fHeightPercentage;

            // The cell is removed from the old part's entity list before joining part 0, so it
            // belongs to one part only.
            if (m_veinPart.getChildren().Count == 0 && m_u > 0.99f) {
                m_iSpline = 0;
                m_u = 0;
                m_veinPart.Entities.Remove(this);
                m_veinPart = m_veinMan.GetVeinPart(0);
                m_veinPart.Entities.Add(this);
            }
                

            Accelerate(gameTime, m_fRndDirU, m_fRndDirA);
            
        }

        public override void Draw(GameTime gameTime) {

            // Elapsed milliseconds are converted to seconds before advancing the animation timer.
            float fTime = gameTime.ElapsedGameTime.Milliseconds / 1000.0f;

            m_fAnimationTimer += fTime;

            base.Draw(gameTime);

        }
    }
}
