/// <summary>
/// Quality tiers; AndroidQualitySettings stores the chosen one as its integer value.
/// </summary>
public enum AndroidQuality
{
    DROID_N1,
    DROID_N2,
    MOTOROLA,
    MOTOROLA_MILESTONE,
    FASTEST
}
