/*
 * Data asset giving an artifact a name, description and icon, along with a list of biomes.
 */
using UnityEngine;

public class ArtifactSetting : ScriptableObjectGUID
{
    public TranslationTerm Name;
    public TranslationTerm Description;
    public Sprite Icon;
    public BiomeSetting[] Biomes;
}
