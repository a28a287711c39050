// Thresholds for ResearchSetting.RecommendationOrder (lower is more recommended).
public static class RecommendationLevel
{
    // Research ordered at or beyond this level is not recommended in particular.
    public const int Anything = 100;
}
