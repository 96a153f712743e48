/*
 * Runs a text-based main menu from keyboard or gamepad input once it has been triggered. Link
 * finds the Text pawns that show the item labels and the pointer columns, SetupResources sizes the
 * pointer arrays, and Initialize resets the selection and leaves the menu inactive. After Trigger,
 * each Update swaps between trial and normal labels when needed. It then detects inputs newly
 * pressed since the previous frame and calls OptionUp, OptionDown, OptionSelect or OptionReturn.
 * Those methods move the selection, fire named targets and start level changes or quitting. While
 * inChapterMenu is set, the pointer moves over the chapter entries instead of the main items.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Content;
using FarseerGames.FarseerPhysics.Dynamics;
using FarseerGames.FarseerPhysics.Factories;
using FarseerGames.FarseerPhysics.Mathematics;
using System.Xml.Serialization;
using System.IO;

namespace TheEngine.Pawns.Worker
{
    // Runs the menu
    // It is supposed to be a World Item (ie. static between levels, and saved and not spawnable)

    public class MainMenu : Pawn
    {
        #region Properties
        /// <summary>
        /// Name of the pawns fired with TriggerAll whenever the highlighted entry moves, and when a
        /// trial-state change resets the selection.
        /// </summary>
        [PawnProperty]
        public string onItemChangeTarget = null;

        /// <summary>
        /// Fired when the menu enters the chapter list; returnFromChapterSelect is fired when it
        /// leaves that list.
        /// </summary>
        [PawnProperty]
        public string goToChapterSelect = null;

        [PawnProperty]
        public string returnFromChapterSelect = null;

        /// <summary>
        /// Level names in chapter order. Entry 0 is the level that New Game starts outside trial
        /// mode, and the array length sets chapterCount.
        /// </summary>
        [PawnProperty]
        public string[] chapterTargetLevelNames = null;

        /// <summary>
        /// Level started by New Game in trial mode; if it is null or empty, selecting New Game in
        /// trial mode does nothing.
        /// </summary>
        [PawnProperty]
        public string trialLevelName = null;

        /// <summary>
        /// Name of the Text pawn that shows the item labels. Link stores the last matching Text
        /// pawn in mainMenuTextPawn.
        /// </summary>
        [PawnProperty]
        public string mainMenuText = null;
        Text mainMenuTextPawn = null;

        /// <summary>
        /// Name of the Text pawn whose lines show '&gt;' beside the selected item.
        /// mainMenuPointerText holds one entry per item, and every entry except the selected one is
        /// null.
        /// </summary>
        [PawnProperty]
        public string mainMenuPointer = null;
        Text mainMenuPointerPawn = null;
        string[] mainMenuPointerText = null;

        /// <summary>
        /// Works the same way as mainMenuPointer, but with one line for each chapter.
        /// </summary>
        [PawnProperty]
        public string chapterSelectPointer = null;
        Text chapterSelectPointerPawn = null;
        string[] chapterSelectPointerText = null;

        /// <summary>
        /// Number of chapter entries. It is at least 1 even when there are no level names, so the
        /// pointer array and the wraparound always have a slot.
        /// </summary>
        int chapterCount = 1;

        /// <summary>
        /// The order matches the label arrays below and the pointer lines. Last only counts the
        /// items; it sizes mainMenuPointerText and marks the point where OptionDown wraps.
        /// </summary>
        private enum MenuItem
        {
            NewGame, ChapterSelectOrBuy, Quit, 
            Last
        };

        /// <summary>
        /// Records which label set was last applied, so that Update rewrites the labels only when
        /// Guide.IsTrialMode differs from it.
        /// </summary>
        bool menuHasTrialText = false;
        static string[] defaultMainMenuStrings = { "New Game", "Chapter Selection", "Quit" };
        static string[] trialMainMenuStrings = { "Play Trial Level", "Buy Now!", "Quit" };
        #endregion

        #region Control
        MenuItem menuSelection = MenuItem.NewGame;
        int chapterSelection = 0;
        bool inChapterMenu = false;

        /// <summary>
        /// Indexes of the pointer entries that currently hold '&gt;', so UpdateControlText can
        /// clear the old entry before setting the new one.
        /// </summary>
        int _lastMenuTextSet = 0;
        int _lastChapterTextSet = 0;
        #endregion

        #region Initialization

        public MainMenu(Engine engine)
            : base(engine)
        {
        }

        /// <summary>
        /// For each name, keeps the last Text pawn among the pawns returned and skips pawns of any
        /// other type. A null result leaves the field unchanged.
        /// </summary>
        public override void Link(Level level)
        {
            base.Link(level);

            List<Pawn> pawns = level.GetNamedPawns(mainMenuText);
            if (pawns != null)
            {
                foreach (Pawn pawn in pawns)
                {
                    if (pawn is Text)
                        mainMenuTextPawn = (Text)pawn;
                }
            }

            pawns = level.GetNamedPawns(mainMenuPointer);
            if (pawns != null)
            {
                foreach (Pawn pawn in pawns)
                {
                    if (pawn is Text)
                        mainMenuPointerPawn = (Text)pawn;
                }
            }

            pawns = level.GetNamedPawns(chapterSelectPointer);
            if (pawns != null)
            {
                foreach (Pawn pawn in pawns)
                {
                    if (pawn is Text)
                        chapterSelectPointerPawn = (Text)pawn;
                }
            }
        }

        public override void SetupResources(GraphicsDevice device, ContentManager content, GlobalResources globalResources, FarseerGames.FarseerPhysics.PhysicsSimulator physics)
        {
            base.SetupResources(device, content, globalResources, physics);

            // Both pointer arrays start with '>' at index 0, which matches the initial selection
            // and the starting values of 0 in _lastMenuTextSet and _lastChapterTextSet.
            mainMenuPointerText = new string[(int)MenuItem.Last];
            mainMenuPointerText[0] = ">";

            // Uses one chapter slot when no names are set, so chapterSelectPointerText[0] and the
            // chapter wraparound stay valid.
            if(chapterTargetLevelNames != null && chapterTargetLevelNames.Length > 0)
                chapterCount = chapterTargetLevelNames.Length;
            else 
                chapterCount = 1;

            chapterSelectPointerText = new string[chapterCount];
            chapterSelectPointerText[0] = ">";
        }

        /// <summary>
        /// Moves a '&gt;' marker only when the selection differs from the last one applied, then
        /// assigns the same array to DisplayText again. For example, moving from NewGame (0) to
        /// Quit (2) sets entry 0 to null and entry 2 to '&gt;'. The last index is updated even when
        /// there is no pointer pawn, so the bookkeeping stays in step.
        /// </summary>
        void UpdateControlText()
        {
            int menu = (int)menuSelection;
            if (menu != _lastMenuTextSet)
            {
                if (mainMenuPointerPawn != null)
                {
                    mainMenuPointerText[_lastMenuTextSet] = null;
                    mainMenuPointerText[menu] = ">";
                    mainMenuPointerPawn.DisplayText = mainMenuPointerText;
                }
                _lastMenuTextSet = menu;
            }

            if (chapterSelection != _lastChapterTextSet)
            {
                if (chapterSelectPointerPawn != null)
                {
                    chapterSelectPointerText[_lastChapterTextSet] = null;
                    chapterSelectPointerText[chapterSelection] = ">";
                    chapterSelectPointerPawn.DisplayText = chapterSelectPointerText;
                }
                _lastChapterTextSet = chapterSelection;
            }
        }

        /// <summary>
        /// When the label set changes, resets the selection to the first item and fires
        /// onItemChangeTarget before the labels are swapped.
        /// </summary>
        void UpdateMenuText(bool trialMode)
        {
            // Something has changed
            if (menuHasTrialText != trialMode)
            {
                menuSelection = 0;
                UpdateControlText();
                TriggerAll(onItemChangeTarget);
            }

            if (mainMenuTextPawn != null)
            {
                mainMenuTextPawn.DisplayText = trialMode ? trialMainMenuStrings :
                    defaultMainMenuStrings;
            }

            menuHasTrialText = trialMode;
        }

        /// <summary>
        /// Wraps around: from the first main item to Quit, and from chapter 0 to chapterCount - 1.
        /// </summary>
        void OptionUp()
        {
            if (inChapterMenu)
            {
                if (--chapterSelection < 0)
                    chapterSelection = chapterCount - 1;
            }
            else if ((menuSelection -= 1) < 0)
                menuSelection = MenuItem.Quit;

            UpdateControlText();
            TriggerAll(onItemChangeTarget);
        }

        /// <summary>
        /// Wraps from Quit (reaching Last) back to NewGame, and from the last chapter back to 0.
        /// </summary>
        void OptionDown()
        {
            if (inChapterMenu)
            {
                if (++chapterSelection >= chapterCount)
                    chapterSelection = 0;
            }
            else if (++menuSelection >= MenuItem.Last)
                menuSelection = 0;

            UpdateControlText();
            TriggerAll(onItemChangeTarget);
        }

        /// <summary>
        /// Acts on the highlighted entry. The paths that start a level change or quit also clear
        /// wantUpdates, and all of them except Quit return straight away. Any other path leaves the
        /// menu as it was.
        /// </summary>
        void OptionSelect()
        {
            if (inChapterMenu)
            {
                // Go on
                if (chapterTargetLevelNames != null && chapterTargetLevelNames.Length > chapterSelection)
                {
                    // chapterSelection stays below chapterCount, which equals the array length
                    // whenever names exist, so this check fails only when no names are set.
                    Engine.FadeToBlack(chapterTargetLevelNames[chapterSelection]);
                    wantUpdates = false;
                    return;
                }
            }
            else switch (menuSelection)
            {
                case MenuItem.NewGame:
                    // Check if in trial
                    if (Guide.IsTrialMode)
                    {
                        if (trialLevelName != null && trialLevelName.Length > 0)
                        {
                            // Tells LevelChange that this game began in trial mode; the non-trial
                            // branch below sets the flag to false.
                            LevelChange.gameStartedInTrial = true;

                            Engine.FadeToBlack(trialLevelName);
                            wantUpdates = false;
                            return;
                        }
                    }
                    else if (chapterTargetLevelNames != null && chapterTargetLevelNames.Length > 0)
                    {
                        LevelChange.gameStartedInTrial = false;

                        Engine.FadeToBlack(chapterTargetLevelNames[0]);
                        wantUpdates = false;
                        return;
                    }
                    break;

                case MenuItem.ChapterSelectOrBuy:

                    if (Guide.IsTrialMode)
                    {
                        // If ShowMarketplace throws, a message box is shown instead, and any
                        // exception from that call is ignored too.
                        try
                        {
                            Guide.ShowMarketplace(Engine.controller);
                        }
                        catch(Exception)
                        {
                            // No sign in?
                            try
                            {
                                Guide.BeginShowMessageBox(Engine.controller,
                                    "No Access to Marketplace",
                                    "Sorry, but it seems that you are unable to access the Marketplace to buy this game.",
                                    new string[] { "OK" }, 0, MessageBoxIcon.None, null, null);
                            }
                            catch (Exception)
                            {
                                // Guide already active? Bah.
                            }
                        }
                    }
                    else if (chapterTargetLevelNames != null && chapterTargetLevelNames.Length > 0)
                    {
                        // Entered only when chapter names exist; otherwise this item does nothing
                        // outside trial mode.
                        inChapterMenu = true;
                        TriggerAll(goToChapterSelect);
                    }
                    break;

                case MenuItem.Quit:
                    Engine.FadeToBlackAndQuit();
                    wantUpdates = false;
                    break;
            }
        }

        /// <summary>
        /// Has an effect only inside the chapter list; on the main list, the return inputs do
        /// nothing.
        /// </summary>
        void OptionReturn()
        {
            if (inChapterMenu)
            {
                TriggerAll(returnFromChapterSelect);
                inChapterMenu = false;
            }
        }

        /// <summary>
        /// Returns the menu to the main list with the first item and chapter selected. The menu
        /// stays inactive until Trigger is called.
        /// </summary>
        public override void Initialize()
        {
            base.Initialize();

            active = false;

            inChapterMenu = false;
            menuSelection = MenuItem.NewGame;
            _lastMenuTextSet = 0;
            _lastChapterTextSet = 0;
            chapterSelection = 0;
        }

        #endregion

        #region Frame updates
        /// <summary>
        /// Does nothing until Trigger has set active.
        /// </summary>
        public override void Update(float seconds)
        {
            base.Update(seconds);

            if (!active)
                return;

            // check if trial has changed
            bool isTrial = Guide.IsTrialMode;
            // Trial state is checked every frame, so the labels change whenever Guide.IsTrialMode
            // changes while the menu is running.
            if (isTrial != menuHasTrialText)
            {
                UpdateMenuText(isTrial);
            }

            GamePadState gp = GamePad.GetState(Engine.controller);
            KeyboardState kb = Keyboard.GetState();
            
            // Simple version code
            // Don't honour key repeat
            if (Engine.keyboard)
            {
                // An action fires only on the frame a key goes from up to down. Because the checks
                // are chained with else if, at most one action runs per frame, with up taking
                // precedence over down, then select, then return.
                if (kb.IsKeyDown(Keys.Up) && kbLast.IsKeyUp(Keys.Up))
                    OptionUp();
                else if (kb.IsKeyDown(Keys.W) && kbLast.IsKeyUp(Keys.W))
                    OptionUp();

                else if (kb.IsKeyDown(Keys.Down) && kbLast.IsKeyUp(Keys.Down))
                    OptionDown();
                else if (kb.IsKeyDown(Keys.S) && kbLast.IsKeyUp(Keys.S))
                    OptionDown();

                else if (kb.IsKeyDown(Keys.Space) && kbLast.IsKeyUp(Keys.Space))
                    OptionSelect();
                else if (kb.IsKeyDown(Keys.Enter) && kbLast.IsKeyUp(Keys.Enter))
                    OptionSelect();

                else if (kb.IsKeyDown(Keys.Back) && kbLast.IsKeyUp(Keys.Back))
                    OptionReturn();
                else if (kb.IsKeyDown(Keys.Escape) && kbLast.IsKeyUp(Keys.Escape))
                    OptionReturn();
            }
            else
            {
                // The gamepad uses the same edge test against gpLast. Both the left stick
                // directions and the D-pad count as up and down.
                if (gp.IsButtonDown(Buttons.LeftThumbstickUp) && !gpLast.IsButtonDown(Buttons.LeftThumbstickUp))
                    OptionUp();
                else if (gp.IsButtonDown(Buttons.DPadUp) && !gpLast.IsButtonDown(Buttons.DPadUp))
                    OptionUp();

                else if (gp.IsButtonDown(Buttons.LeftThumbstickDown) && !gpLast.IsButtonDown(Buttons.LeftThumbstickDown))
                    OptionDown();
                else if (gp.IsButtonDown(Buttons.DPadDown) && !gpLast.IsButtonDown(Buttons.DPadDown))
                    OptionDown();

                else if (gp.IsButtonDown(Buttons.A) && !gpLast.IsButtonDown(Buttons.A))
                    OptionSelect();
                else if (gp.IsButtonDown(Buttons.Start) && !gpLast.IsButtonDown(Buttons.Start))
                    OptionSelect();

                else if (gp.IsButtonDown(Buttons.B) && !gpLast.IsButtonDown(Buttons.B))
                    OptionReturn();
                else if (gp.IsButtonDown(Buttons.Back) && !gpLast.IsButtonDown(Buttons.Back))
                    OptionReturn();
            }
            // Stored after handling, so the next frame compares against this frame's state. Both
            // states are stored whichever device is in use.
            gpLast = gp;
            kbLast = kb;
        }
        #endregion

        /// <summary>
        /// Input state from the previous frame. Trigger refreshes it, so a button already held when
        /// the menu activates does not count as a new press.
        /// </summary>
        GamePadState gpLast;
        KeyboardState kbLast;

        #region Signalling
        /// <summary>
        /// Set by Trigger and cleared by Initialize; Update returns early while this is false.
        /// </summary>
        bool active = false;

        public override void Trigger(object sender)
        {
            base.Trigger(sender);

            gpLast = GamePad.GetState(Engine.controller);
            kbLast = Keyboard.GetState();

            active = true;
        }
        #endregion

        #region Loading / Saving

        /// <summary>
        /// Reads the fields in the order Save writes them. Files older than version 28 end after
        /// the chapter names, which leaves trialLevelName and mainMenuText at their current values.
        /// </summary>
        public override void Load(BinaryReader reader, int version)
        {
            base.Load(reader, version);

            onItemChangeTarget = BinaryHelper.ReadString(reader);
            goToChapterSelect = BinaryHelper.ReadString(reader);
            returnFromChapterSelect = BinaryHelper.ReadString(reader);

            mainMenuPointer = BinaryHelper.ReadString(reader);
            chapterSelectPointer = BinaryHelper.ReadString(reader);

            // The count is followed by that many flagged strings. A count of 0 gives an empty
            // array, not null.
            int newGameTargets = reader.ReadInt32();
            chapterTargetLevelNames = new string[newGameTargets];
            for (int i = 0; i < newGameTargets; ++i)
                chapterTargetLevelNames[i] = BinaryHelper.ReadString(reader);
            // Version 28 additions
            if (version < 28) return;

            trialLevelName = BinaryHelper.ReadString(reader);

            mainMenuText = BinaryHelper.ReadString(reader);
        }


        public override void Save(BinaryWriter writer, int version)
        {
            base.Save(writer, version);

            BinaryHelper.Write(writer, onItemChangeTarget);
            BinaryHelper.Write(writer, goToChapterSelect);
            BinaryHelper.Write(writer, returnFromChapterSelect);

            BinaryHelper.Write(writer, mainMenuPointer);
            BinaryHelper.Write(writer, chapterSelectPointer);

            // A null array is written as a count of 0, so it reads back as an empty array.
            int levels = (chapterTargetLevelNames != null) ? chapterTargetLevelNames.Length : 0;
            writer.Write(levels);

            for (int i = 0; i < levels; ++i)
                BinaryHelper.Write(writer, chapterTargetLevelNames[i]);

            // Version 28 additions
            if (version < 28) return;
            // Written only for version 28 or later, which matches the early return in Load.
            BinaryHelper.Write(writer, trialLevelName);
            BinaryHelper.Write(writer, mainMenuText);
        }

        #endregion

    }
}
