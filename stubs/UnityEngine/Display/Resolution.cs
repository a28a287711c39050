// Stand-in for UnityEngine.Resolution (Unity engine): a screen size.
namespace UnityEngine
{
    public struct Resolution
    {
        public int width { get; set; }

        public int height { get; set; }

        public override string ToString()
        {
            // Unlike Unity's text, no refresh rate follows the size.
            return width + " x " + height;
        }
    }
}
