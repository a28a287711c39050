/// <summary>
/// State of the running game that is not part of a save: the loaded world and debug switches (Game.Data).
/// </summary>
public class RuntimeData
{
    public World World;
    public DebugData DebugData;
    public bool FinishedLoading;
    public bool FirstSessionStart = true;
    public bool FirstTimePlaying = true;
}
