using System.Collections.Generic;

// The resources one building holds towards an animal mission's cost.
public class ResourceAggregator
{
    public FieldOccupantID OccupantId;
    public List<(ResourceID Id, int Amount)> Resources = new List<(ResourceID Id, int Amount)>();
}
