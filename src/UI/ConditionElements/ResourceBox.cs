/*
 * Shows one resource as icon, name, amount and optional fill, in several modes chosen by its Init
 * method: a storage slot at a grid position, the global stock, a worker's load, a fixed amount, or
 * a min-max range. Each mode has its own update call, and the tooltip reports available and
 * reserved amounts captured at the last update.
 */
using System;
using Assets.Scripts.HelperStructs;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;

public class ResourceBox : MonoBehaviour
{
    public Image Icon;

    public TMPro.TextMeshProUGUI NameLabel;

    public TMPro.TextMeshProUGUI AmountLabel;

    public NonDrawingGraphic ToolTipTarget;

    public Image Fill;

    public Color WarningColor;

    public Color NormalColor;


    public ResourceID ResourceId { get; private set; }

    /// <summary>
    /// Set only by InitFromResourceSlot and used by UpdateUiOccupant to find the slot.
    /// </summary>
    private GridPosition _gridPosition;
    private int _availableAmount;
    private int _reservedAmount;


    /// <summary>
    /// When true, UpdateUiOccupant leaves the box alone so fixed or ranged amounts are not
    /// overwritten.
    /// </summary>
    private bool _hasCustomAmount;
    /// <summary>
    /// Set only by InitCustomAmount; UpdateUiComparison treats it as the required amount.
    /// </summary>
    private int _customAmount;
    private UITooltip _toolTip;

    public unsafe void InitFromResourceSlot(World world, ResourceID resourceId, GridPosition position)
    {
        // Slot boxes use the tooltip that lists available and reserved amounts.
        Init(resourceId, true);
        _gridPosition = position;

        var slot = world.ResourceSlot(ResourceId, _gridPosition);
        UpdateAmount(slot->Amount.ToString());
        _hasCustomAmount = false;
    }

    public void InitFromGlobalResource(World world, ResourceID resourceId)
    {
        Init(resourceId, true);
        _hasCustomAmount = false;
    }

    public void InitCarryResource(World world, ResourceID resourceId)
    {
        Init(resourceId, false);
        // Carry boxes start hidden until UpdateUiWorker finds the worker holding this resource.
        gameObject.SetActive(false);
        _hasCustomAmount = false;
    }

    public void InitCustomAmount(World world, ResourceID resourceId, int amount)
    {
        _hasCustomAmount = true;
        _customAmount = amount;
        Init(resourceId, false);

        UpdateAmount(amount.ToString());
    }

    public void InitCustomMinMax(World world, ResourceID resourceId, int minAmount, int maxAmount)
    {
        _hasCustomAmount = true;
        Init(resourceId, false);

        // A range such as 2 and 5 is shown as "2-5".
        UpdateAmount(minAmount.ToString() + "-" + maxAmount.ToString());
    }

    private void Init(ResourceID resourceId, bool showReserved = false)
    {
        // The tooltip handler is bound only once, so the showReserved choice of the first Init
        // remains for later re-inits.
        if (_toolTip == null && ToolTipTarget != null)
        {
            _toolTip = ToolTipTarget.gameObject.GetOrAddComponent<UITooltip>();
            if (showReserved)
            {
                _toolTip.TooltipRequested = (t) => SetToolTipStringReserved(t);
            }
            else
            {
                _toolTip.TooltipRequested = (t) => SetToolTipString(t);
            }
        }

        ResourceId = resourceId;

        if (Icon != null)
        {            
            Icon.sprite = ResourceId.Setting.Image.Sprite;
        }

        if (NameLabel != null)
        {
            NameLabel.text = ResourceId.Setting.Name.ToString();
        }
    }


    public void UpdateUiGlobal(World world)
    {
        // These values also feed the reserved tooltip.
        _availableAmount = ResourceSystem.GetAvailableResourceAmount(world, ResourceId);
        _reservedAmount =  ResourceSystem.GetReservedResourceAmount(world, ResourceId);
        UpdateAmount(_availableAmount.ToString());
        // The box appears only once the resource has been collected in this world.
        gameObject.SetActive(world.DiscoveredResources[ResourceId.ID].Collected);
    }

    public unsafe void UpdateUiOccupant(World world, bool showCapacity, System.Func<ResourceSlot, bool> showEvenIfEmptyFunc)
    {
        if (_hasCustomAmount)
        {
            return;
        }

        var slot = world.ResourceSlot(ResourceId, _gridPosition);
        // A slot with priority 0 is hidden.
        if (slot->Priority == 0)
        {
            gameObject.SetActive(false);
            return;
        }

        var amount = slot->Amount;
        _reservedAmount = slot->ReservedResources;
        // E.g. 10 in the slot with 3 reserved gives 7 available.
        _availableAmount = amount - _reservedAmount;
        var capacity = slot->Capacity;

        // In capacity mode, slots with no capacity are hidden.
        if (showCapacity && capacity <= 0)
        {
            gameObject.SetActive(false);
            return;
        }

        // The callback is optional; without it, empty slots are always hidden.
        bool showEvenIfEmpty = showEvenIfEmptyFunc is not null && showEvenIfEmptyFunc(*slot);

        // An empty slot stays hidden unless the callback asks to show it, and then its amount is
        // in the warning colour.
        if (amount <= 0)
        {
            if (!showEvenIfEmpty)
            {
                gameObject.SetActive(false);
                return;
            }
            
            AmountLabel.color = WarningColor;
        }
        else
        {
            AmountLabel.color = NormalColor;
        }

        gameObject.SetActive(true);
        // In capacity mode, e.g. 4 of 10 shows "4/10".
        UpdateAmount(showCapacity ? amount.ToString() + "/" + capacity : amount.ToString());
        UpdateFill(capacity, amount);
    }

    public void UpdateUiWorker(World world, Worker worker)
    {
        // Shown only while the worker carries a positive amount of this resource.
        if (worker.CarryingResource.ID == ResourceId.ID && worker.CarryAmount > 0)
        {
            gameObject.SetActive(true);
            UpdateAmount(worker.CarryAmount.ToString());
        }
        else
        {
            gameObject.SetActive(false);
        }
    }

    public void UpdateUiComparison(int currentAmount)
    {
        // Warns when the requirement exceeds what is present, e.g. 3 present against 5 required
        // gives "3/5" in the warning colour.
        AmountLabel.color = _customAmount > currentAmount ? WarningColor : NormalColor;
        UpdateAmount($"{currentAmount}/{_customAmount}");
    }

    public void UpdateCustomAmount(bool showWarningColor)
    {
        AmountLabel.color = showWarningColor ? WarningColor : NormalColor;
    }

    public void UpdateAmount(string amountText)
    {
        if (AmountLabel != null)
        {
            AmountLabel.text = amountText;
        }
    }

    public void UpdateFill(int capacity, int amount)
    {
        if (Fill != null)
        {
            // Fill is the fraction amount/capacity, e.g. 4 of 10 gives 0.4.
            Fill.fillAmount = (1.0f / capacity) * amount;
        }
    }

    public ResourceID getResourceId()
    {
        return ResourceId;
    }

    void SetToolTipString(UITooltip toolTip)
    {
        toolTip.SetTooltip(ResourceId.Setting.Name.ToString() + Environment.NewLine + ResourceId.Setting.ToolTip.ToString());
    }

    void SetToolTipStringReserved(UITooltip toolTip)
    {
        // The reserved part is added only when something is reserved; otherwise just the available
        // amount is shown.
        if (_reservedAmount > 0)
        {
            var tmp = I2.Loc.LocalizationManager.GetTranslation("Resources/_Common/AvailableReserved");
            tmp = tmp.SetLocalizationParams((("AvailableAmount", _availableAmount.ToString()),
                ("ReservedAmount", _reservedAmount.ToString()
            )));
            tmp = I2.Loc.LocalizationManager.FixRTL_IfNeeded(tmp);
            toolTip.SetTooltip(ResourceId.Setting.Name.ToString() + Environment.NewLine + ResourceId.Setting.ToolTip.ToString() + Environment.NewLine + tmp);
        }
        else
        {
            var tmp = I2.Loc.LocalizationManager.GetTranslation("Resources/_Common/Available");
            tmp = tmp.SetLocalizationParams((("AvailableAmount", _availableAmount.ToString()
            )));
            tmp = I2.Loc.LocalizationManager.FixRTL_IfNeeded(tmp);
            toolTip.SetTooltip(ResourceId.Setting.Name.ToString() + Environment.NewLine + ResourceId.Setting.ToolTip.ToString() + Environment.NewLine + tmp);
        }
    }
}
