/*
 * A pawn type that adds nothing beyond the base Pawn.
 */
using Microsoft.Xna.Framework;

namespace TheEngine.Pawns.Worker
{
    class BlockPauseButton : Pawn
    {
        public BlockPauseButton(Engine engine) : base(engine)
        {
        }
    }
}
