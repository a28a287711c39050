/*
 * Fills a hover tooltip for one research entry and refreshes its status every frame. Init must run
 * first: it stores the setting and writes the name, description, knowledge cost and, for building
 * research, the construction cost grid. UpdateUi does nothing until a setting is stored. It then
 * picks one of three states in order: researched, currently being researched, or not yet
 * researched. Each branch sets the status labels and whether the knowledge cost is visible, while
 * only the last branch updates the not-enough-knowledge warning.
 */
using System.Linq;
using I2.Loc;
using TMPro;
using UnityEngine;

public class ResearchItemTooltip : MonoBehaviour
{
    public TextMeshProUGUI NameLabel;
    public TextMeshProUGUI DescriptionLabel;

    public TextMeshProUGUI StatusLabel;

    public TextMeshProUGUI StatusDescriptionLabel;

    [Space]
    public GameObject KnowledgeCostParent;
    public TextMeshProUGUI KnowledgeCostLabel;
    public GameObject NotEnoughKnowledgeWarning;

    [Space]
    public GameObject BuildingCostParent;

    public ResourceGrid BuildingCostGrid;

    public ResearchSetting Setting { get; private set; }

    public void Init(World world, ResearchSetting setting)
    {
        Setting = setting;
        HelperMethods.SetLocalizedString(NameLabel, Setting.GetName());
        HelperMethods.SetLocalizedString(DescriptionLabel, Setting.GetDescription());

        // The cost text below is still built when the cost is zero and its parent is hidden.
        KnowledgeCostParent.SetActive(Setting.KnowledgeCost > 0);
        string knowledgeCostText = LocalizationManager.GetTranslation("Research/_Common/KnowledgeCost");
        LocalizationManager.ApplyLocalizationParams(ref knowledgeCostText, "Amount", Setting.KnowledgeCost.ToString());
        knowledgeCostText = LocalizationManager.FixRTL_IfNeeded(knowledgeCostText);

        KnowledgeCostLabel.text = knowledgeCostText;

        BuildingCostParent.SetActive(Setting.IsBuildingResearch);
        if (Setting.IsBuildingResearch)
        {
            BuildingCostGrid.InitFromCost(world, Setting.Occupant.Building.ConstructionCost);
        }
    }

    public void UpdateUi(World world)
    {
        if (Setting == null)
        {
            return;
        }

        // Re-enabled on every call because the researched branch and the default branch switch it
        // off; without this it would stay hidden after the state changes to researching.
        StatusDescriptionLabel.enabled = true;
        if (world.Research.IsUnlocked(Setting))
        {
            HelperMethods.SetLocalizedString(StatusLabel, LocalizationManager.GetTermTranslation("MainScene/ResearchTree/Status/Researched"));
            StatusDescriptionLabel.enabled = false;

            // A finished research has no cost left to show; the warning object keeps whatever
            // state the last branch gave it.
            KnowledgeCostParent.SetActive(false);

            return;
        }

        if (world.Research.CurrentResearchId == Setting.ID)
        {
            HelperMethods.SetLocalizedString(StatusLabel, LocalizationManager.GetTermTranslation("MainScene/ResearchTree/Status/Researching"));
            // A false result shows the no-scientists term instead of a remaining time.
            if (world.Research.CalculateRemainingResearchTime(out float remainingTime))
            {
                string timeToFinish = LocalizationManager.GetTermTranslation("MainScene/ResearchTree/Status/TimeToFinish");
                LocalizationManager.ApplyLocalizationParams(ref timeToFinish, "Time", HelperMethods.ToTimeString(remainingTime));
                timeToFinish = LocalizationManager.FixRTL_IfNeeded(timeToFinish);

                HelperMethods.SetLocalizedString(StatusDescriptionLabel, timeToFinish);
            }
            else
            {
                HelperMethods.SetLocalizedString(StatusDescriptionLabel, LocalizationManager.GetTermTranslation("MainScene/ResearchTree/NoScientists"));
            }

            // The cost is shown only while it is above zero and the current research has not
            // started yet.
            KnowledgeCostParent.SetActive(Setting.KnowledgeCost > 0 && !world.Research.CurrentResearchStarted);

            return;
        }

        // With at least one research worker, the base duration is divided by the research speed,
        // e.g. 120 at speed 1.5 gives 80; with no workers the raw duration is shown.
        float estimatedTime = ResearchSystem.GetNumberOfResearchWorkers(world) > 0 ? Setting.GetDuration() / world.Research.ResearchSpeed : Setting.GetDuration();
        string estimatedTimeText = LocalizationManager.GetTermTranslation("MainScene/ResearchTree/Status/EstimatedTime");
        LocalizationManager.ApplyLocalizationParams(ref estimatedTimeText, "Time", HelperMethods.ToTimeString(estimatedTime));
        estimatedTimeText = LocalizationManager.FixRTL_IfNeeded(estimatedTimeText);

        HelperMethods.SetLocalizedString(StatusLabel, estimatedTimeText);
        StatusDescriptionLabel.enabled = false;

        // A restriction takes priority over missing prerequisites, and only one message is shown;
        // if neither applies the description stays disabled.
        if (world.Research.IsResearchRestricted(Setting))
        {
            StatusDescriptionLabel.enabled = true;
            HelperMethods.SetLocalizedString(StatusDescriptionLabel, LocalizationManager.GetTermTranslation("MainScene/ResearchTree/Status/NotInDemo"));
        }
        else if (Setting.RequiredResearch.Any(r => !world.Research.IsUnlocked(r)))
        {
            StatusDescriptionLabel.enabled = true;
            HelperMethods.SetLocalizedString(StatusDescriptionLabel, LocalizationManager.GetTermTranslation("MainScene/ResearchTree/Status/ResearchParent"));
        }

        KnowledgeCostParent.SetActive(Setting.KnowledgeCost > 0);
        // For example, 30 knowledge against a cost of 50 shows the warning, and 50 against 50
        // hides it.
        NotEnoughKnowledgeWarning.SetActive(world.Research.KnowledgeAmount < Setting.KnowledgeCost);
    }
}
