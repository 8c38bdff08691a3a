using System.IO;

namespace Ixsavik.Shared;

/// <summary>The settings of a program: one JSON file in a Settings folder next to the
/// executable, so they move together with the program.</summary>
public static class AppSettings
{
    /// <summary>The Settings folder next to the executable; the program keeps its other
    /// local data (such as a browser profile) there too.</summary>
    public static string LocalFolder => Path.Combine(AppContext.BaseDirectory, "Settings");

    /// <summary>The settings file.</summary>
    public static string JsonPath => Path.Combine(LocalFolder, "Settings.json");

    /// <summary>The registry key named by the last <see cref="HasRegistryState"/>; reads nothing before.</summary>
    public static RegistryState RegistryRoot { get; private set; } = new(null);

    public static string ReadAllText(string path)
    {
        return File.ReadAllText(path);
    }

    /// <summary>Writes the text to the file, creating its folder when missing.</summary>
    public static void WriteText(string path, string text)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(path)!);
        File.WriteAllText(path, text);
    }

    /// <summary>Whether the first generation of the program left its registry key under
    /// HKEY_CURRENT_USER at keyPath; <see cref="RegistryRoot"/> reads that key from now on.</summary>
    public static bool HasRegistryState(string keyPath)
    {
        RegistryRoot = new RegistryState(keyPath);
        using var key = RegistryRoot.Open(string.Empty);
        return key != null;
    }

    /// <summary>Moves the files and folders of one folder into another, keeping what the
    /// target already holds, and removes the source folder once it is empty.</summary>
    public static void MoveFolderContentsTo(string from, string to)
    {
        Directory.CreateDirectory(to);
        foreach (string entry in Directory.EnumerateFileSystemEntries(from))
        {
            string target = Path.Combine(to, Path.GetFileName(entry));
            if (Path.Exists(target))
            {
                continue;
            }

            if (Directory.Exists(entry))
            {
                Directory.Move(entry, target);
            }
            else
            {
                File.Move(entry, target);
            }
        }

        if (!Directory.EnumerateFileSystemEntries(from).Any())
        {
            Directory.Delete(from);
        }
    }
}
