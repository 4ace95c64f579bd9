using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Storage;
using Inject;
using Inject.Lasers;
using Inject.Particles.Framework;
using sknmdl;

namespace Inject
{
    /// <summary>
    /// Game state for actually having fun.
    /// No, really...
    /// This is the game part of thingy.
    /// </summary>
    public class GSGame : DrawableGameComponent
    {
        #region Constants
        public static readonly int BLOODNUM = 10;
        public static readonly int COMBOTIME = 10000; // ms

        public static readonly int HIGHRES_RANGE_SQR = 120; // squared range
        public static readonly float INJECTIONTIME = 3; // secs
        public static readonly float GAMEOVERBLENDTIME = 3; // secs
        #endregion

        #region Members
        private SpriteFont fnt;
        private Color col;
        private Vector2 or;
        private SpriteEffects none;
        private float scale;
        private Vector2 margin;
        private Vector2 lineSpacing;
        private Vector2 marginLongest;
        private float rot;
        private static string[] highScoreTexts = new string[] { 
            "Level Complete!",
            "",
            "Blood Cells Killed:",
            "Enemies killed:",
            "Enemies harvested:",
            "Distance Traveled:",
            "Time played:",
            "Slime shot:",
            "Final Score:",
            "Grade:",
            "",
            "[Press enter to continue]"
        };
        private static string[] keyText = new string[] { 
            "Controls",
            "",
            "Movement",
            "Aiming",
            "Lock On",
            "Laserbeam",
            "Harvester pipes",
            "Slime Gun",
            "Homing Laser",
            "RotateView(LockOn)"
        };
        // Objects
        private Core m_core;
        private SpriteBatch m_spriteBatch;
        public VeinManager m_veinMan;
        public LaserManager m_pointerMan;
        public LaserManager laserMan;
        private EntityManager m_entityMan;
        private ProjectileManager m_projMan;
        private ObjectiveManager m_objMan;
        private CompassManager m_compassMan;
        public Camera camera;
        public FreeRoamCamera freeCam;
        public Matrix m_mView;
        public Matrix m_mProj;
        public Matrix m_mViewProj;      // combined camera and projection transform for rendering WITHOUT flingingtransform
        public Matrix m_mLightViewProj; // also the Matrix which is used for shadow mapping
        public Matrix m_mLightView;
        public Player testPlayer;

        public RenderTarget2D rtShadow;
        public Texture2D renderTexture;
        public RenderTarget2D rtPostProcess;

        // For blood effect upon losing hp
        private Vector2[] m_vBlood;
        private float[] m_fBloodTimer;
        private Rectangle[] m_rBlood;
        private float[] m_fBloodRot;

        // Experimental flags
        private bool[] m_bF;
        private bool m_bDisplayHelp;
        private bool m_bDisplayFPS;
        private bool m_bDisplayGameOver;
        private bool m_bUseVB;
        private bool m_bUseAlpha;
        private bool m_bUseFrustumCulling;
        private bool m_bUseMagBilinear;
        private bool m_bUseMagNear;
        private bool m_bUseBilinear;
        private bool m_bDisplayHighScore;
        private bool m_bBombSetUp;
        private float m_fBombTimer;
        private bool m_bGodMode;
        private bool m_bFreeCam;

        private float m_fAmbient;

        public Inject.Particles.Framework.CartesianSystem cs;
        public GooParticleSystem m_gooPS;
        public SplineParticleSystem m_psSpline;
        private int m_iScore;
        private int m_iComboScore;
        private int m_iComboClock; // time for combo or any other bonus
        private int m_iKillCount;
        private bool m_bPause;
        private bool m_bPausePushed;
        private bool m_bSkinOn;

        private float m_fProgress;
        public SoundEffectInstance m_sndHeart;

        private Vector3 m_vHeart;
        public SpriteInterpolator m_spriteInter;
        private Vector3 m_vBombPos;
        private HighScore m_highScore;
        private bool m_bImmuneSpawned;
        private bool m_bRunRunRun;
        private bool m_bSignalOn;
        private AnimationPlayer m_apPlayer;
        private AnimationClip m_acRunning;
        private AnimationClip m_acWait;
        private AnimationClip m_acGetDown;

        private int m_iBossID;

        private float m_fInjectionTimer;
        private float m_fGameOverTimer;
        #endregion

        #region Constructor

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="core"></param>
        public GSGame(Core core)
            : base(core)
        {
            m_core = core;

            #region Blood stuff
            m_vBlood = new Vector2[BLOODNUM];
            m_fBloodTimer = new float[BLOODNUM];
            m_rBlood = new Rectangle[BLOODNUM];
            m_fBloodRot = new float[BLOODNUM];
            for (int i = 0; i < BLOODNUM; i++)
            {
                m_fBloodTimer[i] = 0;
                m_rBlood[i] = new Rectangle(i * 100 % 300, 0, 100, 100);
            }
            #endregion

            #region Experimental flags
            m_bUseVB = true;
            m_bUseAlpha = true;
            m_bUseFrustumCulling = true;
            m_bUseBilinear = true;
            m_bUseMagBilinear = true;
            #endregion

            m_bF = new bool[12];

            m_vHeart = new Vector3(100, 100, 100);
            m_bSignalOn = false;

            // Initialize Cartesian (Sky) particle system
            cs = new CartesianSystem(m_core, 10000);
        }
        #endregion

        #region Initialize

        /// <summary>
        /// Initialize GSGame
        /// </summary>
        public override void Initialize()
        {
            m_fAmbient = 0;
            m_bPause = false;
            m_bPausePushed = false;
            m_bDisplayGameOver = false;
            m_bDisplayHighScore = false;
            m_bImmuneSpawned = false;
            m_iScore = 0;
            m_iComboScore = 0;
            m_iComboClock = 0;
            m_iKillCount = 0;
            m_fInjectionTimer = INJECTIONTIME;
            m_fGameOverTimer = GAMEOVERBLENDTIME;
            m_highScore = new HighScore();
            // Create the SpriteBatch object in which to draw the text
            m_spriteBatch = new SpriteBatch(m_core.GraphicsDevice);

            // Initialize me some lovely particle systems...
            m_gooPS = new GooParticleSystem(m_core, 8000);
            m_entityMan = new EntityManager(m_core, 1000, 10);
            m_veinMan = new VeinManager(m_core);
            laserMan = new LaserManager(m_core, 50);
            m_pointerMan = new LaserManager(m_core, 6);
            m_projMan = new ProjectileManager(m_core, 1000);
            m_spriteInter = new SpriteInterpolator(6, Fnt.font);
            #region Give Goo things to work with
            m_gooPS.ProjectileManager = m_projMan;
            #endregion

            // refractive lighting particle system
            m_psSpline = new SplineParticleSystem(m_core, 500);
            for (int i = 0; i < 500; i++)
            {
                m_psSpline.AddParticle(MathHelper.Rnd.Next(0, 10), (float)MathHelper.Rnd.NextDouble(), (float)(MathHelper.Rnd.NextDouble() * Math.PI * 2), (float)(MathHelper.Rnd.NextDouble() - 0.1));
            }

            Vector3 ori = (m_veinMan.getCenter(36, 0.8f) - m_veinMan.GetSplinePosition(36, 0.8f, 1.6f));
            ori.Normalize();
            m_vBombPos = m_veinMan.GetSplinePosition(36, 0.8f, 1.6f) + ori;

            // Player object
            testPlayer = new Player(m_core);
            testPlayer.State = EntityState.Happy;
            testPlayer.Offset = 0.0f;
            m_veinMan.ResetPlayer();

            m_bGodMode = testPlayer.GodMode;
            #region Cameras
            camera = new ThirdPersonCamera(m_core, testPlayer);
            freeCam = new FreeRoamCamera(m_core);
            #endregion
            #region Compass
            m_compassMan = new CompassManager(3, m_spriteBatch, camera, Tex.compassGo, Tex.compassStay);
            #endregion
            m_objMan = new ObjectiveManager(m_core, m_spriteBatch, Fnt.font, Player, m_compassMan);

            // Add player to entity manager
            m_entityMan.AddPlayer(testPlayer);

            // Call Initialize on all of those awesome particle and entity managers
            m_veinMan.Initialize();
            m_entityMan.Initialize();
            laserMan.Initialize();
            m_projMan.Initialize();
            camera.Initialize();

            #region RenderTarget2D config
            PresentationParameters pp = m_core.GraphicsDevice.PresentationParameters;
            rtShadow = new RenderTarget2D(m_core.GraphicsDevice, 512, 512, 1, SurfaceFormat.Rgba64, MultiSampleType.TwoSamples, 0);
            rtPostProcess = new RenderTarget2D(m_core.GraphicsDevice, pp.BackBufferWidth, pp.BackBufferHeight, 1, m_core.GraphicsDevice.DisplayMode.Format, MultiSampleType.TwoSamples, 0);
            #endregion

            #region m_mProj, m_mView init
            m_mProj = Matrix.CreatePerspectiveFieldOfView(
                               (float)Math.PI / 3.0f,
                               4.0f / 3.0f,
                               0.1f,
                               100.0f);

            m_mView = Matrix.CreateLookAt(new Vector3(0f, 0f, 10f), Vector3.Zero, Vector3.Up);
            #endregion

            // Add a lot of stupid bloodcell tentacle things
            for (int i = 0; i < 50; i++)
            {
                m_entityMan.Spawn(EntityType.Tentacle, MathHelper.Rnd.Next(12, 14), (float)MathHelper.Rnd.NextDouble(), (float)(MathHelper.Rnd.NextDouble() * Math.PI * 2.0), false);
            }
            m_entityMan.Spawn(EntityType.Reproducer, 22, 0, 0, true); // projection
            m_entityMan.Spawn(EntityType.Reproducer, 22, 0.5f, 3.0f, true); // projection
            m_entityMan.Spawn(EntityType.Reproducer, 4, 0.8f, 3.2f, true); // heart
            for (int i = 0; i < 100; i++)
            {
                m_entityMan.Spawn(EntityType.RedBloodCell, MathHelper.Rnd.Next(0, m_veinMan.ActiveSplines - 1), (float)MathHelper.Rnd.NextDouble(), (float)(MathHelper.Rnd.NextDouble() * Math.PI * 2.0), true);
            }

            m_iBossID = m_entityMan.Spawn(EntityType.MirrorImage, 36, 1.0f, 1.6f, true);
            m_entityMan.Spawn(EntityType.ColumnThingy, 19, 0.3f, 1.2f, true);
            m_entityMan.Spawn(EntityType.ColumnThingy, 19, 0.5f, 3.1f, true);
            m_entityMan.Spawn(EntityType.ColumnThingy, 19, 0.7f, 5.2f, true);
            m_entityMan.Spawn(EntityType.ColumnThingy, 20, 0.1f, 6.2f, true);
            m_entityMan.Spawn(EntityType.ColumnThingy, 20, 0.6f, 3.2f, true);
            m_entityMan.Spawn(EntityType.ColumnThingy, 20, 1.0f, 4.2f, true);
            m_entityMan.Spawn(EntityType.ColumnThingy, 21, 0.2f, 0f, true);

            m_entityMan.Spawn(EntityType.Reproducer, 43, 0.5f, 3.0f, true); // heart
            m_entityMan.Spawn(EntityType.Reproducer, 43, 0.1f, 3.7f, true); //heart

            new FreeRoamCamera(m_core);

            Eff.perPixelSpotFX.Parameters["xAmbient"].SetValue(new Vector4(0.2f, 0f, 0f, 1f));

            m_sndHeart = Snd.heart.Play(0.3f, 0, 0, true);

            SkinningData skinning = Mod.test.Tag as SkinningData;
            m_bSkinOn = false;
            if (skinning != null)
            {
                m_bSkinOn = true;
                m_apPlayer = new AnimationPlayer(skinning);
                m_acRunning = skinning.AnimationClips["Running"];
                m_acWait = skinning.AnimationClips["Wait"];
                m_acGetDown = skinning.AnimationClips["GetDown"];
                m_apPlayer.StartClip(m_acWait);
            }
            InitializeHighScoreStuff();

            base.Initialize();
        }

        private void ImmuneSpawnEvent()
        {
            if (m_bImmuneSpawned)
                return;
            m_spriteInter.AddSprite(new Vector2(Core.RESX / 2, Core.RESY - 60), new Vector2(Core.RESX / 2, Core.RESY - 60), new Vector2(Core.RESX / 2, Core.RESY - 60), new Vector2(Core.RESX / 2, Core.RESY - 60), Vector4.One, Vector4.One, 0.15f, 0.15f, 0.3f, 0.1f, 5, 1, "RUN RUN RUN!");
            for (int i = 0; i < 100; i++)
            {
                m_entityMan.Spawn(EntityType.ImmuneCell, MathHelper.Rnd.Next(15, 16), (float)MathHelper.Rnd.NextDouble(), (float)(MathHelper.Rnd.NextDouble() * Math.PI * 2.0), false);
            }
            m_bImmuneSpawned = true;
        }
        #region InitializeHighScoreStuff
        private void InitializeHighScoreStuff()
        {
            fnt = Fnt.newFont;
            col = Color.White;
            or = Vector2.Zero;
            none = SpriteEffects.None;
            scale = 0.2f;
            margin = new Vector2(150, 120);
            marginLongest = new Vector2(fnt.MeasureString(highScoreTexts[4]).X * scale + 30, 0) + margin;
            lineSpacing = new Vector2(0, fnt.LineSpacing * scale);
            rot = 0;
        }
        #endregion
        #endregion
        #region Miscellaneous stuff
        /// <summary>
        /// This function is called when the health of the player has been drastically reduced.
        /// It will display a nicely faded out bloodstain on the screen for a few seconds.
        /// </summary>
        public void CreateScreenBlood()
        {
            for (int i = 0; i < BLOODNUM; i++)
            {
                if (m_fBloodTimer[i] <= 0)
                {
                    m_vBlood[i] = new Vector2(MathHelper.Rnd.Next(0, Core.RESX), MathHelper.Rnd.Next(0, Core.RESY));
                    m_fBloodTimer[i] = (float)(MathHelper.Rnd.NextDouble() * 3);
                    m_fBloodRot[i] = (float)(MathHelper.Rnd.NextDouble() * 6);
                }
            }
        }

        public void StartBombTimer()
        {
            m_bBombSetUp = true;
            m_fBombTimer = 320;
            m_spriteInter.AddSprite(new Vector2(Core.RESX / 2, Core.RESY - 60), new Vector2(Core.RESX / 2, Core.RESY - 60), new Vector2(Core.RESX / 2, Core.RESY - 60), new Vector2(Core.RESX / 2, Core.RESY - 60), Vector4.One, Vector4.One, 0.15f, 0.15f, 0.3f, 0.1f, 5, 1, "You've got company. Somebody tries to steal your fame. \n Kill him and get the hell out of here!");
        }
        #endregion

        #region Update
        /// <summary>
        /// Update function. Is being called continuously.
        /// </summary>
        /// <param name="gameTime"></param>
        public override void Update(GameTime gameTime)
        {
            KeyboardState kbState = Keyboard.GetState();


            if (Player.Spline == 13)
                ImmuneSpawnEvent();

            if (m_entityMan.GetEntities()[m_iBossID] != null && m_entityMan.GetEntities()[m_iBossID].State == EntityState.Dying && !m_bRunRunRun)
            {
                m_bRunRunRun = true;
                m_spriteInter.AddSprite(new Vector2(Core.RESX / 2, Core.RESY - 60), new Vector2(Core.RESX / 2, Core.RESY - 60), new Vector2(Core.RESX / 2, Core.RESY - 60), new Vector2(Core.RESX / 2, Core.RESY - 60), Vector4.One, Vector4.One, 0.15f, 0.15f, 0.3f, 0.1f, 5, 1, "RUN RUN RUN!");
                m_compassMan.AddTarget(m_veinMan.GetSplinePosition(40, 1.0f, 0.0f));
            }
            if (Player.Spline == 40 && !m_bDisplayHighScore)
            {
                m_bDisplayHighScore = true;
                m_fBombTimer = 0;
                m_bPause = true;
                m_compassMan.RemoveAll();
                m_core.PlayCue("ending");
            }
            #region Experimental key handling
            if (kbState.IsKeyDown(Keys.F1))
            {
                if (m_bF[0] == false)
                {
                    if (m_bDisplayHelp)
                    {
                        m_bDisplayHelp = false;
                        m_bPause = m_bDisplayGameOver || m_bDisplayHighScore;
                    }
                    else
                    {
                        m_bDisplayHelp = true;
                        m_bPause = true;
                    }
                }
                m_bF[0] = true;
            }
            else
                m_bF[0] = false;
            if (kbState.IsKeyDown(Keys.F2))
            {
                if (m_bF[1] == false)
                {
                    m_bF[1] = true;
                    m_bDisplayFPS = !m_bDisplayFPS;

                }
            }
            else
                m_bF[1] = false;
            if (kbState.IsKeyDown(Keys.F3))
            {
                if (m_bF[2] == false)
                {
                    m_bF[2] = true;
#if WINDOWS
                    if (GraphicsDevice.RenderState.FillMode == FillMode.WireFrame)
                    {
                        GraphicsDevice.RenderState.FillMode = FillMode.Solid;
                    }
                    else
                    {
                        GraphicsDevice.RenderState.FillMode = FillMode.WireFrame;
                    }
#endif
                }
            }
            else
                m_bF[2] = false;
            if (kbState.IsKeyDown(Keys.F4))
            {
                if (m_bF[3] == false)
                {
                    m_bUseBilinear = !m_bUseBilinear;
                    SetFilters();
                }
                m_bF[3] = true;
            }
            else
                m_bF[3] = false;
            if (kbState.IsKeyDown(Keys.F5))
            {
                if (m_bF[4] == false)
                {
                    if (m_bUseMagBilinear)
                    {
                        m_bUseMagBilinear = false;
                        m_bUseMagNear = false;
                    }
                    else if (m_bUseMagNear)
                    {
                        m_bUseMagNear = false;
                        m_bUseMagBilinear = true;
                    }
                    else
                    {
                        m_bUseMagNear = true;
                        m_bUseMagBilinear = false;
                    }
                    SetFilters();
                }
                m_bF[4] = true;
            }
            else
                m_bF[4] = false;
            if (kbState.IsKeyDown(Keys.F6))
            {
                if (m_bF[5] == false)
                {
                    m_bF[5] = true;
                    m_bFreeCam = !m_bFreeCam;
                    if (m_bFreeCam)
                    {
                        freeCam.Position = camera.Position;
                        freeCam.Direction = camera.Direction;
                        freeCam.Up = camera.Up;
                        freeCam.LookAt = camera.LookAt;
                    }
                }
            }
            else
                m_bF[5] = false;
            if (kbState.IsKeyDown(Keys.F7))
            {
                if (m_bF[6] == false)
                {
                    m_bF[6] = true;
                }
            }
            else
                m_bF[6] = false;
            if (kbState.IsKeyDown(Keys.F8))
            {
                if (m_bF[7] == false)
                {
                    m_bF[7] = true;
                    m_bUseFrustumCulling = !m_bUseFrustumCulling;
                }
            }
            else
                m_bF[7] = false;
            if (kbState.IsKeyDown(Keys.F9))
            {
                if (m_bF[8] == false)
                {
                    m_bF[8] = true;
                    m_bUseAlpha = !m_bUseAlpha;
                }
            }
            else
                m_bF[8] = false;
#endregion

            if(!m_bDisplayHighScore)
                m_highScore.TimePlayed += (float)gameTime.ElapsedGameTime.TotalSeconds;

            m_fProgress = Math.Min(1,Math.Max(0,1.0f - Vector3.DistanceSquared(Player.Pos, m_vHeart) / 100.0f));
            m_sndHeart.Volume = 0.3f + m_fProgress * 0.6f;

            // Check for pause
            if (kbState.IsKeyDown(Keys.Enter))
                m_bPausePushed = true;
            else if(m_bPausePushed && !m_bDisplayGameOver && !m_bDisplayHighScore)
            {
                StartStopPause();
                m_bPausePushed = false;
            }

            // If game isn't paused, update all the particle systems and regular stuff
            if (!m_bPause)
            {
                m_veinMan.Update(gameTime);
                if (m_bFreeCam)
                    freeCam.Update(gameTime); 
                m_entityMan.Update(gameTime);
                if (!m_bFreeCam)
                    camera.Update(gameTime);

                laserMan.Update(gameTime);
                m_projMan.Update(gameTime);
                m_psSpline.Update(gameTime);
                Player.PipeSource.Update((float)gameTime.ElapsedGameTime.TotalSeconds);
                Player.LaserPointerSource.Update(gameTime);
                m_pointerMan.Update(gameTime);
                m_objMan.Update(gameTime);

                cs.Update(gameTime);

                if (m_iComboClock > 0)
                {
                    m_iComboClock -= gameTime.ElapsedGameTime.Milliseconds;
                }
                else
                {
                    m_iScore += m_iComboScore;
                    m_iComboScore = 0;
                    m_iKillCount = 0;
                }
                // Update goo that hasn't been updated yet
                m_gooPS.Update(gameTime);
            }
            m_spriteInter.Update(gameTime);
            if (m_bDisplayHighScore)
            {
                if (kbState.IsKeyDown(Keys.Enter))
                    m_core.ChangeGameState(GameState.Credits);
            }
            base.Update(gameTime);
        }
        #endregion

        #region Draw
        /// <summary>
        /// Draw function. Is being called continuously (well, more or less...).
        /// </summary>
        /// <param name="gameTime"></param>
        public override void Draw(GameTime gameTime)
        {
            #region Effect and projection parameters
            Eff.perPixelSpotFX.Parameters["xTime"].SetValue((float)gameTime.TotalGameTime.TotalSeconds);
            Eff.perPixelSpotFX.Parameters["xElapsedTime"].SetValue((float)gameTime.ElapsedGameTime.TotalSeconds);
            Eff.perPixelSpotFX.Parameters["xPlosionTimer"].SetValue(Eff.perPixelSpotFX.Parameters["xPlosionTimer"].GetValueSingle() - (float)gameTime.ElapsedGameTime.TotalSeconds);

            Vector3 lightAt = m_entityMan.Player.getHighPos() + camera.Direction * 0.2f + camera.Up * 0.4f;
            Vector3 lightDir = camera.LookAt - lightAt;
            lightDir.Normalize();
            Vector3 lightDir2 = new Vector3(0.5f, 1f, 0.2f);
            lightDir2.Normalize();

            Eff.perPixelSpotFX.Parameters["xDirectionalLight"].SetValue(lightDir2);
            Eff.perPixelSpotFX.Parameters["xLightPos"].SetValue(Player.GunPos);
            Eff.perPixelSpotFX.Parameters["xLightDir"].SetValue(Player.VecToTarget);
            Eff.perPixelSpotFX.Parameters["xEyeVector"].SetValue(-camera.Direction);
            Eff.perPixelSpotFX.Parameters["xEyePosition"].SetValue(camera.Position);

            Eff.perPixelSpotFX.Parameters["xTheta"].SetValue(0.2f);
            Eff.perPixelSpotFX.Parameters["xPhi"].SetValue(0.4f);
            Eff.perPixelSpotFX.Parameters["xTexture2"].SetValue(Tex.redCaustics);
            Eff.perPixelSpotFX.Parameters["xTexture3"].SetValue(Tex.superSlime);
            Eff.perPixelSpotFX.Parameters["xBlobShadow"].SetValue(Tex.dot);

            Matrix spotShadowView = Matrix.CreateLookAt(Player.GunPos - Player.VecToTarget / 2 + camera.Up, Player.Pos - Player.VecToTarget / 2, camera.Up);
            Matrix SpotShadowProj = Matrix.CreatePerspectiveFieldOfView((float)(Math.PI / 4), 4.0f / 3.0f, 0.1f, 100.0f);
            Eff.perPixelSpotFX.Parameters["xSpecialProj"].SetValue(spotShadowView*SpotShadowProj);

            m_mLightView = Matrix.CreateLookAt(
                                 lightAt,
                                 lightAt + camera.Direction,
                                 camera.Up);

            // 120 degree cone
            m_mLightViewProj = m_mLightView *
                               Matrix.CreatePerspectiveFieldOfView(
                                                (float)Math.PI * 2.0f / 3.0f,
                                                4.0f / 3.0f,
                                                0.1f,
                                                30);

            Eff.perPixelSpotFX.Parameters["xLightWorldViewProj"].SetValue(m_mLightViewProj);
            Eff.perPixelSpotFX.Parameters["xLightWorldView"].SetValue(m_mLightView);
            #endregion

            Eff.perPixelSpotFX.CurrentTechnique = Eff.perPixelSpotFX.Techniques["ShadowMapping"];

            #region Draw volumetric shadow map to texture (highres)
            // BEGIN SHADOW CODE! #################################################################################################################################
            GraphicsDevice.SetRenderTarget(0, rtShadow);
            GraphicsDevice.Clear(ClearOptions.DepthBuffer, Color.White, 1.0f, 0);
            GraphicsDevice.RenderState.AlphaTestEnable = false;
            GraphicsDevice.RenderState.AlphaBlendEnable = false;

            Eff.perPixelSpotFX.Parameters["xFlingingSize"].SetValue(0.9f);
            Eff.perPixelSpotFX.CurrentTechnique = Eff.perPixelSpotFX.Techniques["ShadowMapping"];
            m_veinMan.Draw(gameTime);
            Eff.perPixelSpotFX.CurrentTechnique = Eff.perPixelSpotFX.Techniques["ShadowMappingFlinging"];

            GraphicsDevice.RenderState.CullMode = CullMode.CullClockwiseFace;
            m_entityMan.Draw(gameTime, true);
            Player.PipeSource.Draw(true);//drawShadows:true
            GraphicsDevice.RenderState.CullMode = CullMode.CullCounterClockwiseFace;

            GraphicsDevice.SetRenderTarget(0, null);
            renderTexture = rtShadow.GetTexture();
            #endregion

            #region Draw all shadowed 
            GraphicsDevice.Clear(new Color(255, 0, 0));
            GraphicsDevice.Clear(ClearOptions.DepthBuffer,Color.Black, 1.0f, 0);

            Eff.perPixelSpotFX.Parameters["xTexture3"].SetValue(Tex.superSlime);

            Eff.perPixelSpotFX.Parameters["xShadowMap"].SetValue(renderTexture);

            Eff.perPixelSpotFX.CurrentTechnique = Eff.perPixelSpotFX.Techniques["ShadowNormalPerPixelSpec"];
            Eff.perPixelSpotFX.Parameters["xShininess"].SetValue(20f);
            m_veinMan.Draw(gameTime);

            // Draw bomb
            Matrix submarinePos = Mod.bombLower.Meshes[0].ParentBone.Transform * Matrix.CreateScale(1f) * Matrix.CreateTranslation(m_vBombPos);
            Eff.perPixelSpotFX.Parameters["xWorldViewProj"].SetValue(submarinePos * ViewProjection);

            Eff.perPixelSpotFX.Parameters["xViewProj"].SetValue(ViewProjection);
            Eff.perPixelSpotFX.Parameters["xWorld"].SetValue(submarinePos);
            Eff.perPixelSpotFX.Parameters["xLightWorldViewProj"].SetValue(submarinePos * LightViewProjection);
            Eff.perPixelSpotFX.Parameters["xLightWorldView"].SetValue(submarinePos * LightView);
            Eff.perPixelSpotFX.CurrentTechnique = Eff.perPixelSpotFX.Techniques["ShadowPerPixelSpec"];
            Eff.perPixelSpotFX.Parameters["xTexture"].SetValue(Tex.plating);
            Eff.perPixelSpotFX.Parameters["xTexture2"].SetValue(Tex.bluelines);
            Mod.bombLower.Meshes[0].Draw();
            submarinePos = Mod.bombUpper.Meshes[0].ParentBone.Transform * Matrix.CreateScale(1f) * Matrix.CreateTranslation(m_vBombPos);
            Eff.perPixelSpotFX.Parameters["xWorldViewProj"].SetValue(submarinePos * ViewProjection);
            Eff.perPixelSpotFX.Parameters["xLightWorldViewProj"].SetValue(submarinePos * LightViewProjection);
            Eff.perPixelSpotFX.Parameters["xLightWorldView"].SetValue(submarinePos * LightView);
            Eff.perPixelSpotFX.Parameters["xWorld"].SetValue(submarinePos);
            Eff.perPixelSpotFX.Parameters["xTexture"].SetValue(Tex.armed);
            Eff.perPixelSpotFX.Parameters["xTexture2"].SetValue(Tex.armed);
            Mod.bombUpper.Meshes[0].Draw();

            Eff.perPixelSpotFX.Parameters["xTexture"].SetValue(Tex.fuzzyPart1);
            Eff.perPixelSpotFX.Parameters["xTexture2"].SetValue(Tex.slime1);


            // Draw things that won't get darkened
            GraphicsDevice.RenderState.DepthBufferWriteEnable = false;
            m_psSpline.Draw(gameTime);
            GraphicsDevice.RenderState.DepthBufferWriteEnable = true;

            // now after the entities should be darkened (this sucks)
            Eff.perPixelSpotFX.Parameters["xShininess"].SetValue(20f);
            Eff.perPixelSpotFX.CurrentTechnique = Eff.perPixelSpotFX.Techniques["ShadowPerPixelSpecFlinging"];
            m_entityMan.Draw(gameTime, false);

            // Laser stuff
            GraphicsDevice.RenderState.DepthBufferWriteEnable = false;
            GraphicsDevice.RenderState.DepthBias = 0;
            Eff.perPixelSpotFX.Parameters["xTexture"].SetValue(Tex.texLaser);
            laserMan.Draw(gameTime);
            #endregion

            GraphicsDevice.RenderState.DepthBias = 0;
            GraphicsDevice.RenderState.DepthBufferWriteEnable = true;
            GraphicsDevice.RenderState.AlphaTestEnable = false;
            GraphicsDevice.RenderState.AlphaBlendEnable = false;
            Eff.perPixelSpotFX.CurrentTechnique = Eff.perPixelSpotFX.Techniques["SimpleColor"];
            Eff.perPixelSpotFX.Parameters["xTexture"].SetValue(Tex.laserBullet);
            m_projMan.Draw(gameTime);
            cs.Draw(gameTime);

            #region Goo and Other Particles
            GraphicsDevice.RenderState.DepthBufferEnable = true;
            GraphicsDevice.RenderState.DepthBufferWriteEnable = false;
            GraphicsDevice.RenderState.DepthBias = -10;
            m_gooPS.Draw(gameTime);
            GraphicsDevice.RenderState.DepthBias = 0;
            GraphicsDevice.RenderState.AlphaBlendEnable = false;
            GraphicsDevice.RenderState.AlphaTestEnable = false;
            GraphicsDevice.RenderState.DepthBufferWriteEnable = true;
            Eff.perPixelSpotFX.Parameters["xDarknessFactor"].SetValue(1.0f);
            #endregion

            if (!Player.FiringAll)
            {
                GraphicsDevice.RenderState.DepthBufferWriteEnable = false;
                Eff.perPixelSpotFX.Parameters["xTexture"].SetValue(Tex.pointerLaser);
                m_pointerMan.Draw(gameTime);
                // Enable depth buffer writing again
                GraphicsDevice.RenderState.DepthBufferWriteEnable = true;
            }

            #region SpriteBatch stuff
            m_spriteBatch.Begin();

            #region Draw the blood effect on the screen
            for (int i = 0; i < BLOODNUM; i++)
            {
                if (m_fBloodTimer[i] > 0)
                {
                    m_fBloodTimer[i] -= gameTime.ElapsedGameTime.Milliseconds / 1000.0f;
                    m_spriteBatch.Draw(Tex.blood, m_vBlood[i], m_rBlood[i], new Color(1, 0, 0, m_fBloodTimer[i]), m_fBloodRot[i], new Vector2(0, 0), 1.5f, SpriteEffects.None, 0);
                }
            }
            #endregion
            #region Target life and state
            // Draw target info if available
            if (m_entityMan.Player.getTarget() != null)
            {
                int percent = (int)Math.Max(0.0f, m_entityMan.Player.getTarget().getHpPercentage() * 100.0f);
                m_spriteBatch.DrawString(Fnt.led, "HP: " + percent + "%\n IS " + m_entityMan.Player.getTarget().State.ToString().ToUpper(), new Vector2(Core.RESX / 2.0f + 30, Core.RESY / 2.0f + 30), Color.White, 0, new Vector2(0.5f, 0.5f), 0.4f + 0.1f * (float)(Math.Abs(Math.Sin(gameTime.TotalGameTime.TotalSeconds))), SpriteEffects.None, 0);
            }
            #endregion
            #region Score, Combo, Clock
            // Draw Score, combo and clock
            string text = "SCORE: " + m_iScore;
            Vector2 origin = Fnt.led.MeasureString(text);
            m_spriteBatch.DrawString(Fnt.led, text, new Vector2(Core.RESX - 100, 100), Color.White, 0, origin, 0.7f, SpriteEffects.None, 0);
            float pulse = (float)Math.Abs(Math.Sin(gameTime.TotalGameTime.TotalSeconds * 8));
            
            if (m_iComboClock > 0)
            {
                text = "COMBOSCORE: " + m_iComboScore;
                origin = Fnt.led.MeasureString(text);
                m_spriteBatch.DrawString(Fnt.led, text, new Vector2(Core.RESX - 100, 140), Color.White, 0, origin, 0.7f, SpriteEffects.None, 0);

                float time = m_iComboClock / 1000.0f;
                text = "TIME:";
                origin = Fnt.led.MeasureString(text);
                Color col = new Color(1, (time / 10.0f), (time / 10.0f));
                m_spriteBatch.DrawString(Fnt.led, text, new Vector2(Core.RESX - 210, 160), col, 0, origin, 0.4f, SpriteEffects.None, 0);
                text = time.ToString("0.00");
                origin = Fnt.led.MeasureString(text);
                m_spriteBatch.DrawString(Fnt.led, text, new Vector2(Core.RESX - 100, 160), col, 0, origin, 0.4f, SpriteEffects.None, 0);

                if (m_iKillCount > 0)
                {
                    text = "";
                    switch (m_iKillCount)
                    {
                        case 1: text = ""; break;
                        case 2: text = ""; break;
                        case 3: text = ""; break;
                        case 4: text = "AWESOME!!!"; break;
                        case 5: text = "MULTIKILL!!!"; break;
                        case 6: text = "SUPER SPECIAL AWESOME!"; break;
                        case 7: text = "OMGONOZ!!!11"; break;
                        case 8: text = "GODLIKE..."; break;
                        case 9: text = "WTF!?"; break;
                        case 10: text = "HOLY SH@#"; break;
                        default: text = "PERFECT!!!"; break;
                    }
                    origin = Fnt.led.MeasureString(text);
                    m_spriteBatch.DrawString(Fnt.led, text, new Vector2(Core.RESX - 100, 220), new Color(1, pulse, 0), 0, origin, 0.6f + 0.2f * pulse, SpriteEffects.None, 0);
                }
            }
            #endregion
            #region Bomb Timer
            if (m_bBombSetUp)
            {
                if (m_fBombTimer < 0)
                {
                    m_fBombTimer = 0;
                    GameOver = true;
                }
                else if (m_fBombTimer > 0)
                {
                    m_fBombTimer -= (float)gameTime.ElapsedGameTime.TotalSeconds;
                    string message = "Time until detonation:";
                    string minutes = ((int)(m_fBombTimer / 60)).ToString();
                    string seconds = (m_fBombTimer - ((int)(m_fBombTimer / 60) * 60)).ToString("00.000");
                    m_spriteBatch.DrawString(Fnt.font, message, new Vector2(Core.RESX / 2, 100), new Color(1, pulse, 0), 0, Fnt.font.MeasureString(message) / 2, 0.1f, SpriteEffects.None, 0);
                    m_spriteBatch.DrawString(Fnt.led, minutes + ":" + seconds, new Vector2(Core.RESX / 2, 140), new Color(1, pulse, 0), 0, Fnt.led.MeasureString(minutes + ":" + seconds) / 2, 0.8f, SpriteEffects.None, 0);
                }
            }
            #endregion
            #region Help and FPS
            if (m_bDisplayHelp)
            {
                drawKeys();
            }
            if (m_bDisplayFPS)
            {
                m_spriteBatch.DrawString(Fnt.font, "FPS: " + m_core.FPS, new Vector2(100, 100), Color.White, 0, Vector2.Zero, 0.1f, SpriteEffects.None, 0);
            }
            #endregion
            #region Harvest! Signal!
            // Draw Harvest, HarvestOrHack or Signal status symbols
            if (Player.Target != null)
            {
                if (Player.Target.Hp >= 0)
                {
                    // If enemy, just Harvest (for now)
                    m_spriteBatch.Draw(Tex.signal, new Vector2(Core.RESX - 100, 300), new Rectangle(64, 0, 64, 64), Color.White, 0, new Vector2(0, 0), 1.0f, SpriteEffects.None, 0);
                    m_bSignalOn = false;
                }
                else
                {
                    // If body part, signal and Harvest
                    if (!m_bSignalOn)
                    {
                        Snd.pling.Play(0.2f);
                        m_bSignalOn = true;
                    }

                    m_spriteBatch.Draw(Tex.signal, new Vector2(Core.RESX - 100, 300), new Rectangle(0, 0, 64, 64), Color.White, 0, new Vector2(0, 0), 1.0f, SpriteEffects.None, 0);
                    m_spriteBatch.Draw(Tex.signal, new Vector2(Core.RESX - 100 + 32, 300 + 32), new Rectangle(128, 0, 64, 64), Color.White, 0, new Vector2(32, 32), 1.0f + 0.1f * (float)Math.Cos(gameTime.TotalGameTime.TotalSeconds*40.0), SpriteEffects.None, 0);
                    m_spriteBatch.Draw(Tex.harvest, new Vector2(Core.RESX - 300 + pulse, 300), Color.White);
                }
            }
            #endregion
            m_spriteBatch.Draw(Tex.slimeBarGnd, new Vector2(100, 50), Color.White);
            m_spriteBatch.Draw(Tex.slimeBarBar, new Vector2(100, 50), new Rectangle(0, 0, (int)(236 * Player.SlimePercentage + 20), 64), Color.White, 0, new Vector2(0, 0), 1.0f, SpriteEffects.None, 0);
            float hpVis = 512 - (int)(512 * Player.HpPercentage);
            m_spriteBatch.Draw(Tex.hpGnd, new Vector2(0, 0), Color.White);
            m_spriteBatch.Draw(Tex.hpBar, new Vector2(0, 0+hpVis), new Rectangle(0, (int)hpVis, 128, (int)(512 - hpVis)), Color.White, 0, new Vector2(0, 0), 1.0f, SpriteEffects.None, 0);

            m_spriteInter.Draw(m_spriteBatch);

            if (m_bDisplayHighScore)
                drawHighScore();

            m_compassMan.Draw(gameTime,ref m_mViewProj);
            // Draw ObjectiveManager
            m_objMan.Draw(gameTime);
            #region GameOver
            if (m_bDisplayGameOver)
            {
                Player.State = EntityState.Electrified;
                if ((m_fGameOverTimer -= (float)gameTime.ElapsedGameTime.TotalSeconds) <= -5.0f)
                {
                    m_core.PlayCue("menu");
                    Player.CleanUp();
                    m_core.ChangeGameState(GameState.Menu);
                }
                m_spriteInter.AddSprite(new Vector2(Core.RESX / 2, Core.RESY / 2), new Vector2(Core.RESX / 2, Core.RESY / 2), new Vector2(Core.RESX / 2, Core.RESY / 2), new Vector2(Core.RESX / 2, Core.RESY / 2), Vector4.Zero, Vector4.One, 5, 5, 5, 5, 10, 0.1f, Tex.deathbg);
                m_spriteInter.AddSprite(new Vector2(Core.RESX / 2, Core.RESY / 2), new Vector2(Core.RESX / 2, Core.RESY / 2), new Vector2(Core.RESX / 2, Core.RESY / 2), new Vector2(Core.RESX / 2, Core.RESY / 2), Vector4.Zero, Vector4.One, 5, 5, 5, 5, 10, 0.1f, Tex.deathbg);
                m_spriteInter.AddSprite(new Vector2(Core.RESX / 2, Core.RESY / 2), new Vector2(Core.RESX / 2, Core.RESY / 2), new Vector2(Core.RESX / 2, Core.RESY / 2), new Vector2(Core.RESX / 2, Core.RESY / 2), Vector4.One, Vector4.One, 0.65f, 0.65f, 0.65f, 0.65f, 10, 1, "You are dead...");
            }
            #endregion

            m_spriteBatch.End();
            #endregion
            base.Draw(gameTime);
        }
        #endregion

        #region Keyboard stuff
        private Vector2 line(int lineNum)
        {
            return margin + lineNum * lineSpacing;
        }

        private Vector2 lineRight(int lineNum)
        {
            return marginLongest + lineNum * lineSpacing;
        }
        #region draw highscore
        private void drawHighScore()
        {
            m_core.GraphicsDevice.Clear(Color.White);
            for (int i = 0; i < highScoreTexts.Length; ++i)
            {
                m_spriteBatch.DrawString(fnt, highScoreTexts[i], line(i), col, rot, or, scale, none, 0);
            }
            int lineCounter = 2;
            m_spriteBatch.DrawString(fnt, m_highScore.BloodCellsKilled.ToString(), lineRight(lineCounter++), col, rot, or, scale, none, 0);
            m_spriteBatch.DrawString(fnt, m_highScore.EnemiesKilled.ToString(), lineRight(lineCounter++), col, rot, or, scale, none, 0);
            m_spriteBatch.DrawString(fnt, m_highScore.EnemiesHarvested.ToString(), lineRight(lineCounter++), col, rot, or, scale, none, 0);
            m_spriteBatch.DrawString(fnt, m_highScore.CMTraveled.ToString("0.00"), lineRight(lineCounter++), col, rot, or, scale, none, 0);
            m_spriteBatch.DrawString(fnt, m_highScore.TimePlayed.ToString("0.0"), lineRight(lineCounter++), col, rot, or, scale, none, 0);
            m_spriteBatch.DrawString(fnt, m_highScore.MLSlimeFired.ToString(), lineRight(lineCounter++), col, rot, or, scale, none, 0);
            m_spriteBatch.DrawString(fnt, (m_iScore + m_highScore.ComputeScore()).ToString(), lineRight(lineCounter++), col, rot, or, scale, none, 0);
            m_spriteBatch.DrawString(fnt, m_highScore.ComputeGrade().ToString(), lineRight(lineCounter++), col, rot, or, scale, none, 0);

        }
        #endregion
        #region draw key
        private void drawKeys()
        {
            m_core.GraphicsDevice.Clear(Color.White);
            for (int i = 0; i < keyText.Length; ++i)
            {
                m_spriteBatch.DrawString(fnt, keyText[i], line(i), col, rot, or, scale, none, 0);
            }
            int lineCounter = 2;
            m_spriteBatch.DrawString(fnt, "WASD", lineRight(lineCounter++), col, rot, or, scale, none, 0);
            m_spriteBatch.DrawString(fnt, "MOUSE", lineRight(lineCounter++), col, rot, or, scale, none, 0);
            m_spriteBatch.DrawString(fnt, "Space", lineRight(lineCounter++), col, rot, or, scale, none, 0);
            m_spriteBatch.DrawString(fnt, "LMouseBtn", lineRight(lineCounter++), col, rot, or, scale, none, 0);
            m_spriteBatch.DrawString(fnt, "RMouseBtn", lineRight(lineCounter++), col, rot, or, scale, none, 0);
            m_spriteBatch.DrawString(fnt, "F", lineRight(lineCounter++), col, rot, or, scale, none, 0);
            m_spriteBatch.DrawString(fnt, "G", lineRight(lineCounter++), col, rot, or, scale, none, 0);
            m_spriteBatch.DrawString(fnt, "Ctrl-Left", lineRight(lineCounter++), col, rot, or, scale, none, 0);
        }
        #endregion
        #endregion

        #region ETC
        /// <summary>
        /// Enables and disables the game update (not the GraphicsComponent update).
        /// </summary>
        public void StartStopPause()
        {
            m_bPause = !m_bPause;
        }

        #region Player
        /// <summary>
        /// Returns testPlayer
        /// </summary>
        public Player Player
        {
            get { return testPlayer; }
        }
        #endregion

        #region ToggleGodMode
        /// <summary>
        /// Toggles the god mode in testPlayer, so you can see if your effects work.
        /// </summary>
        public void ToggleGodMode()
        {
            m_bGodMode = testPlayer.ToggleGodMode();
        }
        #endregion
        #region Ambient
        /// <summary>
        /// Returns or sets the ambient colour of the image
        /// </summary>
        public float Ambient
        {
            get { return m_fAmbient; }
            set 
            { 
                m_fAmbient = value;
                Eff.postProcessing.Parameters["xAmbient"].SetValue(m_fAmbient);
            }
        }
        #endregion
        #region Score
        public void Score(int iScore)
        {
            m_iKillCount++;
            m_iComboScore += (int)(iScore * (m_entityMan.Player.Slime + 10f) / 10f * m_iKillCount);
            m_iComboClock = COMBOTIME;
        }
        #endregion
        #region Filters
        /// <summary>
        /// Function that sets the mipfilter to all textures on the graphics device.
        /// </summary>
        /// <param name="filter">TextureFilter: Point, Linear or Anisotropic</param>
        public void SetMip(TextureFilter filter)
        {
            Eff.perPixelSpotFX.GraphicsDevice.SamplerStates[0].MipFilter = filter;
            Eff.perPixelSpotFX.GraphicsDevice.SamplerStates[1].MipFilter = filter;
            Eff.perPixelSpotFX.GraphicsDevice.SamplerStates[2].MipFilter = filter;
        }

        /// <summary>
        /// Function that sets the mag and min filter to all textures on the graphics device.
        /// </summary>
        /// <param name="filter"></param>
        public void SetMinMag(TextureFilter filter)
        {
            Eff.perPixelSpotFX.GraphicsDevice.SamplerStates[0].MagFilter = filter;
            Eff.perPixelSpotFX.GraphicsDevice.SamplerStates[0].MinFilter = filter;
            Eff.perPixelSpotFX.GraphicsDevice.SamplerStates[1].MagFilter = filter;
            Eff.perPixelSpotFX.GraphicsDevice.SamplerStates[1].MinFilter = filter;
            Eff.perPixelSpotFX.GraphicsDevice.SamplerStates[2].MagFilter = filter;
            Eff.perPixelSpotFX.GraphicsDevice.SamplerStates[2].MinFilter = filter;
        }

        /// <summary>
        /// Function that sets the texture filters as were specified via the bool options.
        /// </summary>
        public void SetFilters()
        {
            if (m_bUseMagBilinear)
            {
                SetMip(TextureFilter.Linear);
            }
            else if (m_bUseMagNear)
            {
                SetMip(TextureFilter.Point);
            }
            else
            {
                SetMip(TextureFilter.None);
            }

            if (m_bUseBilinear)
            {
                SetMinMag(TextureFilter.Linear);
            }
            else
            {
                SetMinMag(TextureFilter.Point);
            }
        }
        #endregion
        #endregion

        #region Matrices
        /// <summary>
        /// Returns m_mViewProj for Xbox viewport hack and stuff.
        /// </summary>
        public Matrix ViewProjection
        {
            get { return m_mViewProj; }
        }
        public Matrix LightViewProjection
        {
            get { return m_mLightViewProj; }
        }
        public Matrix LightView
        {
            get { return m_mLightView; }
        }

        /// <summary>
        /// Changes the view matrix.
        /// </summary>
        public Matrix ViewMatrix
        {
            get { return m_mView; }
            set { m_mView = value; m_mViewProj = m_mView * m_mProj; }	
        }
        #endregion
        #region Getters
        public ProjectileManager ProjectileManager
        {
            get { return m_projMan; }
        }
        public EntityManager EntityManager
        {
            get { return m_entityMan; }
        }
        public VeinManager VeinManager
        {
            get { return m_veinMan; }
        }
        public ObjectiveManager ObjectiveManager
        {
            get { return m_objMan; }
        }
        public LaserManager LaserPointerManager
        {
            get { return m_pointerMan; }
        }
        public bool GameOver
        {
            get { return m_bDisplayGameOver; }
            set {
                if (!m_bDisplayGameOver)
                {
                    if (value)
                    {
                        m_core.PlayCue("interruption");
                    }
                } 
                m_bDisplayGameOver = value;  
                if (m_bDisplayGameOver)
                {
                    m_bPause = true;
                }
            }
        }
        #endregion

        #region Setters
        public bool UseVertexBuffer
        {
            get { return m_bUseVB; }
            set { m_bUseVB = value; }
        }
        public bool UseAlpha
        {
            get { return m_bUseAlpha; }
            set { m_bUseAlpha = value; }
        }
        public bool UseFrustumCulling
        {
            get { return m_bUseFrustumCulling; }
            set { m_bUseFrustumCulling = value; }
        }
        public bool UseBilinear
        {
            get { return m_bUseBilinear; }
            set { m_bUseBilinear = value; }
        }
        public bool MagFilterBilinear
        {
            get { return m_bUseMagBilinear; }
            set { m_bUseMagBilinear = value; }
        }
        public HighScore HighScore
        {
            get { return m_highScore; }
        }

        public float BombTimer
        {
            get { return m_fBombTimer; }
            set { m_fBombTimer = value; }
        }
        public Vector3 BombPos
        {
            get { return m_vBombPos; }
            set { m_vBombPos = value; }
        }
        #endregion
    }
}
