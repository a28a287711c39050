/*
 * A card for one option in the new-research popup. Init fills the name, description, icon,
 * estimated time and knowledge cost once. UpdateUi sends clicks to the popup's shared selection
 * and mirrors that selection as a toggle.
 */
using FMODUnity;
using I2.Loc;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class ResearchChoiceItem : MonoBehaviour
{
    public TextMeshProUGUI NameLabel;

    public TextMeshProUGUI DescriptionLabel;

    public TextMeshProUGUI ResearchTimeLabel;

    [Space]
    public Image ResearchImage;
    
    public Image RecommendedImage;

    [Space]
    public GameObject KnowledgeIconParent;
    
    public TextMeshProUGUI KnowledgeIconLabel;

    public GameObject KnowledgeCostParent;
    
    public TextMeshProUGUI KnowledgeCostLabel;
    
    [Space]
    public ExposedButton Button;
    
    private ResearchSetting _setting;

    private NewResearchPopup _parent;
    
    public void Init(World world, NewResearchPopup parent, ResearchSetting setting, bool isRecommended)
    {
        _parent = parent;
        _setting = setting;
        
        HelperMethods.SetLocalizedString(NameLabel, _setting.GetName());

        HelperMethods.SetLocalizedString(DescriptionLabel, _setting.GetDescription());
        
        ResearchImage.sprite = _setting.GetIcon();

        // The estimate divides the base duration by ResearchSpeed only when workers are assigned;
        // for example, 120 at speed 1.5 shows 80. With no workers, the raw duration is shown.
        string duration = ResearchSystem.GetNumberOfResearchWorkers(world) > 0 ? (_setting.GetDuration() / world.Research.ResearchSpeed).ToTimeString() : _setting.GetDuration().ToTimeString();
        string estimate = LocalizationManager.GetTermTranslation("MainScene/ResearchPopup/Estimate", false);
        LocalizationManager.ApplyLocalizationParams(ref estimate, "ResearchTime", duration);
        estimate = LocalizationManager.FixRTL_IfNeeded(estimate);
        ResearchTimeLabel.text = estimate;

        RecommendedImage.gameObject.SetActive(isRecommended);
        if (isRecommended)
        {
            // Selecting here is how the popup gets its default choice before any click.
            parent.SelectResearch(_setting);
        }

        int cost = _setting.KnowledgeCost;

        KnowledgeIconParent.SetActive(cost > 0);
        KnowledgeIconLabel.text = cost.ToString();

        // Both cost displays are hidden for free research, but their texts are still set.
        KnowledgeCostParent.SetActive(cost > 0);
        string knowledgeCost = LocalizationManager.GetTranslation("Research/_Common/KnowledgeCost", false);
        LocalizationManager.ApplyLocalizationParams(ref knowledgeCost, "Amount", cost.ToString());
        knowledgeCost = LocalizationManager.FixRTL_IfNeeded(knowledgeCost);
        KnowledgeCostLabel.text = knowledgeCost;
    }

    public void UpdateUi(World world)
    {
        if (Button.Pressed())
        {
            _parent.SelectResearch(_setting);
        }

        // The toggle state is recomputed on every update, so picking one card makes the others
        // show as deselected.
        Button.Toggle(_parent.IsResearchSelected(_setting));
    }
}
