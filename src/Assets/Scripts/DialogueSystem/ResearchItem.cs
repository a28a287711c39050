/*
 * Draws one node of the research tree window and turns clicks on it into research actions. Init
 * fills the static content from a ResearchSetting. UpdateUi runs per frame (the cogwheel rotation
 * uses Time.deltaTime). It lazily builds connector lines to prerequisite items, places the node
 * horizontally and recolours it by state. It also maps clicks to start, cancel or queue calls on
 * ResearchSystem, asking first through the window's confirmation dialog when running research
 * would be replaced. Hovering a node marks it and all its prerequisites through
 * _isChildTechHovered, so hover-only lines along the whole chain light up.
 */
using System.Collections.Generic;
using System.Linq;
using FMODUnity;
using I2.Loc;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.UI.Extensions;

public class ResearchItem : MonoBehaviour
{
    public ExposedButton Button;

    public ResearchItemTooltip Tooltip;
    
    [Space]
    public TextMeshProUGUI ResearchTitle;

    public TextMeshProUGUI ResearchOrder;

    public TextMeshProUGUI ResearchKnowledge;

    [Space]
    public Image FutureResearchOrder;

    public Image ResearchIcon;

    public Image BackgroundImage;
    
    public Image HoverImage;

    public Image RecommendedIcon;

    public Image LockedIcon;

    public GameObject KnowledgeIconParent;
    
    public Image KnowledgeIcon;

    public Image ProgressFill;

    public Image Cogwheel;

    public int RotationSpeed;

    [Space]
    public Sprite ResearchingBackground;

    public Sprite NormalBackground;

    public Sprite ResearchedImage;

    public float NotAvailableAlpha;

    public Color NotEnoughResourceColor;
    
    [Space]
    public UILineRenderer LineRendererPrefab;

    /// <summary>
    /// These colour variants are computed once in Init from Inspector values. Later changes to
    /// NotAvailableAlpha or NotEnoughResourceColor take effect only when Init runs again.
    /// </summary>
    private Color _lockedColor;
    
    private Color _normalColor;

    private bool _notEnoughResources;
    
    private Color _notEnoughResourceLockedColor;

    private ResearchWindow _parentWindow;

    private RectTransform _rectTransform;

    public ResearchSetting Setting { get; private set; }

    /// <summary>
    /// Holds the item for each prerequisite, filled by InitParents and used for hover propagation
    /// and line endpoints.
    /// </summary>
    private List<ResearchItem> _parentItems;

    private List<ResearchLine> _lines;

    /// <summary>
    /// Set when this node, or any node that depends on it, is hovered. It also stops the recursion,
    /// so a shared prerequisite is visited only once.
    /// </summary>
    private bool _isChildTechHovered;

    public bool IsChildTechHovered
    {
        get => _isChildTechHovered;
        set => _isChildTechHovered = value;
    }

    public void Init(World world, ResearchWindow parentWindow, ResearchSetting setting)
    {
        Setting = setting;
        _parentWindow = parentWindow;
        
        ResearchIcon.sprite = setting.GetIcon();
        
        HelperMethods.SetLocalizedString(ResearchTitle, setting.GetName());

        int knowledgeCost = setting.KnowledgeCost;
        KnowledgeIconParent.SetActive(knowledgeCost > 0);
        ResearchKnowledge.text = knowledgeCost.ToString();
        
        _normalColor = Color.white;
        // The locked state keeps the white base and only lowers alpha to NotAvailableAlpha.
        _lockedColor = new Color(1.0f, 1.0f, 1.0f, NotAvailableAlpha);
        _notEnoughResourceLockedColor = new Color(NotEnoughResourceColor.r, NotEnoughResourceColor.g, NotEnoughResourceColor.b, NotAvailableAlpha);

        Tooltip.Init(world, Setting);

        _rectTransform = GetComponent<RectTransform>();
        
        _parentItems = new List<ResearchItem>();
        _lines = new List<ResearchLine>();
        
        IsChildTechHovered = false;
    }

    /// <summary>
    /// For each prerequisite, looks up its item in the window and creates one connector per
    /// globally configured line setting. So n prerequisites and m line settings give n×m
    /// connectors.
    /// </summary>
    private void InitParents()
    {
        foreach (ResearchSetting parent in Setting.RequiredResearch)
        {
            ResearchItem parentItem = _parentWindow.GetItem(parent);
            _parentItems.Add(parentItem);

            UILineRenderer lineRenderer = Instantiate(LineRendererPrefab, transform);
            lineRenderer.Points = new Vector2[4];

            foreach (var line in Game.Settings.Research.ResearchLines)
            {
                _lines.Add(CreateLine(line, parentItem));
            }
        }
    }

    private ResearchLine CreateLine(ResearchLineSetting setting, ResearchItem parent)
    {
        // ZOrder indexes the window's LineParents and picks the layer the line is drawn under, so
        // it must be within that array's range.
        Transform parentTransform = _parentWindow.LineParents[setting.ZOrder];
        UILineRenderer lineRenderer = Instantiate(LineRendererPrefab, parentTransform);
        lineRenderer.Points = new Vector2[4];

        return new ResearchLine()
        {
            Line = lineRenderer,
            Setting = setting,
            Parent = parent,
        };
    }

    public void UpdateLineHover(World world)
    {
        if (Button.IsHover())
        {
            SetLineHoverRecursive(world);
        }
    }

    /// <summary>
    /// Marks this node, then every transitive prerequisite. Returning early when a node is already
    /// marked avoids repeat work where chains converge.
    /// </summary>
    private void SetLineHoverRecursive(World world)
    {
        if (_isChildTechHovered)
        {
            return;
        }

        _isChildTechHovered = true;
        foreach (ResearchItem item in _parentItems)
        {
            item.SetLineHoverRecursive(world);
        }
    }

    /// <summary>
    /// Rebuilds every connector on each update as a four-point elbow in this item's local space. It
    /// then decides visibility from the line setting's state flags.
    /// </summary>
    private void UpdateLines(World world, float spacing, float height, bool isResearched, bool canBeResearched)
    {
        bool hover = Button.IsHover() || _isChildTechHovered;

        foreach (ResearchLine line in _lines)
        {
            UILineRenderer lineRenderer = line.Line;

            lineRenderer.color = line.Setting.Color;

            Transform parentTransform = _parentWindow.LineParents[line.Setting.ZOrder];
            
            lineRenderer.transform.SetParent(parentTransform);
            // Moves the line to its layer but places it at this item's position, so the points
            // below are relative to the child node.
            lineRenderer.transform.position = transform.position;

            float offsetY = line.Setting.HeightOffsetBottom;
            float offsetX = line.Setting.Offset.x;
            float childY = height - line.Setting.HeightOffsetTop;
            // Gives the horizontal distance to the parent node. For example, parent at position 2,
            // child at 0, spacing 100 and Offset.x 0 give parentX 200.
            float parentX = (line.Parent.Setting.ComputedHorizontalPosition - Setting.ComputedHorizontalPosition) * spacing + line.Setting.Offset.x;

            lineRenderer.LineThickness = line.Setting.Width;
            lineRenderer.Points[0] = new Vector2(offsetX, offsetY);
            // The two middle points share a y halfway between bottom and top, plus Offset.y. With
            // bottom offset 10, height 400 and top offset 20, childY is 380 and the bend sits at
            // 195.
            lineRenderer.Points[1] = new Vector2(offsetX, offsetY + (childY - offsetY) / 2f + line.Setting.Offset.y);
            lineRenderer.Points[2] = new Vector2(parentX, offsetY + (childY - offsetY) / 2f + line.Setting.Offset.y);
            lineRenderer.Points[3] = new Vector2(parentX, childY);

            // Starts hidden. The Researched check assigns rather than ORs, so it must come first;
            // Locked and Unlocked then add their cases.
            lineRenderer.enabled = false;
            if (line.Setting.State.HasFlag(ResearchLineState.Researched))
            {
                lineRenderer.enabled = isResearched;
            }

            if (line.Setting.State.HasFlag(ResearchLineState.Locked))
            {
                lineRenderer.enabled |= !isResearched && !canBeResearched;
            }
            
            if (line.Setting.State.HasFlag(ResearchLineState.Unlocked))
            {
                lineRenderer.enabled |= !isResearched && canBeResearched;
            }

            // Hover-only lines are forced off last, which overrides any state flag.
            if (line.Setting.OnlyShowOnHover && !hover)
            {
                lineRenderer.enabled = false;
            }
        }
    }
    
    public void UpdateUi(World world)
    {
        if (Setting == null)
        {
            return;
        }

        // Lines and parent links are built on the first update that finds the line list empty, not
        // in Init.
        if (_lines.Count <= 0)
        {
            if (Setting.RequiredResearch.Length > 0)
            {
                InitParents();
            }
        }

        RecommendedIcon.gameObject.SetActive(_parentWindow.RecommendedResearch == Setting && Game.CurrentSaveFile.DifficultyMode.ShowResearchHints);

        LockedIcon.gameObject.SetActive(world.Research.IsResearchRestricted(Setting));
        
        bool canBeResearched = world.Research.IsReadyToBeResearched(Setting);
        // True for any node that is neither unlocked nor current, ready nodes included; that is
        // what lets shift-click queue a ready node.
        bool isFutureResearch = !world.Research.IsUnlocked(Setting) && world.Research.CurrentResearch != Setting;
        bool isResearched = world.Research.IsUnlocked(Setting);
        bool isCurrentResearch = world.Research.CurrentResearchId == Setting.ID;        
        // Locked means not ready, not running and not done; it selects the dimmed colours below.
        bool isLocked = !canBeResearched && !isCurrentResearch && !isResearched;
        RectTransform parentTransform = (RectTransform)_rectTransform.parent;
        float transformSpacing = _parentWindow.ItemSpacing;
        
        // Centres the tree: the left inset is half the container width plus position times
        // spacing. For example, width 1000, position -2 and spacing 120 give 260.
        _rectTransform.SetInsetAndSizeFromParentEdge(RectTransform.Edge.Left, parentTransform.rect.width / 2.0f + Setting.ComputedHorizontalPosition * transformSpacing, 0);

        _notEnoughResources = world.Research.KnowledgeAmount < Setting.KnowledgeCost;
        KnowledgeIconParent.SetActive(!isResearched && Setting.KnowledgeCost > 0);

        UpdateLines(world, transformSpacing, parentTransform.rect.height, isResearched, canBeResearched);
        
        if (Button.Pressed())
        {
            // Shift turns a click on a ready node into a queue toggle instead of a start.
            bool shiftPressed = Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift);
            if (canBeResearched && !shiftPressed)
            {
                // Switching away from running research asks first. The extra progress-lost line is
                // added only when HasResearch is true.
                if (world.Research.CurrentResearch != null)
                {
                    string message = LocalizationManager.GetTermTranslation("MainScene/ResearchTree/AreYouSure", false);
                    LocalizationManager.ApplyLocalizationParams(ref message, "Research", Setting.GetName(false));
                    if (world.Research.HasResearch())
                    {
                        message += System.Environment.NewLine + LocalizationManager.GetTermTranslation("MainScene/ResearchTree/ProgressLost", false);
                    }                    
                    message = LocalizationManager.FixRTL_IfNeeded(message);
                    _parentWindow.ResearchConfirmationDialog.Show(LocalizationManager.GetTermTranslation("MainScene/ResearchTree/ChangeResearch"), message, (bool shouldResearch) =>
                    {
                        if (shouldResearch)
                        {
                            if (world.Research.HasResearch())
                            {
                                // Cancel runs only when HasResearch is true, and always before
                                // StartResearch.
                                ResearchSystem.CancelResearch(world, world.Research.CurrentResearch);
                            }
                            ResearchSystem.StartResearch(world, Setting);
                        }
                    });
                }
                else
                {
                    ResearchSystem.StartResearch(world, Setting);
                }
            }
            else if (isCurrentResearch)
            {
                // Reached for the running node when the first branch did not apply; confirming
                // cancels this research.
                string message = LocalizationManager.GetTermTranslation("MainScene/ResearchTree/AreYouSureCancel", false);
                LocalizationManager.ApplyLocalizationParams(ref message, "Research", Setting.GetName(false));
                message = LocalizationManager.FixRTL_IfNeeded(message);
                _parentWindow.ResearchConfirmationDialog.Show(LocalizationManager.GetTermTranslation("MainScene/ResearchTree/CancelResearch"), message, (bool cancelResearch) =>
                {
                    if (cancelResearch)
                    {
                        ResearchSystem.CancelResearch(world, Setting);
                    }
                });
            }

            else if (isFutureResearch)
            {
                // Shift adds this node to the future queue or removes it, without touching the
                // running research.
                if (shiftPressed)
                {
                    if (ResearchSystem.IsFutureResearch(world, Setting, out int _))
                    {
                        ResearchSystem.RemoveFromFutureResearch(world, Setting);
                    }
                    else
                    {
                        ResearchSystem.AddToFutureResearch(world, Setting);
                    }
                }
                else
                {
                    // While progress is underway, a node that IsParent relates to the current
                    // research only replaces the queue and keeps the progress. Any other node
                    // needs confirmation.
                    if (world.Research.ResearchPercentage > 0f)
                    {
                        if (ResearchSystem.IsParent(world, Setting, world.Research.CurrentResearch))
                        {
                            ResearchSystem.ClearFutureResearch(world);
                            ResearchSystem.AddToFutureResearch(world, Setting);
                        }
                        else
                        {
                            string message = LocalizationManager.GetTermTranslation("MainScene/ResearchTree/AreYouSure", false);
                            LocalizationManager.ApplyLocalizationParams(ref message, "Research", Setting.GetName(false));
                            if (world.Research.HasResearch())
                            {
                                message += System.Environment.NewLine + LocalizationManager.GetTermTranslation("MainScene/ResearchTree/ProgressLost", false);
                            }
                            message = LocalizationManager.FixRTL_IfNeeded(message);
                            _parentWindow.ResearchConfirmationDialog.Show(LocalizationManager.GetTermTranslation("MainScene/ResearchTree/ChangeResearch"), message, (bool shouldResearch) =>
                            {
                                if (shouldResearch)
                                {
                                    if (world.Research.HasResearch())
                                    {
                                        ResearchSystem.CancelResearch(world, world.Research.CurrentResearch);
                                    }

                                    // After cancelling, the queue is reset to this node. Whatever
                                    // is then first in the queue is started and removed from it,
                                    // and the rest stays queued.
                                    ResearchSystem.ClearFutureResearch(world);
                                    ResearchSystem.AddToFutureResearch(world, Setting);
                                    ResearchSetting firstResearch = world.Research.FutureResearch.ElementAt(0);
                                    ResearchSystem.StartResearch(world, firstResearch);
                                    ResearchSystem.RemoveFromFutureResearch(world, firstResearch);
                                }
                            });
                        }
                    }
                    else
                    {
                        // With no progress yet, the click only replaces the queue and starts
                        // nothing.
                        ResearchSystem.ClearFutureResearch(world);
                        ResearchSystem.AddToFutureResearch(world, Setting);
                    }
                }
            }
        }

        FutureResearchOrder.gameObject.SetActive(false);
        if (!isResearched && !isCurrentResearch)
        {       
            if (ResearchSystem.IsFutureResearch(world, Setting, out int researchId))
            {                
                FutureResearchOrder.gameObject.SetActive(true);                
                // The queue index is zero-based, so the first queued node shows "1".
                ResearchOrder.text = (researchId + 1).ToString();
            }
        }

        if (isCurrentResearch)
        {
            ProgressFill.enabled = true;
            // ResearchPercentage feeds fillAmount directly, and Unity clamps fillAmount to the
            // 0..1 range.
            ProgressFill.fillAmount = world.Research.ResearchPercentage;
            Cogwheel.enabled = true;
            // Rotating around Vector3.back turns the cogwheel clockwise at RotationSpeed degrees
            // per second; Time.deltaTime keeps the speed independent of frame rate.
            Cogwheel.transform.Rotate(Vector3.back * Time.deltaTime * RotationSpeed);
        }
        else
        {
            ProgressFill.enabled = false;
            Cogwheel.enabled = false;
        }
        
        Button.ScaleOnHover = canBeResearched ? 1.1f : 1f;
        
        Color color = isLocked ? _lockedColor : _normalColor;
        BackgroundImage.color = color;
        ResearchTitle.color = color;
        ResearchIcon.color = color;
        HoverImage.color = color;
        // The knowledge cost uses NotEnoughResourceColor when knowledge is short, and its dimmed
        // variant on locked nodes.
        ResearchKnowledge.color = _notEnoughResources ? (isLocked ? _notEnoughResourceLockedColor : NotEnoughResourceColor) : color;
        KnowledgeIcon.color = color;
        BackgroundImage.sprite = isCurrentResearch ? ResearchingBackground : NormalBackground;
        // The researched sprite overrides the researching or normal choice made on the line above.
        BackgroundImage.sprite = isResearched ? ResearchedImage : BackgroundImage.sprite;
        
        // The tooltip shows only on hover, and never while the confirmation dialog is open.
        if (Button.IsHover() && !_parentWindow.ResearchConfirmationDialog.IsShown())
        {
            Tooltip.gameObject.SetActive(true);
            Tooltip.UpdateUi(world);
        }
        else
        {
            Tooltip.gameObject.SetActive(false);
        }
    }
}
