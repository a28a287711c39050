/*
 * Serializable switch plus a list of status-effect settings to remove when enabled.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Assets.Scripts.Gameplay.GlobalEvents
{

    [Serializable]
    public struct RemoveStatusEffects
    {
        public bool Enabled;
        public List<ApplyStatusEffectSetting> Effects;
    }
}
