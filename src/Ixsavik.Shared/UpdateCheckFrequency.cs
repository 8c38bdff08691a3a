namespace Ixsavik.Shared;

/// <summary>How often a program looks for a newer version of itself at startup. The values
/// keep the order of the registry settings of the first generation (never, daily, weekly).</summary>
public enum UpdateCheckFrequency
{
    Never,
    Daily,
    Weekly,
    Monthly
}
