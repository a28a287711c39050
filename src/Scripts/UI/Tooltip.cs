using System;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.InputSystem;

/// <summary>
/// Script used to show mouse hover over it's object (useful for adding multiple languages to tooltips). If need to get generated tooltip use GenerateTooltipModel method
/// </summary>
public class UITooltip : MonoBehaviour
{
	public bool ShowShortcut = true;

	[HideInInspector] public string TooltipText;
	[HideInInspector] public string CustomText;
	[HideInInspector] public string TooltipShortcut;
	[HideInInspector] public Sprite TooltipShortcutSprite;

	[HideInInspector] public Action<UITooltip> TooltipRequested; // Called when tooltip is shown and wasn't updated recently

	public TranslationTerm TooltipTerm;

	const float _minUpdateTime = 2;// Minimum time to wait (otherwise update could be spammed while selecting items, and might be not wanted)
	float _lastUpdateTime;

	public void Awake() {
		TooltipText = TooltipTerm.ToString();
	}

	public void SetTooltip(string text) {
		CustomText = text;
	}

	/// <summary>
	/// Show tooltip for selection (if tooltipText is empty string use text passed in SetTooltip method)
	/// </summary>
	public void ShowTooltip() {
		// Requests are raised at most once per 2 seconds of unscaled time. Since _lastUpdateTime
		// starts at 0, none is raised in the first 2 seconds. Raising it before choosing the text
		// lets handlers set CustomText or the shortcut for this same call.
		if(_lastUpdateTime + _minUpdateTime < Time.unscaledTime) {//If this methods is not invoked in last x seconds, update TooltipText/TooltipShortcut and call event to update them
			TooltipRequested?.Invoke(this);
			_lastUpdateTime = Time.unscaledTime;
		}

		// Whitespace-only custom text counts as empty and falls back to the translation term.
		if(string.IsNullOrWhiteSpace(CustomText)) {
			TooltipText = TooltipTerm.ToString();
		} else {
			TooltipText = CustomText;
		}

		// With ShowShortcut off only the text is shown, even if a sprite or shortcut is set.
		if(TooltipShortcutSprite != null && ShowShortcut) {//If sprite has a higher priority
			UISystem.SetToolTip(TooltipText, TooltipShortcutSprite);
		} else if(!string.IsNullOrEmpty(TooltipShortcut) && ShowShortcut) {//If shortcut text exists
			UISystem.SetToolTip(TooltipText, TooltipShortcut);
		} else {
			UISystem.SetToolTip(TooltipText);
		}
	}

	public void SetTooltipShortcut(InputActionReference actionRef) {
		TooltipShortcut = GetTooltipShortcutString(actionRef);
	}

	string GetTooltipShortcutString(InputActionReference actionRef) {
		// Group 2 captures the text inside "#(...)", group 3 the last alphanumeric path segment,
		// so "<Keyboard>/space" gives "[SPACE]".
		string regex = @"(#\((.*)\)|/([a-zA-Z0-9]*)$)";
		// Only the first binding is used; effectivePath includes any override.
		string val = actionRef.action.bindings[0].effectivePath;
		Match m = new Regex(regex, RegexOptions.IgnoreCase).Match(val);

		if(m.Success) {
			for(int i = 2; i < m.Groups.Count; i++) {
				if(m.Groups[i].Success && !string.IsNullOrEmpty(m.Groups[i].Value)) {//If group exists (in bindings usually [2])
					return "[" + m.Groups[i].Value.ToUpper() + "]";
				}
			}
		}
		// An empty result makes ShowTooltip fall back to text without a shortcut.
		return string.Empty;
	}
}
