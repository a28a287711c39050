// Drives the animal's world interactions (doctor balloons, food throws) and drops the ones that have ended.
public static partial class AnimalSystem
{
    private static void UpdateAnimalWorldInteractions(World world)
    {
        var interactions = world.Animal.AnimalWorldInteractions;
        for (int i = interactions.Count - 1; i >= 0; i--)
        {
            var interaction = interactions[i];
            if (!interaction.IsCleanedUp)
            {
                interaction.UpdateInteraction(world);
            }

            if (interaction.IsCleanedUp)
            {
                interactions.RemoveAt(i);
            }
        }
    }
}
