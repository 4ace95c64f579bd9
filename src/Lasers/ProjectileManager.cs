/*
 * Adds moving shots on top of the inherited beam pool: each projectile slot holds either a short
 * laser flying through veins or a slime blob of goo particles with no laser. Each Add method takes
 * the first free slot and asks the vein part to trace the path ahead. The trace fills the slot's
 * list of crossed vein parts and returns how far the shot may go. Update moves shots, tests entity
 * hits in the listed vein parts, steers homing shots, sticks shots to entities and marks veins
 * with slime, then stores laser endpoints and calls the base Update so the vertices follow. Beams
 * from FireBeam share the same laser slots and each keeps a sound.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Audio;
using Inject.Particles.Framework;

namespace Inject.Lasers
{
    public class ProjectileManager : LaserManager
    {
        /// <summary>
        /// Capacity of each slot's lists of vein parts crossed by the traced path; iSplineNum says
        /// how many entries the trace filled.
        /// </summary>
        public static readonly int MAXSPLINERANGE = 10;

        /// <summary>
        /// Separate from the inherited laser slots: slot i's laser is whatever ID AddLaser
        /// returned, kept in iLaserID, or -1 for a slime shot.
        /// </summary>
        private Projectile[] m_aProjectiles;
        /// <summary>
        /// Indexed by laser ID rather than projectile slot, and filled only by FireBeam.
        /// </summary>
        private SoundEffectInstance[] m_sSounds;

        private EntityManager m_entityMan;
        private VeinManager m_veinMan;
        private CartesianSystem m_particleMan;
        private GooParticleSystem m_gooMan;

        /// <summary>
        /// Both pools get iMaxProjectiles slots, so projectile lasers and fired beams compete for
        /// the same laser slots.
        /// </summary>
        public ProjectileManager(Core core, int iMaxProjectiles)
            : base(core, iMaxProjectiles)
        {
            m_aProjectiles = new Projectile[iMaxProjectiles];
            m_entityMan = core.Game.EntityManager;
            m_veinMan = core.Game.VeinManager;
            m_particleMan = core.Game.cs;
            m_gooMan = core.Game.m_gooPS;

            for (int i = 0; i < m_aProjectiles.Length; i++)
            {
                m_aProjectiles[i].aiTraveledSplines = new int[MAXSPLINERANGE];
                m_aProjectiles[i].afTimeToSpline = new float[MAXSPLINERANGE];
            }

            m_sSounds = new SoundEffectInstance[iMaxProjectiles];
        }

        /// <summary>
        /// When every laser slot is busy it returns -1 and plays no sound; otherwise the sound is
        /// kept under the returned ID so RemoveBeam can stop it.
        /// </summary>
        public int FireBeam(Vector3 vStart, Vector3 vEnd, Vector3 vUp, float fWidth, Color cColor, float fPulse)
        {
            int id = base.AddLaser(vStart, vEnd, vUp, fWidth, cColor, fPulse);
            if (id != -1)
            {
                m_sSounds[id] = Snd.beamFire.Play();
            }
            return id;
        }

        /// <summary>
        /// Expects an ID returned by FireBeam, whose sound entry was filled there.
        /// </summary>
        public void RemoveBeam(int iID)
        {
            m_sSounds[iID].Stop();
            base.RemoveLaser(iID);
        }

        public void UpdateBeam(int iID, VeinPart p, Vector3 vStart, Vector3 vEnd, Vector3 vOrientation)
        {
            base.UpdateLaserCollision(iID, p, vStart, vEnd, vOrientation);
        }

        /// <summary>
        /// Only the first free slot is tried. If its trace returns zero, or no laser slot is free,
        /// the method returns without a shot and reports nothing. With no free slot it does
        /// nothing.
        /// </summary>
        public void AddProjectile(float u, VeinPart p, Vector3 vPosition, Vector3 vDirection, Vector3 vOrientation, float fLength, float fWidth, Color cColor, float fSpeed, float fStickyTime, Entity ignore)
        {
            for (int i = 0; i < m_aProjectiles.Length; i++)
            {
                if (!m_aProjectiles[i].bOn)
                {
                    // The trace probes toward 50 times the direction vector, and its result is
                    // used as a distance: it gives the destination and, divided by fSpeed, the
                    // flight time in seconds. A hit 20 away at speed 40 flies for 0.5 seconds.
                    Vector3 dest = vPosition + vDirection * 50.0f;
                    float fTravelTime = p.TestHitDistanceRecursive(ref vPosition, ref dest, u, 
                                                                   m_aProjectiles[i].aiTraveledSplines, m_aProjectiles[i].afTimeToSpline, 
                                                                   out m_aProjectiles[i].iSplineNum, false, false, ignore);
                    if (fTravelTime == 0.0f)
                    {
                        return;
                    }

                    Vector3 vDestination = vPosition + vDirection * fTravelTime;

                    // Pulse 1.0 keeps this laser at a steady width. Update later moves it to trail
                    // behind the moving tip.
                    m_aProjectiles[i].iLaserID = AddLaser(vPosition, vPosition + vDirection * fLength, vOrientation, fWidth, cColor, 1.0f);
                    if (m_aProjectiles[i].iLaserID == -1)
                    {
                        return;
                    }
                    m_aProjectiles[i].vPosition = vPosition;
                    m_aProjectiles[i].vDirection = vDirection;
                    m_aProjectiles[i].fTravelTime = fTravelTime;
                    m_aProjectiles[i].vDestination = vDestination;
                    m_aProjectiles[i].fTraveled = 0.0f;
                    m_aProjectiles[i].fLength = fLength;
                    m_aProjectiles[i].fStickyTime = fStickyTime;
                    m_aProjectiles[i].fSpeed = fSpeed;
                    m_aProjectiles[i].p = p.LastHitVein;

                    m_aProjectiles[i].bHoming = false;
                    m_aProjectiles[i].bOn = true;
                    return;
                }
            }
        }

        public void AddHomingProjectile(float u, VeinPart p, Vector3 vPosition, Vector3 vDirection, Vector3 vOrientation, float fLength, float fWidth, Color cColor, float fSpeed, float fStickyTime, Entity homing, Entity ignore)
        {
            for (int i = 0; i < m_aProjectiles.Length; i++)
            {
                if (!m_aProjectiles[i].bOn)
                {
                    Vector3 dest = vPosition + vDirection * 50.0f;
                    float fTravelTime = p.TestHitDistanceRecursive(ref vPosition, ref dest, u, 
                                                                   m_aProjectiles[i].aiTraveledSplines, m_aProjectiles[i].afTimeToSpline, 
                                                                   out m_aProjectiles[i].iSplineNum, false, false, ignore);
                    if(fTravelTime == 0.0f)
                    {
                        return;
                    }

                    Vector3 vDestination = vPosition + vDirection * fTravelTime;

                    m_aProjectiles[i].iLaserID = AddLaser(vPosition, vPosition + vDirection * fLength, vOrientation, fWidth, cColor, 1.2f);
                    if (m_aProjectiles[i].iLaserID == -1)
                    {
                        return;
                    }
                    m_aProjectiles[i].vPosition = vPosition;
                    m_aProjectiles[i].vDirection = vDirection;
                    m_aProjectiles[i].fTravelTime = fTravelTime;
                    m_aProjectiles[i].vDestination = vDestination;
                    m_aProjectiles[i].fTraveled = 0.0f;
                    m_aProjectiles[i].fLength = fLength;
                    m_aProjectiles[i].fStickyTime = fStickyTime;
                    m_aProjectiles[i].fSpeed = fSpeed;
                    m_aProjectiles[i].p = p.LastHitVein;

                    m_aProjectiles[i].bHoming = true;
                    // Replaces the traced distance so flight lasts 10 seconds at any speed: speed
                    // 40 gives 400, and 400 / 40 = 10.
                    m_aProjectiles[i].fTravelTime = 10 * fSpeed;
                    m_aProjectiles[i].entTarget = homing;
                    m_aProjectiles[i].bOn = true;
                    return;
                }
            }
        }

        /// <summary>
        /// A slime shot has no laser, and iLaserID -1 marks it throughout Update. A hit never
        /// damages it, and it paints the vein once flight ends.
        /// </summary>
        public void AddSlimeProjectile(float u, VeinPart p, Vector3 vPosition, Vector3 vDirection, int iParticles, Color cColor, float fSpeed, float fStickyTime, Entity ignore)
        {
            for (int i = 0; i < m_aProjectiles.Length; i++)
            {
                if (!m_aProjectiles[i].bOn)
                {
                    Vector3 dest = vPosition + vDirection * 50.0f;
                    float fTravelTime = p.TestHitDistanceRecursive(ref vPosition, ref dest, u, 
                                                                   m_aProjectiles[i].aiTraveledSplines, m_aProjectiles[i].afTimeToSpline, 
                                                                   out m_aProjectiles[i].iSplineNum, false, false, ignore);

                    if (fTravelTime == 0.0f)
                    {
                        return;
                    }

                    Vector3 vDestination = vPosition + vDirection * fTravelTime;

                    m_aProjectiles[i].iLaserID = -1;
                    m_aProjectiles[i].vPosition = vPosition;
                    m_aProjectiles[i].vDirection = vDirection;
                    m_aProjectiles[i].fTravelTime = fTravelTime;
                    m_aProjectiles[i].vDestination = vDestination;
                    m_aProjectiles[i].fTraveled = 0.0f;
                    m_aProjectiles[i].fStickyTime = fStickyTime;
                    m_aProjectiles[i].fSpeed = fSpeed;

                    m_aProjectiles[i].bHoming = false;
                    m_aProjectiles[i].bOn = true;
                    m_aProjectiles[i].p = p.LastHitVein;

                    // Each goo particle lives for flight time plus stick time, the same span as
                    // the slot, and carries slot index i; travel 20 at speed 40 with stick time 2
                    // gives 2.5 seconds.
                    for (int j = 0; j < iParticles; j++)
                    {
                        m_gooMan.AddParticle(ref vPosition, ref vDirection, (m_aProjectiles[i].fTravelTime / fSpeed + fStickyTime), i);
                    }

                    // Finds the vein coordinates of the destination on the hit cone; Update marks
                    // the vein there once the shot stops.
                    p.LastHitVein.GetUAByCone(p.LastHitCone, ref vDestination, out m_aProjectiles[i].u, out m_aProjectiles[i].a);

                    m_aProjectiles[i].stickyOn = null;

                    return;
                }
            }
        }

        /// <summary>
        /// fTraveled accumulates elapsed seconds, not distance. A shot is in flight while that
        /// stays under fTravelTime / fSpeed and it has not stuck to an entity; after that it rests
        /// until the expiry check.
        /// </summary>
        public override void Update(GameTime gameTime)
        {
            Entity hitEntity, homingTarget;
            Vector3 v;
            float touch;

            for (int i = 0; i < m_aProjectiles.Length; i++)
            {
                if (m_aProjectiles[i].bOn)
                {
                    m_aProjectiles[i].fTraveled += (float)gameTime.ElapsedGameTime.TotalSeconds;

                    if (m_aProjectiles[i].fTraveled < m_aProjectiles[i].fTravelTime / m_aProjectiles[i].fSpeed &&
                        m_aProjectiles[i].stickyOn == null)
                    {
                        // Moves by direction times speed per second, so the length of the
                        // direction vector scales the speed.
                        m_aProjectiles[i].vPosition += m_aProjectiles[i].vDirection * m_aProjectiles[i].fSpeed * (float)gameTime.ElapsedGameTime.TotalSeconds;
                        
                        hitEntity = null;
                        homingTarget = null;

                        // Each vein part listed by the trace is tested in turn, and the first hit
                        // ends the loop. One trail particle is added per part tested, so three
                        // listed parts with no hit leave three particles per frame.
                        for (int j = 0; j < m_aProjectiles[i].iSplineNum; j++)
                        {
                            hitEntity = m_entityMan.TestForCollision(m_veinMan.GetVeinPart(m_aProjectiles[i].aiTraveledSplines[j]), ref m_aProjectiles[i].vPosition);
                            if (m_aProjectiles[i].bHoming)
                            {
                                m_particleMan.AddParticle(m_aProjectiles[i].vPosition, Vector3.Zero, 300, new Color(128, 128, 255));
                                if (m_aProjectiles[i].entTarget == null)
                                {
                                    // With no fixed target, the nearest entity is picked again for
                                    // each vein part and each frame.
                                    homingTarget = m_entityMan.GetNearestEntity(m_veinMan.GetVeinPart(m_aProjectiles[i].aiTraveledSplines[j]), ref m_aProjectiles[i].vPosition);
                                }
                                else
                                {
                                    homingTarget = m_aProjectiles[i].entTarget;

                                }
                                if (homingTarget != null)
                                {
                                    v = homingTarget.HighPos - m_aProjectiles[i].vPosition;
                                    touch = v.LengthSquared();
                                    v.Normalize();
                                    // Blends the old direction with the unit vector to the target,
                                    // weighted by frame time; at a frame time of 0.016 each frame
                                    // moves about 1.6 percent toward the target. The blend is not
                                    // renormalised, so while the two directions differ its length,
                                    // and the speed applied above, drops below one.
                                    m_aProjectiles[i].vDirection = (m_aProjectiles[i].vDirection + v *
                                           (float)gameTime.ElapsedGameTime.TotalSeconds) / (1.0f + (float)gameTime.ElapsedGameTime.TotalSeconds);

                                    // Compares the squared distance with the target's squared
                                    // size, so no square root is needed; reaching the target
                                    // counts as a hit even when the collision test found none.
                                    if (touch <= homingTarget.SizeSqr)
                                    {
                                        hitEntity = homingTarget;
                                    }
                                }
                            }
                            else
                            {
                                m_particleMan.AddParticle(m_aProjectiles[i].vPosition, Vector3.Zero, 300, new Color(0, 255, 0));
                            }
                            if (hitEntity != null)
                            {
                                // A sticky shot slows the entity and records 0.8 of its offset
                                // from HighPos, so afterwards it rides a little inside the point
                                // where it hit.
                                if (m_aProjectiles[i].fStickyTime > 0.0f)
                                {
                                    hitEntity.AddSlowDownFactor(-0.1f);
                                    m_aProjectiles[i].stickyOn = hitEntity;
                                    m_aProjectiles[i].vStickyNormal = (m_aProjectiles[i].vPosition - hitEntity.HighPos) * 0.8f;
                                }
                                else
                                {   
                                    // A non-sticky slime hit changes nothing and the shot flies
                                    // on. A laser shot deals damage and ends at once, freeing its
                                    // laser slot.
                                    if (m_aProjectiles[i].iLaserID == -1)
                                    {
                                        break;
                                    }

                                    hitEntity.Damage(3.0f);
                                    m_aProjectiles[i].bOn = false;
                                    RemoveLaser(m_aProjectiles[i].iLaserID);
                                }
                                break;
                            }

                        }
                    }
                    else
                    {

                        // Whenever a slime shot is stopped or stuck, this marks the vein at the
                        // stored coordinates and calls SlimeValve at its position, every frame
                        // until expiry.
                        if (m_aProjectiles[i].iLaserID == -1)
                        {
                            m_veinMan.SetVertexTexCoordByID(m_aProjectiles[i].p, m_aProjectiles[i].u, m_aProjectiles[i].a, 1.0f);
                            m_veinMan.SlimeValve(m_aProjectiles[i].p.getID(), ref m_aProjectiles[i].vPosition);
                        }
                        // A sticky shot that stopped without hitting anything keeps testing the
                        // vein part where its trace ended, so an entity passing through it gets
                        // caught.
                        if (m_aProjectiles[i].stickyOn == null && 
                            m_aProjectiles[i].fStickyTime > 0.0f)
                        {
                            hitEntity = m_entityMan.TestForCollision(m_aProjectiles[i].p, ref m_aProjectiles[i].vPosition);

                            if (hitEntity != null)
                            {
                                hitEntity.AddSlowDownFactor(-0.1f);
                                m_aProjectiles[i].stickyOn = hitEntity;
                                m_aProjectiles[i].vStickyNormal = (m_aProjectiles[i].vPosition - hitEntity.HighPos) * 0.8f;
                            }
                        }
                    }
                    // The slot expires after flight time plus stick time. A stuck entity gets its
                    // slowdown removed again, and the slot forgets it, for beam and slime shots.
                    if (m_aProjectiles[i].fTraveled > m_aProjectiles[i].fTravelTime / m_aProjectiles[i].fSpeed + m_aProjectiles[i].fStickyTime)
                    {
                        m_aProjectiles[i].bOn = false;
                        if (m_aProjectiles[i].iLaserID != -1)
                        {
                            RemoveLaser(m_aProjectiles[i].iLaserID);
                        }
                        if (m_aProjectiles[i].stickyOn != null)
                        {
                            m_aProjectiles[i].stickyOn.AddSlowDownFactor(0.1f);
                            m_aProjectiles[i].stickyOn = null;
                        }
                    }
                    else
                    {
                        if (m_aProjectiles[i].stickyOn != null)
                        {
                            m_aProjectiles[i].vPosition = m_aProjectiles[i].vStickyNormal + m_aProjectiles[i].stickyOn.HighPos;
                        }
                        if (m_aProjectiles[i].iLaserID != -1)
                        {
                            // The laser runs from fLength behind the tip up to the tip and uses
                            // the player camera's up vector as its orientation.
                            UpdateLaserPosition(m_aProjectiles[i].iLaserID, m_aProjectiles[i].vPosition - m_aProjectiles[i].vDirection * m_aProjectiles[i].fLength, m_aProjectiles[i].vPosition, m_entityMan.Player.Cam.Up);
                        }
                    }
                }
            }

            // Must come after the loop, because LaserManager.Update rebuilds the vertices from the
            // endpoints stored just above.
            base.Update(gameTime);
        }

        public override void Draw(GameTime gameTime)
        {
            base.Draw(gameTime);
        }

        /// <summary>
        /// Returns the slot array itself, so callers see live state and any write changes the
        /// shots.
        /// </summary>
        public Projectile[] Projectiles
        {
            get
            {
                return m_aProjectiles;
            }
        }
    }
}
