/*
 * Triggers its targets in order of distance by growing a circle from this pawn's position once it
 * is triggered. Each frame the radius grows by growRate times seconds, and every target strictly
 * inside it is triggered once. LevelStart resets the circle and sizes the done flags to the target
 * cache, so it must run before Update.
 */
namespace TheEngine.Pawns.Worker
{
    #region Using Statements
    using System.IO;
    using Microsoft.Xna.Framework;
    #endregion

    class TriggerByRadius : PawnTargeting
    {
        [PawnProperty(Description = "Units per second")]
        public float growRate;

        bool fired = false;
        bool doneAll = false;
        bool[] done;
        float radius = 0;

        #region Construction
        public TriggerByRadius(Engine engine)
            : base(engine) { }
        #endregion

        public override void LevelStart()
        {
            base.LevelStart();
            fired = false;
            doneAll = false;
            // done[i] records whether targetCache[i] has fired.
            done = new bool[targetCache.Count];
            radius = 0;
        }

        public override void Update(float seconds)
        {
            if (fired && !doneAll)
            {
                radius += seconds * growRate;

                bool foundOne = false;
                for (int i = 0; i < targetCache.Count; i++)
                {
                    if (!done[i])
                    {
                        // With growRate 100, a target 140 units away fires on the frame the radius
                        // passes 140, about 1.4 s after the trigger. A growRate of 0 never reaches
                        // any target.
                        if (Vector2.Distance(Position, targetCache[i].Position) < radius)
                        {
                            targetCache[i].Trigger(this);
                            done[i] = true;
                        }
                        else
                        {
                            // A target still outside the circle keeps the sweep running. When none
                            // remain, doneAll stops further work, and with no targets at all the
                            // first update ends it.
                            foundOne = true;
                        }
                    }
                }

                if (!foundOne)
                    doneAll = true;
            }
        }

        /// <summary>
        /// Only sets fired, and the sweep begins on the next Update. A second trigger changes
        /// nothing, since radius and done are untouched.
        /// </summary>
        public override void Trigger(object sender)
        {
            // ignore re-triggers
            fired = true;
        }


        #region Serialization
        /// <summary>
        /// Read custom state data of the pawn.
        /// </summary>
        /// <param name="reader"></param>
        /// <param name="version"></param>
        public override void Load(BinaryReader reader, int version)
        {
            base.Load(reader, version);
            growRate = reader.ReadSingle();
        }

        /// <summary>
        /// Write custom state data of the pawn.
        /// </summary>
        /// <param name="writer"></param>
        /// <param name="version"></param>
        public override void Save(BinaryWriter writer, int version)
        {
            base.Save(writer, version);
            writer.Write(growRate);
        }
        #endregion
    }
}
