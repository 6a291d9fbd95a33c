/*
 * Checks the client's rules in isolation: list grouping and order, search, wait colours, typing
 * notices, API errors, config saving and the update swap. With builds a client whose sync is
 * stopped and whose conversations are replaced by hand-made dictionaries, so the list reflects
 * only the given data. Rows turns that list into a string of group headers and ids that one
 * assertion can compare. The last tests call Api, Config and Updater directly, without any window.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using ChatCliente;
using Xunit;
using static ChatClienteTests.Ui;

namespace ChatClienteTests
{
    // The rules the agent client's jobs rest on.
    [Collection("agent")]
    public class RuleTests
    {
        readonly AgentServerFixture srv;
        public RuleTests(AgentServerFixture srv) { this.srv = srv; }

        /// <summary>
        /// Current Unix time in milliseconds, the unit the conversation timestamps use.
        /// </summary>
        static long Now { get { return DateTimeOffset.UtcNow.ToUnixTimeMilliseconds(); } }

        static Dictionary<string, object> Conv(long id, string name, long assigned = 0, string status = "open", long waitMin = 0, long transferredBy = 0, string phone = "", string email = "")
        {
            // waitMin sets how long the customer has waited. For example, 3 puts updated_at 180000
            // ms ago, last_customer_at 1 ms before that and last_agent_at at 0. With waitMin 0,
            // last_agent_at is now, so the agent spoke last.
            return new Dictionary<string, object> { { "id", id }, { "name", name }, { "status", status }, { "assigned_to", assigned },
                { "transferred_by", transferredBy }, { "phone", phone }, { "email", email }, { "created_at", Now - 3600000 },
                { "updated_at", Now - waitMin * 60000 }, { "last_customer_at", Now - waitMin * 60000 - 1 }, { "last_agent_at", waitMin == 0 ? Now : 0 } };
        }

        // Luis's client with these conversations only, the list rebuilt and the sync stopped.
        static MainForm With(AgentServerFixture srv, params Dictionary<string, object>[] cs)
        {
            var f = Open(srv, "luis@example.com", "luis123");
            // The timer stops before the conversations are replaced, so no sync brings back the
            // server's data; ringing is cleared so no real chat sorts first.
            Get<Timer>(f, "timer").Stop();
            var convs = Ui.Convs(f);
            convs.Clear();
            foreach (var c in cs) convs[U.L(c, "id")] = c;
            Get<HashSet<long>>(f, "ringing").Clear();
            Call(f, "BuildPeople");
            Call(f, "RenderList");
            return f;
        }

        static string Rows(MainForm f)
        {
            // Header rows become key:count and chat rows their Id, joined by spaces. For example,
            // "new:1 2" is the new header counting one row, followed by chat 2.
            return string.Join(" ", Get<ListBox>(f, "list").Items.Cast<object>()
                .Select(i => i.GetType().Name == "HeaderItem" ? Get<string>(i, "Key") + ":" + Get<int>(i, "Count") : Get<long>(i, "Id").ToString()));
        }

        [Fact]
        public void ListGroupsByPersonAndStateAndOrdersRingingThenLongestWait()
        {
            var f = With(srv, Conv(1, "A", 2, transferredBy: 3), Conv(2, "B", 2, waitMin: 1), Conv(3, "C", 0, waitMin: 2), Conv(4, "D", 0, waitMin: 9),
                Conv(5, "E", 3), Conv(6, "F", 2, "resolved"), Conv(7, "G", 0, waitMin: 1), Conv(8, "B", 0, "resolved", phone: "600", email: "b@x.es"),
                Conv(9, "B", 2, waitMin: 3, phone: "+600"));
            try
            {
                // Chat 1 is assigned to 2 and transferred by 3, so it is in transfer. Mine holds 9
                // (3 minutes) before 2 (1 minute): same name, but separate rows. New orders 4, 3,
                // 7 by 9, 2 and 1 minutes of waiting. Resolved 8 shares phone digits with 9 and
                // joins that row, so done counts only 6 and shows just its folded header.
                Assert.Equal("transfer:1 1 mine:2 9 2 new:3 4 3 7 others:1 5 done:1", Rows(f));
                Get<HashSet<long>>(f, "ringing").Add(7);
                Call(f, "RenderList");
                // A ringing chat jumps to the top of its group, ahead of longer waits.
                Assert.Equal("transfer:1 1 mine:2 9 2 new:3 7 4 3 others:1 5 done:1", Rows(f));
                var list = Get<ListBox>(f, "list");
                // Selecting the folded done header unfolds it and shows chat 6.
                list.SelectedIndex = list.Items.Count - 1;
                Assert.EndsWith("done:1 6", Rows(f));
            }
            finally { Quit(f); }
        }

        [Fact]
        public void SearchFindsByNameEmailOrPhoneDigitsAndOpensEveryGroup()
        {
            var f = With(srv, Conv(1, "Lucía Gómez", 2), Conv(2, "Juan", 0, phone: "+34 600-111 222"), Conv(3, "", 3, "resolved", email: "Pepa@Mail.es"));
            try
            {
                var search = Get<TextBox>(f, "search");
                // Each case is query|expected rows. Email matching ignores case, and a phone query
                // matches on digits, so 600 111 finds +34 600-111 222. A match inside the folded
                // done group is shown, and no match leaves the list empty.
                foreach (var q in new[] { "lucía gó|mine:1 1", "600 111|new:1 2", "pepa@mail|done:1 3", "zzz|" })
                {
                    search.Text = q.Split('|')[0];
                    Assert.Equal(q.Split('|')[1], Rows(f));
                }
            }
            finally { Quit(f); }
        }

        [Fact]
        public void WaitingTimeTurnsAmberAtHalfTheLimitAndBrandAtTheLimit()
        {
            var f = With(srv);
            try
            {
                Set(f, "waitMinutes", 10L);
                // WaitColors gets an object array so the value it writes to its out parameters can
                // be read back from a[1] after reflection's Invoke; the wait is passed in
                // milliseconds.
                Func<long, Color> bg = min => { var a = new object[] { min * 60000, null, null }; Call(f, "WaitColors", a); return (Color)a[1]; };
                // With a 10-minute limit, 4 minutes keeps Line2, 5 (half the limit) and 9 turn
                // AmberL, and 10 turns BrandL.
                Assert.Equal(new[] { U.Line2, U.AmberL, U.AmberL, U.BrandL }, new[] { bg(4), bg(5), bg(9), bg(10) });
                // WaitMs is 0 when the agent spoke last or the chat is resolved; otherwise it is
                // the time since the customer wrote, so 3 minutes lands near 180000 ms.
                Assert.Equal(0L, Call(f, "WaitMs", Conv(1, "A", 2, waitMin: 0)));
                Assert.InRange((long)Call(f, "WaitMs", Conv(1, "A", 2, waitMin: 3)), 170000L, 190000L);
                Assert.Equal(0L, Call(f, "WaitMs", Conv(1, "A", 2, "resolved", waitMin: 3)));
            }
            finally { Quit(f); }
        }

        [Fact]
        public void TypingIsSentAtMostEveryThreeSecondsAndStoppedOnceWhenCleared()
        {
            long id = AgentServerFixture.Customer("Tina", "Hola");
            var f = Open(srv, "luis@example.com", "luis123");
            try
            {
                // Setting activeId by hand is enough for the input's text handler to send typing
                // for this chat.
                Set(f, "activeId", id);
                var input = Get<TextBox>(f, "input");
                input.Text = "h";
                var first = Get<DateTime>(f, "typedAt");
                input.Text = "ho";
                // A second keystroke within three seconds sends nothing, so typedAt keeps its
                // first value. Moving typedAt back three seconds lets the next keystroke send
                // again.
                Assert.Equal(first, Get<DateTime>(f, "typedAt"));
                Set(f, "typedAt", first.AddSeconds(-3));
                input.Text = "hol";
                Assert.True(Get<DateTime>(f, "typedAt") > first);
                // Clearing the box sends one stop and sets typedConv to 0. Whitespace typed
                // afterwards sends nothing, so typedAt stays unchanged.
                input.Text = "";
                Assert.Equal(0L, Get<long>(f, "typedConv"));
                var stopped = Get<DateTime>(f, "typedAt");
                input.Text = " ";
                Assert.Equal(stopped, Get<DateTime>(f, "typedAt"));
            }
            finally { Quit(f); }
        }

        [Fact]
        public void ApiErrorsCarryTheirStatus()
        {
            Func<Action, ApiException> fail = a => Assert.Throws<ApiException>(a);
            // Port 1 refuses the connection, and with no HTTP reply Status is 0.
            var down = fail(() => new Api { Base = "http://127.0.0.1:1" }.Get("/me"));
            Assert.Equal(0, down.Status);
            Assert.Equal(401, fail(() => new Api { Base = AgentServerFixture.Url, Token = "x" }.Get("/me")).Status);
            var luis = srv.Agent("luis@example.com", "luis123");
            var missing = fail(() => luis.Get("/nada"));
            Assert.Equal(404, missing.Status);
            Assert.Equal("Ruta no encontrada", missing.Message);
            // A wrong code with correct credentials gets 428, the status on which the fixture's
            // Agent retries.
            var code = fail(() => new Api { Base = AgentServerFixture.Url }.Post("/auth/login", new Dictionary<string, object> { { "email", "ana@example.com" }, { "password", "ana123" }, { "code", "1" } }));
            Assert.Equal(428, code.Status);
            Assert.Equal("http://127.0.0.1:5381", Api.Normalize(" http://127.0.0.1:5381/ "));
            Assert.Equal("https://chat.example.com", Api.Normalize("chat.example.com"));
            Assert.Equal("Escribe la dirección del servidor.", fail(() => Api.Normalize(" ")).Message);
        }

        [Fact]
        public void ConfigKeepsTheSessionOnlyWhenRemembered()
        {
            // A fresh path with no file: Load gives defaults, including an empty token.
            Config.File = Path.Combine(Path.GetTempPath(), "chatcliente-" + Guid.NewGuid().ToString("N"), "config.json");
            Assert.Equal("", Config.Load().Token);
            new Config { Server = "http://s", Email = "a@b.c", Token = "t", Emojis = "😀", Muted = true, PanelCollapsed = true, Remember = true }.Save();
            var c = Config.Load();
            Assert.Equal(new object[] { "http://s", "a@b.c", "t", "😀", true, true, true }, new object[] { c.Server, c.Email, c.Token, c.Emojis, c.Muted, c.PanelCollapsed, c.Remember });
            // With Remember off, Save writes no token to disk but leaves the token in memory
            // untouched.
            c.Remember = false;
            c.Save();
            Assert.Equal("t", c.Token);
            Assert.Equal("", Config.Load().Token);
        }

        [Fact]
        public void UpdateIsOfferedWhenNewerDownloadedBesideTheExeAndSwapped()
        {
            string dir = Path.Combine(Path.GetTempPath(), "chatcliente-exe-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            string exe = Path.Combine(dir, "ChatCliente.exe");
            File.WriteAllText(exe, "old");
            // With the updates folder empty, no release is offered.
            Assert.Null(Updater.Check(AgentServerFixture.Url, "1.0.0", null));
            // A file named ChatCliente-version.exe in the server's updates folder is the release;
            // 1.2.0 is offered to 1.0.0 but not to 1.2.0 itself.
            File.WriteAllText(Path.Combine(srv.Updates, "ChatCliente-1.2.0.exe"), "new");
            var rel = Updater.Check(AgentServerFixture.Url, "1.0.0", null);
            Assert.Equal("1.2.0", rel.VersionText);
            Assert.Null(Updater.Check(AgentServerFixture.Url, "1.2.0", null));
            // Download writes the release beside the exe as exe.new. Swap moves it into place and
            // keeps the previous exe as exe.old; a second Swap, with no .new file left, throws
            // FileNotFoundException.
            Updater.Download(AgentServerFixture.Url, rel, exe);
            Assert.Equal("new", File.ReadAllText(exe + ".new"));
            Updater.Swap(exe);
            Assert.Equal(new[] { "new", "old" }, new[] { File.ReadAllText(exe), File.ReadAllText(exe + ".old") });
            Assert.Throws<FileNotFoundException>(() => Updater.Swap(exe));
            // Removes the release so later tests see no update.
            File.Delete(Path.Combine(srv.Updates, "ChatCliente-1.2.0.exe"));
        }
    }
}
