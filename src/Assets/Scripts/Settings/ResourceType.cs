/*
 * Distinguishes a single resource from a resource group.
 */
namespace Assets.Scripts.Settings
{
    public enum ResourceType
    {
        Resource,
        ResourceGroup
    }
}
