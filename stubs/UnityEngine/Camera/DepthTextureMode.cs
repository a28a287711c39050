// Stand-in for UnityEngine.DepthTextureMode (Unity engine): which depth textures a camera renders.
using System;

namespace UnityEngine
{
    [Flags]
    public enum DepthTextureMode
    {
        None = 0,
        /// <summary>
        /// Unity also has DepthNormals and MotionVectors.
        /// </summary>
        Depth = 1
    }
}
