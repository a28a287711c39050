/// <summary>
/// Extension on BuildingFunction flags: true only when every bit of comparison is set.
/// </summary>
public static class BuildingFunctionUtil
{
    public static bool Has(this BuildingFunction target, BuildingFunction comparison)
    {
        return (target & comparison) == comparison;
    }
}
