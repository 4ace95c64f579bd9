/*
 * Keeps a fixed pool of beam slots and draws each active one as two crossed, textured ribbons in
 * world space. AddLaser claims the first free slot, builds its eight vertices and returns the slot
 * index, which the other methods take as an ID. RemoveLaser only clears the slot's active flag.
 * The UpdateLaserPosition overloads and UpdateLaserCollision just store new endpoints, so a moved
 * beam shows at its new place only after the next Update rebuilds the vertex positions, with the
 * width scaled by a pulse factor. Draw renders every active slot with optional additive blending
 * and with depth writes off.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Vertex = Microsoft.Xna.Framework.Graphics.VertexPositionColorTexture;

namespace Inject
{
    public class LaserManager : DrawableGameComponent
    {
        private Core m_core;
        private GSGame m_game;
        private VeinManager m_veinMan;
        /// <summary>
        /// Slot state indexed by laser ID; a slot counts only while bActive is set, and a freed
        /// slot keeps its old data until AddLaser overwrites it.
        /// </summary>
        private Laser[] m_aLasers;
        /// <summary>
        /// Eight vertices per slot starting at ID * 8: the first four form the ribbon along vUp and
        /// the next four the ribbon along vSide, each drawn as a two-triangle strip.
        /// </summary>
        private VertexPositionColorTexture[] m_aVertices;
        private int m_iActiveLasers;
        private Texture m_tCurrTex;
        private VertexDeclaration m_vertexDeclaration;

        public LaserManager(Core core, int iMaxLasers)
            : base(core)
        {
            m_core = core;
            m_game = core.Game;
            m_aLasers = new Laser[iMaxLasers];
            m_iActiveLasers = 0;
            m_veinMan = m_game.m_veinMan;
            // Slot i owns vertices i*8 through i*8+7, so 16 lasers take 128 vertices.
            m_aVertices = new Vertex[iMaxLasers * 8];
            m_vertexDeclaration = new VertexDeclaration(core.GraphicsDevice, VertexPositionColorTexture.VertexElements);

            for (int i = 0; i < iMaxLasers; i++)
            {
                m_aLasers[i].bActive = false;
            }
        }

        public override void Initialize()
        {
            base.Initialize();
        }

        /// <summary>
        /// Scans for the first inactive slot and returns its index, or -1 when every slot is live,
        /// so callers must check before using the ID. fWidth is a half-width that Update later
        /// multiplies by fPulse.
        /// </summary>
        public int AddLaser(Vector3 vStart, Vector3 vEnd, Vector3 vUp, float fWidth, Color cColor, float fPulse)
        {
            for (int i = 0; i < m_aLasers.Length; i++)
            {
                if (!m_aLasers[i].bActive)
                {
                    m_aLasers[i].vStart = vStart;
                    m_aLasers[i].vEnd = vEnd;
                    m_aLasers[i].fWidth = fWidth;
                    m_aLasers[i].cColor = cColor;
                    m_aLasers[i].fPulse = fPulse;
                    m_aLasers[i].vOrientation = vUp;
                    m_aLasers[i].bActive = true;

                    // The two ribbon axes lean 45 degrees either side of vUp around the beam. For
                    // example, vUp (0,1,0) and direction (0,0,-1) give a cross of (-1,0,0), so vUp
                    // becomes (-0.71,0.71,0) and vSide becomes (0.71,0.71,0), at right angles to
                    // each other, provided vUp is a unit vector perpendicular to the beam.
                    Vector3 vLaserDir = vEnd - vStart;
                    vLaserDir.Normalize();
                    Vector3 cross = Vector3.Cross(vUp, vLaserDir);

                    m_aLasers[i].vUp = vUp + cross;
                    m_aLasers[i].vUp.Normalize();

                    m_aLasers[i].vSide = vUp - cross;
                    m_aLasers[i].vSide.Normalize();

                    // Each ribbon runs from start to end and reaches fWidth to either side of the
                    // axis, so its full width is twice fWidth.
                    m_aVertices[(i * 8)].Position = (vStart - m_aLasers[i].vUp * fWidth);
                    m_aVertices[(i * 8) + 1].Position = (vStart + m_aLasers[i].vUp * fWidth);
                    m_aVertices[(i * 8) + 2].Position = (vEnd - m_aLasers[i].vUp * fWidth);
                    m_aVertices[(i * 8) + 3].Position = (vEnd + m_aLasers[i].vUp * fWidth);

                    m_aVertices[(i * 8) + 4].Position = (vStart - m_aLasers[i].vSide * fWidth);
                    m_aVertices[(i * 8) + 5].Position = (vStart + m_aLasers[i].vSide * fWidth);
                    m_aVertices[(i * 8) + 6].Position = (vEnd - m_aLasers[i].vSide * fWidth);
                    m_aVertices[(i * 8) + 7].Position = (vEnd + m_aLasers[i].vSide * fWidth);

                    // U runs across the ribbon and V along it, so the texture stretches once from
                    // start to end whatever the beam length. Texture coordinates and colour are
                    // written only here; UpdateVertices moves positions only.
                    m_aVertices[(i * 8)].TextureCoordinate = new Vector2(0.0f, 0.0f);
                    m_aVertices[(i * 8) + 1].TextureCoordinate = new Vector2(1.0f, 0.0f);
                    m_aVertices[(i * 8) + 2].TextureCoordinate = new Vector2(0.0f, 1.0f);

                    m_aVertices[(i * 8) + 3].TextureCoordinate = new Vector2(1.0f, 1.0f);

                    m_aVertices[(i * 8) + 4].TextureCoordinate = new Vector2(0.0f, 0.0f);
                    m_aVertices[(i * 8) + 5].TextureCoordinate = new Vector2(1.0f, 0.0f);
                    m_aVertices[(i * 8) + 6].TextureCoordinate = new Vector2(0.0f, 1.0f);

                    m_aVertices[(i * 8) + 7].TextureCoordinate = new Vector2(1.0f, 1.0f);

                    for (int j = i * 8; j < (i + 1) * 8; j++)
                    {
                        m_aVertices[j].Color = cColor;
                    }

                    m_iActiveLasers++;
                    return i;
                }
            }

            return -1;
        }

        /// <summary>
        /// Draw and Update skip the slot and AddLaser may reuse it, while its vertices stay in the
        /// array unchanged. Passing -1 or an index outside the pool throws.
        /// </summary>
        public void RemoveLaser(int iID)
        {
            m_aLasers[iID].bActive = false;
            m_iActiveLasers--;
        }

        /// <summary>
        /// Recomputes both ribbon axes from the current endpoints and orientation, as AddLaser
        /// does, then places the vertices with the half-width times fPulse; width 0.5 with pulse
        /// 1.2 puts each edge 0.6 from the axis.
        /// </summary>
        private void UpdateVertices(int iID)
        {
            Laser laser = m_aLasers[iID];

            Vector3 vLaserDir = laser.vEnd - laser.vStart;
            vLaserDir.Normalize();
            Vector3 cross = Vector3.Cross(laser.vOrientation, vLaserDir);

            laser.vUp = laser.vOrientation + cross;
            laser.vUp.Normalize();

            laser.vSide = laser.vOrientation - cross;
            laser.vSide.Normalize();

            m_aVertices[(iID * 8)].Position = (laser.vStart - laser.vUp * laser.fWidth * laser.fPulse);
            m_aVertices[(iID * 8) + 1].Position = (laser.vStart + laser.vUp * laser.fWidth * laser.fPulse);
            m_aVertices[(iID * 8) + 2].Position = (laser.vEnd - laser.vUp * laser.fWidth * laser.fPulse);
            m_aVertices[(iID * 8) + 3].Position = (laser.vEnd + laser.vUp * laser.fWidth * laser.fPulse);

            m_aVertices[(iID * 8) + 4].Position = (laser.vStart - laser.vSide * laser.fWidth * laser.fPulse);
            m_aVertices[(iID * 8) + 5].Position = (laser.vStart + laser.vSide * laser.fWidth * laser.fPulse);
            m_aVertices[(iID * 8) + 6].Position = (laser.vEnd - laser.vSide * laser.fWidth * laser.fPulse);
            m_aVertices[(iID * 8) + 7].Position = (laser.vEnd + laser.vSide * laser.fWidth * laser.fPulse);
        }

        /// <summary>
        /// A laser whose pulse is exactly 1.0 keeps a steady width. Any other value only turns
        /// pulsing on, because it is replaced by 1 + |sin(t)|/3, which lies between 1.0 and about
        /// 1.33. The sine takes milliseconds as radians, so the width flickers quickly.
        /// </summary>
        public override void Update(GameTime gameTime)
        {
            for (int i = 0; i < m_aLasers.Length; i++)
            {
                if (m_aLasers[i].bActive)
                {
                    if (m_aLasers[i].fPulse != 1.0f)
                    {
                        m_aLasers[i].fPulse = 1.0f + (float)Math.Abs(Math.Sin(gameTime.TotalGameTime.TotalMilliseconds)) / 3;
                    }
                    UpdateVertices(i);
                }
            }
            base.Update(gameTime);
        }

        /// <summary>
        /// Same per-frame work driven by a caller-supplied time, and it does not call the base
        /// component update.
        /// </summary>
        public void Update(float fTime)
        {
            for (int i = 0; i < m_aLasers.Length; i++)
            {
                if (m_aLasers[i].bActive)
                {
                    if (m_aLasers[i].fPulse != 1.0f)
                    {
                        m_aLasers[i].fPulse = 1.0f + (float)Math.Abs(Math.Sin(fTime)) / 3;
                    }
                    UpdateVertices(i);
                }
            }
        }

        /// <summary>
        /// Culling is off so both faces of each flat ribbon show. With UseAlpha the source colour,
        /// weighted by itself, is added to the frame, so dark texels fade out and overlapping beams
        /// brighten.
        /// </summary>
        public override void Draw(GameTime gameTime)
        {
            m_game.GraphicsDevice.VertexDeclaration = m_vertexDeclaration;
            m_game.GraphicsDevice.RenderState.CullMode = CullMode.None;
            if (m_game.UseAlpha)
            {
                m_game.GraphicsDevice.RenderState.AlphaBlendEnable = true;
                m_game.GraphicsDevice.RenderState.SourceBlend = Blend.SourceColor;
                m_game.GraphicsDevice.RenderState.DestinationBlend = Blend.One;
                m_game.GraphicsDevice.RenderState.BlendFunction = BlendFunction.Add;
            }

            // With depth writes off, overlapping beams do not hide one another, while depth
            // testing still applies. The world matrix is identity because the vertices are already
            // in world space.
            m_game.GraphicsDevice.RenderState.DepthBufferWriteEnable = false;
            Eff.perPixelSpotFX.CurrentTechnique = Eff.perPixelSpotFX.Techniques["ColoredTexture"];

            Eff.perPixelSpotFX.Parameters["xWorld"].SetValue(Matrix.Identity);
            Eff.perPixelSpotFX.Parameters["xWorldViewProj"].SetValue(m_game.ViewProjection);

            Eff.perPixelSpotFX.Begin();

            // Each active laser is drawn as two separate strips, starting at its vertex offsets 0
            // and 4.
            for (int pass = 0; pass < Eff.perPixelSpotFX.CurrentTechnique.Passes.Count; pass++)
            {
                Eff.perPixelSpotFX.CurrentTechnique.Passes[pass].Begin();
                for (int i = 0; i < m_aLasers.Length; i++)
                {
                    if (m_aLasers[i].bActive)
                    {
                        m_game.GraphicsDevice.DrawUserPrimitives(Microsoft.Xna.Framework.Graphics.PrimitiveType.TriangleStrip,
                            m_aVertices, i * 8 + 0, 2);
                        m_game.GraphicsDevice.DrawUserPrimitives(Microsoft.Xna.Framework.Graphics.PrimitiveType.TriangleStrip,
                            m_aVertices, i * 8 + 4, 2);
                    }
                }
                Eff.perPixelSpotFX.CurrentTechnique.Passes[pass].End();
            }

            Eff.perPixelSpotFX.End();

            m_game.GraphicsDevice.RenderState.CullMode = CullMode.CullCounterClockwiseFace;
            m_game.GraphicsDevice.RenderState.AlphaBlendEnable = false;

            base.Draw(gameTime);
        }

        /// <summary>
        /// These overloads and UpdateLaserCollision only store values; the vertices follow on the
        /// next Update.
        /// </summary>
        public void UpdateLaserPosition(int iID, Vector3 vStart, Vector3 vEnd, Vector3 vOrientation)
        {
            m_aLasers[iID].vStart = vStart;
            m_aLasers[iID].vEnd = vEnd;
            m_aLasers[iID].vOrientation = vOrientation;
        }

        public void UpdateLaserPosition(int iID, Vector3 vStart, Vector3 vEnd, Vector3 vOrientation, float fWidth)
        {
            m_aLasers[iID].vStart = vStart;
            m_aLasers[iID].vEnd = vEnd;
            m_aLasers[iID].vOrientation = vOrientation;
            m_aLasers[iID].fWidth = fWidth;
        }

        public void UpdateLaserPosition(int iID, Vector3 vStart, Vector3 vEnd)
        {
            m_aLasers[iID].vStart = vStart;
            m_aLasers[iID].vEnd = vEnd;
        }

        public void UpdateLaserCollision(int iID, VeinPart p, Vector3 vStart, Vector3 vEnd, Vector3 vOrientation)
        {
            m_aLasers[iID].vStart = vStart;
            m_aLasers[iID].vEnd = vEnd;
            m_aLasers[iID].vOrientation = vOrientation;
        }
    }
}
