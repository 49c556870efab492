using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using System.Threading;
using TMPro;
using UnityEngine;
using Xunit;

/// <summary>The stand-in servers (stubs/Servers), run as a child process on a free port for the promo tests.</summary>
public sealed class PromoServers : IDisposable
{
    public readonly string signups = Path.Combine(Path.GetTempPath(), "cardgames-signups-" + Guid.NewGuid().ToString("N"));
    readonly Process process;

    public PromoServers()
    {
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        string address = "127.0.0.1:" + ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        var start = new ProcessStartInfo(Environment.GetEnvironmentVariable("DOTNET_HOST_PATH") ?? "dotnet");
        foreach (string a in new[] { "run", "--project", Project(), "--", address.Split(':')[1], signups }) start.ArgumentList.Add(a);
        process = Process.Start(start);
        using var client = new HttpClient { Timeout = TimeSpan.FromSeconds(2) };
        for (var clock = Stopwatch.StartNew(); clock.Elapsed < TimeSpan.FromMinutes(2) && !process.HasExited; Thread.Sleep(200)) {
            try {
                if (client.GetAsync("http://" + address + "/Android/Android").Result.IsSuccessStatusCode) break;
            } catch (AggregateException) {
            }
        }
        Environment.SetEnvironmentVariable("CARDGAMES_HOST_OVERRIDE", address);
    }

    // The servers' project, found up from the test's folder, else beside the source of this file.
    static string Project([CallerFilePath] string source = "")
    {
        for (DirectoryInfo d = new DirectoryInfo(AppContext.BaseDirectory); d != null; d = d.Parent)
            if (File.Exists(Path.Combine(d.FullName, "stubs/Servers/Servers.csproj"))) return Path.Combine(d.FullName, "stubs/Servers");
        return Path.Combine(Path.GetDirectoryName(Path.GetDirectoryName(source)), "stubs/Servers");
    }

    public void Dispose()
    {
        Environment.SetEnvironmentVariable("CARDGAMES_HOST_OVERRIDE", null);
        process.Kill(true);
        process.WaitForExit();
        File.Delete(signups);
    }
}

public class PromoTests : IClassFixture<PromoServers>
{
    readonly PromoServers servers;

    public PromoTests(PromoServers servers)
    {
        this.servers = servers;
        // Loaded bundles outlive a scene; the bundle cache is under Play.Start's fresh data folder.
        AssetBundle.UnloadAllAssetBundles(false);
        Play.Start(AppModel.HomeScene);
    }

    // Web replies come in real time: frames run with short real pauses until the condition holds.
    static void Until(Func<bool> done)
    {
        for (int i = 0; i < 500 && !done(); i++) {
            Engine.Step();
            Thread.Sleep(10);
        }
    }

    [Fact]
    public void PromosComeFromTheServerLeavingOutTheActiveTitleAndZeroWeights()
    {
        PromoLoader loader = Play.Find<PromoLoader>("Promos");
        Until(() => loader.GetComponentsInChildren<PromoUnitView>().Length > 0);
        string[] titles = loader.GetComponentsInChildren<PromoUnitView>().Select(v => v.text.GetComponent<TMP_Text>().text).ToArray();
        // Klondike's slots: Spider fixed, then four picks from Freecell 3, Pyramid 2, TriPeaks 1 and five titles of weight 0.
        Assert.Equal("Spider", titles[0]);
        Assert.Equal(new[] { "Freecell", "Pyramid", "TriPeaks" }, titles.Skip(1).OrderBy(t => t));
        Assert.Contains("MoreGamesText: More card games for you", Play.Do("show"));
    }

    [Fact]
    public void NewsletterSignUpShowsTheServersAnswer()
    {
        Play.Do("click PromoPanel");
        TMP_Text answer = Play.Find<TMP_Text>("EmailResponse");
        Play.Do("type Email player@example.com");
        Play.Do("click Send");
        Until(() => answer.text != "");
        Assert.Equal("Thank you!", answer.text);
        Assert.Contains("\"email_address\":\"player@example.com\"", File.ReadAllText(servers.signups));
        Play.Do("wait 6"); // the thanks fade out

        Play.Do("type Email player.example.com");
        Play.Do("click Send");
        Until(() => answer.text != "");
        Assert.Equal("Please enter a valid email address", answer.text);
        Assert.DoesNotContain("player.example.com", File.ReadAllText(servers.signups));
    }
}
