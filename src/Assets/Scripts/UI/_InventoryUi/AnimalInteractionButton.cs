/*
 * Keeps a cooldown as a start time, a length and a delayed flag, and shows it through the Fill
 * image, which drains from full to empty as world time passes. Subclasses supply their own data
 * updates and width. SetOnCoolDown can be called from outside, as the display holding the buttons
 * does.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

// Base of the buttons that ask something of the Onbu (horn commands, missions, directions): labels, icon and cooldown.
public abstract class AnimalInteractionButton : MonoBehaviour
{
    public TextMeshProUGUI NameLabel;
    public TextMeshProUGUI DescriptionLabel;
    public Image Icon;
    public Image Fill;
    public GameObject DetailPanel;
    public ExposedButton Button;

    protected double _startTime;
    protected float _cooldown;
    protected bool _delayed;

    public void SetOnCoolDown(double startTime, float cooldown, bool delayed)
    {
        _startTime = startTime;
        _cooldown = cooldown;
        _delayed = delayed;
    }

    public void SetOnCoolDown(CooldownRegistration cooldown)
    {
        SetOnCoolDown(cooldown.StartTime, cooldown.Cooldown, cooldown.Delayed);
    }

    public bool IsOnCooldown(World world)
    {
        // A delayed button counts as on cooldown until SetOnCoolDown clears the flag.
        return _delayed || world.Time.Time < _startTime + _cooldown;
    }

    public virtual void UpdateData(World world)
    {
    }

    public virtual void UpdateUi(World world, params ResourceAggregator[] aggregators)
    {
        if (_delayed)
        {
            Fill.fillAmount = 1f;
        }
        else if (IsOnCooldown(world) && _cooldown > 0)
        {
            // e.g. start 10, cooldown 5 and time 12 give a fill of 1 - 2/5 = 0.6. The _cooldown >
            // 0 check above keeps this from dividing by zero.
            Fill.fillAmount = 1f - (float)((world.Time.Time - _startTime) / _cooldown);
        }
        else
        {
            Fill.fillAmount = 0f;
        }
    }

    public abstract float GetButtonWidth();
}
