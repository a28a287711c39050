/*
 * Byte-backed work kinds, with None being zero; inserting members mid-list changes the numbers of
 * all those after it.
 */
namespace Assets.Scripts.Settings
{
    public enum WorkType : byte
    {
        None,
        Construction,
        Production,
        Deconstruction,
        Plantation,
        Growth,
        Reproduction,
        Scavenging,
        Decomposition,
        Standby,
        Research,
        Sprout,
        Collect,
        AnimalMission,
        Mining,
        PestControl,
        Infection,
        Repairing
    }
}
