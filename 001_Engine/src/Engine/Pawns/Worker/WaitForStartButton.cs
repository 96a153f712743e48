using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace TheEngine.Pawns.Worker {
    // Detects which controller pressed start (or A) and selects it as the input controller.
    internal class WaitForStartButton : PawnTargetingOneShot {
        public WaitForStartButton(Engine engine) : base(engine) { }

        public override bool Action(float seconds) {
            // Detect a controller that pressed start.
            for (int i = 0; i < 4; i++) {
                // The cast works because PlayerIndex covers 0 to 3. If several pads press on the
                // same call, the lowest index wins.
                PlayerIndex pi = (PlayerIndex)i;
                GamePadState gs = GamePad.GetState(pi);
                if (gs.IsButtonDown(Buttons.Start) || gs.IsButtonDown(Buttons.A)) {
                    Engine.controller = pi;
                    Engine.inputMethodSelected = true;
                    TriggerTargets();
                    return true;
                }
            }
            // No pad had start or A down on this call, so no controller is chosen and nothing is
            // triggered.
            return false;
        }
    }
}
