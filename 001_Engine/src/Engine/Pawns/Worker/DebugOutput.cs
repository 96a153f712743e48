/*
 * Prints a console message when the pawn is triggered. If no message is set, it prints a generated
 * line naming the pawn instead. The message is stored after the base pawn data.
 */
using System.IO;

namespace TheEngine.Pawns.Worker
{
    class DebugOutput : Pawn
    {
        /* local */

        [PawnProperty]
        public string message;
        
        /* default */

        public DebugOutput(Engine engine)
            : base(engine)
        { }

        /* actions */

        public override void Trigger(object sender)
        {
            string msg = message;
            // Null and empty both fall back, so a pawn saved without a message still prints
            // something.
            if (msg == null || msg.Length == 0)
            {
                msg = "Target \"" + name + "\" was triggered";
            }
            System.Console.WriteLine(msg);
        }

        /* binary */

        public override void Load(BinaryReader reader, int version)
        {
            base.Load(reader, version);
            // Read order must match Save: base data first, then the message.
            message = BinaryHelper.ReadString(reader);
        }

        public override void Save(BinaryWriter writer, int version)
        {
            base.Save(writer, version);
            BinaryHelper.Write(writer, message);
        }
    }
}
