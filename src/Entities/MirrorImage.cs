/*
 * Boss enemy driven by a timer-based state machine. It hibernates until its player target reaches
 * spline 35, then alternates between a waiting state and a randomly chosen attack, and each state
 * returns to Wait after its fixed duration. Every Update clears all four weapons' firing flags,
 * lets the current state set the ones it needs, and moves a separate aim point toward the player.
 * That aim point feeds m_vVecToTarget after the base update, and the weapons are updated last.
 * Drawing renders the animated character followed by each weapon.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Inject.Lasers;

namespace Inject.Entities
{
    public class MirrorImage : Entity
    {
        private Weapon[] m_weapons;
        private int m_iActiveWeapons;
        private int m_iEquippedWeapon;
        private float m_fActionTimer;
        private MirrorImageState m_eMState;
        private AnimatedCharacter m_aChar;
        /// <summary>
        /// Lagging aim point that chases the player's high position; the laser attack locks on once
        /// this point is close enough to the player.
        /// </summary>
        private Vector3 m_vAimingTarget;
        private Vector3 m_vAimingDirection;
        private float m_fAimingSpeed;
        private bool m_bRunning;

        /// <summary>
        /// Compared against a squared distance, so it corresponds to a real distance of 20 units.
        /// </summary>
        public static readonly float CLOSEUP = 400f;
        public static readonly float SLIMERANGE = 81f;
        public static readonly float HOMINGRANGE = 400f;
        public static readonly float HOMINGTIME = 3f;
        public static readonly float WAITTIME = 4f;
        public static readonly float TAUNTINGTIME = 3f;
        public static readonly float LASERATTACKTIME = 5f;
        public static readonly float LASER_ELECTRIFY_TIME = 4f;
        public static readonly float SLIMEATTACKTIME = 3f;

        public MirrorImage(Core core, int iSpline, float u, float a)
            : base(core, iSpline, u, a, 400f, EntityType.MirrorImage)
        {
            m_eRole = EntityRole.ImmuneEnemy;
            m_fSize = 1.6f;
            m_fSizeSqr = 0.16f;

            m_fAcc = 0.01f;
            m_fStandardScale = 0.4f;

            m_bRotationOn = false;

            m_extModel = Mod.pointyCell;

            // Slot use by state: slots 0 and 1 fire together in HomingAttack, slot 2 in
            // LaserAttack and LaserElectrify, and slot 3 in SlimeAttack.
            m_iActiveWeapons = 4;
            m_weapons = new Weapon[m_iActiveWeapons];
            m_weapons[0] = new WepMultiLaser(m_core, this);
            m_weapons[1] = new WepMultiLaser(m_core, this);
            m_weapons[2] = new WepLaser(m_core, this, 1);
            m_weapons[3] = new WepSlimeGun(m_core, this);
            m_iEquippedWeapon = 2;

            m_target = m_entityMan.Player;

            m_fAimingSpeed = 2f;
            

            m_fActionTimer = 0f;
            m_bRunning = false;

            m_vPos = m_veinPart.GetSplinePosition(u, a);
            m_iPoints = 10000;

            m_eMState = MirrorImageState.Hibernating;

            m_aChar = new AnimatedCharacter(core, this, 0.05f);
            
        }

        public override void Draw(GameTime gameTime)
        {
            float fElapsedTime = (float)gameTime.ElapsedGameTime.Milliseconds / 1000f;
            m_fAnimationTimer += fElapsedTime;

            Eff.perPixelSpotFX.Parameters["xTexture"].SetValue(Tex.blueplating);
            Eff.perPixelSpotFX.Parameters["xTexture2"].SetValue(Tex.bluelines);
            m_aChar.Draw(gameTime, m_entityMan.ShadowMapping);

            // DRAW WEAPONS
            for (int i = 0; i < m_iActiveWeapons; i++)
            {
                m_weapons[i].Draw(gameTime);
            }
        }

        public override void Update(GameTime gameTime)
        {
            // Squared distance to the player, tested against CLOSEUP below.
            float fSqrDist = Vector3.DistanceSquared(m_vHighPos, m_target.HighPos);
      

            if (m_bRunning)
            {
                MoveEntityRelative(gameTime, m_target, 1.1f, 5.9f, 0f, Side.Left);
                // When farther than 20 units in an active, non-taunting state, a second relative
                // move with a different offset and a higher acceleration closes the gap.
                if (fSqrDist >= CLOSEUP && m_eMState != MirrorImageState.Hibernating && m_eMState != MirrorImageState.Taunt)
                {
                    MoveEntityRelative(gameTime, m_target, 4.1f, 0.3f, 0f, Side.Left);
                    m_fAcc = 0.05f;
                }
                else
                {
                    m_fAcc = 0.01f;
                }

                ComputeAniDirection(m_fMotionU, m_fMotionA);
                // Animation playback speed follows the current velocity scaled by 0.4 against the
                // motion vector's length.
                m_aChar.SpeedFactor = (new Vector2(m_fVelA, m_fVelU).Length() * 0.4f) / (new Vector2(m_fMotionA, m_fMotionU)).Length();
            }
            else
            {
                m_aChar.SpeedFactor = 1f;
            }

            // UPDATE ACTION
            m_fActionTimer += (float)gameTime.ElapsedGameTime.TotalSeconds;

            // Every flag is cleared each frame, so only weapons the current state re-enables below
            // keep firing.
            m_weapons[0].Firing = false;
            m_weapons[1].Firing = false;
            m_weapons[2].Firing = false;
            m_weapons[3].Firing = false;


            m_vLookDir = m_target.HighPos - m_vHighPos;
            m_vLookDir.Normalize();


            switch (m_eMState)
            {
                case MirrorImageState.Hibernating:
                    if (m_target.Spline == 35)
                    {
                        Activate();
                    }
                    m_bRunning = false;
                    break;
                case MirrorImageState.Wait:
                    m_bRunning = true;
                    // ChooseAttack resets the timer, so Wait lasts WAITTIME (4 s) before each
                    // attack.
                    if (m_fActionTimer > WAITTIME)
                    {
                        ChooseAttack();
                    }

                    // For the first second of Wait the aim point is left to drift; after that it
                    // snaps to the player each frame.
                    if (m_fActionTimer > 1f)
                    {
                        m_vAimingTarget = m_target.HighPos;
                    }

                    break;
                case MirrorImageState.Taunt:
                    m_aChar.WeaponAni();
                    m_bRunning = false;
                    if (m_fActionTimer > TAUNTINGTIME)
                    {
                        m_aChar.StopWeaponAni();
                        m_eMState = MirrorImageState.Wait;
                        m_fActionTimer = 0f;
                    }

                    m_vAimingTarget = m_target.HighPos;
                    break;
                case MirrorImageState.HomingAttack:
                    m_weapons[0].Firing = true;
                    m_weapons[1].Firing = true;

                    m_bRunning = false;
                    if (m_fActionTimer > HOMINGTIME)
                    {
                        m_eMState = MirrorImageState.Wait;
                        m_fActionTimer = 0f;
                    }
                    break;
                case MirrorImageState.SlimeAttack:
                    m_weapons[3].Firing = true;
                    if (m_fActionTimer > SLIMEATTACKTIME)
                    {
                        m_eMState = MirrorImageState.Wait;
                        m_fActionTimer = 0f;
                    }
                    break;
                case MirrorImageState.LaserAttack:
                    m_bRunning = true;
                    if (m_fActionTimer > LASERATTACKTIME)
                    {
                        m_eMState = MirrorImageState.Wait;
                        m_fActionTimer = 0f;
                    }

                    // Vector3.Zero is taken as "no aim point yet", and the aim is then seeded at
                    // the player.
                    if (m_vAimingTarget == Vector3.Zero)
                    {
                        m_vAimingTarget = m_target.HighPos;
                    }

                    m_weapons[2].Firing = true;
                    
                    // sharp enough?
                    if(Vector3.DistanceSquared(m_vAimingTarget, m_target.HighPos) < m_target.SizeSqr )
                    {
                        // Once the aim point lies within the player's squared size, the laser
                        // locks and the state switches to the electrify phase with a fresh timer.
                        m_eMState = MirrorImageState.LaserElectrify;
                        m_fActionTimer = 0f;
                    }
                    break;
                case MirrorImageState.LaserElectrify:
                    m_bRunning = false;
                    if(m_fActionTimer > LASER_ELECTRIFY_TIME)
                    {
                        m_eMState = MirrorImageState.Wait;
                        m_fActionTimer = 0f;
                    }

                    m_weapons[2].Firing = true;
                    break;
            }

            // The aim point moves toward the player at max(4, squared gap) units per second. For
            // example, a gap of 3 gives 9 units/s and a gap of 1 gives 4 units/s.
            Vector3 vTestDir = m_target.HighPos - m_vAimingTarget;
            float fTestLength = vTestDir.LengthSquared();
            vTestDir.Normalize();
            // The NaN check skips the step when the aim point already equals the player, since the
            // zero vector normalizes to NaN. No step is taken once the squared gap is within 0.16.
            if (!float.IsNaN(vTestDir.X) && fTestLength > m_fSizeSqr)
            {
                m_vAimingTarget += Math.Max(4f, fTestLength) * vTestDir * (float)gameTime.ElapsedGameTime.TotalSeconds;
            }



            // While hurt, dying or switched off, every weapon is stopped and cleaned up,
            // overriding whatever the state machine enabled this frame.
            if (m_eState == EntityState.Suffering ||
                m_eState == EntityState.Dying || m_eState == EntityState.Off)
            {
                for (int i = 0; i < m_iActiveWeapons; i++)
                {
                    m_weapons[i].Firing = false;
                    m_weapons[i].CleanUp();
                }
            }

            // The world matrix comes from the animated character before the base update runs.
            m_mWorld = m_aChar.World;

            base.Update(gameTime);

            m_vDrawTranslation =  - m_vUp / 1.5f;
            // Points toward the lagging aim point rather than the player.
            m_vVecToTarget = m_vAimingTarget - m_vHighPos;
            m_vVecToTarget.Normalize();

            // UPDATE WEAPONS
            for (int i = 0; i < m_iActiveWeapons; i++)
            {
                m_weapons[i].Update(gameTime);
            }
        }

        /// <summary>
        /// Decides on an attack to appear after the <code>Wait</code> state.
        /// </summary>
        public void ChooseAttack()
        {
            // Next(0, 4) yields 0 to 3, so laser, homing, slime and taunt each have a one-in-four
            // chance.
            int iRand = MathHelper.Rnd.Next(0, 4);

            switch (iRand)
            {
                case 0:
                    m_eMState = MirrorImageState.LaserAttack;
                    break;
                case 1:
                    m_eMState = MirrorImageState.HomingAttack;
                    break;
                case 2:
                    m_eMState = MirrorImageState.SlimeAttack;
                    break;
                case 3:
                case 4:
                    m_eMState = MirrorImageState.Taunt;
                    break;
            }

            m_fActionTimer = 0f;
        }

        /// <summary>
        /// True if any of the weapons has its firing flag set by this frame's state handling.
        /// </summary>
        public override bool IsFiring
        {
            get
            {
                for (int i = 0; i < m_iActiveWeapons; i++)
                {
                    if (m_weapons[i].Firing)
                    {
                        return true;
                    }
                }
                return false;
            }
        }

        public void Activate()
        {
            // The guard makes activation happen once: the boss cue and bomb timer start only on
            // the first call.
            if (m_eMState == MirrorImageState.Hibernating)
            {
                m_eMState = MirrorImageState.Wait;
                m_fActionTimer = 0f;
                m_core.PlayCue("boss");
                m_game.StartBombTimer();
            }
        }
    }
}
