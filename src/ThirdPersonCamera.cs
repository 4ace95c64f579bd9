/*
 * Keeps a view behind an entity moving through vein splines and, when locked onto a target, swings
 * it over the entity's shoulder toward that target. Each Update builds a gradient, up and side
 * frame from the vein at the entity, blending from the old frame over one second after a move to a
 * twin spline. It turns the gradient by yaw and pitch and places the camera behind the entity, at
 * a distance cut short by a hit test against the vein wall. lockOn, Rotate and BringChange only
 * set state that later Updates consume through timers, and the result goes to the game's
 * ViewMatrix.
 */
using System;
using System.Linq;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;


namespace Inject
{
    public class ThirdPersonCamera : Camera
    {
        private const int INTERPOLATIONTIME = 1000;
        private const int POSITIONINTERPOLATIONTIME = 1000;
        /// <summary>
        /// Length in milliseconds (300) of the cosine-eased lock-on, lock-off and look-at blends.
        /// </summary>
        private const int LOCKONTIME = (int)(0.3f * 1000);
        private const float CAMDISTANCE = 4f;
        private const float SHOULDERDISTANCE = 1.5f;
        /// <summary>
        /// Pitch stops 0.2 rad short of straight up or down, which keeps the view direction from
        /// lining up with the up vector passed to CreateLookAt.
        /// </summary>
        private const float YROTATIONTOP = MathHelper.PiOver2 - 0.2f;
        private const float YROTATIONBOTTOM = -MathHelper.PiOver2 + 0.2f;

        private GSGame m_game;
        private Entity m_entity;

        private float m_fRotY;
        private float m_fRotX;
        /// <summary>
        /// Yaw and pitch targets changed by Rotate and by the lock-on steering; each Update moves
        /// the applied m_fRotX and m_fRotY halfway toward them.
        /// </summary>
        private float m_fSmoothX;
        private float m_fSmoothY;
        private Vector3 m_vGradient;
        private Vector3 m_vSide;
        /// <summary>
        /// Follow distance for this frame: CAMDISTANCE unless the wall hit test pulls it in.
        /// </summary>
        private float m_fCamDistance;

        /// <summary>
        /// Frame and position captured when a twin-spline change starts, used as the starting point
        /// of the blend.
        /// </summary>
        private Vector3 m_vOldGradient;
        private Vector3 m_vOldSide;
        private Vector3 m_vOldUp;
        private Vector3 m_vOldPos;

        private int m_iSpline;
        /// <summary>
        /// Spline the camera last reacted to; a mismatch with the entity's spline triggers the
        /// change logic.
        /// </summary>
        private int m_iInterpSpline;
        private int m_iInterpolationTime;
        private int m_iInterpTimer;
        private int m_iPosInterpTimer;
        private bool m_bInterpolating;

        private float m_fInterRotX;
        private float m_fInterRotY;

        /// <summary>
        /// Counts up to LOCKONTIME while locking on and back down to zero while locking off.
        /// </summary>
        private int m_iLockOnTimer;
        private bool m_bLockedOn;
        private bool m_bOnShoulder;
        private Entity m_target;
        /// <summary>
        /// Keeps the last target after m_target is cleared, so the lock-off blend and prepareUnlock
        /// still have a position to use.
        /// </summary>
        private Entity m_targetsave;
        /// <summary>
        /// Look-at and camera position at the moment lockOn started a transition.
        /// </summary>
        private Vector3 m_vLastLookAt;
        private Vector3 m_vLastPosition;
        private Vector3 m_vEntityHighPos;
        private Vector3 m_vFollower;
        private Vector3 m_vShoulder;

        private float m_fLastHitDistance;
        private Vector3 m_vHitOffset;
        private Vector3 m_vInterOffset;

        /// <summary>
        /// Milliseconds left in the window opened by BringChange, during which Rotate works while
        /// locked on.
        /// </summary>
        private int m_iChangeTimer;
        /// <summary>
        /// Drives the blend between the shoulder view (0) and the follower view (LOCKONTIME) while
        /// locked on.
        /// </summary>
        private int m_iLookAtTimer;

        /// <summary>
        /// Running average of the clamped hit distance, which smooths how fast the camera is pulled
        /// in.
        /// </summary>
        private float m_fDistInterpolator;
        private float m_fMaxDistance;


        public ThirdPersonCamera(Core core, Entity entity)
            : base(core)
        {
            m_core = core;
            m_game = core.Game;
            m_entity = entity;
            m_entity.AddCam(this);
        }

        public override void Initialize()
        {

            m_vPos = m_entity.getPos();

            m_vDir = Vector3.Forward;
            m_vGradient = Vector3.Forward;
            m_iSpline = -1;
            m_iInterpolationTime = INTERPOLATIONTIME;
            m_iInterpTimer = 0;
            m_bInterpolating = false;
            m_iInterpSpline = -1;
            m_fRotX = m_fRotY = 0f;
            // Start with a slight downward look of 0.3 rad, replacing the zero set just above.
            m_fRotY = 0.3f;
            m_bLockedOn = false;
            m_bOnShoulder = false;
            m_fCamDistance = CAMDISTANCE;
            m_fLastHitDistance = CAMDISTANCE;
            // Lifted by the up vector times max(-0.5, 3 sin 0.3), about 0.89; Update replaces this
            // value each frame.
            m_vEntityHighPos = m_entity.HighPos + m_entity.Up * Math.Max(-0.5f, (float)Math.Sin(m_fRotY) * 3f);
            m_iChangeTimer = 0;
            m_iLookAtTimer = 0;


            base.Initialize();
        }

        public override void Update(GameTime gameTime)
        {
            KeyboardState curKeyboard = Keyboard.GetState();
            MouseState curMouse = Mouse.GetState();

            // Losing the target while locked turns the camera toward the last target, so the
            // lock-off blend starts from that view. With no saved target there is none to face.
            if (m_bLockedOn && m_target == null && m_targetsave != null) prepareUnlock();

            // veinUp runs from the point on the vein surface toward the spline centre. Side is up
            // crossed with the gradient, giving the camera's local frame.
            Vector3 veinHighPos = m_entity.HighPos +m_entity.Up;
            Vector3 veinGradient = m_game.m_veinMan.GetGradient(m_entity.getSpline(), m_entity.getU());
            Vector3 veinUp = m_game.m_veinMan.getCenter(m_entity.getSpline(), m_entity.getU()) 
                - m_game.m_veinMan.GetSplinePosition(m_entity.getSpline(),m_entity.getU(),m_entity.getAngle());
            veinGradient.Normalize();
            veinUp.Normalize();
            Vector3 veinSide = Vector3.Cross(veinUp, veinGradient);

            m_fCamDistance = MathHelper.Min(m_game.m_veinMan.getHeight(m_entity.getSpline(), m_entity.getU()), CAMDISTANCE);
            m_fCamDistance = CAMDISTANCE;

            float[] hitDistances = new float[10];
            int[] hitVeins = new int[10];
            int hitNum;

            // Skipped while the position is still the zero vector; ComputeOffset may shift the
            // position by reference before the test.
            if (m_vPos != Vector3.Zero)
            {
                m_core.Game.m_veinMan.ComputeOffset(ref m_vPos, gameTime);

                // Distance from the lifted entity position toward the camera before the vein wall
                // is hit; a positive value means a hit.
                m_fMaxDistance = 
                    m_entity.VeinPart.TestHitDistanceRecursive(ref veinHighPos, ref m_vPos, m_entity.getU(),
                    hitVeins, hitDistances, out hitNum, false, true, null);
                if (m_fMaxDistance > 0f)
                {
                    // Clamp to 0.1 to 4, then average with the previous value, so a wall pulls the
                    // camera in over several frames: from 4 toward a hit at 1 gives 2.5, then
                    // 1.75, then 1.375. Without a hit the distance jumps back to CAMDISTANCE while
                    // the average keeps its value.
                    m_fMaxDistance = MathHelper.Min(CAMDISTANCE, MathHelper.Max(0.1f, m_fMaxDistance));
                    m_fDistInterpolator = (m_fMaxDistance + m_fDistInterpolator) / 2f;
                    m_fCamDistance = m_fDistInterpolator;
                }
            }

            m_vInterOffset = (m_vHitOffset + m_vInterOffset)/2f;



            // A spline change caused by a twin change starts a one-second blend from the saved
            // frame; any other spline change is taken over at once.
            if (m_iInterpSpline != m_entity.getSpline())
            {
                if (m_entity.HasChangedTwin())
                {

                    m_bInterpolating = true;
                    m_vOldGradient = m_vGradient;
                    m_vOldUp = m_vUp;
                    m_vOldSide = m_vSide;
                    m_vOldPos = m_vEntityHighPos;
                    m_iInterpSpline = m_entity.getSpline();
                    m_iInterpTimer = 0;
                    m_iPosInterpTimer = 0;
                }
                else
                {
                    m_iInterpSpline = m_entity.getSpline();
                    m_iSpline = m_entity.getSpline();
                }
            }

            if (m_bInterpolating)
            {
                // Linear blend by elapsed time: after 250 ms the frame is 75 percent old and 25
                // percent new. The blended vectors are renormalised below.
                float fTransition = (float)m_iInterpTimer/(float)INTERPOLATIONTIME;
                float fOldTransition = 1f - fTransition;

                m_vGradient = m_vOldGradient * fOldTransition + veinGradient * fTransition;
                m_vUp = m_vOldUp * fOldTransition + veinUp * fTransition;
                m_vSide = m_vOldSide * fOldTransition + veinSide * fTransition;
                m_vEntityHighPos = m_vOldPos * (1f-((float)m_iPosInterpTimer/(float)POSITIONINTERPOLATIONTIME)) 
                    + veinHighPos * ((float)m_iPosInterpTimer/(float)POSITIONINTERPOLATIONTIME);


                m_iInterpTimer += gameTime.ElapsedGameTime.Milliseconds;
                m_iPosInterpTimer += gameTime.ElapsedGameTime.Milliseconds;

                // At the end of the blend, snap to the current vein frame and accept the new
                // spline.
                if (m_iInterpTimer >= INTERPOLATIONTIME)
                {
                    m_iInterpTimer = 0;
                    m_iSpline = m_iInterpSpline;

                    m_vGradient = veinGradient;
                    m_vUp = veinUp;
                    m_vSide = veinSide;
                    m_vEntityHighPos = veinHighPos;
                    m_bInterpolating = false;
                }
                if (m_iPosInterpTimer >= POSITIONINTERPOLATIONTIME)
                {
                    m_vEntityHighPos = veinHighPos;
                }
            }
            else
            {
                m_vGradient = veinGradient;
                m_vUp = veinUp;
                m_vSide = veinSide;
                m_vEntityHighPos = veinHighPos;

            }

            // Pitch turns the gradient about the side axis, then yaw turns it about the up axis;
            // in XNA's row-vector order the left matrix is applied first.
            m_vDir = m_vGradient;
            m_vDir.Normalize();
            m_vSide.Normalize();
            m_vUp.Normalize();

            m_vDir = Vector3.Transform(m_vDir, Matrix.CreateFromAxisAngle(m_vSide, -m_fRotY) * 
                Matrix.CreateFromAxisAngle(m_vUp, -m_fRotX));

            // Follower position: the entity position moved back along the turned direction by the
            // follow distance.
            m_vFollower = m_vEntityHighPos - (m_vDir * m_fCamDistance);

            Vector3 camToTarget;
            Vector3 shoulderCamVector;

            if (m_targetsave != null || m_target != null)
            {

                if (m_targetsave == null) m_targetsave = m_target;

                // The target direction is measured from the entity's position. The shoulder point
                // sits 3 units back along it, 0.5 to the side and 1 up from the entity's lifted
                // position.
                if(m_targetsave != null)  camToTarget = m_targetsave.getPos() - m_entity.getPos();
                else camToTarget = m_target.getPos() - m_entity.getPos();
                camToTarget.Normalize();

                shoulderCamVector = Vector3.Cross(camToTarget, m_vUp);
                m_vShoulder = m_vEntityHighPos - camToTarget * 3 + shoulderCamVector * (SHOULDERDISTANCE) / 3 + m_vUp * 1f;
            }

            ///Assign rotation
            m_fRotX = (m_fRotX + m_fSmoothX) / 2f;
            // With the yaw line above, the applied angles close half the gap to their targets each
            // frame: 0 toward a target of 1 gives 0.5, then 0.75.
            m_fRotY = (m_fRotY + m_fSmoothY) / 2f;

            if (m_target != null)
            {
                // Remember the target so the lock-off blend can start from it later.
                m_targetsave = m_target;

                if (m_bLockedOn)
                {
                    #region lockOn feedback

                    // Cosine ease from 0 to 1 as the look-at timer runs from 0 to 300 ms. At 0 the
                    // view is from the shoulder toward the target, at 150 ms it is halfway, and at
                    // 300 ms it is the normal follower view.
                    float fLookAt = 0.5f - (float)Math.Cos(((float)m_iLookAtTimer / (float)LOCKONTIME) * Math.PI) * 0.5f;
                    float fOldLookAt = 1f - fLookAt;

                    m_vLookAt = m_target.getHighPos() * fOldLookAt + m_vEntityHighPos * fLookAt;
                    m_vPos = m_vShoulder * fOldLookAt + m_vFollower * fLookAt;



                    // Current follower viewing direction, split below into yaw and pitch in the
                    // vein frame.
                    Vector3 oldLook = m_vEntityHighPos - m_vFollower;
                    oldLook.Normalize();

                    // Outside a BringChange window the look-at timer runs back to 0, returning to
                    // the shoulder view. The yaw and pitch targets are also steered toward the
                    // follower view's angles.
                    if (m_iChangeTimer <= 0)
                    {
                        if (m_iLookAtTimer <= 0)
                        {
                            m_iLookAtTimer = 0;
                        }
                        else
                        {
                            m_iLookAtTimer -= gameTime.ElapsedGameTime.Milliseconds;
                        }

                        float fVxDotN = Vector3.Dot(m_vGradient, oldLook);
                        float fVzDotN = Vector3.Dot(m_vUp, oldLook);
                        // Looking straight along the gradient gives atan2(1, 0) - pi/2 = 0;
                        // negative values are wrapped into 0 to 2pi.
                        float yaw = (float)Math.Atan2(fVxDotN, Vector3.Dot(m_vSide, oldLook)) - MathHelper.PiOver2;
                        if (yaw < 0f)
                        {
                            yaw = MathHelper.TwoPi + yaw;
                        }


                        float yawDiff = yaw - m_fSmoothX;

                        float pitch = (float)Math.Asin(Vector3.Dot(m_vUp, oldLook));

                        float pitchDiff = pitch - m_fSmoothY;
                        // Distance in yaw-pitch space; both differences are then scaled to a unit
                        // step.
                        float length = (float)Math.Sqrt(yawDiff * yawDiff + pitchDiff * pitchDiff);

                        // A zero distance is skipped, avoiding a division by zero.
                        if (length != 0)
                        {
                            yawDiff /= length;
                            pitchDiff /= length;
                            // Beyond 0.1 rad the targets move at 1.5 rad per second, about 0.024
                            // rad on a 16 ms frame. The applied angles are set to match at once.
                            if (length > 0.1f)
                            {
                                m_fSmoothX += yawDiff * SHOULDERDISTANCE * (float)gameTime.ElapsedGameTime.TotalSeconds;
                                m_fRotX = m_fSmoothX;
                            }
                            if (length > 0.1f)
                            {
                                m_fSmoothY += pitchDiff * SHOULDERDISTANCE * (float)gameTime.ElapsedGameTime.TotalSeconds;
                                m_fRotY = m_fSmoothY;
                            }
                        }
                    }
                    else
                    {
                        // During a BringChange window the look-at timer rises to LOCKONTIME and is
                        // held there, blending toward the follower view.
                        m_iChangeTimer -= gameTime.ElapsedGameTime.Milliseconds;

                        if (m_iLookAtTimer >= LOCKONTIME) m_iLookAtTimer = LOCKONTIME;
                        else
                        {

                            m_iLookAtTimer += gameTime.ElapsedGameTime.Milliseconds;
                        }
                    }

                    #endregion
                }
                else //During shoulder lock on transition
                {
                    Vector3 curDir = m_vLookAt - m_vPos;
                    curDir.Normalize();

                    // Lock-on transition: over LOCKONTIME, eases the look-at from its saved value
                    // to the target and the position from its saved value to the shoulder.
                    m_iLockOnTimer += gameTime.ElapsedGameTime.Milliseconds;

                    float fTransition = 0.5f - (float)Math.Cos(((float)m_iLockOnTimer / (float)LOCKONTIME) * Math.PI) * 0.5f;
                    float fOldTransition = 1f - fTransition;

                    m_vLookAt = fOldTransition * m_vLastLookAt + fTransition * m_target.getHighPos();

                    if (!m_bOnShoulder) m_vPos = fOldTransition * m_vLastPosition + fTransition * m_vShoulder;
                    else m_vPos = m_vShoulder;

                    // Done: locked on with the look-at timer at 0 (shoulder view). The lock timer
                    // is held at LOCKONTIME so a lock-off blend starts from the full shoulder
                    // view.
                    if (m_iLockOnTimer >= LOCKONTIME)
                    {
                        m_bLockedOn = true;
                        m_bOnShoulder = true;
                        m_iLookAtTimer = 0;
                        m_iLockOnTimer = LOCKONTIME;
                    }
                }
            }
            else //Lock-off motion
            {
                // lockOn(null) sets m_bLockedOn, so clearing a target during a lock-on transition
                // also lands here. The lock-off blend then starts from however far the transition
                // had got.
                if (m_bLockedOn)
                {
                    // Once the timer reaches zero, all lock state is cleared, including the saved
                    // target, and the normal follower view is used.
                    if (m_iLockOnTimer <= 0)
                    {
                        m_iInterpTimer = 0;
                        m_bLockedOn = false;
                        m_bOnShoulder = false;
                        m_targetsave = null;
                        m_vLookAt = m_vEntityHighPos;
                        m_vPos = m_vFollower;
                    }
                    else
                    {
                        // The same cosine ease run backwards, from shoulder and target toward
                        // follower and entity; this needs a saved target.
                        float fTransition = 0.5f - (float)Math.Cos(((float)m_iLockOnTimer / (float)LOCKONTIME) * Math.PI) * 0.5f;
                        float fOldTransition = 1f - fTransition;

                        m_vLookAt = fOldTransition * m_vEntityHighPos + fTransition * m_targetsave.HighPos;

                        m_vPos = fOldTransition * m_vFollower + fTransition * m_vShoulder;

                    }

                    m_iLockOnTimer -= gameTime.ElapsedGameTime.Milliseconds;
                }
                else //lock-off
                {
                    m_vLookAt = m_vEntityHighPos;
                    m_vPos = m_vFollower;
                }
            }

            m_vPos += m_vInterOffset;
            m_vDir = m_vLookAt - m_vPos;
            m_vDir.Normalize();

            // The vein's up vector, not world up, keeps the view aligned with the tunnel.
            m_game.ViewMatrix = Matrix.CreateLookAt(m_vPos, m_vLookAt, m_vUp);

            base.Update(gameTime);
        }

        /// <summary>
        /// Cosine between the view direction and the vein gradient: 1 when looking straight along
        /// the vein.
        /// </summary>
        public float getU()
        {
            return Vector3.Dot(m_vGradient, m_vDir);
        }

        /// <summary>
        /// Cosine between the view direction and the vein side axis.
        /// </summary>
        public float getA()
        {
            return Vector3.Dot(m_vSide, m_vDir);
        }

        /// <summary>
        /// Passing the current target again does nothing. From no target to one, the blend starts
        /// at the follower view. Switching targets starts from the current look-at and the
        /// shoulder. Clearing the target starts the lock-off path.
        /// </summary>
        public void lockOn(Entity entity)
        {
            if (entity != m_target)
            {
                if (m_target == null && entity != null)
                {
                    m_bOnShoulder = false;
                    m_bLockedOn = false;
                    m_iLockOnTimer = 0;
                    m_vLastLookAt = m_vEntityHighPos;
                    m_vLastPosition = m_vFollower;
                }
                else if (entity != null)
                {
                    m_bOnShoulder = false;
                    m_bLockedOn = false;
                    m_iLockOnTimer = 0;
                    m_vLastLookAt = m_vLookAt;
                    m_vLastPosition = m_vShoulder;
                }
                else
                {
                    m_vLastLookAt = m_vEntityHighPos;
                    m_bLockedOn = true;

                }

                m_target = entity;
            }
        }

        /// <summary>
        /// Sets both the target and applied yaw and pitch to the direction from the entity to the
        /// saved target, using the same formulas as the lock-on steering. The follower view that
        /// returns after lock-off then faces where the target was. Needs m_targetsave to be
        /// non-null.
        /// </summary>
        public void prepareUnlock()
        {
            Vector3 camToTarget = m_targetsave.HighPos - m_vEntityHighPos;
            camToTarget.Normalize();

            float fVxDotN = Vector3.Dot(m_vGradient, camToTarget);
            float fVzDotN = Vector3.Dot(m_vUp, camToTarget);
            float yaw = (float)Math.Atan2(fVxDotN, Vector3.Dot(m_vSide, camToTarget)) - MathHelper.PiOver2;
            if (yaw < 0)
            {
                yaw = MathHelper.TwoPi + yaw;
            }
            float pitch = (float)Math.Asin(Vector3.Dot(m_vUp, camToTarget));

            m_fSmoothX = yaw;
            m_fRotX = yaw;
            m_fSmoothY = pitch;
            m_fRotY = pitch;
        }

        public Vector3 getSide()
        {
            return m_vSide;
        }

        public Vector3 getLookAt()
        {
            return m_vLookAt;
        }

        /// <summary>
        /// Opens a LOCKONTIME window only while locked on; otherwise it has no effect.
        /// </summary>
        public void BringChange()
        {
            if (m_target != null && m_bLockedOn)
            {
                m_iChangeTimer = LOCKONTIME;
            }
        }

        /// <summary>
        /// While a target is set, input is ignored unless a BringChange window is open; otherwise
        /// it always applies.
        /// </summary>
        public void Rotate(float x, float y)
        {

            if (m_target != null)
            {
                if (m_iChangeTimer <= 0)
                    return;
            }

            m_fSmoothX += x;
            m_fSmoothY -= y;

            // Yaw wraps by 2pi above 2pi and below -pi/2. Target and applied values shift together
            // so the halving step in Update does not spin the view the long way round.
            if (m_fSmoothX > Math.PI * 2)
            {
                m_fSmoothX -= MathHelper.TwoPi;
                m_fRotX -= MathHelper.TwoPi;
            }
            else if (m_fSmoothX < -Math.PI / 2)
            {
                m_fSmoothX += MathHelper.TwoPi;
                m_fRotX += MathHelper.TwoPi;
            }

            // Pitch is clamped at both limits, again on both values.
            if (m_fSmoothY > YROTATIONTOP)
            {
                m_fSmoothY = YROTATIONTOP;
                m_fRotY = YROTATIONTOP;
            }
            else if (m_fSmoothY < YROTATIONBOTTOM)
            {
                m_fSmoothY = YROTATIONBOTTOM;
                m_fRotY = YROTATIONBOTTOM;
            }

        }

        public float RotationX
        {
            get
            { return m_fRotX; }
        }
    }
}
