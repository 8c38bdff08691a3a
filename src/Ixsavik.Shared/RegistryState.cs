using System.Globalization;
using Microsoft.Win32;

namespace Ixsavik.Shared;

/// <summary>Reads the settings that the first generation of a program left in its registry
/// key under HKEY_CURRENT_USER. Where there is no registry, nothing is found.</summary>
public sealed class RegistryState(string? keyPath)
{
    internal RegistryKey? Open(string subkey)
    {
        return keyPath != null ? LegacySettingsMigration.OpenCurrentUserKey(SubkeyPath(keyPath, subkey)) : null;
    }

    public int GetInt(string name, int defaultValue)
    {
        using var key = Open(string.Empty);
        return LegacySettingsMigration.ReadInt(key, name, defaultValue);
    }

    public bool GetBool(string name, bool defaultValue)
    {
        using var key = Open(string.Empty);
        return LegacySettingsMigration.ReadBool(key, name, defaultValue);
    }

    /// <summary>A multi-string value as a list; null when absent.</summary>
    public List<string>? GetStringArray(string name)
    {
        using var key = Open(string.Empty);
        return key?.GetValue(name) is string[] lines ? [.. lines] : null;
    }

    /// <summary>The subkey, opened for reading; null when absent.</summary>
    public RegistryKey? GetOpenSubkey(string name)
    {
        return Open(name);
    }

    /// <summary>A date saved as text; null when absent.</summary>
    public DateTime? GetDateTime(string name)
    {
        using var key = Open(string.Empty);
        return key?.GetValue(name) is string text &&
               DateTime.TryParse(text, CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime date)
            ? date
            : null;
    }

    /// <summary>Deletes the subkey with all it holds; an empty subkey deletes the key itself.</summary>
    public void DeleteSubKeyTree(string subkey, bool throwOnMissing)
    {
        if (keyPath != null)
        {
            LegacySettingsMigration.DeleteCurrentUserKey(SubkeyPath(keyPath, subkey), throwOnMissing);
        }
    }

    private static string SubkeyPath(string keyPath, string subkey)
    {
        return subkey.Length == 0 ? keyPath : keyPath + @"\" + subkey;
    }
}
