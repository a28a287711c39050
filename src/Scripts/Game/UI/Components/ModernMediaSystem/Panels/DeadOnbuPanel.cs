/*
 * Shows the final slideshow for one of three endings. The ending is chosen whenever Show runs,
 * from the animal's trust, the number of field occupants whose settings are listed as parasite
 * buildings, and true productivity. Show also resets the slide index and hides every slide of all
 * three endings. Each UpdateUi frame then turns on only the current slide of the chosen ending.
 * The continue button moves to the next slide; after the last one, the chosen ending's monument
 * research is toggled on and the panel hides.
 */
using MSLib.Linq;
using Assets.Scripts.Objects;
using UnityEngine;
using Assets.Scripts.Gameplay.Plants;

public class DeadOnbuPanel : PopUpComponent
{
    [System.Serializable]
    public class EndingResearchSetting
    {
        public ResearchSetting MonumentResearchSetting;
        public GameObject[] Slides;
    }

    public ExposedButton ContinueButton;
    public EndingResearchSetting CooperationEnding;
    public EndingResearchSetting OnbuEnding;
    public EndingResearchSetting PeopleEnding;

    private int _currentSlideIndex;
    private EndingResearchSetting _activeEnding;

    public override void Init(World world)
    {
        InitPopUp(null, PopUpWindowOption.AutoPause | PopUpWindowOption.AutoCloseOther | PopUpWindowOption.Unclosable | PopUpWindowOption.LockAllKeys);
        gameObject.SetActive(false);
        base.Init(world);
    }

    public override void Show(World world, bool show)
    {
        base.Show(world, show);
        _currentSlideIndex = 0;

        AnimalStatSettings animalSetting = Game.Settings.AnimalStatSettings;
        float trust = world.Animal.Stats[(int)AnimalSystem.Trust];
        float productivity = world.Productivity.TrueProductivity;
        int parasiteBuildingCount = WorldUtil.GetFieldOccupantCount(world, o => animalSetting.ParasiteBuildings.Contains(o.Settings));


        // The People ending is checked first, then Onbu, with Cooperation as the fallback. For
        // example, trust 10 under a maximum of 20, 5 parasite buildings over a minimum of 3 and
        // productivity 80 over a minimum of 50 select PeopleEnding, even if the Onbu thresholds
        // also match.
        if (trust <= animalSetting.VillagerEndingMaxTrust && 
            parasiteBuildingCount >= animalSetting.VillagerEndingMinParasiteBuildingAmount&&
            productivity >= animalSetting.VillagerEndingMinProductivity)
        {
            _activeEnding = PeopleEnding;
        }
        else if(trust >= animalSetting.OnbuEndingMinTrust &&
            parasiteBuildingCount <= animalSetting.OnbuEndingMaxParasiteBuildingAmount &&
            productivity <= animalSetting.OnbuEndingMaxProductivity)
        {
            _activeEnding = OnbuEnding;
        }
        else
        {
            _activeEnding = CooperationEnding;
        }

        // Every slide starts hidden; UpdateSlides reveals the current one on the next UpdateUi
        // frame.
        UpdateSettingSlides(CooperationEnding, false);
        UpdateSettingSlides(OnbuEnding, false);
        UpdateSettingSlides(PeopleEnding, false);
    }

    private void UpdateSlides()
    {
        //Show an Updated version of the ui
        UpdateSettingSlides(_activeEnding, true);
    }

    private void UpdateSettingSlides(EndingResearchSetting setting, bool active)
    {
        for (int i = 0; i < setting.Slides.Length; i++)
        {
            GameObject slide = setting.Slides[i];
            if (!active)
            {
                slide.gameObject.SetActive(false);
                continue;
            }
            slide.gameObject.SetActive(i == _currentSlideIndex);
        }
    }

    public override void UpdateUi(World world)
    {
        if (IsShown())
        {
            UpdateSlides();

            if (ContinueButton.Pressed())
            {
                _currentSlideIndex++;

                // With 3 slides, the third press raises the index to 3 and finishes the ending.
                if (_currentSlideIndex >= _activeEnding.Slides.Length)
                {
                    world.Research.ToggleResearch(_activeEnding.MonumentResearchSetting.ID, true);
                    Show(world, false);
                    
                }
            }
        }
    }
}
