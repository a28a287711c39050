/*
 * Runs the introductory slide show for the tutorial. Each Continue press moves to the next
 * localized slide. After the last slide it turns the tutorial on, marks the choice as made, hides
 * itself and asks the side holder to build the tutorial cards.
 */
using Assets.Scripts.Gameplay.Plants;
public class TutorialDisplay : PopUpComponent
{
    public ExposedButton ContinueButton;

    public TMPro.TextMeshProUGUI StartText; 
    public TranslationTerm[] StartSlides;

    private int _currentSlide;

    public override void Init(World world)
    {
        InitPopUp(null, PopUpWindowOption.AutoPause | PopUpWindowOption.AllClosed |
                          PopUpWindowOption.Unclosable | PopUpWindowOption.LockAllKeys);
        base.Init(world);
        ContinueButton.SetActive(true);

        // Starts hidden; Show makes it visible.
        gameObject.SetActive(false);
    }

    public override void Show(World world, bool show)
    {
        base.Show(world, show);

        if (show) UpdateStartScreen(world);
    }

    public override void UpdateUi(World world)
    {
        base.UpdateUi(world);
        if (!IsShown()) return;

        if (ContinueButton.Pressed())
        {
            _currentSlide++;
            UpdateStartScreen(world);
        }
    }

    private void UpdateStartScreen(World world)
    {
        // With an empty StartSlides array, showing the pop-up finishes the tutorial setup at once.
        if (_currentSlide < StartSlides.Length)
            HelperMethods.SetLocalizedString(StartText, StartSlides[_currentSlide].ToString());
        else
        {
            world.Tutorial.TutorialEnabled = true;
            world.Tutorial.TutorialDecided = true;
            Show(world, false);
            
            Game.SceneReferences.UIRoot.SideInformationHolder.SetupTutorial(world);
        }
    }
}
