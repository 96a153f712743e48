using System;
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using TheEngine;

namespace TheGame
{
    /// <summary>
    /// This is the main type for your game
    /// </summary>
    public class TheGame : Microsoft.Xna.Framework.Game
    {
        public const string defaultLevelPath = "Levels\\";
        public const string defaultLevel = "mainmenu.level";

        public string levelFileArgument = null;

        GraphicsDeviceManager graphics;

        TheEngine.Engine engine;
        
        bool loadedLevel = false;

        string changeToLevelFile = null;

        float defaultCameraScale = 1.0f;

        TheEngine.Camera camera;

        double levelStartDelay = -1;

        public TheGame()
        {
            Components.Add(new Microsoft.Xna.Framework.GamerServices.GamerServicesComponent(this));
            graphics = new GraphicsDeviceManager(this);

            DisplayMode dm = GraphicsAdapter.DefaultAdapter.CurrentDisplayMode;
            if (dm.Width == 1920 &&
                GraphicsAdapter.DefaultAdapter.CurrentDisplayMode.Height == 1080)
            {
                graphics.PreferredBackBufferWidth = 1920;
                graphics.PreferredBackBufferHeight = 1080;
                defaultCameraScale = 1.5f;
            }
            else
            {
                graphics.PreferredBackBufferWidth = 1280;
                graphics.PreferredBackBufferHeight = 720;
                defaultCameraScale = 1.0f;
            }

            graphics.PreferMultiSampling = true;
            graphics.PreparingDeviceSettings += new EventHandler<PreparingDeviceSettingsEventArgs>(graphics_PreparingDeviceSettings);
            
            Content.RootDirectory = "Content";
        }

        void graphics_PreparingDeviceSettings(object sender, PreparingDeviceSettingsEventArgs e)
        {
            PresentationParameters pp = e.GraphicsDeviceInformation.PresentationParameters;
            pp.MultiSampleQuality = 0;
            pp.MultiSampleType = MultiSampleType.FourSamples;
        }

        /// <summary>
        /// Allows the game to perform any initialization it needs to before starting to run.
        /// This is where it can query for any required services and load any non-graphic
        /// related content.  Calling base.Initialize will enumerate through any components
        /// and initialize them as well.
        /// </summary>
        protected override void Initialize()
        {
            engine = new Engine();
            engine.ChangeLevelEvent += engine_ChangeLevelEvent;
            engine.ExitGameEvent += new TheEngine.Engine.ExitGameDelegate(engine_ExitGameEvent);

            if (levelFileArgument == null)
            {
                changeToLevelFile = Path.Combine(Microsoft.Xna.Framework.Storage.StorageContainer.TitleLocation, defaultLevelPath + defaultLevel);
            }
            else
            {
                changeToLevelFile = levelFileArgument;
            }

            base.Initialize();
        }

        void engine_ExitGameEvent()
        {
            Exit();
        }

        /// <summary>
        /// LoadContent will be called once per game and is the place to load
        /// all of your content.
        /// </summary>
        protected override void LoadContent()
        {
            engine.LoadContent(GraphicsDevice, Services);

            camera = new TheEngine.Camera(GraphicsDevice.Viewport);
            camera.Scale = defaultCameraScale;

            base.LoadContent();
        }

        /// <summary>
        /// UnloadContent will be called once per game and is the place to unload
        /// all content.
        /// </summary>
        protected override void UnloadContent()
        {
            engine.UnloadContent();
            base.UnloadContent();
        }
        
        void engine_ChangeLevelEvent(string levelName)
        {
            changeToLevelFile = Path.Combine(Microsoft.Xna.Framework.Storage.StorageContainer.TitleLocation, defaultLevelPath + levelName);
        }

        void LevelTransitionHandling()
        {
            if (changeToLevelFile != null)
            {
                if (loadedLevel == true)
                {
                    engine.StopLevel();
                    engine.ClearPlayer();
                    engine.UnloadLevel();

                    loadedLevel = false;

                    levelStartDelay = 0.5f;
                }

                if (loadedLevel == false)
                {
                    engine.LoadLevel(changeToLevelFile);
                    engine.StartLevel(true);
                    loadedLevel = true;
                    changeToLevelFile = null;

                    engine.FadeIn();

                    if (engine.level.thirtyFramesPerSecond == true)
                    {
                        TargetElapsedTime = TimeSpan.FromSeconds(1.0 / 30.0);
                    }
                    else
                    {
                        TargetElapsedTime = TimeSpan.FromSeconds(1.0 / 60.0);
                    }
                }

                engine.Cleanup();
                GC.Collect();
                ResetElapsedTime();
            }
        }

        /// <summary>
        /// Allows the game to run logic such as updating the world,
        /// checking for collisions, gathering input, and playing audio.
        /// </summary>
        /// <param name="gameTime">Provides a snapshot of timing values.</param>
        protected override void Update(GameTime gameTime)
        {
            LevelTransitionHandling();
            engine.externalPaused = !IsActive;

            if (loadedLevel == true)
            {
                if (levelStartDelay > 0)
                {
                    levelStartDelay -= gameTime.ElapsedGameTime.TotalSeconds;
                }
                else
                {
                    engine.Update(gameTime.ElapsedGameTime.TotalSeconds);
                }
            }

            base.Update(gameTime);
        }

        /// <summary>
        /// This is called when the game should draw itself.
        /// </summary>
        /// <param name="gameTime">Provides a snapshot of timing values.</param>
        protected override void Draw(GameTime gameTime)
        {
            if (Window.AllowUserResizing == true)
            {
                camera.SetViewport(GraphicsDevice.Viewport);
            }

            if (loadedLevel == true && levelStartDelay < 0)
            {
                engine.Draw(GraphicsDevice, camera);
            }
            else
            {
                GraphicsDevice.Clear(Color.Black);
            }
            
            base.Draw(gameTime);
        }

        
    }
    
    #if WINDOWS || XBOX
    static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        static void Main(string[] args)
        {
            using (TheGame game = new TheGame())
            {
                if (args.Length > 0)
                {
                    if (args[0] != "-trial")//use the -trial parameter to force the level loading to the mainmenu.level
                    {
                        game.levelFileArgument = args[0];
                    }
                }
                game.Run();
            }
        }
    }
    #endif
}
