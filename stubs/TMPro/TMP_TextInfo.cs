// Stand-in for TMPro.TMP_TextInfo, TMP_LinkInfo, TMP_CharacterInfo and TMP_MeshInfo (TextMeshPro): text layout info; nothing is laid out, so it stays empty.
using UnityEngine;

namespace TMPro
{
    public class TMP_TextInfo
    {
        public int linkCount;
        public TMP_LinkInfo[] linkInfo = new TMP_LinkInfo[0];
        public TMP_CharacterInfo[] characterInfo = new TMP_CharacterInfo[0];
        public TMP_MeshInfo[] meshInfo = new TMP_MeshInfo[0];
    }

    public struct TMP_LinkInfo
    {
        public int linkTextfirstCharacterIndex;
        public int linkTextLength;
        internal string linkId;
        internal string linkText;

        public string GetLinkID()
        {
            return linkId ?? "";
        }

        public string GetLinkText()
        {
            return linkText ?? "";
        }
    }

    public struct TMP_CharacterInfo
    {
        public char character;
        public bool isVisible;
        public int materialReferenceIndex;
        public int vertexIndex;
    }

    public struct TMP_MeshInfo
    {
        public Color32[] colors32;
    }
}
