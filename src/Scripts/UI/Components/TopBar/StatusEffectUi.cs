using UnityEngine;
using UnityEngine.UI;

// One active status effect in the top bar: its icon, with name and description in the tooltip.
public class StatusEffectUi : MonoBehaviour
{
    public Image Icon;
    public UITooltip Tooltip;

    private float _lastToolTipTime = -10f;

    public StatusEffect Effect { get; private set; }

    public bool ToolTipShown => Time.unscaledTime - _lastToolTipTime < 1f;

    public void Init(StatusEffect effect)
    {
        Effect = effect;
        Icon.sprite = effect.Setting.Icon;
        Tooltip.TooltipRequested = ShowToolTip;
    }

    private void ShowToolTip(UITooltip tooltip)
    {
        tooltip.SetTooltip(Effect.Setting.Name.ToString() + "\n" + Effect.Setting.Description.ToString());
        _lastToolTipTime = Time.unscaledTime;
    }
}
