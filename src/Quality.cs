/// <summary>
/// Reports which visual and audio features to enable on the device. Each feature flag is true when
/// AndroidQualitySettings.Quality is at or below one of two enum values, DROID_N2 or MOTOROLA,
/// depending on the feature. HalfSensitivity instead follows whether the device reports itself as a
/// tablet.
/// </summary>
public class Quality
{
    private static bool High
    {
        get { return AndroidQualitySettings.Quality <= AndroidQuality.DROID_N2; }
    }

    private static bool Medium
    {
        get { return AndroidQualitySettings.Quality <= AndroidQuality.MOTOROLA; }
    }

    public bool BulletTrails { get { return Medium; } }
    public bool FX { get { return High; } }
    public bool GUIEffects { get { return Medium; } }
    public bool HitEffects { get { return Medium; } }
    public bool ChromaticAberrations { get { return High; } }
    public bool LightHalos { get { return High; } }
    public bool SunFlares { get { return High; } }
    public bool MuzzleFlashPlayer { get { return Medium; } }
    public bool VoiceOvers { get { return Medium; } }
    public bool DefaultCullDistance { get { return High; } }
    public bool HalfSensitivity { get { return AJavaTools.DeviceInfo.IsTablet(); } }
}
