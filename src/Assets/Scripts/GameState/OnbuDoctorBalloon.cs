using System.IO;
using UnityEngine;
using Utilities;
using Assets.Scripts.Settings;

// The doctor's balloon: once the doctors' mission has started it rises from the building to a part of the Onbu's
// body, stays there while they treat it, and comes back when Duration is over.
public class OnbuDoctorBalloon : AnimalWorldInteraction
{
    public Transform Balloon;
    [EnumArray(typeof(OnbuBodypartLocation))]
    public Vector3[] BodypartPositions;

    [HideInInspector] public OnbuBodypartLocation BodypartLocation;
    [HideInInspector] public float Duration;

    protected override InteractionType Type => InteractionType.DoctorBalloon;

    protected override unsafe bool CanStart(World world, FieldOccupant occupant)
    {
        return occupant.Cold->Work.Type == WorkType.AnimalMission && occupant.Cold->Work.Started;
    }

    protected override void Place(float elapsed)
    {
        Vector3 from = StartPoint + Game.Settings.AnimalStatSettings.RelativeBallonSpawnPoint;
        Vector3 to = BodypartPositions[(int) BodypartLocation];
        float travelTime = Duration * 0.25f;
        float progress = travelTime > 0
            ? Mathf.Min(elapsed, Duration - elapsed) / travelTime
            : 1f;
        Balloon.position = Vector3.Lerp(from, to, Mathf.Clamp01(progress));
    }

    protected override bool UpdatePlaying(World world, float elapsed)
    {
        Place(elapsed);
        return elapsed >= Duration;
    }

    protected override void SaveData(BinaryWriter writer)
    {
        writer.Write((byte) BodypartLocation);
        writer.Write(Duration);
    }

    protected override void LoadData(BinaryReader reader, uint version)
    {
        BodypartLocation = (OnbuBodypartLocation) reader.ReadByte();
        Duration = reader.ReadSingle();
    }
}
