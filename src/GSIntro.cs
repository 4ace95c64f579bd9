/*
 * Runs the intro screen, which puts timed text sprites on a white background until the player
 * skips it or ten seconds of game time pass. Each time event fires once, when total game time
 * reaches its threshold, and its index picks which texts ExecuteTimeEvent adds to the
 * SpriteInterpolator. The interpolator then animates and draws those sprites every frame.
 * Initialize must run before Update or Draw, because it creates both the sprite batch and the
 * interpolator.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

namespace Inject
{
    public class GSIntro : DrawableGameComponent
    {
        Core m_core;
        SpriteBatch m_spriteBatch;
        public SpriteInterpolator m_spriteInter;

        /// <summary>
        /// One entry per scripted event; On stays true until the event has fired.
        /// </summary>
        TimeEvent[] m_aTimeEvents;
        int m_iTimeEvents;

        public GSIntro(Core core)
            : base(core) {
                m_core = core;

                // The event times are 0, 1 and 4 seconds, and each index matches a case in
                // ExecuteTimeEvent.
                m_iTimeEvents = 3;
                m_aTimeEvents = new TimeEvent[m_iTimeEvents];

                // Sprite 0
                m_aTimeEvents[0].Time = 0f;
                
                // Sprite 1 and 2
                m_aTimeEvents[1].Time = 1.0f;

                m_aTimeEvents[2].Time = 4f;


                // Arm every event so Update can fire it once.
                for (int i = 0; i < m_iTimeEvents; i++)
                    m_aTimeEvents[i].On = true;
        }

        public override void Initialize() {
            m_spriteBatch = new SpriteBatch(m_core.GraphicsDevice);
            m_spriteInter = new SpriteInterpolator(4, Fnt.newFont);
            base.Initialize();
        }

        public override void Update(GameTime gameTime) {


            KeyboardState ks = Keyboard.GetState();
            GamePadState gs = GamePad.GetState(PlayerIndex.One);
            // Any click, Enter, Space or gamepad A, or more than 10 seconds of total game time,
            // requests the menu. The rest of this Update still runs in the same frame.
            if (Mouse.GetState().LeftButton == ButtonState.Pressed ||
                ks.IsKeyDown(Keys.Enter) || ks.IsKeyDown(Keys.Space) || gs.Buttons.A == ButtonState.Pressed
                ||gameTime.TotalGameTime.TotalSeconds > 10
                ) {
                m_core.ChangeGameState(GameState.Menu);
            }

            float fTime = (float)gameTime.TotalGameTime.TotalSeconds;
            // On is cleared before the event runs, so no event repeats. If one frame passes
            // several thresholds, all of them fire in index order.
            for (int i = 0; i < m_iTimeEvents; i++) {
                if (m_aTimeEvents[i].On && fTime >= m_aTimeEvents[i].Time) {
                    m_aTimeEvents[i].On = false;
                    ExecuteTimeEvent(i);
                }
            }
            m_spriteInter.Update(gameTime);

            base.Update(gameTime);
        }

        public void ExecuteTimeEvent(int i) {

            // Indices without a case are ignored.
            switch (i) {
                default: 
                    break;
                case 0:
                    CreateFlyingText("a game by", -100, true, 0.4f);
                    break;
                case 1:
                    CreateFlyingText("Jonas Brenner", 0, false, 0.3f);
                    CreateFlyingText("Tobias Kellner", 70, true, 0.3f);

                    break;
                case 2:
                    CreateStandingText("INJECT", 0, 1f);
                    break;

            }

        }

        public void CreateFlyingText(string sText, float fOffsetY, bool bLeft, float fScale) {
            // Both branches build the same sprite on the row RESY/2 + fOffsetY. The first two
            // points lie 10 pixels either side of the horizontal centre, and the other two at x =
            // 0 and x = RESX. bLeft only swaps the order of those two edge points.
            if (bLeft)
                m_spriteInter.AddSprite(
                    new Vector2(Core.RESX / 2 - 10, Core.RESY / 2+fOffsetY),
                    new Vector2(Core.RESX / 2 + 10, Core.RESY / 2+fOffsetY),
                    new Vector2(0, Core.RESY / 2+fOffsetY),
                    new Vector2(Core.RESX, Core.RESY / 2+fOffsetY),
                    new Vector4(.7f, .2f, .2f, 1),
                    new Vector4(.7f, .2f, .2f, 1),
                    fScale,
                    fScale,
                    4f,
                    .3f,
                    sText);
            else
                m_spriteInter.AddSprite(
                    new Vector2(Core.RESX / 2 - 10, Core.RESY / 2+fOffsetY),
                    new Vector2(Core.RESX / 2 + 10, Core.RESY / 2+fOffsetY),
                    new Vector2(Core.RESX, Core.RESY / 2+fOffsetY),
                    new Vector2(0, Core.RESY / 2+fOffsetY),
                    new Vector4(.7f, .2f, .2f, 1),
                    new Vector4(.7f, .2f, .2f, 1),
                    fScale,
                    fScale,
                    4f,
                    .3f,
                    sText);
        }
        public void CreateStandingText(string sText, float fOffsetY, float fScale) {
            // All four points are the centre shifted by fOffsetY, so the text stays in place. The
            // second scale is 0.2 larger, for example 1 becomes 1.2.
            m_spriteInter.AddSprite(
                new Vector2(Core.RESX / 2, Core.RESY / 2+fOffsetY),
                new Vector2(Core.RESX / 2, Core.RESY / 2+fOffsetY),
                new Vector2(Core.RESX / 2, Core.RESY / 2+fOffsetY),
                new Vector2(Core.RESX / 2, Core.RESY / 2+fOffsetY),
                new Vector4(.7f, .2f, .2f, 1),
                new Vector4(.7f, .2f, .2f, 1),
                fScale,
                fScale+0.2f,
                4f,
                1,
                sText);
        }

        public override void Draw(GameTime gameTime) {

            // The screen is cleared to white every frame before all sprites are drawn in one
            // batch.
            m_core.GraphicsDevice.Clear(Color.White);

            m_spriteBatch.Begin();
            m_spriteInter.Draw(m_spriteBatch);
            m_spriteBatch.End();
            base.Draw(gameTime);
        }
    }
}
