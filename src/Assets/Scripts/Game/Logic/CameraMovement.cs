/*
 * Holds the camera's zoom, mode, ground position and transition state, and persists part of it in
 * a fixed binary order.
 */
using System.IO;
using UnityEngine;
using Utilities;

[System.Serializable]
public class CameraMovement
{
    public float ZoomTarget = 1;
    public float Zoom = 0.5f;
    public float ZoomDistance = 1;
    public bool IsInCameraTransition;
    public CameraMode SourceCameraMode;
    public CameraMode TargetCameraMode;
    public CameraMode CameraMode;
    public Vector3 GroundPosition;
    public Vector3 GroundPositionTarget;
    public Matrix4x4 PauseWorldToScreenMatrix;
    public Vector3 MouseDownPosition;
    public Quaternion CurrentRotation;
    public bool MovementDisabled;
    public bool IsDraggingWithMouse;
    public bool IsForcedMoving;
    public EntityID ForcedMovingID;
    public bool IsForcedMovingTarget;
    public Transform ForcedMovingTarget;
    public Vector3 ForcedTargetPosition;
    public float OriginalZoom;
    public Quaternion OriginalRotation;
    public Vector3 OriginalPosition;
    public float StrategyCameraZoom;
    public float RemainingCameraShakeTime;

    /// <summary>
    /// Writes only the transition flag, the three modes, the zoom values, both ground positions and
    /// the remaining shake time. Mouse, forced-move and original-view fields are not saved, and
    /// modes are stored as single bytes.
    /// </summary>
    public void Save(BinaryWriter writer)
    {
        writer.Write(IsInCameraTransition);
        writer.Write((byte)SourceCameraMode);
        writer.Write((byte)TargetCameraMode);
        writer.Write((byte)CameraMode);
        writer.Write(ZoomTarget);
        writer.Write(Zoom);
        writer.Write(ZoomDistance);
        writer.Write(StrategyCameraZoom);
        writer.Write(GroundPosition);
        writer.Write(GroundPositionTarget);
        writer.Write(RemainingCameraShakeTime);
    }

    /// <summary>
    /// Reads in the same order Save writes, and the mode bytes are cast straight back to
    /// CameraMode.
    /// </summary>
    public void Load(BinaryReader reader, uint version)
    {
        IsInCameraTransition = reader.ReadBoolean();
        SourceCameraMode = (CameraMode)reader.ReadByte();
        TargetCameraMode = (CameraMode)reader.ReadByte();
        CameraMode = (CameraMode)reader.ReadByte();
        ZoomTarget = reader.ReadSingle();
        Zoom = reader.ReadSingle();
        ZoomDistance = reader.ReadSingle();
        StrategyCameraZoom = reader.ReadSingle();
        GroundPosition = reader.ReadVector3();
        GroundPositionTarget = reader.ReadVector3();
        // Shake time was added at version 83, so older streams leave it at its current value.
        if (version >= 83)
        {
            RemainingCameraShakeTime = reader.ReadSingle();
        }
    }
}
