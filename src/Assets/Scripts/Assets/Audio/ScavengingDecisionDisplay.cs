/*
 * A pop-up that runs one global event's decision. It shows the question, a timer and up to
 * DecisionOptions.Length answers. When an answer is chosen, it fades out, rolls a weighted
 * outcome, schedules that outcome as a new global event and lists its effects as OutcomeUI rows,
 * then fades back in. InitDecisionDisplay is the entry point, and UpdateUi reads button presses
 * while the pop-up is shown. _eventData, _selectedOption and _title carry state from the decision
 * screen to the outcome screen, and _accepting blocks a second Choose press while the fade
 * coroutine runs.
 */
using System;
using System.Collections;
using Assets.Scripts.Atlas.Models.Data;
using Assets.Scripts.HelperStructs;
using I2.Loc;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Random = System.Random;
using Assets.Scripts.Gameplay.Plants;

public class ScavengingDecisionDisplay : PopUpComponent
{
    public Image MissionImage;
    public TextMeshProUGUI DescriptionLabel;
    public TextMeshProUGUI TitleLabel;
    public TextMeshProUGUI TimerLabel;

    public Transform OutcomeTransform;
    public Transform MissionChoicesTransform;
    public DecisionOptionUI[] DecisionOptions;
    public OutcomeUI OutcomePrefab;

    public Sprite KnowledgeSprite;
    public Sprite VillagerSprite;

    public ExposedButton PostponeButton;
    public ExposedButton ChooseButton;
    public ExposedButton AcceptButton;

    public override void Init(World world)
    {
        InitPopUp(null, PopUpWindowOption.AutoPause | PopUpWindowOption.Unclosable | PopUpWindowOption.LockAllKeys);

        // Removes any outcome rows already in the hierarchy; the pop-up then stays hidden until a
        // decision arrives.
        ClearOutcomeList();
        gameObject.SetActive(false);

        base.Init(world);
    }

    void ClearOutcomeList()
    {
        // Only children that carry OutcomeUI are destroyed, so other children of OutcomeTransform
        // survive. Unity defers Destroy to the end of the frame, so removed rows still exist
        // during the current frame.
        foreach (Transform transform in OutcomeTransform)
        {
            if (transform.GetComponent<OutcomeUI>())
            {
                Destroy(transform.gameObject);
            }
        }
    }

    private GlobalEventData _eventData = null;
    private DecisionOptionUI _selectedOption = null;
    private string _title;

    public void InitDecisionDisplay(World world, GlobalEventData eventData)
    {
        // An event without an enabled decision is ignored and leaves the pop-up as it was.
        if (eventData == null || !eventData.Config.Decision.Enabled) return;

        // ResetUi clears _eventData, so it must run before the new event is stored. It also hides
        // every section, so ShowDecisionScreen turns on only what it needs.
        ResetUi();

        _eventData = eventData;

        PostponeButton.SetActive(eventData.Config.Decision.Postponable);
        MissionImage.sprite = eventData.Config.Decision.Image;
        _title = eventData.Config.Decision.Title.ToString();
        
        ShowDecisionScreen(world, eventData);
        

        Show(world, true);
    }


    public override void Show(World world, bool show)
    {
        base.Show(world, show);

        // Hiding clears _accepting, so a hidden window does not keep Choose blocked for the next
        // decision.
        if (!show) _accepting = false;
    }


    public override void UpdateUi(World world)
    {
        if (!IsShown()) return;

        base.UpdateUi(world);

        // A press on any option selects it; if several report a press in the same frame, the last
        // one in array order wins.
        foreach (DecisionOptionUI option in DecisionOptions)
        {
            if (option.Button.Pressed())
            {
                _selectedOption = option;
            }
        }

        // Every option is toggled so that only the selected one shows as on, and none does before
        // a choice is made.
        foreach (DecisionOptionUI option in DecisionOptions)
        {
            option.Button.Toggle(option.Equals(_selectedOption));
        }

        ChooseButton.interactable = _selectedOption != null;

        // _accepting stops repeated presses from starting a second fade while one is running.
        if (_selectedOption != null && ChooseButton.Pressed() && !_accepting)
        {
            _accepting = true;
            StartCoroutine(FadeWindowOutAndIn(world));
        }

        // Postpone and Accept both just hide the pop-up. Accept appears only after
        // ShowOutcomeScreen has scheduled the outcome, while postponing leaves DecisionMade unset.
        if (PostponeButton.Pressed()) Show(world, false);
        if (AcceptButton.Pressed()) Show(world, false);
    }

    private bool _accepting;

    /// <summary>
    /// Fades the canvas from 1 to 0, builds the outcome screen while it is invisible, then fades
    /// from 0 back to 1. Unscaled time keeps the fade running while game time is paused. Example:
    /// with FadeOutTime 0.5 at 60 fps, progress grows by about 0.033 per frame, so each half takes
    /// about 30 frames. Lerp clamps at 1, so alpha reaches its target and the loop ends.
    /// </summary>
    private IEnumerator FadeWindowOutAndIn(World world)
    {
        float startAlpha = 1; 
        float targetAlpha = 0;
        
        _canvasGroup.alpha = startAlpha;
        float alphaProgress = 0;
        while (_canvasGroup.alpha > targetAlpha && gameObject != null) //weird but sure
        {
            _canvasGroup.alpha = Mathf.Lerp(startAlpha, targetAlpha, alphaProgress);
            alphaProgress += Time.unscaledDeltaTime * (1 / FadeOutTime);
            yield return true;
        }

        // Runs at zero alpha, so the switch from the answers to the results is not seen.
        ShowOutcomeScreen(world);

        startAlpha = 0;
        targetAlpha = 1;
        alphaProgress = 0;
        while (_canvasGroup.alpha < targetAlpha && gameObject != null) //weird but sure
        {
            _canvasGroup.alpha = Mathf.Lerp(startAlpha, targetAlpha, alphaProgress);
            alphaProgress += Time.unscaledDeltaTime * (1 / FadeOutTime);
            yield return true;
        }

        _accepting = false;
    }


    void ResetUi()
    {
        _eventData = null;
        _selectedOption = null;
        _title = string.Empty;

        MissionChoicesTransform.gameObject.SetActive(false);
        OutcomeTransform.gameObject.SetActive(false);
        AcceptButton.gameObject.SetActive(false);
        PostponeButton.gameObject.SetActive(false);
        ChooseButton.gameObject.SetActive(false);
    }

    
    void ShowDecisionScreen(World world, GlobalEventData eventData)
    {
        TranslationTerm question = eventData.Config.Decision.Question;
        // A decision that cannot be postponed uses a duration of 1 second.
        float decisionDuration = eventData.Config.Decision.Postponable ? eventData.Config.Decision.DecisionDuration : 1f;
        EventDecision[] decisions = eventData.Config.Decision.Answers.ToArray();
        bool postponable = eventData.Config.Decision.Postponable;
        
        MissionChoicesTransform.gameObject.SetActive(true);
        OutcomeTransform.gameObject.SetActive(false);
        AcceptButton.gameObject.SetActive(false);
        
        PostponeButton.gameObject.SetActive(postponable);
        ChooseButton.gameObject.SetActive(true);
        TimerLabel.gameObject.SetActive(true);

        TitleLabel.SetLocalizedString(_title);
        DescriptionLabel.SetLocalizedString(question.ToString());

        double startTime = _eventData.StartTime;
            
        // Time remaining since the event started. Example: duration 60, world time 100, start 80
        // gives t = 40 and "40s" style text. When StartTime is not positive, the full duration is
        // shown instead.
        float t = (float)(decisionDuration - (world.Time.Time - _eventData.StartTime));
            
        float timerValue = startTime > 0 ? Mathf.FloorToInt(t) : Mathf.FloorToInt(decisionDuration);

        string timerText = HelperMethods.GetTotalTimeMinSecString(new TimeSpan(0, 0, Convert.ToInt32(timerValue)));
        timerText = LocalizationManager.FixRTL_IfNeeded(timerText);

        TimerLabel.text = timerText;
        
        // Slots beyond the number of answers are hidden, and answers beyond the number of slots
        // are never shown. An answer whose requirements are unmet stays visible but cannot be
        // pressed.
        for (int index = 0; index < DecisionOptions.Length; index++)
        {
            DecisionOptionUI decision = DecisionOptions[index];
            
            if (index < decisions.Length)
            {
                EventDecision choice = decisions[index];
                
                decision.Init(world, choice);

                decision.Button.interactable = choice.AreRequirementsFullfilled(world);
                
                decision.gameObject.SetActive(true);
            }
            else
            {
                decision.gameObject.SetActive(false);
            }
        }

        // Called after the option slots have been shown or hidden.
        if (Navigator != null)
        {
            Navigator.Init();
        }
    }


    void ShowOutcomeScreen(World world)
    {
        MissionChoicesTransform.gameObject.SetActive(false);
        OutcomeTransform.gameObject.SetActive(true);
        AcceptButton.gameObject.SetActive(true);

        PostponeButton.gameObject.SetActive(false);
        ChooseButton.gameObject.SetActive(false);
        TimerLabel.gameObject.SetActive(false);

        TitleLabel.SetLocalizedString(_title);
        
        // A new unseeded Random is created for each pick, so this roll does not come from
        // _eventData.Seed, which only the scheduled event receives.
        Random rand = new Random();
        
        // Weighted pick by each outcome's Chance. A null result is allowed for by the checks
        // below.
        EventDecisionOutcome outcome = _selectedOption.Decision.Outcomes.RandomItemProbability(o => o.Chance, rand);

        // Set before any outcome is applied, so even a null outcome counts as a decision made.
        _eventData.DecisionMade = true;
        
        ClearOutcomeList();

        // Cleared first so that a null outcome does not leave the question text behind.
        DescriptionLabel.SetLocalizedString("");

        if (outcome != null)
        {
            DescriptionLabel.SetLocalizedString(outcome.OutcomeText.ToString());
        }

        if (outcome != null && outcome.Outcome != null)
        {
            // The outcome is itself an event configuration. Scheduling it returns event data whose
            // amounts are read below to build the rows, which relies on those amounts being filled
            // in at scheduling time.
            GlobalEventData globalEventData = GlobalEventSystem.ScheduleEvent(world, outcome.Outcome, _eventData.ScavengingBuildingId, _eventData.Seed);

            if (globalEventData.Config.ReceiveResources.Enabled)
            {
                // AddedResourceAmounts runs in step with the configured resource list; entry i of
                // each describes the same resource.
                for (int index = 0; index < globalEventData.Config.ReceiveResources.Resources.Count; index++)
                {
                    ResourceSetting resource = globalEventData.Config.ReceiveResources.Resources[index].Resource;
                    int amount = globalEventData.Data.AddedResourceAmounts[index];

                    OutcomeUI uiElement = Instantiate(OutcomePrefab, OutcomeTransform);
                    
                    // Gains use a signed count, so an amount of 3 shows as "+ 3" in the normal
                    // color.
                    uiElement.Init(world, resource.Image.Sprite, resource.Name.ToString(), resource.ToolTip.ToString(), amount, true, false);
                }
            }

            if (globalEventData.Config.ReceiveKnowledge.Enabled)
            {
                OutcomeUI uiElement = Instantiate(OutcomePrefab, OutcomeTransform);
                    
                uiElement.Init(world, KnowledgeSprite, LocalizationManager.GetTermTranslation("Research/_Common/KnowledgeTitle"), LocalizationManager.GetTermTranslation("Research/_Common/KnowledgeDescription"), globalEventData.Data.ReceivedKnowledgeAmount, true, false);
            }

            if (globalEventData.Config.SpawnWorkers.Enabled)
            {
                if (globalEventData.Data.HealthyWorkerSpawnAmount > 0)
                {
                    OutcomeUI uiElement = Instantiate(OutcomePrefab, OutcomeTransform);
                    
                    uiElement.Init(world, VillagerSprite, LocalizationManager.GetTermTranslation("MainScene/Scavenging/Decision/HealthyWorkersJoined"), "", globalEventData.Data.HealthyWorkerSpawnAmount, true, false);
                }

                if (globalEventData.Data.PoisonedWorkerSpawnAmount > 0)
                {
                    OutcomeUI uiElement = Instantiate(OutcomePrefab, OutcomeTransform);
                    
                    uiElement.Init(world, VillagerSprite, LocalizationManager.GetTermTranslation("MainScene/Scavenging/Decision/PoisonedWorkersJoined"), "", globalEventData.Data.PoisonedWorkerSpawnAmount, true, false);
                }
                
                if (globalEventData.Data.HungryWorkerSpawnAmount > 0)
                {
                    OutcomeUI uiElement = Instantiate(OutcomePrefab, OutcomeTransform);
                    
                    uiElement.Init(world, VillagerSprite, LocalizationManager.GetTermTranslation("MainScene/Scavenging/Decision/HungryWorkersJoined"), "", globalEventData.Data.HungryWorkerSpawnAmount, true, false);
                }
            }

            if (globalEventData.Config.ApplyStatusEffects.Enabled)
            {
                foreach (ApplyStatusEffectSetting effect in globalEventData.Config.ApplyStatusEffects.Effects)
                {
                    OutcomeUI uiElement = Instantiate(OutcomePrefab, OutcomeTransform);
                    
                    string removedTerm = LocalizationManager.GetTermTranslation("MainScene/Scavenging/Decision/StatusEffectAdded");
                    // The effect name is inserted through the StatusEffectName parameter without
                    // RTL handling, and the whole sentence is then fixed for RTL once.
                    LocalizationManager.ApplyLocalizationParams(ref removedTerm, "StatusEffectName", effect.Effect.Name.ToStringNoRTL());
                    removedTerm = LocalizationManager.FixRTL_IfNeeded(removedTerm);
                    
                    // A count of 0 leaves the count label empty, so the row shows only the icon
                    // and sentence.
                    uiElement.Init(world, effect.Effect.Icon, removedTerm, effect.Effect.Description.ToString(), 0, false, false);
                }
            }
            
            if (globalEventData.Config.RemoveStatusEffects.Enabled)
            {
                foreach (ApplyStatusEffectSetting effect in globalEventData.Config.RemoveStatusEffects.Effects)
                {
                    OutcomeUI uiElement = Instantiate(OutcomePrefab, OutcomeTransform);
                    
                    string removedTerm = LocalizationManager.GetTermTranslation("MainScene/Scavenging/Decision/StatusEffectRemoved");
                    LocalizationManager.ApplyLocalizationParams(ref removedTerm, "StatusEffectName", effect.Effect.Name.ToStringNoRTL());
                    removedTerm = LocalizationManager.FixRTL_IfNeeded(removedTerm);
                    
                    // Removed effects use the negative color, unlike added effects.
                    uiElement.Init(world, effect.Effect.Icon, removedTerm, effect.Effect.Description.ToString(), 0, false, true);
                }
            }

            if (globalEventData.Config.LoseResources.Enabled)
            {
                for (int index1 = 0; index1 < globalEventData.Config.LoseResources.Resources.Count; index1++)
                {
                    ResourceSetting resource = globalEventData.Config.LoseResources.Resources[index1].Resource;
                    int amount = globalEventData.Data.LostResourceAmounts[index1];

                    OutcomeUI uiElement = Instantiate(OutcomePrefab, OutcomeTransform);
                    // The amount is negated for display, so a loss of 4 shows as "- 4" in the
                    // negative color.
                    uiElement.Init(world, resource.Image.Sprite, resource.Name.ToString(), resource.ToolTip.ToString(), -amount, true, true);
                }
            }

            if (globalEventData.Config.LoseKnowledge.Enabled)
            {
                OutcomeUI uiElement = Instantiate(OutcomePrefab, OutcomeTransform);

                uiElement.Init(world, KnowledgeSprite, LocalizationManager.GetTermTranslation("Research/_Common/KnowledgeTitle"), LocalizationManager.GetTermTranslation("Research/_Common/KnowledgeDescription"), -globalEventData.Data.LostKnowledgeAmount, true, true);
            }

            if (globalEventData.Config.AffectWorkers.Enabled)
            {
                // Shown only when at least one worker was affected; the count has no sign but uses
                // the negative color.
                if (globalEventData.Data.WorkerAffectAmount > 0)
                {
                    OutcomeUI uiElement = Instantiate(OutcomePrefab, OutcomeTransform);

                    switch (globalEventData.Config.AffectWorkers.Effect)
                    {
                        case AffectWorker.EWorkerAffectType.Kill:
                            uiElement.Init(world, VillagerSprite, LocalizationManager.GetTermTranslation("MainScene/Scavenging/Decision/WorkersDied"), "", globalEventData.Data.WorkerAffectAmount, false, true);
                            break;
                        case AffectWorker.EWorkerAffectType.Poison:
                            uiElement.Init(world, VillagerSprite, LocalizationManager.GetTermTranslation("MainScene/Scavenging/Decision/WorkersPoisoned"), "", globalEventData.Data.WorkerAffectAmount, false, true);
                            break;
                        case AffectWorker.EWorkerAffectType.MakeHungry:
                            uiElement.Init(world, VillagerSprite, LocalizationManager.GetTermTranslation("MainScene/Scavenging/Decision/WorkersHungry"), "", globalEventData.Data.WorkerAffectAmount, false, true);
                            break;
                        default:
                            // An affect type other than the three listed throws here, after the
                            // row has already been created, and the rows after it are not built.
                            throw new ArgumentOutOfRangeException();
                    }
                }
            }
        }
    }
}
