/*
 * Stationary, untargetable hazard drawn as two layered passes. Draw renders the model at scale
 * 0.1, then again at 0.11 with a shader size parameter of 1.7, blended when the game's UseAlpha
 * setting is on. Update lowers the drawn model by half its Up vector.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Storage;
using Microsoft.Xna.Framework.Input;


namespace Inject.Entities
{
    //an entity does what ever he wants....
    public class Tentacle : Entity
    {
        private int m_iThinkTimer;

        public Tentacle(Core core, int iSpline, float u, float a)
            : base(core, iSpline, u, a, 100f, EntityType.Tentacle)
        {
            //define enemy type, radius and acceleration
            m_eRole = EntityRole.ImmuneEnemy;
            m_fSize = 0.1f;
            m_fSizeSqr = 0.09f;
            m_fAcc = 0;

            //cosmetics
            m_fStandardScale = 0.4f;
            m_bRotationOn = false;
            m_extModel = Mod.tentacle;

            m_bUnmovable = true;
            m_bDrawDeeper = true;
            m_bTargetable = false;
            m_bUnstoppable = true;

            m_target = m_entityMan.Player;

            m_iThinkTimer = 0;
        }


        public override void Draw(GameTime gameTime)
        {
            float fTimeElapsed = gameTime.ElapsedGameTime.Milliseconds / 1000f;
            m_fAnimationTimer += fTimeElapsed;

            m_fStandardScale = 0.1f;
            base.Draw(gameTime);




            // Without UseAlpha, the second pass uses whatever blend state is current.
            if (m_game.UseAlpha)
            {
                m_core.GraphicsDevice.RenderState.AlphaBlendEnable = true;
                m_core.GraphicsDevice.RenderState.AlphaTestEnable = true;
                m_core.GraphicsDevice.RenderState.BlendFactor = new Color(0.5f, 0.5f, 0.5f, 0.5f);
                m_core.GraphicsDevice.RenderState.SourceBlend = Blend.BlendFactor;
                m_core.GraphicsDevice.RenderState.DestinationBlend = Blend.InverseBlendFactor;
                m_core.GraphicsDevice.RenderState.BlendFunction = BlendFunction.Max;
            }


            // Set on the shared effect and not reset here, so later draws with that effect see 1.7
            // unless they set their own value.
            Eff.perPixelSpotFX.Parameters["xFlingingSize"].SetValue(1.7f);
            m_fStandardScale = 0.11f;
            base.Draw(gameTime);

            // Alpha states are switched off after both passes, whether or not UseAlpha enabled
            // them.
            this.m_core.GraphicsDevice.RenderState.AlphaBlendEnable = false;
            this.m_core.GraphicsDevice.RenderState.AlphaTestEnable = false;

        }

        public override void Update(GameTime gameTime)
        {
            base.Update(gameTime);
            m_vDrawTranslation = -m_vUp / 2f;
        }
    }
}
