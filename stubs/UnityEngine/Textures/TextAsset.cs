// Stand-in for UnityEngine.TextAsset (Unity engine): a text file asset.
using System.Text;

namespace UnityEngine
{
    public class TextAsset : Object
    {
        private readonly string _text;

        public TextAsset() : this("")
        {
        }

        public TextAsset(string text)
        {
            _text = text;
        }

        public string text => _text;

        public byte[] bytes => Encoding.UTF8.GetBytes(_text);
    }
}
