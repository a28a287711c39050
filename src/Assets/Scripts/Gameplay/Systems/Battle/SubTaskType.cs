/*
 * Byte-backed kinds of sub-task step; None is zero, so an unset value means no step, and members
 * added at the end leave existing numbers unchanged.
 */
namespace Assets.Scripts.Gameplay.Systems.Battle
{
    public enum SubTaskType : byte
    {
        None,
        Move,
        GrabResource,
        PlaceResource,
        DiscardResource,
        Work,
        SpawnOccupant,
        Wait,
        StartEmployment,
        EndEmployment,
        Eat,
        Heal,
        GatherResource,
        SpawnResourceStack,
        DeleteOccupant,
        CollectPlant,
        WaitForFollowupTask,
        Recharge

    }
}
