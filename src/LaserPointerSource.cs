/*
 * Drives a set of flickering green laser beams from an owner entity's head. Each beam is a pointer
 * in the shared laser manager plus an end-point dot drawn as a point sprite. Update grows a
 * targeting percentage while a target is set and shrinks it when none is, and a smaller jitter
 * makes the beams converge as it rises. Each beam is cut where it first hits a vein wall, and a
 * beam is added to or removed from the manager as it gains or loses a hit on a target. Draw
 * renders the end dots plus three dots at the source.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Audio;
using Inject.Entities;
using Inject.Lasers;


namespace Inject
{
    public class LaserPointerSource
    {
        Entity m_owner, m_target;
        Vector3 m_vTarget;
        Vector3 m_vSource;
        int m_iNumLasers;

        float m_fExtendedTimer;
        float m_fPipeDist;
        bool m_bActivated;

        Vector3[] m_vDir;
        Matrix[] m_mWorld;
        Effect m_effect;
        VertexDeclaration m_vertexDeclaration;

        GSGame m_game;

        int[] m_aiPointersID;

        /// <summary>
        /// Holds one end-point dot per beam, plus three more that Update places at the source.
        /// </summary>
        VertexPositionColor[] m_avPointers;


        /// <summary>
        /// Lock-on level from 0 to 1. It shrinks the random beam spread as it rises.
        /// </summary>
        float m_fTargetingPercentage;
        float m_fTargetingTime;
        SoundEffectInstance m_sndLaserOn;

        VeinManager m_veinMan;

        public LaserPointerSource(Core core, Entity owner, int iNumLasers)
        {
            m_game = core.Game;
            m_veinMan = m_game.VeinManager;

            m_owner = owner;

            m_iNumLasers = iNumLasers;

            m_effect = Eff.perPixelSpotFX;
            m_vertexDeclaration = new VertexDeclaration(core.GraphicsDevice, VertexPositionColor.VertexElements);
            
            m_bActivated = false;
            m_fExtendedTimer = 0f;

            m_fTargetingPercentage = 0f;
            m_fTargetingTime = 0.2f;

            m_aiPointersID = new int[iNumLasers];
            m_avPointers = new VertexPositionColor[iNumLasers + 3];

            for (int i = 0; i < iNumLasers; i++)
            {
                // Each beam is registered up front with zero end points so it has a manager id
                // from the start. An id of -1 later marks a beam that is not registered.
                m_aiPointersID[i] = m_game.LaserPointerManager.AddLaser(Vector3.Zero, Vector3.Zero, Vector3.Zero, 0.06f, new Color(0, 255, 0), 1.3f);
                m_avPointers[i].Position = Vector3.Zero;
                m_avPointers[i].Color = new Color(0, 255, 0);
            }

            m_avPointers[iNumLasers].Position = Vector3.Zero;
            m_avPointers[iNumLasers].Color = new Color(0, 255, 0);
            m_avPointers[iNumLasers + 1].Position = Vector3.Zero;
            m_avPointers[iNumLasers + 1].Color = new Color(0, 255, 0);
            m_avPointers[iNumLasers + 2].Position = Vector3.Zero;
            m_avPointers[iNumLasers + 2].Color = new Color(0, 255, 0);
        }

        public void Draw(bool bShadowMapping)
        {
            Eff.perPixelSpotFX.CurrentTechnique = Eff.perPixelSpotFX.Techniques["PointSprite"];

            Eff.perPixelSpotFX.Parameters["xTexture"].SetValue(Tex.dot);
            
            Eff.perPixelSpotFX.Parameters["xWorldViewProj"].SetValue(Matrix.Identity * m_game.ViewProjection );

            // Point sprites are enabled regardless of UseAlpha, because the dots are drawn as
            // points either way.
            m_game.GraphicsDevice.RenderState.PointSpriteEnable = true;

            if (m_game.UseAlpha)
            {
                m_game.GraphicsDevice.RenderState.AlphaBlendEnable = true;
                m_game.GraphicsDevice.RenderState.AlphaTestEnable = true;
                m_game.GraphicsDevice.RenderState.SourceBlend = Blend.SourceColor;
                m_game.GraphicsDevice.RenderState.DestinationBlend = Blend.One;
                m_game.GraphicsDevice.RenderState.BlendFunction = BlendFunction.Add;
            }

            Eff.perPixelSpotFX.Begin();

            Eff.perPixelSpotFX.CurrentTechnique.Passes[0].Begin();

            m_game.GraphicsDevice.RenderState.DepthBufferWriteEnable = false;
            m_game.GraphicsDevice.VertexDeclaration = m_vertexDeclaration;
            // Depth writes are off for the points only, and restored after them.
            m_game.GraphicsDevice.DrawUserPrimitives<VertexPositionColor>(PrimitiveType.PointList, m_avPointers, 0, m_iNumLasers + 3);
            m_game.GraphicsDevice.RenderState.DepthBufferWriteEnable = true;
            
            Eff.perPixelSpotFX.CurrentTechnique.Passes[0].End();
            Eff.perPixelSpotFX.End();

            // Unset Renderstates and clean up.
            m_game.GraphicsDevice.RenderState.PointSpriteEnable = false;
            m_game.GraphicsDevice.RenderState.AlphaBlendEnable = false;
            m_game.GraphicsDevice.RenderState.AlphaTestEnable = false;
        }

        public void Update(GameTime gameTime)
        {
            if (m_target != null)
            {
                // The hum starts once per target. Dropping the instance when the target is cleared
                // lets the next target start it again.
                if (m_sndLaserOn == null)
                {
                    m_sndLaserOn = Snd.laserHum.Play(0.1f);
                }
            }
            else
            {
                m_sndLaserOn = null;
            }

            m_vSource = m_owner.HeadPos;

            // The last three dots sit on the source, so the head shows a dot even when no beam is
            // hitting.
            m_avPointers[m_avPointers.Length - 1].Position = m_vSource;
            m_avPointers[m_avPointers.Length - 2].Position = m_vSource;
            m_avPointers[m_avPointers.Length - 3].Position = m_vSource;

            for (int i = 0; i < m_iNumLasers; i++)
            {
                float[] fArray = new float[10];
                int[] iArray = new int[10];
                int num;

                // Beam spread by i % 3: 0 gives -30, 1 gives -10 and 2 gives 10.
                float fDevi = ((float)(i % 3) - 1.5f) * 20f;

                // All three components share one value, so the jitter moves along the (1,1,1)
                // diagonal. For fDevi = -30 it swings between -15 and 45 as the sine runs from 1
                // to -1.
                Vector3 vNewDir = new Vector3( (float)Math.Sin(gameTime.TotalGameTime.TotalSeconds + i) * fDevi - fDevi / 2, (float)Math.Sin(gameTime.TotalGameTime.TotalSeconds + i) * fDevi - fDevi / 2, (float)Math.Sin(gameTime.TotalGameTime.TotalSeconds + i) * fDevi - fDevi / 2 );

                if (m_target != null)
                {
                    m_vTarget = m_target.getHighPos();
                    // With a rate of 0.2 per second, reaching full lock takes 5 seconds. Each beam
                    // adds its share, so the whole gain is counted once per frame.
                    m_fTargetingPercentage += m_fTargetingTime * (float)gameTime.ElapsedGameTime.TotalSeconds / m_iNumLasers;
                    if(m_fTargetingPercentage > 1f)
                    {
                        m_fTargetingPercentage = 1f;
                    }
                }
                else
                {
                    // With no target the beams aim 30 units ahead of the owner's camera.
                    m_vTarget = m_owner.Cam.Position + m_owner.Cam.Direction * 30f;
                    // It decays at 1 per second in total, split across beams, so a full lock fades
                    // in one second.
                    m_fTargetingPercentage -= (float)gameTime.ElapsedGameTime.TotalSeconds / m_iNumLasers;
                        if (m_fTargetingPercentage < 0f)
                        {
                            m_fTargetingPercentage = 0f;
                        }
                }

                Vector3 vToDir = m_vTarget - m_vSource;
                vToDir.Normalize();
                
                // The line is extended 30 units past the target and jittered. The jitter scale is
                // min(1, 1.1 - p): 1 at p = 0, 0.6 at p = 0.5 and 0.1 at full lock.
                Vector3 vLine = m_vTarget + vToDir * 30f + vNewDir * Math.Min(1f, 1.1f - m_fTargetingPercentage);
                vLine += m_veinMan.ComputeOffset(ref vLine, gameTime);

                // Beams are cut at the first vein wall hit along the line; 0 means no hit.
                float fDistance = m_owner.VeinPart.TestHitDistanceRecursive(ref m_vSource, ref vLine, m_owner.getU(), iArray, fArray, out num, true, false, m_owner);

                Vector3 vLength = (vLine - m_vSource);
                vLength.Normalize();

                if (fDistance > 0f && m_target != null)
                {
                    // End point placed along the source-to-line direction at the hit distance.
                    Vector3 vTarget = m_vSource + vLength * (fDistance);
                    
                    if (m_aiPointersID[i] == -1)
                    {
                        m_aiPointersID[i] = m_game.LaserPointerManager.AddLaser(m_vSource, vTarget, m_owner.Up, 0.06f, new Color(0, 255, 0), 1.3f);
                    }
                    else
                    {
                        m_game.LaserPointerManager.UpdateLaserPosition(m_aiPointersID[i], m_vSource, vTarget, m_owner.Up);
                    }


                    m_avPointers[i].Position = vTarget;
                }
                else if (m_aiPointersID[i] != -1)
                {
                    m_game.LaserPointerManager.RemoveLaser(m_aiPointersID[i]);
                    m_aiPointersID[i] = -1;
                }
            }
        }

        #region Properties

        public Entity Target
        {
            get { return m_target; }
            set { m_target = value; }
        }

        public Vector3 Source
        {
            get { return m_vSource; }
            set { m_vSource = value; }
        }

        public bool Activated
        {
            get { return m_bActivated; }
            set { m_bActivated = value; }
        }

        #endregion
    }
}
