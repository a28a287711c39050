/*
 * Draws one animal stat as a ring whose fill, colour and icon follow the current value. An arrow
 * shows the trend, sampled every ten seconds of world time, and a blinker pulses at a rate taken
 * from the setting. When a Notification is assigned, it is shown once when the value turns
 * critical. An inverted ring shows one minus the stored value. The four-argument Init must run
 * before UpdateUi, because UpdateUi calls the delegates that Init stores.
 */
using System;
using I2.Loc;
using UnityEngine;
using UnityEngine.UI;

public class AnimalStatusRing : UIComponent
{
	public Image Fill;
	public Image Icon;
	public GameObject ArrowNormal;
	public GameObject ArrowFast;
	public GameObject ArrowFaster;
	public Image Blinker;

	public UITooltip ToolTip;
	public NotificationSetting Notification;

	private float _interval = 10;
	/// <summary>
	/// A value below zero means no sample has been taken yet, and SetArrow then only records a
	/// baseline.
	/// </summary>
	private float _old = -1;
    
	[HideInInspector]
	public AnimalStatRangeColorAndIconSetting Setting;
	[HideInInspector]
	public short Stat;
	[HideInInspector]
	public bool Inverted;

	private float _nextTimeBlinked;
	private Action<World, bool> _setNotificationSent;
	private Func<World, bool> _getNotificationSent;
	private double _nextCheck;

	public override void Init(World world)
	{
		ToolTip.TooltipRequested = t =>
		{
			var path = LocalizationManager.GetTranslation(t.TooltipTerm.Term, false);
			// Example: a stored value of 0.423 shows 43 when not inverted (the ceiling of 42.3)
			// and 57 when inverted (the floor of 57.7).
			float val = Inverted ? Mathf.Floor(100 * (1f - world.Animal.Stats[Stat])) : Mathf.Ceil(100 * world.Animal.Stats[Stat]);
			LocalizationManager.ApplyLocalizationParams(ref path, "Value", val.ToString("##0"));
			path = LocalizationManager.FixRTL_IfNeeded(path, 0, true);
			t.SetTooltip(path);
		};
	}

	public void Init(World world, bool inverted, Action<World, bool> setNotification, Func<World, bool> getNotification)
	{
		Init(world);
		_setNotificationSent = setNotification;
		_getNotificationSent = getNotification;
		Inverted = inverted;
	}

	public override void UpdateUi(World world)
	{
		SetColorIconAndFill(world);

		if (_nextCheck < world.Time.Time)
		{
			SetArrow(world);
			_nextCheck = world.Time.Time + _interval;
		}
		SetBlinker(world);

		// The sent flag stays true while the value is critical. The notification therefore appears
		// once per critical spell and can fire again only after the value leaves the critical
		// range.
		if (Setting.IsCritical(world.Animal.Stats[Stat], Inverted))
		{
			if (Notification != null && !_getNotificationSent(world))
			{
				UISystem.ShowNotification(world, Notification);
				_setNotificationSent(world, true);
			}
		}
		else
		{
			_setNotificationSent(world, false);
		}
	}

	// 0: Do not blink, 1: Fading in, 2: Fading out.
	private int _isBlinking = 0;

	private void SetBlinker(World world)
	{
		var blinkerFactor = Setting.GetBlinkerFactor(world.Animal.Stats[Stat], Inverted);
		var shouldBlink = blinkerFactor > 0;
		// Runs when the next blink is due or a blink is still fading. The due time is set when a
		// blink starts, so blinkerFactor is the spacing between blink starts in unscaled seconds.
		if (shouldBlink && (_nextTimeBlinked < Time.unscaledTime || _isBlinking > 0))
		{
			var col = Blinker.color;
			if (_isBlinking == 0)
			{
				_isBlinking = 1;

				col = Fill.color;
				col.a = 0;
				_nextTimeBlinked = Time.unscaledTime + blinkerFactor;
			}

			if (_isBlinking == 1)
			{
				if (col.a < 1)
				{
					// Lerping toward 1.1 rather than 1 lets alpha actually reach 1, so the state
					// can switch to fading out. The -0.1 target below does the same for 0.
					col.a = Mathf.Lerp(col.a, 1.1f, Time.unscaledDeltaTime * 2);
				}
				else
				{
					_isBlinking = 2;
				}
			}
			else if (_isBlinking == 2)
			{
				if (col.a > 0)
				{
					col.a = Mathf.Lerp(col.a, -.1f, Time.unscaledDeltaTime * 2);
				}
				else
				{
					_isBlinking = 0;
				}
			}

			Blinker.color = col;
		}
		else
		{
			_isBlinking = 0;
			if (Blinker.color.a > 0)
			{
				var col = Blinker.color;
				col.a = 0;
				Blinker.color = col;
			}
		}
	}

	private void SetColorIconAndFill(World world)
	{
		var fillVal = world.Animal.Stats[Stat];
		Fill.fillAmount = Inverted ? 1 - fillVal : fillVal;
		Fill.color = Setting.GetColor(fillVal, Inverted);
		if (Icon != null)
		{
			Icon.sprite = Setting.GetIcon(fillVal, Inverted);
			Icon.SetNativeSize();
		}
	}

	private void SetArrow(World world)
	{
		var fillVal = world.Animal.Stats[Stat];
		ArrowNormal.SetActive(false);
		ArrowFast.SetActive(false);
		ArrowFaster.SetActive(false);

		if (_old < 0)
		{
			_old = fillVal;
		}
		else
		{
			// Example: 0.50 sampled ten seconds earlier and 0.46 now gives -0.004 per second. The
			// magnitude lies between 0.003 and 0.006, so ArrowFast shows pointing down, or up when
			// the ring is inverted.
			var deltaDelta = (fillVal - _old) / _interval; // Big stupid name but hey..
			bool isUp = deltaDelta >= 0;
			if (Inverted)
			{
				isUp = !isUp;
			}
			deltaDelta = Mathf.Abs(deltaDelta);
			GameObject arrow;
			if (deltaDelta <= Mathf.Epsilon)
			{
				arrow = null;
			} else if (deltaDelta < 0.003)
			{
				arrow = ArrowNormal;
			} else if (deltaDelta < 0.006)
			{
				arrow = ArrowFast;
			}
			else
			{
				arrow = ArrowFaster;
			}

			if (arrow != null)
			{
				arrow.transform.localScale = new Vector3(1, isUp ? 1 : -1, 0);
				arrow.SetActive(true);
			}
		}

		_old = fillVal;
	}
}
