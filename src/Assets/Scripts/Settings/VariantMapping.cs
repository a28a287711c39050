/*
 * Serializable mapping from one source variant number to a list of target variant numbers.
 */
using System;

namespace Assets.Scripts.Settings
{
    [Serializable]
    public struct VariantMapping
    {
        public ushort SourceVariant;
        public ushort[] TargetVariants;
    }
}
