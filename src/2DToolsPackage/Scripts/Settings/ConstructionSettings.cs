/*
 * Inspector-edited data asset for construction: a notification position, a worker count with their
 * positions, sprite sets and particle effect settings. ConstructionWorkerCount is a byte, so it
 * ranges from 0 to 255.
 */
using System;
using UnityEngine;
using Sirenix.OdinInspector;
using Object = UnityEngine.Object;
using Assets.Scripts.Settings.GraphicsSettings;

namespace Assets.Scripts.Settings
{
    public class ConstructionSettings : ScriptableObjectGUID
    {
        public Vector3 NotificationPosition;
        public byte ConstructionWorkerCount;
        public Vector2[] ConstructionPositions;
        public SpriteSet[] Sprites;
        public OccupantParticleEffectSetting[] ParticleEffects;
    }
}
