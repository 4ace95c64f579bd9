/*
 * Models a creature that moves over the surface of branching vein splines. Its location is a
 * spline index, a position u along that spline and an angle a around it. Each frame Update counts
 * down a state timer and runs a per-state animation. States that do not return then call Move to
 * turn velocity into u and a steps, and ComputeSplineTravelling to stop at closed valves and
 * switch to child, father or twin splines. Update then rebuilds the up vector and world positions,
 * while steering methods feed Accelerate, which the next Move uses. Damage, Drain, BeEaten, Chew
 * and Throw change the state and its timer, and Draw builds a world matrix from the spline frame.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Storage;

namespace Inject
{
    public abstract class Entity
    {

        #region Class members
        // http://social.msdn.microsoft.com/forums/en-US/xnaframework/thread/954eb6f7-49b8-478f-ab90-0290af5d29b1/
        //The following constants represent how much to multiply by for various tsecondseconds
        // The timestep is very small, so these fractions of a percent are important
        public static readonly float SLOWDOWNFACTOR = 0.01f;

        /// <summary>
        /// Milliseconds over which the up vector and position blend after a twin switch; it is a
        /// float so the blend ratio in Update divides as float.
        /// </summary>
        public static readonly float UPINTERPOLTIME = 300.0f;
        /// <summary>
        /// This and the timers below are milliseconds loaded into m_iStateTimer, which Update
        /// lowers by each frame's elapsed milliseconds. EATTIME is how long an eaten entity slides
        /// to its hunter.
        /// </summary>
        public static readonly int EATTIME = 700;
        /// <summary>
        /// One full sine period of the chewing squash animation.
        /// </summary>
        public static readonly int CHEWTIME = 1000;
        /// <summary>
        /// Stun length set by Damage unless the entity is unstoppable.
        /// </summary>
        public static readonly int PARALYZEDTIME = 100;
        /// <summary>
        /// Length of Suffering; when it runs out hp is refilled to the maximum.
        /// </summary>
        public static readonly int SUFFERINGTIME = 10000;
        /// <summary>
        /// Delay before a dying entity scores and turns Off.
        /// </summary>
        public static readonly int DYINGTIME = 100;
        /// <summary>
        /// Rise time out of the vein wall: in Update the height offset climbs from -1 to 0 over
        /// this span.
        /// </summary>
        public static readonly int SPAWNTIME = 3000;
        /// <summary>
        /// Per-axis velocity cap, applied only in Push.
        /// </summary>
        public static readonly float MAXVEL = 10.0f;
        
        protected Core m_core;
        protected GSGame m_game;
        protected VeinManager m_veinMan;
        protected EntityManager m_entityMan;
        protected ThirdPersonCamera m_cam;
        protected Effect m_effect;

        /// <summary>
        /// Position along the current spline, about 0 to 1; values past either end are handed to
        /// the neighbouring spline by ComputeSplineTravelling.
        /// </summary>
        protected float m_u;
        /// <summary>
        /// Angle around the spline in radians, kept in [0, 2π) by Move.
        /// </summary>
        protected float m_a;
        protected int m_iSpline;
        /// <summary>
        /// Height above the surface; Thrown sets it to make the entity hop.
        /// </summary>
        protected float m_h;
        /// <summary>
        /// Spline index plus u, e.g. spline 4 at u 0.25 gives 4.25; MoveEntityRelative measures
        /// distances on this scale.
        /// </summary>
        protected float m_fSplinePos;
        /// <summary>
        /// Extra height added to m_vHighPos. It is negative while spawning so the entity rises out
        /// of the wall, and it is set near semipermeable valves for flying entities.
        /// </summary>
        protected float m_hOffset;

        /// <summary>
        /// The entity must sit in this part's Entities list; every spline change removes it from
        /// the old part's list and adds it to the new one.
        /// </summary>
        protected VeinPart m_veinPart;
        protected VeinPart m_veinPartTarget;

        /// <summary>
        /// Point on the vein surface for the current spline, u and a.
        /// </summary>
        protected Vector3 m_vPos;
        /// <summary>
        /// Surface point lifted along up by half the size plus m_h and m_hOffset; drawing,
        /// ScreenPos and the head, stomach and gun positions use it.
        /// </summary>
        protected Vector3 m_vHighPos;
        protected Vector3 m_vDir;     
        
        protected Vector3 m_vUp;
        /// <summary>
        /// Start values for the blend after a twin switch: an up vector pointing at the new
        /// spline's center and the last position on the old spline. BeEaten also stores the start
        /// of the eaten slide in m_vTwinPos.
        /// </summary>
        protected Vector3 m_vTwinUp;
        protected Vector3 m_vTwinPos;
        /// <summary>
        /// Direction to the target with its part along up removed, rebuilt at the end of Update.
        /// </summary>
        protected Vector3 m_vStraightAhead;
        protected Vector3 m_vSide;

        protected Matrix m_mWorld;

        protected ExtModel m_extModel;

        /// <summary>
        /// Velocity gained per millisecond per unit of requested speed in Accelerate.
        /// </summary>
        protected float m_fAcc;
        /// <summary>
        /// Set by Accelerate and cleared by the next Move, which then skips damping for that one
        /// step.
        /// </summary>
        bool m_bAccelerating;
        /// <summary>
        /// Velocities in u and a; Move turns them into per-frame steps.
        /// </summary>
        protected float m_fVelU;
        protected float m_fVelA;
        bool m_bRebound;
        float m_fJumpPower;
        Vector3 m_vJumpVector;
        protected bool m_bJumping;
        /// <summary>
        /// True only for the frame in which ComputeSplineTravelling moved the entity onto a twin
        /// spline; Update uses it to start the up blend.
        /// </summary>
        bool m_bChangedTwin;
        bool m_bInterpolateUp; // Wenn up sich ändert, dann auf true setzten
	    /// <summary>
	    /// Milliseconds into the up blend, compared with UPINTERPOLTIME.
	    /// </summary>
	    int	m_iInterpolationTimer;

        /// <summary>
        /// Steps applied by the last Move, kept so a valve can undo the u step and so Traveled can
        /// report them.
        /// </summary>
        float m_fMoveU;
        float m_fMoveA;

        protected float m_fHp;
        protected float m_fHpMax;
        protected EntityRole m_eRole;
        protected EntityType m_eType;
        protected float m_fSize;
        protected float m_fSizeSqr;
        /// <summary>
        /// Starts at the larger of 20 and the initial hp. Drain lowers it, and at zero or below the
        /// entity dies and counts as harvested.
        /// </summary>
        protected float m_fMass;

        protected bool m_bGodMode;
        /// <summary>
        /// Free-running phase for the rotation and wobble animations.
        /// </summary>
        protected float m_fAnimationTimer;

        // Searching
        protected List<int> m_aSplineWaypoints;
        /// <summary>
        /// Entity returned by the last TestCollision.
        /// </summary>
        protected Entity m_blockingEntity;
        /// <summary>
        /// Nearest entity that alerted this one, or the entity eating it.
        /// </summary>
        protected Entity m_hunter;
        protected Entity m_target;
        protected Entity m_father;

        protected Vector3 m_vVecToTarget;

        protected Vector3 m_vDrawTranslation; // Helps to set the pivot

        public float m_fOffsetA;
        public float m_fOffsetU;
        public float m_fInterOffsetA;
        public float m_fInterOffsetU;
        /// <summary>
        /// Cleared at the start of each Update and set by TestCollision.
        /// </summary>
        protected bool m_bHitDetected;
        
        protected EntityState   m_eState;
        /// <summary>
        /// Milliseconds left in the current state; it can dip below zero by up to one frame before
        /// the state changes.
        /// </summary>
        protected int           m_iStateTimer;
        protected float         m_fRotationModifier;
        /// <summary>
        /// Added to 1 per axis when the draw scale is built, so zero leaves the model at its
        /// standard scale.
        /// </summary>
        protected Vector3       m_vScaleModifier;
        protected float         m_fStandardScale;
        protected bool          m_bRotationOn;

        /// <summary>
        /// Score awarded when a dying entity turns Off.
        /// </summary>
        protected int           m_iPoints;
        /// <summary>
        /// Animation direction 0 to 3, chosen by ComputeAniDirection.
        /// </summary>
        protected int           m_iDirection;
        
        private Vector4         m_vScreenPos;
        
        protected bool          m_bTargetable;
        protected bool          m_bCollisionEnabled;
        protected bool          m_bCollisionWithPlayerEnabled;
        protected bool          m_bUnmovable;
        protected bool          m_bFlying;
        protected bool          m_bAlignToDir;
        protected bool          m_bDrawDeeper;
        protected bool          m_bUnstoppable;

        protected Vector3       m_vLookDir; 

        /// <summary>
        /// Multiplies each Move step and the reported Speed; AddSlowDownFactor keeps it within 0 to
        /// 1, but the setter does not.
        /// </summary>
        protected float         m_fSlowDownFactor;
        /// <summary>
        /// Last steering velocity requested by MoveEntityRelative.
        /// </summary>
        protected float         m_fMotionU;
        protected float         m_fMotionA;     
        #endregion

        #region Initialization
        /// <summary>
        /// Registers the entity on the vein part of iSpline and places it at (u, a). It starts in
        /// Spawning with the full SPAWNTIME on its timer and m_hOffset at -5, so the model begins
        /// below the surface. The first Update replaces that offset with the timer ratio.
        /// </summary>
        public Entity(Core core, int iSpline, float u, float a, float fHp, EntityType type)
        {
            m_core = core;
            m_game = core.Game;
            m_veinMan = core.Game.m_veinMan;
            m_entityMan = core.Game.EntityManager;

            m_veinPart = m_veinMan.GetVeinPart(iSpline);
            m_veinPart.Entities.Add(this);
            m_vPos = m_veinPart.GetSplinePosition(u, a);
            m_vHighPos = m_vPos;

		    m_iSpline = iSpline;
		    m_fSplinePos = 0.0f;
		    m_u = u;
		    m_a = a;
		    m_h = 0.0f;           
            m_fAcc = 0.005f;
            m_fVelA = 0.0f;
            m_fVelU = 0.0f;
            m_hOffset = 0.0f;
            m_fMoveA = 0.0f;
            m_fMoveU = 0.0f;
            
            m_fHpMax  = m_fHp = fHp;
            // Mass is at least 20, so even a weak entity needs that much Drain before it dies.
            m_fMass = Math.Max(20, fHp);
            m_bGodMode = false;
            m_fJumpPower = 0;
            m_bJumping = false;
            m_bAccelerating = false;
            m_bInterpolateUp = false;
            m_bRotationOn = false;
            // Random phase in [0, 3), so entities created together do not animate in step.
            m_fAnimationTimer = (float)MathHelper.Rnd.NextDouble() * 3.0f;

            m_fInterOffsetA = 0.0f;
            m_fInterOffsetU = 0.0f;
            m_fOffsetA = 0.0f;
            m_fOffsetU = 0.0f;
            m_bHitDetected = false;

            m_iDirection = 0;

            m_aSplineWaypoints = new List<int>();

            m_eType = type;
            m_eState = EntityState.Spawning;
            m_iStateTimer = SPAWNTIME;
            
            m_hOffset = -(float)m_iStateTimer / (float)SPAWNTIME * 5.0f;

            m_fRotationModifier = 0.0f;
            m_vScaleModifier = new Vector3(0.0f, 0.0f, 0.0f);
            m_fStandardScale = 1.0f;   

            m_iPoints = 100;

            m_bTargetable = true;
            m_bCollisionEnabled = true;
            m_bCollisionWithPlayerEnabled = true;
            m_bUnmovable = false;
            m_bFlying = false;
            m_bAlignToDir = false;
            m_bDrawDeeper = false;
            m_bUnstoppable = false;

            m_fSlowDownFactor = 1;
        }
        #endregion

        #region Update
        /// <summary>
        /// Runs once per frame, and every branch first lowers the state timer. Electrified,
        /// Suffering, Drained, Eaten, Thrown and Dying end in return and skip the shared movement
        /// below. Spawning, Chewing and any state without a case go on to move, cross splines and
        /// rebuild the frame vectors.
        /// </summary>
        public virtual void Update(GameTime gameTime)
        {
            m_bHitDetected = false;
            m_iStateTimer -= gameTime.ElapsedGameTime.Milliseconds;

            switch (m_eState)
            {
                case EntityState.Spawning:
                    // The offset climbs from -1 at a full timer to 0 when the timer runs out, e.g.
                    // 1500 ms left gives -0.5.
                    m_hOffset = -(float)m_iStateTimer / (float)SPAWNTIME; 

                    if (m_iStateTimer < 0)
                    {
                        m_eState = EntityState.Happy;
                        m_hOffset = 0.0f;
                    }
                break;

                case EntityState.Electrified:
                    // Fast wobble fed into the rotation in Draw while the stun lasts.
                    m_fRotationModifier = (float)Math.Sin(m_fAnimationTimer * 30.0f) * 3.0f;

                    if (m_iStateTimer < 0)
                    {
                        // An entity whose hp ran out while stunned goes straight into Suffering on
                        // the same frame.
                        if (m_fHp <= 0)
                        {
                            m_eState = EntityState.Suffering;
                            m_fAnimationTimer = 0;
                            m_iStateTimer = SUFFERINGTIME;
                            goto case EntityState.Suffering;
                        }

                        if (m_hOffset < 0.0f)
                        {
                            // Turns the remaining height back into spawn time, so the rise resumes
                            // where it stopped. An offset of -0.4 gives 1200 ms, and the next
                            // Spawning frame computes -1200/3000 = -0.4 again.
                            m_iStateTimer = (int)-(m_hOffset * SPAWNTIME);
                            m_eState = EntityState.Spawning;
                        }

                        else
                        {
                            m_eState = EntityState.Happy;
                        }
                    }
                return;

                case EntityState.Suffering:
                case EntityState.Drained: // Unterschied beachten
                    // Squash and stretch from the animation phase; the lower the mass is relative
                    // to the max hp, the more the model shrinks.
                    m_vScaleModifier.X = -(float)Math.Sin(m_fAnimationTimer * 10.0f) / 5.0f - 0.5f * (1.0f - m_fMass / Math.Max(10f,m_fHpMax));
                    m_vScaleModifier.Y = -0.7f - (float)Math.Sin(m_fAnimationTimer * 10.0f) / 5.0f - 0.2f * (1.0f - m_fMass / Math.Max(10f, m_fHpMax));
                    m_vUp.Normalize();
                    // Y shrinks by at least half, scaled by the time left, so it eases back toward
                    // normal height as Suffering ends.
                    m_vScaleModifier.Y = -Math.Max(0.5f, (float)Math.Sin(m_fAnimationTimer) * 0.5f ) * ((float)m_iStateTimer / (float)SUFFERINGTIME);
                    // The entity keeps its spline coordinates while suffering; only the positions
                    // and up vector are refreshed.
                    m_vPos = m_veinMan.GetSplinePosition(m_iSpline, m_u, m_a, gameTime);
                    m_vHighPos = m_vPos + m_vUp * (m_fSize / 2 + m_h + m_hOffset);
                    m_vUp = m_veinMan.getCenter(m_iSpline, m_u) - m_vPos;
                    m_vUp.Normalize();

                    if (m_iStateTimer < 0)
                    {
                        // Surviving Suffering refills hp to the maximum.
                        m_fHp = m_fHpMax;
                        m_vScaleModifier = Vector3.Zero;
                        m_eState = EntityState.Happy;
                    }
                    return;

                case EntityState.Eaten:

                    // Linear slide from where BeEaten caught the entity to the hunter's current
                    // position; at 350 of 700 ms left it is halfway.
                    m_vPos = m_vTwinPos * ((float) m_iStateTimer / (float) EATTIME) + m_hunter.getPos() * (1.0f - (float) m_iStateTimer / (float) EATTIME);
                    m_vHighPos = m_vPos + m_vUp * 0.4f;

                    if ( m_iStateTimer < 0 )
                    {
                        // The hunter starts chewing and this entity is switched Off.
                        m_hunter.Chew();
                        m_eState = EntityState.Off;
                    }

                return;

                case EntityState.Chewing:
                    // One full sine cycle over CHEWTIME, with a larger swing on Y than on X.
                    float fSin = (float)Math.Sin((float)m_iStateTimer / (float)CHEWTIME * Math.PI * 2);
                    m_vScaleModifier.X = fSin / 7.0f;
                    m_vScaleModifier.Y = fSin / 5.0f;

                    if ( m_iStateTimer < 0 )
                    {
                        m_eState = EntityState.Happy;
                    }
                break;

                case EntityState.Thrown:

                    // The timer is in ms, so the sine lifts the entity for about 0.31 s of each
                    // 0.63 s cycle and rests it at height 0 for the other half.
                    m_h = Math.Max(0,(float)Math.Sin(m_iStateTimer/100.0f));
                    m_vPos = m_veinMan.GetSplinePosition(m_iSpline, m_u, m_a, gameTime);
                    m_vHighPos = m_vPos + m_vUp * (m_fSize / 2 + m_h);
                    // Thrown entities still drift on their velocity but skip spline crossing.
                    Move(gameTime);

                    if ( m_iStateTimer < 0 )
                    {
                        // Landing clears the velocity so the throw does not carry into normal
                        // movement.
                        m_fVelU = 0;
                        m_fVelA = 0;
                        m_eState = EntityState.Happy;
                    }

                    return;

                case EntityState.Dying:
                    
                    if ( m_iStateTimer < 0 )
                    {
                        // Scores once and then counts the kill. Mass above zero means hp ran out,
                        // with blood cells and enemies counted apart; otherwise the entity was
                        // drained and counts as harvested.
                        m_game.Score(m_iPoints);
                        if (m_fMass > 0)
                        {
                            if (m_eType == EntityType.RedBloodCell)
                                m_game.HighScore.BloodCellsKilled++;
                            else
                                m_game.HighScore.EnemiesKilled++;
                        }
                        else
                            m_game.HighScore.EnemiesHarvested++;
                        
                        m_eState = EntityState.Off;
                    }

                return;
            }

            // Order matters here. Move sets m_fMoveU and m_fMoveA, which ComputeSplineTravelling
            // needs to undo a step at a valve, and that method sets m_bChangedTwin, which is read
            // just below.
            Move(gameTime);

            ComputeSplineTravelling();

            //Up-Vektor wird aktualisiert und falls nötig interpoliert
            if (m_bChangedTwin || m_bInterpolateUp)
            {
                // The first frame after a twin switch only starts the timer; blending begins on
                // the next frame.
                if (!m_bInterpolateUp)
                {
                    m_bInterpolateUp = true;
                    m_iInterpolationTimer = 0;
                }
                else
                {
                    m_iInterpolationTimer += gameTime.ElapsedGameTime.Milliseconds;

                    // Up on the new spline points from the surface toward its center.
                    Vector3 vNewPos = m_veinMan.GetSplinePosition(m_iSpline, m_u, m_a, gameTime);
                    Vector3 vUp = m_veinMan.getCenter(m_iSpline, m_u) - vNewPos;
                    vUp.Normalize();

                    // Linear blend with weight t = timer / UPINTERPOLTIME, e.g. 150 ms gives t =
                    // 0.5 between the stored twin values and the new spline's values.
                    m_vPos = m_vTwinPos * (1 - m_iInterpolationTimer / UPINTERPOLTIME) + vNewPos * m_iInterpolationTimer / UPINTERPOLTIME;
                    m_vUp = m_vTwinUp * (1 - m_iInterpolationTimer / UPINTERPOLTIME) + vUp * m_iInterpolationTimer / UPINTERPOLTIME;
                    m_vUp.Normalize();

                    // Once the blend reaches the full time the flag drops, and up is again taken
                    // straight from the spline.
                    if (m_iInterpolationTimer >= UPINTERPOLTIME)
                        m_bInterpolateUp = false;
                }
            }

            else
            {
                // Up points from the current surface point to the spline center, inward across the
                // vein.
                m_vUp = m_veinMan.getCenter(m_iSpline, m_u) - m_vPos;
                m_vUp.Normalize();
            }

            // The position is always recomputed from the spline coordinates, then lifted by half
            // the size, m_h and m_hOffset.
            m_vPos = m_veinMan.GetSplinePosition(m_iSpline, m_u, m_a, gameTime);
            m_vHighPos = m_vPos + m_vUp * (m_fSize / 2 + m_h + m_hOffset);
            // Two cross products remove from m_vVecToTarget its part along up, leaving a unit
            // forward direction in the surface plane.
            m_vSide = Vector3.Cross(m_vUp, m_vVecToTarget);
            m_vStraightAhead = Vector3.Cross(m_vSide, m_vUp);
            m_vStraightAhead.Normalize();
        }

        /// <summary>
        /// Asks the vein manager for the chain of spline indices toward the target's spline, then
        /// prunes it. When a spline and its first twin are both on the path, that spline's father
        /// is dropped, and the same test is applied to the current spline. MoveEntityRelative takes
        /// the last entry as the spline to steer toward.
        /// </summary>
        public void ComputeWaypoints(Entity target)
        {
            // The list is reused, so a new search replaces any earlier path.
            m_aSplineWaypoints.Clear();

            m_veinMan.FindPath(m_iSpline, target.getSpline(), -1, m_aSplineWaypoints);

            for (int i = 0; i < m_aSplineWaypoints.Count; i++)
            {
                List<VeinPart> aTwins = m_veinMan.GetVeinPart(m_aSplineWaypoints[i]).getTwins();
                if (aTwins.Count > 0 && m_aSplineWaypoints.Contains(aTwins[0].getID())) // Nur das erste ist wichtig, da bei mehreren twins immer alle auf position 0 des Vectors stehen. vergl. Veinpart::Twins.Add
                {
                    // A removal at or before i shifts the next waypoint back onto i.
                    int iFather = m_aSplineWaypoints.IndexOf(m_veinMan.GetVeinPart(m_aSplineWaypoints[i]).getFatherID());
                    if (iFather > -1)
                    {
                        m_aSplineWaypoints.RemoveAt(iFather);
                        if (iFather <= i)
                            i--;
                    }
                }
            }

            // Aktueller spline mit enthalten
            List<VeinPart> aCurrentTwins = m_veinPart.getTwins();
            if (aCurrentTwins.Count > 0 && m_aSplineWaypoints.Contains(aCurrentTwins[0].getID())) // Nur das erste ist wichtig, da bei mehreren twins immer alle auf position 0 des Vectors stehen. vergl. Veinpart::Twins.Add
            {
                m_aSplineWaypoints.Remove(m_veinPart.getFatherID());
            }
        }

        /// <summary>
        /// Marks the entity as checked this frame and keeps whatever entity HitDetection returns as
        /// the blocker; Update clears the flag again at its start.
        /// </summary>
        public void TestCollision()
        {
            m_bHitDetected = true;
            m_blockingEntity = m_entityMan.HitDetection(this);
        }

        /// <summary>
        /// Older direct move that bypasses velocity and damping. u changes by u / spline length per
        /// second and a by a / height radians per second, e.g. a = 2 on a spline of height 4 turns
        /// 0.5 rad per second.
        /// </summary>
        [Obsolete("Stattdessen sollte Accelerate benutzt werden")]
        public void Move(GameTime gameTime, float u, float a) // relative bezeichnet links zu rechts, global sagt mit uhrzeiger sinn
        {   
		    m_u += u * 1.0f/m_veinMan.getSplineLength(m_iSpline) * gameTime.ElapsedGameTime.Milliseconds/1000.0f;

            m_a += a*2*(float)Math.PI/(2*m_veinMan.getHeight(m_iSpline, m_u)*(float)Math.PI) * gameTime.ElapsedGameTime.Milliseconds/1000.0f;
            // The C# remainder keeps the sign, so a negative angle is shifted up, e.g. -0.1
            // becomes about 6.18.
            m_a %= MathHelper.TwoPi;
            if (m_a < 0) m_a += MathHelper.TwoPi;
        }

        /// <summary>
        /// Turns velocity into u and a steps for this frame, then damps the velocity unless
        /// Accelerate ran since the previous Move. Update calls it for moving states and directly
        /// for Thrown.
        /// </summary>
        public void Move(GameTime gameTime)
        {
            // One unit of u velocity moves u by 1/20 per second. The a step is velocity /
            // (2·height) per second.
            // The steps include the slowdown factor, so an undo takes back what was moved.
            m_fMoveU = (float)(m_fVelU * 1.0f/20.0f * gameTime.ElapsedGameTime.TotalSeconds) * m_fSlowDownFactor;
		    m_fMoveA = (float)(m_fVelA * (float)Math.PI/(2*m_veinMan.getHeight(m_iSpline, m_u)*(float)Math.PI) * gameTime.ElapsedGameTime.TotalSeconds) * m_fSlowDownFactor;

            m_u += m_fMoveU;
            m_a += m_fMoveA;

            m_a %= MathHelper.TwoPi;
            if (m_a < 0) m_a += MathHelper.TwoPi;
                
            if ( !m_bAccelerating )
            {  
                // Damping scales with frame time. With no input the speed falls to 1% per second,
                // about 0.926 per frame at 60 frames per second, whatever the frame rate.
                m_fVelU *= (float)Math.Pow(SLOWDOWNFACTOR, (float)gameTime.ElapsedGameTime.TotalSeconds);
                m_fVelA *= (float)Math.Pow(SLOWDOWNFACTOR, (float)gameTime.ElapsedGameTime.TotalSeconds);
            }
            else
                m_bAccelerating = false;
        }

        /// <summary>
        /// Treats u and a as both direction and target speed. Each axis gains target · m_fAcc · ms
        /// only while it is still below the target in that direction, e.g. target 2, velocity 1.9
        /// and 16 ms give 2.06, one step past the target. A zero target leaves that axis unchanged,
        /// and since the flag is still set, the next Move will not damp it.
        /// </summary>
        public void Accelerate(GameTime gameTime, float u, float a)
        {
            m_bAccelerating = true;

            if(u > 0 && m_fVelU < u || u < 0 && m_fVelU > u)
                m_fVelU += u * m_fAcc * gameTime.ElapsedGameTime.Milliseconds;

            if(a > 0 && m_fVelA < a || a < 0 && m_fVelA > a)
                m_fVelA += a * m_fAcc * gameTime.ElapsedGameTime.Milliseconds;
        }

        /// <summary>
        /// Runs after Move to apply its step to the vein network. Closed valves on the current part
        /// can first cancel the step. Then u beyond 0 or 1 moves the entity to the father or child
        /// spline. Last, crossing the plane of a twin spline moves it onto that twin with a new
        /// angle and, when moving along u, a turned velocity. Early returns skip every later check
        /// for this frame.
        /// </summary>
        public void ComputeSplineTravelling()
        {
            // Reset every frame so the flag marks only a switch made in this call.
            m_bChangedTwin = false;

            // System for spheres
			for (int i = 0; i < m_veinPart.Valves.Count; i++)
            {
                // Valves more than 90% open do not affect movement.
                if (m_veinPart.Valves[i].Open > 0.9f)
                    continue;

                float fValveU = m_veinPart.Valves[i].U;
                float diff = Math.Abs(m_u - fValveU); 
                if ( m_veinPart.Valves[i].Semipermeable && m_bFlying)
                {    
                    // A flying entity rises toward the vein height as it nears a semipermeable
                    // valve. The lift is full at the valve and zero at 0.2 or more away in u; diff
                    // 0.1 gives half of height minus m_h.
                    m_hOffset = (m_veinPart.getHeight(m_u) - m_h) * (1 - Math.Min(1, Math.Max(0, diff / 0.2f)));
                }
                else
                {
                    // A closed valve is guarded by boundaries 0.1 on either side. If this step
                    // carried u across one of them, the step is undone and the rest of the method
                    // is skipped, so the entity stops at the boundary.
                    if ((m_u - m_fMoveU < fValveU - 0.1f) && m_u > fValveU - 0.1f)
                    {
                        m_u -= m_fMoveU;
                        m_fMoveU = 0;
                        return;
                    }
                    if ((m_u - m_fMoveU > fValveU + 0.1f) && m_u < fValveU + 0.1f)
                    {
                        m_u -= m_fMoveU;
                        m_fMoveU = 0;
                        return;
                    }
                }
            }

            if ( m_u > 1)
            {
                // Past the end of the spline, the child is picked using u and a, and the overshoot
                // carries over, e.g. u 1.03 becomes 0.03 on the child. With no child (-1) u is
                // held at 1.
                int iNewSplineIndex = m_veinMan.travelChild(m_iSpline, m_u, m_a);
                m_u -= 1.0f;
                if (iNewSplineIndex == -1)
                    m_u = 1;
                else
                {
                    m_iSpline = iNewSplineIndex;

                    m_veinPart.Entities.Remove(this);
                    m_veinPart = m_veinMan.GetVeinPart(m_iSpline);
                    m_veinPart.Entities.Add(this);
                }
            }
            else if ( m_u < 0)
            {
                // Before the start of the spline, the father takes over with u wrapped to near 1;
                // with no father u is held at 0.
                int iNewSplineIndex = m_veinMan.travelFather(m_iSpline);
                m_u += 1.0f;
                if (iNewSplineIndex == -1)
                    m_u = 0;
                else
                {
                    m_iSpline = iNewSplineIndex;

                    m_veinPart.Entities.Remove(this);
                    m_veinPart = m_veinMan.GetVeinPart(m_iSpline);
                    m_veinPart.Entities.Add(this);
                }
            }

            m_fSplinePos = m_iSpline + m_u;
            Vector3 vPos = m_veinMan.GetSplinePosition(m_iSpline, m_u, m_a);

            // System for cylinders       
            List<VeinPart> twins = m_veinMan.getTwins(m_iSpline);
            // Center and normalized tangent of the current spline at u; crossing the tangent with
            // world up gives a horizontal vector across the spline.
            Vector3 vCenterF = m_veinMan.getCenter(m_iSpline, m_u);
            Vector3 gradF = m_veinMan.GetGradient(m_iSpline, m_u);
            gradF.Normalize();
			Vector3 gradUp = Vector3.Cross(gradF, Vector3.Up);
            for (int i = 0; i < twins.Count; i++)
            {
                // A flying entity may not cross into a twin that its father marks as blocked exit;
                // this ends the whole twin check for the frame.
                if (twins[i].getID() == twins[i].getFather().BlockedExit && m_bFlying)
                    return;

                Vector3 vCenterT = twins[i].getCenter(m_u);
                Vector3 gradT = twins[i].getGradient(m_u);
                gradT.Normalize();
                Vector3 gradUpT = Vector3.Cross(gradT, Vector3.Up);
                // Wenn die Ebenen schneiden, wechsel den Spline
                if (Vector3.Dot(gradT, vPos) - Vector3.Dot(gradT, vCenterT) > 0)
                {
                    // Bisector of the two tangents, used for the mirror plane below.
                    Vector3 vBetween = gradT + gradF;
                    vBetween.Normalize();

                    // Position before this frame's angle step.
                    vPos = m_veinMan.GetSplinePosition(m_iSpline, m_u, m_a - m_fMoveA);
                    Vector3 vLastGradUpF = Vector3.Cross(gradUpT, gradT);
                    Vector3 vLastGradUpT = Vector3.Cross(gradUp, gradF);
                    Vector3 vLastGradUp = vLastGradUpF + vLastGradUpT;
                    vLastGradUp.Normalize();

                    // calc rotation between old and new spline
                    if ( m_fMoveU != 0 )
                    {
                        // Turn angle between the two horizontal across-vectors. The sign tests
                        // below flip it depending on how the twin is oriented and which side of
                        // the old spline the entity is on.
                        float fCos = Vector3.Dot(gradUp, gradUpT);
                        float fAngle = (float)Math.Acos(fCos);
                        // Speed and heading in (u, a) velocity space; the floor keeps the speed
                        // from being exactly zero.
                        float fVel = (float)Math.Sqrt(m_fVelA*m_fVelA + m_fVelU*m_fVelU);

                        if ( fVel < 0.0001f )
                            fVel = 0.0001f;
                        float fBeta = (float)Math.Atan2(m_fVelA, m_fVelU);

                        if (Vector3.Dot(gradF, gradUpT) > 0)
                            fAngle *= -1;
                        if (Vector3.Dot(vLastGradUp, m_vPos) - Vector3.Dot(vLastGradUp, vCenterF) > 0)
                            fAngle *= -1;


                        // When moving mostly along u (angular speed under half the u speed) and
                        // backward, the velocity is not turned. Instead the angle is limited to
                        // where the old spline's across line meets the twin's plane, found by acos
                        // of that distance over the height and mapped into the half circle the
                        // entity is on.
                        if ( Math.Abs(m_fVelA)/Math.Abs(m_fVelU) < 0.5f && m_fMoveU < 0)
                        {
                            float fHeight = m_veinMan.getHeight(m_iSpline, m_u);
                            Vector3 line = vCenterF - gradUp;
                            Vector3? hitPlane = MathHelper.lineHitsPlane(vCenterF, line, gradT, vCenterT);
                            float distanceToH = Vector3.Distance(vCenterF, hitPlane.Value);
                            float newAngle = (float)Math.Acos(distanceToH/fHeight);
                            float fCosDir = Vector3.Dot(gradUp, hitPlane.Value - vCenterF);
                            if ( fCosDir < 0 )
                            {
                                if ( m_a > Math.PI )
                                    newAngle += (float)Math.PI;
                                else
                                    newAngle = (float)Math.PI - newAngle;
                            }
                            else if ( fCosDir > 0 && m_a > Math.PI )
                            {
                                newAngle = MathHelper.TwoPi - newAngle;
                            }

                            if ( m_a > Math.PI)
                                fCosDir *= -1;

                            // When a is past that limit on the blocked side it is clamped to it;
                            // with no angular step or with backward movement, the switch is
                            // dropped for this frame.
                            if (fCosDir < 0 && m_a > newAngle)
                            {
                                m_a = newAngle;
                                if ( m_fMoveA == 0  || m_fMoveU < 0)
                                    return;
                            }
                            else if (fCosDir > 0 && m_a < newAngle ) 
                            {
                                m_a = newAngle;
                                if (m_fMoveA == 0 || m_fMoveU < 0)
                                    return;
                            }
                        }
                        else
                        {
                            // Otherwise the velocity heading is turned by the angle and the speed
                            // halved, e.g. velocity (2, 0) with an angle of 0.5 becomes about
                            // (0.88, 0.48).
                            m_fVelU = (float)Math.Cos(fBeta + fAngle) * fVel/2;
                            m_fVelA = (float)Math.Sin(fBeta+fAngle) * fVel/2;
                        }
                    }

                    // Horizontal normal of the mirror plane halfway between both centers. lot is
                    // the signed distance of the current position from that plane, and subtracting
                    // twice that reflects the point onto the twin's side.
                    Vector3 dir = Vector3.Cross(Vector3.Up, vBetween);
                    dir.Normalize();
                    float lot = Vector3.Dot(dir, m_vPos) - Vector3.Dot(dir, (vCenterT + vCenterF)/2);
                    Vector3 old = vPos;
                    vPos = vPos - lot * 2 * dir;
                    // Points from the twin center to the mirrored point; its negative becomes the
                    // up vector the blend starts from.
                    Vector3 newDir = vPos - vCenterT;
                    newDir.Normalize();

                    //Winkelaufschlüsselung: Up zu Oben, Down zu Unten, Ahead und Search sind die Projektionen der Richtungen "Richtung des Centerpunkts vom gerade aktiven Spline" und "Du bist schon da und suchst deinen Partner" in die Ebene die senkrecht auf dem Splineverlauf an der entsprechenden Position steht
                    Vector3 upUp = Vector3.Cross(Vector3.Up, gradT);
                    // The new angle lies between the twin's horizontal across-vector and the
                    // direction from the old position to the twin center. On the far half (a > π)
                    // it becomes 2π minus that, so the entity stays on its side.
                    Vector3 search = vCenterT - old;
                    search.Normalize();
                    float winkel = (float)Math.Acos(Vector3.Dot(upUp, search));
                    if (m_a > Math.PI)
                        winkel = MathHelper.TwoPi - winkel;

                    m_vTwinUp = -newDir;
                    // Last position on the old spline, where the position blend in Update starts.
                    m_vTwinPos = m_veinMan.GetSplinePosition(m_iSpline, m_u, m_a);
                    // Switches the spline and the vein-part list before setting the new angle;
                    // m_bChangedTwin starts the up blend on the next Update.
                    m_iSpline = twins[i].getID();

                    m_veinPart.Entities.Remove(this);
                    m_veinPart = m_veinMan.GetVeinPart(m_iSpline);
                    m_veinPart.Entities.Add(this);
                    m_a = winkel;
                    m_bChangedTwin = true;
                }
            }                   
        }

        /// <summary>
        /// Steers toward entity e. It computes a target spline position and angle, turns the gap
        /// into a unit direction in surface units, and passes forward and sideways speeds to
        /// Accelerate. forward pushes along that direction, side pushes across it, and
        /// distanceBoost raises forward for far targets. When e is on another spline, the target
        /// becomes a point on the current spline that leads to the next waypoint.
        /// </summary>
        public void MoveEntityRelative(GameTime gameTime, Entity e, float forward, float side, float distanceBoost, Side eCircle)
        {
            float targetAngle = e.getAngle(); // Can be changed when we either wait for spline change or touch current spline

            float targetPos = e.getSpline() + e.getU();

            // Choose valid waypoint for correct angles and positions
            int iWaypoint;
            // The last waypoint is the spline to steer toward; with no path, the target's own
            // spline is used.
            if (m_aSplineWaypoints.Count > 0)
                iWaypoint = m_aSplineWaypoints[m_aSplineWaypoints.Count-1];
            else
                iWaypoint = e.getSpline();

            // Choose valid waypoints for correcet angles
            if (m_iSpline != e.getSpline())
            {
                // Reaching the waypoint's spline removes it from the path, but this frame still
                // steers with it.
                if (m_iSpline == iWaypoint)
                    m_aSplineWaypoints.RemoveAt(m_aSplineWaypoints.Count - 1);

                
                if (m_veinPart.IsTwinSpline(iWaypoint))
                {
                    // Twin case: stay on the current spline with u folded into 0 to 0.5 (e.u 0.8
                    // gives 0.3), and turn to angle π or 0 depending on whether the twin has the
                    // lower index.
                    targetPos = m_iSpline + (e.getU() >  0.5f ? -0.5f + e.getU() : e.getU());
                    if (iWaypoint < m_iSpline)
                        targetAngle = (float)Math.PI;
                    else
                        targetAngle = 0f;
                }
                else if (m_veinPart.getFatherID() == iWaypoint)
                {
                    // Father case: a target one spline back makes distU negative, so the entity
                    // runs back out of the spline's start.
                    targetPos = m_iSpline - 1 + e.getU();
                }
                else if (m_veinPart.IsChildSpline(iWaypoint))
                {
                    // Child case: the target is one spline ahead. With several children the angle
                    // picks a side by index, and while a is still on the other half of the circle
                    // the target stays at u 0.5, so the entity turns before reaching the spline's
                    // end.
                    targetPos = m_iSpline + 1 + e.getU();
                    if (m_veinPart.getChildren().Count > 1)
                    {
                        if (iWaypoint < m_iSpline)
                        {
                            targetAngle = (float)Math.PI;
                            if (m_a < Math.PI / 2 || m_a > Math.PI / 2 * 3)
                                targetPos = m_iSpline + 0.5f;
                        }
                        else
                        {
                            targetAngle = 0.0f;
                            if (m_a > Math.PI / 2 && m_a < Math.PI / 2 * 3)
                                targetPos = m_iSpline + 0.5f;
                        }
                    }
                }
            }

            // Spline travelling stuff (position)
            float distU = targetPos - m_fSplinePos;

            // Spline travelling stuff (angle)
            float distA = (targetAngle - m_a);
            // Takes the shortest way around the circle, e.g. target 0.2 with a at 6.1 gives 0.2 +
            // 2π − 6.1 ≈ 0.38 instead of −5.9.
            if ( Math.Abs(targetAngle - m_a) > Math.Abs(m_a + 2 * Math.PI - targetAngle) )
                distA = -(m_a + (float)Math.PI * 2 - targetAngle);
            else if ( Math.Abs(targetAngle - m_a) > Math.Abs(targetAngle + 2 * Math.PI - m_a) )
                distA = (targetAngle + (float)Math.PI * 2 - m_a);
            else
                distA = targetAngle - m_a;

            // u is scaled by the spline length and the angle by the height, so both axes are
            // comparable before normalizing.
            distU *= m_veinMan.getSplineLength(m_iSpline);
            distA *= m_veinMan.getHeight(m_iSpline, m_u);

            // extra speed for large distances
            float fLength = (float)Math.Sqrt(distU * distU + distA * distA);
            // A zero gap gives a zero direction, and with it zero forward and zero side motion.
            if ( fLength != 0)
            {
                distU /= fLength;
                distA /= fLength;
            }
            else
            {
                distU = 0f;
                distA = 0f;
            }

            // Side is the direction turned by 90 degrees in the (u, a) plane.
            float sideU = distA;
            float sideA = -distU;

            // The boost grows with distance but never drops below ×1, e.g. length 5 and boost 0.5
            // give forward × 2.
            forward *= Math.Max(1.0f, (fLength - 1.0f) * distanceBoost);

            m_fMotionU = distU * forward + sideU * side;
            m_fMotionA = distA * forward + sideA * side;

            // The motion values act as target velocities in Accelerate.
            Accelerate(gameTime, m_fMotionU, m_fMotionA);
        }

        /// <summary>
        /// Older variant that targets e directly, without waypoints. It adds uOffset and aOffset to
        /// the target before the same distance, boost and Accelerate steps.
        /// </summary>
        [Obsolete]
        public void MoveEntityRelative(GameTime gameTime, Entity e, float uOffset, float aOffset, float forward, float side, float distanceBoost, Side eCircle)
        {
            float targetAngle = e.getAngle(); // Can be changed when we either wait for spline change or touch current spline

            float targetPos = e.getSpline() + e.getU();
            if (m_iSpline != e.getSpline())
            {
                if (m_veinPart.IsTwinSpline(e.getSpline()))
                {
                    targetPos = m_iSpline + e.getU();
                    if (e.getSpline() < m_iSpline)
                        targetAngle = (float)Math.PI;
                    else
                        targetAngle = 0f;
                }
                else if (m_veinPart.getFatherID() == e.getSpline())
                {
                    targetPos = m_iSpline - 1 + e.getU();
                }
                else if (m_veinPart.IsChildSpline(e.getSpline()))
                {
                    targetPos = m_iSpline + 1 + e.getU();
                }
            }

            targetAngle += aOffset;
            targetPos += uOffset;

            // Spline travelling stuff (position)
            float distU = targetPos - m_fSplinePos;

            // Spline travelling stuff (angle)
            float distA = (targetAngle - m_a);
            if (Math.Abs(targetAngle - m_a) > Math.Abs(m_a + 2 * Math.PI - targetAngle))
                distA = -(m_a + (float)Math.PI * 2 - targetAngle);
            else if (Math.Abs(targetAngle - m_a) > Math.Abs(targetAngle + 2 * Math.PI - m_a))
                distA = (targetAngle + (float)Math.PI * 2 - m_a);
            else
                distA = targetAngle - m_a;

            distU *= m_veinMan.getSplineLength(m_iSpline);
            distA *= m_veinMan.getHeight(m_iSpline, m_u);

            // extra speed for large distances
            float fLength = (float)Math.Sqrt(distU * distU + distA * distA);
            if (fLength != 0)
            {
                distU /= fLength;
                distA /= fLength;
            }
            else
            {
                distU = 0f;
                distA = 0f;
            }

            float sideU = distA;
            float sideA = -distU;

            forward *= Math.Max(1.0f, (fLength - 1.0f) * distanceBoost);

            Accelerate(gameTime, distU * forward + sideU * side, distA * forward + sideA * side);
        }

        #endregion

        #region Draw
        /// <summary>
        /// Builds the world matrix from scale, the spline frame, optional spin and the lifted
        /// position. It then sets the effect's matrices and draws the first mesh of the high- or
        /// low-detail model. Damage reuses m_mWorld to place death particles, so it holds the pose
        /// of the last drawn frame.
        /// </summary>
        public virtual void Draw(GameTime gameTime)
        {
            if (!m_veinPart.Visible || m_eState == EntityState.Dying)
                return;
            // Frame at the entity: tangent points inward to the center, transl runs along the
            // spline and vel lies across both.
            Vector3 tangent = m_veinMan.getCenter(m_iSpline, m_u) - m_vPos;
            tangent.Normalize();
            Vector3 transl = m_veinMan.GetGradient(m_iSpline, m_u);
            transl.Normalize();
            m_vDir.Normalize();
            Vector3 vel = Vector3.Cross(tangent, transl);

            // Pivot
            m_mWorld = Matrix.CreateScale(1 + m_vScaleModifier.X, 1 + m_vScaleModifier.Y, 1 + m_vScaleModifier.Z) * Matrix.CreateScale(m_fStandardScale);
            // Scale is applied first. The basis rows then map local X to the spline direction (or
            // to m_vVecToTarget when aligning with a camera set), local Y across it and local Z
            // toward the center.
            if (m_bAlignToDir && m_cam != null)
            {
                vel = Vector3.Cross(m_vVecToTarget, tangent);
                vel.Normalize();
                tangent = Vector3.Cross(m_vVecToTarget, vel);
                tangent.Normalize();
                m_mWorld *= new Matrix(m_vVecToTarget.X, m_vVecToTarget.Y, m_vVecToTarget.Z, 0, vel.X, vel.Y, vel.Z, 0, tangent.X, tangent.Y, tangent.Z, 0, 0, 0, 0, 1);
            }
            else
                m_mWorld *= new Matrix(transl.X, transl.Y, transl.Z, 0, vel.X, vel.Y, vel.Z, 0, tangent.X, tangent.Y, tangent.Z, 0, 0, 0, 0, 1);

            // Spin from the animation phase, plus the wobble while electrified.
            if (m_bRotationOn || m_eState == EntityState.Electrified)
                m_mWorld *= Matrix.CreateFromYawPitchRoll(m_fAnimationTimer + m_fRotationModifier, m_fAnimationTimer + (float)Math.PI + m_fRotationModifier, (float)Math.Sin(m_fAnimationTimer + (float)Math.PI / 2.0f) + m_fRotationModifier);
            // Translation comes last: the lifted position plus the pivot shift.
            m_mWorld *= Matrix.CreateTranslation(m_vHighPos + m_vDrawTranslation);
                  
            m_effect.Parameters["xWorld"].SetValue(m_mWorld);
            m_effect.Parameters["xWorldViewProj"].SetValue(m_mWorld * m_game.ViewProjection);
            m_effect.Parameters["xLightWorldViewProj"].SetValue(m_mWorld * m_game.LightViewProjection);
            m_effect.Parameters["xLightWorldView"].SetValue(m_mWorld * m_game.LightView);

            // Comparing squared distances avoids a square root; near the camera the high-detail
            // model is drawn.
            if (Vector3.DistanceSquared(m_game.camera.Position, m_vHighPos) < GSGame.HIGHRES_RANGE_SQR)
            {
                m_extModel.ModelHigh.Meshes[0].Draw();

                return;
            }

            m_extModel.ModelLow.Meshes[0].Draw();
        }
        #endregion

        #region Jumping
        /// <summary>
        /// Stores the jump power and the normalized sum of up and vDir, and flags the jump.
        /// </summary>
        public void Jump(float fPow, Vector3 vDir)
        {
            m_fJumpPower = fPow;
            m_vJumpVector = m_vUp + vDir;
            m_vJumpVector.Normalize();
            m_bJumping = true;
        }
        #endregion

        public bool HasChangedTwin()
        {
            return m_bChangedTwin;
        }

        public float getSize()
        {
            return m_fSize;
        }

        public void AddCam(ThirdPersonCamera cam)
        {
            m_cam = cam;
        }

        /// <summary>
        /// Lowers hp with no state change, god mode check or death handling; reaching zero ends the
        /// game.
        /// </summary>
        public void SimpleDamage(float fDamage)
        {
            m_fHp -= fDamage;
            if (m_fHp <= 0)
                m_game.GameOver = true;
        }

        /// <summary>
        /// Applies damage unless god mode is on, stunning the entity for PARALYZEDTIME unless it is
        /// unstoppable. At zero or below a Player is clamped to 0 and the game ends, so it never
        /// reaches the death branch. Other entities keep losing hp and die at −10 or lower, e.g. hp
        /// 5 hit by 8 sits at −3, and a second hit of 8 takes it to −11.
        /// </summary>
        public void Damage(float fDamage)
        {
            // An entity at or below -10 is dying, so further hits are ignored.
            if (m_fHp <= -10)
                return;
 
            if (!m_bGodMode)
            {
                m_fHp -= fDamage;
                if (!m_bUnstoppable)
                {
                    m_eState = EntityState.Electrified;
                    m_iStateTimer = PARALYZEDTIME;
                }

                if (m_fHp <= 0)
                {
                    if (this.GetType() == typeof(Player))
                    {
                        m_fHp = 0;
                        m_game.GameOver = true;
                    }

                    if (m_fHp <= -10)
                    {
                        // Dying removes the entity from its vein part and group lists, plays the
                        // death sound quietly and bursts particles.
                        m_iStateTimer = DYINGTIME;
                        m_eState = EntityState.Dying;
                        m_veinPart.Entities.Remove(this);
                        m_entityMan.Groups[(int)m_eType].Entities.Remove(this);
                        SoundEffectInstance se = Snd.die.Play();
                        se.Volume = 0.3f;

                        // The vertex count is the buffer size divided by the vertex size; every
                        // second vertex, placed with the last drawn world matrix, emits a red
                        // particle.
                        VertexPositionNormalTexture[] v = new VertexPositionNormalTexture[m_extModel.ModelLow.Meshes[0].VertexBuffer.SizeInBytes/VertexPositionNormalTexture.SizeInBytes];
                        m_extModel.ModelLow.Meshes[0].VertexBuffer.GetData<VertexPositionNormalTexture>(v);
                        for (int i = 0; i < v.Length; i += 2)
                        {
                            Vector3.Transform(ref v[i].Position, ref m_mWorld, out v[i].Position);
                            m_game.cs.AddParticle(v[i].Position, MathHelper.RndVector() * 15, 2500, Color.Red);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Removes mass and sets Suffering for its full time. At zero mass or below the entity dies
        /// and is removed from its vein part and group lists, and Update's Dying branch later
        /// counts it as harvested.
        /// </summary>
        public void Drain(float fMass)
        {
            m_fMass -= fMass;

            m_eState = EntityState.Suffering;
            m_iStateTimer = SUFFERINGTIME;

            if (m_fMass <= 0)
            {
                m_iStateTimer = DYINGTIME;
                m_eState = EntityState.Dying;
                m_veinPart.Entities.Remove(this);
                m_entityMan.Groups[(int)m_eType].Entities.Remove(this);
            }
        }

        /// <summary>
        /// Reports whether the entity manager finds a friend within fRange; the entity itself is
        /// not moved.
        /// </summary>
        public bool SwarmMove(float fRange)
        {
            Entity nearestFriend = m_entityMan.FetchNearestFriend(this, fRange);
            if (nearestFriend == null)
                return false;

            return true;
        }

        /// <summary>
        /// Keeps the nearer of the current and the new hunter by squared distance; ignored once the
        /// entity is being eaten.
        /// </summary>
        public void Alert(Entity hunter)
        {
            if (m_eState == EntityState.Eaten)
                return;

            if (m_hunter == null)
                m_hunter = hunter;

            else if (Vector3.DistanceSquared(m_hunter.getPos(), m_vPos) > Vector3.DistanceSquared(hunter.getPos(), m_vPos))
                m_hunter = hunter;
        }

        /// <summary>
        /// Starts the eat slide only once, so later calls while eaten do not restart it. m_vTwinPos
        /// is reused as the slide's start point.
        /// </summary>
        public void BeEaten(Entity hunter)
        {
            if (m_eState != EntityState.Eaten)
            {
                m_hunter = hunter;
                m_eState = EntityState.Eaten;
                m_vTwinPos = m_vPos;
                m_iStateTimer = EATTIME;
            }
        }

        /// <summary>
        /// Compares a move, with a as X and u as Y, against the forward vector. A cosine above 0.5
        /// gives 2, below −0.5 gives 3, and otherwise the side test gives 1 or 0. A cosine of
        /// exactly ±1 also falls through to the side test.
        /// </summary>
        public void ComputeAniDirection(float u, float a)
        {
            m_vDir.Y = u;
            m_vDir.X = a;
            m_vDir.Z = 0;
            m_vDir.Normalize();

            Vector3 vSide = Vector3.Cross(m_vStraightAhead, m_vUp);
            vSide.Normalize();

            float cos = Vector3.Dot(m_vStraightAhead, m_vDir);
            float cosS = Vector3.Dot(vSide, m_vDir);

            if (cos > 0.5f && cos < 1.0f)
            { 
                m_iDirection = 2;
            }
            else if (cos < -0.5f && cos > -1.0f)
            {
                m_iDirection = 3;
            }
            else if (cosS > 0)
                m_iDirection = 1;
            else
                m_iDirection = 0;
        }

        /// <summary>
        /// Pushes the entity away from the pusher in (a, u) space. The u gap is scaled by 20 and
        /// the a gap by height / 2π, and the result is normalized. It is then split back into
        /// velocity changes, and each axis is capped at ±MAXVEL.
        /// </summary>
        public void Push(Entity pusher, float fPower)
        {
            Vector2 dir = new Vector2(this.m_a - pusher.getAngle(), this.m_u - pusher.getU());
            dir.Y *= 20;
            dir.X *= m_veinPart.getHeight(m_u) / MathHelper.TwoPi;

            dir.Normalize();
            m_fVelA += dir.X * fPower / m_veinPart.getHeight(m_u) * 2 * (float)Math.PI;
            m_fVelU += dir.Y * fPower / 20;

            if (Math.Abs(m_fVelA) > MAXVEL)
                m_fVelA = MAXVEL * Math.Sign(m_fVelA);
            if (Math.Abs(m_fVelU) > MAXVEL)
                m_fVelU = MAXVEL * Math.Sign(m_fVelU);
        }

        /// <summary>
        /// Does nothing if already chewing, so repeated calls keep the running cycle.
        /// </summary>
        public void Chew()
        {
            if (m_eState != EntityState.Chewing)
            {
                m_eState = EntityState.Chewing;
                m_iStateTimer = CHEWTIME;
            }
        }

        /// <summary>
        /// iPower is the throw's duration in ms; the call is ignored while already thrown.
        /// </summary>
        public void Throw(int iPower)
        {
            if (m_eState != EntityState.Thrown)
            {
                m_eState = EntityState.Thrown;
                m_iStateTimer = iPower;
            }
        }

        public Entity Hunter { get { return m_hunter; } }

        #region Getter & Setter
        public float getAngle()
        {
            return m_a;
        }

        public float getU()
        {
            return m_u;
        }

        public float getH()
        {
            return m_h;
        }

        public Vector3 Pos
        {
            get 
            { return m_vPos; }
        }

        public int getSpline()
        {
            return m_iSpline;
        }

        public Vector3 Dir
        {
            get
            {
                return m_vDir;
            }
        }

        public Vector3 Up
        {
            get
            {
                return m_vUp;
            }
        }

        public Vector3 HighPos
        {
            get
            {
                return m_vHighPos;
            }
        }

        public ThirdPersonCamera Cam
        {
            get 
            { return m_cam; }
        }

        public VeinPart VeinPart
        {
            get
            {
                return m_veinPart;
            }
        }

        /// <summary>
        /// Fraction of max hp; it can go negative because Damage lets hp fall below zero.
        /// </summary>
        public float HpPercentage
        {
            get
            {
                return m_fHp / m_fHpMax;
            }
        }

        public Vector3 getPos()
        {
            return m_vPos;
        }

        public Vector3 getDir()
        {
            return m_vDir;
        }

        public Vector3 getUp()
        {
            return m_vUp;
        }

        public Vector3 getHighPos()
        {
            return m_vHighPos;
        }

        public ThirdPersonCamera getCam()
        {
            return m_cam;
        }

        public float getHp()
        {
            return m_fHp;
        }

        public float getHpPercentage()
        {
            return m_fHp / m_fHpMax;
        }

        public float getVelA()
        {
            return m_fVelA;
        }

        public float getVelU()
        {
            return m_fVelU;
        }

        public List<int> Waypoints
        {
            get
            {
                return m_aSplineWaypoints;
            }
        }

        public float VelA
        {
            get
            {
                return m_fVelA;
            }
        }

        public float VelU
        {
            get
            {
                return m_fVelU;
            }
        }

        public Entity getBlockingEntity()
        {
            return m_blockingEntity;
        }

        public VeinPart getVeinPart()
        {
            return m_veinPart;
        }

        public void addA(float a)
        {
            m_a += a;
        }

        public void addU(float u)
        {
            m_u += u;
        }

        public void setA(float a)
        {
            m_a = a;
        }

        public void setU(float u)
        {
            m_u = u;
        }

        /// <summary>
        /// Sets the offset and its interpolated value to the same number.
        /// </summary>
        public void setOffsetA(float a)
        {
            m_fOffsetA = m_fInterOffsetA = a;
        }

        public void setOffsetU(float u)
        {
            m_fOffsetU = m_fInterOffsetU = u;
        }

        public bool isHitDetected()
        {
            return m_bHitDetected;
        }

        public void resetHitDetected()
        {
            m_bHitDetected = false;
        }

        public EntityState State
        {
            get { return m_eState; }
            set { m_eState = value; }
        }
       
        public List<int> getWaypoints()
        {
            return m_aSplineWaypoints;
        }

        public EntityRole Role
        {
            get { return m_eRole; }
        }

        public float Speed
        {
            // Speed after the slow-down factor, matching the steps Move applies.
            get { return (float)Math.Sqrt(Math.Pow(m_fVelA * m_fSlowDownFactor, 2) + Math.Pow(m_fVelU * m_fSlowDownFactor, 2)); }
        }

        /// <summary>
        /// turning on/off the godmode for a certain entity.
        /// will return the state of godmode after the change of state.
        /// </summary>
        /// <returns></returns>
        public bool ToggleGodMode()
        {
            m_bGodMode = !m_bGodMode;

            if (m_bGodMode)
                return true;
            else
                return false;

        }

        public bool GodMode
        {
            get { return m_bGodMode; }
        }

        public float HpMax
        {
            get { return m_fHpMax; }
        }

        public float Hp
        {
            get { return m_fHp; }
        }

        public float Size
        {
            get { return m_fSize; }
        }

        public float SizeSqr
        {
            get { return m_fSizeSqr; }
        }

        public Effect Effect { get { return m_effect; } set { m_effect = value; } }

        public Entity Target { get { return m_target; } }

        public int AniDir { get { return m_iDirection; } }

        /// <summary>
        /// Projects the lifted position and divides by W, giving normalized device coordinates in
        /// which X and Y lie between −1 and 1 when on screen.
        /// </summary>
        public Vector4 ScreenPos
        {
            get
            {
                Vector4 back = new Vector4(m_vHighPos, 1);
                back = Vector4.Transform(back, m_game.ViewProjection);
                back /= back.W;
                return back;
            }
        }

        public bool Targetable
        {
            get
            {
                return m_bTargetable;
            }
        }

        public bool CollisionDetection
        {
            get { return m_bCollisionEnabled; }
        }

        public bool CollisionDetectionPlayer
        {
            get { return m_bCollisionWithPlayerEnabled; }
        }

        public int Spline
        {
            get
            {
                return m_iSpline;
            }
            // Moves the entity between vein-part lists but leaves u, a and the positions
            // unchanged.
            set
            {
                m_iSpline = value;
                m_veinPart.Entities.Remove(this);
                m_veinPart = m_veinMan.GetVeinPart(m_iSpline);
                m_veinPart.Entities.Add(this);
            }
        }

        public Vector3 LookDir
        {
            get
            {
                return m_vLookDir;
            }
        }

        public float Offset
        {
            get
            {
                return m_hOffset;
            }
            set
            {
                m_hOffset = value;
            }
        }

        public float SlowDownFactor
        {
            get
            {
                return m_fSlowDownFactor;
            }
            set
            {
                m_fSlowDownFactor = value;
            }
        }

        /// <summary>
        /// Clamped to 0 to 1, e.g. 0.8 plus 0.5 gives 1.
        /// </summary>
        public void AddSlowDownFactor(float f)
        {
            m_fSlowDownFactor = Math.Min(1, Math.Max(0, m_fSlowDownFactor + f));
        }

        public bool IsUnmovable
        {
            get { return m_bUnmovable; }
        }

        
        public Vector3 VecToTarget
        {
            get { return m_vVecToTarget; }
        }

        public Vector3 StraightAhead
        {
            get { return m_vStraightAhead; }
        }      

        /// <summary>
        /// Fixed offsets from the lifted position along forward, side and up, plus the pivot shift.
        /// </summary>
        public Vector3 GunPos
        {
            get { return m_vHighPos + m_vStraightAhead * 0.75f - m_vSide * 0.1f + m_vDrawTranslation + m_vUp * 1.1f; }
        }

        public Entity Father
        {
            get { return m_father; }
            set { m_father = value; }
        }

        /// <summary>
        /// Signed sum of the last frame's u and a steps; TraveledAbs adds their magnitudes instead.
        /// </summary>
        public float Traveled
        {
            get { return m_fMoveA + m_fMoveU;}
        }
        public float TraveledAbs
        {
            get { return Math.Abs(m_fMoveA) + Math.Abs(m_fMoveU); }
        }

        public virtual bool IsFiring
        {
            get { return false;  }
        }

        /// <summary>
        /// Head and stomach points are fixed offsets along up and backward from the lifted
        /// position.
        /// </summary>
        public Vector3 HeadPos
        {
            get
            {
                return m_vHighPos + m_vUp * 0.5f - m_vStraightAhead * 0.03f;
            }
        }

        public Vector3 StomachPos
        {
            get
            {
                return m_vHighPos + m_vUp * 0.3f - m_vStraightAhead * 0.08f;
            }
        }

        #endregion
    }
}
