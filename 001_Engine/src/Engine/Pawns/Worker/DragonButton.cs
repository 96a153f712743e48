/*
 * A button pawn that passes its triggers on to a DragonPuzzle found by name when linked. It passes
 * itself, so the puzzle can read the button's number. Link must run first; until it finds a
 * puzzle, Trigger only does the base work.
 */
using System.Collections.Generic;
using System.IO;

namespace TheEngine.Pawns.Worker
{
    public class DragonButton : Pawn
    {
        [PawnProperty]
        public string dragonPuzzle;
        [PawnProperty]
        public int number;

        DragonPuzzle dragonPuzzlePawn = null;

        public DragonButton(Engine engine)
            : base(engine)
        { }

        public override void Link(Level level)
        {
            base.Link(level);
            // This is cleared first, so relinking to a level without the puzzle drops any old
            // reference.
            dragonPuzzlePawn = null;

            List<Pawn> targets = level.GetNamedPawns(dragonPuzzle);
            if (targets != null)
            {
                foreach (Pawn pawn in targets)
                {
                    // If several pawns with that name are DragonPuzzles, the last one in the list
                    // is used.
                    if (pawn is DragonPuzzle)
                    {
                        dragonPuzzlePawn = (DragonPuzzle)pawn;
                    }
                }
            }
        }

        public override void Trigger(object sender)
        {
            base.Trigger(sender);
            if (dragonPuzzlePawn != null)
            {
                dragonPuzzlePawn.ButtonTrigger(this);
            }
        }

        public override void Load(BinaryReader reader, int version)
        {
            base.Load(reader, version);

            // The fields are read in the same order Save writes them: puzzle name, then number.
            dragonPuzzle = BinaryHelper.ReadString(reader);
            number = reader.ReadInt32();
        }

        public override void Save(BinaryWriter writer, int version)
        {
            base.Save(writer, version);

            BinaryHelper.Write(writer, dragonPuzzle);
            writer.Write(number);
        }

    }
}
