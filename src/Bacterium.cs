/*
 * Runs an enemy entity drawn with the slime model. Every ENEMYLOOKOUTTIME ms it asks the entity
 * manager for the nearest enemy within SENSORRANGE, then alerts friends if one is found or calls
 * SwarmMove if not. Between checks, each Update accelerates it away from that hunter or along a
 * random drift direction.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Inject
{
    // Enemy or Enzymes
    public class Bacterium : Entity
    {
        public static readonly EntityType Type = EntityType.Bacterium;
        int m_iThinkTimer = 0;
        /// <summary>
        /// Random drift direction, each part in [0, 0.2), used while there is no hunter.
        /// </summary>
        float m_fRndDirA; float m_fRndDirU;

        public static readonly int ENEMYLOOKOUTTIME = 1000;
        public static readonly float SENSORRANGE = 9.0f;
        public static readonly int ALERTRANGE = 10;

        Entity m_friend;

        public Bacterium(Core core, int iSpline, float u, float a)
            : base(core, iSpline, u, a, 10.0f, Type)
        {
            m_eRole = EntityRole.ImmuneEnemy;

            m_fAcc = 0.001f;
            m_fSize = 0.2f;
            m_fSizeSqr = 0.09f;

            m_iThinkTimer = 0;
            m_fVelA = m_fRndDirA = (float)MathHelper.Rnd.NextDouble() * 0.2f;
            m_fVelA = 0.0f;
            m_fVelU = m_fRndDirU = (float)MathHelper.Rnd.NextDouble() * 0.2f;

            m_fStandardScale = 0.4f + (float)MathHelper.Rnd.NextDouble() * 0.01f; 

            m_bCollisionWithPlayerEnabled = false;

            m_extModel = Mod.slime;
        }

        public override void Update(GameTime gameTime)
        {
            base.Update(gameTime);

            // Draw advances m_fAnimationTimer in seconds, so the wobble period is 2π/7, about 0.9
            // s. X stays in [0.375, 0.625] and Y in [-0.55, -0.45].
            m_vScaleModifier.X = 0.5f + (float)Math.Cos(m_fAnimationTimer*7.0f)/8.0f;
            m_vScaleModifier.Y = -0.5f + (float)Math.Sin(m_fAnimationTimer*7.0f)/20.0f;

            if (m_eState == EntityState.Eaten)
                return;


            m_iThinkTimer += gameTime.ElapsedGameTime.Milliseconds;

            // With 16 ms frames this fires at 1008 ms, and the reset drops the overshoot.
            if (m_iThinkTimer > ENEMYLOOKOUTTIME)
            {
                m_iThinkTimer = 0;

                m_hunter = m_entityMan.FetchNearestEnemy(this, SENSORRANGE);

                if (m_hunter != null)
                {
                    m_entityMan.AlertFriends(this, SENSORRANGE);
                }
                else
                {
                    SwarmMove(SENSORRANGE);
                }
            }

            if (m_hunter != null)
            {
                // Points from the hunter to this entity in (u, angle) coordinates, so the push is
                // away from it at half the strength of a unit step.
                Vector2 vDir = new Vector2(m_u - m_hunter.getU(), m_a - m_hunter.getAngle());
                vDir.Normalize();
                Accelerate(gameTime, vDir.X * 0.5f, vDir.Y * 0.5f);
            }
            else
                Accelerate(gameTime, m_fRndDirU, m_fRndDirA);
        }

        public override void Draw(GameTime gameTime)
        {
            float elapsed = gameTime.ElapsedGameTime.Milliseconds/1000.0f;
            m_fAnimationTimer += elapsed;

            base.Draw(gameTime);
        }
    }
}
