using System.Net;
using System.Net.Sockets;
using System.Text;
using Ixsavik.Shared;
using Xunit;

namespace WebsiteVisitor.Tests;

// The author's website is never asked: a listener on 127.0.0.1 stands for it.
public class UpdateCheckTests
{
    private const string CurrentVersion = "2026-10-20";

    [Fact]
    public void CheckIsDueByTheChosenFrequency()
    {
        DateTime now = new(2026, 12, 10, 12, 0, 0);

        Assert.False(UpdateCheck.IsDue(UpdateCheckFrequency.Never, null, now));
        Assert.True(UpdateCheck.IsDue(UpdateCheckFrequency.Daily, null, now));
        Assert.False(UpdateCheck.IsDue(UpdateCheckFrequency.Daily, now.AddHours(-23), now));
        Assert.True(UpdateCheck.IsDue(UpdateCheckFrequency.Daily, now.AddHours(-24), now));
        Assert.False(UpdateCheck.IsDue(UpdateCheckFrequency.Weekly, now.AddDays(-6), now));
        Assert.True(UpdateCheck.IsDue(UpdateCheckFrequency.Weekly, now.AddDays(-7), now));
        Assert.False(UpdateCheck.IsDue(UpdateCheckFrequency.Monthly, now.AddDays(-29), now));
        Assert.True(UpdateCheck.IsDue(UpdateCheckFrequency.Monthly, now.AddMonths(-1), now));
    }

    [Theory]
    [InlineData("2027-01-05\n", "2027-01-05", true)]
    [InlineData(CurrentVersion, CurrentVersion, false)]
    [InlineData("<html>Not found</html>", null, false)]
    public async Task WebsiteAnswerGivesTheNewestVersion(string answer, string? newestVersion, bool newer)
    {
        using var website = new VersionWebsite(answer);
        var saved = new List<DateTime>();

        string? found = await UpdateCheck.GetNewestVersionAsync("Website Visitor", saved.Add);

        Assert.Equal(newestVersion, found);
        Assert.Equal(newestVersion != null, saved.Count == 1);
        Assert.Equal(newer, found != null && UpdateCheck.IsNewer(found, CurrentVersion));
    }

    [Fact]
    public async Task UnreachableWebsiteGivesNoVersion()
    {
        AppWebsite.BaseUrl = $"http://127.0.0.1:{VersionWebsite.FreePort()}/";
        var saved = new List<DateTime>();

        Assert.Null(await UpdateCheck.GetNewestVersionAsync("Website Visitor", saved.Add));
        Assert.Empty(saved);
    }

    // Answers every request with the same text, and points the update check at itself.
    private sealed class VersionWebsite : IDisposable
    {
        private readonly HttpListener _listener = new();

        public VersionWebsite(string answer)
        {
            string address = $"http://127.0.0.1:{FreePort()}/";
            _listener.Prefixes.Add(address);
            _listener.Start();
            AppWebsite.BaseUrl = address;
            _ = Task.Run(async () =>
            {
                while (_listener.IsListening)
                {
                    HttpListenerContext context = await _listener.GetContextAsync();
                    byte[] body = Encoding.UTF8.GetBytes(answer);
                    await context.Response.OutputStream.WriteAsync(body);
                    context.Response.Close();
                }
            });
        }

        public static int FreePort()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        public void Dispose()
        {
            _listener.Close();
        }
    }
}
