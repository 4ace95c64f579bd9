/*
 * Plays a timed credits screen on a white background. The constructor fixes a schedule of event
 * times in seconds, Initialize resets the clock and re-arms every event, and Update advances the
 * clock and fires each armed event once its time has passed. Events push text sprites into a
 * SpriteInterpolator, which animates and draws them. The event at 25 seconds returns to the menu,
 * and Space or the pad's A button returns early.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace Inject
{
    class Credits : DrawableGameComponent
    {
        private Core m_core;
        private SpriteBatch m_spriteBatch;
        /// <summary>
        /// Public field rebuilt on each Initialize, so sprites from an earlier visit are dropped.
        /// </summary>
        public SpriteInterpolator m_spriteInter;
        /// <summary>
        /// Time is seconds since entering the screen; On marks an event that has not fired yet.
        /// </summary>
        private TimeEvent[] m_aTimeEvents;
        private int m_iTimeEvents;
        private AnimatedCharacter m_aniChar;
        private float m_fCreditsTimer;

        public Credits(Core core)
            : base(core)
        {
            m_core = core;

            m_iTimeEvents = 9;
            m_aTimeEvents = new TimeEvent[m_iTimeEvents];

            // Events fire at 0 and 1 s, the closing message at 20 s and the return to the menu at
            // 25 s; the order of times follows the order of indices.
            m_aTimeEvents[0].Time = 0;
            m_aTimeEvents[1].Time = 1;
            m_aTimeEvents[2].Time = 7;
            m_aTimeEvents[3].Time = 8;
            m_aTimeEvents[4].Time = 13;
            m_aTimeEvents[5].Time = 14;
            m_aTimeEvents[6].Time = 20;
            m_aTimeEvents[7].Time = 25;
        }

        public override void Initialize()
        {
            // Built here, not in the constructor, because the graphics device exists only after
            // the game has loaded; each visit creates a new batch.
            m_spriteBatch = new SpriteBatch(m_core.GraphicsDevice);
            m_spriteInter = new SpriteInterpolator(4, Fnt.newFont);
            m_fCreditsTimer = 0;
            // Re-arms every event so a later visit replays the full schedule.
            for (int i = 0; i < m_iTimeEvents; ++i) m_aTimeEvents[i].On = true;

            base.Initialize();
        }
        public override void Update(GameTime gameTime)
        {
            KeyboardState ks = Keyboard.GetState();
            GamePadState gs = GamePad.GetState(PlayerIndex.One);
            // While the input is held, ChangeGameState is called on each update; the rest of this
            // update still runs, so events due this frame can still fire.
            if (ks.IsKeyDown(Keys.Space) || gs.Buttons.A == ButtonState.Pressed)
            {
                m_core.ChangeGameState(GameState.Menu);
            }

            m_fCreditsTimer += (float)gameTime.ElapsedGameTime.TotalSeconds;
            for (int i = 0; i < m_iTimeEvents; ++i)
            {
                // An event fires on the first update at or after its time. If a long frame passes
                // several times at once, all of them fire in the same update, in index order.
                if (m_aTimeEvents[i].On && m_fCreditsTimer >= m_aTimeEvents[i].Time)
                {
                    m_aTimeEvents[i].On = false;
                    ExecuteTimeEvent(i);
                }
            }
            m_spriteInter.Update(gameTime);

            base.Update(gameTime);
        }

        /// <summary>
        /// Maps an event index to its action; an index without a case does nothing.
        /// </summary>
        public void ExecuteTimeEvent(int i)
        {
            switch (i)
            {
                case 0:
                    // Offsets are pixels from the vertical centre, and bLeft picks which way the
                    // text travels.
                    CreateFlyingText("Programming, Models and Idea", -100, true, 0.2f);
                    break;
                case 1:
                    CreateFlyingText("Alex Brandt", 0, false, 0.3f);
                    CreateFlyingText("Sam Novak", 70, true, 0.3f);
                    break;
                case 2:
                    CreateFlyingText("Fonts used", -130, true, 0.4f);
                    break;
                case 3:
                    CreateFlyingText("Blitzkrieg NF", 30, false, 0.3f);
                    CreateFlyingText("28 Days Later", 100, true, 0.3f);
                    CreateFlyingText("Numfont", -40, false, 0.3f);
                    break;
                case 4:
                    CreateFlyingText("Special thanks to", -100, true, 0.3f);
                    break;
                case 5:
                    CreateFlyingText("Chris Weller", 0, false, 0.34f);
                    CreateFlyingText("Jordan Reeve", 70, true, 0.34f);
                    break;
                case 6:
                    CreateFlyingText("Thank you\n for playing!", 0, true, 0.6f);
                    break;
                case 7:
                    m_core.ChangeGameState(GameState.Menu);
                    break;
            }
        }

        /// <summary>
        /// Adds a red text sprite whose first two points sit 10 px either side of centre, at x 502
        /// and 522, and whose last two lie on the screen edges at the same height; e.g. offset -100
        /// gives y 284. With bLeft the third point is x 0 and the fourth x 1024; otherwise the two
        /// edges swap.
        /// </summary>
        public void CreateFlyingText(string sText, float fOffsetY, bool bLeft, float fScale)
        {
            if (bLeft)
            {
                m_spriteInter.AddSprite(
                new Vector2(Core.RESX / 2 - 10, Core.RESY / 2 + fOffsetY),
                new Vector2(Core.RESX / 2 + 10, Core.RESY / 2 + fOffsetY),
                new Vector2(0, Core.RESY / 2 + fOffsetY),
                new Vector2(Core.RESX, Core.RESY / 2 + fOffsetY),
                new Vector4(0.7f, 0.2f, 0.2f, 1),
                new Vector4(0.7f, 0.2f, 0.2f, 1),
                fScale, fScale, 4.0f, 0.3f, sText);
            }
            else
            {
                m_spriteInter.AddSprite(
                new Vector2(Core.RESX / 2 - 10, Core.RESY / 2 + fOffsetY),
                new Vector2(Core.RESX / 2 + 10, Core.RESY / 2 + fOffsetY),
                new Vector2(Core.RESX, Core.RESY / 2 + fOffsetY),
                new Vector2(0, Core.RESY / 2 + fOffsetY),
                new Vector4(0.7f, 0.2f, 0.2f, 1),
                new Vector4(0.7f, 0.2f, 0.2f, 1),
                fScale, fScale, 4.0f, 0.3f, sText);
            }
        }

        /// <summary>
        /// Works like CreateFlyingText but puts all four points at the centre (512, 384 + offset),
        /// makes the second scale 0.2 larger, and passes 1.0 instead of 0.3 as the last number.
        /// </summary>
        public void CreateStandingText(string sText, float fOffsetY, float fScale)
        {
            m_spriteInter.AddSprite(
                new Vector2(Core.RESX / 2, Core.RESY / 2 + fOffsetY),
                new Vector2(Core.RESX / 2, Core.RESY / 2 + fOffsetY),
                new Vector2(Core.RESX / 2, Core.RESY / 2 + fOffsetY),
                new Vector2(Core.RESX / 2, Core.RESY / 2 + fOffsetY),
                new Vector4(0.7f, 0.2f, 0.2f, 1),
                new Vector4(0.7f, 0.2f, 0.2f, 1),
                fScale, fScale + 0.2f, 4.0f, 1.0f, sText);
        }

        public override void Draw(GameTime gameTime)
        {
            // The whole screen is cleared to white each frame before the sprites are drawn in one
            // batch.
            m_core.GraphicsDevice.Clear(Color.White);
            m_spriteBatch.Begin();
            m_spriteInter.Draw(m_spriteBatch);
            m_spriteBatch.End();

            base.Draw(gameTime);
        }
    }
}
