/*
 * Shows one worker slot in one of three states (employed worker, requested, empty), plus a
 * separate disabled overlay, and lets a click on an employed slot select that worker. Init resets
 * it to an empty, unclickable slot, and UpdateUi sets the state each frame.
 */
using UnityEngine;

// One worker slot of a building's worker section: employed, requested or free; a click selects the worker.
public class WorkerIcon : MonoBehaviour
{
    public ExposedButton Button;
    public GameObject EmployedImage;
    public GameObject RequestedImage;
    public GameObject EmptyImage;
    public GameObject DisabledImage;
    public UITooltip Tooltip;

    private Worker _worker;

    public void Init()
    {
        _worker = null;
        EmployedImage.SetActive(false);
        RequestedImage.SetActive(false);
        EmptyImage.SetActive(true);
        DisabledImage.SetActive(false);
        Button.interactable = false;
    }

    public void UpdateUi(World world, Worker worker, bool requested, bool employed, bool disabled)
    {
        _worker = worker;
        // Employed without a worker object does not count as filled, so the requested or empty
        // image shows instead.
        var hasWorker = employed && worker != null;

        EmployedImage.SetActive(hasWorker);
        RequestedImage.SetActive(!hasWorker && requested);
        EmptyImage.SetActive(!hasWorker && !requested);
        DisabledImage.SetActive(disabled);
        Button.interactable = hasWorker;
        Tooltip.SetTooltip(hasWorker ? worker.Name : string.Empty);

        if (hasWorker && Button.Pressed())
        {
            // Changing the selection makes the detail display switch to this worker's sections.
            world.Input.SelectedEntity = (EntityID)_worker.ID;
        }
    }
}
