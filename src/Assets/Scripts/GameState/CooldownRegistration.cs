using System.IO;

// The cooldown of one animal mission (Animal.AnimalMissionCooldowns, by mission ID). While Delayed the cooldown waits
// for the Requester building to finish the mission; then it runs for Cooldown seconds from StartTime.
public class CooldownRegistration
{
    public double StartTime;
    public float Cooldown;
    public bool Delayed;
    public FieldOccupantID Requester;

    public void Write(BinaryWriter writer)
    {
        writer.Write(StartTime);
        writer.Write(Cooldown);
        writer.Write(Delayed);
        writer.Write(Requester.ID);
    }

    public static CooldownRegistration Load(BinaryReader reader, uint version)
    {
        return new CooldownRegistration
        {
            StartTime = reader.ReadDouble(),
            Cooldown = reader.ReadSingle(),
            Delayed = reader.ReadBoolean(),
            Requester = new FieldOccupantID(reader.ReadUInt16())
        };
    }
}
