/*
 * Shows the research tree as a pop-up window with one tab button per research category. Init
 * registers the confirmation dialog as a child, builds the category buttons and the tree for the
 * default category, and then hides the window. While the window is shown, UpdateUi rebuilds
 * everything when the language code changes, and switches category and refills the tree when
 * another tab is pressed. It also picks the recommended research, refreshes every item, and writes
 * the progress bar, the researcher status and the knowledge amount. FillResearchTree destroys and
 * recreates all items, so ResearchItems and GetItem reflect only the category filled last.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using I2.Loc;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Assets.Scripts.Gameplay.Plants;

public class ResearchWindow : PopUpComponent
{
    [Space]
    public Transform ResearchParent;

    public GameObject TierContainerPrefab;
    public ResearchItem ResearchPrefab;
    public ScrollRect ScrollRect;

    public Transform CategoryParent;
    public ResearchCategoryButton CategoryButtonPrefab;

    [Space]
    public Transform[] LineParents;

    [Space]
    public float ItemSpacing = 200f;

    [Space]
    public TextMeshProUGUI StatusText;
    public TextMeshProUGUI KnowledgeAmount;
    public ProgressBar ResearchProgressBar;
    public Transform ResearchProgressSection;
    public ExposedButton BackButton;
    public ConfirmationDialog ResearchConfirmationDialog;
    public GameObject ResearchRecommendationHint;

    /// <summary>
    /// Filled by FillResearchTree in tier order and replaced on every fill; null until the first
    /// fill.
    /// </summary>
    internal List<ResearchItem> ResearchItems;

    public ResearchSetting RecommendedResearch { get; private set; }
    private List<ResearchCategoryButton> _categoryButtons;

    private ResearchCategory _currentCategory;
    /// <summary>
    /// Language code the tree was last built with; it is compared every frame to trigger a rebuild.
    /// </summary>
    private string _currentLanguage;

    public override void Init(World world)
    {
        InitPopUp(Game.Settings.GameActionSettings.OpenReseachTreeAction, PopUpWindowOption.Parent | PopUpWindowOption.AutoPause | PopUpWindowOption.AutoCloseOther);
        if (Children == null)
        {
            Children = new List<CloseableUIComponent>();
        }

        // Cleared before adding, so that repeated Init calls do not register the dialog twice.
        Children.Clear();
        Children.Add(ResearchConfirmationDialog);

        this.BuildUpPopUp(world);

        base.Init(world);
        gameObject.SetActive(false);
    }

    public override void UpdateUi(World world)
    {
        if (!IsShown())
        {
            return;
        }

        base.UpdateUi(world);

        // A language change rebuilds both the tabs and the tree, which also resets the category to
        // Village.
        if (_currentLanguage != LocalizationManager.CurrentLanguageCode)
        {
            _currentLanguage = LocalizationManager.CurrentLanguageCode;
            this.BuildUpPopUp(world);
        }

        foreach (var item in _categoryButtons)
        {
            // Pressing the tab that is already shown does nothing, so the tree is not rebuilt
            // needlessly.
            if (item.Pressed() && item.Category != _currentCategory)
            {
                _currentCategory = item.Category;
                FillResearchTree(world);
            }

            // Called on every frame and for every button, so exactly the tab matching the current
            // category appears toggled on.
            item.Button.Toggle(item.Category == _currentCategory);
        }

        if (BackButton.Pressed())
        {
            Show(world, false);
        }

        // Recomputed from scratch every frame. Among items that are ready to research or are the
        // current research, the lowest RecommendationOrder wins. On a tie the first item in list
        // order is kept, because the comparison is strict. If no item qualifies, the result stays
        // null.
        int minDistance = int.MaxValue;
        RecommendedResearch = null;

        if (ResearchItems != null)
        {
            foreach (var item in ResearchItems)
            {
                if ((world.Research.IsReadyToBeResearched(item.Setting) || world.Research.CurrentResearch == item.Setting))
                {
                    if (item.Setting.RecommendationOrder < minDistance)
                    {
                        minDistance = item.Setting.RecommendationOrder;
                        RecommendedResearch = item.Setting;
                    }
                }

                // Every flag is reset in this full pass before any UpdateLineHover call, and all
                // hover passes finish before any item's UpdateUi runs, so each item sees only this
                // frame's hover state.
                item.IsChildTechHovered = false;
            }

            foreach (var item in ResearchItems)
            {
                item.UpdateLineHover(world);
            }

            foreach (var item in ResearchItems)
            {
                item.UpdateUi(world);
            }
        }

        ResearchRecommendationHint.SetActive(Game.CurrentSaveFile.DifficultyMode.ShowResearchHints);

        int numberOfResearchWorkers = ResearchSystem.GetNumberOfResearchWorkers(world);
        int numberOfResearchBuildings = ResearchSystem.GetNumberOfResearchBuildingss(world);

        if (world.Research.CurrentResearch != null)
        {
            ResearchProgressSection.gameObject.SetActive(true);
            // The bar runs from 0 to 100, and the percentage is truncated, e.g. 0.457 becomes 45.
            ResearchProgressBar.UpdateUi(world.Research.CurrentResearch.GetName(), 100, (int)(world.Research.ResearchPercentage * 100));
        }
        else
        {
            ResearchProgressSection.gameObject.SetActive(false);
        }

        // Three cases for the status text: at least one worker shows the worker count and the
        // speed; research buildings without workers show the no-scientists term; no research
        // buildings at all shows the no-buildings term.
        if (numberOfResearchWorkers >= 1)
        {
            // Speed is shown as a whole percent, e.g. 1.25 becomes "125".
            string researchSpeed = (world.Research.ResearchSpeed * 100).ToString("F0");

            string researchText = LocalizationManager.GetTermTranslation("MainScene/ResearchTree/ResearcherStatus");
            LocalizationManager.ApplyLocalizationParams(ref researchText, "ScientistCount", numberOfResearchWorkers.ToString());
            LocalizationManager.ApplyLocalizationParams(ref researchText, "Speed", researchSpeed.ToString());
            researchText = LocalizationManager.FixRTL_IfNeeded(researchText);
            HelperMethods.SetLocalizedString(StatusText, researchText);
        }
        else if (numberOfResearchBuildings > 0)
        {
            HelperMethods.SetLocalizedString(StatusText, LocalizationManager.GetTermTranslation("MainScene/ResearchTree/NoScientists"));
        }
        else
        {
            HelperMethods.SetLocalizedString(StatusText, LocalizationManager.GetTermTranslation("MainScene/ResearchTree/NoBuildings"));
        }
        KnowledgeAmount.text = $"{world.Research.KnowledgeAmount}";
    }

    private void FillResearchTree(World world)
    {
        // Recording the language here stops UpdateUi from triggering another rebuild right after
        // this fill.
        _currentLanguage = LocalizationManager.CurrentLanguageCode;
        this.ResearchItems = new List<ResearchItem>();

        // clear
        foreach (Transform item in ResearchParent.transform)
        {
            // Unity defers Destroy to the end of the frame, so the loop can keep walking the
            // children it is destroying, and the old objects vanish only then.
            Destroy(item.gameObject);
        }

        foreach (Transform lineParent in LineParents)
        {
            foreach (Transform item in lineParent)
            {
                Destroy(item.gameObject);
            }
        }

        // init
        var researchSettings = Game.Settings.ResearchSettings.Where(r => r.Category == _currentCategory).ToArray();
        // Max throws on an empty sequence, so the current category must contain at least one
        // research setting.
        int numTiers = researchSettings.Max(r => r.ResearchTier) + 1;

        for (int tier = 0; tier <= numTiers; tier++)
        {
            // Each tier gets its own container, created in ascending tier order; within a tier,
            // items keep the order of the settings array.
            var tierContainer = Instantiate(TierContainerPrefab, ResearchParent);

            foreach (var setting in researchSettings.Where(r => r.ResearchTier == tier))
            {
                var researchItem = Instantiate(ResearchPrefab, tierContainer.transform);
                researchItem.Init(world, this, setting);

                ResearchItems.Add(researchItem);
            }
        }

        ScrollRect.Rebuild(CanvasUpdate.Layout);
    }

    public ResearchItem GetItem(ResearchSetting setting)
    {
        // Returns null for a setting outside the category currently shown, because items exist
        // only for that category.
        return this.ResearchItems.FirstOrDefault(i => i.Setting == setting);
    }

    private void BuildUpPopUp(World world)
    {
        if (_categoryButtons == null)
        {
            _categoryButtons = new List<ResearchCategoryButton>();
        }

        foreach (Transform item in CategoryParent)
        {
            Destroy(item.gameObject);
        }

        _categoryButtons.Clear();

        // Every rebuild starts on this category, so the tree filled below always matches a known
        // tab.
        _currentCategory = ResearchCategory.Village;

        // Creates one button per enum value by casting the indices 1 up to count minus 1, so the
        // enum's first value gets no tab, and the cast relies on the values being consecutive
        // integers.
        for (int i = 1; i < Enum.GetValues(typeof(ResearchCategory)).Length; i++)
        {
            var buttonCategory = Instantiate(CategoryButtonPrefab, CategoryParent);
            buttonCategory.Init((ResearchCategory)i);
            _categoryButtons.Add(buttonCategory);
        }

        this.FillResearchTree(world);
    }
}
