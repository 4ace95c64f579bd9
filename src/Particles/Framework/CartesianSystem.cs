/*
 * Keeps a fixed-size ring of point-sprite particles, ages and moves them each frame, and draws the
 * live range as point lists. AddParticle writes at the tail and pushes the head forward when the
 * ring is full. Update walks the head-to-tail range and moves the head past dead slots that lead
 * it. Draw reads the same head and tail, so it shows exactly the range Update left, including any
 * dead slots still between live ones. Because the range can wrap past the array end, both Update
 * and Draw split it into an end-of-array part and a from-zero part.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace Inject.Particles.Framework
{
    public class CartesianSystem : DrawableGameComponent
    {
        /// <summary>
        /// Kept for the game's view-projection, its UseAlpha switch and the graphics device used in
        /// Draw.
        /// </summary>
        Core m_cCore;

        /// <summary>
        /// Its elements are handed straight to DrawUserPrimitives as vertices, in the layout given
        /// by the vertex declaration built from CartesianParticle.vertexElements.
        /// </summary>
        private CartesianParticle[] m_apParticles;
        /// <summary>
        /// Capacity, read only by IsFull; the ring holds at most one fewer live particle than this.
        /// </summary>
        private readonly int m_icParticles;
        private int m_iFirstFree;
        /// <summary>
        /// Head: the oldest slot still inside the live range. Slots from here up to, but not
        /// including, the tail are updated and drawn.
        /// </summary>
        private int m_iFirstActive;
        /// <summary>
        /// Tail: the next slot AddParticle writes, one past the newest particle. It wraps to 0 at
        /// capacity.
        /// </summary>
        private int m_iLastActive;
        private VertexDeclaration m_vertexDeclaration;

        /// <summary>
        /// All three indices start at 0, so the system starts empty. With maxParticles of 0, IsFull
        /// divides by zero.
        /// </summary>
        public CartesianSystem(Core core, int maxParticles)
            : base(core)
        {
            m_cCore = core;

            m_icParticles = maxParticles;
            
            m_iFirstActive = 0;
            m_iFirstFree = 0;
            m_iLastActive = 0;

            m_apParticles = new CartesianParticle[maxParticles];
            m_vertexDeclaration = new VertexDeclaration(core.GraphicsDevice, CartesianParticle.vertexElements);
            // Life -1 marks every slot dead, so Update skips any slot that has never been written.
            for(int i = 0; i < maxParticles; ++i)
                m_apParticles[i].Life = -1;
        }

        /// <summary>
        /// Head and tail are exposed so callers can inspect the live range; a tail below the head
        /// means the range wraps.
        /// </summary>
        public int FirstActive
        {
            get
            {
                return m_iFirstActive;
            }
        }

        public int LastActive
        {
            get
            {
                return m_iLastActive;
            }
        }

        /// <summary>
        /// True when the next particle added would drop the oldest one.
        /// </summary>
        public bool IsFull
        {
            get
            {
                // Example with capacity 4: after four adds the tail has gone 1, 2, 3, 0. On
                // reaching the head at 0, AddParticle pushed the head to 1, so slots 1 to 3 are
                // live and the first particle was overwritten.
                return (m_iLastActive + 1) % m_icParticles == m_iFirstActive;
            }
        }

        /// <summary>
        /// True when the live range from head to tail holds no slot.
        /// </summary>
        public bool IsEmpty
        {
            get
            {
                // This also becomes true once every particle has died, because Update then moves
                // the head all the way up to the tail.
                return (m_iFirstActive == m_iLastActive);
            }
        }

        /// <summary>
        /// Frame time comes from ElapsedGameTime: TotalSeconds drives motion and the Milliseconds
        /// component drives Life. For a frame of a second or more, Milliseconds gives only the part
        /// below one second.
        /// </summary>
        public override void Update(GameTime gameTime)
        {
            // No wrap: the range is one contiguous block from head to tail.
            if (m_iFirstActive <= m_iLastActive)
            {
                for (int i = m_iFirstActive; i < m_iLastActive; i++)
                {
                    // Slots with Life at or below zero are dead and skipped, but they stay inside
                    // the range until the head passes them.
                    if (m_apParticles[i].Life > 0)
                    {
                        // Below 1300, the particle drifts at a tenth of its velocity. Life first
                        // gains half the frame's milliseconds and then loses the full amount
                        // below, so it falls at half speed: a 16 ms frame takes Life 1000 to 1008,
                        // then to 992.
                        if (m_apParticles[i].Life < 1300)
                        {
                            m_apParticles[i].Position += m_apParticles[i].Velocity 
                                * (float)gameTime.ElapsedGameTime.TotalSeconds / 10.0f;
                            m_apParticles[i].Life += gameTime.ElapsedGameTime.Milliseconds / 2;

                            {
                                // Color is scaled by Life/1300 raised to the frame's seconds, so
                                // it fades faster the lower Life is. With Life 1008 and 0.016 s,
                                // the factor is about 0.996.
                                Vector4 col = m_apParticles[i].Color.ToVector4();
                                float life = m_apParticles[i].Life / 1300.0f;
                                col = col * (float)Math.Pow(life, gameTime.ElapsedGameTime.TotalSeconds);
                                m_apParticles[i].Color = new Color(col);
                            }
                        }
                        else if (m_apParticles[i].Life < 1900)
                        {
                            // From 1300 up to 1900, the particle moves at full velocity scaled by
                            // Life/2500, with a floor of 0.1, so Life 1500 gives 0.6. At 1900 and
                            // above it does not move and only ages.
                            m_apParticles[i].Position += m_apParticles[i].Velocity
                                * (float)gameTime.ElapsedGameTime.TotalSeconds * Math.Max(0.1f, m_apParticles[i].Life / 2500.0f);
                        }

                        // Every live particle loses the frame's milliseconds here, whichever phase
                        // it is in.
                        m_apParticles[i].Life -= gameTime.ElapsedGameTime.Milliseconds;
                        if (m_apParticles[i].Life <= 0)
                        {
                            // A dead slot still inside the range keeps being drawn until the head
                            // passes it, so it is turned black.
                            m_apParticles[i].Color = Color.Black;

                            // Only a death at the head shrinks the range. Deaths elsewhere are
                            // left in place until the head reaches them.
                            if (i == m_iFirstActive)
                            {
                                // Steps the head over consecutive dead slots, stopping at the
                                // first live slot or at the tail.
                                do
                                {
                                    m_iFirstActive++;
                                    if (m_iFirstActive == m_apParticles.Length)
                                        m_iFirstActive = 0;
                                }
                                while (m_iFirstActive != m_iLastActive && m_apParticles[m_iFirstActive].Life <= 0);

                                // After i++, the loop resumes at the new head. If the head has
                                // reached the tail, the loop condition ends the scan.
                                i = m_iFirstActive - 1;
                            }
                        }
                    }
                }
            }
            else
            {
                // Wrapped range: this loop covers the head to the array end, and the next loop
                // covers 0 up to the tail.
                for (int i = m_iFirstActive; i < m_apParticles.Length; i++)
                {
                    if (m_apParticles[i].Life > 0)
                    {
                        if (m_apParticles[i].Life < 1300)
                        {
                            m_apParticles[i].Position += m_apParticles[i].Velocity
                                * (float)gameTime.ElapsedGameTime.TotalSeconds/10.0f;

                            m_apParticles[i].Life += gameTime.ElapsedGameTime.Milliseconds / 2;

                            Vector4 col = m_apParticles[i].Color.ToVector4();
                            float life = m_apParticles[i].Life / 1300.0f;
                            col = col * (float)Math.Pow(life, gameTime.ElapsedGameTime.TotalSeconds);
                            m_apParticles[i].Color = new Color(col);
                        }
                        else if (m_apParticles[i].Life < 1900)
                        {
                            m_apParticles[i].Position += m_apParticles[i].Velocity
                                * (float)gameTime.ElapsedGameTime.TotalSeconds * Math.Max(0.1f, m_apParticles[i].Life / 2500.0f);
                        }

                        m_apParticles[i].Life -= gameTime.ElapsedGameTime.Milliseconds;
                        if (m_apParticles[i].Life <= 0)
                        {
                            m_apParticles[i].Color = Color.Black;

                            if (i == m_iFirstActive)
                            {
                                do
                                {
                                    m_iFirstActive++;
                                    if (m_iFirstActive == m_apParticles.Length)
                                        m_iFirstActive = 0;
                                }
                                while (m_iFirstActive != m_iLastActive && m_apParticles[m_iFirstActive].Life <= 0);

                                // Once the head has wrapped, the loop below goes on from slot 0.
                                if (m_iFirstActive <= m_iLastActive)
                                    break;
                                // The head is still in the upper part, so the scan resumes there.
                                i = m_iFirstActive - 1;
                            }
                        }
                    }
                }
                // Any slots below a wrapped head were passed as dead, so starting at 0 only skips
                // them.
                for (int i = 0; i < m_iLastActive; i++)
                {
                    if (m_apParticles[i].Life > 0)
                    {
                        if (m_apParticles[i].Life < 1300)
                        {
                            m_apParticles[i].Position += m_apParticles[i].Velocity
                                * (float)gameTime.ElapsedGameTime.TotalSeconds/10.0f;

                            m_apParticles[i].Life += gameTime.ElapsedGameTime.Milliseconds / 2;

                            Vector4 col = m_apParticles[i].Color.ToVector4();
                            float life = m_apParticles[i].Life / 1300.0f;
                            col = col * (float)Math.Pow(life, gameTime.ElapsedGameTime.TotalSeconds);
                            m_apParticles[i].Color = new Color(col);
                        }
                        else if (m_apParticles[i].Life < 1900)
                        {
                            m_apParticles[i].Position += m_apParticles[i].Velocity
                                * (float)gameTime.ElapsedGameTime.TotalSeconds * Math.Max(0.1f, m_apParticles[i].Life / 2500.0f);
                        }

                        m_apParticles[i].Life -= gameTime.ElapsedGameTime.Milliseconds;
                        if (m_apParticles[i].Life <= 0)
                        {
                            m_apParticles[i].Color = Color.Black;

                            if (i == m_iFirstActive)
                            {
                                do
                                {
                                    m_iFirstActive++;
                                    if (m_iFirstActive == m_apParticles.Length)
                                        m_iFirstActive = 0;
                                } 
                                while (m_iFirstActive != m_iLastActive && m_apParticles[m_iFirstActive].Life <= 0);

                                i = m_iFirstActive-1;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Sets the shared effect's technique, texture and matrix, then in each pass draws the live
        /// range. It uses one call, or two when the range wraps, and ends by switching point
        /// sprites and alpha blending off.
        /// </summary>
        public override void Draw(GameTime gameTime)
        {
            Eff.perPixelSpotFX.CurrentTechnique = Eff.perPixelSpotFX.Techniques["PointSprite"];
            Eff.perPixelSpotFX.Parameters["xTexture"].SetValue(Tex.dot);
            // Particle positions are used as world coordinates, so only the view-projection is
            // applied.
            Eff.perPixelSpotFX.Parameters["xWorldViewProj"].SetValue(Matrix.Identity * m_cCore.Game.ViewProjection);

            // Point sprites and blending are switched on only when UseAlpha is set; otherwise
            // those states stay as they were.
            if (m_cCore.Game.UseAlpha)
            {
                m_cCore.Game.GraphicsDevice.RenderState.PointSpriteEnable = true;
                m_cCore.Game.GraphicsDevice.RenderState.AlphaBlendEnable = true;
                m_cCore.Game.GraphicsDevice.RenderState.AlphaTestEnable = true;
                // Source added in full over the destination scaled by one minus source alpha,
                // which is premultiplied-alpha blending.
                m_cCore.Game.GraphicsDevice.RenderState.SourceBlend = Blend.One;
                m_cCore.Game.GraphicsDevice.RenderState.DestinationBlend = Blend.InverseSourceAlpha;
                m_cCore.Game.GraphicsDevice.RenderState.BlendFunction = BlendFunction.Add;
            }

            // Must match the vertex layout of the array passed to DrawUserPrimitives below.
            m_cCore.Game.GraphicsDevice.VertexDeclaration = m_vertexDeclaration;
            
            Eff.perPixelSpotFX.Begin();

            for (int i = 0; i < Eff.perPixelSpotFX.CurrentTechnique.Passes.Count; i++)
            {
                Eff.perPixelSpotFX.CurrentTechnique.Passes[i].Begin();
                // A head equal to the tail is nothing to draw.
                if (m_iFirstActive != m_iLastActive)
                {
                    if (m_iFirstActive < m_iLastActive)
                    {
                        m_cCore.Game.GraphicsDevice.DrawUserPrimitives(
                            PrimitiveType.PointList,
                            m_apParticles,
                            m_iFirstActive,
                            m_iLastActive - m_iFirstActive);
                    }
                    else
                    {
                        // Example with capacity 8, head 6 and tail 2: this call draws slots 6 and
                        // 7, and the next draws slots 0 and 1.
                        m_cCore.Game.GraphicsDevice.DrawUserPrimitives(
                            PrimitiveType.PointList,
                            m_apParticles,
                            m_iFirstActive,
                            m_apParticles.Length - m_iFirstActive);

                        // A tail of 0 means the range ends exactly at the array end, so there is
                        // no second part to draw.
                        if (m_iLastActive > 0)
                            m_cCore.Game.GraphicsDevice.DrawUserPrimitives(
                                PrimitiveType.PointList,
                                m_apParticles,
                                0,
                                m_iLastActive);
                    }
                }
                Eff.perPixelSpotFX.CurrentTechnique.Passes[i].End();
            }
            Eff.perPixelSpotFX.End();
            m_cCore.Game.GraphicsDevice.RenderState.PointSpriteEnable = false;
            m_cCore.Game.GraphicsDevice.RenderState.AlphaBlendEnable = false;
        }

        /// <summary>
        /// Overwrites the slot at the tail without checking it, so a full buffer replaces live
        /// particles, oldest first. The tail wraps back to 0 at capacity.
        /// </summary>
        public void AddParticle(Vector3 position, Vector3 velocity, int iLife, Color cColor)
        {
            // All four fields are written, so nothing from the slot's previous particle carries
            // over.
            m_apParticles[m_iLastActive].Color = cColor;
            m_apParticles[m_iLastActive].Life = iLife;
            m_apParticles[m_iLastActive].Position = position;
            m_apParticles[m_iLastActive].Velocity = velocity;
            m_iLastActive++;
            if (m_iLastActive == m_apParticles.Length)
                m_iLastActive = 0;
            // A full ring drops its oldest particle, so head and tail never meet while any live.
            if (m_iLastActive == m_iFirstActive)
                m_iFirstActive = (m_iFirstActive + 1) % m_apParticles.Length;
        }
    }
}
