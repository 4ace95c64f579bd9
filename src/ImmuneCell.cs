/*
 * Drives an immune-system enemy that chases the nearest enemy entity reported by the entity
 * manager on each frame. On contact it pushes and hurts the player, or eats any other target it
 * reaches. Randomized per-instance factors vary its sideways chase offset and a shader parameter.
 * Every three seconds it recomputes waypoints toward its target before the base entity update
 * runs.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using sknmdl;

namespace Inject
{
    public class ImmuneCell : Entity
    {
        #region Declarations
        public static readonly EntityType Type = EntityType.ImmuneCell;
        float m_fDistanceToTargetSqr;
        float m_fRndBehaviorModificator1;
        float m_fRndBehaviorModificator2;
        bool m_bPatrol;
        /// <summary>
        /// Milliseconds accumulated toward the three-second waypoint refresh.
        /// </summary>
        int m_iThinkTimer;
        #endregion

        public ImmuneCell(Core core, int iSpline, float u, float a)
            : base(core, iSpline, u, a, 1.0f, Type)
        {
            m_eRole = EntityRole.ImmuneSystem;
            m_fSize = 1.5f;
            m_fSizeSqr = 0.36f;
            m_fAcc = 0.01f;
            // The first factor lies in (-3, 3] and is passed to the shader in Draw; the second
            // lies in (-1, 1] and scales the sideways offset of the chase.
            m_fRndBehaviorModificator1 = (float)(1 - 2 * MathHelper.Rnd.NextDouble()) * 3;
            m_fRndBehaviorModificator2 = (float)(1 - 2 * MathHelper.Rnd.NextDouble());
            m_bPatrol = true;
            m_fStandardScale = 0.4f;
            m_bRotationOn = false;
            m_extModel = Mod.pointyCell;
        }

        public override void Update(GameTime gameTime)
        {
            m_iThinkTimer += gameTime.ElapsedGameTime.Milliseconds;
            if (m_iThinkTimer >= 3000)
            {
                m_iThinkTimer = 0;
                // Uses the target from the previous frame, since the target is fetched again just
                // below.
                if (m_target != null)
                {
                    ComputeWaypoints(m_target);
                }
            }

            #region Swarm behavior
            m_target = m_entityMan.FetchNearestEnemy(this, 5000);
            if (m_target != null && m_target.State != EntityState.Off)
            {
                #region Shared
                m_fDistanceToTargetSqr = Vector3.DistanceSquared(m_target.getPos(), m_vPos);
                // Reset before moving on every frame, so no change to it carries over from the
                // previous frame.
                m_fAcc = 0.01f;
                MoveEntityRelative(gameTime, m_target, 0.9f, 0.9f * m_fRndBehaviorModificator2, 0, Side.Left);
                // Both thresholds compare squared distances: within about 3.16 units (squared 10)
                // a second, stronger pull is added, and within about 1.41 units (squared 2)
                // contact effects start.
                if (m_fDistanceToTargetSqr < 100 * 0.1f)
                {
                    MoveEntityRelative(gameTime, m_target, 2, 0, 0, Side.Left);
                }
                if (m_fDistanceToTargetSqr < 2)
                {
                    if (m_target == m_entityMan.Player)
                    {
                        if (m_fDistanceToTargetSqr < 2 + 2) //Push the player back
                        {
                            m_target.Push(this, 2.5f*10);
                            // Damage scales with frame time at 100 per second; a 1/60-second frame
                            // deals about 1.67.
                            m_target.SimpleDamage(100 * (float)gameTime.ElapsedGameTime.TotalSeconds);
                            m_game.CreateScreenBlood();
                        }
                    }
                    else
                    {
                        m_target.BeEaten(this);
                    }
                } 
                #endregion
                
            }
           
#endregion

            base.Update(gameTime);
        }

        public override void Draw(GameTime gameTime)
        {
            float dt = (float)gameTime.ElapsedGameTime.TotalSeconds;
            m_fAnimationTimer += dt;

            m_effect.Parameters["xFlingingModifier"].SetValue(m_fRndBehaviorModificator1);
            Eff.perPixelSpotFX.Parameters["xFlingingSize"].SetValue(0.7f);
            
            base.Draw(gameTime);
        }

    }
}
