// Save-file reading and writing of vectors.
using System.IO;
using UnityEngine;

namespace Utilities
{
    public static class BinaryExtensions
    {
        /// <summary>
        /// Reads two 4-byte floats in x, y order, the same order the Vector2 Write below uses, so
        /// every read must pair with a write of the same vector type at the same stream position.
        /// </summary>
        public static Vector2 ReadVector2(this BinaryReader reader)
        {
            float x = reader.ReadSingle();
            float y = reader.ReadSingle();
            return new Vector2(x, y);
        }

        public static void Write(this BinaryWriter writer, Vector2 vector)
        {
            writer.Write(vector.x);
            writer.Write(vector.y);
        }

        /// <summary>
        /// Reads x, y, z as the Vector3 Write stores them; a stream that ends early makes
        /// ReadSingle throw EndOfStreamException.
        /// </summary>
        public static Vector3 ReadVector3(this BinaryReader reader)
        {
            float x = reader.ReadSingle();
            float y = reader.ReadSingle();
            float z = reader.ReadSingle();
            return new Vector3(x, y, z);
        }

        public static void Write(this BinaryWriter writer, Vector3 vector)
        {
            writer.Write(vector.x);
            writer.Write(vector.y);
            writer.Write(vector.z);
        }
    }
}
