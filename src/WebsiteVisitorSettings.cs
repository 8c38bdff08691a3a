using System.IO;
using System.Text.Json;
using System.Text.Json.Serialization;
using Ixsavik.Shared;

namespace WebsiteVisitor;

/// <summary>
/// All user settings of Website Visitor, saved as one JSON file next to this
/// executable - as the settings of all other programs, so moving the program to another
/// folder keeps its settings together with it.
///
/// The first generation of the program stored the settings in the Windows registry, which
/// kept them available to every program with the same name and version - gone now with the
/// change to the Settings folder. A copy of the old settings is migrated once.
/// </summary>
internal partial class WebsiteVisitorSettings
{
    private const string RegistryRoot = @"Software\Website Visitor\v3.0";

    /// <summary>
    /// The browser engine (WebView2) keeps its own profile and caches in this folder, next
    /// to the settings - moved together with the program. The first generation used a
    /// shared LocalAppData folder, moved over on the first start of this generation.
    /// </summary>
    public static string WebView2Folder => AppSettings.LocalFolder;

    /// <summary>Moves the browser cache left by the first generation to the new location once.</summary>
    public static void MoveOldWebView2Folder()
    {
        string oldFolder = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
            "WebsiteVisitor", "WebView2");
        if (PortableStore.AppDirectory is { } appDirectory && Directory.Exists(oldFolder) &&
            !oldFolder.Equals(WebView2Folder, StringComparison.OrdinalIgnoreCase))
        {
            try
            {
                AppSettings.MoveFolderContentsTo(oldFolder, appDirectory);
            }
            catch (Exception)
            {
            }
        }
    }

    /// <summary>Refreshes the pages of all browsers every given number of seconds.</summary>
    public int TimerRefreshInterval { get; set; } = 30;

    /// <summary>Sets the browser selection to the next site every given number of seconds.</summary>
    public int TimerCycleInterval { get; set; } = 10;

    /// <summary>Refreshes the pages of all browsers periodically.</summary>
    public bool TimerRefreshEnabled { get; set; } = true;

    /// <summary>Cycles through the sites periodically.</summary>
    public bool TimerCycleEnabled { get; set; } = true;

    /// <summary>Where the site selection bar is shown: 0 = top with vertical and
    /// horizontal dividing lines, 1 = top, 2 = top (the original value range), 3 = bottom,
    /// 4 = left side, 5 = right side.</summary>
    public int ViewMode { get; set; } = 2;

    /// <summary>Where the loading progress bar is shown: 0 = not at all, 1 = top, 2 = bottom.</summary>
    public int ProgressBarPosition { get; set; } = 1;

    /// <summary>Where the address bar is shown: 0 = not at all, 1 = right, 2 = top,
    /// 3 = bottom.</summary>
    public int AddressBarMode { get; set; } = 1;

    /// <summary>Automatically check for program updates at startup: never, daily or weekly.</summary>
    [JsonConverter(typeof(JsonStringEnumConverter<UpdateCheckFrequency>))]
    public UpdateCheckFrequency UpdateCheckFrequency { get; set; } = UpdateCheckFrequency.Weekly;

    /// <summary>Show the progress bar tooltip.</summary>
    public bool HintProgressbar { get; set; } = true;

    /// <summary>Show the site selection bar tooltips.</summary>
    public bool HintBrowserSelection { get; set; } = true;

    /// <summary>The titles of the sites when the program starts, in menu order.</summary>
    public List<string> SiteTitles { get; set; } = new()
    {
        "Site reviewer - Notepad++ menu",
        "Site reviewer - Notepad++",
        "Site reviewer - Programs",
        "Site reviewer"
    };

    /// <summary>The addresses of the sites when the program starts, in menu order, same order as titles.</summary>
    public List<string> SiteUrls { get; set; } = new()
    {
        "https://author-site.example/display/notepad%2b%2bmanual/notepad%2b%2b%20menu",
        "https://author-site.example/display/notepad%2b%2bmanual",
        "https://author-site.example/programs",
        "https://author-site.example/"
    };

    /// <summary>The main window input and output area sizes. Null = not saved yet.</summary>
    public WindowPosition? MainWindow { get; set; }

    /// <summary>The setup window input and output area sizes. Null = not saved yet.</summary>
    public WindowPosition? SetupWindow { get; set; }

    /// <summary>Last update check time.</summary>
    public DateTime? LastUpdateCheck { get; set; }

    /// <summary>Saves all settings as the JSON settings file next to this executable.</summary>
    public void Save()
    {
        AppSettings.WriteText(AppSettings.JsonPath, JsonSerializer.Serialize(this,
            new JsonSerializerOptions { WriteIndented = true }));
    }

    /// <summary>Reads the settings: the JSON settings file next to this executable, the
    /// registry settings left by the first generation of the program (migrated once, the
    /// sites included) and the defaults for missing values.</summary>
    public static WebsiteVisitorSettings Load()
    {
        WebsiteVisitorSettings settings;
        string jsonPath = AppSettings.JsonPath;
        if (jsonPath != null && File.Exists(jsonPath))
        {
            try
            {
                settings = JsonSerializer.Deserialize<WebsiteVisitorSettings>(AppSettings.ReadAllText(jsonPath)) ?? new();
            }
            catch (Exception)
            {
                settings = new();
            }
        }
        else if (AppSettings.HasRegistryState(RegistryRoot))
        {
            // First start of this generation: reads the settings of the first generation
            // from the registry and keeps a copy of them in the new settings file.
            settings = new WebsiteVisitorSettings
            {
                TimerRefreshInterval = AppSettings.RegistryRoot.GetInt("Timer refresh interval", 30),
                TimerCycleInterval = AppSettings.RegistryRoot.GetInt("Timer cycle interval", 10),
                TimerRefreshEnabled = AppSettings.RegistryRoot.GetBool("Timer refresh enabled", true),
                TimerCycleEnabled = AppSettings.RegistryRoot.GetBool("Timer cycle enabled", true),
                ViewMode = AppSettings.RegistryRoot.GetInt("Site view mode", AppSettings.RegistryRoot.GetInt("View mode", 2)),
                ProgressBarPosition = AppSettings.RegistryRoot.GetInt("Progressbar position", 1),
                AddressBarMode = AppSettings.RegistryRoot.GetInt("Address bar position", 1),
                UpdateCheckFrequency = (UpdateCheckFrequency)AppSettings.RegistryRoot.GetInt(
                    "Update check frequency", (int)UpdateCheckFrequency.Weekly),
                HintProgressbar = AppSettings.RegistryRoot.GetBool("Hint progressbar", true),
                HintBrowserSelection = AppSettings.RegistryRoot.GetBool(nameof(HintBrowserSelection), true),
                SiteTitles = AppSettings.RegistryRoot.GetStringArray("Site title whole list") ?? new()
                {
                    "Ixsavik's site", "MSDN Cyberduck development", "Vlata", "Software", "Notepad++", "Programs"
                },
                SiteUrls = AppSettings.RegistryRoot.GetStringArray("Site URL whole list") ?? new()
                {
                    "http://www.author-old-site.example/software/list.php?no=120",
                    "http://msdn.microsoft.com/en-us/library/hh465197.aspx",
                    "http://www.author-old-site.example/software/list.php?no=111",
                    "http://www.author-old-site.example/software/list.php?no=601",
                    "http://www.author-old-site.example/software/list.php?no=365",
                    "http://www.author-old-site.example/software/list.php"
                },
                SetupWindow = AppSettings.RegistryRoot.GetOpenSubkey("Setup window") is { } setupWindowKey ? WindowPosition.FromRegistry(setupWindowKey) : null,
                LastUpdateCheck = AppSettings.RegistryRoot.GetDateTime("Last update check"),
                MainWindow = AppSettings.RegistryRoot.GetOpenSubkey("Main window") is { } mainWindowKey ? WindowPosition.FromRegistry(mainWindowKey) : null
            };
            settings.Save();
        }
        else if (ReadOldSettings() is { } oldSettings)
        {
            // The versions before v3.0 kept their settings in another registry layout.
            settings = oldSettings;
            settings.Save();
            LegacySettingsMigration.DeleteOldRegistryKey(OldRegistryKeyName);
        }
        else
        {
            settings = new();
        }

        // The settings file (or the settings created above) hold all settings from now on.
        AppSettings.RegistryRoot.DeleteSubKeyTree(string.Empty, false);
        settings.Normalize();
        return settings;
    }
}
