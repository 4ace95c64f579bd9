/*
 * Runs the title menu as a drawable game component, with four menu items and a field of drifting
 * blood cells behind them. Each Update reads the keyboard, the first gamepad and the mouse to move
 * a highlight through the items, and switches the core's game state or exits when an activation
 * input is released. It also animates twenty spinning blood-cell models drifting upward.
 * Initialize must run before Update or Draw, because it creates the item list, the sprite batch
 * every item draws through, and the fixed view-projection matrix.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

namespace Inject
{
    public class GSMenu : DrawableGameComponent
    {
        #region Declarations
        /// <summary>
        /// The numeric value is added straight to the selection index, so Up moves toward the first
        /// item and Down toward the last.
        /// </summary>
        protected enum Direction
        {
            Up = -1,
            Down = 1
        }

        protected Core m_core;
        protected IList<MenuItem> m_aItems;
        protected SpriteBatch m_spriteBatch;
        /// <summary>
        /// Index of the highlighted entry in m_aItems; mouse hover, navigation keys and activation
        /// all read and write this one value.
        /// </summary>
        protected int m_iSel;
        /// <summary>
        /// Seconds since the last navigation step; a new step is only taken once this exceeds 0.1.
        /// </summary>
        protected float m_fTimeSinceLastKey;
        protected Matrix m_mViewProj;
        protected int m_iBloodCells;
        protected Matrix[] m_amBloodCellWorld;
        protected Vector3[] m_avPositions;
        protected Vector3[] m_avVelocity;
        /// <summary>
        /// Seconds since Initialize; activation input is ignored until this passes 0.2, so a button
        /// still held from the previous screen does not pick an item.
        /// </summary>
        float m_fTimer;
        bool m_bLMouse;
        /// <summary>
        /// Set while an activation input is held; the choice is made on the first frame it is no
        /// longer held, that is, on release.
        /// </summary>
        bool m_bAnyKey;

        public static readonly Vector2 topleft = Vector2.Zero;
        public static readonly Vector2 TopMargin = new Vector2(150, 400);
        /// <summary>
        /// Added twice between consecutive items, giving an 80-pixel gap below each item's height.
        /// </summary>
        public static readonly Vector2 offset = new Vector2(0, 40);
        #endregion

        #region Constructors
        public GSMenu(Core core)
            : base(core)
        {
            m_core = core;
            m_iBloodCells = 20;
            m_amBloodCellWorld = new Matrix[m_iBloodCells];
            m_avPositions = new Vector3[m_iBloodCells];
            m_avVelocity = new Vector3[m_iBloodCells];

            // Random start: x in [1, 7), y in [-10, 4), z in [0, 1); upward speed in [0.1, 1.1)
            // units per second, with a small x drift and a z drift in [0, 0.05).
            for (int i = 0; i < m_iBloodCells; i++)
            {
                m_avPositions[i] = new Vector3(1 + (float)MathHelper.Rnd.NextDouble() * 6,
                                               (float)MathHelper.Rnd.NextDouble() * 14 - 10,
                                               (float)MathHelper.Rnd.NextDouble());
                m_avVelocity[i] = new Vector3((float)MathHelper.Rnd.NextDouble() * 0.05f - 0.025f,
                                              (float)MathHelper.Rnd.NextDouble() + 0.1f,
                                              0.05f * (float)MathHelper.Rnd.NextDouble());
            }
        }
        #endregion

        #region Core Methods
        public override void Initialize()
        {
            m_fTimer = 0;
            m_core.IsMouseVisible = true;
            m_aItems = new List<MenuItem>();
            m_spriteBatch = new SpriteBatch(m_core.GraphicsDevice);
            // The list and the sprite batch must exist first, because fillMenu adds to the list
            // and hands the batch to every item.
            fillMenu();
            m_iSel = 0;
            m_fTimeSinceLastKey = 0.0f;
            float vx = 0.0f;
            float vy = 0.0f;
            float vz = 10.0f;
            float vfov = (float)Math.PI / 3.0f;
            float vn = 0.1f;
            float vf = 100.0f;
            // Fixed camera at (0, 0, 10) looking at the origin, with a 60-degree field of view,
            // 4:3 aspect and depth range 0.1 to 100; it is combined once here and reused for every
            // cell.
            m_mViewProj = Matrix.CreateLookAt(new Vector3(vx, vy, vz), Vector3.Zero, Vector3.Up) *
            Matrix.CreatePerspectiveFieldOfView(vfov, 4.0f / 3.0f, vn, vf);
            base.Initialize();
        }
        public override void Update(GameTime gameTime)
        {
            UpdateMenuStatus(gameTime);
            UpdateBloodCells(gameTime);
            m_fTimer += (float)gameTime.ElapsedGameTime.TotalSeconds;
        }
        #endregion

        #region Update Methods
        private void ChooseSomething(int iSel)
        {
            // Indices follow the order in which fillMenu adds items: 0 starts the game, hides the
            // cursor and plays the game cue, 1 goes to ComingSoon, 2 to Credits and 3 exits; any
            // other index does nothing.
            switch (iSel)
            {
                case 0:
                    {
                        m_core.ChangeGameState(GameState.Game);
                        m_core.IsMouseVisible = false;
                        m_core.PlayCue("game");

                        break;
                    }
                case 1:
                    {
                        m_core.ChangeGameState(GameState.ComingSoon);
                        break;
                    }
                case 2:
                    {
                        m_core.ChangeGameState(GameState.Credits);
                        break;
                    }
                case 3:
                    {
                        m_core.Exit();
                        break;
                    }
            }
        }

        protected virtual void UpdateMenuStatus(GameTime gameTime)
        {
            //Update Key or Button Input
            KeyboardState kbdState = Keyboard.GetState();
            GamePadState gpadState = GamePad.GetState(PlayerIndex.One);
            MouseState mouseState = Mouse.GetState();


            // Every item is updated, and any item under the cursor becomes the selection, so a
            // resting mouse overrides keyboard navigation on every frame.
            for (int i = 0; i < m_aItems.Count; i++)
            {
                m_aItems[i].Update(gameTime);
                if (m_aItems[i].IsMouseOver(mouseState.X, mouseState.Y))
                {
                    m_aItems[m_iSel].IsSelected = false;
                    m_iSel = i;
                    m_aItems[m_iSel].IsSelected = true;
                }
            }

            // Latches on press and acts on release: frames with a press only set m_bAnyKey, and
            // the first later frame without any of these inputs calls ChooseSomething with the
            // current selection.
            if ((mouseState.LeftButton == ButtonState.Pressed ||
            kbdState.IsKeyDown(Keys.Enter) ||
            kbdState.IsKeyDown(Keys.Space) ||
            (gpadState.Buttons.Start == ButtonState.Pressed ||
            gpadState.Buttons.A == ButtonState.Pressed)) && m_fTimer > 0.2f)
            {
                m_bAnyKey = true;
            }
            else
            {
                if (m_bAnyKey)
                {
                    ChooseSomething(m_iSel);
                    m_bAnyKey = false;
                }
            }

            // Navigation repeats at most every 0.1 seconds while held; the timer stops growing
            // once past the limit, so the next press after a pause acts at once.
            if (m_fTimeSinceLastKey > 0.1f)
            {
                if (kbdState.IsKeyDown(Keys.Down) || kbdState.IsKeyDown(Keys.S) ||
                    kbdState.IsKeyDown(Keys.Left) || kbdState.IsKeyDown(Keys.A) ||
                    gpadState.DPad.Left == ButtonState.Pressed || gpadState.DPad.Down == ButtonState.Pressed)
                {
                    m_fTimeSinceLastKey = 0.0f;
                    SelectOtherItem(Direction.Down);
                }
                // This check is separate from the one above, so holding keys from both groups
                // steps down and back up in the same frame.
                if (kbdState.IsKeyDown(Keys.Up) || kbdState.IsKeyDown(Keys.W) ||
                    kbdState.IsKeyDown(Keys.Right) || kbdState.IsKeyDown(Keys.D) ||
                    gpadState.DPad.Right == ButtonState.Pressed || gpadState.DPad.Up == ButtonState.Pressed)
                {
                    m_fTimeSinceLastKey = 0.0f;
                    SelectOtherItem(Direction.Up);
                }
            }
            else
            {
                // Milliseconds is a whole number, so sub-millisecond parts of each frame are
                // dropped from the count.
                m_fTimeSinceLastKey += (float)gameTime.ElapsedGameTime.Milliseconds / 1000.0f;
            }
        }

        protected virtual void UpdateBloodCells(GameTime gameTime)
        {
            for (int i = 0; i < m_iBloodCells; i++)
            {
                // Cells that rise above y = 7 wrap to y = -7; cells that start below -7 first rise
                // into that range.
                m_avPositions[i] += m_avVelocity[i] * (float)gameTime.ElapsedGameTime.TotalSeconds;
                if (m_avPositions[i].Y > 7)
                    m_avPositions[i].Y = -7;
                // In row-vector order the cell is scaled to 0.3, then rotated by time-driven yaw,
                // pitch and roll, then moved to its position; the index-based phase offsets keep
                // the cells out of step.
                m_amBloodCellWorld[i] = Matrix.CreateScale(0.3f);
                m_amBloodCellWorld[i] *= Matrix.CreateFromYawPitchRoll(
                    (float)Math.Cos(gameTime.TotalGameTime.TotalSeconds + i * 100),
                    (float)Math.Sin(gameTime.TotalGameTime.TotalSeconds - i * 20),
                    (float)Math.Cos(gameTime.TotalGameTime.TotalSeconds * 2));
                m_amBloodCellWorld[i] *= Matrix.CreateTranslation(m_avPositions[i]);
            }
        }
        #endregion

        #region Drawing Methods
        public override void Draw(GameTime gameTime)
        {
            // The cells are drawn after the sprite batch ends, so they appear over the menu text.
            m_core.GraphicsDevice.Clear(Color.White);

            DrawMenu(gameTime);
            DrawBloodCells(gameTime);
        }

        protected virtual void DrawMenu(GameTime gameTime)
        {
            m_spriteBatch.Begin();

            for (int i = 0; i < m_aItems.Count; i++)
            {
                m_aItems[i].Draw(gameTime);
            }

            m_spriteBatch.End();
        }

        protected virtual void DrawBloodCells(GameTime gameTime)
        {
            // Every cell draws mesh 0 of the high-detail model once, with that cell's combined
            // world-view-projection set on the shader just before the draw.
            Eff.perPixelSpotFX.CurrentTechnique = Eff.perPixelSpotFX.Techniques["Silhouette"];
            for (int i = 0; i < m_iBloodCells; i++)
            {
                Eff.perPixelSpotFX.Parameters["xWorldViewProj"].SetValue(m_amBloodCellWorld[i] * m_mViewProj);
                Mod.bloodvessel.ModelHigh.Meshes[0].Draw();
            }
        }
        #endregion

        #region Helper Methods
        protected virtual void SelectOtherItem(Direction direction)
        {
            m_aItems[m_iSel].IsSelected = false;
            // Wraps at both ends. With four items, 3 + 1 gives 4 % 4 = 0, and 0 - 1 gives -1
            // because the C# remainder keeps the sign, which is then reset to 3. The list must be
            // non-empty.
            m_iSel = (m_iSel + (int)direction) % m_aItems.Count;
            if (m_iSel < 0)
                m_iSel = m_aItems.Count - 1;
            m_aItems[m_iSel].IsSelected = true;
        }

        protected virtual void fillMenu()
        {
            MenuItem inject = new MenuItem("Inject", true, m_core, m_spriteBatch, topleft + TopMargin);
            // Each item sits below the previous one by that item's height plus two offsets; with
            // the first item at (150, 400) and height h, Options lands at y = 480 + h.
            MenuItem options = new MenuItem("Options", false, m_core, m_spriteBatch, inject.Position + offset + offset + new Vector2(0, inject.Height));
            MenuItem credits = new MenuItem("Credits", false, m_core, m_spriteBatch, options.Position + offset + offset + new Vector2(0, options.Height));
            MenuItem exit = new MenuItem("Exit", false, m_core, m_spriteBatch, credits.Position + offset + offset + new Vector2(0, credits.Height));

            m_aItems.Add(inject);
            m_aItems.Add(options);
            m_aItems.Add(credits);
            m_aItems.Add(exit);
        }
        #endregion

    }
}
