/// <summary>
/// Byte-backed worker job categories; General, value zero, is the default.
/// </summary>
public enum WorkerJobType : byte
{
    General,
    Construction,
    Transport,
    Harvest
}
