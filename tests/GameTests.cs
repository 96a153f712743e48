/*
 * Runs the whole game through Run.Game, given program arguments, a function that sums up the
 * state, and a script of keys and waits. Run.Game records one summary after each script step until
 * the game ends. Menu turns the current level into that summary: the main menu's lines and pointer
 * rows, or which level is playing. Guide.IsTrialMode and LevelChange.gameStartedInTrial are static
 * and shared across tests, so each test that changes them restores them in a finally block.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using TheEngine;
using TheEngine.Pawns;
using TheEngine.Pawns.Worker;
using TheEngine.Tools;
using Xunit;

namespace TheGame.Tests
{
    /// <summary>
    /// The game as a player runs it: Program.Main, the main menu and level changes.
    /// </summary>
    public class GameTests
    {
        /// <summary>
        /// Row of the "&gt;" line in a pointer text, or −1 when there is none.
        /// </summary>
        static int Pointer(Pawn text)
        {
            return Array.IndexOf(((Text)text).DisplayText, ">");
        }

        // The menu's texts and where its pointers are, or which level is playing.
        static string Menu(Engine engine)
        {
            Level level = engine.level;
            // Outside the menu, names "A" or "B" after the PlayerStart names in PaidMenu's levels,
            // "chapter" for any other level that wants a player, and "other" otherwise;
            // GetNamedPawns gives null for an unused name.
            if (level.GetNamedPawns("menuText") == null)
                return level.GetNamedPawns("A") != null ? "A" : level.GetNamedPawns("B") != null ? "B" :
                    level.wantPlayer ? "chapter" : "other";
            // Two pawns share this name: the first one's alpha tells whether the chapter list is
            // shown, and the second holds its pointer.
            List<Pawn> chapters = level.GetNamedPawns("chapters");
            return string.Join("|", ((Text)level.GetNamedPawns("menuText")[0]).DisplayText) + " >" +
                Pointer(level.GetNamedPawns("menuPointer")[0]) + (chapters[0].displayColour.A > 0 ? " chapters >" + Pointer(chapters[1]) : "");
        }

        /// <summary>
        /// Saves two one-pawn levels and a main menu listing them as chapters A and B, and returns
        /// the menu's path for use as a program argument.
        /// </summary>
        static string PaidMenu()
        {
            Engine engine = new Engine();
            LevelObjectContainer a = new LevelObjectContainer(), b = new LevelObjectContainer();
            a.Pawns.Add(new PlayerStart(engine) { name = "A" });
            b.Pawns.Add(new PlayerStart(engine) { name = "B" });
            Run.SaveLevel(a, "test-a.level");
            Run.SaveLevel(b, "test-b.level");
            return Run.SaveLevel(LevelBuilder.MainMenu(engine, "test-a.level", new string[] { "test-a.level", "test-b.level" },
                new string[] { "A", "B" }), "test-menu.level");
        }

        [Theory]
        [InlineData(new string[0], "New Game|Chapter Selection|Quit >0")]
        [InlineData(new string[] { "-trial" }, "New Game|Chapter Selection|Quit >0")]
        [InlineData(new string[] { "chapter1.level" }, "chapter")]
        public void StartsIntoTheMainMenuOrTheLevelGivenAndFadesIn(string[] args, string expected)
        {
            Guide.IsTrialMode = false;
            try
            {
                // Any argument other than "-trial" is a level file name, resolved under the test
                // output's Levels folder.
                if (args.Length > 0 && args[0] != "-trial")
                    args = new string[] { Path.Combine(AppContext.BaseDirectory, "Levels", args[0]) };
                List<string> seen = Run.Game(args, engine => Menu(engine) + " black " + engine.fullBlack, Run.Wait);
                // One wait is enough for the fade-in to leave full black.
                Assert.Equal(new string[] { expected + " black False" }, seen);
            }
            finally
            {
                Guide.IsTrialMode = true;
            }
        }

        [Fact]
        public void TrialMenuMovesItsPointerAndWrapsAndFindsNoMarketplace()
        {
            List<string> seen = null;
            // S and W move like Down and Up. Enter lands on "Buy Now!", whose marketplace call
            // throws in the stub, so the game shows a message box that the stub prints to the
            // console.
            string output = Run.Output(() => seen = Run.Game(new string[0], Menu, Keys.S, Keys.Down, Keys.S, Keys.W, Keys.Up, Keys.Enter));
            // From row 1, S gives 2, Down wraps to 0, S gives 1... rather: S goes to 1, Down to 2,
            // S wraps to 0, W wraps back to 2, Up goes to 1, and Enter leaves the pointer where it
            // is.
            Assert.Equal(new string[] { ">1", ">2", ">0", ">2", ">1", ">1" }, seen.ConvertAll(s => s.Substring(s.IndexOf('>'))));
            Assert.StartsWith("Play Trial Level|Buy Now!|Quit", seen[0]);
            Assert.Contains("No Access to Marketplace", output);
        }

        [Fact]
        public void TrialMenuPlaysTheTrialLevel()
        {
            try
            {
                // Space selects the first row, "Play Trial Level", as Enter would.
                Assert.Equal("chapter", Run.Game(new string[0], Menu, Keys.Space, Run.Wait)[1]);
                Assert.True(LevelChange.gameStartedInTrial);
            }
            finally
            {
                LevelChange.gameStartedInTrial = false;
            }
        }

        [Fact]
        public void QuitFadesToBlackAndEndsTheProgram()
        {
            // W from row 0 wraps to "Quit"; Enter then quits.
            List<string> seen = Run.Game(new string[0], Menu, Keys.W, Keys.Enter, Run.Wait, Run.Wait);
            // the game ended during the first wait, so nothing was seen after it
            Assert.Equal(2, seen.Count);
        }

        [Fact]
        public void PaidMenuSelectsChaptersAndGoesBack()
        {
            Guide.IsTrialMode = false;
            try
            {
                // Sequence: open Chapter Selection, move the chapter pointer with wrapping both
                // ways, leave with Escape, then show that Back does nothing in the main menu,
                // reopen the list with Space and pick chapter B.
                List<string> seen = Run.Game(new string[] { PaidMenu() }, Menu,
                    Keys.Down, Keys.Enter, Keys.Down, Keys.Down, Keys.Up, Keys.Escape, Run.Wait, Keys.Down, Keys.Up, Keys.Back,
                    Keys.Space, Keys.Enter, Run.Wait);
                // Right after Escape the list is still visible; it is gone only after the wait. On
                // reopening, the chapter pointer is still at row 1.
                Assert.Equal(new string[] {
                    "New Game|Chapter Selection|Quit >1",
                    "New Game|Chapter Selection|Quit >1 chapters >0",
                    "New Game|Chapter Selection|Quit >1 chapters >1",
                    "New Game|Chapter Selection|Quit >1 chapters >0",
                    "New Game|Chapter Selection|Quit >1 chapters >1",
                    "New Game|Chapter Selection|Quit >1 chapters >1",
                    "New Game|Chapter Selection|Quit >1",
                    "New Game|Chapter Selection|Quit >2",
                    "New Game|Chapter Selection|Quit >1",
                    "New Game|Chapter Selection|Quit >1",
                    "New Game|Chapter Selection|Quit >1 chapters >1",
                    "New Game|Chapter Selection|Quit >1 chapters >1",
                    "B" }, seen);
            }
            finally
            {
                Guide.IsTrialMode = true;
            }
        }

        [Fact]
        public void PaidMenuNewGameLoadsTheFirstChapter()
        {
            Guide.IsTrialMode = false;
            try
            {
                // Enter on "New Game" loads the first level given to MainMenu, the one with a
                // player start named A.
                Assert.Equal("A", Run.Game(new string[] { PaidMenu() }, Menu, Keys.Enter, Run.Wait)[1]);
            }
            finally
            {
                Guide.IsTrialMode = true;
            }
        }

        [Theory]
        [InlineData(false, "chapter")]
        [InlineData(true, "New Game|Chapter Selection|Quit >0")]
        public void LevelChangeLoadsTheNamedLevelOrInTrialTheMainMenu(bool startedInTrial, string expected)
        {
            Engine engine = new Engine();
            LevelObjectContainer level = new LevelObjectContainer();
            level.Pawns.Add(new TriggerOnLevelStart(engine) { target = "go" });
            level.Pawns.Add(new LevelChange(engine) { name = "go", levelFilename = "chapter1.level" });
            Guide.IsTrialMode = false;
            // When true, LevelChange loads the main menu instead of levelFilename.
            LevelChange.gameStartedInTrial = startedInTrial;
            try
            {
                // The level triggers its own change on start, so one wait shows where it led.
                List<string> seen = Run.Game(new string[] { Run.SaveLevel(level, "test-change.level") }, Menu, Run.Wait);
                Assert.Equal(expected, seen[0]);
            }
            finally
            {
                Guide.IsTrialMode = true;
                LevelChange.gameStartedInTrial = false;
            }
        }
    
        [Fact]
        public void TheFirstChapterIsWalkedToItsEndAndGoesBackToTheMainMenu()
        {
            Engine engine = Run.NewEngine();
            string changedTo = null;
            // Records the name of the level asked for, in place of loading it.
            engine.ChangeLevelEvent += name => changedTo = name;
            engine.LoadLevel(Path.Combine(AppContext.BaseDirectory, "Levels", "chapter1.level"));
            engine.StartLevel(true);
            engine.FadeIn();
            // Holds D for the whole run; the state is static, so the finally below clears it for
            // other tests.
            Keyboard.SetState(new KeyboardState(Keys.D));
            try
            {
                Run.Frames(engine, 480);
            }
            finally
            {
                Keyboard.SetState(new KeyboardState());
            }
            Assert.Equal("mainmenu.level", changedTo);
            // Exactly one of the chapter's lights has the player start inside its radius.
            Assert.Single(engine.level.Lights.FindAll(l => Vector2.Distance(l.position, engine.level.playerStart) < l.light.radius));
        }
    }
}
