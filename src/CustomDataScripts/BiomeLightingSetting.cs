/*
 * Lighting data for a biome: gradients and curves for ambient, sky, primary light and fog, plus a
 * helper that blends the primary light between two rotations.
 */
using UnityEngine;

public class BiomeLightingSetting : ScriptableObject
{
    public Gradient AmbientColorGradient;
    public Gradient SkyColorGradient;

    public Gradient PrimaryLightColorGradient;
    public InterpolationCurve PrimaryLightIntensityCurve;
    [Space]
    public Vector3 PrimaryLightRotationMax;
    public Vector3 PrimaryLightRotationMin;
    public InterpolationCurve PrimaryLightRotationCurve;

    public Gradient FogColorGradient;
    public float FogStartDistance;
    public float FogEndDistance;

    /// <summary>
    /// The curve output is the blend factor, so 0 gives the Min rotation and 1 gives the Max.
    /// Quaternion.Lerp clamps its factor to 0–1, so any output outside that range holds at the
    /// ends.
    /// </summary>
    public Quaternion GetPrimaryLightRotation(float time) {
        return Quaternion.Lerp(Quaternion.Euler(PrimaryLightRotationMin), Quaternion.Euler(PrimaryLightRotationMax), PrimaryLightRotationCurve.Evaluate(time));
    }
}
