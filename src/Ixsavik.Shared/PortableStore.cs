namespace Ixsavik.Shared;

/// <summary>Where a portable program keeps its own data: next to its executable.</summary>
public static class PortableStore
{
    /// <summary>The program's own data folder, the same as <see cref="AppSettings.LocalFolder"/>.</summary>
    public static string? AppDirectory => AppSettings.LocalFolder;
}
