/*
 * Small immune enemy that drifts toward the player and damages it on contact. Update varies its
 * acceleration over time and steers relative to the target with a random offset per instance. It
 * also faces the target within 9 units and tells its Reproducer parent once m_fHp drops below
 * zero. Draw renders the model twice, as an opaque pass and a larger blended shell, with scales
 * that pulse over time.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Storage;
using Microsoft.Xna.Framework.Input;


namespace Inject.Entities
{
    //an entity does what ever he wants....
    public class SmallReproducer : Entity
    {
        private int m_iThinkTimer;
        /// <summary>
        /// Random value in (-1, 1], fixed at construction, because NextDouble lies in [0, 1).
        /// </summary>
        private float m_fRndBehaviorModificator1;

        private float m_fDistanceToTargetSqr;

        public SmallReproducer(Core core, int iSpline, float u, float a)
            : base(core, iSpline, u, a, 5f, EntityType.SmallReproducer)
        {
            //define enemy type, radius and acceleration
            m_eRole = EntityRole.ImmuneEnemy;
            m_fSize = 0.45f;
            m_fSizeSqr = 1.44f;
            m_fAcc = 0.01f;
            m_fRndBehaviorModificator1 = (float)(1-(2 * MathHelper.Rnd.NextDouble()));

            //cosmetics
            m_fStandardScale = 0.1f;
            m_bRotationOn = false;
            m_fMass = 30;
            m_extModel = Mod.spikedBlobby;

            m_target = m_entityMan.Player;
            m_bCollisionEnabled = false;

            m_iThinkTimer = 0;
        }

        public override void Draw(GameTime gameTime)
        {
            float fTimeElapsed = gameTime.ElapsedGameTime.Milliseconds / 1000f;
            m_fAnimationTimer += fTimeElapsed;

            // Scale modifiers oscillate with a period of 2π/7, about 0.9 s: X around 0.1 and Y
            // around -0.1, each ±0.1.
            m_vScaleModifier.X = 0.1f + (float)Math.Cos(m_fAnimationTimer * 7) / 10;
            m_vScaleModifier.X = 0.1f + (float)Math.Cos(m_fAnimationTimer * 7) / 10;
            m_vScaleModifier.Y = -0.1f + (float)Math.Sin(m_fAnimationTimer * 7) / 10;
            // The first pass is opaque at the scale left by the previous Draw: 0.4, or 0.1 from
            // the constructor on the very first frame.
            base.Draw(gameTime);

            m_core.GraphicsDevice.RenderState.AlphaBlendEnable = true;
            m_core.GraphicsDevice.RenderState.AlphaTestEnable = true;
            m_core.GraphicsDevice.RenderState.BlendFactor = new Color(0.5f, 0.5f, 0.5f, 0.5f);
            m_core.GraphicsDevice.RenderState.SourceBlend = Blend.BlendFactor;
            m_core.GraphicsDevice.RenderState.DestinationBlend = Blend.InverseBlendFactor;
            // Max blending with a half blend factor turns the second, larger pass into a
            // translucent shell, drawn with depth writes disabled.
            m_core.GraphicsDevice.RenderState.BlendFunction = BlendFunction.Max;

            m_fStandardScale = 0.5f;

            m_core.GraphicsDevice.RenderState.DepthBufferWriteEnable = false;
            base.Draw(gameTime);
            m_core.GraphicsDevice.RenderState.DepthBufferWriteEnable = true;

            // Sets the scale used by the next frame's opaque pass.
            m_fStandardScale = 0.4f;

            this.m_core.GraphicsDevice.RenderState.AlphaBlendEnable = false;
            this.m_core.GraphicsDevice.RenderState.AlphaTestEnable = false;
        }

        public override void Update(GameTime gameTime)
        {
            m_iThinkTimer += gameTime.ElapsedGameTime.Milliseconds;

            // Acceleration swings between 0.03 and 0.09 with the animation timer, which Draw
            // advances.
            m_fAcc = 0.06f + (float)Math.Sin(m_fAnimationTimer*1) * 0.03f;

            // The lateral argument is scaled by the random modifier, so each blob approaches along
            // its own offset.
            MoveEntityRelative(gameTime, m_target, 0.5f, 0.2f * m_fRndBehaviorModificator1, 0f, Side.Left);

            m_fDistanceToTargetSqr = Vector3.DistanceSquared(m_vHighPos, m_target.HighPos);

            // Within 9 units (81 squared), it turns to face the target.
            if (m_fDistanceToTargetSqr <= 9 * 9)
            {
                m_vLookDir = m_target.HighPos - m_vHighPos;
                m_vLookDir.Normalize();
            }
            // Contact needs a squared distance below 2 to the player, about 1.41 units; it then
            // pushes with strength 25 and deals 50 damage per second.
            if (m_target != null && m_target.State != EntityState.Off && m_fDistanceToTargetSqr < 2f && m_target == m_entityMan.Player && m_fDistanceToTargetSqr < 2 * 2)
            {
                m_target.Push(this, 2500 / 100f);
                m_target.SimpleDamage(50 * (float)gameTime.ElapsedGameTime.TotalSeconds);
                m_game.CreateScreenBlood();
                
            }
            // Clearing m_father after RemoveChild makes the parent notification happen only once
            // across later updates.
            if (m_fHp < 0 && m_father != null)
            {
                ((Reproducer)m_father).RemoveChild();
                m_father = null;
            }


            base.Update(gameTime);
        }

    }
}
