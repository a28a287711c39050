// Stand-in for UnityEngine.RenderTexture (Unity engine): a camera's render target; nothing is drawn into it.
namespace UnityEngine
{
    public class RenderTexture : Texture
    {
        /// <summary>
        /// depth is ignored here; Unity uses it for the depth buffer's bits.
        /// </summary>
        public RenderTexture(int width, int height, int depth)
        {
            _width = width;
            _height = height;
        }

        // The target that Texture2D.ReadPixels reads from.
        public static RenderTexture active { get; set; }
    }
}
