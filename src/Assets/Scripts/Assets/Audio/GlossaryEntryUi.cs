/*
 * Fills one glossary list row from one of several sources: a bare title, a glossary entry, a
 * resource, an occupant or an artifact. Every overload sets the localized title. The resource and
 * artifact overloads also set the icon, and all but the title-only overload record the source's
 * ID.
 */
using Assets.Scripts.Objects.Units;
using I2.Loc;
using Sirenix.OdinInspector;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class GlossaryEntryUi : MonoBehaviour
{
    public Image Icon;
    public TextMeshProUGUI TitleLabel;
    public ExposedButton Button;
    /// <summary>
    /// Init(string) leaves this unchanged, so a fresh row keeps 0.
    /// </summary>
    public short Id { get; private set; }


    public void Init(string title)
    {
        TitleLabel.SetLocalizedString(title);
    }


    public void Init(GlossaryEntry entry)
    {
        TitleLabel.SetLocalizedString(entry.Title.ToString());
        
        Id = entry.ID;
    }


    public void Init(ResourceSetting resource)
    {
        Icon.sprite = resource.Image.Sprite;
        TitleLabel.SetLocalizedString(resource.Name.ToString());

        Id = resource.ID;
    }


    public void Init(OccupantSettings building)
    {
        TitleLabel.SetLocalizedString(building.Name.ToString());

        Id = building.ID;
    }

    
    public void Init(ArtifactSetting artifact)
    {
        Icon.sprite = artifact.Icon;
        TitleLabel.SetLocalizedString(artifact.Name.ToString());

        Id = artifact.ID;
    }
}
