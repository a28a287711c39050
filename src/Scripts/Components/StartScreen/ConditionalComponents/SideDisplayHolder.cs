/*
 * Keeps the side column of tutorial cards and decision countdowns in step with the world state on
 * each UI update. Tutorial cards are TutorialUi instances built from the settings array, which is
 * indexed by tutorial id. Cards report failure or completion through ClearTutorial, wait in a
 * cleared list, and are removed and faded out at the end of UpdateUi. A decision timer is created
 * for each active global event whose decision is enabled and postponable, and is destroyed once
 * that event leaves the active list. Init must run before UpdateUi because it creates the lists.
 */
using System.Collections.Generic;
using System.Linq;
using I2.Loc;
using UnityEngine;

public class SideDisplayHolder : UIComponent
{
    public Transform TutorialHolderTransfrom;
    public Transform DecisionHolderTransfrom;

    public TutorialUi TutorialPrefab;
    public DecisionTimer DecisionPrefab;

    /// <summary>
    /// Cards that are shown and updated each frame; a card leaves this list once it is queued as
    /// cleared and closed.
    /// </summary>
    private List<TutorialUi> _activeTutorials;
    /// <summary>
    /// Cards waiting to close. ClearTutorial fills it and the end of UpdateUi empties it, so
    /// removal never happens while _activeTutorials is being enumerated.
    /// </summary>
    private List<TutorialUi> _clearedTutorials;

    /// <summary>
    /// Indexed directly by tutorial id in SetupTutorial, which skips any id at or past its length.
    /// </summary>
    private TutorialSetting[] _allTutorials;

    private List<DecisionTimer> _activeTimers;

    public override void Init(World world)
    {
        _activeTutorials = new List<TutorialUi>();
        _clearedTutorials = new List<TutorialUi>();
        _activeTimers = new List<DecisionTimer>();
        
        _allTutorials = Game.Settings.TutorialSettings;
        
        gameObject.SetActive(true);
        // Destroy takes effect at the end of the frame, so destroying the children while iterating
        // over them does not skip any.
        foreach (Transform trans in TutorialHolderTransfrom) Destroy(trans.gameObject);
        foreach (Transform trans in DecisionHolderTransfrom) Destroy(trans.gameObject);
        // A tutorial that is undecided or disabled starts with the tutorial column hidden.
        if (world.Tutorial.TutorialEnabled && world.Tutorial.TutorialDecided) SetupTutorial(world);
        else CleanUpTutorial(world);
    }

    private void CleanUpTutorial(World world)
    {
        foreach (TutorialUi ui in _activeTutorials.ToArray()) Destroy(ui.gameObject);
        _activeTutorials.Clear();
        _clearedTutorials.Clear();
        TutorialHolderTransfrom.gameObject.SetActive(false);
    }

    public void SetupTutorial(World world)
    {
        if (world.Tutorial.TutorialEnabled)
        {
            // Clearing first means a repeated call rebuilds the cards instead of stacking
            // duplicates.
            CleanUpTutorial(world);
            TutorialHolderTransfrom.gameObject.SetActive(true);

            foreach (short tutorialId in world.Tutorial.CurrentActiveTutorials)
            {
                // Restored cards appear at once, with no delay or fade.
                if (tutorialId < _allTutorials.Length) ShowTutorial(world, _allTutorials[tutorialId], true);
            }
        }
        else
        {
            CleanUpTutorial(world);
        }
    }

    public override void UpdateUi(World world)
    {
        // Only after the player has decided, the column is set up or cleaned up whenever the
        // enabled flag and the column's visibility disagree.
        if (world.Tutorial.TutorialDecided)
        {
            if (world.Tutorial.TutorialEnabled && !TutorialHolderTransfrom.gameObject.activeInHierarchy)
                Game.SceneReferences.UIRoot.SideInformationHolder.SetupTutorial(world);
            else if (!world.Tutorial.TutorialEnabled && TutorialHolderTransfrom.gameObject.activeInHierarchy)
                Game.SceneReferences.UIRoot.SideInformationHolder.CleanUpTutorial(world);
        }

        // Timers update every frame, even when tutorials are off or finished, because the early
        // return comes after this call.
        UpdateDecisionTimers(world);

        // All on an empty status array returns true, so with no tutorials the column is cleaned
        // up.
        if (!world.Tutorial.TutorialEnabled || world.Tutorial.TutorialClearStatus.All(s => s))
        {
            CleanUpTutorial(world);
            return;
        }

        //Remove cleared tutorials from list
        foreach (TutorialUi tutorial in _clearedTutorials) _activeTutorials.Remove(tutorial);

        //Setup new active tutorials
        foreach (TutorialSetting tutorial in _allTutorials)
        {
            // Every tutorial the world says to show gets a new card this frame, shown after the
            // delay set in ShowTutorial.
            if (world.Tutorial.ShowTutorial(world, tutorial)) ShowTutorial(world, tutorial, false);
        }

        //Update tutorials
        foreach (TutorialUi tutorial in _activeTutorials) tutorial.UpdateUi(world);

        //Close cleared tutorials
        foreach (TutorialUi tutorial in _clearedTutorials)
        {
            _activeTutorials.Remove(tutorial);
            // The close waits CompletionTimer, then fades over FadeTime, then destroys the card.
            tutorial.MarkAsCompletedAndClose(world);
        }

        _clearedTutorials.Clear();
    }

    private void UpdateDecisionTimers(World world)
    {
        // Outdated timers are gathered first and removed afterwards, because removing from
        // _activeTimers inside its own foreach would throw.
        List<DecisionTimer> outdatedTimers = new List<DecisionTimer>();
        foreach (DecisionTimer timer in _activeTimers)
        {
            if (!world.GlobalEvents.ActiveEvents.Contains(timer.EventData))
            {
                outdatedTimers.Add(timer);
            }
        }

        foreach (DecisionTimer timer in outdatedTimers)
        {
            _activeTimers.Remove(timer);
            Destroy(timer.gameObject);
        }

        foreach (GlobalEventData decisionEvent in
                 world.GlobalEvents.ActiveEvents.Where(e => e.Config.Decision.Enabled && e.Config.Decision.Postponable))
        {
            // At most one timer per event: a new one is made only if no existing timer's EventData
            // equals this event.
            if (_activeTimers.All(t => t.EventData != decisionEvent))
            {
                DecisionTimer timer = Instantiate(DecisionPrefab, DecisionHolderTransfrom);
                timer.Init(world, decisionEvent);
                _activeTimers.Add(timer);
            }
        }

        foreach (DecisionTimer timer in _activeTimers) timer.UpdateUi(world);
    }

    public void ShowTutorial(World world, TutorialSetting tutorial, bool instantly)
    {
        TutorialUi newUi = Instantiate(TutorialPrefab, TutorialHolderTransfrom);
        newUi.Init(world, tutorial);

        if (instantly)
        {
            newUi.gameObject.SetActive(true);
            newUi.Canvas.alpha = 1;
        }
        else
        {
            // The card stays hidden until the show coroutine activates it.
            newUi.gameObject.SetActive(false);
            // With the default 1.5 s CompletionTimer and 0.5 s FadeTime this is 2.05 s, just over
            // the time a cleared card takes to close, so a follow-up card appears after its
            // predecessor has faded.
            float waitTime = newUi.CompletionTimer + newUi.FadeTime + 0.05f;
            //If this is the first tutorial this playthrough show it earlier than the rest
            if (tutorial.Requirements == null || tutorial.Requirements.Length == 0) waitTime = 0.5f;
            newUi.StartShowCoroutine(true, waitTime);
        }

        _activeTutorials.Add(newUi);
    }

    public void ClearTutorial(TutorialUi tutorial)
    {
        // Cards not in the active list, or already queued, are ignored, so a card is queued at
        // most once.
        if (!_activeTutorials.Contains(tutorial) || _clearedTutorials.Contains(tutorial)) return;
        _clearedTutorials.Add(tutorial);
    }
}
