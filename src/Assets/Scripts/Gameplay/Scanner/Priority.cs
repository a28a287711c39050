/*
 * Byte-backed priority levels; Disabled, value zero, is the default of a new field.
 */
namespace Assets.Scripts.Gameplay.Scanner
{
    public enum Priority : byte
    {
        Disabled,
        Manual,
        No,
        Medium,
        High
    }
}
