namespace Ixsavik.Shared;

/// <summary>The author's website, where each program has its own page.</summary>
public static class AppWebsite
{
    /// <summary>The address of the website; another address (a local test server) can be set.</summary>
    public static string BaseUrl { get; set; } = "https://author-site.example/";

    /// <summary>The page of the given program on the website.</summary>
    public static string SoftwarePageUrl(string programName)
    {
        return $"{BaseUrl}programs/{programName.Replace(' ', '-').ToLowerInvariant()}";
    }
}
