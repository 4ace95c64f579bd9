/*
 * Holds a fixed-capacity array of point-sprite particles, each with start and end positions and a
 * looping lifetime timer, and draws them with the IntPointSprite technique. Callers fill slots
 * with AddParticle, move the shared source with SetSource, advance timers with Update and render
 * with Draw. Particles indexed below AllowRespawnNum restart from the source when their lifetime
 * ends. The rest are disabled until SetSource or a larger AllowRespawnNum clears them.
 */
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Inject
{
    public class InterpolationParticleSystem
    {
        Core						m_core;
        GraphicsDevice				m_graphicsDevice;
        VertexDeclaration			m_vertexDeclaration;

        InterpolationParticle[]		m_aParticles;

        int                         m_iFirstActive;
        int							m_iActiveNum; // starts at 0
        Vector3						m_vSource;
        Vector3[]                   m_avStartPositions; // modify start pos
        /// <summary>
        /// Set once a particle at or above the respawn limit outlives its lifetime; Update then
        /// skips it.
        /// </summary>
        bool[]                      m_bDisabled; // Prevents renewal of partific
        bool                        m_bFixedSource;

        int                         m_iAllowRespawnNum;

        bool                        m_bOn;

        public InterpolationParticleSystem(Core core, int iMaxParticles, bool bFixedSource)
        {
            m_aParticles = new InterpolationParticle[iMaxParticles];

            m_core				= core;
            m_graphicsDevice	= m_core.GraphicsDevice;
            m_vertexDeclaration = new VertexDeclaration(m_graphicsDevice, InterpolationParticle.vertexElements);

            m_vSource           = Vector3.Zero;

            m_avStartPositions  = new Vector3[iMaxParticles];

            m_bDisabled         = new bool[iMaxParticles];

            m_bFixedSource      = bFixedSource;

            m_bOn               = true;
        }

        public void Draw(GameTime gameTime)
        {
            // Nothing is drawn when the respawn limit is zero or below, even if some particles
            // still have lifetime left.
            if (m_iActiveNum == 0 || m_iAllowRespawnNum <= 0)
            {
                return;
            }

            m_core.GraphicsDevice.VertexDeclaration = m_vertexDeclaration;

            // Configure effect
            Eff.perPixelSpotFX.CurrentTechnique = Eff.perPixelSpotFX.Techniques["IntPointSprite"];
            Eff.perPixelSpotFX.Parameters["xWorldViewProj"].SetValue(Matrix.Identity * m_core.Game.ViewProjection);

            // Use alpha
            if (m_core.Game.UseAlpha)
            {
                m_core.GraphicsDevice.RenderState.PointSpriteEnable = true;
                m_core.GraphicsDevice.RenderState.AlphaBlendEnable = true;
                m_core.GraphicsDevice.RenderState.AlphaTestEnable = true;
                m_core.GraphicsDevice.RenderState.SourceBlend = Blend.SourceColor;
                m_core.GraphicsDevice.RenderState.DestinationBlend = Blend.One;
                m_core.GraphicsDevice.RenderState.BlendFunction = BlendFunction.Add;
            }

            Eff.perPixelSpotFX.Begin();
            Eff.perPixelSpotFX.CurrentTechnique.Passes[0].Begin();

            m_core.GraphicsDevice.DrawUserPrimitives<InterpolationParticle>(PrimitiveType.PointList, m_aParticles, 0, m_iActiveNum);
            
            Eff.perPixelSpotFX.CurrentTechnique.Passes[0].End();
            Eff.perPixelSpotFX.End();

            m_core.GraphicsDevice.RenderState.PointSpriteEnable = false;
            m_core.GraphicsDevice.RenderState.AlphaBlendEnable = false;
        }

        public void Update(float fTime)
        {
            for (int i = 0; i < m_iActiveNum; ++i)
            {
                if (m_bDisabled[i])
                    continue;

                // A modificator above 0.5 makes the start position track the moving source every
                // frame, as a fixed-source system does for all particles.
                if (m_aParticles[i].Timer.Z > 0.5f || m_bFixedSource)
                    m_aParticles[i].StartPosition = m_vSource;

                // Lifetime progression
                m_aParticles[i].Timer.X += fTime;
    
                if (m_aParticles[i].Timer.X > m_aParticles[i].Timer.Y) // Timer > Lifetime => reset
                {
                    // Only reset when still in allowed range
                    if (i < m_iAllowRespawnNum) // Set from outside call, if lost
                    {
                        // Subtracting rather than zeroing keeps the overshoot: lifetime 2.0 and
                        // timer 2.3 restart at 0.3.
                        m_aParticles[i].Timer.X -= m_aParticles[i].Timer.Y;
                        m_aParticles[i].StartPosition = m_vSource; 
                    }
                    else
                    { // Particle will not be respawned, lifetime ends and is disabled
                        m_bDisabled[i] = true;
                        // A low modificator parks the timer 0.1 past the lifetime, while a high
                        // one sets it back to zero.
                        if (m_aParticles[i].Timer.Z < 0.5f)
                            m_aParticles[i].Timer.X = m_aParticles[i].Timer.Y + 0.1f;
                        else
                            m_aParticles[i].Timer.X = 0.0f;
                    }
                }
            }
        }

        public void AddParticle(ref Vector3 vStartPosition, ref Vector3 vEndPosition, float fLifeTime,
                                float fModificator)
        {
            // Nothing checks capacity, so the caller must keep the count below the iMaxParticles
            // given to the constructor or the index goes out of range.
            m_avStartPositions[m_iActiveNum] = vStartPosition;

            // The given start position is an offset from the current source; the raw offset is
            // kept in m_avStartPositions.
            m_aParticles[m_iActiveNum].StartPosition = vStartPosition + m_vSource;
            m_aParticles[m_iActiveNum].EndPosition   = vEndPosition;
            // A random start point in [0, fLifeTime) staggers the particles so they do not all
            // restart together.
            m_aParticles[m_iActiveNum].Timer.X       = (float) MathHelper.Rnd.NextDouble() * fLifeTime;
            m_aParticles[m_iActiveNum].Timer.Y       = fLifeTime;
            m_aParticles[m_iActiveNum].Timer.Z       = fModificator;

            m_iActiveNum++;
            m_iAllowRespawnNum++;
        }

        public void Clear()
        {
            // Only the active count drops. The respawn limit and disabled flags keep their values,
            // and later AddParticle calls overwrite the slots.
            m_iActiveNum = 0;
        }

        public void SetSource(Vector3 vSource, float fDeviation)
        {
            m_bOn = true;
            // Re-enables every active particle. Ones still at or above AllowRespawnNum are
            // disabled again once their timer passes the lifetime.
            for (int i = 0; i < m_iActiveNum; ++i)
                m_bDisabled[i] = false;

            m_vSource = vSource;
        }

        public int ActiveNum
        {
            get { return m_iActiveNum; }
            set { m_iActiveNum = value; }
        }

        public int AllowRespawnNum
        {
            get { return m_iAllowRespawnNum; }
            set {
                // Raising the limit wakes every disabled particle. Lowering it only lets particles
                // at or above the new limit die out at the end of their current lifetime.
                if (value > m_iAllowRespawnNum) // Respawn Particles
                {
                    for (int i = 0; i < m_iActiveNum; ++i)
                        m_bDisabled[i] = false;
                }
                m_iAllowRespawnNum = value;
            }
        }

        public bool On
        {
            get { return m_bOn; }
            set { m_bOn = value; }
        }
    }
}
