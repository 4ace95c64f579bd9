using System.Linq;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;
using Inject.Lasers;

namespace Inject
{
    /// <summary>
    ///  GooParticle struct. Used by the GooParticleSystem class. <br />
    /// Stores the members Position, Direction and Timer. <br />
    /// vertexElements field contains the declaration of the vertex elements needed to construct
    /// the display vertices from the information in the struct.
    /// </summary>
    public struct GooParticle
    {
        /// <summary>
        /// The starting position of the particle.
        /// (Inherited position, so the particle stays in the slime.)
        /// </summary>
        public Vector3 Position;

        /// <summary>
        /// The direction vector in which the particle should move.
        /// </summary>
        public Vector3 Direction;

        /// <summary>
        /// Stores the timer (.X), the lifetime (.Y) and a random number (.Z).
        /// </summary>
        public Vector3 Timer;

        /// <summary>
        /// Vertex element definition for a GooParticle structure.
        /// It defines the position vector3, the direction vector3
        /// and the vector containing the timer, the life time and a random number.
        /// </summary>
        public static VertexElement[] vertexElements = new VertexElement[]
        {
            new VertexElement(0, 0, VertexElementFormat.Vector3, VertexElementMethod.Default, VertexElementUsage.Position, 0),
            new VertexElement(0, 12, VertexElementFormat.Vector3, VertexElementMethod.Default, VertexElementUsage.Normal, 0),
            new VertexElement(0, 24, VertexElementFormat.Vector3, VertexElementMethod.Default, VertexElementUsage.TextureCoordinate, 0)
        };

        /// <summary>
        /// Defines the size of the vertex elements.
        /// </summary>
        public static int SizeInBytes = (3 + 3 + 3) * sizeof(float);

    }

    /// <summary>
    /// GooParticleSystem class. Used by the weapon class WepSlimeGun.
    /// Creates a particle that flies from the muzzle position in a predefined direction.
    /// </summary>
    public class GooParticleSystem
    {
        /// <summary>
        /// Reference to the core object.
        /// </summary>
        private Core m_core;

        /// <summary>
        /// The graphics device object.
        /// </summary>
        private GraphicsDevice m_graphicsDevice;

        /// <summary>
        /// The vertex declaration.
        /// </summary>
        private VertexDeclaration m_vertexDeclaration;

        /// <summary>
        /// Reference to the projectilemanager.
        /// </summary>
        private ProjectileManager m_projMan;

        /// <summary>
        /// The array of goo particles.
        /// </summary>
        private GooParticle[] m_aParticles;

        /// <summary>
        /// The index of the first active element of the particles array.
        /// </summary>
        private int m_iFirstActive;

        /// <summary>
        /// The index of the first unused element of the particles array.
        /// </summary>
        private int m_iLastActive;

        /// <summary>
        /// Counts the number of active particles.
        /// </summary>
        private int m_iActiveNum;

        /// <summary>
        /// The source (muzzle) of the goo particle.
        /// </summary>
        private Vector3 m_vSource;

        /// <summary>
        /// The corresponding projectile index from the array
        /// of particle with the same index.
        /// </summary>
        private int[] m_aiProjectileInd;

        /// <summary>
        /// Creates a GooParticleSystem with a preset maximum number
        /// of particles.
        /// </summary>
        /// <param name="core">Reference to the core object.</param>
        /// <param name="iMaxParticles">The maximum number of particles.</param>
        public GooParticleSystem(Core core, int iMaxParticles)
        {
            // Each particle copies the position of its projectile every frame, so particles only
            // live while the projectile manager's indices stay valid.
            m_projMan = core.Game.ProjectileManager;

            m_aParticles = new GooParticle[iMaxParticles];
            m_aiProjectileInd = new int[iMaxParticles];
            m_core = core;
            m_graphicsDevice = m_core.GraphicsDevice;

            m_vertexDeclaration = new VertexDeclaration(m_graphicsDevice, GooParticle.vertexElements);

            m_vSource = Vector3.Zero;

            m_iFirstActive = 0;
            m_iLastActive = 0;
        }

        /// <summary>
        /// Draws all active particles.
        /// </summary>
        /// <param name="gameTime">GameTime object.</param>
        public void Draw(GameTime gameTime)
        {                                
            m_core.GraphicsDevice.VertexDeclaration = m_vertexDeclaration;
            
            Eff.perPixelSpotFX.CurrentTechnique = Eff.perPixelSpotFX.Techniques["GooPointSprite"];

            Eff.perPixelSpotFX.Parameters["xTexture"].SetValue(Tex.slime1);
            Eff.perPixelSpotFX.Parameters["xTexture2"].SetValue(Tex.slime2);

            Eff.perPixelSpotFX.Parameters["xWorldViewProj"].SetValue(Matrix.Identity * 
                m_core.Game.ViewProjection);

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

            // The active range is a ring buffer from first to last, exclusive. When it wraps, it
            // is drawn as two runs: tail then head.
            if (m_iFirstActive != m_iLastActive)
            {
                if (m_iFirstActive < m_iLastActive)
                {
                    m_core.GraphicsDevice.DrawUserPrimitives<GooParticle>(
                            PrimitiveType.PointList, m_aParticles, m_iFirstActive, m_iLastActive - m_iFirstActive);
                }
                else
                {
                    m_core.GraphicsDevice.DrawUserPrimitives<GooParticle>(
                            PrimitiveType.PointList, m_aParticles, m_iFirstActive, m_aParticles.Length - m_iFirstActive);
                    if (m_iLastActive > 0)
                        m_core.GraphicsDevice.DrawUserPrimitives<GooParticle>(
                            PrimitiveType.PointList, m_aParticles, 0, m_iLastActive );
                }
            }

            Eff.perPixelSpotFX.CurrentTechnique.Passes[0].End();
            Eff.perPixelSpotFX.End();

            // Unset Renderstates and clean up.
            m_core.GraphicsDevice.RenderState.PointSpriteEnable = false;
            m_core.GraphicsDevice.RenderState.AlphaBlendEnable = false;
        }

        /// <summary>
        /// Updates the particles' positions and increases the timer.
        /// </summary>
        /// <param name="gameTime">GameTime object.</param>
        public void Update(GameTime gameTime)
        {
            // When first <= last, the live particles form one span; otherwise the span wraps past
            // the array end.
            if (m_iFirstActive <= m_iLastActive)
            {
                #region upper part only
                for (int i = m_iFirstActive; i < m_iLastActive; i++)
                {
                    if (m_aParticles[i].Timer.X > m_aParticles[i].Timer.Y)
                    {

                        // remove particle if it's the first one
                        if (i == m_iFirstActive)
                        {
                            while (m_iFirstActive != m_iLastActive &&
                                m_aParticles[m_iFirstActive].Timer.X > m_aParticles[m_iFirstActive].Timer.Y)
                            {
                                m_iFirstActive++;
                                if (m_iFirstActive == m_aParticles.Length)
                                {
                                    m_iFirstActive = 0;
                                    // Exits at the wrap because the non-wrapped span cannot
                                    // continue beyond the array end.
                                    break;
                                }
                            }
                            // Restarts the scan at the new front, after the loop's increment.
                            i = m_iFirstActive - 1;
                        }
                    }
                    else
                    {
                        m_aParticles[i].Timer.X += (float)gameTime.ElapsedGameTime.TotalSeconds;
                        // The position follows the linked projectile, so the slime stays on the
                        // shot.
                        m_aParticles[i].Position = m_projMan.Projectiles[m_aiProjectileInd[i]].vPosition;
                    }
                }
                #endregion
            }
            else
            {
                #region both parts
                for (int i = m_iFirstActive; i < m_aParticles.Length; i++)
                {
                    if (m_aParticles[i].Timer.X > m_aParticles[i].Timer.Y)
                    {

                        // remove particle if it's the first one
                        if (i == m_iFirstActive)
                        {
                            while (m_iFirstActive != m_iLastActive &&
                                m_aParticles[m_iFirstActive].Timer.X > m_aParticles[m_iFirstActive].Timer.Y)
                            {
                                m_iFirstActive++;
                                if (m_iFirstActive == m_aParticles.Length)
                                {
                                    m_iFirstActive = 0;
                                }
                            }
                            i = m_iFirstActive - 1;
                        }
                    }
                    else
                    {
                        m_aParticles[i].Timer.X += (float)gameTime.ElapsedGameTime.TotalSeconds;
                        m_aParticles[i].Position = m_projMan.Projectiles[m_aiProjectileInd[i]].vPosition;
                    }
                }

                for (int i = 0; i < m_iLastActive; i++)
                {
                    if (m_aParticles[i].Timer.X > m_aParticles[i].Timer.Y)
                    {

                        // remove particle if it's the first one
                        if (i == m_iFirstActive)
                        {
                            while (m_iFirstActive != m_iLastActive &&
                                m_aParticles[m_iFirstActive].Timer.X > m_aParticles[m_iFirstActive].Timer.Y)
                            {
                                m_iFirstActive++;
                                if (m_iFirstActive == m_aParticles.Length)
                                {
                                    m_iFirstActive = 0;
                                }
                            }
                            i = m_iFirstActive - 1;
                        }
                    }
                    else
                    {
                        m_aParticles[i].Timer.X += (float)gameTime.ElapsedGameTime.TotalSeconds;
                        m_aParticles[i].Position = m_projMan.Projectiles[m_aiProjectileInd[i]].vPosition;
                    }
                }
                #endregion
            }
        }

        /// <summary>
        /// Computes a new goo particle from the given parameters and the current firing direction.
        /// </summary>
        /// <param name="vPosition">The position of the particle.</param>
        /// <param name="vDirection">The vector of the initial particle's direction.</param>
        /// <param name="fLifeTime">The predefined lifetime of the particle.</param>
        public void AddParticle(ref Vector3 vPosition, ref Vector3 vDirection, float fLifeTime, int iProjectileID)
        {
            m_aParticles[m_iLastActive].Position = vPosition;
            m_aParticles[m_iLastActive].Direction = vDirection;
            // Lifetime gets up to one extra random second, so a burst does not all expire on the
            // same frame.
            m_aParticles[m_iLastActive].Timer.Y = fLifeTime + (float)MathHelper.Rnd.NextDouble();
            m_aParticles[m_iLastActive].Timer.X = 0f;
            // Random value in .Z gives each particle its own variation in the shader.
            m_aParticles[m_iLastActive].Timer.Z = (float)MathHelper.Rnd.NextDouble();

            m_aiProjectileInd[m_iLastActive] = iProjectileID;

            m_iLastActive++;
            if (m_iLastActive == m_aParticles.Length)
            {
                m_iLastActive = 0;
            }
            // A full ring drops its oldest particle, so first and last never meet while any live.
            if (m_iLastActive == m_iFirstActive)
            {
                m_iFirstActive = (m_iFirstActive + 1) % m_aParticles.Length;
            }
        }

        /// <summary>
        /// Sets the source point of the particles in the effect.
        /// </summary>
        /// <param name="vSource">The source position.</param>
        /// <param name="fDeviation">The vertex position deviation for each particle.</param>
        public void SetSource(Vector3 vSource, float fDeviation)
        {
            // fDeviation is accepted but not used.
            Eff.perPixelSpotFX.Parameters["xIntParticleSource"].SetValue(vSource);
        }

        public ProjectileManager ProjectileManager
        {
            get { return m_projMan; }
            set { m_projMan = value; }
        }
    }
}
