/*
 * Plays skeletal animation for one entity and draws it with a skinned shader. The constructor
 * takes named clips from the shared model's skinning data and starts the idle clip. Each Draw call
 * does several things in order: it counts down the weapon-clip timer and picks a clip from the
 * entity's state (electrified, weapon, or movement through ChooseRunningClip). It then builds a
 * world matrix aligned to the entity's Up and target direction, advances the player at a rate set
 * per clip, and uploads bones and matrices before drawing. WeaponAni and StopWeaponAni share
 * m_bWeaponAni and m_fInterTimer with Draw, which ends the weapon clip when the timer runs out.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using sknmdl;

namespace Inject
{
    public class AnimatedCharacter
    {
        GSGame m_game;
        AnimationPlayer m_apPlayer;
        AnimationClip m_acRunning;
        AnimationClip m_acAimRunning;
        AnimationClip m_acWait;
        AnimationClip m_acAimWait;
        AnimationClip m_acGetDown;
        AnimationClip m_acAimRunningLeft;
        AnimationClip m_acAimRunningRight;
        AnimationClip m_acWeapon;

        Matrix m_mWorld;
        Entity m_entity;

        /// <summary>
        /// True while the weapon clip owns the player; Draw then skips automatic clip selection.
        /// </summary>
        public bool m_bWeaponAni;
        /// <summary>
        /// Seconds left on the weapon clip; WeaponAni sets it to 8 and Draw counts it down.
        /// </summary>
        public float m_fInterTimer;

        /// <summary>
        /// Playback rate multiplier; Draw overwrites it whenever a running clip is current, and the
        /// last branch of Draw reuses whatever value was left, times 4.
        /// </summary>
        public float m_fSpeedFactor;
        float m_fScale;

        public AnimatedCharacter(Core core, Entity e, float fScale)
        {
            m_game = core.Game;
            m_entity = e;
            m_bWeaponAni = false;
            m_fInterTimer = 0;
            m_fSpeedFactor = 1f;
            m_fScale = fScale;

            // Animation data comes from the shared model's Tag; if it is not SkinningData, no
            // player or clips are created.
            SkinningData s = Mod.test.Tag as SkinningData;

            if (s != null)
            {

                this.m_apPlayer = new AnimationPlayer(s);

                // Clips are looked up by fixed names, so the model has to contain all eight.
                this.m_acRunning = s.AnimationClips["Running"];
                this.m_acAimRunning = s.AnimationClips["AimRunning"];
                this.m_acAimRunningLeft = s.AnimationClips["AimRunningLeft"];
                this.m_acAimRunningRight = s.AnimationClips["AimRunningRight"];
                this.m_acWait = s.AnimationClips["Wait"];
                this.m_acAimWait = s.AnimationClips["AimWait"];
                this.m_acGetDown = s.AnimationClips["GetDown"];
                this.m_acWeapon = s.AnimationClips["Weapon"];

                
                // Starting on the idle clip gives CurrentClip a value before the first Draw
                // compares against it.
                m_apPlayer.StartClip(m_acWait);
            }
            
        }

        public void ChooseRunningClip()
        {
             
            // Counts as moving when either velocity component passes its threshold in either
            // direction, e.g. VelA 1.0 with VelU 0.9 is moving because 0.9 > 0.8.
            if ((m_entity.VelA) > 1.7 || m_entity.VelA < -1.7 || m_entity.VelU > 0.8 || m_entity.VelU < -0.8)
            {
                // AniDir below 2 uses the forward clips, 2 and 3 the left and right strafing
                // clips; any other value leaves the current clip as it is.
                if (m_entity.AniDir < 2)
                {
                    if (!m_entity.IsFiring)
                    {
                        // Each branch only calls StartClip when the wanted clip differs from the
                        // current one, so calling this every frame does not start an already
                        // playing clip again.
                        if (this.m_apPlayer.CurrentClip != m_acRunning)
                            this.m_apPlayer.StartClip(m_acRunning);
                    }
                    else
                    {
                        if (this.m_apPlayer.CurrentClip != m_acAimRunning)
                            this.m_apPlayer.StartClip(m_acAimRunning);
                    }
                }
                else if (m_entity.AniDir == 2)
                {
                    if (this.m_apPlayer.CurrentClip != m_acAimRunningLeft)
                        this.m_apPlayer.StartClip(m_acAimRunningLeft);
                }
                else if (m_entity.AniDir == 3)
                {
                    if (this.m_apPlayer.CurrentClip != m_acAimRunningRight)
                        this.m_apPlayer.StartClip(m_acAimRunningRight);
                }

            }
            else
            {
                if (!m_entity.IsFiring)
                {
                    if (this.m_apPlayer.CurrentClip != m_acWait)
                        this.m_apPlayer.StartClip(m_acWait);
                }
                else
                {
                    if (this.m_apPlayer.CurrentClip != m_acAimWait)
                        this.m_apPlayer.StartClip(m_acAimWait);
                }
                
            }
        }

        public void WeaponAni()
        {
            // Repeated calls while the weapon clip plays leave the clip and its timer alone.
            if (m_bWeaponAni)
                return;
            m_bWeaponAni = true;
            m_fInterTimer = 8;

            this.m_apPlayer.StartClip(m_acWeapon);
        }

        public void StopWeaponAni()
        {
            // Does nothing unless the weapon clip is active; otherwise it clears the timer so
            // Draw's countdown stops, and returns to idle.
            if (!m_bWeaponAni)
                return;
            m_fInterTimer = 0;
            m_bWeaponAni = false;
            this.m_apPlayer.StartClip(m_acWait);
        }

        public void Draw(GameTime gameTime, bool bShadow)
        {
            // Bones are read here, before Update advances the player further down.
            Matrix[] bones = m_apPlayer.SkinTransforms;
            // World starts from the mesh's parent bone transform scaled uniformly; rotation and
            // translation are appended afterwards.
            m_mWorld = Mod.test.Meshes[0].ParentBone.Transform * Matrix.CreateScale(m_fScale);

            // Counts down in seconds; once the timer goes negative, the weapon clip ends and idle
            // resumes, e.g. 0.01 left minus a 0.016 s frame gives -0.006 and triggers the reset.
            if (m_fInterTimer > 0)
                m_fInterTimer -= (float)gameTime.ElapsedGameTime.TotalSeconds;
            if (m_fInterTimer < 0)
            {
                m_fInterTimer = 0;
                m_bWeaponAni = false;
                this.m_apPlayer.StartClip(m_acWait);
            }


            // Electrified overrides everything with GetDown, the weapon clip included; otherwise
            // the movement clip is chosen only when no weapon clip is running.
            if (m_entity.State != EntityState.Electrified)
            {
                if(!m_bWeaponAni)
                    ChooseRunningClip();
            }
            else
            {
                if (this.m_apPlayer.CurrentClip != m_acGetDown)
                    this.m_apPlayer.StartClip(m_acGetDown);
            }

            Vector3 a = m_game.VeinManager.getCenter(m_entity.getSpline(), m_entity.getU());
            Vector3 b = m_game.VeinManager.GetGradient(m_entity.getSpline(), m_entity.getU());

            Vector3 v = m_entity.Up;
            Vector3 r = m_entity.VecToTarget;
            b.Normalize();

            
            // u is perpendicular to Up and the target direction, then r is recomputed from u and
            // Up so it lies in the plane perpendicular to Up even when the target is above or
            // below.
            Vector3 u = Vector3.Cross(v, r);
            u.Normalize();
            r = Vector3.Cross(u, v);
            r.Normalize();

            // Rows map model X to u, model Y to the negated forward r and model Z to Up.
            Matrix rot = new Matrix(
                        u.X, u.Y, u.Z, 0,
                        -r.X, -r.Y, -r.Z, 0,
                        v.X, v.Y, v.Z, 0,
                        0, 0, 0, 1);

            m_mWorld = m_mWorld * rot;

            // Placed at the entity position, lifted by the Up vector.
            m_mWorld *= Matrix.CreateTranslation(m_entity.Pos + v);

            Eff.perPixelSpotFX.Parameters["xBones"].SetValue(bones);

            AnimationClip ac = m_apPlayer.CurrentClip;
            
            // Running clips play at a rate tied to speed with a floor of 0.2, e.g. Speed 3 gives
            // 1.2 and Speed 0.25 gives 0.1, which is clamped to 0.2. The fourth argument is true
            // only when AniDir is 1. Other clips use fixed rates, and AimWait falls to the last
            // branch.
            if (ac == m_acAimRunning || ac == m_acRunning || ac == m_acAimRunningLeft || ac == m_acAimRunningRight)
            {
                m_fSpeedFactor = Math.Max(0.2f, m_entity.Speed * 0.4f);
                if(m_entity.AniDir == 1)
                    m_apPlayer.Update(gameTime.ElapsedGameTime, true, m_mWorld, true, m_fSpeedFactor);
                else
                    m_apPlayer.Update(gameTime.ElapsedGameTime, true, m_mWorld, false, m_fSpeedFactor);
            }
            else if (ac == m_acGetDown)
                m_apPlayer.Update(gameTime.ElapsedGameTime, true, m_mWorld, false, 20.3f);
            else if (ac == m_acWait)
                m_apPlayer.Update(gameTime.ElapsedGameTime, true, m_mWorld, false, 1.6f);
            else if (ac == m_acWeapon)
                m_apPlayer.Update(gameTime.ElapsedGameTime, true, m_mWorld, false, 0.5f);
            else
                m_apPlayer.Update(gameTime.ElapsedGameTime, true, m_mWorld, false, 4 * m_fSpeedFactor);

            
            // xWorldViewProj gets the view-projection without a world part; the world matrix goes
            // separately into xWorld.
            Eff.perPixelSpotFX.Parameters["xWorldViewProj"].SetValue(m_game.ViewProjection);


            Eff.perPixelSpotFX.Parameters["xWorld"].SetValue(m_mWorld);
            Eff.perPixelSpotFX.Parameters["xViewProj"].SetValue(m_game.ViewProjection);
            Eff.perPixelSpotFX.Parameters["xLightWorldViewProj"].SetValue(m_game.LightViewProjection);
            Eff.perPixelSpotFX.Parameters["xLightWorldView"].SetValue(m_game.LightView);

            // bShadow false selects the lit skinned technique and true selects the shadow-mapping
            // one.
            if (!bShadow)
                Eff.perPixelSpotFX.CurrentTechnique = Eff.perPixelSpotFX.Techniques["ShadowPerPixelSpecSkinned"];
            else
                Eff.perPixelSpotFX.CurrentTechnique = Eff.perPixelSpotFX.Techniques["ShadowMappingSkinned"];

            // Only the first mesh of the model is drawn.
            Mod.test.Meshes[0].Draw();
        }

        /// <summary>
        /// A value set here is replaced by Draw while a running clip plays.
        /// </summary>
        public float SpeedFactor
        {
            get
            {
                return m_fSpeedFactor;
            }
            set
            {
                m_fSpeedFactor = value;
            }
        }
        /// <summary>
        /// Matrix built by the most recent Draw.
        /// </summary>
        public Matrix World
        {
            get { return m_mWorld; }
        }

        /// <summary>
        /// Read by Draw, so a new value takes effect on the next frame.
        /// </summary>
        public float Scale
        {
            get
            {
                return m_fScale;
            }
            set
            {
                m_fScale = value;
            } 
        }
    }
}
