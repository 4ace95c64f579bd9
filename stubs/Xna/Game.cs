// Stand-in for XNA 3.1, which no registry serves: the game loop, driven frame by frame by the
// commands that Screen reads from standard input.
using System;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace Microsoft.Xna.Framework
{
    public class GameTime
    {
        public GameTime() { }

        public GameTime(TimeSpan totalRealTime, TimeSpan elapsedRealTime, TimeSpan totalGameTime, TimeSpan elapsedGameTime)
        {
            TotalRealTime = totalRealTime;
            ElapsedRealTime = elapsedRealTime;
            TotalGameTime = totalGameTime;
            ElapsedGameTime = elapsedGameTime;
        }

        public TimeSpan TotalRealTime { get; internal set; }
        public TimeSpan ElapsedRealTime { get; internal set; }
        public TimeSpan TotalGameTime { get; internal set; }
        public TimeSpan ElapsedGameTime { get; internal set; }
    }

    public class Game : IDisposable
    {
        /// <summary>One frame of game time: 1/60 s, whatever the machine's speed.</summary>
        public static readonly TimeSpan FrameTime = TimeSpan.FromTicks((TimeSpan.TicksPerSecond + 30) / 60);

        private readonly GameTime m_gameTime = new GameTime();
        private bool m_bExit;
        private int m_iFrame;

        public Game()
        {
            Content = new ContentManager(this);
            IsFixedTimeStep = true;
            TargetElapsedTime = FrameTime;
        }

        public ContentManager Content { get; set; }
        public GraphicsDevice GraphicsDevice { get; internal set; }
        internal GraphicsDeviceManager GraphicsManager { get; set; }
        public bool IsMouseVisible { get; set; }
        public bool IsFixedTimeStep { get; set; }
        public TimeSpan TargetElapsedTime { get; set; }

        /// <summary>Runs the game on the commands read from standard input.</summary>
        public void Run()
        {
            Screen.Reset();
            if (GraphicsManager != null)
                GraphicsManager.CreateDevice();
            Initialize();
            Screen.Run(this, Console.In, Console.Out);
        }

        /// <summary>Runs one frame of 1/60 s: Update, then Draw. Returns false once Exit was called.</summary>
        internal bool Tick()
        {
            if (m_bExit)
                return false;
            m_iFrame++;
            // Each frame advances by exactly FrameTime in both game time and real time, whatever
            // IsFixedTimeStep and TargetElapsedTime hold and however long the frame took. XNA
            // measures the real clock.
            m_gameTime.ElapsedGameTime = FrameTime;
            m_gameTime.ElapsedRealTime = FrameTime;
            m_gameTime.TotalGameTime += FrameTime;
            m_gameTime.TotalRealTime += FrameTime;
            Update(m_gameTime);
            Screen.BeginFrame(m_iFrame, m_gameTime.TotalGameTime);
            Draw(m_gameTime);
            Screen.EndFrame();
            return !m_bExit;
        }

        public void Exit()
        {
            m_bExit = true;
        }

        protected virtual void Initialize()
        {
            LoadContent();
        }

        protected virtual void LoadContent() { }
        protected virtual void UnloadContent() { }
        protected virtual void Update(GameTime gameTime) { }
        protected virtual void Draw(GameTime gameTime) { }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            UnloadContent();
        }
    }

    public class GameComponent : IDisposable
    {
        public GameComponent(Game game)
        {
            Game = game;
            Enabled = true;
        }

        public Game Game { get; private set; }
        public bool Enabled { get; set; }

        public virtual void Initialize() { }
        public virtual void Update(GameTime gameTime) { }

        public void Dispose()
        {
            Dispose(true);
        }

        protected virtual void Dispose(bool disposing) { }
    }

    public class DrawableGameComponent : GameComponent
    {
        public DrawableGameComponent(Game game)
            : base(game)
        {
            Visible = true;
        }

        public GraphicsDevice GraphicsDevice { get { return Game.GraphicsDevice; } }
        public bool Visible { get; set; }

        public override void Initialize()
        {
            LoadContent();
        }

        protected virtual void LoadContent() { }
        protected virtual void UnloadContent() { }
        public virtual void Draw(GameTime gameTime) { }
    }

    public class GraphicsDeviceInformation
    {
        public GraphicsDeviceInformation()
        {
            PresentationParameters = new PresentationParameters();
        }

        public PresentationParameters PresentationParameters { get; set; }
    }

    public class PreparingDeviceSettingsEventArgs : EventArgs
    {
        public PreparingDeviceSettingsEventArgs(GraphicsDeviceInformation information)
        {
            GraphicsDeviceInformation = information;
        }

        public GraphicsDeviceInformation GraphicsDeviceInformation { get; private set; }
    }

    public class GraphicsDeviceManager
    {
        private readonly Game m_game;

        public GraphicsDeviceManager(Game game)
        {
            m_game = game;
            game.GraphicsManager = this;
            PreferredBackBufferWidth = 800;
            PreferredBackBufferHeight = 600;
        }

        public event EventHandler<PreparingDeviceSettingsEventArgs> PreparingDeviceSettings;

        public int PreferredBackBufferWidth { get; set; }
        public int PreferredBackBufferHeight { get; set; }
        public bool PreferMultiSampling { get; set; }
        public bool IsFullScreen { get; set; }
        public bool SynchronizeWithVerticalRetrace { get; set; }
        public GraphicsDevice GraphicsDevice { get { return m_game.GraphicsDevice; } }

        /// <summary>Builds the device from the preferred settings, raising PreparingDeviceSettings first.</summary>
        internal void CreateDevice()
        {
            GraphicsDeviceInformation info = new GraphicsDeviceInformation();
            info.PresentationParameters.BackBufferWidth = PreferredBackBufferWidth;
            info.PresentationParameters.BackBufferHeight = PreferredBackBufferHeight;
            // PreferMultiSampling and SynchronizeWithVerticalRetrace are not passed on to the
            // device here, unlike XNA.
            info.PresentationParameters.IsFullScreen = IsFullScreen;
            if (PreparingDeviceSettings != null)
                PreparingDeviceSettings(this, new PreparingDeviceSettingsEventArgs(info));
            m_game.GraphicsDevice = new GraphicsDevice(info.PresentationParameters);
        }
    }
}
