/*
 * Each frame, reads the selected entity and looks it up first as a field occupant, then as a
 * worker, and drives the matching section list; it hides everything when neither is found. Every
 * section decides its own visibility each frame. A section that appears is initialized, and any
 * change in the visible sections, or a new entity, rebuilds the gamepad navigator from the active
 * sections that use one. Init must run before UpdateUi, since it builds both section lists.
 */
using System.Collections.Generic;

// Shows the selected building or villager: the sections that say they should be visible, kept up to date.
public class DetailDisplay : CloseableUIComponent
{
    public TitleSectionOccupant OccupantTitle;
    public StatusSection Status;
    public WorkProgressSection WorkProgress;
    public WorkerSection Workers;
    public WorkerManagementSection WorkerManagement;
    public ProductionSection Production;
    public PlantationSection Plantation;
    public PlantationWorkSection PlantationWork;
    public PlotSection Plot;
    public ResearchSection Research;
    public ResourceSection Resource;
    public ScavengerSection Scavenger;
    public StorageSection Storage;
    public ToolSection Tools;
    public ShowAnimalButtonSection ShowAnimalButton;
    public ClimateControlSection ClimateControl;

    public TitleSectionWorker WorkerTitle;
    public WorkerStatusSection WorkerStatus;
    public WorkerWorkplaceSection WorkerWorkplace;
    public WorkerHousingSection WorkerHousing;
    public WorkerNeedsSection WorkerNeeds;

    public ExposedButton CloseButton;
    public VerticalNavigator Navigator;

    private List<DetailDisplaySectionOccupant> _occupantSections;
    private List<DetailDisplaySectionWorker> _workerSections;
    /// <summary>
    /// The entity whose sections are currently initialized; compared with the selection to detect a
    /// switch.
    /// </summary>
    private EntityID _shownEntity = EntityID.None;

    public override void Init(World world)
    {
        _occupantSections = new List<DetailDisplaySectionOccupant>
        {
            OccupantTitle, Status, WorkProgress, Workers, WorkerManagement, Production, Plantation, PlantationWork,
            Plot, Research, Resource, Scavenger, Storage, Tools, ShowAnimalButton, ClimateControl
        };
        _workerSections = new List<DetailDisplaySectionWorker>
        {
            WorkerTitle, WorkerStatus, WorkerWorkplace, WorkerHousing, WorkerNeeds
        };

        // Starts hidden with no entity recorded, so the first UpdateUi with a selection treats it
        // as new.
        HideAllSections();
        _shownEntity = EntityID.None;
        Show(false);
    }

    public bool IsVisible(World world)
    {
        return IsShown() && world.Input.SelectedEntity != EntityID.None;
    }

    public override void UpdateUi(World world)
    {
        var selected = world.Input.SelectedEntity;
        FieldOccupant occupant = default;
        Worker worker = null;
        // An ID found as an occupant is never looked up as a worker, so occupant sections take
        // precedence.
        var isOccupant = selected != EntityID.None && WorldUtil.GetFieldOccupant(world, selected, out occupant);
        var isWorker = !isOccupant && selected != EntityID.None && WorldUtil.GetWorker(world, selected, out worker);

        if (!isOccupant && !isWorker)
        {
            if (IsShown())
            {
                HideAllSections();
                Show(false);
            }
            _shownEntity = EntityID.None;
            return;
        }

        if (!IsShown())
        {
            Show(true);
        }

        // A new selection hides every section, so each visible one is re-initialized below with
        // the new entity's data.
        var newEntity = selected != _shownEntity;
        if (newEntity)
        {
            HideAllSections();
            _shownEntity = selected;
        }

        var layoutChanged = newEntity;
        if (isOccupant)
        {
            foreach (var section in _occupantSections)
            {
                var visible = section.ShouldBeVisible(world, occupant);
                // Init runs only when a section becomes visible or the entity changed, while
                // UpdateUi below runs every frame the section is visible.
                if (visible && (newEntity || !section.gameObject.activeSelf))
                {
                    section.gameObject.SetActive(true);
                    section.Init(world, occupant);
                    layoutChanged = true;
                }
                else if (!visible && section.gameObject.activeSelf)
                {
                    section.gameObject.SetActive(false);
                    layoutChanged = true;
                }

                if (visible)
                {
                    section.UpdateUi(world, occupant);
                }
            }
        }
        else
        {
            foreach (var section in _workerSections)
            {
                var visible = section.ShouldBeVisible(world, worker);
                if (visible && (newEntity || !section.gameObject.activeSelf))
                {
                    section.gameObject.SetActive(true);
                    section.Init(world, worker);
                    layoutChanged = true;
                }
                else if (!visible && section.gameObject.activeSelf)
                {
                    section.gameObject.SetActive(false);
                    layoutChanged = true;
                }

                if (visible)
                {
                    section.UpdateUi(world, worker);
                }
            }
        }

        // Navigator children are rebuilt only on such changes, not every frame.
        if (layoutChanged)
        {
            UpdateNavigation(isOccupant);
        }

        // The navigator gets its per-frame update only while a gamepad is the current input
        // device.
        if (UISystem.GetCurrentInputDeviceType() == InputDeviceType.Gamepad)
        {
            Navigator.UpdateUI();
        }

        if (CloseButton.Pressed())
        {
            // Clearing the selection hides the display on the next UpdateUi, through the
            // empty-selection branch above.
            world.Input.SelectedEntity = EntityID.None;
        }
    }

    private void UpdateNavigation(bool occupant)
    {
        var children = new List<SelectableNavigator>();
        // Both lists are read as their common base type, so one loop serves either.
        IEnumerable<DetailDisplaySection> sections = occupant ? _occupantSections : _workerSections;
        foreach (var section in sections)
        {
            // Only active sections that have a navigator and return true from UseNavigator become
            // children, in the list's order.
            if (section.gameObject.activeSelf && section.Navigator != null && section.UseNavigator())
            {
                children.Add(section.Navigator);
            }
        }
        Navigator.Children = children;
        Navigator.Init();
    }

    private void HideAllSections()
    {
        foreach (var section in _occupantSections)
        {
            section.gameObject.SetActive(false);
        }
        foreach (var section in _workerSections)
        {
            section.gameObject.SetActive(false);
        }
    }
}
