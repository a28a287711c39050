/*
 * Selects between simple and curve-based probability settings.
 */
namespace Assets.Scripts.Settings
{
    public enum ProbabilityType
    {
        Simple,
        Curve
    }
}
