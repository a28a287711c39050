/*
 * Serializable pairing of sprite settings with a Vector3 position offset.
 */
using System;
using UnityEngine;

namespace Assets.Scripts.Settings.GraphicsSettings
{
    [Serializable]
    public struct SpriteSet
    {
        public Vector3 Offset;
        public SpriteSettings SpriteSettings;
    }
}
