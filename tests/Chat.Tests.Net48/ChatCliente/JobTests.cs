/*
 * Each test opens the client through Ui.Open as a signed-in agent and drives one job the way a
 * user would, through clicks, typed text and dialogs answered via OnDialog. It then checks the
 * result both in the client's private state and on the server, through its HTTP API or its printed
 * output. All tests share one server, so each creates its own customer conversations and finds
 * them by id rather than by position, while assignments, resolved chats and sign-ups carry over
 * between tests. Every test closes its forms with Quit in a finally block, so a failed assertion
 * still leaves no window or timer running.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using ChatCliente;
using Xunit;
using static ChatClienteTests.Ui;

namespace ChatClienteTests
{
    // One test a job of the agent client, through MainForm against the stand-in server.
    [Collection("agent")]
    public class JobTests
    {
        readonly AgentServerFixture srv;
        public JobTests(AgentServerFixture srv) { this.srv = srv; }

        /// <summary>
        /// Runs the client's own login handler with a filled LoginForm that is never shown. The
        /// test treats BOk being enabled again as the end of the attempt, whatever its outcome.
        /// </summary>
        static LoginForm LoginAs(MainForm f, string email, string password)
        {
            var lf = new LoginForm(Get<Config>(f, "cfg"));
            lf.TServer.Text = AgentServerFixture.Url; lf.TEmail.Text = email; lf.TPass.Text = password;
            Call(f, "OnLoginClick", lf);
            Until(() => lf.BOk.Enabled);
            return lf;
        }

        [Fact]
        public void SignInShowsWrongPasswordAsksTheCodeAndIsRememberedAtTheNextStart()
        {
            var f = Open(srv, "luis@example.com", "luis123");
            try
            {
                // A wrong password fails before any code is asked for, so the error text lands on
                // the form and no dialog opens.
                Assert.Equal("Correo o contraseña incorrectos.", LoginAs(f, "ana@example.com", "mal").LErr.Text);
                // Armed before the second attempt: it waits for both the verification dialog and a
                // code printed for this address, then types that code and confirms.
                OnDialog(d => d.Text == "Código de verificación" && srv.Output.Contains("Para: ana@example.com"),
                    d => { Find<TextBox>(d).First().Text = srv.Code("ana@example.com"); d.DialogResult = DialogResult.OK; });
                var lf = LoginAs(f, "ana@example.com", "ana123");
                // OK on the login form means the client accepted the sign-in and switched to the
                // new agent.
                Assert.Equal(DialogResult.OK, lf.DialogResult);
                Assert.Equal("Ana", U.S(Get<Dictionary<string, object>>(f, "me"), "name"));
            }
            finally { Quit(f); }
            // A new MainForm given no token reads the config file that Open created and the login
            // updated. It comes up as the agent who signed in last, which shows the session was
            // saved.
            var again = new MainForm(false);
            again.Show();
            try { Until(() => Get<Dictionary<string, object>>(again, "me") != null); Assert.Equal("Ana", U.S(Get<Dictionary<string, object>>(again, "me"), "name")); }
            finally { Quit(again); }
        }

        [Fact]
        public void NewChatRingsLaterSilencesItAndAnswerTakesIt()
        {
            var f = Open(srv, "luis@example.com", "luis123");
            try
            {
                // A new customer message creates an unassigned chat, for which the client's sync
                // must ring and show the ring window.
                long id = AgentServerFixture.Customer("Ringo", "¿Hay alguien?");
                var ring = Get<RingForm>(f, "ringForm");
                Until(() => Get<HashSet<long>>(f, "ringing").Contains(id) && ring.Visible);
                Assert.True(Get<Timer>(f, "trayBlink").Enabled);
                // A click is simulated by invoking LinkLabel's protected OnLinkClicked with its
                // first link, since PerformClick exists only on buttons.
                Call(ring.LLater, "OnLinkClicked", new LinkLabelLinkClickedEventArgs(ring.LLater.Links[0]));
                Assert.False(ring.Visible);
                // Later hides the window and snoozes ringing until more than a minute from now.
                Assert.True(Get<DateTime>(f, "snoozeUntil") > DateTime.Now.AddMinutes(1));
                // Ends the snooze by hand and recomputes ringing, so the answer button can be used
                // without waiting out the snooze.
                Set(f, "snoozeUntil", DateTime.MinValue);
                Call(f, "UpdateRinging");
                // Answering opens the chat and takes it: ringing empties and the open chat falls
                // into the mine group.
                ring.BAnswer.PerformClick();
                Until(() => Get<long>(f, "activeId") != 0 && !Get<HashSet<long>>(f, "ringing").Any());
                Assert.Equal("mine", Call(f, "GroupOf", Convs(f)[Get<long>(f, "activeId")]));
            }
            finally { Quit(f); }
        }

        /// <summary>
        /// The client's cached messages of one chat, keyed by conversation id; throws
        /// KeyNotFoundException until they are loaded.
        /// </summary>
        static List<Dictionary<string, object>> Thread(MainForm f, long id) { return Get<Dictionary<long, List<Dictionary<string, object>>>>(f, "msgs")[id]; }
        /// <summary>
        /// The chat as the customer's side sees it, read without a token.
        /// </summary>
        static Dictionary<string, object> CustomerView(long id) { return new Api { Base = AgentServerFixture.Url }.Get("/customer/messages?id=" + id); }

        // Opens a chat by selecting the person's row in the list, as a click does; returns the chat opened.
        static long Select(MainForm f, long id)
        {
            var list = Get<ListBox>(f, "list");
            // Rows are recognised by the type name ConvItem and its Ids list, because one row can
            // stand for several chats of the same person. The chat the client opens can therefore
            // differ from the id asked for.
            Func<object, bool> row = i => i.GetType().Name == "ConvItem" && Get<List<long>>(i, "Ids").Contains(id);
            Until(() => list.Items.Cast<object>().Any(row));
            list.SelectedIndex = list.Items.Cast<object>().ToList().FindIndex(i => row(i));
            // Selecting the row is all it takes. Waiting for at least one control in flow means
            // the thread has been drawn.
            Until(() => Get<long>(f, "activeId") != 0 && Get<Control>(f, "flow").Controls.Count > 0);
            return Get<long>(f, "activeId");
        }

        [Fact]
        public void OpenChatSendsTextAndFilesAndShowsTypingBothWays()
        {
            long id = AgentServerFixture.Customer("Olga", "Necesito ayuda", email: "olga@example.es");
            var f = Open(srv, "luis@example.com", "luis123", "😀 👍");
            try
            {
                // The emojis saved in the config come back as the recent list, in the same order.
                Assert.Equal(new[] { "😀", "👍" }, Emoji.Recent);
                Select(f, id);
                var flow = Get<Control>(f, "flow");
                // Each message is drawn as a control named msg followed by its id.
                Assert.Contains(flow.Controls.Cast<Control>(), c => c.Name == "msg" + U.L(Thread(f, id)[0], "id"));
                var input = Get<TextBox>(f, "input");
                input.Text = "Buenos dias";
                // Typing alone, before anything is sent, already shows as typing in the customer's
                // view.
                Until(() => U.B(CustomerView(id), "typing"));
                Get<Button>(f, "bSend").PerformClick();
                // The send has finished when the box is cleared and the customer sees the text.
                Until(() => input.Text == "" && U.A(CustomerView(id), "messages").Any(m => U.S(m, "body") == "Buenos dias"));
                string file = Path.Combine(Path.GetTempPath(), "nota-" + id + ".txt");
                File.WriteAllText(file, "hola");
                // Dropping a file on the thread is simulated by calling flow's OnDragDrop with a
                // FileDrop data object. The attachment then appears in the thread under its
                // media_name.
                Call(flow, "OnDragDrop", new DragEventArgs(new DataObject(DataFormats.FileDrop, new[] { file }), 0, 0, 0, DragDropEffects.Copy, DragDropEffects.Copy));
                Until(() => Thread(f, id).Any(m => U.S(m, "media_name") == Path.GetFileName(file)));
                // The customer starts typing, and the client's next update draws a control named
                // typing in the thread.
                new Api { Base = AgentServerFixture.Url }.Post("/customer/typing", new Dictionary<string, object> { { "id", id }, { "typing", true } });
                Until(() => flow.Controls.Cast<Control>().Any(c => c.Name == "typing"));
            }
            finally { Quit(f); }
        }

        [Fact]
        public void TemplatesAreInsertedAndManaged()
        {
            long id = AgentServerFixture.Customer("Teresa", "Hola");
            var f = Open(srv, "pablo@example.com", "pablo123");
            try
            {
                Select(f, id);
                Call(f, "ShowTemplatesMenu");
                var menu = Get<ContextMenuStrip>(f, "templatesMenu");
                // Picking the greeting template fills it in for this customer and agent, so the
                // input starts with their names.
                menu.Items.Cast<ToolStripItem>().First(i => i.Text == "Saludo").PerformClick();
                Assert.StartsWith("Hola Teresa, soy Pablo.", Get<TextBox>(f, "input").Text);
                // Armed before ManageTemplates shows the dialog modally. Saving twice under the
                // same title must update one template rather than add a second, which Single below
                // checks.
                OnDialog(d => d is TemplatesForm, d =>
                {
                    Get<TextBox>(d, "title").Text = "Horario"; Get<TextBox>(d, "body").Text = "De 9 a 19";
                    Call(d, "Save");
                    Get<TextBox>(d, "body").Text = "De 9 a 20";
                    Call(d, "Save");
                    d.Close();
                });
                // Once the dialog closes, the client's templates list already holds the change.
                Call(f, "ManageTemplates");
                Assert.Equal("De 9 a 20", U.S(Get<List<Dictionary<string, object>>>(f, "templates").Single(t => U.S(t, "title") == "Horario"), "body"));
                OnDialog(d => d is TemplatesForm, d =>
                {
                    var list = Find<ListBox>(d).First();
                    list.SelectedIndex = list.Items.Cast<object>().ToList().FindIndex(i => i.ToString() == "Horario");
                    // Arms the answer for the confirmation box that Delete shows, before Delete
                    // runs inside this dialog's loop.
                    Answer(DialogResult.Yes);
                    Call(d, "Delete");
                    d.Close();
                });
                Call(f, "ManageTemplates");
                Assert.DoesNotContain(Get<List<Dictionary<string, object>>>(f, "templates"), t => U.S(t, "title") == "Horario");
            }
            finally { Quit(f); }
        }

        [Fact]
        public void OwnMessageIsEditedAndDeleted()
        {
            long id = AgentServerFixture.Customer("Eva", "Hola");
            var f = Open(srv, "luis@example.com", "luis123");
            try
            {
                Select(f, id);
                Get<TextBox>(f, "input").Text = "Precio 10";
                // Sends through SendText directly rather than through the button.
                Call(f, "SendText");
                Until(() => Thread(f, id).Any(m => U.S(m, "direction") == "out"));
                var mine = Thread(f, id).Last(m => U.S(m, "direction") == "out");
                // The edit dialog is answered with new text, and the new body must reach the
                // customer's view.
                OnDialog(d => d is EditMessageForm, d => { ((EditMessageForm)d).Body.Text = "Precio 12"; d.DialogResult = DialogResult.OK; });
                Call(f, "EditMessage", mine, false);
                Until(() => U.A(CustomerView(id), "messages").Any(m => U.S(m, "body") == "Precio 12"));
                // The delete confirmation is answered yes. The message stays in the thread but
                // gets a non-zero deleted, and it is matched by the id kept from before the edit.
                Answer(DialogResult.Yes);
                Call(f, "DeleteMessage", Thread(f, id).Last(m => U.S(m, "direction") == "out"), false);
                Until(() => U.L(Thread(f, id).Single(m => U.L(m, "id") == U.L(mine, "id")), "deleted") != 0);
            }
            finally { Quit(f); }
        }

        [Fact]
        public void ChatIsResolvedReopenedEmailedTransferredAndDeleted()
        {
            long id = AgentServerFixture.Customer("Hugo", "Hola", email: "hugo@example.es");
            srv.Agent("pablo@example.com", "pablo123").Get("/sync?since=0");
            var f = Open(srv, "ana@example.com", "ana123");
            try
            {
                Select(f, id);
                // DoResolve toggles: it resolves an open chat and reopens a resolved one.
                Call(f, "DoResolve");
                Until(() => U.S(Ui.Convs(f)[id], "status") == "resolved");
                Call(f, "DoResolve");
                Until(() => U.S(Ui.Convs(f)[id], "status") == "open");
                // The transcript email is confirmed in its dialog. The server prints each mail it
                // sends, so the address and subject are looked for in its output.
                OnDialog(d => d is EmailForm, d => d.DialogResult = DialogResult.OK);
                Call(f, "DoEmail", "");
                Until(() => srv.Output.Contains("Para: hugo@example.es · Asunto: Tu conversación"));
                OnDialog(d => d is TransferForm, d =>
                {
                    var agents = ((TransferForm)d).Agents;
                    // Agent 4 is picked by id among the listed agents, and the chat's assigned_to
                    // must follow.
                    agents.SelectedItem = agents.Items.Cast<TransferForm.AgentItem>().First(a => a.Id == 4);
                    d.DialogResult = DialogResult.OK;
                });
                Call(f, "DoTransfer");
                Until(() => U.L(Ui.Convs(f)[id], "assigned_to") == 4);
                // After a yes to the confirmation, the chat leaves the client's list and the
                // server answers 404 for its messages.
                Answer(DialogResult.Yes);
                Call(f, "DoDelete", id);
                Until(() => !Ui.Convs(f).ContainsKey(id));
                Assert.Equal(404, Assert.Throws<ApiException>(() => srv.Agent("ana@example.com", "ana123").Get("/conversations/" + id + "/messages")).Status);
            }
            finally { Quit(f); }
        }

        [Fact]
        public void ReplySwitchesBetweenThePersonsChatsAndAPastChatOpens()
        {
            // One person with the same email: a web chat that is then resolved, a second web chat,
            // and a WhatsApp chat that also has a phone.
            long web = AgentServerFixture.Customer("Paco", "Hola por web", email: "paco@example.es");
            var luis = srv.Agent("luis@example.com", "luis123");
            luis.Post("/conversations/" + web + "/resolve", null);
            long again = AgentServerFixture.Customer("Paco", "Otra vez", email: "paco@example.es");
            long wa = AgentServerFixture.Customer("Paco", "Y por WhatsApp", "whatsapp", "paco@example.es", "+34 611 222 333");
            var f = Open(srv, "luis@example.com", "luis123");
            try
            {
                // Select may open either of the person's open chats, so other is whichever of the
                // two it did not open.
                long other = Select(f, again) == wa ? again : wa;
                // The resolved chat comes with the thread, above the newer ones, and a full sync keeps it there.
                Until(() => Get<Dictionary<long, Dictionary<string, object>>>(f, "thread").ContainsKey(again) && Get<long>(f, "threadId") == 0);
                // Zeroing since makes the next Sync fetch everything.
                Set(f, "since", 0L);
                Sync(f);
                // An upper bound one below the newer message's row means the old message is drawn,
                // and drawn above it.
                Assert.InRange(RowOf(f, "Hola por web"), 0, RowOf(f, "Otra vez") - 1);
                Call(f, "SelectConv", other);
                // Switching chats loads the person's past chats into histories under the newly
                // opened id.
                Until(() => Get<long>(f, "activeId") == other && Get<Dictionary<long, List<Dictionary<string, object>>>>(f, "histories").ContainsKey(other));
                // The reply line names the channel of the chat now open.
                StringAssert(Get<LinkLabel>(f, "lReply").Text, "Respondes por " + (other == wa ? "WhatsApp" : "Web"));
                var past = Get<Dictionary<long, List<Dictionary<string, object>>>>(f, "histories")[other].Single(h => U.L(h, "id") == web);
                string shown = null;
                // The past chat opens in a dialog whose title starts with Chat anterior. Its first
                // text box holds the transcript, which is copied out before the dialog closes.
                OnDialog(d => d.Text.StartsWith("Chat anterior"), d => { shown = Find<TextBox>(d).First().Text; d.Close(); });
                Call(f, "ShowPastChat", past);
                Until(() => shown != null);
                Assert.Contains("Hola por web", shown);
                // The open person writes in on another channel: "responder ahí" opens that chat with its message.
                long fb = AgentServerFixture.Customer("Paco", "Y por Facebook", "facebook", "paco@example.es", "+34 611 222 333");
                Sync(f);
                // A message on a third channel makes lReplyNew name that channel. Following the
                // link opens that chat and draws its message.
                var link = Get<LinkLabel>(f, "lReplyNew");
                StringAssert(link.Text, "Ha escrito por Facebook");
                Call(link, "OnLinkClicked", new LinkLabelLinkClickedEventArgs(link.Links[0]));
                Until(() => Get<long>(f, "activeId") == fb && RowOf(f, "Y por Facebook") >= 0);
            }
            finally { Quit(f); }
        }

        /// <summary>
        /// Takes the text first and the expected start second, the reverse order of
        /// Assert.StartsWith.
        /// </summary>
        static void StringAssert(string text, string start) { Assert.StartsWith(start, text); }

        // Where the message with this text is drawn in the open thread, or -1.
        static int RowOf(MainForm f, string body)
        {
            var m = Get<Dictionary<long, List<Dictionary<string, object>>>>(f, "msgs").Values.SelectMany(l => l).FirstOrDefault(x => U.S(x, "body") == body);
            // The position among flow's controls of the control named msg plus the id, or -1 when
            // the message is not drawn.
            return m == null ? -1 : Get<Control>(f, "flow").Controls.IndexOfKey("msg" + U.L(m, "id"));
        }

        [Fact]
        public void AgentGoesOfflineAndOnline()
        {
            var f = Open(srv, "marta@example.com", "marta123");
            var luis = srv.Agent("luis@example.com", "luis123");
            // Reads agent 3's online flag from another agent's full sync, so the check goes
            // through the server rather than the client.
            Func<bool> online = () => U.B(U.A(luis.Get("/sync?since=0"), "agents").Single(a => U.L(a, "id") == 3), "online");
            try
            {
                Assert.True(online());
                // Going offline makes the button offer to connect again; a second toggle brings
                // the agent back online.
                Call(f, "ToggleOffline");
                Until(() => !online());
                Assert.Equal("⏻ Conectarme", Get<Button>(f, "bOnline").Text);
                Call(f, "ToggleOffline");
                Until(online);
            }
            finally { Quit(f); }
        }

        [Fact]
        public void SignupIsApproved()
        {
            // A sign-up request is posted without a token; the approving agent's client then shows
            // signupForm for pending requests.
            new Api { Base = AgentServerFixture.Url }.Post("/signups", new Dictionary<string, object> { { "name", "Nora" }, { "email", "nora@example.com" }, { "password", "nora123" } });
            var f = Open(srv, "ana@example.com", "ana123");
            try
            {
                Until(() => Get<SignupForm>(f, "signupForm") != null && Get<SignupForm>(f, "signupForm").Visible);
                var form = Get<SignupForm>(f, "signupForm");
                // Other pending sign-ups, such as ones left by earlier tests on the shared server,
                // are rejected one by one until this one is shown. signupBusy marks a decision
                // that is still in flight.
                while (U.S(form.Item, "name") != "Nora") { form.Decide(form.Item, "reject"); Until(() => !Get<bool>(f, "signupBusy")); }
                form.Decide(form.Item, "enable");
                Until(() => !Get<bool>(f, "signupBusy"));
                // Enabling the account lets it sign in, and a non-empty token proves it.
                Assert.NotEqual("", srv.Agent("nora@example.com", "nora123").Token);
            }
            finally { Quit(f); }
        }

        [Fact]
        public void LogoutReturnsToSignInAndQuitGoesOffline()
        {
            var f = Open(srv, "luis@example.com", "luis123");
            var api = Get<Api>(f, "api");
            string token = api.Token;
            // Logout shows the login dialog again; cancelling it leaves the client closed or
            // hidden.
            OnDialog(d => d is LoginForm, d => d.DialogResult = DialogResult.Cancel);
            Call(f, "Logout");
            Until(() => f.IsDisposed || !f.Visible);
            // The saved token is cleared, and the old token is revoked on the server, which now
            // answers 401.
            Assert.Equal("", Config.Load().Token);
            Assert.Equal(401, Assert.Throws<ApiException>(() => new Api { Base = AgentServerFixture.Url, Token = token }.Get("/me")).Status);
            Quit(f);

            var g = Open(srv, "marta@example.com", "marta123");
            // Salir in the tray menu quits the client, and quitting marks the agent offline on the
            // server, as another agent's sync shows.
            Get<NotifyIcon>(g, "tray").ContextMenuStrip.Items.Cast<ToolStripItem>().First(i => i.Text == "Salir").PerformClick();
            Until(() => g.IsDisposed || !g.Visible);
            Assert.False(U.B(U.A(srv.Agent("luis@example.com", "luis123").Get("/sync?since=0"), "agents").Single(a => U.L(a, "id") == 3), "online"));
            Quit(g);
        }
    }
}
