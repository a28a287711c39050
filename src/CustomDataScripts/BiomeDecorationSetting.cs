/*
 * Asset holding only the world map model for a biome decoration.
 */
using UnityEngine;

public class BiomeDecorationSetting : ScriptableObjectGUID
{
    public WorldMapModelSetting MapModel;
}
