using UnityEngine;

// One resource of a storage building's inventory: the amount stored in the building's slot and its capacity.
public class StorageResourceBox : MonoBehaviour
{
    public ResourceBox Box;

    public void Init(World world, ResourceID resourceId, GridPosition position)
    {
        Box.InitFromResourceSlot(world, resourceId, position);
    }

    public void UpdateUi(World world, FieldOccupant occupant)
    {
        Box.UpdateUiOccupant(world, true, ShowEvenIfEmpty);
    }

    private static bool ShowEvenIfEmpty(ResourceSlot slot)
    {
        return true;
    }
}
