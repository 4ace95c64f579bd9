/*
 * Large immune-system cell that hunts the nearest enemy. It fetches its target again on every
 * update and steers toward it with a fixed acceleration. Within contact range it pushes and
 * damages the player or eats any other target. Every three seconds of accumulated time it
 * recomputes waypoints toward its target. Draw renders an opaque body and a larger shell without
 * depth writes, blended when UseAlpha is on.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Storage;
using Microsoft.Xna.Framework.Input;


namespace Inject
{
    //an entity does what ever he wants....
    public class GiantImmuneCell : Entity
    {

        private float m_fDistanceToTargetSqr;
        private float m_fRndBehaviorModificator1;
        private float m_fRndBehaviorModificator2;
        private bool m_bPatrol;
        private int m_iThinkTimer;



        /// <summary>
        /// Passes the static Type field to the base; a static readonly field is initialized before
        /// any instance constructor runs.
        /// </summary>
        public GiantImmuneCell(Core core, int iSpline, float u, float a)
            : base(core, iSpline, u, a, 300f, Type)
        {
            //define enemy type, radius and acceleration
            m_eRole = EntityRole.ImmuneSystem;
            m_fSize = 8.5f;
            m_fSizeSqr = 5.6f * 5.6f;
            m_fAcc = 0.01f;
            // Random values in (-0.5, 0.5]; the first offsets the shader's flinging effect for
            // each cell.
            m_fRndBehaviorModificator1 = (float)(1 - (2 * MathHelper.Rnd.NextDouble())) * 0.5f;
            m_fRndBehaviorModificator2 = (float)(1 - (2 * MathHelper.Rnd.NextDouble())) * 0.5f;
            m_bPatrol = true;

            m_fStandardScale = 4.4f;
            m_bRotationOn = false;
            m_bUnstoppable = true;
            m_extModel = Mod.pointyCell;
        }


        public override void Update(GameTime gameTime)
        {
            m_iThinkTimer += gameTime.ElapsedGameTime.Milliseconds;
            // Uses the target kept from the previous update, since it is fetched again below; the
            // counter goes back to 0 each time it reaches 3000 ms.
            if (m_iThinkTimer >= 3000)
            {
                m_iThinkTimer = 0;
                if (m_target != null)
                    ComputeWaypoints(m_target);

            }

            // Because the target is fetched on every update it can change between frames, and the
            // null check covers the case where nothing is found.
            m_target = m_entityMan.FetchNearestEnemy(this, 5000);
            if (m_target != null && m_target.State != EntityState.Off)
            {
                m_fDistanceToTargetSqr = Vector3.DistanceSquared(m_target.getPos(), m_vPos);
                    // Overrides the constructor's 0.01 acceleration while chasing.
                    m_fAcc = 0.2f;
                MoveEntityRelative(gameTime, m_target, 0.9f, 0.1f, 0f, Side.Left);
                // Contact is a squared distance below 2, about 1.41 units: the player is pushed
                // with strength 25 and takes 100 damage per second, and any other target is eaten.
                if (m_fDistanceToTargetSqr < 2)
                {
                    if (m_target == m_entityMan.Player)
                    {
                        if (m_fDistanceToTargetSqr < 2 * 2)
                        {
                            m_target.Push(this, 2500 / 100f);
                            m_target.SimpleDamage(100 * (float)gameTime.ElapsedGameTime.TotalSeconds);
                            m_game.CreateScreenBlood();
                        }
                    }
                    else
                        m_target.BeEaten(this);
                }
            }

            base.Update(gameTime);
        }

        public override void Draw(GameTime gameTime)
        {
            
            float fTimeElapsed = gameTime.ElapsedGameTime.Milliseconds / 1000f;
            m_fAnimationTimer += fTimeElapsed;
            // The modifier for this instance goes on this entity's effect, while xFlingingSize
            // goes on the shared spot effect.
            m_effect.Parameters["xFlingingModifier"].SetValue(m_fRndBehaviorModificator1);

            Eff.perPixelSpotFX.Parameters["xFlingingSize"].SetValue(0.8f);
            m_fStandardScale = 4.4f;
            base.Draw(gameTime);


            // Without UseAlpha, the shell pass uses whatever blend state is current.
            if (m_game.UseAlpha)
            {
                m_core.GraphicsDevice.RenderState.AlphaBlendEnable = true;
                m_core.GraphicsDevice.RenderState.AlphaTestEnable = true;
                m_core.GraphicsDevice.RenderState.BlendFactor = new Color(0.5f, 0.5f, 0.5f, 0.5f);
                m_core.GraphicsDevice.RenderState.SourceBlend = Blend.BlendFactor;
                m_core.GraphicsDevice.RenderState.DestinationBlend = Blend.InverseBlendFactor;
                m_core.GraphicsDevice.RenderState.BlendFunction = BlendFunction.Max;
            }

            m_fStandardScale = 4.9f;

            // Depth writes are off only for the 4.9 shell, so the depth buffer keeps what the 4.4
            // body wrote.
            m_core.GraphicsDevice.RenderState.DepthBufferWriteEnable = false;
            base.Draw(gameTime);
            m_core.GraphicsDevice.RenderState.DepthBufferWriteEnable = true;            

            this.m_core.GraphicsDevice.RenderState.AlphaBlendEnable = false;
            this.m_core.GraphicsDevice.RenderState.AlphaTestEnable = false;

        }

        /// <summary>
        /// Static so the constructor can pass it to the base call.
        /// </summary>
        public static readonly EntityType Type = EntityType.GiantImmuneCell;
    }
}
