// Stand-in for TMPro.TMP_TextInfo, TMP_LinkInfo, TMP_CharacterInfo and TMP_MeshInfo (TextMeshPro): text layout info:
// the characters outside the rich-text tags and the <link=ID>TEXT</link> links; nothing is laid out, so no character is visible.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace TMPro
{
    public class TMP_TextInfo
    {
        public int linkCount;
        public TMP_LinkInfo[] linkInfo = new TMP_LinkInfo[0];
        public TMP_CharacterInfo[] characterInfo = new TMP_CharacterInfo[0];
        /// <summary>
        /// Stays empty in this stub, whereas TextMeshPro fills one entry per material the text
        /// uses.
        /// </summary>
        public TMP_MeshInfo[] meshInfo = new TMP_MeshInfo[0];

        internal void Parse(string text)
        {
            List<TMP_CharacterInfo> characters = new List<TMP_CharacterInfo>();
            List<TMP_LinkInfo> links = new List<TMP_LinkInfo>();
            for (int i = 0; i < text.Length; i++)
            {
                int end = text[i] == '<' ? text.IndexOf('>', i) : -1;
                if (end < 0)
                {
                    characters.Add(new TMP_CharacterInfo { character = text[i] });
                    continue;
                }
                string tag = text.Substring(i + 1, end - i - 1);
                // Any text between < and > is dropped as a tag in this stub; TextMeshPro prints a
                // tag it does not recognize as plain characters.
                if (tag.StartsWith("link="))
                {
                    links.Add(new TMP_LinkInfo { linkId = tag.Substring(5).Trim('"'), linkTextfirstCharacterIndex = characters.Count });
                }
                else if (tag == "/link" && links.Count > 0)
                {
                    TMP_LinkInfo link = links[links.Count - 1];
                    link.linkTextLength = characters.Count - link.linkTextfirstCharacterIndex;
                    link.linkText = new string(characters.Skip(link.linkTextfirstCharacterIndex).Select(c => c.character).ToArray());
                    links[links.Count - 1] = link;
                }
                i = end;
            }
            characterInfo = characters.ToArray();
            linkInfo = links.ToArray();
            linkCount = links.Count;
        }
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
