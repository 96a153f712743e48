/*
 * When triggered, starts a fade to black into another level, once per level run. If the static
 * gameStartedInTrial flag is set, every LevelChange pawn goes to the main menu level instead of
 * levelFilename.
 */
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using FarseerGames.FarseerPhysics.Dynamics.Joints;
using FarseerGames.FarseerPhysics.Collisions;
using FarseerGames.FarseerPhysics.Dynamics;
using FarseerGames.FarseerPhysics;
using TheEngine.Editor;
using TheEngine;

namespace TheEngine.Pawns.Worker
{
    class LevelChange : Pawn
    {
        [PawnProperty(Description = "The filename of the level to change to.")]
        public string levelFilename;
		
        /// <summary>
        /// Blocks repeated triggers until LevelStart clears it.
        /// </summary>
        bool fired = false;
		//~ For implementing the Info-Banners
        public static bool gameStartedInTrial = false;

        public LevelChange(Engine engine)
            : base(engine)
        {
        }

        public override void Trigger(object sender)
        {
            if (!fired) {
				//~ Implementing the Info-Banner if applicable
				if (gameStartedInTrial) {
					Engine.FadeToBlack("mainmenu.level");
				} else {
					Engine.FadeToBlack(levelFilename);
				}
                fired = true;
            }
        }

        public override void LevelStart()
        {
            this.fired = false;
        }

        public override void Load(BinaryReader reader, int version)
        {
            base.Load(reader, version);
            this.levelFilename = BinaryHelper.ReadString(reader);
        }

        public override void Save(BinaryWriter writer, int version)
        {
            base.Save(writer, version);
            BinaryHelper.Write(writer, this.levelFilename);
        }
    }
}
