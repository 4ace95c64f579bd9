/*
 * Turns keyboard, mouse and first-pad input into movement, camera rotation, target lock-on, weapon
 * fire, slime draining and pathing for the player entity. The constructor centres the mouse and
 * stores that point as the origin. Update then rotates the camera by the mouse's offset from that
 * origin and puts the mouse back each frame, so the offset is always one frame's motion. The
 * current target, m_target, is shared by the camera lock, the pipe and laser-pointer sources,
 * laser damage, draining, pushing and the vein path search. Draw renders the pipe source and the
 * animated character unless ShadowFlag is set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using sknmdl;

namespace Inject
{
    /// <summary>
    /// An entity driven by live input, holding a weapon array, a slime meter and the two beam
    /// sources that follow the current target.
    /// </summary>
    public class Player : Entity
    {
        /// <summary>
        /// Entity type handed to the base constructor.
        /// </summary>
        public static readonly EntityType Type = EntityType.ColumnThingy;

        /// <summary>
        /// Starting hit points passed to the base constructor.
        /// </summary>
        private static readonly float STARTHP = 1000;
        /// <summary>
        /// Laser damage per second; Update scales it by frame milliseconds, so a 16 ms frame deals
        /// 10 * 16 / 1000 = 0.16.
        /// </summary>
        private static readonly float LASERDAMAGE = 10;
        /// <summary>
        /// Slime moved per second while draining; the same amount is taken from the target and
        /// added to m_fSlime.
        /// </summary>
        private static readonly float DRAINSPEED = 10;

        /// <summary>
        /// Draws the model and is built with a back reference to this player.
        /// </summary>
        private AnimatedCharacter m_aChar;

        private bool m_bFire;
        private bool m_bJumpPushed;
        /// <summary>
        /// The two cycle flags remember that Q or E is held, so the target cycles once when the
        /// button is let go rather than once per frame.
        /// </summary>
        private bool m_bCycleLeft;
        private bool m_bCycleRight;
        private bool m_bFindWay;

        /// <summary>
        /// -1 means no laser is registered with laserMan; the release branch in Update removes a
        /// laser and stops the beam sound only when this is above -1.
        /// </summary>
        private int m_iLaserID;
        private int m_iDrainID;

        /// <summary>
        /// Slime meter, starting at 50 of 100; draining clamps it to m_fMaxSlime.
        /// </summary>
        private float m_fSlime;
        private float m_fMaxSlime;

        /// <summary>
        /// Mouse position right after centring in the constructor; camera rotation is measured from
        /// it.
        /// </summary>
        private float m_fmOriginX;
        private float m_fmOriginY;

        private Vector3? m_vHitTarget;
        private float m_fTargetMinDist;
        private bool m_bBlocked;

        private bool m_bKilledEntity;
        private bool m_bShadowFlag;

        /// <summary>
        /// Aim point for the laser, set while firing; findHit also uses it as the far end of its
        /// line test.
        /// </summary>
        private Vector3 m_vTargetPos; 

        private float m_fTargetingTime;
        private float m_fTargetingPercentage;

        private bool m_bDrain;
        private bool m_bLaser;
        private bool m_bPush;

        /// <summary>
        /// Beam sound that is stopped and restarted when the target changes while a laser id is
        /// held.
        /// </summary>
        private SoundEffectInstance m_sndBeam;
        private SoundEffectInstance m_sndDrain;

        /// <summary>
        /// Ten slots, of which only the first m_iActiveWeapons are filled; every loop over weapons
        /// stops at that count.
        /// </summary>
        private Weapon[] m_weapons;
        private int m_iActiveWeapons;

        /// <summary>
        /// Slot fired by the left mouse button or right trigger; slots 0 and 2 also have their own
        /// keys in Update.
        /// </summary>
        private int m_iEquippedWeapon;

        private PipeSource m_pipeSource;
        private LaserPointerSource m_laserSource;

        /// <summary>
        /// When true, Draw returns before rendering anything.
        /// </summary>
        public bool ShadowFlag
        {
            get { return m_bShadowFlag; }
            set { m_bShadowFlag = value; }
        }

        public Player(Core game)
            : base(game, 0, 0.3f, 0.0f, STARTHP, Type)
        {           
            // Set the player's role.
            m_eRole = EntityRole.ImmuneEnemy;

            // Construct the animation character.
            m_aChar = new AnimatedCharacter(game, this, 0.04f);
            // And set its direction vector to point forward.
            m_vDir = new Vector3(0.0f, 1.0f, 0.0f);

            // Set fire to false
            m_bFire = false;
            m_iLaserID = -1;
            m_iDrainID = -1;

            // And jump pushed too.
            m_bJumpPushed = false;

            m_fSlime = 50.0f;
            m_fMaxSlime = 100.0f;

            m_bCycleLeft  = false;
            m_bCycleRight = false;
            m_bKilledEntity = false;

            // We want to align him with the current direction he moves in.
            m_bAlignToDir = true;

            // And no flying for her buddy.
            m_bFlying = false;

            // Set all other parameters.
            m_fAcc = 0.01f;
            m_fSize = 1.6f;
            m_fSizeSqr = 0.16000001f;

            m_fTargetingTime = 0.3f;
            m_fTargetingPercentage = 0.0f;

            // Centres the mouse so the origin read below is the screen centre that Update returns
            // to each frame.
            Viewport vp = m_core.GraphicsDevice.Viewport;
            Mouse.SetPosition(vp.Width / 2, m_core.GraphicsDevice.Viewport.Height / 2);

            m_fmOriginX = Mouse.GetState().X;
            m_fmOriginY = Mouse.GetState().Y;

            
            // And set its model.
            m_extModel = Mod.sub;
            
            // Reset the weapons
            m_weapons = new Weapon[10];

            m_effect = Eff.perPixelSpotFX;

            m_fStandardScale = 0.2f;

            m_iActiveWeapons = 4;

            // Fill the weapons.
            m_weapons[0] = new WepMultiLaser(m_core, this);
            m_weapons[1] = new WepLaser(m_core, this, 0);
            m_weapons[2] = new WepSlimeGun(m_core, this);
            m_weapons[3] = new WepImpactGun(m_core, this);

            // Slot 1 is the WepLaser created above.
            m_iEquippedWeapon = 1;

            m_pipeSource = new PipeSource(m_core, 3);
            m_laserSource = new LaserPointerSource(m_core, this, 3);

            // The entity starts out in the Spawning state.
            m_eState = EntityState.Spawning;
        }

        /// <summary>
        /// Returns the fire flag that gates laser damage in Update, not m_bLaser, which LaserOn
        /// returns.
        /// </summary>
        public bool isLaserOn()
        {
            return m_bFire;
        }

        public bool LaserOn
        {
            get { return m_bLaser; }
        }

        public Entity getTarget()
        {
            return m_target;
        }

        public float Slime
        {
            get { return m_fSlime; }
            set { m_fSlime = value; }
        }
        /// <summary>
        /// Renders the pipe source first, then the character with the shadow per-pixel specular
        /// technique and two textures bound on the shared effect.
        /// </summary>
        public override void Draw(GameTime gameTime)
        {
            if (m_bShadowFlag)
                return;

            // Frame time in seconds, added to the animation timer before drawing.
            float et = (float)gameTime.ElapsedGameTime.Milliseconds / 1000.0f;
            m_fAnimationTimer += et;

            m_game.GraphicsDevice.RenderState.DepthBufferEnable = true;
            m_game.GraphicsDevice.RenderState.DepthBufferWriteEnable = true;

            m_pipeSource.Draw(false);

            m_effect.CurrentTechnique = m_effect.Techniques["ShadowPerPixelSpec"];
            
            m_core.Game.GraphicsDevice.RenderState.DepthBufferEnable = true;

            // Both textures are set on the shared effect just before the character draws, because
            // the effect is a shared static object that other code may also bind.
            Eff.perPixelSpotFX.Parameters["xTexture"].SetValue(Tex.plating);
            Eff.perPixelSpotFX.Parameters["xTexture2"].SetValue(Tex.bluelines);
            m_aChar.Draw(gameTime, m_entityMan.ShadowMapping);
        }

        /// <summary>
        /// Runs once per frame: reads input, builds a movement vector, updates the base entity,
        /// accelerates, rotates the camera, updates weapons, handles targeting, firing, draining,
        /// pushing and god mode, then rebuilds the vein path to the target.
        /// </summary>
        public override void Update(GameTime gameTime)
        {
            KeyboardState key = Keyboard.GetState();
            MouseState   mos = Mouse.GetState();
            GamePadState pad = GamePad.GetState(PlayerIndex.One);

            float et = (float)gameTime.ElapsedGameTime.TotalSeconds;
            
            // Set position gained from the camera.
            m_vLookDir = m_cam.Direction;

            // The player sets the direction of the camera. Here we're taking those.
            if (m_cam != null)
            {
                // Facing comes from the camera's two angle getters, flattened onto the XY plane
                // and made unit length.
                m_vDir.Y = m_cam.getU();
                m_vDir.X = m_cam.getA();
                m_vDir.Z = 0.0f;                
                m_vDir.Normalize();
            }

            // tx holds the heading angle; a facing of (1, 0) gives atan2(1, 0) = π/2.
            float tx = (float)Math.Atan2(m_vDir.X, m_vDir.Y);
            float ty = m_vDir.Y;

            if (key.IsKeyDown(Keys.A))
            {
                float buffer = m_vDir.X;
                m_vDir.X =  m_vDir.Y;
                m_vDir.Y = -buffer;
            }
            else if(key.IsKeyDown(Keys.D))
            {
                float buffer = m_vDir.X;
                m_vDir.X = -m_vDir.Y;
                m_vDir.Y =  buffer;
            }

            // Rebuilds the facing from the saved heading as (sin tx, cos tx), a unit vector in the
            // XY plane.
            m_vDir.Y = (float)Math.Cos(tx);
            m_vDir.X = (float)Math.Sin(tx);
            // tx and ty are reused from here as the X and Y of the requested movement.
            tx = 0.0f;
            ty = 0.0f;
            
            // W and S add or subtract the facing; m_iDirection records 0 to 3 for forward, back,
            // left and right, and an A or D press overwrites the W or S value.
            if (key.IsKeyDown(Keys.W))
            {
                ty += m_vDir.Y;
                tx += m_vDir.X;
                m_iDirection = 0;
            }
            else if (key.IsKeyDown(Keys.S))
            {
                ty -= m_vDir.Y;
                tx -= m_vDir.X;
                m_iDirection = 1;
            }

            if (key.IsKeyDown(Keys.A))
            {
                // Strafing adds the facing turned a quarter turn: with facing (0, 1), A adds (1,
                // 0) and D adds (-1, 0), so W plus A gives (1, 1).
                ty += -m_vDir.X;
                tx +=  m_vDir.Y;
                m_iDirection = 2;
            }
            else if (key.IsKeyDown(Keys.D) )
            {
                ty +=  m_vDir.X;
                tx += -m_vDir.Y;
                m_iDirection = 3;
            }

                // Calculate speed.
                float fMeter = pad.ThumbSticks.Left.Length() * 8.0f;
                if(fMeter == 0.0f)
                    fMeter = 8.0f;
                else
                {
                    ty += m_vDir.Y * pad.ThumbSticks.Left.Y + m_vDir.X * pad.ThumbSticks.Left.X;
                    tx += m_vDir.X * pad.ThumbSticks.Left.Y - m_vDir.Y * pad.ThumbSticks.Left.X;
                }
            
            base.Update(gameTime);

            // Adds the base entity's travelled distance to the high-score total.
            m_game.HighScore.CMTraveled += TraveledAbs;

            m_vDrawTranslation = -m_vUp/1.5f;

            // Normalising keeps diagonals from being faster: (1, 1) has length 1.414 and becomes
            // (0.707, 0.707) before being scaled by fMeter.
            if (ty != 0 || tx != 0)
            {
                // Accelerate.
                float nLength = (float)Math.Sqrt(ty * ty + tx * tx);
				
                ty /= nLength;
                tx /= nLength;
				
                // Accelerate takes the Y part before the X part.
                Accelerate(gameTime, ty * fMeter, tx * fMeter);
            }
			
            // Rotate the camera
            m_cam.Rotate((mos.X - m_fmOriginX) * et, (mos.Y - m_fmOriginY) * et);
            // Right-stick rotation is each axis times the stick length, so it grows with the
            // square of deflection; the vertical axis is inverted.
            m_cam.Rotate(pad.ThumbSticks.Right.X * pad.ThumbSticks.Right.Length() * 2.0f * et, pad.ThumbSticks.Right.Y * pad.ThumbSticks.Right.Length() * -2.0f * et);

            if (m_target != null)
            {
                // Ctrl or a right-stick click calls BringChange on the camera, but only while a
                // target is held.
                if (key.IsKeyDown(Keys.LeftControl) || pad.Buttons.RightStick == ButtonState.Pressed)
                {
                    m_cam.BringChange();
                }
            }

            // Puts the mouse back at the screen centre so next frame's offset from the origin is
            // fresh motion.
            Viewport vp = m_core.GraphicsDevice.Viewport;
            Mouse.SetPosition(vp.Width / 2, m_core.GraphicsDevice.Viewport.Height / 2);

            if(m_target != null)
            {
                // The pipe source keeps its last target when m_target is null, while the
                // laser-pointer source is cleared.
                m_pipeSource.Target = m_target; //at the moment only thing use a pipeSource, will possible be used for all shooting stuff
            }
            m_laserSource.Target = m_target;
            // With m_iEquippedWeapon at 1, slots 1, 2 and 0 each get one update per frame and slot
            // 3 gets none here.
            m_weapons[m_iEquippedWeapon].Update(gameTime);

            m_weapons[2].Update(gameTime);
            m_weapons[0].Update(gameTime);
            

            // Turn the laser off, automatically if the target's null, otherwise when the button's been pushed.
            if (m_target != null && m_target.State == EntityState.Dying)
            {
                // When the target is dying, the lock is dropped and m_bKilledEntity stops the held
                // targeting button from picking a new target until it is released.
                m_target = null;

                if (m_target == null)
                {
                    // Reset target entirely
                    m_cam.lockOn(null);
                    m_target = null;
                    m_bKilledEntity = true;
                }
                else
                {
                    if (m_iLaserID != -1)
                    {
                        m_sndBeam.Stop();
                        m_sndBeam = Snd.beamStart.Play();
                    }
                }
            }
            else
            {
                // Holding Space or the left trigger keeps targeting active; letting go drops the
                // lock and clears m_bKilledEntity.
                if (key.IsKeyDown(Keys.Space) || pad.Triggers.Left > 0)
                {
                    // We target if the user hasn't killed before
                    if (!m_bKilledEntity)
                    {
                        // If no target found (or killed), search for a target
                        if (m_target == null)
                        {
                            // With no current target, runs the first search with its own bounds.
                            m_target = m_game.EntityManager.getNextEntity(this, m_target, -3, 3, 40.0f, 3.0f, 0.0f, 1.0f);
                        }
                        else
                        {
                            Entity nextTarget = null;

                            // Otherwise, cycle through targets
                            if (key.IsKeyDown(Keys.Q) || pad.Buttons.LeftShoulder == ButtonState.Pressed)
                                m_bCycleLeft = true;                            
                            else if (m_bCycleLeft)
                            {
                                // Q was held and is now released, so the target cycles once; left
                                // and right cycling differ only in the bounds passed, -10 to 0
                                // against 0 to 10.
                                m_bCycleLeft = false;

                                nextTarget = m_game.EntityManager.getNextEntity(this, m_target, -10.0f, 0, 20.0f, 5.0f, 0.3f, 1.0f);

                                if (m_iLaserID != -1)
                                {
                                    m_sndBeam.Stop();
                                    m_sndBeam = Snd.beamStart.Play();
                                    m_sndBeam.Volume = 0.5f;
                                }
                            }

                            if (key.IsKeyDown(Keys.E) || pad.Buttons.RightShoulder == ButtonState.Pressed)
                                m_bCycleRight = true;
                            else if (m_bCycleRight)
                            {
                                m_bCycleRight = false;

                                nextTarget = m_game.EntityManager.getNextEntity(this, m_target, 0.0f, 10f, 20.0f, 5.0f, 0.3f, 1.0f);

                                if (m_iLaserID != -1)
                                {
                                    m_sndBeam.Stop();
                                    m_sndBeam = Snd.beamStart.Play();
                                    m_sndBeam.Volume = 0.5f;
                                }
                            }

                            // If the search finds nothing, the current target is kept.
                            if (nextTarget != null)
                                m_target = nextTarget;
                        }

                        // The camera follows the resulting target, which may still be null.
                        m_cam.lockOn(m_target);
                    }
                }
                else
                {
                    m_cam.lockOn(null);
                    m_target = null;
                    m_bKilledEntity = false;
                }
            }

            bool bShowTarget = false;

            if (m_target == null)
            {
                // Without a target, the vector to the target is the camera's direction; with one,
                // it is the unit vector from this entity's high point to the target's.
                m_vVecToTarget = m_cam.Direction;
            }
            else
            {
                m_vVecToTarget = m_target.HighPos - m_vHighPos;
                m_vVecToTarget.Normalize();
            }

            if (mos.LeftButton == ButtonState.Pressed || pad.Triggers.Right > 0)
            {
                // Aims at the target's high point, or 30 units ahead of the camera when there is
                // none.
                if (m_target != null)
                    m_vTargetPos = m_target.HighPos;
                else
                    m_vTargetPos = m_cam.Position + m_cam.Direction * 30.0f;

                Vector3 laserDir = m_vTargetPos + MathHelper.RndVectorNorm() * 6.0f - m_vHighPos;
                laserDir.Normalize();

                bShowTarget = true;
            }
            else if(bShowTarget)
            {
                bShowTarget = false;
            }

            // Firing flags follow the held input each frame, so releasing a button stops that
            // weapon on the next update.
            if(mos.LeftButton == ButtonState.Pressed || pad.Triggers.Right > 0)
                m_weapons[m_iEquippedWeapon].Firing = true;
            else
                m_weapons[m_iEquippedWeapon].Firing = false;

            // F or pad A fires slot 2 and G or pad B fires slot 0; pad A and B also change the
            // ambient light below in the same frame.
            if(key.IsKeyDown(Keys.F) || pad.Buttons.A == ButtonState.Pressed)
                m_weapons[2].Firing = true;
            else
                m_weapons[2].Firing = false;

            if(key.IsKeyDown(Keys.G) || pad.Buttons.B == ButtonState.Pressed)
                m_weapons[0].Firing = true;
            else
                m_weapons[0].Firing = false;


            // Check every target
            if (mos.LeftButton == ButtonState.Pressed || pad.Triggers.Right > 0)
            {
                if(m_target != null)
                    m_vTargetPos = m_target.getHighPos();
                else
                    m_vTargetPos = m_cam.Position + m_cam.Direction * 30.0f;

                // Damage is dealt only while m_bFire is set.
                if (m_bFire)
                {
                    Vector4 lasercol = new Vector4(0.7f, 1.2f, 0.7f, 1.0f);
                    Eff.perPixelSpotFX.Parameters["xDiffuse"].SetValue(lasercol);
                    m_vHitTarget = null;
                    Vector3 vDir = m_vTargetPos - m_vHighPos;
                    vDir.Normalize();

                    // Damage the target, or finish it off at once in god mode.
                    if (m_target != null)
                    {
                        // In god mode a target in the Happy state takes damage equal to its full
                        // hit points.
                        if (m_bGodMode && m_target.State == EntityState.Happy)
                            m_target.Damage(m_target.HpMax);
                        else
                            m_target.Damage(LASERDAMAGE * gameTime.ElapsedGameTime.Milliseconds / 1000.0f);
                    }
                }
            }
            else
            {
                // Releasing fire restores the white diffuse colour, removes the registered laser,
                // marks it as gone and stops the beam sound.
                if (m_iLaserID > -1)
                {
                    Eff.perPixelSpotFX.Parameters["xDiffuse"].SetValue(new Vector4(1, 1, 1, 1));
                    m_bFire = false;
                    m_game.laserMan.RemoveLaser(m_iLaserID);
                    m_iLaserID = -1;
                    m_sndBeam.Stop();
                }
            }

            if (mos.RightButton == ButtonState.Pressed || pad.Buttons.X == ButtonState.Pressed)
            {
                // Draining works only on a Suffering target; for example, a 16 ms frame takes 0.16
                // from the target and raises slime from 50 to 50.16, and 99.9 plus 0.16 is clamped
                // to 100.
                if (m_target != null && m_target.State == EntityState.Suffering)
                {
                    m_pipeSource.Extended = true;

                    // Slurp
                    m_target.Drain(DRAINSPEED * gameTime.ElapsedGameTime.Milliseconds / 1000);
                    m_fSlime += DRAINSPEED * gameTime.ElapsedGameTime.Milliseconds / 1000;
                    if (m_fSlime > m_fMaxSlime)
                        m_fSlime = m_fMaxSlime;

                    // m_bDrain counts as firing in FiringAll and IsFiring.
                    m_bDrain = true;
                }
                else
                {
                    m_pipeSource.Extended = false;
                    m_bDrain = false;
                }
            }
            else
            {
                m_pipeSource.Extended = false;
                m_bDrain = false;
            }

            // Changes the ambient light by one unit per second held; K raises it and J lowers it.
            if (pad.Buttons.A == ButtonState.Pressed || key.IsKeyDown(Keys.K))
            {
                // Augmenteth ambient!
                m_game.Ambient += (float) gameTime.ElapsedGameTime.TotalSeconds;
            }
            else if (pad.Buttons.B == ButtonState.Pressed || key.IsKeyDown(Keys.J))
            {
                // Decreaseth ambient.
                m_game.Ambient -= (float)gameTime.ElapsedGameTime.TotalSeconds;
            }

            // Push!
            if (key.IsKeyDown(Keys.X))
            {
                // A push is sent with strength 200 when X is released, and not when the target is
                // already Thrown.
                m_bPush = true;
            }
            else if (m_bPush)
            {
                m_bPush = false;

                if(m_target != null && m_target.State != EntityState.Thrown)
                {
                    m_target.Push(this, 200.0f);
                }
            }

            // Batman mode
            if (Keyboard.GetState().IsKeyDown(Keys.F12))
            {
                // ToggleGodMode runs on every frame that F12 is down, not once per press.
                ToggleGodMode();
            }
            
            if (m_target != null)
            {
                // Refills the waypoint list with a vein path from the target's spline to this
                // entity's spline.
                m_aSplineWaypoints.Clear();
                m_veinMan.FindPath(m_target.getSpline(), m_iSpline, -1, m_aSplineWaypoints);
                                
                for(int i = 0; i < m_aSplineWaypoints.Count; i++)
                {
                    List<VeinPart> twins = m_veinMan.GetVeinPart(m_aSplineWaypoints[i]).getTwins();

                    // When a waypoint's first twin is also on the path, the waypoint's father is
                    // taken out of the path.
                    if (twins.Count > 0 && m_aSplineWaypoints.Contains(twins[0].getID()))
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

                m_bFindWay = false;
            }
        }

        // Checks whether the player's view (to the orb) is being blocked by a cylinder.
        public float findHit(VeinPart p, float fMaximum, bool bReverse, bool bSmall)
        {
            // Tests the line from this entity's high point to m_vTargetPos against the vein part
            // and returns the hit distance, or -1 when there is no hit; it depends on m_vTargetPos
            // set during firing in Update.
            Vector3? hitPos = p.LineIntersectionMax(ref m_vHighPos, ref m_vTargetPos, fMaximum, bReverse, bSmall);
            if (hitPos != null)
            {
                return ((Vector3)hitPos - m_vHighPos).Length();
            }

            return -1f;
        }

        // Resets stuff
        public void CleanUp()
        {
            // Only the filled slots are cleaned up, so empty slots are never touched.
            for (int i = 0; i < m_iActiveWeapons; i++)
                m_weapons[i].CleanUp();
        }

        /// <summary>
        /// AimU, AimA and LastHitCone are plain stored values that nothing in this class reads or
        /// writes.
        /// </summary>
        public float AimU
        {
            get;
            set;
        }

        public float AimA
        {
            get;
            set;
        }

        public int LastHitCone
        {
            get;
            set;
        }

        /// <summary>
        /// Returns the weapon in the equipped slot.
        /// </summary>
        public Weapon Weapon
        {
            get
            { return m_weapons[m_iEquippedWeapon]; }
        }

        public bool Firing
        {
            get
            {
                return m_weapons[m_iEquippedWeapon].Firing;
            }
        }

        /// <summary>
        /// Gives the same result as IsFiring; it just checks draining before the weapons.
        /// </summary>
        public bool FiringAll
        {
            get
            {
                if (m_bDrain)
                    return true;

                for (int i = 0; i < m_iActiveWeapons; i++)
                    if (m_weapons[i].Firing)
                        return true;

                return false;
            }
        }

        public PipeSource PipeSource
        {
            get
            {
                return m_pipeSource;
            }
        }

        public LaserPointerSource LaserPointerSource
        {
            get { return m_laserSource; }
        }

        public float SlimePercentage
        {
            // The starting values give 50 / 100 = 0.5; draining clamps at the maximum, but the
            // Slime setter does not.
            get { return m_fSlime / m_fMaxSlime; }
        }

        public override bool IsFiring
        {
            get
            {
                for (int i = 0; i < m_iActiveWeapons; i++)
                    if (m_weapons[i].Firing)
                        return true;

                return m_bDrain;
            }
        }

        void UpdateControlsPC()
        {

        }

        void UpdateControlsXBox()
        {

        }
    }
}
