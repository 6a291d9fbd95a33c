/*
 * Shares one relay server and one platform setup across every test class in the "Forms"
 * collection. The constructor initializes the platform and finds a free loopback port. It then
 * starts the relay as a child dotnet process on that port and blocks until the port accepts TCP.
 * Dispose kills the relay. The static helpers stand in for a user's taps, typing and the
 * platform's appearing events, and Until polls for results from socket threads.
 */
using Xunit;
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using chat;
using Xamarin.Forms;

namespace Chat.Tests.Forms;

/// <summary>
/// Ties the "Forms" collection to one FormsFixture. xUnit runs the tests of a collection one at a
/// time, which matters because they share the static server address.
/// </summary>
[CollectionDefinition("Forms")]
public class FormsCollection : ICollectionFixture<FormsFixture> { }

/// <summary>The stand-in platform, loaded once, and the relay on a free loopback port.</summary>
public sealed class FormsFixture : IDisposable
{
    readonly Process relay;
    public readonly string Address;

    public FormsFixture()
    {
        FormsHost.Platform.Init();
        var port = FreePort();
        Address = $"ws://localhost:{port}";
        var root = new DirectoryInfo(AppContext.BaseDirectory);
        // Walks up from the test binaries to the solution root. If the root is never found, Parent
        // becomes null at the top of the filesystem and the fixture fails.
        while (!File.Exists(Path.Combine(root.FullName, "Chat.slnx")))
            root = root.Parent!;
        relay = Process.Start(new ProcessStartInfo("dotnet")
        {
            ArgumentList = { Path.Combine(root.FullName, "stubs/Servers/bin/Debug/net10.0/Servers.dll"), "relay", "--urls", $"http://127.0.0.1:{port}" },
            RedirectStandardOutput = true,
        })!;
        // Keeps draining the relay's redirected output so the relay never blocks on a full pipe.
        relay.BeginOutputReadLine();
        // Connect throws until the relay is listening, and Until retries it.
        Until(() => { using var c = new TcpClient(); c.Connect(IPAddress.Loopback, port); return true; });
    }

    public static int FreePort()
    {
        // Port 0 lets the operating system choose an unused port. The listener is stopped so that
        // the relay can bind that port.
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }

    public void Dispose()
    {
        relay.Kill();
        relay.WaitForExit();
    }

    /// <summary>Waits up to ten seconds for the socket threads to bring a condition about.</summary>
    public static void Until(Func<bool> condition)
    {
        var deadline = DateTime.UtcNow.AddSeconds(10);
        while (true)
        {
            try
            {
                if (condition())
                    return;
            }
            catch (Exception) when (DateTime.UtcNow < deadline) { }
            if (DateTime.UtcNow > deadline)
                throw new TimeoutException();
            Thread.Sleep(50);
        }
    }

    /// <summary>The page on top, made to appear as the platform does after each navigation.</summary>
    public static Page Top(Application app)
    {
        var modals = app.MainPage.Navigation.ModalStack;
        // A modal on top, such as the session page, takes precedence over the navigation stack. ^1
        // is the most recently pushed page.
        var page = modals.Count > 0 ? modals[^1] : ((NavigationPage)app.MainPage).CurrentPage;
        // Each call raises Appearing again, so calling Top on a NewPage draws a new id.
        page.SendAppearing();
        return page;
    }

    public static void Press(Page page, string button) => page.FindByName<Button>(button).SendClicked();

    public static void Type(Page page, string entry, string text) => page.FindByName<Entry>(entry).Text = text;

    /// <summary>Opens a session as a user does: the name on MainPage, then NewPage's or JoinPage's fields.</summary>
    public static SessionPage Session(string name, string? join, string password)
    {
        var app = new App();
        var main = Top(app);
        Type(main, "txt_name", name);
        // A null join means a new session, and any other value is the id to join.
        Press(main, join == null ? "btn_new" : "btn_join");
        var page = Top(app);
        if (join != null)
            Type(page, "txt_id", join);
        Type(page, "txt_password", password);
        Press(page, "btn_connect");
        return (SessionPage)Top(app);
    }
}
