/*
 * Asset for one selectable difficulty mode: translated texts, image, spawn settings, and tutorial,
 * options, default and hint flags.
 */
using UnityEngine;

[CreateAssetMenu(menuName = "ScriptableObjects/DifficultyModeSetting")]
public class DifficultyModeSetting : ScriptableObjectGUID {
    public TranslationTerm Name;
    public TranslationTerm Description;
    public Sprite Image;
    public BiomeSpawnSettings SpawnSettings;
    public bool HasTutorial;
    public bool HasDifficultySettings;
    public bool IsDefault;
    public bool ShowResearchHints;
}
