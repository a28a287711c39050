/*
 * Drives one horn command button. Pressing it writes the command's desired movement state to
 * world.Animal.LastHornCommand, plays its sound and, through the callback given to Init, puts the
 * other buttons on cooldown. While a cooldown runs, UpdateUi animates an accepted or a rejected
 * image, depending on which of the animal's last accept and reject times is newer, and may show
 * the rejection reason in place of the description. Init restores a running cooldown from those
 * stored times, and UpdateData hides the images once the cooldown ends.
 */
using I2.Loc;
using System;
using UnityEngine;
using UnityEngine.UI;

public class HornCommandButton : AnimalInteractionButton
{
    public AnimationCurve RejectTransparency;
    public AnimationCurve AcceptTransparency;
    public AnimationCurve VerticalAcceptenceMovement;
    public Image AcceptedImage;
    public Image RejectedImage;
    public float CooldownInSeconds;
    private AnimalHornCommand _hornCommand;
    private bool _showDecisionAnimation;
    private float _currentReasonTime;
    private NotificationSetting _reason;
    /// <summary>
    /// Invoked with CooldownInSeconds on each press made while the button is off cooldown.
    /// </summary>
    private Action<World, float> _setOtherOnCooldown;

    public void Init(World world, AnimalHornCommand command, Action<World, float> setOtherOnCooldown)
    {
        _setOtherOnCooldown = setOtherOnCooldown;

        _hornCommand = command;
        NameLabel.text = _hornCommand.Name.ToString();
        DescriptionLabel.text = _hornCommand.Description.ToString();
        Icon.sprite = _hornCommand.Icon;
        AcceptedImage.gameObject.SetActive(false);
        RejectedImage.gameObject.SetActive(false);
        Fill.fillAmount = 0f;

        // A cooldown is restored if the last accept, or failing that the last reject, happened
        // less than CooldownInSeconds ago. The original start time is used, so the remaining time
        // is kept.
        if (world.Animal.LastCommandAcceptedTime + CooldownInSeconds > world.Time.Time)
        {
            SetOnCoolDown(world.Animal.LastCommandAcceptedTime, CooldownInSeconds, false);
        }
        else if (world.Animal.LastCommandRejectedTime + CooldownInSeconds > world.Time.Time)
        {
            SetOnCoolDown(world.Animal.LastCommandRejectedTime, CooldownInSeconds, false);
        }

        if (command.NeedsResearch && !world.Research.IsUnlocked(command.RequiredResearch))
        {
            gameObject.SetActive(false);
        }
        else
        {
            gameObject.SetActive(true);
        }
    }


    public override float GetButtonWidth()
    {
        return GetComponent<RectTransform>().rect.width;
    }


    public override void UpdateUi(World world, params ResourceAggregator[] aggregators)
    {
        base.UpdateUi(world, aggregators);
        if (_hornCommand.NeedsResearch && !world.Research.IsUnlocked(_hornCommand.RequiredResearch))
        {
            gameObject.SetActive(false);
            return;
        }
        else
        {
            gameObject.SetActive(true);
        }

        string description = _hornCommand.Description.ToString();
        bool isOnCoolDown = IsOnCooldown(world);
        if (_showDecisionAnimation)
        {
            if (isOnCoolDown)
            {
                // Whichever time is newer decides the outcome shown, and equal times count as a
                // rejection.
                bool animalAccepted = world.Animal.LastCommandAcceptedTime > world.Animal.LastCommandRejectedTime;
                // Animation progress runs from 0 to 1: a command started at 10, with the clock at
                // 11.5 and a 3 s cooldown, gives 0.5.
                float percentage = (float)((world.Time.Time - _startTime) / CooldownInSeconds);

                if (animalAccepted && world.Animal.LastCommandAcceptedTime + _cooldown > world.Time.Time)
                {
                    // The accepted image starts half its own height below the button and rises by
                    // the curve value times the button's y position.
                    float movement = AcceptedImage.rectTransform.sizeDelta.y * 0.5f;
                    AcceptedImage.gameObject.SetActive(true);
                    AcceptedImage.transform.position = new Vector3(gameObject.transform.position.x, gameObject.transform.position.y - movement + VerticalAcceptenceMovement.Evaluate(percentage) * gameObject.transform.position.y, gameObject.transform.position.z);
                    AcceptedImage.color = new Color(AcceptedImage.color.r, AcceptedImage.color.g, AcceptedImage.color.b, AcceptTransparency.Evaluate(percentage));
                }
                else if (!animalAccepted && world.Animal.LastCommandRejectedTime + _cooldown > world.Time.Time)
                {
                    RejectedImage.gameObject.SetActive(true);
                    RejectedImage.color = new Color(RejectedImage.color.r, RejectedImage.color.g, RejectedImage.color.b, RejectTransparency.Evaluate(percentage));

                    // The reject reason is captured at most once per two-second window of unscaled
                    // time.
                    if (_currentReasonTime < Time.unscaledTime)
                    {
                        _reason = world.Animal.LastCommandRejectedReason;
                        _currentReasonTime = Time.unscaledTime + 2f; // have to wait every 2s when two times pressed
                    }
                }
                else
                {
                    HideStates();
                }
            }
        }
        else
        {
            HideStates();

            // A reason is kept until its window runs out, and then the normal description returns.
            if (_currentReasonTime < Time.unscaledTime)
            {
                _reason = null;
            }
        }

        description = _reason == null ? description : _reason.Message.ToString();
        DescriptionLabel.SetLocalizedString(description);

        // Hovering during the cooldown restarts an expired window, which keeps the reason visible.
        if (Button.IsHover() && _currentReasonTime < Time.unscaledTime && isOnCoolDown)
        {
            _currentReasonTime = Time.unscaledTime + 2f; // have to wait every 2s when two times pressed
        }

        DetailPanel.SetActive(Button.IsHover() && !string.IsNullOrWhiteSpace(description));
        // The button stays disabled for the whole cooldown, including the decision animation.
        Button.enabled = !isOnCoolDown;

        if (Button.Pressed() && !isOnCoolDown)
        {
            world.Animal.LastHornCommand = _hornCommand.DesiredMovementState;
            // Sets the flag that the animation branch above reads on later frames while a cooldown
            // is active.
            _showDecisionAnimation = true;
            _setOtherOnCooldown(world, CooldownInSeconds);

            if (_hornCommand.SoundEffect != null)
            {
                AudioSystem.PlaySoundEffect(_hornCommand.SoundEffect);
            }
        }
    }


    /// <summary>
    /// Hides both images and stops the decision animation. Called when no outcome is current and
    /// when the cooldown ends.
    /// </summary>
    private void HideStates()
    {
        AcceptedImage.gameObject.SetActive(false);
        RejectedImage.gameObject.SetActive(false);
        AcceptedImage.fillAmount = 0f;
        _showDecisionAnimation = false;
    }


    public override void UpdateData(World world)
    {
        base.UpdateData(world);

        if (!IsOnCooldown(world))
        {
            HideStates();
        }
    }
}
