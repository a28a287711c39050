/*
 * Drives a pending event decision's countdown icon. It fills an image with the remaining share of
 * the decision time and starts a hurry-up animation once. Pressing the icon opens the decision
 * panel for the event.
 */
using UnityEngine;
using UnityEngine.UI;

public class DecisionTimer : MonoBehaviour
{
    public ExposedButton OpenButton;
    public Image TimeFill;
    public Animator BlinkAnimator;
    [Range(0f, 1f)] public float StartBlinkingRate = 0.3f;
    private bool _fastBlink;
    internal GlobalEventData EventData;
    
    public void Init(World world, GlobalEventData decisionEvent)
    {
        EventData = decisionEvent;
        
        // The sound plays only if the event started less than 5 time units before Init.
        if (world.Time.Time - decisionEvent.StartTime < 5)
        {
            AudioSystem.PlaySoundEffect(Game.Settings.AudioSettings.DefaultDecision, transform.position);
        }
    }

    public void UpdateUi(World world)
    {
        UpdateTimerAndBlinker(world);

        if (EventData != null && OpenButton.Pressed())
        {
            UISystem.ShowDecisionPanel(world, EventData);
        }
    }

    private void UpdateTimerAndBlinker(World world)
    {
        if (EventData is { DecisionMade: false })
        {
            // Progress is the fraction of time left. For example, a duration of 20 with 15 elapsed
            // gives 1 − 15/20 = 0.25.
            float progress = (float)(1d - ((world.Time.Time - EventData.StartTime) / EventData.Config.Decision.DecisionDuration));
            TimeFill.fillAmount = progress; 
            
            // With the default rate of 0.3, that 0.25 triggers "HurryUp". _fastBlink is never
            // reset, so each instance fires the trigger at most once.
            if(progress <= StartBlinkingRate && !_fastBlink)
            {
                _fastBlink = true;
                BlinkAnimator.SetTrigger("HurryUp");
            }
        }
    }
}
