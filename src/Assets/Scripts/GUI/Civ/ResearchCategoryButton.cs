/*
 * A button that stores one research category and shows its localized name; Pressed passes through
 * the wrapped button's press state.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class ResearchCategoryButton : MonoBehaviour
{
    public ExposedButton Button;

    public TextMeshProUGUI Label;

    public ResearchCategory Category { get; private set; }

    public void Init(ResearchCategory category)
    {
        Category = category;

        Label.text = HelperMethods.ToLocalizedString(Category);
    }

    public bool Pressed()
    {
        return Button.Pressed();
    }
}
