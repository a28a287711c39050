using System;

/// <summary>
/// Settings part of resource stack occupants (none are needed yet).
/// </summary>
[Serializable]
public class ResourceStackSetting
{
}
