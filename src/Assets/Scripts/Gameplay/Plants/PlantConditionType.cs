/*
 * Categories of plant growing conditions, from ideal down to no growth.
 */
namespace Assets.Scripts.Gameplay.Plants
{
    public enum PlantConditionType
    {
        Ideal,
        Acceptable,
        Deadly,
        NoGrowth
    }
}
