/*
 * Offers up to two research options that the player can start now and can afford. They are taken
 * from the global research list after filtering and sorting by recommendation. Each
 * ResearchChoiceItem writes clicks into _selectedResearch through SelectResearch and reads it back
 * through IsResearchSelected, so that field is the state the popup and its items share. Choices
 * are rebuilt whenever the popup is shown. Commit hides the popup and starts the selection, Cancel
 * only hides it, and the tech tree button hides it and opens the tree.
 */
using System.Collections.Generic;
using System.Linq;
using FMODUnity;
using I2.Loc;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Assets.Scripts.Gameplay.Plants;

public class NewResearchPopup : PopUpComponent
{
    public ExposedButton CancelButton;

    public ExposedButton CommitButton;

    public ExposedButton OpenTechTreeButton;

    public Transform ResearchChoiceParent;

    public ResearchChoiceItem ItemPrefab;

    public ExposedButtonListNavigator ChoiceNavigator;

    /// <summary>
    /// An item's Init sets this when it is the recommended option, and a click also sets it; every
    /// rebuild clears it.
    /// </summary>
    private ResearchSetting _selectedResearch;

    private List<ResearchChoiceItem> _choiceButtons;

    public override void Init(World world)
    {
        InitPopUp(null, PopUpWindowOption.AutoPause | PopUpWindowOption.AllClosed);
        base.Init(world);
        InitChoices(world);
        Show(world, false);
    }

    public void SelectResearch(ResearchSetting setting)
    {
        _selectedResearch = setting;
    }

    public bool IsResearchSelected(ResearchSetting setting)
    {
        return _selectedResearch == setting;
    }

    public override void Show(World world, bool show)
    {
        base.Show(world, show);
        if (show && CanShow())
        {
            InitChoices(world);
        }
    }

    /// <summary>
    /// Destroys the previous item objects and empties the navigator first, so repeated rebuilds
    /// never stack duplicates. If no research qualifies, the popup hides instead of showing an
    /// empty list.
    /// </summary>
    private void InitChoices(World world)
    {
        ChoiceNavigator.Children.Clear();
        foreach (Transform child in ResearchChoiceParent.transform)
        {
            Destroy(child.gameObject);
        }

        _choiceButtons = new List<ResearchChoiceItem>();
        _selectedResearch = null;
        int selectedIndex = -1;

        List<ResearchSetting> validResearch = Game.Settings.ResearchSettings
            .Where(r => r.Category != ResearchCategory.None)
            .Where(r => world.Research.IsReadyToBeResearched(r))
            .Where(r => world.Research.KnowledgeAmount >= r.KnowledgeCost)
            .ToList();
        
        validResearch.Sort(SortResearchForRecommendation);
        
        if (validResearch.Count > 0)
        {
            for (int i = 0; i < Mathf.Min(2, validResearch.Count); i++)
            {
                ResearchChoiceItem item = Instantiate(ItemPrefab, ResearchChoiceParent);
                // Only the first sorted choice can be flagged as recommended, and only when its
                // order is below Anything and hints are on. A recommended item selects itself
                // during Init.
                item.Init(world, this, validResearch[i], i == 0 && validResearch[i].RecommendationOrder < RecommendationLevel.Anything && Game.CurrentSaveFile.DifficultyMode.ShowResearchHints);                
                // Records the index of the first item after which a selection exists, so the
                // navigator focuses the recommended item; with no selection, focus falls back to
                // index 0.
                if (_selectedResearch != null && selectedIndex < 0)
                {
                    selectedIndex = i;
                }

                _choiceButtons.Add(item);
                ChoiceNavigator.Children.Add(item.Button);
            }

            Navigator.Init();
            ChoiceNavigator.Init();
            ChoiceNavigator.SelectChild(_selectedResearch != null ? selectedIndex : 0);
        }
        else
        {
            Show(world, false);
        }
    }

    /// <summary>
    /// Sorts ascending by RecommendationOrder, and ties go to the lower ResearchTier. For example,
    /// two entries with equal order and tiers 3 and 1 sort as tier 1, then tier 3.
    /// </summary>
    private int SortResearchForRecommendation(ResearchSetting a, ResearchSetting b)
    {        
        int result = a.RecommendationOrder.CompareTo(b.RecommendationOrder);
        if (result != 0)
        {
            return result;
        }

        return a.ResearchTier.CompareTo(b.ResearchTier);
    }

    public override void UpdateUi(World world)
    {
        if (!IsShown())
        {
            return;
        }

        base.UpdateUi(world);
        
        CommitButton.interactable = _selectedResearch != null;

        if (CancelButton.Pressed())
        {
            Show(world, false);
        }

        // Hides before starting. _selectedResearch still holds the choice here, because Show with
        // false does not run InitChoices in this class.
        if (CommitButton.Pressed())
        {            
            Show(world, false);
            ResearchSystem.StartResearch(world, _selectedResearch);
        }

        if (OpenTechTreeButton.Pressed())
        {
            Show(world, false);
            UISystem.ShowTechTree(world);
        }

        if (_choiceButtons != null)
        {
            foreach (ResearchChoiceItem choiceButton in _choiceButtons)
            {
                choiceButton.UpdateUi(world);
            }
        }
    }
}
