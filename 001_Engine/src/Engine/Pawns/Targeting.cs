/*
 * Adds a saved target name to Pawn. PawnTargeting resolves that name to the level's matching pawns
 * during Link, so TriggerTargets can fire them later. TriggerOnLevelStart fires them from
 * LevelStart.
 */
using System.Collections.Generic;
using System.IO;

namespace TheEngine.Pawns {
    public abstract class Targeting : Pawn {
        [PawnProperty] public string target;

        public Targeting(Engine engine) : base(engine) { }

        public override void Load(BinaryReader reader, int version) {
            base.Load(reader, version);
            // Read after the base fields, in the same order Save writes them.
            target = BinaryHelper.ReadString(reader);
        }

        public override void Save(BinaryWriter writer, int version) {
            base.Save(writer, version);
            BinaryHelper.Write(writer, target);
        }
    }

    public abstract class PawnTargeting : Targeting {
        protected List<Pawn> targetCache;

        public PawnTargeting(Engine engine) : base(engine) { }

        protected void TriggerTargets() {
            TriggerAll(targetCache, this);
        }

        public override void Link(Level level) {
            base.Link(level);
            // Cached once per Link. Until Link runs the field is null, and TriggerAll then does
            // nothing.
            targetCache = level.GetNamedPawns(target);
        }
    }
}
namespace TheEngine.Pawns.Worker {
    // Fires its trigger targets when the level starts.
    public class TriggerOnLevelStart : PawnTargeting {
        public TriggerOnLevelStart(Engine engine) : base(engine) { }

        public override void LevelStart() {
            TriggerTargets();
        }
    }
}
