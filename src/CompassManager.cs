/*
 * Keeps a fixed-size pool of world-space targets and draws one screen-edge compass sprite for
 * each. AddTarget fills the first free slot and returns its index, which RemoveTarget later takes
 * back. Draw projects each active target that is not behind the camera, using the view-projection
 * matrix it is given, into pixel coordinates and clamps it to a 64-pixel border. It then rotates
 * the sprite to point away from the screen centre. A clamped marker uses the "go" texture and an
 * unclamped one the "stay" texture. Draw calls SpriteBatch.Draw directly, so the caller must have
 * begun the sprite batch.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Inject
{
    public class CompassManager
    {
        private CompassTarget[] m_aTargets;

        private SpriteBatch m_spriteBatch;

        private Camera m_cam;

        private Texture2D m_texCompassGo, m_texCompassStay;

        public CompassManager(int iMaxTargets, SpriteBatch spriteBatch, Camera cam, Texture2D compassGo,
            Texture2D compassStay )
        {
            m_aTargets = new CompassTarget[iMaxTargets];
            for (int i = 0; i < m_aTargets.Length; i++)
            {
                m_aTargets[i].Active = false;
            }

            m_spriteBatch = spriteBatch;
            m_cam = cam;
            m_texCompassGo = compassGo;
            m_texCompassStay = compassStay;
        }

        /// <summary>
        /// Slots are scanned from index 0, so the lowest free slot is reused first. -1 means every
        /// slot is in use and the position was not stored.
        /// </summary>
        public int AddTarget(Vector3 vPosition)
        {
            for (int i = 0; i < m_aTargets.Length; i++)
            {
                if (!m_aTargets[i].Active)
                {
                    m_aTargets[i].Position = vPosition;
                    m_aTargets[i].Active = true;
                    return i;
                }
            }

            return -1;
        }

        /// <summary>
        /// Only clears the flag. The id must be an index returned by AddTarget, and passing -1
        /// would throw.
        /// </summary>
        public void RemoveTarget(int id)
        {
            m_aTargets[id].Active = false;
        }

        public void RemoveAll()
        {
            for (int i = 0; i < m_aTargets.Length; i++)
            {
                m_aTargets[i].Active = false;
            }
        }

        public void Draw(GameTime gameTime, ref Matrix mViewProj)
        {
            Vector4 vProjPos;
            Vector2 vPos, vToCenter;
            bool bAtBorder;

            for (int i = 0; i < m_aTargets.Length; i++)
            {
                // draw if object is active AND is in front of the camera
                if (m_aTargets[i].Active &&
                    Vector3.Dot(m_aTargets[i].Position, m_cam.Direction) - Vector3.Dot(m_cam.Position, m_cam.Direction) >= 0f)
                {
                    bAtBorder = false;

                    vProjPos = Vector4.Transform(new Vector4(m_aTargets[i].Position, 1f), mViewProj);
                    // Perspective divide that takes clip space to normalized device coordinates in
                    // the range -1 to 1.
                    vProjPos /= vProjPos.W;
                    // NDC to pixels: X = -1 maps to 0, 0 to RESX/2 and 1 to RESX.
                    vProjPos.X = vProjPos.X * Core.RESX / 2f + Core.RESX / 2f;
                    // Y is negated because NDC +1 is the top of the view while screen Y grows
                    // downward.
                    vProjPos.Y = -vProjPos.Y * Core.RESY / 2f + Core.RESY / 2f;

                    // keep the Position vector inside the viewport
                    if (vProjPos.X < 64)
                    {
                        vProjPos.X = 64;
                        bAtBorder = true;
                    }
                    else if (vProjPos.X > (Core.RESX - 64))
                    {
                        vProjPos.X = (Core.RESX - 64);
                        bAtBorder = true;
                    }

                    if (vProjPos.Y < 64)
                    {
                        vProjPos.Y = 64;
                        bAtBorder = true;
                    }
                    else if (vProjPos.Y > (Core.RESY - 64))
                    {
                        vProjPos.Y = (Core.RESY - 64);
                        bAtBorder = true;
                    }

                    vPos.X = vProjPos.X;
                    vPos.Y = vProjPos.Y;

                    // Vector from the screen centre to the marker, which sets the sprite's
                    // rotation.
                    vToCenter.X = vPos.X - Core.RESX/2f;
                    vToCenter.Y = vPos.Y - Core.RESY / 2f;
                    vToCenter.Normalize();

                    // Atan2 in screen space, where Y points down: a marker to the right of centre
                    // gets angle 0, and one straight below gets π/2.
                    float fAngle = (float)Math.Atan2(vToCenter.Y, vToCenter.X);

                    if (bAtBorder)
                    {

                        Rectangle rect = new Rectangle(0, 0, 128, 128);
                        m_spriteBatch.Draw(m_texCompassGo, vPos, rect, Color.White, fAngle, new Vector2(64, 64), 1f, 
                            SpriteEffects.None, 0 );
                    }
                    else
                    {
                        Rectangle rect = new Rectangle(0, 0, 128, 128);
                        m_spriteBatch.Draw(m_texCompassStay, vPos, rect, Color.White, fAngle, new Vector2(64, 64), 1f,
                            SpriteEffects.None, 0);
                    }
                }
            }
        }
    }
}
