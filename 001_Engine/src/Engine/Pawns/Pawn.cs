using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using FarseerGames.FarseerPhysics;

namespace TheEngine.Pawns {
    // Pawns are the actors in the game world, such as enemies, items, and interactive objects.
    // They have behaviors defined by their concrete class, and can be triggered by other pawns or events.
    // Pawns are instantiated by type name (string) from level data, allowing for data-driven level design.
    public abstract class Pawn {
        [PawnProperty] public Vector2 initialPosition;
        public float initialRotation;
        [PawnProperty] public string name;

        /// <summary>
        /// Create finds only a public constructor taking exactly one Engine.
        /// </summary>
        private static readonly Type[] EngineTypeArray = new Type[] { typeof(Engine) };
        private static object[] _engineTempArray = new object[1];

        public static Pawn Create(Engine engine, string typeName) {
            _engineTempArray[0] = engine;
            // Type.GetType returns null for an unknown name, which makes this throw. Names written
            // by Save carry no assembly, so they must resolve from here.
            return (Pawn)Type.GetType(typeName).GetConstructor(EngineTypeArray).Invoke(_engineTempArray);
        }

        public static Pawn Load(BinaryReader reader, int version, List<LevelGeometry> geometries, Engine engine) {
            string type = reader.ReadString();
            Pawn pawn = Create(engine, type);
            // An AttachablePawn's parent geometry reference follows its own fields, in the same
            // place Save writes it.
            pawn.Load(reader, version);
            if (pawn is AttachablePawn) {
                ((AttachablePawn)pawn).parentGeometry = BinaryHelper.ReadListItemReference(reader, geometries);
            }
            return pawn;
        }

        public static void Save(Pawn pawn, BinaryWriter writer, int version, List<LevelGeometry> geometries) {
            writer.Write(pawn.GetType().ToString());
            pawn.Save(writer, version);
            if (pawn is AttachablePawn) {
                BinaryHelper.WriteListItemReference(writer, ((AttachablePawn)pawn).parentGeometry, geometries);
            }
        }

        public virtual void Load(BinaryReader reader, int version) {
            initialPosition.X = reader.ReadSingle();
            initialPosition.Y = reader.ReadSingle();
            initialRotation = reader.ReadSingle();
            // Version gates must mirror Save: name from 15, colour from 22. Older files keep the
            // defaults.
            if (version >= 15) {
                name = BinaryHelper.ReadString(reader);
            }
            if (version >= 22) {
                initialColour.PackedValue = reader.ReadUInt32();
            }
        }

        public virtual void Save(BinaryWriter writer, int version) {
            writer.Write(initialPosition.X);
            writer.Write(initialPosition.Y);
            writer.Write(initialRotation);
            if (version >= 15) {
                BinaryHelper.Write(writer, name);
            }
            if (version >= 22) {
                writer.Write(initialColour.PackedValue);
            }
        }

        protected Engine Engine { get; private set; }

        public Color initialColour = Color.White;
        public Color displayColour = Color.White;

        public bool wantUpdates = true;

        protected Pawn(Engine engine) {
            Engine = engine;
        }

        // Asset Management, not necessarily loved respected or used.
        public virtual void SetupResources(GraphicsDevice device, ContentManager content, GlobalResources globalResources, PhysicsSimulator physics) { }
        public virtual void ReleaseResources(PhysicsSimulator physics) { }

        // Pawns that implement this method will need to have their game data serialized,
        // otherwise a hard reset is used in their place.
        // For example: LightSwitch has no boolean on/off property that is serialized, therefore
        // a hard level reset is necessary to reset the light switch's value.
        public virtual bool SupportsFastReset { get { return true; } }

        public virtual void Initialize() {
            // Resets the runtime colour from the loaded one on every level initialise.
            displayColour = initialColour;
            wantUpdates = true;
        }

        public virtual Vector2 Position { get { return initialPosition; } }
        public virtual float Rotation { get { return initialRotation; } }
        public virtual Matrix WorldMatrix { get {
            Vector2 pos = Position;
            // Rotation is applied first and translation second, so the pawn turns about its own
            // position.
            return Matrix.CreateRotationZ(Rotation) * Matrix.CreateTranslation(pos.X, pos.Y, 0);
        } }

        public virtual void LevelStart() { }
        public virtual void LevelStop() { }

        public virtual ShadowCaster ShadowCaster { get { return null; } }

        public virtual int LightCount { get { return 0; } }
        public virtual LightRef GetLight(int index) { return null; }
        public virtual Vector2 GetLightPosition(int index) { return Position; }

        public virtual void SpritesTop(SpriteBatch sb, Camera camera) { }
        public virtual void SpritesBottom(SpriteBatch sb, Camera camera) { }
        public virtual void Update(float seconds) { }
        public virtual void Trigger(object sender) { }

        /// <summary>
        /// A null list, such as an unresolved name, triggers nothing.
        /// </summary>
        public static void TriggerAll(List<Pawn> pawns, object sender) {
            if (pawns != null) {
                for (int i = 0; i < pawns.Count; i++) {
                    pawns[i].Trigger(sender);
                }
            }
        }

        protected void TriggerAll(string name) {
            TriggerAll(Engine.level.GetNamedPawns(name), this);
        }

        public virtual void Link(Level level) { }
    }
}
