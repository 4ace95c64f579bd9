/*
 * Moves a fixed pool of particles along connected vein splines and draws them as point sprites.
 * Each particle lives at the same index in two parallel arrays: the SplinePosition entry holds its
 * spline index, parameters and speeds, and m_aParticles holds the drawn vertex. Active particles
 * are packed into slots 0 to ActiveNum-1. AddParticle appends, while Clear or the ActiveNum setter
 * cut the count without touching the data. Update rebuilds every vertex position from the vein
 * manager, so Draw shows the result of the latest Update.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Content;
using Inject.Particles.Framework;

namespace Inject
{
    public class SplineParticleSystem
    {
        Core m_core;

        VeinManager m_veinMan;
        EntityManager m_entityMan;

        GraphicsDevice m_graphicsDevice;
        VertexDeclaration m_vertexDeclaration;

        SplineParticle[] m_aParticles;

        int m_iFirstActive;
        int m_iActiveNum;
        SplinePosition[] m_aSplinePositions;

        public SplineParticleSystem(Core core, int iMaxParticles)
        {
            m_aParticles = new SplineParticle[iMaxParticles];
            m_aSplinePositions = new SplinePosition[iMaxParticles];
            m_core = core;
            m_veinMan = core.Game.VeinManager;
            m_entityMan = core.Game.EntityManager;
            m_graphicsDevice = m_core.GraphicsDevice;
            m_vertexDeclaration = new VertexDeclaration(m_graphicsDevice, SplineParticle.vertexElements);
        }

        public void Draw(GameTime gameTime)
        {
            // Nothing is drawn with zero active particles; the same count bounds the draw below.
            if (m_iActiveNum == 0) return;

            m_core.GraphicsDevice.VertexDeclaration = m_vertexDeclaration;
            
            // xTexture is not set here, so the texture last set on the shared effect is used.
            Eff.perPixelSpotFX.CurrentTechnique = Eff.perPixelSpotFX.Techniques["SplinePointSprite"];
            Eff.perPixelSpotFX.Parameters["xWorldViewProj"].SetValue(Matrix.Identity * m_core.Game.ViewProjection);

            if (m_core.Game.UseAlpha)
            {
                m_core.GraphicsDevice.RenderState.PointSpriteEnable = true;
                m_core.GraphicsDevice.RenderState.AlphaBlendEnable = true;
                m_core.GraphicsDevice.RenderState.AlphaTestEnable = true;
                m_core.GraphicsDevice.RenderState.SourceBlend = Blend.One;
                m_core.GraphicsDevice.RenderState.DestinationBlend = Blend.InverseSourceAlpha;
                m_core.GraphicsDevice.RenderState.BlendFunction = BlendFunction.Add;
            }

            Eff.perPixelSpotFX.Begin();
            // Only the first pass of the technique is drawn.
            Eff.perPixelSpotFX.CurrentTechnique.Passes[0].Begin();
                m_core.GraphicsDevice.DrawUserPrimitives(PrimitiveType.PointList, m_aParticles, 0, m_iActiveNum);
            Eff.perPixelSpotFX.CurrentTechnique.Passes[0].End();
            Eff.perPixelSpotFX.End();

            m_core.GraphicsDevice.RenderState.PointSpriteEnable = false;
            m_core.GraphicsDevice.RenderState.AlphaBlendEnable = false;
        }

        public void Update(GameTime gameTime)
        {
            for (int i = 0; i < m_iActiveNum; i++)
            {
                m_aSplinePositions[i].U += m_aSplinePositions[i].SpeedU * (float)gameTime.ElapsedGameTime.TotalSeconds;
                m_aSplinePositions[i].A += m_aSplinePositions[i].SpeedA * (float)gameTime.ElapsedGameTime.TotalSeconds;
                // At the end of a spline, U goes back to 0 on a child that the vein part chooses
                // from A. A result of -1 sends the particle to spline 0.
                if(m_aSplinePositions[i].U >= 1)
                {
                    m_aSplinePositions[i].U = 0;
                    m_aSplinePositions[i].SplineNum = m_veinMan.GetVeinPart(m_aSplinePositions[i].SplineNum).ChooseChild(m_aSplinePositions[i].A);
                    if (m_aSplinePositions[i].SplineNum == -1)
                    {
                        m_aSplinePositions[i].SplineNum = 0;
                    }
                }

                VeinPart part = m_veinMan.GetVeinPart(m_aSplinePositions[i].SplineNum);
                
                float offset = 0;
                float u2, du;

                // For each valve with Open at 0.9 or less, a semipermeable one sets offset to pull
                // the height toward the part's height at U. The pull is full at the valve and
                // fades to none 0.2 away, so du 0.1 gives half of dh. When several valves qualify,
                // the last one wins.
                for (int n = 0; n < part.Valves.Count; n++)
                {
                    if (part.Valves[n].Open <= 0.9f)
                    {
                        u2 = part.Valves[n].U;
                        //distance from start position of particle to position closed valve
                        du = Math.Abs(m_aSplinePositions[i].U - u2);

                        if (part.Valves[n].Semipermeable)
                        {
                            float dh = part.getHeight(m_aSplinePositions[i].U) - m_aSplinePositions[i].H;
                            offset = dh * (100.0f - Math.Min(100.0f, Math.Max(0.0f, (du * 5.0f) * 100.0f))) / 100;
                        }
                    }
                }
                
                // The offset shifts only the drawn position; the stored H stays unchanged.
                m_aParticles[i].Position = m_veinMan.GetSplinePosition(m_aSplinePositions[i].SplineNum, m_aSplinePositions[i].U, m_aSplinePositions[i].A, m_aSplinePositions[i].H + offset);
            }
        }

        /// <summary>
        /// ActiveNum must be below the array size given to the constructor, because it is used
        /// directly as the slot index.
        /// </summary>
        public void AddParticle(int iSpline, float u, float a, float h)
        {
            m_aSplinePositions[m_iActiveNum].U = u;
            m_aSplinePositions[m_iActiveNum].A = a;
            m_aSplinePositions[m_iActiveNum].H = h;
            m_aSplinePositions[m_iActiveNum].SplineNum = iSpline;
            m_aParticles[m_iActiveNum].Position = m_veinMan.GetSplinePosition(iSpline, u, a, h);
            // RndModifier falls in [-0.5, 0.5) and also becomes SpeedA. SpeedU falls in [0.1,
            // 0.225), so one pass along a spline takes about 4.4 to 10 seconds.
            m_aParticles[m_iActiveNum].RndModifier = (float)(MathHelper.Rnd.NextDouble()) - 0.5f;
            m_aSplinePositions[m_iActiveNum].SpeedU = (float)(MathHelper.Rnd.NextDouble()) / 8.0f + 0.1f;
            m_aSplinePositions[m_iActiveNum].SpeedA = m_aParticles[m_iActiveNum].RndModifier;
            m_iActiveNum ++;
        }

        public void Clear()
        {
            m_iActiveNum = 0;
        }

        /// <summary>
        /// A lower value drops particles from the end. A higher one exposes slots never filled by
        /// AddParticle.
        /// </summary>
        public int ActiveNum { get { return m_iActiveNum; } set { m_iActiveNum = value; } }
    }
}
