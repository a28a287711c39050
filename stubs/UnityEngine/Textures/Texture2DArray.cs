// Stand-in for UnityEngine.Texture2DArray (Unity engine): equal-sized image slices held as Color32 pixels; upload is a no-op.
using System;

namespace UnityEngine
{
    public sealed class Texture2DArray : Texture
    {
        private readonly Color32[][] _slices;

        /// <summary>
        /// The mipChain argument is ignored, so each slice holds only its full-size pixels, whereas
        /// Unity also keeps mip levels when it is true.
        /// </summary>
        public Texture2DArray(int width, int height, int depth, TextureFormat textureFormat, bool mipChain)
        {
            _width = width;
            _height = height;
            this.depth = depth;
            format = textureFormat;
            _slices = new Color32[depth][];
            for (int i = 0; i < depth; i++)
            {
                _slices[i] = new Color32[width * height];
            }
        }

        public int depth { get; }

        public TextureFormat format { get; }

        public void SetPixels32(Color32[] colors, int arrayElement)
        {
            Array.Copy(colors, _slices[arrayElement], Math.Min(colors.Length, _slices[arrayElement].Length));
        }

        public void Apply()
        {
        }

        public void Apply(bool updateMipmaps)
        {
        }
    }
}
