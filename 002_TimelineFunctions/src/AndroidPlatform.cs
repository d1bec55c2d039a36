/// <summary>
/// Chosen per build through PlatformConfig; the main scene sets Googleplay.
/// </summary>
public enum AndroidPlatform
{
    Googleplay,
    Taptap,
    mainland,
}
