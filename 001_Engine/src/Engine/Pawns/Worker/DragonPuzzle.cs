/*
 * A button puzzle over a row of named joints. Each joint has one on/off entry, seeded from the
 * bits of initialState. Pressing a button flips its entry and its neighbours, then re-enables or
 * disables the joints to match. Every accepted press fires the onMove pawns. When every entry is
 * on, the targets fire once and further presses are ignored. Initialize allocates the arrays that
 * Link fills, so Initialize must come first.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace TheEngine.Pawns.Worker {
    public class DragonPuzzle : PawnTargeting {
        // Number can't be greater than 32
        // Powers of 2 from 0...31 make up the bits of state
        private bool[] state;
        /// <summary>
        /// Bit i seeds state[i]. For example, 10 is binary 1010, so with four joints the state
        /// starts as {false, true, false, true}.
        /// </summary>
        public int initialState = 10;
        [PawnProperty]
        public string[] joints;
        /// <summary>
        /// One list per entry in joints. The array is allocated in Initialize and filled in Link,
        /// and UpdateJoints skips any null entry.
        /// </summary>
        private List<LevelJoint>[] levelJoint;
        [PawnProperty]
        public string onMove;
        private List<Pawn> onMovePawns;

        public DragonPuzzle(Engine engine) : base(engine) { }

        /// <summary>
        /// True when every entry is set. With no joints the array is empty, so this is true at once
        /// and ButtonTrigger does nothing.
        /// </summary>
        private bool Solved {
            get {
                for (int i = 0; i < state.Length; i++) {
                    if (!state[i]) {
                        return false;
                    }
                }
                return true;
            }
        }

        private int Count {
            get {
                return joints == null ? 0 : joints.Length;
            }
        }

        public override void Link(Level level) {
            base.Link(level);
            // An int holds only 32 bits, so more joints than that would have no seed bit in
            // initialState.
            if (Count > 32) {
                throw new InvalidOperationException();
            }
            for (int i = 0; i < Count; i++) {
                // Writes into the array Initialize allocated, so Initialize must run before Link
                // whenever joints is non-empty.
                levelJoint[i] = level.GetNamedJoints(joints[i]);
            }
            onMovePawns = level.GetNamedPawns(onMove);
        }

        private void UpdateJoints() {
            for (int i = 0; i < Count; i++) {
                if (levelJoint[i] != null) {
                    foreach (LevelJoint joint in levelJoint[i]) {
                        // A joint is enabled exactly while its state entry is true.
                        joint.SetEnabled(state[i]);
                    }
                }
            }
        }

        public override void Initialize() {
            base.Initialize();
            levelJoint = new List<LevelJoint>[Count];
            state = new bool[Count];
            for (int i = 0; i < Count; i++) {
                state[i] = ((initialState >> i) & 1) != 0;
            }
        }

        public override void LevelStart() {
            base.LevelStart();
            UpdateJoints();
        }

        public void ButtonTrigger(DragonButton button) {
            if (!Solved) {
                int n = button.number;
                if (n >= 0 && n < Count) {
                    // Flips the pressed entry and each neighbour that exists, so end buttons flip
                    // only two entries. Example: {false, true, false, true} with button 0 pressed
                    // becomes {true, false, false, true}.
                    state[n] = !state[n];
                    if (n - 1 >= 0) {
                        state[n - 1] = !state[n - 1];
                    }
                    if (n + 1 < Count) {
                        state[n + 1] = !state[n + 1];
                    }
                    UpdateJoints();
                    // onMove fires on every accepted press before the solved check, so the winning
                    // press fires both onMove and the targets.
                    TriggerAll(onMovePawns, this);
                }
                if (Solved) {
                    TriggerTargets();
                }
            }
        }

        public override void Load(BinaryReader reader, int version) {
            base.Load(reader, version);
            onMove = BinaryHelper.ReadString(reader);
            // Save writes the count before the names, so the array can be sized before reading
            // them.
            joints = new string[reader.ReadInt32()];
            for (int i = 0; i < Count; i++) {
                joints[i] = BinaryHelper.ReadString(reader);
            }
        }

        public override void Save(BinaryWriter writer, int version) {
            base.Save(writer, version);
            BinaryHelper.Write(writer, onMove);
            writer.Write(Count);
            for (int i = 0; i < Count; i++) {
                BinaryHelper.Write(writer, joints[i]);
            }
        }
    }
}
