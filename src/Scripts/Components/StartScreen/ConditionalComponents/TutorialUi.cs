/*
 * Drives one tutorial card in the side column: title, description, hint, one objective row per
 * objective, and status icons. Init fills the card from a TutorialSetting. The holder then calls
 * UpdateUi each frame, which refreshes the texts and rows, handles the glossary and minimize
 * buttons, and reports failure or completion back through the holder's ClearTutorial. The holder
 * then calls MarkAsCompletedAndClose, which swaps the status sprites and starts a delayed fade
 * that destroys the card. Showing and hiding both go through StartShowCoroutine, so only one fade
 * runs at a time.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using I2.Loc;
using UnityEngine;
using UnityEngine.UI;

public class TutorialUi : MonoBehaviour
{
    public CanvasGroup Canvas;

    public TMPro.TextMeshProUGUI Title;
    public TMPro.TextMeshProUGUI Description;

    public Transform ObjectiveHolder;
    public TutorialObjectiveUi ObjectivePrefab;
    public TMPro.TextMeshProUGUI Hint;

    public ExposedButton GlossaryButton;

    [Space]
    public ExposedButton MaximizeButton;
    public ExposedButton MaximizeButton2;
    public ExposedButton MinimizedButton;

    public GameObject MainPanel;
    public GameObject MinimizedPanel;

    [Space]
    public Sprite InProgressSprite;
    public Sprite CompletedSprite;
    public Sprite FailedSprite;
    public List<Image> StatusImages;
    
    [Space]
    public float FadeTime = 0.5f;
    /// <summary>
    /// Delay before a closing card starts fading; it is also part of the delay the holder gives new
    /// cards.
    /// </summary>
    public float CompletionTimer = 1.5f;

    private TutorialSetting _tutorial;
    private List<TutorialObjectiveUi> _objectives;
    
    private bool _isMinimized;

    /// <summary>
    /// Kept so that starting a new fade can stop the one already running.
    /// </summary>
    private Coroutine _showCoroutine;

    
    public void Init(World world, TutorialSetting setting)
    {
        _tutorial = setting;
        HelperMethods.SetLocalizedString(Title, _tutorial.Title.ToString());
        HelperMethods.SetLocalizedString(Description, _tutorial.Description.ToString());
        HelperMethods.SetLocalizedString(Hint, _tutorial.Hint.ToString());
        // A blank hint is hidden here, and UpdateUi does not show it again.
        if (string.IsNullOrWhiteSpace(_tutorial.Hint.ToString())) Hint.gameObject.SetActive(false);

        // Removes rows already under the holder before adding one row per objective.
        foreach (Transform trans in ObjectiveHolder) Destroy(trans.gameObject);

        _objectives = new List<TutorialObjectiveUi>();
        foreach (ITutorialObjective objective in setting.Objectives)
        {
            TutorialObjectiveUi ui = Instantiate(ObjectivePrefab, ObjectiveHolder);
            ui.Init(world, objective);
            _objectives.Add(ui);
        }

        StatusImages.ForEach(i =>
        {
            i.sprite = InProgressSprite;
            i.SetNativeSize();
        });
        
        _isMinimized = false;
        MainPanel.gameObject.SetActive(true);
        MinimizedPanel.gameObject.SetActive(false);
    }

    public void UpdateUi(World world)
    {
        HelperMethods.SetLocalizedString(Title, _tutorial.Title.ToString());
        HelperMethods.SetLocalizedString(Description, _tutorial.Description.ToString());
        HelperMethods.SetLocalizedString(Hint, _tutorial.Hint.ToString());
        
        // Failed and cleared cards both go to ClearTutorial; MarkAsCompletedAndClose later picks
        // their sprite from TutorialClearStatus.
        if (world.Tutorial.IsTutorialFailed(world, _tutorial))
        {
            Game.SceneReferences.UIRoot.SideInformationHolder.ClearTutorial(this);
        }
        else if (world.Tutorial.IsTutorialCleared(world, _tutorial))
        {
            Game.SceneReferences.UIRoot.SideInformationHolder.ClearTutorial(this);
        }

        foreach (TutorialObjectiveUi objectiveUi in _objectives)
        {
            objectiveUi.UpdateUi(world);
        }

        if (GlossaryButton.Pressed() && _tutorial.GlossaryEntry != null)
        {
            Game.SceneReferences.UIRoot.Glossary.DisplayEntry(_tutorial.GlossaryEntry.name, false);
        }

        // MaximizeButton or MaximizeButton2 sets the minimized state and MinimizedButton clears
        // it; if both are pressed in one frame, the later check wins and the card is minimized.
        if (MinimizedButton.Pressed()) _isMinimized = false;
        if (MaximizeButton.Pressed() || MaximizeButton2.Pressed()) _isMinimized = true;
        MainPanel.SetActive(!_isMinimized);
        MinimizedPanel.SetActive(_isMinimized);
        
        // Mirrors the first button's hover state onto the second.
        MaximizeButton2.ForceHover(MaximizeButton.IsHover());
    }

    public void StartShowCoroutine(bool show, float waitTime)
    {
        // The coroutine runs on UIRoot because this object can be inactive when a fade is
        // scheduled, and Unity cannot start a coroutine on an inactive object.
        if (_showCoroutine != null) Game.SceneReferences.UIRoot.StopCoroutine(_showCoroutine);
        _showCoroutine = Game.SceneReferences.UIRoot.StartCoroutine(Show(show, waitTime));
    }

    private IEnumerator Show(bool show, float waitTime)
    {
        // The realtime wait and the unscaled delta keep fades running while the game is paused.
        yield return new WaitForSecondsRealtime(waitTime);
        if (show)
        {
            Canvas.alpha = 0;
            gameObject.SetActive(true);
        }
        
        float startAlpha = Canvas.alpha;
        float targetAlpha = show ? 1 : 0;

        float alphaProgress = 0;
        while (alphaProgress < 1)
        {
            // At 60 fps with FadeTime 0.5, each step adds about 0.033, so a fade takes about 30
            // frames; Lerp clamps any overshoot to the target.
            alphaProgress += Time.unscaledDeltaTime * (1 / FadeTime);
            Canvas.alpha = Mathf.Lerp(startAlpha, targetAlpha, alphaProgress);
            yield return true;
        }
        
        // A hide fade ends by destroying the card.
        if (!show) Destroy(gameObject);
    }

    public void MarkAsCompletedAndClose(World world)
    {
        StatusImages.ForEach(i =>
        {
            // Indexed by tutorial ID: true gives the completed sprite, false the failed one.
            bool isCompleted = world.Tutorial.TutorialClearStatus[_tutorial.ID];
            i.sprite = isCompleted ? CompletedSprite : FailedSprite;
            i.SetNativeSize();
        });
        StartShowCoroutine(false, CompletionTimer);
    }

    public bool MinimizedObjectiveFulfilled(ITutorialObjective objective)
    {
        // True only while the card is minimized and one of its rows holds this exact objective;
        // fulfillment itself is not checked here.
        return _isMinimized && _objectives.Any(o => o.Objective == objective);
    }
}
