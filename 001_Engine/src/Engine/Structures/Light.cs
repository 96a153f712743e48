using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Content;
using FarseerGames.FarseerPhysics.Dynamics;
using FarseerGames.FarseerPhysics.Factories;
using FarseerGames.FarseerPhysics.Mathematics;
using System.Xml.Serialization;
using System.IO;

namespace TheEngine
{
    /// <summary>
    /// Dynamic light source definition.
    /// It is possible to take a 'static' light, not attach it to a pawn, and retain a reference to its light structure.
    /// It can then be used to create dynamic light sources.
    /// </summary>
    public struct Light
    {
        public Color colour;
        public float radius;
        public float sourceRadius;
        public bool castShadows;
        public bool fullShadow;

        //
        // Loading and save
        //
        public void Load(BinaryReader reader, int version)
        {
            colour.R = reader.ReadByte();
            colour.G = reader.ReadByte();
            colour.B = reader.ReadByte();
            colour.A = reader.ReadByte();
            radius = reader.ReadSingle();
            sourceRadius = reader.ReadSingle();
            castShadows = reader.ReadBoolean();
            if (version >= 17)
                fullShadow = reader.ReadBoolean();
        }

        public void Save(BinaryWriter writer, int version)
        {
            writer.Write(colour.R);
            writer.Write(colour.G);
            writer.Write(colour.B);
            writer.Write(colour.A);
            writer.Write(radius);
            writer.Write(sourceRadius);
            writer.Write(castShadows);
            if (version >= 17)
                writer.Write(fullShadow);
        }
    }

    /// <summary>
    /// The light that can be attached is actually a struct as we don't need a reference
    /// to the Pawn that holds the light, but rather just want to do light things with it (like modulating)
    /// We keep a reference for our own purposes (changing the light) but this is not accessible by the level designer.
    /// </summary>
    public class LightRef
    {
        public Light light;

        public LightRef(Light light)
        {
            this.light = light;
        }
    }
}
