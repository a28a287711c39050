/*
 * Serializable popup setting: an enabled flag, a delay and a popup type, plus an optional camera
 * change with its own delay, a target camera mode and an occupant to move to.
 */
using System;
using Assets.Scripts.GameManagement.Components;
using Assets.Scripts.Gameplay.Cameras;
using Assets.Scripts.Gameplay.Occupants;
using Assets.Scripts.Gameplay.Systems.Battle;

namespace Assets.Scripts.Gameplay.Notification
{
    [Serializable]
    public struct ShowPopup
    {
        public float Delay;
        public bool Enabled;
        public EPopupType PopupType;
        public bool ChangeCameraMovement;
        public float MovementDelay;

        public CameraMode CameraTarget;

        public OccupantSettings MoveToOccupant;
    }
}
