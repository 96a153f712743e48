using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Storage;
using TheEngine;
using TheEngine.Pawns.Worker;
using TheEngine.Tools;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace TheGame.Tests
{
    /// <summary>
    /// Runs the game as a player does, and engines on levels of the tests' own.
    /// </summary>
    static class Run
    {
        /// <summary>
        /// Pressing Wait holds no key, and the step lasts framesOfWait frames instead of
        /// framesAfterKey.
        /// </summary>
        public const Keys Wait = Keys.None;
        const int framesAfterKey = 4;
        const int framesOfWait = 120;

        /// <summary>
        /// Program.Main with args, pressing each key in turn (Wait: two seconds of nothing) and recording
        /// what observe says after each; the game is told to exit after the last, unless it did.
        /// </summary>
        public static List<string> Game(string[] args, Func<Engine, string> observe, params Keys[] keys)
        {
            List<string> seen = new List<string>();
            int step = 0, frame = 0;
            // The hook is static and runs inside the game's own frames, so the finally below must
            // clear it or a later game would still drive these keys.
            Microsoft.Xna.Framework.Game.TestFrame = game =>
            {
                Engine engine = EngineOf(game);
                // Keys are released at the start of every frame, so each key set below is held for
                // exactly one frame.
                Keyboard.SetState(new KeyboardState());
                // The threshold follows the key just pressed. Before the first key, step is 0 and
                // the wait is framesAfterKey. Example: after Wait, 120 frames pass before observe
                // runs, about two seconds at 60 frames a second.
                if (++frame < (step > 0 && keys[step - 1] == Wait ? framesOfWait : framesAfterKey))
                    return;
                // Nothing is recorded before the first key, so seen gets one entry per key, or
                // fewer if the game exits on its own.
                if (step > 0)
                    seen.Add(observe(engine));
                // After the last key is observed the game is asked to exit, so Main returns and
                // the invoke below ends.
                if (step == keys.Length)
                    game.Exit();
                else
                    Keyboard.SetState(new KeyboardState(keys[step++]));
                frame = 0;
            };
            try
            {
                // This runs the game's Main on this thread and returns only when the game loop
                // ends.
                typeof(global::TheGame.TheGame).Assembly.EntryPoint.Invoke(null, new object[] { args });
            }
            finally
            {
                // Keyboard state is static too, so it is cleared here even when Main throws.
                Microsoft.Xna.Framework.Game.TestFrame = null;
                Keyboard.SetState(new KeyboardState());
            }
            return seen;
        }

        public static Engine EngineOf(Microsoft.Xna.Framework.Game game)
        {
            // The name must match TheGame's private field. If it is renamed, GetField returns null
            // and GetValue throws.
            FieldInfo field = typeof(global::TheGame.TheGame).GetField("engine", BindingFlags.Instance | BindingFlags.NonPublic);
            return (Engine)field.GetValue(game);
        }

        /// <summary>
        /// Saves a level to the game's Levels folder, where level changes look for it.
        /// </summary>
        public static string SaveLevel(LevelObjectContainer level, string name)
        {
            // Level changes look for levels in this folder.
            string file = Path.Combine(StorageContainer.TitleLocation, "Levels", name);
            LevelBuilder.Save(level, file);
            return file;
        }

        static GraphicsDevice Device()
        {
            // This is the 1280x720 screen that Draw promises.
            PresentationParameters pp = new PresentationParameters { BackBufferWidth = 1280, BackBufferHeight = 720 };
            return new GraphicsDevice(GraphicsAdapter.DefaultAdapter, DeviceType.Hardware, IntPtr.Zero, pp);
        }

        /// <summary>
        /// An engine with its content loaded, as the game makes it.
        /// </summary>
        public static Engine NewEngine()
        {
            Engine engine = new Engine();
            engine.LoadContent(Device(), new GameServiceContainer());
            // This clears any key an earlier test left held.
            Keyboard.SetState(new KeyboardState());
            return engine;
        }

        /// <summary>
        /// Saves the level, loads it into the engine and starts it.
        /// </summary>
        public static Engine Level(LevelObjectContainer level)
        {
            Engine engine = NewEngine();
            // Every call overwrites the same test.level file.
            engine.LoadLevel(SaveLevel(level, "test.level"));
            engine.StartLevel(true);
            engine.FadeIn();
            return engine;
        }

        /// <summary>
        /// A pawn that prints its message, by default its name, when it is triggered.
        /// </summary>
        public static DebugOutput Print(string name, string message = null)
        {
            // The throwaway Engine only constructs the pawn; message falls back to name.
            return new DebugOutput(new Engine()) { name = name, message = message ?? name };
        }

        /// <summary>
        /// What the action printed to the console.
        /// </summary>
        public static string Output(Action action)
        {
            TextWriter console = Console.Out;
            StringWriter output = new StringWriter();
            Console.SetOut(output);
            try
            {
                action();
            }
            finally
            {
                // The console is restored even if the action throws, so later output is not
                // captured into this writer.
                Console.SetOut(console);
            }
            return output.ToString();
        }

        /// <summary>
        /// Draws a frame of the engine's level on a 1280x720 screen; returns the sprites and texts drawn.
        /// </summary>
        public static List<DrawnSprite> Draw(Engine engine)
        {
            GraphicsDevice device = Device();
            engine.Draw(device, new Camera(device.Viewport));
            // The list is copied so that later draws do not change what this call returned.
            return new List<DrawnSprite>(SpriteBatch.Drawn);
        }

        /// <summary>
        /// A private field, for what only its owner holds.
        /// </summary>
        public static T Field<T>(object owner, string name)
        {
            // Only fields declared on the owner's own type are found, not private ones of a base
            // class; a missing field throws.
            return (T)owner.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(owner);
        }

        public static void Frames(Engine engine, int frames)
        {
            // A fixed step of 1/60 s, so 60 frames are one simulated second whatever the real
            // time.
            for (int i = 0; i < frames; i++)
                engine.Update(1.0 / 60.0);
        }
    }
}
