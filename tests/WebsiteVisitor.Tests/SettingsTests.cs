using System.IO;
using Ixsavik.Shared;
using WebsiteVisitor;
using Xunit;

namespace WebsiteVisitor.Tests;

// One class: every test here uses the one Settings folder next to the executable.
public class SettingsTests : IDisposable
{
    public SettingsTests()
    {
        Dispose();
    }

    public void Dispose()
    {
        if (Directory.Exists(AppSettings.LocalFolder))
        {
            Directory.Delete(AppSettings.LocalFolder, true);
        }
    }

    [Fact]
    public void FirstStartGivesTheDefaultSitesAndOptions()
    {
        WebsiteVisitorSettings settings = WebsiteVisitorSettings.Load();

        Assert.Equal(4, settings.SiteTitles.Count);
        Assert.Equal(settings.SiteTitles.Count, settings.SiteUrls.Count);
        Assert.Equal("https://author-site.example/", settings.SiteUrls[3]);
        Assert.Equal(2, settings.ViewMode);
        Assert.Equal(1, settings.AddressBarMode);
        Assert.Equal(UpdateCheckFrequency.Weekly, settings.UpdateCheckFrequency);
        Assert.Null(settings.MainWindow);
        Assert.Null(settings.LastUpdateCheck);
    }

    [Fact]
    public void SaveThenLoadKeepsTheChangedSettings()
    {
        WebsiteVisitorSettings settings = WebsiteVisitorSettings.Load();
        settings.SiteTitles = ["Local", "Other"];
        settings.SiteUrls = ["http://127.0.0.1/", "about:blank"];
        settings.AddressBarMode = 3;
        settings.UpdateCheckFrequency = UpdateCheckFrequency.Monthly;
        settings.MainWindow = new WindowPosition { Left = 10, Top = 20, Width = 700, Height = 500, Maximized = true };
        settings.Save();

        Assert.Contains("\"Monthly\"", File.ReadAllText(AppSettings.JsonPath));
        WebsiteVisitorSettings loaded = WebsiteVisitorSettings.Load();
        Assert.Equal(["Local", "Other"], loaded.SiteTitles);
        Assert.Equal(["http://127.0.0.1/", "about:blank"], loaded.SiteUrls);
        Assert.Equal(3, loaded.AddressBarMode);
        Assert.Equal(UpdateCheckFrequency.Monthly, loaded.UpdateCheckFrequency);
        Assert.Equal(700, loaded.MainWindow!.Width);
        Assert.True(loaded.MainWindow.Maximized);
    }

    [Fact]
    public void BrokenSettingsFileGivesTheDefaults()
    {
        AppSettings.WriteText(AppSettings.JsonPath, "{ \"ViewMode\": ");

        WebsiteVisitorSettings settings = WebsiteVisitorSettings.Load();

        Assert.Equal(4, settings.SiteTitles.Count);
        Assert.Equal(2, settings.ViewMode);
    }

    [Theory]
    [InlineData("""{ "SiteTitles": ["A", "B"], "SiteUrls": ["http://a/"] }""", "A|B", "http://a/|about:blank")]
    [InlineData("""{ "SiteTitles": ["A"], "SiteUrls": ["http://a/", "http://b/"] }""", "A", "http://a/")]
    [InlineData("""{ "SiteTitles": [], "SiteUrls": null }""", "New", "about:blank")]
    public void LoadedSiteListsAreMadeToMatch(string json, string titles, string urls)
    {
        AppSettings.WriteText(AppSettings.JsonPath, json);

        WebsiteVisitorSettings settings = WebsiteVisitorSettings.Load();

        Assert.Equal(titles, string.Join('|', settings.SiteTitles));
        Assert.Equal(urls, string.Join('|', settings.SiteUrls));
    }

    [Fact]
    public void CommaTextOfTheOldVersionsIsSplitIntoFields()
    {
        Assert.Equal(["a, b", "say \"hi\"", "c", "d"],
            WebsiteVisitorSettings.ParseCommaText(" \"a, b\" ,\t\"say \"\"hi\"\"\",c \r\n, d "));
        Assert.Equal(["x", "y"], WebsiteVisitorSettings.ParseCommaText("x y"));
        Assert.Empty(WebsiteVisitorSettings.ParseCommaText(""));
    }

    [Fact]
    public void OldBrowserCacheMovesToTheProgramsFolder()
    {
        string oldData = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        string oldFolder = Path.Combine(oldData, "WebsiteVisitor", "WebView2");
        Directory.CreateDirectory(Path.Combine(oldFolder, "EBWebView"));
        File.WriteAllText(Path.Combine(oldFolder, "EBWebView", "Local State"), "cookies");
        string? savedDataHome = Environment.GetEnvironmentVariable("XDG_DATA_HOME");
        Environment.SetEnvironmentVariable("XDG_DATA_HOME", oldData);
        try
        {
            WebsiteVisitorSettings.MoveOldWebView2Folder();
        }
        finally
        {
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", savedDataHome);
            Directory.Delete(oldData, true);
        }

        Assert.Equal("cookies", File.ReadAllText(Path.Combine(WebsiteVisitorSettings.WebView2Folder, "EBWebView", "Local State")));
        Assert.False(Directory.Exists(oldFolder));
    }
}
