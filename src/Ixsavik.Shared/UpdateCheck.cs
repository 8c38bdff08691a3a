using System.Globalization;
using System.Net.Http;
using System.Windows;

namespace Ixsavik.Shared;

/// <summary>Asks the author's website for the newest version of a program: one plain-text
/// version (yyyy-MM-dd) on the program's page, compared with the running version.</summary>
public static class UpdateCheck
{
    private const string VersionFormat = "yyyy-MM-dd";
    private static readonly HttpClient Client = new() { Timeout = TimeSpan.FromSeconds(15) };

    /// <summary>Checks at program start when a check is due by the chosen frequency. Tells the
    /// user only of a newer version: an unreachable website stays silent.</summary>
    public static async Task CheckAtStartupAsync(Window owner, string programName, string currentVersion,
        DateTime? lastCheck, Action<DateTime>? saveLastCheck, UpdateCheckFrequency frequency)
    {
        if (!IsDue(frequency, lastCheck, DateTime.Now))
        {
            return;
        }

        string? newestVersion = await GetNewestVersionAsync(programName, saveLastCheck);
        if (newestVersion != null && IsNewer(newestVersion, currentVersion))
        {
            OfferUpdate(owner, programName, newestVersion);
        }
    }

    /// <summary>Checks at once and always tells the outcome.</summary>
    public static async Task CheckNowAsync(Window owner, string programName, string currentVersion,
        Action<DateTime>? saveLastCheck)
    {
        string? newestVersion = await GetNewestVersionAsync(programName, saveLastCheck);
        if (newestVersion == null)
        {
            MessageBox.Show(owner, $"Can't check for updates: {AppWebsite.BaseUrl} can't be reached.",
                programName, MessageBoxButton.OK, MessageBoxImage.Information);
        }
        else if (IsNewer(newestVersion, currentVersion))
        {
            OfferUpdate(owner, programName, newestVersion);
        }
        else
        {
            MessageBox.Show(owner, $"{programName} {currentVersion} is up to date.",
                programName, MessageBoxButton.OK, MessageBoxImage.Information);
        }
    }

    /// <summary>Whether a check is due: never for Never, always when there was no check yet,
    /// else once a day, a week or a month has passed since the last check.</summary>
    internal static bool IsDue(UpdateCheckFrequency frequency, DateTime? lastCheck, DateTime now)
    {
        if (frequency == UpdateCheckFrequency.Never)
        {
            return false;
        }

        if (lastCheck is not { } last)
        {
            return true;
        }

        DateTime next = frequency switch
        {
            UpdateCheckFrequency.Daily => last.AddDays(1),
            UpdateCheckFrequency.Weekly => last.AddDays(7),
            _ => last.AddMonths(1)
        };
        return now >= next;
    }

    /// <summary>The newest version named by the website, or null when the website can't be
    /// reached or doesn't answer with a version. An answer is saved as the last check.</summary>
    internal static async Task<string?> GetNewestVersionAsync(string programName, Action<DateTime>? saveLastCheck)
    {
        string answer;
        try
        {
            answer = (await Client.GetStringAsync(AppWebsite.SoftwarePageUrl(programName) + "/version.txt")).Trim();
        }
        catch (Exception)
        {
            return null;
        }

        if (!DateTime.TryParseExact(answer, VersionFormat, CultureInfo.InvariantCulture, DateTimeStyles.None, out _))
        {
            return null;
        }

        saveLastCheck?.Invoke(DateTime.Now);
        return answer;
    }

    // Versions are dates in the form yyyy-MM-dd, so their text order is their time order.
    internal static bool IsNewer(string newestVersion, string currentVersion)
    {
        return string.CompareOrdinal(newestVersion, currentVersion) > 0;
    }

    private static void OfferUpdate(Window owner, string programName, string newestVersion)
    {
        if (MessageBox.Show(owner,
                $"A newer version of {programName} is available: {newestVersion}.{Environment.NewLine}Open its page on the website?",
                programName, MessageBoxButton.YesNo, MessageBoxImage.Information) == MessageBoxResult.Yes)
        {
            HyperlinkUtilities.OpenLink(AppWebsite.SoftwarePageUrl(programName));
        }
    }
}
