/*
 * Detects the end of the game by finding a completed monument, waits, then shows that ending's
 * slideshow. UpdateUi checks the Cooperation, Onbu and People monument settings in that order
 * until one is complete, then sets world.ShowGameEndScreen. From then on it adds unscaled frame
 * time to world.TimeSinceEndScreen until that reaches the length of the end music's first clip.
 * After Delay seconds it moves the camera to the monument and shows the panel once, guarded by
 * world.GameEndScreenShown. PlayMusic reports whether the clip length has not been reached yet.
 */
using UnityEngine;
using Assets.Scripts.Gameplay.Plants;

public class GameEndPanel : PopUpComponent
{
    [System.Serializable]
    public class EndingMonumentSetting
    {
        public OccupantSettings MonumentSetting;
        public GameObject[] Slides;
    }

    /// <summary>
    /// Seconds of end-screen time before the panel opens. It must stay below the length of the
    /// first music clip, because the timer stops growing there.
    /// </summary>
    public float Delay;

    public ExposedButton ContinueButton;
    public ExposedButton DiscordButton;
    public ExposedButton RoadmapButton;
    public EndingMonumentSetting CooperationEnding;
    public EndingMonumentSetting OnbuEnding;
    public EndingMonumentSetting PeopleEnding;
    
    public MusicSetting EndMusic;

    private int _currentSlideIndex;
    private EndingMonumentSetting _activeEnding;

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

        UpdateSettingSlides(CooperationEnding,false);
        UpdateSettingSlides(OnbuEnding,false);
        UpdateSettingSlides(PeopleEnding , false);
    }

    private void UpdateSlides()
    {
        //Show an Updated version of the ui
        UpdateSettingSlides(_activeEnding , true);
    }

    private void UpdateSettingSlides(EndingMonumentSetting setting , bool active)
    {
        for(int i = 0; i < setting.Slides.Length; i++)
        {
            GameObject slide = setting.Slides[i];
            if(!active)
            {
                slide.gameObject.SetActive(false);
                continue;
            }
            slide.gameObject.SetActive(i == _currentSlideIndex);
        }
    }

    public override void UpdateUi(World world)
    {
        if (!world.ShowGameEndScreen)
        {
            // The first complete monument in this order wins. A null result leaves the flag unset,
            // so the check repeats next frame.
            _activeEnding = WorldUtil.HasCompleteOccupant(world, CooperationEnding.MonumentSetting) ?
                CooperationEnding :
                WorldUtil.HasCompleteOccupant(world, OnbuEnding.MonumentSetting) ?
                OnbuEnding :
                WorldUtil.HasCompleteOccupant(world, PeopleEnding.MonumentSetting) ?
                PeopleEnding :
                null;

            if (_activeEnding != null)
            {
                world.ShowGameEndScreen = true;
            }
        }

        if (world.ShowGameEndScreen && world.TimeSinceEndScreen < EndMusic.Layers[0].Clip.length)
        {
            world.TimeSinceEndScreen += world.Time.UnscaledDeltaTime;
        }

        if (!IsShown() && !world.GameEndScreenShown && world.ShowGameEndScreen && world.TimeSinceEndScreen > Delay)
        {
            // The camera moves to the first building with the monument's settings ID; if none is
            // found, it stays where it is.
            var monuments = FieldOccupantSystem.GetBuildings(world, h => h.SettingsId == _activeEnding.MonumentSetting.ID);
            if (monuments.Count > 0)
            {
                CameraMovementSystem.MoveCameraTowardsOccupant(world, monuments[0].ID);
            }

            Show(world, true);
            world.GameEndScreenShown = true;
        }

        if (IsShown())
        {
            UpdateSlides();
            if (ContinueButton.Pressed())
            {
                _currentSlideIndex++;

                if(_currentSlideIndex >= _activeEnding.Slides.Length)
                {
                    // Leaving the last slide hides the panel, and GameEndScreenShown keeps it from
                    // opening again.
                    Show(world, false);
                }
            }
        }

        if (DiscordButton.Pressed())
        {
            Application.OpenURL("https://community.example/discord");
        }
        if (RoadmapButton.Pressed())
        {
            Application.OpenURL("https://community.example/topic/early-access-roadmap/");
        }
    }


    /// <summary>
    /// Example: a 60 s clip keeps this true until 60 s of end-screen time have built up.
    /// </summary>
    public bool PlayMusic(World world)
    {
        return world.TimeSinceEndScreen < EndMusic.Layers[0].Clip.length;
    }
}
