/*
 * Shows a placeholder menu screen with two lines of text and a single Back item. Update polls
 * input at most about every 0.05 seconds. Enter or gamepad Start returns to the main menu
 * regardless of selection. A left mouse click does so only while item 0 is selected.
 */
namespace Inject
{
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Graphics;
    using Microsoft.Xna.Framework.Input;

    /// <summary>
    /// Coming soon menu
    /// </summary>
    class ComingSoon : GSMenu
    {
        Vector2 spaceThatLine,spaceThatSide;

        public ComingSoon(Core core):
            base(core)
        {
            
        }

        
        public override void Initialize()
        {
            // Text is indented 50 pixels from the shared menu offset; the second line sits exactly
            // one font line spacing below the first.
            spaceThatSide = new Vector2(50,0) + GSMenu.offset;
            spaceThatLine = new Vector2(0, Fnt.newFont.LineSpacing) + spaceThatSide;
            base.Initialize();
        }

        protected override void DrawMenu(GameTime gameTime)
        {
            m_spriteBatch.Begin();
            m_spriteBatch.DrawString(Fnt.newFont, "Coming", spaceThatSide, MenuItem.DefaultColor);
            m_spriteBatch.DrawString(Fnt.newFont,  "soon...", spaceThatLine, MenuItem.DefaultColor);
            for (int i = 0; i < m_aItems.Count; i++)
                m_aItems[i].Draw(gameTime);

            m_spriteBatch.End();
        }

        protected override void UpdateMenuStatus(GameTime gameTime)
        {
            for (int i = 0; i < m_aItems.Count; i++)
                m_aItems[i].Update(gameTime);

            // Debounce: time accumulates until it passes 0.05 s, then input is read once and the
            // timer restarts from zero, whether or not a key was pressed.
            if ( m_fTimeSinceLastKey  > 0.05f )
            {
                m_fTimeSinceLastKey = 0;
                if ( (m_iSel == 0 && Mouse.GetState().LeftButton == ButtonState.Pressed) ||
                    (Keyboard.GetState().IsKeyDown(Keys.Enter) || GamePad.GetState(PlayerIndex.One).Buttons.Start == ButtonState.Pressed))
                {
                    m_core.ChangeGameState(GameState.Menu);
                }
            }
            else
            {
                // Milliseconds is only the millisecond part of the elapsed span, which is enough
                // for per-frame deltas below one second.
                m_fTimeSinceLastKey += gameTime.ElapsedGameTime.Milliseconds/1000.0f;
            }
           
        }

        protected override void fillMenu()
        {
        
            MenuItem mi;
            //menu options
            
            mi = new MenuItem("Back", true,  m_core, m_spriteBatch,
                GSMenu.topleft + GSMenu.TopMargin*1.5f);
            m_aItems.Add(mi);         
        }

      /// <summary>
      /// With only one item there is nothing to move to, so direction input is ignored.
      /// </summary>
      protected override void SelectOtherItem(Direction direction)
      {

      }
    }
}
