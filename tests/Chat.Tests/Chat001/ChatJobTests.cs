/*
 * Runs the chat library's user flows through HostScreen, which draws text lines, against a hub
 * process started from the build output. Screen collects every drawn line under a lock and WaitFor
 * polls them. Hub picks a free loopback port, launches the process and talks to its advisor
 * endpoint: a GET returns the session transcript, and a POST sends a line as the advisor, with
 * lines such as /open, /close, /typing and /leave driving the hub. All tests share one Hub through
 * the class fixture, except the two that stop a hub, which start their own.
 */
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using Chat;
using ChatHost;
using Xunit;

namespace Chat.Tests.Chat001;

/// <summary>
/// Each job of the chat library as its host app drives it (ChatService, ChatFragment, ChatDataContext), against the
/// stand-in hub on loopback; the advisor's lines go through the hub's /advisor endpoint.
/// </summary>
public class ChatJobTests : IClassFixture<ChatJobTests.Hub>, IDisposable
{
    readonly Hub hub;

    public ChatJobTests(Hub hub)
    {
        this.hub = hub;
        // ChatDataContext is static, so closing the view here and again in Dispose keeps one
        // test's messages out of the next, and /open reopens the shared hub after a test that
        // closed it.
        ChatDataContext.CloseViewAsync().Wait();
        hub.Advisor("/open");
    }

    public void Dispose() => ChatDataContext.CloseViewAsync().Wait();

    [Fact]
    public void SpinnerShowsWhileConnecting()
    {
        using var screen = new Screen(hub.Url);
        // The waits follow the connect order: spinner shown, name prompt drawn, spinner removed.
        screen.WaitFor("[spinner] Loading...");
        screen.WaitFor(ChatTextConstants.ChatGetNameText);
        screen.WaitFor("[spinner] gone");
    }

    [Fact]
    public void ClosedChatShowsTheOfflineMessageOrTheDefault()
    {
        hub.Advisor("/close");
        // With the hub closed, the offline text given to HostScreen is what the chat shows, and
        // with null the library's ChatOfflineText is shown instead.
        using (var screen = new Screen(hub.Url, "Back at nine"))
            screen.WaitFor("chat> Back at nine");
        // The view is closed between the two screens so that the second starts a new session and
        // draws its own offline line.
        ChatDataContext.CloseViewAsync().Wait();
        using (var screen = new Screen(hub.Url, null))
            screen.WaitFor("chat> " + ChatTextConstants.ChatOfflineText);
    }

    [Fact]
    public void DetailsReasonAndMessagesBothWays()
    {
        using var screen = new Screen(hub.Url);
        screen.StartLiveChat();
        Assert.Contains("info Jo Smith jo@example.com", hub.Transcript());
        screen.Type("Where is my parcel?");
        screen.WaitFor("  you> Where is my parcel?");
        // The hub records the user's line in its transcript with a "user:" prefix.
        Wait(() => hub.Transcript().Contains("user: Where is my parcel?"));

        hub.Advisor("/typing");
        screen.WaitFor("chat> " + ChatTextConstants.TypingText + "...");
        // The ack count is taken before the advisor's line, so the final wait proves that exactly
        // one more ack line appeared after that message was shown.
        var acks = hub.Acks();
        hub.Advisor("It arrives <b>today</b>");
        // The bold tags are stripped from the displayed text, and no typing row remains once the
        // real message has arrived.
        screen.WaitFor("chat> It arrives today");
        Assert.DoesNotContain(ChatDataContext.Messages, m => m.IsTypingIdentifier);
        Wait(() => hub.Acks() == acks + 1);
    }

    [Fact]
    public void EndChatClosesTheSessionAndTheScreen()
    {
        using var screen = new Screen(hub.Url);
        screen.WaitFor(ChatTextConstants.ChatGetNameText);
        screen.Type("/close");
        // /close opens a dialog with two choices. Choosing 1 ends the session and clears the
        // stored messages.
        screen.WaitFor("[dialog] Close Chat  1) End Chat  2) Minimise");
        screen.Type("1");
        screen.WaitFor("[app] chat screen closed");
        Assert.Empty(ChatDataContext.Messages);
    }

    [Fact]
    public void MinimiseKeepsTheSessionAndTheBannerReopensIt()
    {
        using var screen = new Screen(hub.Url);
        screen.WaitFor(ChatTextConstants.ChatGetNameText);
        screen.Type("Jo Smith");
        screen.WaitFor(ChatTextConstants.ChatGetEmailText);
        screen.Type("/close");
        screen.WaitFor("[dialog]");
        // Choosing 2 keeps the session. After the banner tap reopens the screen, the email typed
        // next continues the same sign-up and reaches the help question.
        screen.Type("2");
        screen.WaitFor("[banner] Chat minimised");
        screen.WaitFor("[app] chat screen closed");

        screen.Type("/tap");
        screen.WaitFor("[app] banner tapped");
        screen.WaitFor("[banner] gone");
        screen.Type("jo@example.com");
        screen.WaitFor(ChatTextConstants.HowCanWeHelpTodayMessage);
    }

    [Fact]
    public void AdvisorLeavingEndsTheChat()
    {
        using var screen = new Screen(hub.Url);
        screen.StartLiveChat();
        hub.Advisor("/leave");
        screen.WaitFor("chat> Advisor " + ChatTextConstants.LeftConversationMessages);
        screen.WaitFor("chat> " + ChatTextConstants.ChatCloseMessage);
    }

    [Fact]
    public void HubStoppingFailsTheMessageAndShowsTheChatHasDisconnected()
    {
        // A private Hub lets the test stop it without breaking the shared fixture for the other
        // tests.
        using var ownHub = new Hub();
        using var screen = new Screen(ownHub.Url);
        screen.StartLiveChat();
        ownHub.Dispose();
        screen.Type("Still there?");
        // A send after the hub stops first reports the message as not sent, and then the chat as
        // unavailable.
        screen.WaitFor("chat> " + ChatTextConstants.ChatMessageNotSentText);
        screen.WaitFor("chat> " + ChatTextConstants.ChatUnavailableText);
    }

    [Fact]
    public void HubStoppingAfterTheBackButtonStillEndsTheChat()
    {
        using var ownHub = new Hub();
        using var screen = new Screen(ownHub.Url);
        screen.WaitFor(ChatTextConstants.ChatGetNameText);
        screen.WaitFor("[spinner] gone");
        screen.Type("/back");
        screen.WaitFor("[app] chat screen closed");
        ownHub.Dispose();
        // The screen is already closed and draws nothing, so the test watches
        // ChatDataContext.Messages for the unavailable line instead.
        Wait(() => ChatDataContext.Messages.Any(m => m.Text == ChatTextConstants.ChatUnavailableText), "the chat's end");
    }

    static void Wait(Func<bool> done, string what = "")
    {
        // Polls every 100 ms for up to 30 seconds, then throws a TimeoutException naming what it
        // waited for.
        var until = DateTime.UtcNow.AddSeconds(30);
        while (!done())
        {
            if (DateTime.UtcNow > until)
                throw new TimeoutException("waited for " + what);
            Thread.Sleep(100);
        }
    }

    /// <summary>The host app's screen, its drawn lines kept for the test.</summary>
    sealed class Screen : IDisposable
    {
        readonly List<string> lines = new();
        readonly HostScreen host;

        public Screen(string url, string? offline = null)
        {
            // The lock is shared with WaitFor, which counts lines while HostScreen may still be
            // adding them. Passing offline! lets a null reach HostScreen when a test asks for the
            // default text.
            host = new HostScreen(url, offline!, line => { lock (lines) lines.Add(line); });
        }

        public void Type(string line) => host.Type(line);

        public void WaitFor(string text, int times = 1)
        {
            // times lets a test wait for the nth occurrence of a text, and the timeout message
            // lists every line drawn so far.
            Wait(() => { lock (lines) return lines.Count(l => l.Contains(text)) >= times; }, text + " in:\n" + string.Join("\n", lines));
        }

        public void StartLiveChat()
        {
            WaitFor(ChatTextConstants.ChatGetNameText);
            Type("Jo Smith");
            WaitFor(ChatTextConstants.ChatGetEmailText);
            // An address with no dot after the @ is refused first, so the flow also checks the
            // validation message before giving a valid one.
            Type("jo@example");
            WaitFor(ChatTextConstants.InvalidEmailAddress);
            Type("jo@example.com");
            WaitFor(ChatTextConstants.HowCanWeHelpTodayMessage);
            Type("Something else");
            WaitFor(ChatTextConstants.MultipleChoiceQuestions);
            // /pick 1 chooses the first listed reason, after which the chat greets the user by the
            // name entered earlier.
            Type("/pick 1");
            WaitFor("chat> Hi Jo Smith");
        }

        public void Dispose() => host.Dispose();
    }

    /// <summary>The stand-in hub on a free loopback port.</summary>
    public sealed class Hub : IDisposable
    {
        static readonly HttpClient http = new();
        readonly Process process;

        public Hub()
        {
            // Port 0 makes the OS choose a free port, which is read from LocalEndpoint, and the
            // listener is stopped so the hub process can bind that port.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            Url = $"http://127.0.0.1:{((IPEndPoint)listener.LocalEndpoint).Port}/";
            listener.Stop();

            var root = AppContext.BaseDirectory;
            // Walks up from the test output folder until it finds the folder holding the solution
            // file, then looks for the built hub assembly beneath it.
            while (!File.Exists(Path.Combine(root, "Chat.slnx")))
                root = Path.GetDirectoryName(root)!;
            var servers = Path.Combine(root, "stubs/Servers/bin/Debug/net10.0/Servers.dll");
            process = Process.Start(new ProcessStartInfo("dotnet", $"\"{servers}\" hub --urls {Url.TrimEnd('/')}") { RedirectStandardInput = true, RedirectStandardOutput = true })!;
            // Standard output is redirected and drained by an empty handler so that the child
            // process never blocks on a full pipe.
            process.OutputDataReceived += (sender, e) => { };
            process.BeginOutputReadLine();
            // .Result wraps a refused connection in AggregateException, so the wait retries until
            // the hub answers.
            Wait(() => { try { Transcript(); return true; } catch (AggregateException) { return false; } }, "the hub");
        }

        public string Url { get; }

        public string Transcript() => http.GetStringAsync(Url + "advisor").Result;

        /// <summary>
        /// Counts the transcript lines that start with "ack".
        /// </summary>
        public int Acks() => Transcript().Split('\n').Count(l => l.StartsWith("ack"));

        public void Advisor(string line) => http.PostAsync(Url + "advisor", new StringContent(line)).Result.EnsureSuccessStatusCode();

        public void Dispose()
        {
            // Some tests dispose their own Hub explicitly and again through using, so the
            // HasExited check keeps the second call from killing anything, and Kill(true) ends the
            // whole process tree.
            if (!process.HasExited)
                process.Kill(true);
            process.WaitForExit();
        }
    }
}
