/*
 * Worker pawn that makes a set of named pawns fully transparent when the level starts. Link looks
 * up the pawns named by alphaModifyTarget and caches them. LevelStart then sets the alpha of each
 * cached pawn's displayColour to zero and keeps its colour channels. The target name is saved and
 * loaded after the base pawn data.
 */
using System.Collections.Generic;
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
    // Simple worker object, no specific state (ie. self-updating), no selectable state

    class StartTransparent : Pawn
    {
        #region Properties
        /// <summary>
        /// Name looked up in Link; the cache holds whatever GetNamedPawns returns for it.
        /// </summary>
        [PawnProperty]
        public string alphaModifyTarget = null;

        protected List<Pawn> alphaModifyTargetCache;
        #endregion

        #region Initialization

        public StartTransparent(Engine engine)
            : base(engine)
        {
        }

        /// <summary>
        /// The lookup runs at link time, so LevelStart works on the pawns found then.
        /// </summary>
        public override void Link(Level level)
        {
            base.Link(level);

            alphaModifyTargetCache = level.GetNamedPawns(alphaModifyTarget);
        }
        #endregion

        #region Frame updates

        public override void LevelStart()
        {
            base.LevelStart();

            // new Color(colour, 0f) keeps R, G and B and sets alpha to 0. A null cache is skipped.
            if (alphaModifyTargetCache != null)
                for (int i = 0; i < alphaModifyTargetCache.Count; ++i)
                    alphaModifyTargetCache[i].displayColour =
                       new Color(alphaModifyTargetCache[i].displayColour, 0f);
        }
        #endregion

        #region Loading / Saving

        /// <summary>
        /// Reads the fields in the order Save writes them: the base data first, then the flagged
        /// name.
        /// </summary>
        public override void Load(BinaryReader reader, int version)
        {
            base.Load(reader, version);

            alphaModifyTarget = BinaryHelper.ReadString(reader);
        }


        public override void Save(BinaryWriter writer, int version)
        {
            base.Save(writer, version);
            BinaryHelper.Write(writer, alphaModifyTarget);
        }
        #endregion
    }
}
