using Microsoft.Win32;

namespace Ixsavik.Shared;

/// <summary>Reads the registry settings of the versions before the settings file, so they
/// can be migrated once. Where there is no registry, nothing is found.</summary>
public static class LegacySettingsMigration
{
    /// <summary>HKEY_CURRENT_USER\Software\name, opened for reading; null when absent.</summary>
    public static RegistryKey? OpenOldRegistryKey(string name)
    {
        return OpenCurrentUserKey(OldRegistryKeyPath(name));
    }

    /// <summary>A number saved as a DWORD or as text; the default when the key or value is missing.</summary>
    public static int ReadInt(RegistryKey? key, string name, int defaultValue)
    {
        return key?.GetValue(name) switch
        {
            int number => number,
            string text when int.TryParse(text, out int number) => number,
            _ => defaultValue
        };
    }

    /// <summary>A flag saved as a number (not 0 is true) or as True/False text; the default
    /// when the key or value is missing.</summary>
    public static bool ReadBool(RegistryKey? key, string name, bool defaultValue)
    {
        return key?.GetValue(name) switch
        {
            int number => number != 0,
            string text when bool.TryParse(text, out bool value) => value,
            string text when int.TryParse(text, out int number) => number != 0,
            _ => defaultValue
        };
    }

    /// <summary>The window place saved in the given subkey; null when missing.</summary>
    public static WindowPosition? ReadWindowPosition(RegistryKey root, string subkeyName)
    {
        using var key = root.OpenSubKey(subkeyName);
        return key != null ? WindowPosition.FromRegistry(key) : null;
    }

    /// <summary>Deletes HKEY_CURRENT_USER\Software\name once its settings are migrated.</summary>
    public static void DeleteOldRegistryKey(string name)
    {
        DeleteCurrentUserKey(OldRegistryKeyPath(name), false);
    }

    // The only places that touch HKEY_CURRENT_USER: where there is no registry, a key is
    // never found and a delete does nothing.
    internal static RegistryKey? OpenCurrentUserKey(string path)
    {
        return OperatingSystem.IsWindows() ? Registry.CurrentUser.OpenSubKey(path) : null;
    }

    internal static void DeleteCurrentUserKey(string path, bool throwOnMissing)
    {
        if (OperatingSystem.IsWindows())
        {
            Registry.CurrentUser.DeleteSubKeyTree(path, throwOnMissing);
        }
    }

    private static string OldRegistryKeyPath(string name)
    {
        return @"Software\" + name;
    }
}
