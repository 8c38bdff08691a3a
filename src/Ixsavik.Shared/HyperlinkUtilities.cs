using System.Diagnostics;
using System.Windows;

namespace Ixsavik.Shared;

public static class HyperlinkUtilities
{
    /// <summary>Opens an address or a program with the system's default handler (the default
    /// browser for web addresses); tells the user when it can't be opened.</summary>
    public static void OpenLink(string target)
    {
        try
        {
            Process.Start(new ProcessStartInfo(target) { UseShellExecute = true })?.Dispose();
        }
        catch (Exception ex)
        {
            MessageBox.Show($"Can't open {target}: {ex.Message}", "Open link", MessageBoxButton.OK, MessageBoxImage.Information);
        }
    }
}
