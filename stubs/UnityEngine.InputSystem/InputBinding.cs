// Stand-in for UnityEngine.InputSystem.InputBinding (Unity Input System): one binding of an action, as read from the
// .inputactions JSON, with its override.
using System;

namespace UnityEngine.InputSystem
{
    [Serializable]
    public struct InputBinding
    {
        public string name { get; set; }
        public string id { get; set; }
        public string path { get; set; }
        public string overridePath { get; set; }
        public string interactions { get; set; }
        public string processors { get; set; }
        public string groups { get; set; }
        public string action { get; set; }
        public bool isComposite { get; set; }
        public bool isPartOfComposite { get; set; }

        public string effectivePath => overridePath ?? path;

        public static InputBinding MaskByGroup(string group)
        {
            return new InputBinding { groups = group };
        }

        internal bool Matches(InputBinding mask)
        {
            if (mask.path != null && !string.Equals(mask.path, effectivePath, StringComparison.OrdinalIgnoreCase))
            {
                return false;
            }
            if (mask.groups != null)
            {
                if (groups == null)
                {
                    return false;
                }
                string[] mine = groups.Split(';');
                foreach (string group in mask.groups.Split(';'))
                {
                    if (Array.Exists(mine, g => string.Equals(g, group, StringComparison.OrdinalIgnoreCase)))
                    {
                        return true;
                    }
                }
                return false;
            }
            return true;
        }

        public override string ToString()
        {
            return (action != null ? action + ":" : "") + effectivePath;
        }
    }
}
