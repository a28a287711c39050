/*
 * Asset for one glossary entry: translated title and text, image, category, and order within the
 * category.
 */
using UnityEngine;

[CreateAssetMenu(menuName = "ScriptableObjects/GlossaryEntry")]
public class GlossaryEntry : ScriptableObjectGUID
{
    public TranslationTerm Title;
    public TranslationTerm Description;
    public Sprite Image;
    public GlossaryCategoryType Category;
    public int OrderInCategory = 0;
}
