/*
 * Holds the biome transition tiles and builds a square lookup from a pair of biome indices to the
 * tile that joins them. CreateLookupTable must run after Game.Settings.BiomeSettings is filled and
 * before BiomeTileLookup is read. Index i is the previous biome and j the next, matched through
 * each biome's BiomeTile ID. Pairs without a matching tile stay null.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Assets.Scripts.Systems;

using UnityEngine;

public class BiomeTrackSettings : ScriptableObject
{
    public List<BiomeTile> BiomeTiles;
    public BiomeTile[,] BiomeTileLookup;

    public float BiomeSettingsLerpDuration;

    public float FloorHeightOffset = -92.4f;
    public float BiomeTileSize = 500;
    public float EventPositionXOffset;
    public float AnimalBaseSpeed = 3.5f;

    public void CreateLookupTable()
    {
        int biomeCount = Game.Settings.BiomeSettings.Length;
        BiomeTileLookup = new BiomeTile[biomeCount, biomeCount];

        for (int i = 0; i < biomeCount; i++)
        {
            for (int j = 0; j < biomeCount; j++)
            {
                var biomeA = Game.Settings.BiomeSettings[i];
                var biomeB = Game.Settings.BiomeSettings[j];

                // If several tiles match a pair, the first one in BiomeTiles wins.
                BiomeTileLookup[i, j] = BiomeTiles.FirstOrDefault(t => t.PreviousBiome.ID == biomeA.BiomeTile.ID && t.NextBiome.ID == biomeB.BiomeTile.ID);
            }
        }
    }
}

[Serializable]
public class BiomeTile
{
    public BiomeTileSetting PreviousBiome;
    public BiomeTileSetting NextBiome;

    public BiomeTileBehaviour TilePrefab;
}
