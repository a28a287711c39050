/// <summary>
/// Research categories in the global namespace; None, value zero, is the default.
/// </summary>
public enum ResearchCategory
{
    None,
    Village,
    Resources,
    Onbu
}
