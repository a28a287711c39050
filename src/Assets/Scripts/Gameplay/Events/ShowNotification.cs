/*
 * Serializable setting for showing a notification, with an enabled switch and a delay.
 */
using System;

namespace Assets.Scripts.Gameplay.Notification
{
    [Serializable]
    public struct ShowNotification
    {
        public float Delay;
        public bool Enabled;
        public NotificationSetting Notification;
    }
}
