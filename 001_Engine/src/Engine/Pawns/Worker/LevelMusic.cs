/*
 * Pawn that sets the level's music when the level starts, passing musicName to Engine.SetMusic
 * together with the value 2.0. The name is its only saved state and is stored as a flagged string
 * after the base pawn data.
 */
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
    // Starts a song when the level does

    class LevelMusic : Pawn
    {
        #region Properties

        /// <summary>
        /// May be null; it is passed to SetMusic as it is and comes back as null through Save and
        /// Load.
        /// </summary>
        [PawnProperty]
        public string musicName = null;

        #endregion

        #region Initialization

        public LevelMusic(Engine engine)
            : base(engine)
        {
        }

        #endregion

        #region Frame updates

        public override void LevelStart()
        {
            base.LevelStart();
            Engine.SetMusic(musicName, 2.0f);
        }
        #endregion

        #region Loading / Saving

        /// <summary>
        /// Must read the same fields in the same order that Save writes them: the base pawn data
        /// first, then the flagged string.
        /// </summary>
        public override void Load(BinaryReader reader, int version)
        {
            base.Load(reader, version);

            musicName = BinaryHelper.ReadString(reader);
        }


        public override void Save(BinaryWriter writer, int version)
        {
            base.Save(writer, version);
            BinaryHelper.Write(writer, musicName);
        }

        #endregion
    }
}
