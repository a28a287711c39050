/*
 * Ordered temperature bands; Count is five, the number of bands declared before it.
 */
namespace Assets.Scripts.Gameplay.Plants
{
    public enum TemperatureType
    {
        Freezing,
        Cold,
        Normal,
        Hot,
        Torrid,
        Count
    }
}
