/*
 * Shows a configured list of sites, one WebView2 browser per tab, all sharing a single browser
 * environment that is created when the window loads. The settings object loaded at construction
 * holds the site titles and addresses as two parallel lists indexed like the tabs, plus the layout
 * and timer options; RebuildBrowsers recreates every tab from those lists and UpdateGui applies
 * the layout. Navigation events maintain a set of loading browsers, which drives the address box
 * and progress bar for the selected tab. A one-second timer counts ticks to refresh all pages or
 * move to the next tab, and it is stopped around rebuilds and the setup dialog. Settings are
 * written to disk on closing and after each update check.
 */
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Threading;
using Ixsavik.Shared;
using Microsoft.Web.WebView2.Core;
using Microsoft.Web.WebView2.Wpf;

namespace WebsiteVisitor;

public partial class MainWindow : Window
{
    /// <summary>
    /// Passed as the running version to the update checks and the About window.
    /// </summary>
    public const string CurrentVersion = "2026-10-20";
    /// <summary>
    /// Opened in the default browser by the Search menu item.
    /// </summary>
    private const string UrlSearch = "https://author-site.example/search";

    /// <summary>
    /// Loaded while the window is constructed, so the saved window position and layout options
    /// exist before InitializeComponent returns. All site edits change this object in memory, and
    /// they reach the disk on the next Save.
    /// </summary>
    private readonly WebsiteVisitorSettings _settings = WebsiteVisitorSettings.Load();
    /// <summary>
    /// Holds the browsers between NavigationStarting and either NavigationCompleted or StopBrowser.
    /// Only membership of the selected browser affects the interface.
    /// </summary>
    private readonly HashSet<WebView2> _loadingBrowsers = new();
    /// <summary>
    /// Ticks once a second while enabled. The refresh and cycle intervals are counted in these
    /// ticks by the two counters below, so an interval of 30 means roughly every 30 seconds.
    /// </summary>
    private readonly DispatcherTimer _automationTimer;
    private readonly string _linksExePath = Path.Combine(AppContext.BaseDirectory, "Links.exe");
    private CoreWebView2Environment? _webViewEnvironment;
    private int _timerRefreshTicks;
    private int _timerCycleTicks;
    private bool _ctrlKeyPressed;
    /// <summary>
    /// The tab index to select again after RebuildBrowsers, since the rebuild clears all tabs.
    /// </summary>
    private int _previousSiteIndex;
    /// <summary>
    /// Set during RebuildBrowsers so that selection changes caused by clearing and refilling the
    /// tabs don't overwrite _previousSiteIndex.
    /// </summary>
    private bool _rebuildingBrowsers;

    public MainWindow()
    {
        InitializeComponent();

        // A null saved position leaves the XAML defaults in place.
        _settings.MainWindow?.ApplyTo(this);
        Closing += MainWindow_Closing;

        // The Links program is optional. Its menu item is only
        // available when the program is found next to this executable.
        LinksMenuItem.Visibility = File.Exists(_linksExePath) ? Visibility.Visible : Visibility.Collapsed;

        // The Ctrl modifier switches every toolbar button to act on all browsers.
        // These handlers catch the Ctrl key presses even over the embedded web pages.
        PreviewKeyDown += (_, _) => UpdateCtrlState();
        PreviewKeyUp += (_, _) => UpdateCtrlState();

        // Created here but not started. RebuildBrowsers enables it only when refreshing or cycling
        // is switched on.
        _automationTimer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(1) };
        _automationTimer.Tick += AutomationTimer_Tick;

        // Runs before any tab exists, so only the layout is applied here; CurrentBrowser is still
        // null and the loading state shows as idle.
        UpdateGui();

        Loaded += MainWindow_Loaded;
    }

    private async void MainWindow_Loaded(object sender, RoutedEventArgs e) // async void is necessary here: WPF can't await Loaded.
    {
        // The environment must exist before RebuildBrowsers, because every browser is initialized
        // with it.
        _webViewEnvironment = await CreateEnvironmentAsync();
        if (_webViewEnvironment == null)
        {
            // Without a browser engine the window can't do anything. Closing still runs
            // MainWindow_Closing and saves the settings.
            Close();
            return;
        }

        RebuildBrowsers();

        // Fire-and-forget: the check runs after the browsers start, and its callback stores the
        // check time and saves the settings.
        _ = UpdateCheck.CheckAtStartupAsync(this, "Website Visitor", CurrentVersion,
            _settings.LastUpdateCheck, date => SaveLastUpdateCheck(date), _settings.UpdateCheckFrequency);
    }

    private void SaveLastUpdateCheck(DateTime date)
    {
        _settings.LastUpdateCheck = date;
        _settings.Save();
    }

    // One shared browser engine (WebView2 environment) for all sites: much lighter on
    // memory and processes than one full Chromium rendering process per site.
    private static async Task<CoreWebView2Environment?> CreateEnvironmentAsync()
    {
        try
        {
            // Runs before CreateAsync, so the engine opens its user data folder only after any old
            // profile has been moved into it.
            WebsiteVisitorSettings.MoveOldWebView2Folder();
            return await CoreWebView2Environment.CreateAsync(
                browserExecutableFolder: null,
                userDataFolder: WebsiteVisitorSettings.WebView2Folder);
        }
        catch (WebView2RuntimeNotFoundException)
        {
            MessageBox.Show(
                "The Microsoft Edge WebView2 Runtime is not installed." + Environment.NewLine +
                "Install it from https://developer.microsoft.com/microsoft-edge/webview2/ and start Website Visitor again.",
                "Website Visitor", MessageBoxButton.OK, MessageBoxImage.Error);
            return null;
        }
        catch (Exception ex)
        {
            MessageBox.Show($"Can't start the browser: {ex.Message}", "Website Visitor", MessageBoxButton.OK, MessageBoxImage.Error);
            return null;
        }
    }

    // --- Ctrl modifier ---

    private void UpdateCtrlState()
    {
        // Reads the live modifier state instead of trusting the key event, so a Ctrl release that
        // happened elsewhere is still noticed the next time this runs.
        bool ctrl = Keyboard.Modifiers.HasFlag(ModifierKeys.Control);
        // The labels are rewritten only on a change, so the frequent calls from key and mouse
        // events cost almost nothing.
        if (ctrl == _ctrlKeyPressed)
        {
            return;
        }

        _ctrlKeyPressed = ctrl;
        HomeButtonText.Text = ctrl ? "_Home all" : "_Home";
        RefreshButtonText.Text = ctrl ? "_Refresh all" : "_Refresh";
        StopButtonText.Text = ctrl ? "_Stop all" : "_Stop";
    }

    private void MainToolBar_MouseMove(object sender, MouseEventArgs e)
    {
        // Updates the button labels when the pointer reaches the toolbar, in case Ctrl was pressed
        // or released without a key event reaching this window.
        UpdateCtrlState();
    }

    // --- Interface layout ---

    private void MenuButton_Click(object sender, RoutedEventArgs e)
    {
        MainMenu.PlacementTarget = MenuButton;
        MainMenu.Placement = PlacementMode.Bottom;
        MainMenu.IsOpen = true;
    }

    // Moves the single address-bar control to the position chosen in the settings.
    private void UpdateGui()
    {
        // AddressBarMode 0, or any value other than 1 to 3, leaves no host, which hides the
        // address box.
        Border? active = _settings.AddressBarMode switch
        {
            1 => AddressHostRight,
            2 => AddressHostTop,
            3 => AddressHostBottom,
            _ => null
        };

        // Remove the control from whichever host no longer displays it.
        foreach (Border host in new[] { AddressHostRight, AddressHostTop, AddressHostBottom })
        {
            // A WPF element can have only one parent, so the box has to be detached from its old
            // host before it is assigned to the new one.
            if (host != active && host.Child == AddressTextBox)
            {
                host.Child = null;
            }
        }

        if (active != null && active.Child != AddressTextBox)
        {
            active.Child = AddressTextBox;
        }

        AddressTextBox.Visibility = active == null ? Visibility.Collapsed : Visibility.Visible;
        // The right host has no visibility switch here; only the top and bottom hosts are
        // collapsed when they are empty.
        AddressHostTop.Visibility = active == AddressHostTop ? Visibility.Visible : Visibility.Collapsed;
        AddressHostBottom.Visibility = active == AddressHostBottom ? Visibility.Visible : Visibility.Collapsed;

        // Position 1 docks the progress bar at the top, and every other value docks it at the
        // bottom. Position 0 is hidden by UpdateLoadingState.
        DockPanel.SetDock(LoadProgressBar, _settings.ProgressBarPosition == 1 ? Dock.Top : Dock.Bottom);

        // The site selection bar can be placed on all four sides of the browsing area.
        SitesTabControl.TabStripPlacement = _settings.ViewMode switch
        {
            0 or 1 or 2 => Dock.Top,   // Tabs on top; horizontal and vertical dividing lines.
            3 => Dock.Bottom,          // Tabs on the bottom.
            4 => Dock.Left,            // Tabs on the left side.
            5 => Dock.Right,           // Tabs on the right side.
            _ => Dock.Top
        };

        // Existing tabs pick up a changed hint setting immediately; new tabs get it in
        // RebuildBrowsers.
        foreach (TabItem tab in SitesTabControl.Items.OfType<TabItem>())
        {
            ToolTipService.SetIsEnabled(tab, _settings.HintBrowserSelection);
        }

        LoadProgressBar.ToolTip = _settings.HintProgressbar ? "Loading..." : null;

        UpdateLoadingState();
    }

    // --- Sites ---

    // (Re)creates one browser per configured site and restarts the timers.
    private void RebuildBrowsers()
    {
        // The timer is stopped first so that a tick can't refresh or cycle browsers that are about
        // to be disposed.
        _automationTimer.Stop();
        StopAll();
        _rebuildingBrowsers = true;

        try
        {
            // AllBrowsers reads the tab items lazily, so it is copied before the items are
            // cleared; otherwise the disposal loop would see no browsers.
            List<WebView2> oldBrowsers = AllBrowsers.ToList();
            SitesTabControl.Items.Clear();
            foreach (WebView2 oldBrowser in oldBrowsers)
            {
                oldBrowser.Dispose();
            }
            // Disposed browsers raise no NavigationCompleted, so any of them still marked as
            // loading would stay in the set.
            _loadingBrowsers.Clear();

            // Keeps the restored selection inside the new list. For example, with three sites and
            // index 2 selected, removing that site leaves two sites, and the index becomes 1. An
            // empty list gives 0.
            if (_previousSiteIndex > _settings.SiteTitles.Count - 1)
            {
                _previousSiteIndex = Math.Max(_settings.SiteTitles.Count - 1, 0);
            }

            for (int index = 0; index < _settings.SiteTitles.Count; index++)
            {
                var browser = new WebView2();
                browser.NavigationStarting += Browser_NavigationStarting;
                browser.NavigationCompleted += Browser_NavigationCompleted;
                browser.CoreWebView2InitializationCompleted += Browser_CoreWebView2InitializationCompleted;
                // Not awaited: each browser initializes in the background on the shared
                // environment, and a failure is reported through
                // Browser_CoreWebView2InitializationCompleted.
                _ = browser.EnsureCoreWebView2Async(_webViewEnvironment);

                var newTab = new TabItem { Header = _settings.SiteTitles[index], Content = browser, ToolTip = "" };
                ToolTipService.SetIsEnabled(newTab, _settings.HintBrowserSelection);
                newTab.ToolTipOpening += Tab_ToolTipOpening;
                newTab.PreviewMouseRightButtonDown += Tab_PreviewMouseRightButtonDown;
                SitesTabControl.Items.Add(newTab);

                // At this point the engine usually isn't ready yet, so NavigateTo sets Source and
                // the control loads it once initialization completes.
                NavigateTo(browser, _settings.SiteUrls[index]);
            }

            SitesTabControl.SelectedIndex = _previousSiteIndex;
        }
        finally
        {
            _rebuildingBrowsers = false;
        }

        UpdateAddressBar();
        UpdateLoadingState();
        // The timer runs only if at least one automation is enabled; the tick counters keep their
        // values.
        _automationTimer.IsEnabled = _settings.TimerRefreshEnabled || _settings.TimerCycleEnabled;
    }

    private static void NavigateTo(WebView2 browser, string address)
    {
        // Callers pass CurrentBrowser! or BrowserAt(index)!, so a missing browser ends up here and
        // is simply skipped.
        if (browser == null)
        {
            return;
        }

        address = address.Trim();
        if (address.Length == 0)
        {
            // An empty address opens a blank page instead of being rejected.
            address = "about:blank";
        }

        if (!Uri.TryCreate(address, UriKind.Absolute, out Uri? uri) &&
            !Uri.TryCreate("http://" + address, UriKind.Absolute, out uri))
        {
            MessageBox.Show($"Invalid address: {address}", "Website Visitor", MessageBoxButton.OK, MessageBoxImage.Information);
            return;
        }

        try
        {
            // Before the browser engine is ready the address is set as its source.
            if (browser.CoreWebView2 is { } core)
            {
                // Navigate takes a string, so the parsed and normalized AbsoluteUri is passed
                // instead of the user's text.
                core.Navigate(uri.AbsoluteUri);
            }
            else
            {
                browser.Source = uri;
            }
        }
        catch (Exception ex)
        {
            MessageBox.Show(ex.Message, "Website Visitor", MessageBoxButton.OK, MessageBoxImage.Information);
        }
    }

    /// <summary>
    /// Null when no tab is selected or the selected tab holds something other than a WebView2.
    /// </summary>
    private WebView2? CurrentBrowser => SitesTabControl.SelectedItem is TabItem { Content: WebView2 browser } ? browser : null;

    /// <summary>
    /// Casts each item, so this assumes every tab was created by RebuildBrowsers with a WebView2 as
    /// its content.
    /// </summary>
    private IEnumerable<WebView2> AllBrowsers => SitesTabControl.Items.Cast<TabItem>().Select(tab => (WebView2)tab.Content);

    /// <summary>The selected site, or the first site when none is selected.</summary>
    private int ActualSiteIndex => Math.Max(SitesTabControl.SelectedIndex, 0);

    // --- Sites selection ---

    private void SitesTabControl_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        // SelectionChanged bubbles up from selectors inside the tabs too, so only the tab
        // control's own events are handled. Events raised while rebuilding are ignored as well.
        if (e.OriginalSource != SitesTabControl || _rebuildingBrowsers)
        {
            return;
        }

        // A selection of -1, meaning nothing selected, doesn't replace the remembered index.
        if (SitesTabControl.SelectedIndex >= 0)
        {
            _previousSiteIndex = SitesTabControl.SelectedIndex;
        }

        UpdateAddressBar();
        UpdateLoadingState();
    }

    private void UpdateAddressBar()
    {
        // Shows the browser's current Source, which can differ from the saved home address after
        // following links.
        AddressTextBox.Text = CurrentBrowser?.Source?.ToString() ?? string.Empty;
    }

    // While a page is loading its address can't be changed and a progress bar is shown.
    private void UpdateLoadingState()
    {
        bool isLoading = CurrentBrowser is { } browser && _loadingBrowsers.Contains(browser);
        AddressTextBox.IsEnabled = !isLoading;
        // A progress bar position of 0 keeps the bar hidden even while loading.
        LoadProgressBar.Visibility = isLoading && _settings.ProgressBarPosition > 0
            ? Visibility.Visible
            : Visibility.Collapsed;
    }

    // Shows the site's saved title and address together with the actual page's.
    private void Tab_ToolTipOpening(object sender, ToolTipEventArgs e)
    {
        var tab = (TabItem)sender;
        int index = SitesTabControl.Items.IndexOf(tab);
        // Setting Handled cancels the tooltip for a tab that has no settings entry.
        if (index < 0 || index >= _settings.SiteTitles.Count)
        {
            e.Handled = true;
            return;
        }

        var browser = (WebView2)tab.Content;
        // A null title from TryGetDocumentTitle shows as an empty value.
        tab.ToolTip = $"Home title: {_settings.SiteTitles[index]}{Environment.NewLine}{Environment.NewLine}" +
                      $"Home address: {_settings.SiteUrls[index]}{Environment.NewLine}{Environment.NewLine}" +
                      $"Actual title: {TryGetDocumentTitle(browser)}{Environment.NewLine}{Environment.NewLine}" +
                      $"Actual address: {browser.Source?.ToString()}";
    }

    // Right clicking a site selects it, so the site context menu acts on it.
    private void Tab_PreviewMouseRightButtonDown(object sender, MouseButtonEventArgs e)
    {
        ((TabItem)sender).IsSelected = true;
    }

    /// <summary>
    /// Reads the Ctrl state at the moment of the click, so the button acts on all sites exactly
    /// when Ctrl is held, whatever the label showed.
    /// </summary>
    private bool AllSitesRequested
    {
        get
        {
            UpdateCtrlState();
            return _ctrlKeyPressed;
        }
    }

    // --- Toolbar buttons ---

    private void Back_Click(object sender, RoutedEventArgs e)
    {
        WebView2? browser = CurrentBrowser;
        if (browser == null)
        {
            return;
        }

        // With an empty history, the user gets a message instead of the click doing nothing.
        if (browser.CanGoBack)
        {
            browser.GoBack();
        }
        else
        {
            MessageBox.Show("Can't go back in browser history.", "Website Visitor", MessageBoxButton.OK, MessageBoxImage.Information);
        }
    }

    private void Forward_Click(object sender, RoutedEventArgs e)
    {
        WebView2? browser = CurrentBrowser;
        if (browser == null)
        {
            return;
        }

        if (browser.CanGoForward)
        {
            browser.GoForward();
        }
        else
        {
            MessageBox.Show("Can't go forward in browser history.", "Website Visitor", MessageBoxButton.OK, MessageBoxImage.Information);
        }
    }

    private void Home_Click(object sender, RoutedEventArgs e)
    {
        if (AllSitesRequested)
        {
            HomeAll();
        }
        else
        {
            // When nothing is selected, ActualSiteIndex falls back to 0 and CurrentBrowser is
            // null, so NavigateTo does nothing.
            NavigateTo(CurrentBrowser!, _settings.SiteUrls[ActualSiteIndex]);
        }
    }

    private void Refresh_Click(object sender, RoutedEventArgs e)
    {
        if (AllSitesRequested)
        {
            RefreshAll();
        }
        else
        {
            WebView2? browser = CurrentBrowser;
            // TryRefresh fails only when Reload throws. A browser without a ready engine counts as
            // refreshed.
            if (browser != null && !TryRefresh(browser))
            {
                MessageBox.Show("Can't refresh this page.", "Website Visitor", MessageBoxButton.OK, MessageBoxImage.Information);
            }
        }
    }

    private void Stop_Click(object sender, RoutedEventArgs e)
    {
        if (AllSitesRequested)
        {
            StopAll();
        }
        else if (CurrentBrowser is { } browser)
        {
            StopBrowser(browser);
        }

        // Stopping removed the browser from the loading set, so the address box and progress bar
        // are updated right away.
        UpdateLoadingState();
    }

    private WebView2? BrowserAt(int index)
    {
        // Returns null for an index outside the tabs. This covers settings lists that are longer
        // than the tab list.
        return index >= 0 && index < SitesTabControl.Items.Count &&
               SitesTabControl.Items[index] is TabItem { Content: WebView2 browser } ? browser : null;
    }

    private void HomeAll()
    {
        // Runs over the settings list, and BrowserAt returns null for any site without a tab,
        // which NavigateTo skips.
        for (int index = 0; index < _settings.SiteUrls.Count; index++)
        {
            NavigateTo(BrowserAt(index)!, _settings.SiteUrls[index]);
        }
    }

    private void RefreshAll()
    {
        // The index follows the tab order, which matches the order of SiteTitles, so each message
        // names the failing site.
        int index = 0;
        foreach (WebView2 browser in AllBrowsers.ToList())
        {
            if (!TryRefresh(browser))
            {
                MessageBox.Show($"Can't refresh {_settings.SiteTitles[index]}.", "Website Visitor", MessageBoxButton.OK, MessageBoxImage.Information);
            }
            index++;
        }
    }

    private static bool TryRefresh(WebView2 browser)
    {
        try
        {
            // With no engine yet, the null-conditional call does nothing and the method still
            // returns true.
            browser.CoreWebView2?.Reload();
            return true;
        }
        catch (Exception)
        {
            return false;
        }
    }

    private void StopAll()
    {
        foreach (WebView2 browser in AllBrowsers)
        {
            StopBrowser(browser);
        }
    }

    private void StopBrowser(WebView2 browser)
    {
        try
        {
            // Failures while stopping are ignored; the browser is still taken out of the loading
            // set below.
            browser.CoreWebView2?.Stop();
        }
        catch (Exception)
        {
        }

        // Removing a browser that isn't in the set is harmless, so a later NavigationCompleted for
        // the same browser does no damage.
        _loadingBrowsers.Remove(browser);
    }

    private void AddressTextBox_KeyDown(object sender, KeyEventArgs e)
    {
        if (e.Key != Key.Enter)
        {
            return;
        }

        // Marks the Enter key as handled so that it isn't processed further after starting the
        // navigation.
        e.Handled = true;
        NavigateTo(CurrentBrowser!, AddressTextBox.Text);
    }

    private void Browser_CoreWebView2InitializationCompleted(object? sender, CoreWebView2InitializationCompletedEventArgs e)
    {
        // A failure is reported only for browsers that are still shown, so browsers disposed by a
        // rebuild fail silently.
        if (!e.IsSuccess && sender is WebView2 browser && IndexOf(browser) >= 0)
        {
            MessageBox.Show($"Can't start the browser: {e.InitializationException?.Message}", "Website Visitor", MessageBoxButton.OK, MessageBoxImage.Information);
        }
    }

    private void Browser_NavigationStarting(object? sender, CoreWebView2NavigationStartingEventArgs e)
    {
        var browser = (WebView2)sender!;
        _loadingBrowsers.Add(browser);
        // Other browsers are only marked as loading; the interface reflects the selected one only.
        if (browser == CurrentBrowser)
        {
            UpdateLoadingState();
        }
    }

    private void Browser_NavigationCompleted(object? sender, CoreWebView2NavigationCompletedEventArgs e)
    {
        var browser = (WebView2)sender!;
        _loadingBrowsers.Remove(browser);

        int index = IndexOf(browser);
        // The browser was removed from the tabs, for example by a rebuild, so there is no settings
        // entry to update.
        if (index < 0)
        {
            return;
        }

        if (browser == CurrentBrowser)
        {
            UpdateAddressBar();
            UpdateLoadingState();
        }

        // Sites are listed by a saved title; while it's still the placeholder "New"
        // (added before the page title was known) the page title is stored once.
        string pageTitle = TryGetDocumentTitle(browser);
        // A title that contains "http:" or "about:" isn't taken, so the placeholder stays until a
        // later navigation brings another title.
        if (_settings.SiteTitles[index] == "New" && !string.IsNullOrWhiteSpace(pageTitle) &&
            !pageTitle.Contains("http:", StringComparison.Ordinal) &&
            !pageTitle.Contains("about:", StringComparison.Ordinal))
        {
            SetSiteTitle(index, pageTitle);
            // Stores the address the title came from. For example, a site added as about:blank and
            // then browsed to a page keeps that page as its home address.
            _settings.SiteUrls[index] = browser.Source?.ToString() ?? _settings.SiteUrls[index];
        }
    }

    /// <summary>The page title can be momentarily unavailable (null); returns null in
    /// that case or when the browser can't be read at all.</summary>
    private static string? TryGetDocumentTitle(WebView2 browser)
    {
        try
        {
            // Returns null while the engine isn't initialized.
            return browser.CoreWebView2?.DocumentTitle;
        }
        catch (Exception)
        {
            return null;
        }
    }

    /// <summary>
    /// Searches by reference through the tabs, returning -1 when the browser is no longer shown.
    /// </summary>
    private int IndexOf(WebView2 browser)
    {
        for (int index = 0; index < SitesTabControl.Items.Count; index++)
        {
            if (SitesTabControl.Items[index] is TabItem { Content: WebView2 content } && content == browser)
            {
                return index;
            }
        }
        return -1;
    }

    private void SetSiteTitle(int index, string title)
    {
        // Keeps the saved title and the tab header in step; the index must be valid for both
        // lists.
        _settings.SiteTitles[index] = title;
        ((TabItem)SitesTabControl.Items[index]).Header = title;
    }

    // --- Site context menu ---

    private void AddSite_Click(object sender, RoutedEventArgs e)
    {
        // The new site gets a placeholder title which is replaced with the page
        // title once its page has loaded.
        _settings.SiteTitles.Add("New");
        _settings.SiteUrls.Add("about:blank");
        // Makes the rebuild select the new, last tab. The rebuild also reloads every other site.
        _previousSiteIndex = _settings.SiteTitles.Count - 1;

        RebuildBrowsers();
    }

    private void RemoveSite_Click(object sender, RoutedEventArgs e)
    {
        // At least one site is always kept, so the tab list never becomes empty through this menu.
        if (_settings.SiteTitles.Count > 1)
        {
            // Removes the entry at the same index from both lists, keeping titles and addresses
            // paired. A removed last tab is handled by the index clamp in RebuildBrowsers.
            int index = ActualSiteIndex;
            _settings.SiteTitles.RemoveAt(index);
            _settings.SiteUrls.RemoveAt(index);
            RebuildBrowsers();
        }
        else
        {
            MessageBox.Show("There must be at least one site in the list.", "Website Visitor", MessageBoxButton.OK, MessageBoxImage.Information);
        }
    }

    private void UpdateSiteAddress_Click(object sender, RoutedEventArgs e)
    {
        if (CurrentBrowser?.Source is { } uri)
        {
            // Replaces the home address in memory only; it is written to disk when the window
            // closes.
            _settings.SiteUrls[ActualSiteIndex] = uri.ToString();
        }
    }

    private void UpdateSiteTitle_Click(object sender, RoutedEventArgs e)
    {
        if (CurrentBrowser is { } browser)
        {
            string? title = TryGetDocumentTitle(browser);
            // Only a null title is ignored, so an empty page title is stored as it is.
            if (title != null)
            {
                SetSiteTitle(ActualSiteIndex, title);
            }
        }
    }

    private void OpenInBrowser_Click(object sender, RoutedEventArgs e)
    {
        if (CurrentBrowser?.Source is { } uri)
        {
            HyperlinkUtilities.OpenLink(uri.ToString());
        }
    }

    private void CopyUrl_Click(object sender, RoutedEventArgs e)
    {
        if (CurrentBrowser?.Source is not { } uri)
        {
            return;
        }

        try
        {
            // SetText can throw when the clipboard is in use; the copy is then silently dropped.
            Clipboard.SetText(uri.ToString());
        }
        catch (Exception)
        {
        }
    }

    // --- Main menu ---

    private void AllHome_Click(object sender, RoutedEventArgs e)
    {
        HomeAll();
    }

    private void AllReload_Click(object sender, RoutedEventArgs e)
    {
        RefreshAll();
    }

    private void AllStop_Click(object sender, RoutedEventArgs e)
    {
        StopAll();
        // StopAll leaves the interface unchanged, so the loading state of the selected tab is
        // updated here.
        UpdateLoadingState();
    }

    private void Search_Click(object sender, RoutedEventArgs e)
    {
        HyperlinkUtilities.OpenLink(UrlSearch);
    }

    private void Website_Click(object sender, RoutedEventArgs e)
    {
        HyperlinkUtilities.OpenLink(AppWebsite.SoftwarePageUrl("Website Visitor"));
    }

    private async void CheckForUpdates_Click(object sender, RoutedEventArgs e)
    {
        await UpdateCheck.CheckNowAsync(this, "Website Visitor", CurrentVersion,
            date => SaveLastUpdateCheck(date));
    }

    private void Links_Click(object sender, RoutedEventArgs e)
    {
        // The menu item is collapsed unless this file existed at startup.
        HyperlinkUtilities.OpenLink(_linksExePath);
    }

    private void About_Click(object sender, RoutedEventArgs e)
    {
        var about = new AboutWindow("Website Visitor", CurrentVersion, 2003) { Owner = this };
        about.ShowDialog();
    }

    private void Exit_Click(object sender, RoutedEventArgs e)
    {
        Close();
    }

    // --- Setup ---

    private void SetupSites_Click(object sender, RoutedEventArgs e)
    {
        ShowSetup(selectSitesPage: true);
    }

    private void SetupDisplay_Click(object sender, RoutedEventArgs e)
    {
        ShowSetup(selectSitesPage: false);
    }

    private void ShowSetup(bool selectSitesPage)
    {
        // The timer and all loading are stopped, so nothing refreshes or cycles while the dialog
        // is open.
        _automationTimer.Stop();
        StopAll();
        UpdateLoadingState();

        var setup = new SetupWindow { Owner = this, SaveLastUpdateCheck = date => SaveLastUpdateCheck(date) };
        _settings.SetupWindow?.ApplyTo(setup);
        if (selectSitesPage)
        {
            setup.SelectSitesPage();
        }
        else
        {
            setup.SelectDisplayPage();
        }

        setup.ViewMode = _settings.ViewMode;
        setup.ProgressBarPosition = _settings.ProgressBarPosition;
        setup.AddressBarMode = _settings.AddressBarMode;
        setup.HintProgressbar = _settings.HintProgressbar;
        setup.HintBrowserSelection = _settings.HintBrowserSelection;
        setup.TimerRefreshEnabled = _settings.TimerRefreshEnabled;
        setup.TimerCycleEnabled = _settings.TimerCycleEnabled;
        setup.TimerRefreshInterval = _settings.TimerRefreshInterval;
        setup.TimerCycleInterval = _settings.TimerCycleInterval;
        setup.UpdateCheckFrequency = _settings.UpdateCheckFrequency;

        for (int index = 0; index < _settings.SiteTitles.Count; index++)
        {
            setup.Sites.Add(new SiteEntry { Title = _settings.SiteTitles[index], Url = _settings.SiteUrls[index] });
        }

        // A fingerprint of the sites and the view mode, taken before editing, so that only changes
        // to these trigger a rebuild after the dialog closes.
        string previousStateInfo = string.Join('|', _settings.SiteUrls) + string.Join('|', _settings.SiteTitles) + _settings.ViewMode.ToString();

        try
        {
            if (setup.ShowDialog() == true)
            {
                _settings.ViewMode = setup.ViewMode;
                _settings.ProgressBarPosition = setup.ProgressBarPosition;
                _settings.AddressBarMode = setup.AddressBarMode;
                _settings.HintProgressbar = setup.HintProgressbar;
                _settings.HintBrowserSelection = setup.HintBrowserSelection;
                _settings.TimerRefreshEnabled = setup.TimerRefreshEnabled;
                _settings.TimerCycleEnabled = setup.TimerCycleEnabled;
                _settings.TimerRefreshInterval = setup.TimerRefreshInterval;
                _settings.TimerCycleInterval = setup.TimerCycleInterval;
                _settings.UpdateCheckFrequency = setup.UpdateCheckFrequency;
                // The lists are replaced as a whole from the dialog's entries, so titles and
                // addresses stay the same length.
                _settings.SiteTitles = setup.Sites.Select(site => site.Title).ToList();
                _settings.SiteUrls = setup.Sites.Select(site => site.Url).ToList();

                // Layout changes apply without a rebuild; UpdateGui also updates the tooltips of
                // existing tabs.
                UpdateGui();

                string currentStateInfo = string.Join('|', _settings.SiteUrls) + string.Join('|', _settings.SiteTitles) + _settings.ViewMode.ToString();
                // A changed site list or view mode reloads every page, while other changes just
                // restart the timer.
                if (previousStateInfo != currentStateInfo)
                {
                    RebuildBrowsers();
                }
                else
                {
                    _automationTimer.IsEnabled = _settings.TimerRefreshEnabled || _settings.TimerCycleEnabled;
                }
            }
            else
            {
                // A cancelled dialog leaves the settings as they were and only restarts the timer
                // that was stopped above.
                _automationTimer.IsEnabled = _settings.TimerRefreshEnabled || _settings.TimerCycleEnabled;
            }
        }
        finally
        {
            // Runs even if the dialog throws, so the setup window position is kept. A null result
            // keeps the previously saved position.
            _settings.SetupWindow = WindowPosition.Of(setup) ?? _settings.SetupWindow;
        }
    }

    // --- Automations ---

    private void AutomationTimer_Tick(object? sender, EventArgs e)
    {
        // Stopped during the work and restarted in the finally block, so the next tick comes a
        // full second after the work ends instead of piling up.
        _automationTimer.Stop();
        try
        {
            if (_settings.TimerRefreshEnabled)
            {
                _timerRefreshTicks++;
                // An interval of 1 or less refreshes on every tick.
                if (_timerRefreshTicks >= _settings.TimerRefreshInterval)
                {
                    foreach (WebView2 browser in AllBrowsers.ToList())
                    {
                        TryRefresh(browser);
                    }
                    _timerRefreshTicks = 0;
                }
            }
            else
            {
                // A disabled automation resets its counter, so enabling it again starts a full
                // interval.
                _timerRefreshTicks = 0;
            }

            if (_settings.TimerCycleEnabled)
            {
                _timerCycleTicks++;
                if (_timerCycleTicks >= _settings.TimerCycleInterval)
                {
                    // Moves to the next tab and wraps around. For example, with four sites, index
                    // 3 goes to 0 and index 1 goes to 2.
                    SitesTabControl.SelectedIndex = ActualSiteIndex < _settings.SiteTitles.Count - 1
                        ? ActualSiteIndex + 1
                        : 0;
                    _timerCycleTicks = 0;
                }
            }
            else
            {
                _timerCycleTicks = 0;
            }
        }
        finally
        {
            // The timer restarts only while an automation is still enabled.
            _automationTimer.IsEnabled = _settings.TimerRefreshEnabled || _settings.TimerCycleEnabled;
        }
    }

    private void MainWindow_Closing(object? sender, CancelEventArgs e)
    {
        // Stop the timer before the browsers go away to avoid errors during shutdown.
        _automationTimer.Stop();
        // A null position keeps the one saved earlier.
        _settings.MainWindow = WindowPosition.Of(this) ?? _settings.MainWindow;
        _settings.Save();
        // Pages are stopped after the settings are saved.
        StopAll();
    }
}
