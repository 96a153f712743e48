/*
 * Builds the game's shipped levels in code and writes each one as a binary level file, using the
 * engine's own level Save. Main writes the main menu, which lists chapter1.level, and chapter 1,
 * which exits back to mainmenu.level, into one folder. Pawns find each other through name strings
 * such as target, alphaModifyTarget and the menu's fields, so every name given here must match
 * another pawn or geometry in the same level. The Geometry, Light and Text helpers are also used
 * by tests to build small levels.
 */
using System.IO;
using FarseerGames.FarseerPhysics.Collisions;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using TheEngine.Pawns;
using TheEngine.Pawns.Worker;

namespace TheEngine.Tools
{
    /// <summary>
    /// Writes the levels that ship with the game, with the engine's own Save code:
    /// dotnet run --project tools/LevelBuilder -- [levels folder]
    /// </summary>
    public static class LevelBuilder
    {
        /// <summary>
        /// A relative path, resolved against the working directory the tool is run from.
        /// </summary>
        public const string DefaultFolder = "002_TheGame/src/Dark/TheGame/TheGame/Levels";
        public const string MenuFont = "fonts/menu";

        static void Main(string[] args)
        {
            // The first argument, when given, replaces the default folder.
            string folder = args.Length > 0 ? args[0] : DefaultFolder;
            Engine engine = new Engine();
            // The trial level and the one chapter both point at chapter1.level, which is written
            // next, so the names must stay in step.
            Save(MainMenu(engine, "chapter1.level", new string[] { "chapter1.level" }, new string[] { "Chapter 1" }),
                Path.Combine(folder, "mainmenu.level"));
            Save(Chapter1(engine), Path.Combine(folder, "chapter1.level"));
        }

        public static void Save(LevelObjectContainer level, string file)
        {
            // File.Create replaces any existing file, and disposing the writer closes it.
            using (BinaryWriter writer = new BinaryWriter(File.Create(file)))
            {
                // The header carries the same format number the body is written with.
                writer.Write(LevelObjectContainer.CurrentLevelFormat);
                level.Save(writer, LevelObjectContainer.CurrentLevelFormat);
            }
        }

        /// <summary>
        /// The menu and its pointer on the left; the chapter list, shown on "Chapter Selection", on the right.
        /// </summary>
        public static LevelObjectContainer MainMenu(Engine engine, string trialLevel, string[] chapterLevels, string[] chapterNames)
        {
            LevelObjectContainer level = new LevelObjectContainer();
            // Fires the menu pawn named "menu" as soon as the level starts.
            level.Pawns.Add(new TriggerOnLevelStart(engine) { target = "menu" });
            // Each string field names a pawn added below: the menu text, its pointer, the chapter
            // pawns and the two fades.
            level.Pawns.Add(new MainMenu(engine)
            {
                name = "menu",
                mainMenuText = "menuText",
                mainMenuPointer = "menuPointer",
                chapterSelectPointer = "chapters",
                goToChapterSelect = "toChapters",
                returnFromChapterSelect = "fromChapters",
                chapterTargetLevelNames = chapterLevels,
                trialLevelName = trialLevel
            });
            level.Pawns.Add(Text(engine, null, new Vector2(0, 250), true, "TheGame"));
            // Three lines at x -300, with the ">" pointer 50 to their left at -350.
            level.Pawns.Add(Text(engine, "menuText", new Vector2(-300, 50), false, "New Game", "Chapter Selection", "Quit"));
            level.Pawns.Add(Text(engine, "menuPointer", new Vector2(-350, 50), false, ">"));
            // the pointer comes last of the two named "chapters": the menu takes it as its chapter pointer
            level.Pawns.Add(Text(engine, "chapters", new Vector2(250, 50), false, chapterNames));
            level.Pawns.Add(Text(engine, "chapters", new Vector2(200, 50), false, ">"));
            // Makes both "chapters" pawns start hidden; toChapters fades them from 0 to 1 in 0.3
            // seconds and fromChapters fades them back.
            level.Pawns.Add(new StartTransparent(engine) { alphaModifyTarget = "chapters" });
            level.Pawns.Add(new FadeAlpha(engine) { name = "toChapters", alphaModifyTarget = "chapters", fadeTime = 0.3f, fromAlpha = 0, toAlpha = 1 });
            level.Pawns.Add(new FadeAlpha(engine) { name = "fromChapters", alphaModifyTarget = "chapters", fadeTime = 0.3f, fromAlpha = 1, toAlpha = 0 });
            level.Pawns.Add(new BlockPauseButton(engine));
            return level;
        }

        /// <summary>
        /// Ground to walk on under a light, an end sensor that goes back to the main menu, below all
        /// a sensor that brings back a player who fell off, and its song.
        /// </summary>
        public static LevelObjectContainer Chapter1(Engine engine)
        {
            LevelObjectContainer level = new LevelObjectContainer();
            // Ground from x -600 to 2400 with its top at y 0, where the player starts 100 above x
            // 0.
            level.Geometries.Add(Geometry(engine, -600, -100, 2400, 0));
            // A 100-wide sensor standing on the ground at x 1800 to 1900; touching it fires
            // "exit", which loads the main menu.
            LevelGeometry end = Geometry(engine, 1800, 0, 1900, 300);
            end.isSensor = true;
            end.target = "exit";
            level.Geometries.Add(end);
            // A wide sensor from y -2500 to -1500, far below the ground, that fires "respawn" to
            // send a falling player back to (0, 100).
            LevelGeometry fall = Geometry(engine, -5000, -2500, 8000, -1500);
            fall.isSensor = true;
            fall.target = "respawn";
            level.Geometries.Add(fall);
            level.Lights.Add(Light(new Vector2(0, 400), 900));
            // Placed over the end sensor at x 1850, so the second light the on-screen hint names
            // marks the exit.
            level.Lights.Add(Light(new Vector2(1850, 400), 600));
            level.Pawns.Add(new PlayerStart(engine) { initialPosition = new Vector2(0, 100) });
            level.Pawns.Add(new TeleportPlayer(engine) { name = "respawn", initialPosition = new Vector2(0, 100) });
            level.Pawns.Add(new LevelChange(engine) { name = "exit", levelFilename = "mainmenu.level" });
            level.Pawns.Add(new LevelMusic(engine) { musicName = "chapter1" });
            level.Pawns.Add(Text(engine, null, new Vector2(0, 300), true, "A and D walk, Space jumps: find the second light"));
            return level;
        }

        /// <summary>
        /// A static box, its outline clockwise with y up.
        /// </summary>
        public static LevelGeometry Geometry(Engine engine, float left, float bottom, float right, float top)
        {
            LevelGeometry geometry = new LevelGeometry(engine);
            // Example: left -500, bottom -100, right 500, top 0 gives (-500,-100), (-500,0),
            // (500,0), (500,-100): up the left side, across the top and down the right, which is
            // clockwise with y up.
            geometry.outline = new Vertices(new Vector2[] {
                new Vector2(left, bottom), new Vector2(left, top), new Vector2(right, top), new Vector2(right, bottom) });
            return geometry;
        }

        public static LevelLight Light(Vector2 position, float radius)
        {
            LevelLight light = new LevelLight();
            light.position = position;
            light.light.colour = Color.White;
            light.light.radius = radius;
            // Every light gets a source radius of 10 and casts shadows; only position and radius
            // vary.
            light.light.sourceRadius = 10;
            light.light.castShadows = true;
            return light;
        }

        internal static Text Text(Engine engine, string name, Vector2 position, bool center, params string[] lines)
        {
            // Every text uses the menu font with a line height of 48, one entry of text per line
            // given.
            return new Text(engine) { name = name, initialPosition = position, center = center, text = lines, fontResource = MenuFont, displayLineHeight = 48 };
        }
    }
}
