/*
 * Serializes common value shapes to and from binary streams in matching read and write pairs, so
 * every Read or Load call must come in the same order as the Write or Save call that produced the
 * data. A reference to a list item is stored as its Int32 index in a list that both sides share,
 * with -1 standing for null. Strings and arrays begin with a Boolean presence flag. Arrays then
 * store an Int32 count followed by their elements. The version argument of the buffer methods is
 * accepted but is not read here.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System.IO;

namespace TheEngine
{
    static class BinaryHelper
    {
        /// <summary>
        /// Reads an index written by WriteListItemReference. Any negative value gives default(T);
        /// otherwise the index must be valid for list, so 2 returns list[2]. The list must hold the
        /// same items in the same order as when the index was written.
        /// </summary>
        public static T ReadListItemReference<T>(BinaryReader reader, List<T> list)
        {
            int index = reader.ReadInt32();
            if (index >= 0)
                return list[index];
            return default(T);
        }

        /// <summary>
        /// A null item is written as -1, and so is an item that is not in the list, because IndexOf
        /// returns -1. Both read back as default(T).
        /// </summary>
        public static void WriteListItemReference<T>(BinaryWriter writer, T item, List<T> list)
        {
            int index = -1;
            if (item != null)
                index = list.IndexOf(item);
            writer.Write(index);
        }

        /// <summary>
        /// Reads X and then Y, the same order in which Write(BinaryWriter, ref Vector2) writes
        /// them.
        /// </summary>
        public static void Read(BinaryReader reader, out Vector2 v)
        {
            v = new Vector2();
            v.X = reader.ReadSingle();
            v.Y = reader.ReadSingle();
        }

        public static void Write(BinaryWriter writer, ref Vector2 v)
        {
            writer.Write(v.X);
            writer.Write(v.Y);
        }

        /// <summary>
        /// Reads the presence flag first, and a false flag gives null, so null and an empty string
        /// stay distinct across a round trip.
        /// </summary>
        public static string ReadString(BinaryReader reader)
        {
            if (reader.ReadBoolean())
                return reader.ReadString();
            return null;
        }

        public static void Write(BinaryWriter writer, string s)
        {
            writer.Write(s != null);
            if (s != null)
                writer.Write(s);
        }

        /// <summary>
        /// Reads the layout that SaveIndexBuffer writes: the flag, an Int32 count, then count Int16
        /// values. A false flag gives null, while a count of 0 gives an empty array.
        /// </summary>
        public static short[] LoadIndexBuffer(BinaryReader reader, int version)
        {
            if (reader.ReadBoolean())
            {
                int count = reader.ReadInt32();

                short[] buffer = new short[count];
                for (int i = 0; i < count; ++i)
                    buffer[i] = reader.ReadInt16();
                return buffer;
            }

            return null;
        }

        public static void SaveIndexBuffer(short[] buffer, BinaryWriter writer, int version)
        {
            if (buffer == null)
            {
                writer.Write(false);
                return;
            }

            writer.Write(true);
            writer.Write(buffer.Length);
            for (int i = 0; i < buffer.Length; ++i)
                writer.Write(buffer[i]);
        }

        /// <summary>
        /// Uses the same layout as LoadIndexBuffer, but each element is two singles, X then Y. A
        /// count of 3 therefore reads 24 bytes after the flag and the count.
        /// </summary>
        public static Vector2[] LoadVector2Buffer(BinaryReader reader, int version)
        {
            if (reader.ReadBoolean())
            {
                int count = reader.ReadInt32();

                Vector2[] buffer = new Vector2[count];
                for (int i = 0; i < count; ++i)
                {
                    buffer[i].X = reader.ReadSingle();
                    buffer[i].Y = reader.ReadSingle();
                }
                return buffer;
            }

            return null;
        }

        public static void SaveVector2Buffer(Vector2[] buffer, BinaryWriter writer, int version)
        {
            if (buffer == null)
            {
                writer.Write(false);
                return;
            }

            writer.Write(true);
            writer.Write(buffer.Length);
            for (int i = 0; i < buffer.Length; ++i)
            {
                writer.Write(buffer[i].X);
                writer.Write(buffer[i].Y);
            }
        }
    }
}
