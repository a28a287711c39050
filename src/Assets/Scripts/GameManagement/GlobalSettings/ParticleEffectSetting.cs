/*
 * Serializable pairing of a particle system with a Vector3 position offset.
 */
using System;
using UnityEngine;

namespace Assets.Scripts.GameManagement.GlobalSettings
{
    [Serializable]
    public struct ParticleEffectSetting
    {
        public Vector3 Offset;
        public ParticleSystem System;
    }
}
