/*
 * Stationary, untargetable hazard that hurts the player on contact. It keeps the player as its
 * target, and each Draw pushes and damages the player when within 2 units, then renders.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Storage;
using Microsoft.Xna.Framework.Input;


namespace Inject.Entities
{
    //an entity does what ever he wants....
    public class ColumnThingy : Entity
    {
        private int m_iThinkTimer;

        public ColumnThingy(Core core, int iSpline, float u, float a)
            : base(core, iSpline, u, a, 100f, EntityType.ColumnThingy)
        {
            //define enemy type, radius and acceleration
            m_eRole = EntityRole.ImmuneEnemy;
            m_fSize = 0.1f;
            // Squared radius of 4, matching the 2-unit contact range checked in Draw.
            m_fSizeSqr = 2 * 2 * 1f;
            m_fAcc = 0;

            //cosmetics
            m_fStandardScale = 1f;
            m_bRotationOn = false;
            m_extModel = Mod.columnThingy;

            m_bUnmovable = true;
            m_bUnstoppable = true;
            m_bDrawDeeper = true;
            m_bTargetable = false;

            m_target = core.Game.Player;

            m_iThinkTimer = 0;
        }


        public override void Draw(GameTime gameTime)
        {
            float fTimeElapsed = gameTime.ElapsedGameTime.Milliseconds / 1000f;
            m_fAnimationTimer += fTimeElapsed;

            // Overrides the constructor's scale of 1 on every draw.
            m_fStandardScale = 0.5f;

            m_core.GraphicsDevice.RenderState.DepthBufferWriteEnable = true;
            m_effect.Parameters["xTexture2"].SetValue(Tex.redCaustics);

            float fSqrDist = Vector3.DistanceSquared(m_target.Pos, m_vPos);
            // Within 2 units the player is pushed with strength 25 and takes 100 damage per
            // second, e.g. 1.6 on a 16 ms frame; this runs in Draw, so it is tied to frames that
            // draw this entity.
            if (fSqrDist < 2 * 2)
            {

                m_target.Push(this, 2500 / 100f);
                m_target.SimpleDamage(100 * (float)gameTime.ElapsedGameTime.TotalSeconds);
                m_game.CreateScreenBlood();
                
            }

            base.Draw(gameTime);


        }

        public override void Update(GameTime gameTime)
        {
            base.Update(gameTime);
            // Lowers the drawn model by a third of its Up vector.
            m_vDrawTranslation = -m_vUp / 3f;
        }
    }
}
