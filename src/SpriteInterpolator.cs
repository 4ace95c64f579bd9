/*
 * Animates a fixed pool of textured or text sprites through three timed phases: a fade-in toward
 * the start values, a main phase blending start values into end values, and a fade-out toward the
 * fade-out values, after which the slot is freed. The AddSprite overloads claim the first free
 * slot, Update advances every active slot by elapsed time, and Draw renders each active slot into
 * a SpriteBatch the caller has already begun. A phase of -1 marks a free slot.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Inject
{
    public class SpriteInterpolator
    {
        /// <summary>
        /// Fixed-size slot pool whose length caps how many sprites can be active at once; entries
        /// are changed in place through the array index.
        /// </summary>
        InterpolatedSprite[] m_aSprites;
        SpriteFont m_font;

        #region Construction
        public SpriteInterpolator(int iMaxSprites, SpriteFont font)
        {
            // Every slot starts free.
            m_aSprites = new InterpolatedSprite[iMaxSprites];
            for (int i = 0; i < m_aSprites.Length; i++)
            {
                m_aSprites[i].Phase = -1;
            }
            m_font = font;
        }
        #endregion

        #region Adding
        public void AddSprite(Vector2 vStart, Vector2 vEnd, Vector4 vStartColor, Vector4 vEndColor, float fStartScale, float fEndScale,
                              float fLifeTime, float fFadeTime, Texture2D tex)
        {
            // Takes the first free slot; if all slots are busy, the sprite is dropped without
            // notice. Fade positions and scales default to the start and end values, so only the
            // color changes during the fades.
            for (int i = 0; i < m_aSprites.Length; i++)
            {
                if (m_aSprites[i].Phase == -1)
                {
                    m_aSprites[i].StartColor = vStartColor;
                    m_aSprites[i].EndColor = vEndColor;
                    // Fade colors are all-zero vectors, so every sprite fades in from and out to
                    // fully transparent black.
                    m_aSprites[i].FadeInColor = new Vector4(0, 0, 0, 0);
                    m_aSprites[i].FadeOutColor = new Vector4(0, 0, 0, 0);
                    m_aSprites[i].StartPos = vStart;
                    m_aSprites[i].EndPos = vEnd;
                    m_aSprites[i].FadeInPos = vStart;
                    m_aSprites[i].FadeOutPos = vEnd;
                    m_aSprites[i].StartScale = fStartScale;
                    m_aSprites[i].EndScale = fEndScale;
                    m_aSprites[i].FadeInScale = fStartScale;
                    m_aSprites[i].FadeOutScale = fEndScale;
                    m_aSprites[i].LifeTime = fLifeTime;
                    m_aSprites[i].FadeTime = fFadeTime;
                    m_aSprites[i].Texture = tex;
                    // Position, Color and Scale are not set here; the next Update computes them
                    // from the timer.
                    m_aSprites[i].Timer = 0;
                    m_aSprites[i].Phase = 0;
                    break;
                }
            }
        }

        /// <summary>
        /// Same as the overload above, but with separate fade-in and fade-out positions, so the
        /// sprite can slide in and out.
        /// </summary>
        public void AddSprite(Vector2 vStart, Vector2 vEnd, Vector2 vFadeIn, Vector2 vFadeOut, Vector4 vStartColor, Vector4 vEndColor,
                              float fStartScale, float fEndScale, float fLifeTime, float fFadeTime, Texture2D tex)
        {
            for (int i = 0; i < m_aSprites.Length; i++)
            {
                if (m_aSprites[i].Phase == -1)
                {
                    m_aSprites[i].StartColor = vStartColor;
                    m_aSprites[i].EndColor = vEndColor;
                    m_aSprites[i].FadeInColor = new Vector4(0, 0, 0, 0);
                    m_aSprites[i].FadeOutColor = new Vector4(0, 0, 0, 0);
                    m_aSprites[i].StartPos = vStart;
                    m_aSprites[i].EndPos = vEnd;
                    m_aSprites[i].FadeInPos = vFadeIn;
                    m_aSprites[i].FadeOutPos = vFadeOut;
                    m_aSprites[i].StartScale = fStartScale;
                    m_aSprites[i].EndScale = fEndScale;
                    m_aSprites[i].FadeInScale = fStartScale;
                    m_aSprites[i].FadeOutScale = fEndScale;
                    m_aSprites[i].LifeTime = fLifeTime;
                    m_aSprites[i].FadeTime = fFadeTime;
                    m_aSprites[i].Texture = tex;
                    m_aSprites[i].Timer = 0;
                    m_aSprites[i].Phase = 0;
                    break;
                }
            }
        }

        /// <summary>
        /// Also takes separate fade-in and fade-out scales, so the sprite can grow or shrink during
        /// the fades.
        /// </summary>
        public void AddSprite(Vector2 vStart, Vector2 vEnd, Vector2 vFadeIn, Vector2 vFadeOut, Vector4 vStartColor, Vector4 vEndColor,
                              float fStartScale, float fEndScale, float fFadeInScale, float fFadeOutScale, float fLifeTime, float fFadeTime, Texture2D tex)
        {
            for (int i = 0; i < m_aSprites.Length; i++)
            {
                if (m_aSprites[i].Phase == -1)
                {
                    m_aSprites[i].StartColor = vStartColor;
                    m_aSprites[i].EndColor = vEndColor;
                    m_aSprites[i].FadeInColor = new Vector4(0, 0, 0, 0);
                    m_aSprites[i].FadeOutColor = new Vector4(0, 0, 0, 0);
                    m_aSprites[i].StartPos = vStart;
                    m_aSprites[i].EndPos = vEnd;
                    m_aSprites[i].FadeInPos = vFadeIn;
                    m_aSprites[i].FadeOutPos = vFadeOut;
                    m_aSprites[i].StartScale = fStartScale;
                    m_aSprites[i].EndScale = fEndScale;
                    m_aSprites[i].FadeInScale = fFadeInScale;
                    m_aSprites[i].FadeOutScale = fFadeOutScale;
                    m_aSprites[i].LifeTime = fLifeTime;
                    m_aSprites[i].FadeTime = fFadeTime;
                    m_aSprites[i].Texture = tex;
                    m_aSprites[i].Timer = 0;
                    m_aSprites[i].Phase = 0;
                    break;
                }
            }
        }

        public void AddSprite(Vector2 vStart, Vector2 vEnd, Vector2 vFadeIn, Vector2 vFadeOut, Vector4 vStartColor, Vector4 vEndColor,
                              float fStartScale, float fEndScale, float fLifeTime, float fFadeTime, string sText)
        {
            for (int i = 0; i < m_aSprites.Length; i++)
            {
                if (m_aSprites[i].Phase == -1)
                {
                    m_aSprites[i].StartColor = vStartColor;
                    m_aSprites[i].EndColor = vEndColor;
                    m_aSprites[i].FadeInColor = new Vector4(0, 0, 0, 0);
                    m_aSprites[i].FadeOutColor = new Vector4(0, 0, 0, 0);
                    m_aSprites[i].StartPos = vStart;
                    m_aSprites[i].EndPos = vEnd;
                    m_aSprites[i].FadeInPos = vFadeIn;
                    m_aSprites[i].FadeOutPos = vFadeOut;
                    m_aSprites[i].StartScale = fStartScale;
                    m_aSprites[i].EndScale = fEndScale;
                    m_aSprites[i].FadeInScale = fStartScale;
                    m_aSprites[i].FadeOutScale = fEndScale;
                    m_aSprites[i].LifeTime = fLifeTime;
                    m_aSprites[i].FadeTime = fFadeTime;
                    // The null texture is what makes Draw render Text with the font instead.
                    m_aSprites[i].Texture = null;
                    m_aSprites[i].Text = sText;
                    m_aSprites[i].Timer = 0;
                    m_aSprites[i].Phase = 0;
                    break;
                }
            }
        }

        /// <summary>
        /// Text form of the overload with separate fade positions and fade scales.
        /// </summary>
        public void AddSprite(Vector2 vStart, Vector2 vEnd, Vector2 vFadeIn, Vector2 vFadeOut, Vector4 vStartColor, Vector4 vEndColor,
                              float fStartScale, float fEndScale, float fFadeInScale, float fFadeOutScale, float fLifeTime, float fFadeTime, string sText)
        {
            for (int i = 0; i < m_aSprites.Length; i++)
            {
                if (m_aSprites[i].Phase == -1)
                {
                    m_aSprites[i].StartColor = vStartColor;
                    m_aSprites[i].EndColor = vEndColor;
                    m_aSprites[i].FadeInColor = new Vector4(0, 0, 0, 0);
                    m_aSprites[i].FadeOutColor = new Vector4(0, 0, 0, 0);
                    m_aSprites[i].StartPos = vStart;
                    m_aSprites[i].EndPos = vEnd;
                    m_aSprites[i].FadeInPos = vFadeIn;
                    m_aSprites[i].FadeOutPos = vFadeOut;
                    m_aSprites[i].StartScale = fStartScale;
                    m_aSprites[i].EndScale = fEndScale;
                    m_aSprites[i].FadeInScale = fFadeInScale;
                    m_aSprites[i].FadeOutScale = fFadeOutScale;
                    m_aSprites[i].LifeTime = fLifeTime;
                    m_aSprites[i].FadeTime = fFadeTime;
                    m_aSprites[i].Texture = null;
                    m_aSprites[i].Text = sText;
                    m_aSprites[i].Timer = 0;
                    m_aSprites[i].Phase = 0;
                    break;
                }
            }
        }
        #endregion

        public void Update(GameTime gameTime)
        {
            for (int i = 0; i < m_aSprites.Length; i++)
            {
                // Phase 0 lasts FadeTime, phase 1 lasts LifeTime and phase 2 lasts FadeTime again,
                // after which the slot returns to -1.
                if (m_aSprites[i].Phase > -1)
                {
                    m_aSprites[i].Timer += (float)gameTime.ElapsedGameTime.TotalSeconds;

                    switch (m_aSprites[i].Phase)
                    {
                        case 0: //Fade In
                            {
                                if (m_aSprites[i].Timer >= m_aSprites[i].FadeTime)
                                {
                                    // On a phase change the timer restarts at zero and any
                                    // overshoot is dropped, and continue skips blending, so the
                                    // previous values are held for one frame. A FadeTime of zero
                                    // ends the phase on its first update, before any division.
                                    m_aSprites[i].Timer = 0;
                                    m_aSprites[i].Phase++;
                                    continue;
                                }

                                // x goes from 0 to 1 over the fade. With FadeTime 0.5 and Timer
                                // 0.125, x = 0.25, so the color is a quarter of StartColor and the
                                // position is a quarter of the way from FadeInPos to StartPos.
                                float x = m_aSprites[i].Timer / m_aSprites[i].FadeTime;
                                float y = 1 - x;
                                m_aSprites[i].Position = m_aSprites[i].FadeInPos * y + m_aSprites[i].StartPos * x;
                                m_aSprites[i].Color = m_aSprites[i].FadeInColor * y + m_aSprites[i].StartColor * x;
                                m_aSprites[i].Scale = m_aSprites[i].FadeInScale * y + m_aSprites[i].StartScale * x;
                                break;
                            }
                        case 1: //Main Phase
                            {
                                if (m_aSprites[i].Timer >= m_aSprites[i].LifeTime)
                                {
                                    m_aSprites[i].Timer = 0;
                                    m_aSprites[i].Phase++;
                                    continue;
                                }

                                float x = m_aSprites[i].Timer / m_aSprites[i].LifeTime;
                                float y = 1 - x;
                                // Blends from start values to end values over LifeTime; at half
                                // the lifetime each value is the midpoint.
                                m_aSprites[i].Position = m_aSprites[i].EndPos * x + m_aSprites[i].StartPos * y;
                                m_aSprites[i].Color = m_aSprites[i].EndColor * x + m_aSprites[i].StartColor * y;
                                m_aSprites[i].Scale = m_aSprites[i].EndScale * x + m_aSprites[i].StartScale * y;
                                break;
                            }
                        case 2: //Fade Out
                            {
                                if (m_aSprites[i].Timer >= m_aSprites[i].FadeTime)
                                {
                                    m_aSprites[i].Timer = 0;
                                    // The slot is freed without a final blend, so Draw skips it
                                    // from now on and AddSprite may reuse it.
                                    m_aSprites[i].Phase = -1;
                                }
                                else
                                {
                                    float x = m_aSprites[i].Timer / m_aSprites[i].FadeTime;
                                    float y = 1 - x;
                                    m_aSprites[i].Position = m_aSprites[i].EndPos * y + m_aSprites[i].FadeOutPos * x;
                                    m_aSprites[i].Color = m_aSprites[i].EndColor * y + m_aSprites[i].FadeOutColor * x;
                                    m_aSprites[i].Scale = m_aSprites[i].EndScale * y + m_aSprites[i].FadeOutScale * x;
                                }
                                break;
                            }
                    }
                }
            }
        }

        #region Drawing
        /// <summary>
        /// The caller must already have called Begin on the batch; this method only queues draws.
        /// </summary>
        public void Draw(SpriteBatch spriteBatch)
        {
            for (int i = 0; i < m_aSprites.Length; i++)
            {
                if (m_aSprites[i].Phase > -1)
                {
                    // Drawn with the origin at the texture's center, so Position is the sprite's
                    // center and scaling grows around that point.
                    if (m_aSprites[i].Texture != null)
                    {
                        spriteBatch.Draw(m_aSprites[i].Texture, m_aSprites[i].Position, new Rectangle(0, 0, m_aSprites[i].Texture.Width, m_aSprites[i].Texture.Height),
                            new Color(m_aSprites[i].Color), 0, new Vector2(m_aSprites[i].Texture.Width * .5f, m_aSprites[i].Texture.Height * .5f), m_aSprites[i].Scale, SpriteEffects.None, 0);
                    }
                    else
                    {
                        // Half the measured string size serves as the origin, which keeps the text
                        // centered on Position at any scale.
                        spriteBatch.DrawString(m_font, m_aSprites[i].Text, m_aSprites[i].Position,
                            new Color(m_aSprites[i].Color), 0, m_font.MeasureString(m_aSprites[i].Text) / 2,
                            m_aSprites[i].Scale, SpriteEffects.None, 0);
                    }                    
                }
            }
        }
        #endregion
    }
}
