using System;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Button wrapper around the DirectionCommand.
/// </summary>
public class DirectionCommandButton : AnimalInteractionButton
{
    /// <summary>
    /// Command main information
    /// </summary>
    public AnimalCommandWithoutHorn Command;

    /// <summary>
    /// AnimationCurve for the image transparency when the command is rejected
    /// </summary>
    public AnimationCurve RejectTransparency;
    
    /// <summary>
    /// AnimationCurve for the image transparency when the command is accepted
    /// </summary>
    public AnimationCurve AcceptTransparency;
    
    /// <summary>
    /// AnimationCurve for the image vertical movement when the command is accepted
    /// </summary>
    public AnimationCurve VerticalAcceptenceMovement;
    
    /// <summary>
    /// Image used to show for when the command is accepted
    /// </summary>
    public Image AcceptedImage;
    
    /// <summary>
    /// Image used to show for when the command is rejected
    /// </summary>
    public Image RejectedImage;

    /// <summary>
    /// Label used to show cooldown timer and in some stuatuses, "not enough trust"
    /// </summary> 
    public TMPro.TextMeshProUGUI WarningLabel;
    
    /// <summary>
    /// Question title going to the poll
    /// </summary>
    public TranslationTerm DirectionPollQuestion;
    
    /// <summary>
    /// How long the animation of hand appering should play
    /// </summary>
    public float AnimationDuration;
    
    /// <summary>
    /// How long the rejection should be shown before reason disappears
    /// </summary>
    public float RejectionShowDuration;

    /// <summary>
    /// Indicates if command is accepted (if it's not onCooldown)
    /// </summary>
    private bool _accepted;
    
    /// <summary>
    /// Indicates if AcceptedImage or RejectionImage should be active
    /// </summary>
    private bool _showDecisionAnimation;
    
    /// <summary>
    /// Remaining cooldown time text
    /// </summary>
    private string _timer;
    
    /// <summary>
    /// Reason under the button
    /// </summary>
    private NotificationSetting _reason;
    
    /// <summary>
    /// Reference to the DecidePath(...) from the WorldMapController
    /// </summary>
    private Func<World,DirectionCommandButton,bool,bool,bool> _decide;

    /// <summary>
    /// Initializes the character decision button UI.
    /// </summary>
    /// <param name="world"></param>
    /// <param name="decide">Assign path to this button</param>
    public void Init(World world,Func<World, DirectionCommandButton, bool, bool, bool> decide)
    {
        // Called back on every decision. The caller's DecidePath sets the shared cooldown on both
        // direction buttons and records the chosen path.
        _decide = decide;
        
        NameLabel.text = Command.Name.ToString();
        DescriptionLabel.text = Command.Description.ToString();
        Icon.sprite = Command.Icon;
        AcceptedImage.gameObject.SetActive(false);
        RejectedImage.gameObject.SetActive(false);
        Fill.fillAmount = 0f;

        // LastCommandDirectionTime is kept on the world, so reopening or continuing the game
        // restarts the remaining cooldown from it.
        if (!world.WorldMap.IsFuturePathSelected)
        {
            //Apply cooldown if it has not been commanded this game played/continued
            SetOnCoolDown(world.Animal.LastCommandDirectionTime, Command.Cooldown, false);
        }
    }
    
    public override float GetButtonWidth() => GetComponent<RectTransform>().rect.width;

    public override void UpdateData(World world)
    {
        base.UpdateData(world);
        // Once the cooldown is over, any leftover decision image is hidden.
        if(!IsOnCooldown(world))
            HideStates();
    }

    public override void UpdateUi(World world, params ResourceAggregator[] aggregators)
    {
        base.UpdateUi(world, aggregators);
        
        string desc = Command.Description.ToString();
        // The NoAnimalUpkeep debug flag disables the cooldown entirely and keeps the button
        // interactable.
        bool onCooldown = !Game.Data.DebugData.NoAnimalUpkeep && IsOnCooldown(world);        
        float elapsedTimeAnimations = (float)(world.Time.Time - _startTime);
        //Two situation:
        // - decision animation when it's still animating this transition
        // - onCooldown and the button is not accesible, but the decision
        //   animation is not running, it should not be visible
        if (onCooldown && _showDecisionAnimation && elapsedTimeAnimations < AnimationDuration)
        {
            // Normalised progress of the decision animation, 0 at the press and approaching 1 at
            // AnimationDuration. For example, 0.3 s into a 1.2 s animation gives 0.25.
            float transparencyT = elapsedTimeAnimations / AnimationDuration;
            if (_accepted)
            {
                // Half the image height moves the image down so it starts centred on the button.
                // The curve value is scaled by the button's own screen y, so the distance
                // travelled depends on where the button sits.
                float imageHeight = AcceptedImage.rectTransform.sizeDelta.y * 0.5f;
                AcceptedImage.gameObject.SetActive(true);
                AcceptedImage.transform.position = new Vector3(
                    gameObject.transform.position.x,
                    gameObject.transform.position.y - imageHeight + VerticalAcceptenceMovement.Evaluate(transparencyT) * gameObject.transform.position.y,  
                    gameObject.transform.position.z  
                );
                AcceptedImage.color = new Color(AcceptedImage.color.r,  AcceptedImage.color.g,  AcceptedImage.color.b,  AcceptTransparency.Evaluate(transparencyT));
            }
            else
            {
                RejectedImage.gameObject.SetActive(true);
                RejectedImage.color = new Color(RejectedImage.color.r,  RejectedImage.color.g,  RejectedImage.color.b,  RejectTransparency.Evaluate(transparencyT));
            }
        }
        else
        {
            HideStates();
        }

        
        //Update timer
        float remainingTime = (float)(_cooldown - (world.Time.Time - _startTime));
        // The cooldown runs from _startTime. The seconds are floored, so 59.7 s left shows as 59
        // s.
        if (remainingTime > 0.0f)
        {
            var timeSpan = HelperMethods.GetTotalTimeMinSecString(TimeSpan.FromSeconds(Mathf.FloorToInt(remainingTime)));
            timeSpan = I2.Loc.LocalizationManager.FixRTL_IfNeeded(timeSpan);
            _timer = timeSpan;
        }
        else
        {
            _timer = string.Empty;
            // Once the cooldown has run out the reason is dropped, so the description falls back
            // to the command text.
            _reason = null;
        }

        desc = _reason == null ? desc : _reason.Message.ToString();

        HelperMethods.SetLocalizedString(DescriptionLabel, desc);
        //Assing values to widgets
        WarningLabel.text = _timer;

        //Active widgets depending on values
        WarningLabel.gameObject.SetActive(string.IsNullOrEmpty(_timer) == false); 
        //False when on cooldown after accepted animation playback
        Button.interactable = !onCooldown; 
        // The reason only counts for RejectionShowDuration seconds after the cooldown start.
        bool showReason = world.Time.Time - _startTime < RejectionShowDuration && _reason != null;
        // && binds tighter than ||, so any non-blank description keeps the panel visible whatever
        // the hover or cooldown state. The single | evaluates the hover check every frame.
        DetailPanel.SetActive((UISystem.IsHover(Button,world) | showReason) && onCooldown && string.IsNullOrEmpty(_timer) == false ||
                              !string.IsNullOrWhiteSpace(desc));
        
        
        //Decide boolean
        if (Button.Pressed() && !onCooldown)
        {
            // With a Twitch poll the outcome arrives later in the callback. _accepted, the
            // animation flag and the notification are only set when the poll closes.
            if (GameSettings.Instance.TwitchOnbuDecisions && TwitchManager.Instance.IsConnected())
            {
                // Held true for the whole poll and released in the callback.
                world.WorldMap.IsHoveringPath = true;
                var params1 = new System.Collections.Generic.List<string>();
                var localizedParams1 = I2.Loc.LocalizationManager.GetTranslation("Common/Buttons/Yes");
                var localizedParams2 = I2.Loc.LocalizationManager.GetTranslation("Common/Buttons/No");
                params1.Add(localizedParams1);
                params1.Add(localizedParams2);
                var params2 = params1;
                
                //Order matters, position [0] for the first now element
                if (I2.Loc.LocalizationManager.IsRight2Left)
                {
                    System.Collections.Generic.List<string> params3 = new System.Collections.Generic.List<string>();
                    params3.Add("Yes");
                    params3.Add("No");
                    params2 = params3;
                }
                
                string text;
                text = DirectionPollQuestion.ToStringNoRTL();
                I2.Loc.LocalizationManager.ApplyLocalizationParams(ref text, "Streamer", TwitchManager.Instance.GetBroadcasterInfo().display_name);
                text = I2.Loc.LocalizationManager.FixRTL_IfNeeded(text);
                
                
                Game.SceneReferences.UIRoot.TwitchPollPopup.Show(Game.Data.World, text, params2,
                30.0f,(Action<bool, int>) ((valid, winner) =>
                {
                    // Winner 0 is the first (yes) option. An invalid poll falls back to the trust
                    // roll in DecidePath.
                    if(valid) 
                        _accepted = _decide.Invoke(world, this,true, winner == 0);
                    else
                        _accepted = _decide.Invoke(world, this, false,false);
                    _showDecisionAnimation = true;

                    //Notification corresponding to the decision
                    _reason = _accepted ? Game.Settings.Notifications.OnbuAcceptCommand : Game.Settings.Notifications.OnbuRejectionLowTrust;
                    UISystem.ShowNotification(world,_reason);
       
                    world.WorldMap.IsHoveringPath = false;
                })); 
            }
            else
            {
                // Without a poll the command goes straight to the trust roll.
                _accepted = _decide.Invoke(world, this,false, false);
                _showDecisionAnimation = true;

                //Notification corresponding to the decision
                _reason = _accepted ? Game.Settings.Notifications.OnbuAcceptCommand : Game.Settings.Notifications.OnbuRejectionLowTrust;
                UISystem.ShowNotification(world,_reason);
            }
        }
    }

    /// <summary>
    /// Hides the AcceptedImage or the RejectionImage
    /// </summary>
    private void HideStates()
    {
        // Clearing _showDecisionAnimation keeps both images hidden until the next decision sets it
        // again.
        AcceptedImage.gameObject.SetActive(false);
        RejectedImage.gameObject.SetActive(false);
        AcceptedImage.fillAmount = 0.0f;
        _showDecisionAnimation = false;
    }
}
