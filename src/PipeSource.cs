/*
 * Animates a ring of pipe models that stretch from the player's stomach toward a target. The
 * target is an entity's HighPos, or a point offset by the vein gradient when no entity is set.
 * Update must run before Draw each frame, because it computes the per-pipe world matrices. The
 * Extended flag drives a 0–1 timer that scales the pipe length. Full extension starts a looping
 * drain sound, and retracting stops it.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Storage;

namespace Inject
{
    /// <summary>
    /// This is a nutrition pipe that sucks from the veinparts.
    /// </summary>
    public class PipeSource
    {

        /// <summary>
        /// Retraction starts once the target is farther than PIPELENGTH * PIPEMULTIPLIER = 12
        /// units.
        /// </summary>
        private static readonly float PIPELENGTH = 4f; // length of the model
        private static readonly float PIPEOFFSET = .1f;
        private static readonly float PIPEMULTIPLIER = 3f;

        Entity m_target;
        Vector3 m_vTarget;
        Vector3 m_vSource;
        Vector3 m_vPipeDir;

        int m_iNumPipes;
        /// <summary>
        /// Extension progress, from 0 (retracted) to 1 (full). It multiplies the pipe's length
        /// scale.
        /// </summary>
        float m_fExtendedTimer;
        float m_fPipeDist;

        bool m_bExtended;

        Vector3[] m_vDir; // the direction in which the pipe points
        Matrix[] m_mWorld;

        Effect m_effect;

        GSGame m_game;

        SoundEffectInstance m_sndDrain;
        public PipeSource(Core core, int iNumPipes) {

            m_game = core.Game;
            m_iNumPipes = iNumPipes;

            m_vDir = new Vector3[iNumPipes];
            m_mWorld = new Matrix[iNumPipes];

            m_effect = Eff.perPixelSpotFX;
            m_bExtended = false;
            m_fExtendedTimer = 0f;
            
        }

        public void Draw(bool bShadowMapping) {

            // Nothing is drawn when the pipes are fully retracted, and the cull mode is left
            // untouched.
            if (m_fExtendedTimer == 0f)
                return;

            // Pipes are drawn with clockwise culling, which is reset to counter-clockwise after
            // the loop.
            m_game.GraphicsDevice.RenderState.CullMode = CullMode.CullClockwiseFace;

            m_effect.Parameters["xPipeTarget"].SetValue(m_vTarget);
            m_effect.Parameters["xPipeDist"].SetValue(m_fPipeDist);
            m_effect.Parameters["xPipeSource"].SetValue(m_vSource);
            m_effect.Parameters["xTexture"].SetValue(Tex.tube);

            if (bShadowMapping)
                m_effect.CurrentTechnique = m_effect.Techniques["ShadowMappingPipeSpec"];
            else
                m_effect.CurrentTechnique = m_effect.Techniques["ShadowPipeSpec"];
            for (int i = 0; i < m_iNumPipes; i++) {
                m_effect.Parameters["xWorld"].SetValue(m_mWorld[i]);
                m_effect.Parameters["xViewProj"].SetValue(m_game.ViewProjection);
                m_effect.Parameters["xLightWorldViewProj"].SetValue(m_mWorld[i] * m_game.LightViewProjection);
                m_effect.Parameters["xLightWorldView"].SetValue(m_mWorld[i] * m_game.LightView);

                Mod.pipe.Meshes[0].Draw();
            }
            m_game.GraphicsDevice.RenderState.CullMode = CullMode.CullCounterClockwiseFace;
        }
        public void Update(float fTime) {

            // This uses m_vSource from the previous frame, because the source is recomputed only
            // below.
            m_vTarget = m_vSource + m_game.VeinManager.GetGradient(m_game.EntityManager.Player.getSpline(), m_game.EntityManager.Player.getU());
            if (m_target != null)
                m_vTarget = m_target.HighPos;

            m_vSource = m_game.EntityManager.Player.StomachPos - m_game.EntityManager.Player.VecToTarget / 5f;
            m_vPipeDir = m_vTarget - m_vSource;
            m_fPipeDist = m_vPipeDir.Length();
            // normalize
            m_vPipeDir.Normalize();

            // Only retraction is triggered here; extending has to be requested through Extended.
            if (m_fPipeDist > PIPELENGTH * PIPEMULTIPLIER)
                m_bExtended = false;

            // The pipes are spread evenly around the axis; for example, 4 pipes are π/2 apart.
            float fAngle = MathHelper.TwoPi / m_iNumPipes;
            for (int i = 0; i < m_iNumPipes; i++) {
                // The timer changes on the first pipe only, so each frame it advances by fTime.
                if (i == 0 && m_bExtended) {
                    // The timer grows by fTime until it passes 1, then clamps to 1 and starts the
                    // looping sound. With the timer at exactly 1, neither branch runs again, so
                    // the sound starts only once per extension.
                    if (m_fExtendedTimer < 1f) {
                        m_fExtendedTimer += fTime;
                    }
                    else if (m_fExtendedTimer > 1f) {
                        m_fExtendedTimer = 1f;
                        m_sndDrain = Snd.drain.Play(1f, 0f, 0f, true);
                    }
                }
                else if (i == 0) {
                    // While retracting, the timer shrinks. At 0 or below it is clamped and Update
                    // returns before any matrix is rebuilt, and Draw then skips.
                    if (m_sndDrain != null)
                        m_sndDrain.Stop();
                    if (m_fExtendedTimer > 0f)
                        m_fExtendedTimer -= fTime;
                    else {
                        m_fExtendedTimer = 0f;
                        return;
                    }
                }
                // vCross1 is perpendicular to the pipe direction and world up. It is rotated by i
                // * fAngle about the pipe's previous direction to place each pipe around the ring.
                Vector3 vCross1 = Vector3.Cross(m_vPipeDir, Vector3.Up);
                Vector3 vCross2 = Vector3.Cross(vCross1, m_vDir[i]);

                Vector3 vStart = vCross1;
                vStart = Vector3.Transform(vStart, Matrix.CreateFromAxisAngle(m_vDir[i], i * fAngle));

                m_vDir[i] = m_vTarget + vStart - m_vSource;
                m_vDir[i].Normalize();

                // The model's z axis is stretched to timer * distance / PIPELENGTH. For example, a
                // distance of 8 at timer 0.5 gives scale 1. The result is then rotated into the
                // vCross1, vCross2, m_vDir basis and moved to the source.
                m_mWorld[i] = Matrix.CreateScale(1, 1, m_fExtendedTimer * (m_fPipeDist / PIPELENGTH));
                m_mWorld[i] *= new Matrix(vCross1.X, vCross1.Y, vCross1.Z, 0,
                    vCross2.X, vCross2.Y, vCross2.Z, 0,
                    m_vDir[i].X, m_vDir[i].Y, m_vDir[i].Z, 0,
                    0, 0, 0, 1);


                m_mWorld[i] *= Matrix.CreateTranslation(m_vSource);
            }

        }

        /// <summary>
        /// When this is null, Update aims the pipes at the gradient point instead.
        /// </summary>
        public Entity Target {
            get { return m_target; }
            set { m_target = value; }
        }

        public Vector3 Source {
            get { return m_vSource; }
            set { m_vSource = value; }
        }

        public bool Extended {
            get { return m_bExtended; }
            set { m_bExtended = value; }
        }


    }
}
