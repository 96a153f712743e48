/*
 * Adds a timed on-screen message to the start-button wait. From the first Action call it waits
 * delayTime, then fades the named message pawns in over fadeTime and holds. It fades them out once
 * base.Action reports completion. Update advances the timers and alpha, while Action changes state
 * only when the base returns true. The message pawns are resolved in Link and hidden at
 * LevelStart.
 */
namespace TheEngine.Pawns.Worker
{
    #region Using Statements
    using System.Collections.Generic;
    using System.IO;
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Graphics;
    #endregion

    class WaitForStartButtonWithMessage : WaitForStartButton
    {
        enum State
        {
            PreStart,
            Delay, 
            FadeIn,
            Waiting,
            FadeOut,
            Finished,
        }

        [PawnProperty]
        public float fadeTime = 1.0f;
        [PawnProperty]
        public float delayTime = 4.0f;
        [PawnProperty]
        public string messageDisplayer;

        /// <summary>
        /// Filled by Link from the messageDisplayer name; SetAlpha skips it when null.
        /// </summary>
        protected List<Pawn> messageDisplayerCache;

        State state = State.PreStart;
        float timer = 0;

        public WaitForStartButtonWithMessage(Engine engine) : base(engine) { }

        public override void Link(Level level)
        {
            base.Link(level);
            messageDisplayerCache = level.GetNamedPawns(messageDisplayer);
        }

        /// <summary>
        /// Keeps each displayer's RGB and replaces only its alpha.
        /// </summary>
        void SetAlpha(float alpha)
        {
            if (messageDisplayerCache != null)
            {
                for (int i = 0; i < messageDisplayerCache.Count; i++)
                    messageDisplayerCache[i].displayColour = new Color(messageDisplayerCache[i].displayColour, alpha);
            }
        }

        public override void Initialize()
        {
            base.Initialize();
            state = State.PreStart;
            timer = 0;
        }

        public override void LevelStart()
        {
            base.LevelStart();
            SetAlpha(0);
        }

        public override bool Action(float seconds)
        {
            // The delay is counted from the first Action call, not from level start.
            if (state == State.PreStart)
            {
                state = State.Delay;
                timer = 0;
            }
            if (base.Action(seconds))
            {
                // From Delay, FadeOut or Finished, the state goes straight to Finished; in Delay
                // the message is still at alpha 0 from LevelStart.
                if (state == State.FadeIn)
                {
                    // Reversing the timer keeps the fade continuous because SmoothStep is
                    // symmetric. With fadeTime 1 and timer 0.3, the new timer 0.7 gives
                    // SmoothStep(1, 0, 0.7), the same alpha as SmoothStep(0, 1, 0.3).
                    timer = fadeTime - timer;
                    state = State.FadeOut;
                }
                else if (state == State.Waiting)
                {
                    timer = 0;
                    state = State.FadeOut;
                }
                else
                    state = State.Finished;
                // Returns true whenever the base does, whatever the message state.
                return true;
            }

            return false;
        }

        public override void Update(float seconds)
        {
            switch (state)
            {
                case State.Delay:
                    timer += seconds;
                    if (timer > delayTime)
                    {
                        timer = 0;
                        state = State.FadeIn;
                    }
                    break;
                case State.FadeIn:
                    timer += seconds;
                    // The timer clamps at fadeTime so the final SetAlpha lands exactly on 1, and
                    // on 0 in FadeOut.
                    if (timer > fadeTime)
                    {
                        timer = fadeTime;
                        state = State.Waiting;
                    }
                    SetAlpha(MathHelper.SmoothStep(0, 1, timer / fadeTime));
                    break;
                case State.FadeOut:
                    timer += seconds;
                    if (timer > fadeTime)
                    {
                        timer = fadeTime;
                        state = State.Finished;
                    }
                    SetAlpha(MathHelper.SmoothStep(1, 0, timer / fadeTime));
                    break;
            }
            base.Update(seconds);
        }

        #region Serialization

        public override void Load(BinaryReader reader, int version)
        {
            base.Load(reader, version);
            // Must match Save: the name string, then fadeTime, then delayTime, all after the base
            // data.
            messageDisplayer = BinaryHelper.ReadString(reader);
            fadeTime = reader.ReadSingle();
            delayTime = reader.ReadSingle();
        }

        public override void Save(BinaryWriter writer, int version)
        {
            base.Save(writer, version);
            BinaryHelper.Write(writer, messageDisplayer);
            writer.Write(fadeTime);
            writer.Write(delayTime);
        }

        #endregion
    }
}
