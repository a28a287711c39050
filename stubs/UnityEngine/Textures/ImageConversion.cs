// Stand-in for UnityEngine.ImageConversion (Unity engine): loads PNG/JPG bytes into a Texture2D (decoded by StbImageSharp).
using System;
using StbImageSharp;

namespace UnityEngine
{
    public static class ImageConversion
    {
        // Returns false and leaves the texture as it was when the bytes are not an image.
        public static bool LoadImage(this Texture2D tex, byte[] data)
        {
            if (data == null || data.Length == 0)
            {
                return false;
            }
            ImageResult image;
            try
            {
                image = ImageResult.FromMemory(data, ColorComponents.RedGreenBlueAlpha);
            }
            catch (Exception)
            {
                return false;
            }
            Color32[] pixels = new Color32[image.Width * image.Height];
            for (int y = 0; y < image.Height; y++)
            {
                int sourceRow = (image.Height - 1 - y) * image.Width * 4;
                for (int x = 0; x < image.Width; x++)
                {
                    int i = sourceRow + x * 4;
                    pixels[x + y * image.Width] = new Color32(image.Data[i], image.Data[i + 1], image.Data[i + 2], image.Data[i + 3]);
                }
            }
            tex.Load(image.Width, image.Height, pixels);
            return true;
        }
    }
}
