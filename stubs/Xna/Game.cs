// Stand-in for the Microsoft XNA Framework 3.1 (Game): a real fixed-step loop with no window; see README.md.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace Microsoft.Xna.Framework
{
    public class GameTime
    {
        public GameTime(TimeSpan totalGameTime, TimeSpan elapsedGameTime)
        {
            TotalGameTime = totalGameTime;
            ElapsedGameTime = elapsedGameTime;
        }

        public TimeSpan TotalGameTime { get; private set; }
        public TimeSpan ElapsedGameTime { get; private set; }
    }

    public class GameComponent
    {
        public GameComponent(Game game) { Game = game; }

        public Game Game { get; private set; }

        public virtual void Initialize() { }
        public virtual void Update(GameTime gameTime) { }
    }

    /// <summary>
    /// A component added after Initialize is never initialized here; in XNA, the game initializes
    /// components that are added while it is running.
    /// </summary>
    public class GameComponentCollection : List<GameComponent> { }

    // No service is asked for: the content managers find their files by themselves.
    public class GameServiceContainer : IServiceProvider
    {
        public object GetService(Type type) { return null; }
    }

    public class GameWindow
    {
        public bool AllowUserResizing { get; set; }
    }

    public class Game : IDisposable
    {
        // For the tests: called after each frame, which then does not wait for the clock nor read the terminal.
        internal static Action<Game> TestFrame;

        internal GraphicsDeviceManager graphicsDeviceManager;
        bool exiting;
        bool resetElapsedTime;

        public Game()
        {
            Components = new GameComponentCollection();
            Services = new GameServiceContainer();
            Content = new ContentManager(Services);
            Window = new GameWindow();
            TargetElapsedTime = TimeSpan.FromSeconds(1.0 / 60.0);
        }

        public GameComponentCollection Components { get; private set; }
        public GameServiceContainer Services { get; private set; }
        public ContentManager Content { get; set; }
        public GameWindow Window { get; private set; }
        public TimeSpan TargetElapsedTime { get; set; }

        /// <summary>
        /// Always true here; in XNA it is false while the window lacks focus.
        /// </summary>
        public bool IsActive { get { return true; } }

        public GraphicsDevice GraphicsDevice
        {
            get { return graphicsDeviceManager == null ? null : graphicsDeviceManager.GraphicsDevice; }
        }

        public void ResetElapsedTime() { resetElapsedTime = true; }

        public void Exit() { exiting = true; }

        public void Run()
        {
            if (graphicsDeviceManager != null)
                graphicsDeviceManager.CreateDevice();
            Initialize();
            Stopwatch clock = Stopwatch.StartNew();
            TimeSpan total = TimeSpan.Zero, nextFrame = TimeSpan.Zero;
            while (!exiting)
            {
                if (TestFrame == null)
                    Keyboard.PollConsole();
                total += TargetElapsedTime;
                GameTime gameTime = new GameTime(total, TargetElapsedTime);
                Update(gameTime);
                if (!exiting)
                    Draw(gameTime);
                if (TestFrame != null)
                {
                    TestFrame(this);
                    continue;
                }

                // Each pass runs exactly one Update and one Draw, whereas XNA's fixed step runs
                // several Updates before one Draw to catch up. Here a late frame only makes wait
                // zero or less, so the following passes run without sleeping until nextFrame gets
                // ahead of the clock again. At 60 per second, a 50 ms frame sends the next two
                // passes straight after it.
                nextFrame += TargetElapsedTime;
                if (resetElapsedTime)
                {
                    nextFrame = clock.Elapsed;
                    resetElapsedTime = false;
                }
                TimeSpan wait = nextFrame - clock.Elapsed;
                if (wait > TimeSpan.Zero)
                    Thread.Sleep(wait);
            }
            UnloadContent();
        }

        protected virtual void Initialize()
        {
            foreach (GameComponent component in Components.ToArray())
                component.Initialize();
            if (GraphicsDevice != null)
                LoadContent();
        }

        protected virtual void LoadContent() { }
        protected virtual void UnloadContent() { }

        protected virtual void Update(GameTime gameTime)
        {
            foreach (GameComponent component in Components.ToArray())
                component.Update(gameTime);
        }

        protected virtual void Draw(GameTime gameTime) { }

        public void Dispose() { }
    }

    public class GraphicsDeviceInformation
    {
        public PresentationParameters PresentationParameters { get; set; }
    }

    public class PreparingDeviceSettingsEventArgs : EventArgs
    {
        public PreparingDeviceSettingsEventArgs(GraphicsDeviceInformation graphicsDeviceInformation)
        {
            GraphicsDeviceInformation = graphicsDeviceInformation;
        }

        public GraphicsDeviceInformation GraphicsDeviceInformation { get; private set; }
    }

    public class GraphicsDeviceManager
    {
        public GraphicsDeviceManager(Game game)
        {
            game.graphicsDeviceManager = this;
            PreferredBackBufferWidth = 800;
            PreferredBackBufferHeight = 600;
        }

        public int PreferredBackBufferWidth { get; set; }
        public int PreferredBackBufferHeight { get; set; }
        public bool PreferMultiSampling { get; set; }
        public GraphicsDevice GraphicsDevice { get; private set; }

        public event EventHandler<PreparingDeviceSettingsEventArgs> PreparingDeviceSettings;

        internal void CreateDevice()
        {
            GraphicsDeviceInformation information = new GraphicsDeviceInformation();
            information.PresentationParameters = new PresentationParameters();
            information.PresentationParameters.BackBufferWidth = PreferredBackBufferWidth;
            information.PresentationParameters.BackBufferHeight = PreferredBackBufferHeight;
            if (PreparingDeviceSettings != null)
                PreparingDeviceSettings(this, new PreparingDeviceSettingsEventArgs(information));
            GraphicsDevice = new GraphicsDevice(GraphicsAdapter.DefaultAdapter, DeviceType.Hardware, IntPtr.Zero,
                information.PresentationParameters);
            Console.WriteLine("Window " + PreferredBackBufferWidth + "x" + PreferredBackBufferHeight +
                " opened; the XNA stand-in draws nothing.");
        }
    }
}
