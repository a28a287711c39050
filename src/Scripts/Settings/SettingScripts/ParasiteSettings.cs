using System;

/// <summary>
/// Settings part of parasite occupants (none are needed yet).
/// </summary>
[Serializable]
public class ParasiteSettings
{
}
