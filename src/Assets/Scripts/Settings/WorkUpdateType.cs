/// <summary>
/// Byte-backed choice of what drives a work update.
/// </summary>
public enum WorkUpdateType : byte
{
    Time,
    Heartbeat,
    Poop
}
