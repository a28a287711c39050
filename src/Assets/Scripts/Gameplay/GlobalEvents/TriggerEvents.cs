/*
 * Serializable switch plus a list of global events to trigger when enabled.
 */
using System;
using System.Collections.Generic;

namespace Assets.Scripts.Gameplay.GlobalEvents
{

    [Serializable]
    public struct TriggerEvents
    {
        public bool Enabled;
        public List<GlobalEventSetting> Events;
    }
}
