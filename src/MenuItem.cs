/*
 * Menu entry component that draws one line of text and reports whether a point lies over it.
 * Update works out a pulsing scale and measures the text with the same scale Draw uses, so Width
 * and Height match what is on screen. IsMouseOver tests against that box. Text is anchored at its
 * left edge and vertical middle, which is why the hit test spans Height/2 above and below
 * Position.Y.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Storage;
using Inject.Lasers;




namespace Inject
{
    public class MenuItem : Microsoft.Xna.Framework.DrawableGameComponent
    {
        public static readonly Color DefaultColor = Color.Black;
        /// <summary>
        /// Selected items are drawn in dark red at the pulsing scale, others in black at Scale.
        /// </summary>
        public static readonly Color SelectedColor = Color.DarkRed;
        public static readonly Color EdgeColor = Color.Black;

        /// <summary>
        /// Shared batch handed in by the owner; Draw only calls DrawString on it, so Begin and End
        /// belong to the caller.
        /// </summary>
        SpriteBatch m_spriteBatch;

        /// <summary>パレント取得</summary>
        internal Core Core { get; private set;}

        /// <summary>項目の取得</summary>
        internal string ItemText { get; private set; }

        /// <summary>選択しているかどうか</summary>
        internal bool IsSelected { get; set; }

        /// <summary>座標</summary>
        internal Vector2 Position { get; private set; }

        /// <summary>幅</summary>
        internal float Width { get; private set; }

        /// <summary>高さ</summary>
        internal float Height { get; private set; }

        /// <summary>倍率</summary>
        public float Scale = 0.4f;

        /// <summary>ポップの倍率</summary>
        private float Pulse {get;set;}

        /// <summary>Pulse * Scale</summary>
        private float ScaledPulse { get; set; }
        
        /// <summary>コンストラクタ</summary>
        /// <param name="itemText">項目名</param>
        /// <param name="core">親</param>
        /// <param name="spriteBatch">描画するSpriteBatch</param>
        /// <param name="position">座標</param>
        public MenuItem(string itemText, Core core, SpriteBatch spriteBatch, Vector2 position)
            : this(itemText, false, core, spriteBatch, 
            position)
        {
        }

        /// <summary>コンストラクタ</summary>
        /// <param name="itemText">項目名</param>
        /// <param name="isSelected">選択されているかどうか</param>
        /// <param name="core">親</param>
        /// <param name="spriteBatch">描画するSpriteBatch</param>
        /// <param name="position">座標</param>
        public MenuItem(string itemText, bool isSelected, Core core, SpriteBatch spriteBatch,
            Vector2 position)
            : base(core)
        {
            ItemText = itemText;
            IsSelected = isSelected;
            Core = core;
            Position = position;
            m_spriteBatch = spriteBatch;
        }

        /// <summary>
        /// 描画
        /// </summary>
        /// <param name="gameTime"></param>
        public override void Draw(GameTime gameTime)
        {
            //項目に応じて、文字色を変える
            Color color = IsSelected ? SelectedColor : DefaultColor;

            //文字列の位置を調整
            Vector2 textPosition = new Vector2(0, Fnt.newFont.LineSpacing / 2);


            //文字列の描画
            m_spriteBatch.DrawString(Fnt.newFont, ItemText, Position, color,
                0f, textPosition,
                IsSelected ? ScaledPulse : Scale, SpriteEffects.None, 0);
        }

        /// <summary>
        /// 更新
        /// </summary>
        /// <param name="gameTime"></param>
        public override void Update(GameTime gameTime)
        {
            // Pulse swings between 1.1 and 1.3 with a period of π seconds: sine plus one spans 0
            // to 2, and times 0.1 that gives 0 to 0.2. With Scale 0.4, a selected item scales
            // between 0.44 and 0.52.
            Pulse = ((float)Math.Sin(gameTime.TotalGameTime.TotalSeconds * 2) + 1) * 0.1f + 1.1f;
            ScaledPulse = Pulse * Scale;


            //文字列のサイズを取得
            Vector2 size = Fnt.newFont.MeasureString(ItemText) * (IsSelected ? ScaledPulse : Scale);
            // Width and Height stay 0 until the first Update, so until then the hit box is a
            // single point.
            Width = size.X;
            Height = size.Y;
        }

        /// <summary>
        /// 座標上にマウスがあるかどうか
        /// </summary>
        /// <param name="x">X座標</param>
        /// <param name="y">Y座標</param>
        /// <returns>マウスがあればtrue</returns>
        public bool IsMouseOver(int x, int y)
        {
            // Bounds are inclusive; for example, Position (100, 200), Width 80 and Height 30
            // accept x from 100 to 180 and y from 185 to 215.
            if (x >= Position.X && x <= Position.X + Width && y >= Position.Y - (Height / 2) && y <= Position.Y + (Height / 2))
            {
                return true;
            }
            else
            {
                return false;
            }
        }
    }




}
