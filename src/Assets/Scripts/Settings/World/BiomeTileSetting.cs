/*
 * Biome tile asset holding the color used for stomp particles.
 */
using UnityEngine;

[System.Serializable]
public class BiomeTileSetting : ScriptableObjectGUID
{
    public Color StompParticleColor;
}
