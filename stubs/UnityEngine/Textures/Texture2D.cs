// Stand-in for UnityEngine.Texture2D (Unity engine): an image held as Color32 pixels, row 0 at the bottom; upload to a GPU is a no-op.
using System;

namespace UnityEngine
{
    public sealed class Texture2D : Texture
    {
        private Color32[] _pixels;

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true)
        {
        }

        /// <summary>
        /// The mipChain argument is ignored. GetPixels32 derives any lower level from the current
        /// pixels on each call, whereas Unity keeps stored mip data that changes only when Apply
        /// regenerates mipmaps.
        /// </summary>
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
        {
            _width = width;
            _height = height;
            _pixels = new Color32[width * height];
            format = textureFormat;
        }

        public TextureFormat format { get; private set; }

        public Color GetPixel(int x, int y)
        {
            return _pixels[Index(x, y)];
        }

        public void SetPixel(int x, int y, Color color)
        {
            _pixels[Index(x, y)] = color;
        }

        public Color32[] GetPixels32()
        {
            return GetPixels32(0);
        }

        // A lower mip level averages each block of 2^miplevel pixels.
        public Color32[] GetPixels32(int miplevel)
        {
            if (miplevel == 0)
            {
                return (Color32[])_pixels.Clone();
            }
            int block = 1 << miplevel;
            int mipWidth = Math.Max(1, _width >> miplevel);
            int mipHeight = Math.Max(1, _height >> miplevel);
            Color32[] result = new Color32[mipWidth * mipHeight];
            for (int my = 0; my < mipHeight; my++)
            {
                for (int mx = 0; mx < mipWidth; mx++)
                {
                    int r = 0, g = 0, b = 0, a = 0, n = 0;
                    for (int y = my * block; y < Math.Min(_height, (my + 1) * block); y++)
                    {
                        for (int x = mx * block; x < Math.Min(_width, (mx + 1) * block); x++)
                        {
                            Color32 c = _pixels[x + y * _width];
                            r += c.r;
                            g += c.g;
                            b += c.b;
                            a += c.a;
                            n++;
                        }
                    }
                    n = Math.Max(1, n);
                    result[mx + my * mipWidth] = new Color32((byte)(r / n), (byte)(g / n), (byte)(b / n), (byte)(a / n));
                }
            }
            return result;
        }

        public void SetPixels32(Color32[] colors)
        {
            SetPixels32(0, 0, _width, _height, colors);
        }

        public void SetPixels32(int x, int y, int blockWidth, int blockHeight, Color32[] colors)
        {
            for (int row = 0; row < blockHeight; row++)
            {
                Array.Copy(colors, row * blockWidth, _pixels, x + (y + row) * _width, blockWidth);
            }
        }

        // Copies a block of the active render target; nothing was drawn into it, so the block reads as transparent black.
        public void ReadPixels(Rect source, int destX, int destY)
        {
            SetPixels32(destX, destY, (int)source.width, (int)source.height, new Color32[(int)source.width * (int)source.height]);
        }

        public void Apply()
        {
        }

        public void Apply(bool updateMipmaps)
        {
        }

        // Replaces size and pixels, as loading an image does.
        internal void Load(int width, int height, Color32[] pixels)
        {
            _width = width;
            _height = height;
            _pixels = pixels;
            format = TextureFormat.RGBA32;
        }

        // Coordinates outside the texture repeat or clamp by the wrap mode.
        private int Index(int x, int y)
        {
            if (wrapMode == TextureWrapMode.Clamp)
            {
                x = Math.Clamp(x, 0, _width - 1);
                y = Math.Clamp(y, 0, _height - 1);
            }
            else
            {
                x = ((x % _width) + _width) % _width;
                y = ((y % _height) + _height) % _height;
            }
            return x + y * _width;
        }
    }
}
