/*
 * Drives the chat App through its pages the way a user would, using the shared fixture's Top,
 * Press, Type and Session helpers against the relay process that fixture runs. Each test builds
 * fresh pages. Socket threads update SessionPage asynchronously, so the tests wait on conditions
 * with Until instead of asserting right away. SessionPage.Server is static and shared by every
 * test, so the constructor sets it again before each test.
 */
using Xunit;
using System.Text.RegularExpressions;
using chat;
using WebSocket4Net;
using Xamarin.Forms;
using static Chat.Tests.Forms.FormsFixture;

namespace Chat.Tests.Forms;

[Collection("Forms")]
public class AppTests
{
    /// <summary>
    /// xUnit makes a new instance for every test, so this puts back the relay address after
    /// WithNoRelay_TheErrorIsShownInTheList has changed it.
    /// </summary>
    public AppTests(FormsFixture relay) => SessionPage.Server = relay.Address;

    static string Label(Page page, string name) => page.FindByName<Label>(name).Text;

    /// <summary>
    /// The user is matched as a regex because the sender line includes a time, e.g. "At 10:02 Alice
    /// says:". ToArray takes a copy first, so Any never walks a list that a socket thread is adding
    /// to.
    /// </summary>
    static bool Shows(SessionPage page, string user, string text) =>
        page.Messages.ToArray().Any(m => Regex.IsMatch(m.User, user) && m.Text == text);

    /// <summary>
    /// Reads SessionPage's private field "ws" by reflection. If the socket is not there yet, an
    /// exception is thrown, and Until swallows it and tries again until its deadline.
    /// </summary>
    static bool Opened(SessionPage page) =>
        ((WebSocket)typeof(SessionPage).GetField("ws", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)!.GetValue(page)!).State == WebSocketState.Open;

    [Fact]
    public void MainPage_OpensNewOrJoinPage_OnlyWithAName()
    {
        var app = new App();
        // With the name box empty, neither button may push a page, so the same main page must
        // still be on top.
        var main = Top(app);
        Press(main, "btn_new");
        Press(main, "btn_join");
        Assert.Same(main, Top(app));

        Type(main, "txt_name", "Alice");
        Press(main, "btn_new");
        var created = Top(app);
        Assert.IsType<NewPage>(created);
        Assert.Equal("Name: Alice", Label(created, "lbl_name"));

        // Goes back to the main page, where the typed name is still set, so that Join can be tried
        // with the same name.
        app.MainPage.Navigation.PopAsync();
        Press(Top(app), "btn_join");
        var join = Top(app);
        Assert.IsType<JoinPage>(join);
        Assert.Equal("Name: Alice", Label(join, "lbl_name"));
    }

    [Fact]
    public void NewPage_DrawsAFiveDigitId_OnEveryAppearance()
    {
        var page = new NewPage("Alice");
        var ids = new HashSet<string>();
        // If ids are drawn evenly from 00000 to 99999, a leading zero has a one in ten chance on
        // each draw. Across 100 appearances the chance of seeing none is 0.9^100, about 3e-5. This
        // checks that the id is zero-padded to five digits and not limited to 10000–99999.
        for (int i = 0; i < 100; i++)
        {
            page.SendDisappearing();
            page.SendAppearing();
            var id = Label(page, "lbl_id");
            Assert.Matches(@"^Id: \d{5}$", id);
            ids.Add(id);
        }
        Assert.Contains(ids, id => id.StartsWith("Id: 0"));
    }

    [Fact]
    public void NewPage_NeedsAPassword_ThenOpensTheSession()
    {
        var page = new NewPage("Alice");
        page.SendAppearing();
        // No password has been typed, so no session page may be pushed as a modal.
        Press(page, "btn_connect");
        Assert.Empty(page.Navigation.ModalStack);

        var session = Session("Alice", null, "pw");
        Assert.Matches(@"^Session ID: \d{5}$", Label(session, "lbl_id"));
        Assert.Equal("Name: Alice", Label(session, "lbl_name"));
    }

    [Fact]
    public void JoinPage_NeedsANumericIdAndAPassword()
    {
        var page = new JoinPage("Bob");
        // The cases are an empty id, a non-digit, an empty password, and an id of thirty digits
        // that is numeric but far longer than five.
        foreach (var (id, password) in new[] { ("", "pw"), ("12a45", "pw"), ("12345", ""), (new string('1', 30), "pw") })
        {
            Type(page, "txt_id", id);
            Type(page, "txt_password", password);
            Press(page, "btn_connect");
            Assert.Empty(page.Navigation.ModalStack);
        }

        // The leading zero must survive into the label, so the id is kept as the typed text.
        var session = Session("Bob", "01234", "pw");
        Assert.Equal("Session ID: 01234", Label(session, "lbl_id"));
    }

    [Fact]
    public void Messages_ReachEveryMemberOfTheSession_Decrypted()
    {
        var alice = Session("Alice", null, "pw");
        var id = Label(alice, "lbl_id").Substring("Session ID: ".Length);
        // Same password but a different id: Eve must receive nothing from Alice's session.
        var stranger = Session("Eve", "99999", "pw");
        Until(() => Opened(alice));
        alice.FindByName<Entry>("txt_input").Text = "hello";
        Press(alice, "btn_send");
        Until(() => Shows(alice, @"^At .+ Alice says:$", "hello"));
        // Sending must clear the input box.
        Assert.Equal("", alice.FindByName<Entry>("txt_input").Text);

        var bob = Session("Bob", id, "pw");
        Until(() => Opened(bob));
        bob.FindByName<Entry>("txt_input").Text = "hi Alice";
        Press(bob, "btn_send");
        // Bob's own message must also come back to him, not only reach Alice.
        Until(() => Shows(alice, @"^At .+ Bob says:$", "hi Alice") && Shows(bob, @"^At .+ Bob says:$", "hi Alice"));
        Assert.Empty(stranger.Messages);
    }

    [Fact]
    public void Disconnect_ShowsTheClose_AndConnectReconnects()
    {
        var alice = Session("Alice", null, "pw");
        Until(() => Opened(alice));
        Press(alice, "btn_close");
        // A close is reported as a message from the user "Server", and the button turns into a
        // CONNECT button.
        Until(() => Shows(alice, "^Server$", "Connection closed"));
        Assert.Equal("CONNECT", alice.FindByName<Button>("btn_close").Text);

        Press(alice, "btn_close");
        Assert.Equal("DISCONNECT", alice.FindByName<Button>("btn_close").Text);
        Until(() => Opened(alice));
        alice.FindByName<Entry>("txt_input").Text = "back";
        Press(alice, "btn_send");
        Until(() => Shows(alice, "Alice says:$", "back"));
    }

    [Fact]
    public void WithNoRelay_TheErrorIsShownInTheList()
    {
        // FreePort releases the port it found, so nothing is listening there. Connecting therefore
        // fails, and that error must appear as a Server message other than the close text.
        SessionPage.Server = $"ws://localhost:{FreePort()}";
        var alice = Session("Alice", null, "pw");
        Until(() => alice.Messages.ToArray().Any(m => m.User == "Server" && m.Text != "Connection closed"));
    }
}
