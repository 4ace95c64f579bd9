/*
 * An immune enemy that turns to face the player once it is within 9 units. Every three seconds it
 * spawns a SmallReproducer at its own spline position, until it has MAXNUMCHILDREN children. Draw
 * renders the model twice each frame: a solid pass at scale 1, then a slightly larger shell at 1.1
 * that writes no depth. Update pulses the scale modifier and the acceleration from the animation
 * timer that Draw advances.
 */
using System;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;

using sknmdl;

namespace Inject.Entities
{
    public class Reproducer : Entity
    {
        int m_iThinkTimer;
        /// <summary>
        /// Live children, raised on each spawn and lowered only through RemoveChild, so without
        /// those calls the cap stays reached.
        /// </summary>
        int m_iChildrenNum;
        public static readonly int MAXNUMCHILDREN = 5;

        public Reproducer(Core core, int iSpline, float u, float a)
        :base(core, iSpline, u, a, 100, EntityType.Reproducer)
        {
            m_eRole = EntityRole.ImmuneEnemy;
            m_fSize = 1.2f;
            // 2.4 squared, twice the radius of its SmallReproducer children (1.2), which are drawn
            // at a tenth of its scale; like theirs, it does not follow m_fSize.
            m_fSizeSqr = 5.76f;
            m_fAcc = 0.01f;
            // Draw overwrites this with 1 and 1.1 on every frame.
            m_fStandardScale = 0.4f;

            m_bRotationOn = false;

            m_extModel = Inject.Mod.spikedBlobby;

            m_target = m_entityMan.Player;
            m_iThinkTimer = 0;
            m_iChildrenNum = 0;
        }

        public override void Draw(GameTime gameTime)
        {
            float fTime = ((float)gameTime.ElapsedGameTime.Milliseconds/1000f);
            m_fAnimationTimer+=fTime;


            m_fStandardScale = 1f;
            base.Draw(gameTime);

            if (m_game.UseAlpha)
            {
                m_core.GraphicsDevice.RenderState.AlphaBlendEnable = true;
                m_core.GraphicsDevice.RenderState.AlphaTestEnable = true;
                // With a 0.5 blend factor each pixel becomes half the shell colour plus half of
                // what is already there.
                m_core.GraphicsDevice.RenderState.BlendFactor = new Color(0.5f, 0.5f, 0.5f, 0.5f);
                m_core.GraphicsDevice.RenderState.SourceBlend = Blend.BlendFactor;
                m_core.GraphicsDevice.RenderState.DestinationBlend = Blend.InverseBlendFactor;

                m_core.GraphicsDevice.RenderState.BlendFunction = BlendFunction.Add;
            }

            m_fStandardScale = 1.1f;

            // The shell writes no depth, so it cannot hide later geometry behind it. Depth writes
            // and blending are reset afterwards so later draws are unaffected.
            m_core.GraphicsDevice.RenderState.DepthBufferWriteEnable = false;
            base.Draw(gameTime);
            m_core.GraphicsDevice.RenderState.DepthBufferWriteEnable = true;
            m_core.GraphicsDevice.RenderState.AlphaBlendEnable = false;
            m_core.GraphicsDevice.RenderState.AlphaTestEnable = false;
        }

        public void RemoveChild()
        {
            m_iChildrenNum--;
        }

        public override void Update(GameTime gameTime)
        {
            m_iThinkTimer += gameTime.ElapsedGameTime.Milliseconds;
            // X swings between 0 and 0.2 and Y between -0.2 and 0, repeating every pi seconds of
            // animation time.
            m_vScaleModifier.X = 0.1f + (float)Math.Cos(m_fAnimationTimer * 2f) / 10f;
            m_vScaleModifier.X = 0.1f + (float)Math.Cos(m_fAnimationTimer * 2f) / 10f;
            m_vScaleModifier.Y = -0.1f + (float)Math.Sin(m_fAnimationTimer * 2f) / 10f;

            // The timer keeps growing while at the cap, so after a child is removed the next spawn
            // comes on the very next Update.
            if (m_iThinkTimer > 3000 && m_iChildrenNum < MAXNUMCHILDREN)
            {
                int iE = m_entityMan.Spawn(EntityType.SmallReproducer, m_iSpline, m_u, m_a, true);
                m_entityMan.Entities[iE].Father = this;
                m_iChildrenNum++;
                m_iThinkTimer = 0;
            }

            // Acceleration oscillates between 0 and 0.02.
            m_fAcc = 0.01f + (float)Math.Sin(m_fAnimationTimer * 1f) * 0.01f;

            // Comparing squared distances with 81 avoids a square root.
            if(Vector3.DistanceSquared(m_vHighPos, m_target.HighPos) <= 9f * 9f)
            {
                m_vLookDir = m_target.HighPos - m_vHighPos;
                m_vLookDir.Normalize();
            }

            base.Update(gameTime);
        }
    }
}
