/*
 * Ordered poison levels; Count is five, the number of levels declared before it.
 */
namespace Assets.Scripts.Gameplay.Events
{
    public enum PoisonType
    {
        None,
        Low,
        Medium,
        High,
        VeryHigh,
        Count
    }
}
