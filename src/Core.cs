/*
 * Runs the game shell. The constructor asks for a fullscreen 1024x768 back buffer with two-sample
 * antialiasing and builds the five screen objects. LoadContent fills the static fields of Eff,
 * Tex, Fnt, Mod and Snd, starts the music and enters the intro. Each frame, Update and Draw pass
 * control only to the state selected by m_eGameState. Screens switch through ChangeGameState,
 * which initializes the target before making it current. Background music goes through PlayCue,
 * which keeps one cue playing at a time, and Update also pumps the audio engine and counts frames
 * per second.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Net;
using Microsoft.Xna.Framework.Storage;

namespace Inject
{
    /// <summary>
    /// This is the main type for your game
    /// </summary>
    public class Core : Microsoft.Xna.Framework.Game
    {
        /// <summary>
        /// Screen size in pixels; used for the preferred back buffer and by screens such as Credits
        /// to place sprites around the centre point (512, 384).
        /// </summary>
        public static readonly int RESX = 1024;
        public static readonly int RESY = 768;

        /// <summary>
        /// Created in the constructor because the Game base class needs its device manager before
        /// Initialize runs; states reach it through GraphicsMan.
        /// </summary>
        private GraphicsDeviceManager m_graphics;

        //Audio elements
        private AudioEngine m_audioEngine;
        /// <summary>
        /// Bank pair created in LoadContent and kept alive here; PlayCue draws its cues from the
        /// Snd banks instead.
        /// </summary>
        private SoundBank m_soundBank;
        private WaveBank m_waveBank;

        //State of the game
        private GameState m_eGameState;

        //Game States
        GSIntro m_gsIntro;
        /// <summary>
        /// One object per screen, built once and reused; ChangeGameState re-runs Initialize on each
        /// entry instead of creating new objects, so per-visit setup belongs in each state's
        /// Initialize.
        /// </summary>
        GSMenu m_gsMenu;
        GSGame m_gsGame;
        ComingSoon m_gsComingSoon;
        Credits m_gsCredits;

        //FPS
        private int m_iFPS;
        /// <summary>
        /// Frames counted in the current second and the seconds elapsed in it; Update copies the
        /// count into m_iFPS once the timer reaches one second.
        /// </summary>
        private int m_iFPSCounter;
        private float m_fFPSTimer;

        //Music!
        private bool m_bMusic;
        /// <summary>
        /// The cue now playing, or null before the first PlayCue; PlayCue stops it before replacing
        /// it, so only one music cue plays.
        /// </summary>
        private Cue m_cCurrent;

        /// <summary>
        /// Only sets preferences and builds objects; the graphics device does not exist yet, so
        /// anything needing it waits for LoadContent or a state's Initialize.
        /// </summary>
        public Core()
        {
            //Initialize Graphics Card Manger
            m_graphics = new GraphicsDeviceManager(this);
            Content.RootDirectory = "Content";

            //Change Resolution properties
            m_graphics.PreferredBackBufferWidth = RESX;
            m_graphics.PreferredBackBufferHeight = RESY;

            //Antialiasing
            m_graphics.PreferMultiSampling = true;
            // The handler runs while the device is being set up and overrides the multisample
            // values picked from PreferMultiSampling.
            m_graphics.PreparingDeviceSettings += new EventHandler<PreparingDeviceSettingsEventArgs>(graphics_PreparingDeviceSettings);

            m_graphics.IsFullScreen = true;
            // With vertical sync off and IsFixedTimeStep false, Update and Draw run as often as
            // the machine allows and ElapsedGameTime varies per frame, so the FPS counter and
            // every timer must scale by elapsed seconds.
            m_graphics.SynchronizeWithVerticalRetrace = false;
            
            IsFixedTimeStep = false;

            //Initialize gamestates
            m_gsIntro = new GSIntro(this);
            m_gsMenu = new GSMenu(this);
            m_gsGame = new GSGame(this);
            m_gsComingSoon = new ComingSoon(this);
            m_gsCredits = new Credits(this);

            //FPS Init
            m_iFPS = 0;
            m_iFPSCounter = 0;
            m_fFPSTimer = 0;

            // Music starts enabled; when this is false, PlayCue returns at once and leaves any
            // current cue alone.
            m_bMusic = true;
        }

        //Antialiasing (why can I only use 2 samples :(
        private void graphics_PreparingDeviceSettings(object sender, PreparingDeviceSettingsEventArgs e)
        {
            // Two samples at quality 0; these values replace whatever the device manager chose.
            e.GraphicsDeviceInformation.PresentationParameters.MultiSampleQuality = 0;
            e.GraphicsDeviceInformation.PresentationParameters.MultiSampleType = Microsoft.Xna.Framework.Graphics.MultiSampleType.TwoSamples;
        }

        //Basic Initialization
        protected override void Initialize()
        {
            // The base call is what invokes LoadContent, so no asset or state is ready before it
            // returns.
            base.Initialize();
        }

        //Level loading, inside is just hardcoded asset stuff...
        protected override void LoadContent()
        {
            //Generic Shaders
            Eff.perPixelSpotFX = Content.Load<Effect>(@"Shaders\PerPixelLighting");
            // The lighting effect must load before any model below, because RemapModelFX and
            // LoadExtendedModel assign this same instance to every mesh part; the white xDiffuse
            // set here therefore holds for all of them until changed.
            Eff.perPixelSpotFX.Parameters["xDiffuse"].SetValue(new Vector4(1.0f, 1.0f, 1.0f, 1.0f));
            Eff.postProcessing = Content.Load<Effect>(@"Shaders\PostProcess");

            //Generic Textures
            Tex.deathbg = Content.Load<Texture2D>(@"Textures\dead");
            Tex.compassGo = Content.Load<Texture2D>(@"Textures\compass_go");
            Tex.compassStay = Content.Load<Texture2D>(@"Textures\compass_stay");
            Tex.textbg = Content.Load<Texture2D>(@"Textures\textbg");
            Tex.testTexture = Content.Load<Texture>(@"Textures\texVenTest");
            Tex.texCat = Content.Load<Texture>(@"Textures\texture");
            Tex.texLaser = Content.Load<Texture>(@"Textures\texLaser");
            Tex.greenSlime = Content.Load<Texture>(@"Textures\slime_green");
            Tex.redSlime = Content.Load<Texture>(@"Textures\slime_red");
            Tex.blueSlime = Content.Load<Texture>(@"Textures\slime_blue");
            Tex.yellowSlime = Content.Load<Texture>(@"Textures\slime_yellow");
            Tex.pinkLaser = Content.Load<Texture>(@"Textures\pinkLaser");
            Tex.pinkLaserBall = Content.Load<Texture>(@"Textures\pinkLaserBall");
            Tex.signal = Content.Load<Texture2D>(@"Textures\signal");
            Tex.blood = Content.Load<Texture2D>(@"Textures\blood");
            Tex.smartInfo = Content.Load<Texture2D>(@"Textures\smartinfo");
            Tex.harvest = Content.Load<Texture2D>(@"Textures\harvest");
            Tex.slimeBarGnd = Content.Load<Texture2D>(@"Textures\slimeBarGnd");
            Tex.slimeBarBar = Content.Load<Texture2D>(@"Textures\slimeBarBar");
            Tex.hpGnd = Content.Load<Texture2D>(@"Textures\hpGnd");
            Tex.hpBar = Content.Load<Texture2D>(@"Textures\hpBar");
            Tex.blueplating = Content.Load<Texture2D>(@"Textures\blueplating");
            Tex.point = Content.Load<Texture2D>(@"Textures\point");
            Tex.dot = Content.Load<Texture2D>(@"Textures\dot");
            Tex.laserBullet = Content.Load<Texture2D>(@"Textures\laserbullet");
            Tex.pointerLaser = Content.Load<Texture2D>(@"Textures\pointerLaser");
            Tex.redFlesh = Content.Load<Texture>(@"Textures\redFlesh");
            Tex.redFlesh_nrm = Content.Load<Texture>(@"Textures\redFlesh_nrm");
            Tex.redFlesh_occ = Content.Load<Texture>(@"Textures\redFlesh_disp");
            Tex.wetSkin = Content.Load<Texture>(@"Textures\wetSkin");
            Tex.strangeSkin = Content.Load<Texture>(@"Textures\strangeSkin");
            Tex.superSlime = Content.Load<Texture>(@"Textures\superSlime");
            Tex.blueBerry = Content.Load<Texture>(@"Textures\BlueBerry");
            Tex.funkyBlob = Content.Load<Texture>(@"Textures\funkyBlob");
            Tex.immune = Content.Load<Texture>(@"Textures\immune");
            Tex.redCaustics = Content.Load<Texture>(@"Textures\redCaustics");
            Tex.laserBullet3D = Content.Load<Texture3D>(@"Textures\fuzzy");
            Tex.greenLaserBall = Content.Load<Texture>(@"Textures\greenLaserBall");
            Tex.slime1 = Content.Load<Texture>(@"Textures\slime1");
            Tex.slime2 = Content.Load<Texture>(@"Textures\slime2");
            Tex.fuzzyPart1 = Content.Load<Texture>(@"Textures\fuzzypart1");
            Tex.fuzzyPart2 = Content.Load<Texture>(@"Textures\fuzzypart2");
            Tex.tube = Content.Load<Texture>(@"Textures\tube");
            Tex.armed = Content.Load<Texture>(@"Textures\armed");
            Tex.bluelines = Content.Load<Texture>(@"Textures\bluelines");
            Tex.plating = Content.Load<Texture>(@"Textures\plating");

            //Fonts
            Fnt.font = Content.Load<SpriteFont>(@"Fonts\blitzkrieg");
            Fnt.newFont = Content.Load<SpriteFont>(@"Fonts\newfont_red");
            Fnt.newFont = Content.Load<SpriteFont>(@"Fonts\newfont_red");
            Fnt.led = Content.Load<SpriteFont>(@"Fonts\numfont");

            //Generic models
            Mod.cell = LoadExtendedModel(@"Models\thething", @"Models\thething");
            Mod.slime = LoadExtendedModel(@"Models\superslimehigh", @"Models\superslimelow");
            Mod.bloodvessel = LoadExtendedModel(@"Models\bloodvessel", @"Models\bloodcelllow");
            Mod.pointyCell = LoadExtendedModel(@"Models\pointythinghigh", @"Models\pointythinglow");
            Mod.spikedBlobby = LoadExtendedModel(@"Models\spikedBlobbyLow",@"Models\spikedBlobbyLow");
            Mod.tentacle = LoadExtendedModel(@"Models\tentacle", @"Models\tentacle");
            Mod.nomnom = LoadExtendedModel(@"Models\nomnom", @"Models\nomnom");
            Mod.sub = LoadExtendedModel(@"Models\sub", @"Models\sub");
            Mod.valve = LoadExtendedModel(@"Models\valve", @"Models\valve");
            Mod.columnThingy = LoadExtendedModel(@"Models\columnhigh", @"Models\columnlow");
            Mod.veinSlime = LoadExtendedModel(@"Models\veinslimehigh", @"Models\veinslimelow");

            // Models without a low version are loaded directly and still need the shared effect
            // mapped onto their parts.
            Mod.pipe = Content.Load<Model>(@"Models\pipe");
            RemapModelFX(Mod.pipe, Eff.perPixelSpotFX);


            Mod.bombUpper = Content.Load<Model>(@"Models\bombUpper");
            RemapModelFX(Mod.bombUpper, Eff.perPixelSpotFX);
            Mod.bombLower = Content.Load<Model>(@"Models\bombLower");
            RemapModelFX(Mod.bombLower, Eff.perPixelSpotFX);

            Mod.test = Content.Load<Model>(@"Models\the_char");
            RemapModelFX(Mod.test, Eff.perPixelSpotFX);


            //Sound!! 
            m_audioEngine = new AudioEngine(@"Content\Sounds\Inject.xgs");

            //Some Bloody crappy hack
            //Loading the bloody soundbanks causes major slowdown due to eternal clearing I guess..
            m_soundBank = new SoundBank(m_audioEngine, @"Content\Sounds\SB_BGM0.xsb");
            m_waveBank = new WaveBank(m_audioEngine, @"Content\Sounds\WB_BGM0.xwb");
            // Every bank is bound to m_audioEngine, so the engine must exist first. ending_sb and
            // ending_wb open the same files as m_soundBank and m_waveBank, as separate objects.
            Snd.menu_sb = new SoundBank(m_audioEngine, @"Content\Sounds\SB_BGM1.xsb");
            Snd.menu_wb = new WaveBank(m_audioEngine, @"Content\Sounds\WB_BGM1.xwb");
            Snd.ending_sb = new SoundBank(m_audioEngine, @"Content\Sounds\SB_BGM0.xsb");
            Snd.ending_wb = new WaveBank(m_audioEngine, @"Content\Sounds\WB_BGM0.xwb");
            Snd.game_sb = new SoundBank(m_audioEngine, @"Content\Sounds\SB_BGM2.xsb");
            Snd.game_wb = new WaveBank(m_audioEngine, @"Content\Sounds\WB_BGM2.xwb");
            Snd.intro_sb = new SoundBank(m_audioEngine, @"Content\Sounds\SB_BGM3.xsb");
            Snd.intro_wb = new WaveBank(m_audioEngine, @"Content\Sounds\WB_BGM3.xwb");
            Snd.boss_sb = new SoundBank(m_audioEngine, @"Content\Sounds\BOSS01.xsb");
            Snd.boss_wb = new WaveBank(m_audioEngine, @"Content\Sounds\BOSS01.xwb");

            // Short effects are loaded through the content pipeline as SoundEffect, apart from the
            // XACT music cues.
            Snd.beamStart = Content.Load<SoundEffect>(@"Sounds\beam");
            Snd.drain = Content.Load<SoundEffect>(@"Sounds\drink");
            Snd.die = Content.Load<SoundEffect>(@"Sounds\astral_trails");
            Snd.charge = Content.Load<SoundEffect>(@"Sounds\charge");
            Snd.heart = Content.Load<SoundEffect>(@"Sounds\deeper_heartbeat");
            Snd.pling = Content.Load<SoundEffect>(@"Sounds\pling");
            Snd.laserHum = Content.Load<SoundEffect>(@"Sounds\laserHum");
            Snd.beep = Content.Load<SoundEffect>(@"Sounds\beep");
            Snd.laserShot = Content.Load<SoundEffect>(@"Sounds\laserShot");
            Snd.laserShot2 = Content.Load<SoundEffect>(@"Sounds\lasershot1");

            Snd.open = Content.Load<SoundEffect>(@"Sounds\open");


            // These cues are prepared once into Snd fields; PlayCue does not use them and asks the
            // banks for a new cue on each call.
            Snd.interruption = Snd.menu_sb.GetCue("interruption");
            Snd.game = Snd.game_sb.GetCue("pandemonium");
            Snd.intro = Snd.intro_sb.GetCue("menu");
            Snd.ending = Snd.ending_sb.GetCue("victory");
            Snd.boss = Snd.boss_sb.GetCue("boss01");

            // Needs the Snd banks above, since PlayCue reads Snd.intro_sb; music is already
            // playing when the intro state is entered.
            PlayCue("menu");

            //Start with Intro
            ChangeGameState(GameState.Intro);
        }

        /// <summary>
        /// Switches the background music by name: game, menu, ending, boss or interruption, each
        /// mapped to one cue in its Snd bank. The previous cue stops immediately, with no fade,
        /// before the new one is fetched. GetCue returns a new cue on each call, so a track that
        /// was stopped can be started again.
        /// </summary>
        public void PlayCue(string sCue)
        {
            if (!m_bMusic) return;

            if (m_cCurrent != null)
            {
                m_cCurrent.Stop(AudioStopOptions.Immediate);
            }

            
            switch (sCue)
            {
                case "game":
                    m_cCurrent = Snd.game_sb.GetCue("pandemonium");
                    break;
                case "menu":
                    m_cCurrent = Snd.intro_sb.GetCue("menu");
                    break;
                case "ending":
                    m_cCurrent = Snd.ending_sb.GetCue("victory");
                    break;
                case "boss":
                    m_cCurrent = Snd.boss_sb.GetCue("boss01");
                    break;
                case "interruption":
                    m_cCurrent = Snd.menu_sb.GetCue("interruption");
                    break;
            }

            m_cCurrent.Play();
        }

        //Map an model_effect to a lambert. Not needed when using effect files exported from 3dsmax
        private void RemapModelFX(Model mod, Effect eff)
        {
            // Points every mesh part of the model at the same effect instance, so parameters set
            // later on that effect apply to all models remapped to it.
            foreach(ModelMesh mesh in mod.Meshes)
                foreach (ModelMeshPart part in mesh.MeshParts)
                    part.Effect = eff;
        }


        //Just copy-paste for the low poly version...
        private ExtModel LoadExtendedModel(string assetName, string assetNameLow)
        {
            // Loads both detail levels, gives each the shared lighting effect, and records vertex
            // and triangle counts taken only from the first mesh of each.
            ExtModel retModel = new ExtModel();

            retModel.ModelHigh = Content.Load<Model>(assetName);
            RemapModelFX(retModel.ModelHigh, Eff.perPixelSpotFX);
            retModel.ModelLow = Content.Load<Model>(assetNameLow);
            RemapModelFX(retModel.ModelLow, Eff.perPixelSpotFX);

            // Vertex count is buffer bytes over the 32-byte VertexPositionNormalTexture stride, so
            // it assumes that layout; e.g. a 9600-byte buffer gives 300 vertices.
            retModel.NumVerticesHigh = retModel.ModelHigh.Meshes[0].VertexBuffer.SizeInBytes / VertexPositionNormalTexture.SizeInBytes;
            // Triangle count divides index bytes by three indices of 2 or 4 bytes each; a 16-bit
            // buffer of 1200 bytes gives 1200 / 6 = 200 triangles, a 32-bit one of the same size
            // gives 100.
            retModel.PrimitiveCountHigh = retModel.ModelHigh.Meshes[0].IndexBuffer.SizeInBytes / ((retModel.ModelHigh.Meshes[0].IndexBuffer.IndexElementSize == IndexElementSize.SixteenBits ? 2 : 4) * 3);

            retModel.NumVerticesLow = retModel.ModelLow.Meshes[0].VertexBuffer.SizeInBytes / VertexPositionNormalTexture.SizeInBytes;
            retModel.PrimitiveCountLow = retModel.ModelLow.Meshes[0].IndexBuffer.SizeInBytes / ((retModel.ModelLow.Meshes[0].IndexBuffer.IndexElementSize == IndexElementSize.SixteenBits ? 2 : 4) * 3);

            return retModel;
        }

        protected override void UnloadContent()
        {
        }

        //Update the specific gametate based on which current one is active
        protected override void Update(GameTime gameTime)
        {
            // Allows the game to exit
            if (GamePad.GetState(PlayerIndex.One).Buttons.Back == ButtonState.Pressed)
                this.Exit();

            // Together with the pad check above, Escape quits from any state, before that state
            // gets its update.
            if (Keyboard.GetState().IsKeyDown(Keys.Escape))
                this.Exit();

            // Only the current state updates; GameState.Load has no case, so nothing updates while
            // in it. A state that calls ChangeGameState from its Update finishes that update, and
            // the new state runs from the next frame.
            switch (m_eGameState)
            {
                case GameState.Intro:
                    m_gsIntro.Update(gameTime);
                    break;
                case GameState.Menu:
                    m_gsMenu.Update(gameTime);
                    break;
                case GameState.Game:
                    m_gsGame.Update(gameTime);
                    break;
                case GameState.ComingSoon:
                    m_gsComingSoon.Update(gameTime);
                    break;
                case GameState.Credits:
                    m_gsCredits.Update(gameTime);
                    break;
            }

            base.Update(gameTime);
            // XACT needs this call every frame to keep cues playing and their state current.
            m_audioEngine.Update();

            m_iFPSCounter++;
            m_fFPSTimer += (float)gameTime.ElapsedGameTime.TotalSeconds;
            // Once a second of time has built up, the frame count is published and both counters
            // reset. The timer returns to 0 and drops the overshoot, so 60 updates of about 0.0167
            // s read as 60.
            if (m_fFPSTimer >= 1.0f)
            {
                m_fFPSTimer = 0.0f;
                m_iFPS = m_iFPSCounter;
                m_iFPSCounter = 0;
            }

        }

        //Draw the current Thingy
        protected override void Draw(GameTime gameTime)
        {
            // Draws only the current state. Core issues no Clear of its own, so each state clears
            // the screen itself, as Credits does, and Load draws nothing.
            switch (m_eGameState)
            {
                case GameState.Intro:
                    m_gsIntro.Draw(gameTime);
                    break;
                case GameState.Menu:
                    m_gsMenu.Draw(gameTime);
                    break;
                case GameState.Game:
                    m_gsGame.Draw(gameTime);
                    break;
                case GameState.ComingSoon:
                    m_gsComingSoon.Draw(gameTime);
                    break;
                case GameState.Credits:
                    m_gsCredits.Draw(gameTime);
                    break;
                case GameState.Load:
                    break;
            }

                

        }

        //Go To another GameState
        public void ChangeGameState(GameState eState)
        {
            // Initialize runs on the target before it becomes current, so re-entering a screen
            // such as Credits restarts it with a fresh timer. Passing Load only sets the state and
            // initializes nothing.
            switch (eState)
            {
                case GameState.Intro:
                    m_gsIntro.Initialize();
                    break;
                case GameState.Menu:
                    m_gsMenu.Initialize();
                    break;
                case GameState.Game:
                    m_gsGame.Initialize();
                    break;
                case GameState.ComingSoon:
                    m_gsComingSoon.Initialize();
                    break;
                case GameState.Credits:
                    m_gsCredits.Initialize();
                    break;
            }

            m_eGameState = eState;
        }

        //No security, yummi
        public GSIntro Intro
        {
            // These properties hand out the shared state objects and the device manager so that
            // screens can reach each other and the device.
            get { return m_gsIntro; }
        }
        public GSMenu Menu
        {
            get { return m_gsMenu; }
        }
        public GSGame Game
        {
            get { return m_gsGame; }
        }
        public GraphicsDeviceManager GraphicsMan
        {
            get { return m_graphics; }
        }
        public int FPS
        {
            // Frames counted in the last full second; 0 until the first second has passed.
            get { return m_iFPS; }
        }
        public bool MusicActivated
        {
            // Reflects m_bMusic, which nothing in Core changes after the constructor sets it to
            // true.
            get { return m_bMusic; }
        }
    }
}
