/*
 * Once triggered, calls the subclass's Action on every Update until it returns true, then stays
 * idle until Initialize clears both flags.
 */
namespace TheEngine.Pawns.Worker {
    public abstract class PawnTargetingOneShot : PawnTargeting {
        protected bool fired;
        protected bool done;

        public abstract bool Action(float seconds);

        public PawnTargetingOneShot(Engine engine) : base(engine) { }

        public override void Initialize() {
            base.Initialize();
            fired = done = false;
        }

        public override void Update(float seconds) {
            base.Update(seconds);
            if (fired && !done) {
                done = Action(seconds);
            }
        }

        public override void Trigger(object sender) {
            // Later triggers only set fired again, so they cannot restart a finished action.
            fired = true;
        }
    }
}
