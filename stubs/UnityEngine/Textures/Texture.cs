// Stand-in for UnityEngine.Texture (Unity engine): base of the image assets; size and sampling settings.
namespace UnityEngine
{
    public class Texture : Object
    {
        protected int _width;
        protected int _height;

        public int width => _width;

        public int height => _height;

        // Pixels stay in memory here, so every texture can be read.
        public bool isReadable => true;

        public float mipMapBias { get; set; }

        public TextureWrapMode wrapMode { get; set; }
    }
}
