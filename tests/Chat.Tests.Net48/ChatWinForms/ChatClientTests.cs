/*
 * Drives the Windows Forms client end to end against the chat server that the ChatServer base
 * provides. auth().SignIn logs in, then Form1 fills Users.All from the server, and OtherClient
 * sockets join as further members. Every test runs inside Ui.Run, and Ui.Until waits for a
 * condition, so pushes from the server reach the static lists and panels between steps.
 * Ui.OnDialog is set up before the menu click that opens a window, and its handler fills in or
 * closes that window.
 */
using System.Drawing;
using System.Linq;
using System.Net.WebSockets;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace Chat.Tests.ChatWinForms
{
    public class ChatClientTests : ChatServer
    {
        // Members in stubs/Servers/chat-users.json: 1 admin (admin), 2 ivan, 3 maria.
        static Form1 SignInAndOpen(string name, string password)
        {
            Users.All.Clear();
            Messages.All.Clear();
            // SignIn yields null on success, while a refusal yields the error text, as the first
            // test shows.
            Assert.Null(Ui.Wait(new auth().SignIn(name, password)));
            var form = new Form1();
            form.Show();
            // The form lists all three members of the members file whether they are online or not,
            // so a count of three means the member list has arrived.
            Ui.Until(() => Users.All.Count == 3);
            return form;
        }

        static Users Member(string name) => Users.All.First(u => u.Name == name);

        [Fact]
        public void SignInRefusesAWrongPasswordAndKnowsTheAdmin() => Ui.Run(() =>
        {
            Assert.Equal("Неверное имя или пароль", Ui.Wait(new auth().SignIn("admin", "wrong")));
            Assert.Null(Ui.Wait(new auth().SignIn("ivan", "ivan")));
            Assert.False(CurrentUser.isAdmin);
            Assert.Null(Ui.Wait(new auth().SignIn("admin", "admin")));
            Assert.True(CurrentUser.isAdmin);
        });

        [Fact]
        public void MembersShowOnlineInGreenAndHideWhenOffline() => Ui.Run(() =>
        {
            SignInAndOpen("ivan", "ivan");
            Assert.True(Member("ivan").labelUser.Visible);
            Assert.Equal(Color.Green, Member("ivan").labelUser.ForeColor);
            // An offline member's label exists but is hidden, while an online one is shown in
            // green.
            Assert.False(Member("maria").labelUser.Visible);

            var maria = new OtherClient("maria", "maria");
            Ui.Until(() => Member("maria").labelUser.Visible);
            Assert.Equal(Color.Green, Member("maria").labelUser.ForeColor);

            // Aborting the socket drops the member without a close handshake. The label first
            // turns red while still shown, and only later is hidden.
            maria.Socket.Abort();
            Ui.Until(() => Member("maria").labelUser.ForeColor == Color.Red);
            Assert.True(Member("maria").labelUser.Visible);
            Ui.Until(() => !Member("maria").labelUser.Visible);

            // Back within the second that hides an absent member: she stays shown.
            maria = new OtherClient("maria", "maria");
            Ui.Until(() => Member("maria").OnlineStatus);
            maria.Socket.Abort();
            Ui.Until(() => !Member("maria").OnlineStatus);
            new OtherClient("maria", "maria");
            Ui.Until(() => Member("maria").OnlineStatus);
            // 1.5 seconds is longer than the hiding delay, so a hide still pending from the
            // earlier disconnect would have run before this check.
            var later = System.DateTime.Now.AddSeconds(1.5);
            Ui.Until(() => System.DateTime.Now > later);
            Assert.True(Member("maria").labelUser.Visible);
        });

        [Fact]
        public void ASentMessageReachesBothWindowsWithNameAndDate() => Ui.Run(() =>
        {
            var form = SignInAndOpen("ivan", "ivan");
            var maria = new OtherClient("maria", "maria");
            ((TextBox)form.Controls.Find("textBox_message", true)[0]).Text = "привет";
            ((Button)form.Controls.Find("button_send", true)[0]).PerformClick();

            Ui.Until(() => Messages.All.Count == 1);
            Assert.Equal("ivan", Messages.All[0].OwnerName);
            // The message panel holds three controls per message, in this order: owner name, text,
            // and the Date as formatted by ToString in the current culture.
            Assert.Equal(new[] { "ivan", "привет", Messages.All[0].Date.ToString() }, Form1.messageFLP.Controls.Cast<Control>().Select(c => c.Text));
            // The other client receives the same message with OwnerID 2, the sender's id in the
            // members file.
            var packet = maria.Receive(p => p["Message"] != null);
            Assert.Equal(2, (int)packet["OwnerID"]);
            Assert.Equal("привет", (string)packet["Message"]);
        });

        [Fact]
        public void AnAdminDeletesAMessageForEveryone() => Ui.Run(() =>
        {
            SignInAndOpen("admin", "admin");
            var ivan = new OtherClient("ivan", "ivan");
            ivan.Send(new { Message = "спам" });
            Ui.Until(() => Messages.All.Count == 1);

            // The handler closes any modal window that the delete item shows. The message must
            // then be gone from the list and the panel, and the sender's socket receives the
            // idMessage packet.
            Ui.OnDialog(f => f.Modal, f => f.Close());
            Messages.All[0].Labels[1].ContextMenuStrip.Items[0].PerformClick();
            Ui.Until(() => Messages.All.Count == 0);
            Assert.Equal(0, Form1.messageFLP.Controls.Count);
            Assert.NotNull(ivan.Receive(p => p["idMessage"] != null));
        });

        [Fact]
        public void AnAdminBansAMemberWithAReason() => Ui.Run(() =>
        {
            SignInAndOpen("admin", "admin");
            var ivan = new OtherClient("ivan", "ivan");
            Ui.Until(() => Member("ivan").OnlineStatus);

            // The reason confirmed with OK becomes the close description on the banned member's
            // socket, and also the text that a later sign-in by that member returns.
            Ui.OnDialog(f => f is BanDialog, f =>
            {
                f.Controls["textBox_reason"].Text = "спам";
                f.DialogResult = DialogResult.OK;
            });
            var label = Member("ivan").labelUser;
            label.ContextMenuStrip.Items[0].PerformClick();
            // The label is removed from the user panel, not merely hidden.
            Assert.DoesNotContain(label, Form1.userFLP.Controls.Cast<Control>());
            // A predicate that never matches yields null here, and the socket then carries a
            // policy-violation close status.
            Assert.Null(ivan.Receive(p => false));
            Assert.Equal(WebSocketCloseStatus.PolicyViolation, ivan.Socket.CloseStatus);
            Assert.Equal("Заблокирован: спам", ivan.Socket.CloseStatusDescription);
            Assert.Equal("Заблокирован: спам", Ui.Wait(new auth().SignIn("ivan", "ivan")));
        });

        [Fact]
        public void AnAdminOpensAMembersStatistic() => Ui.Run(() =>
        {
            SignInAndOpen("admin", "admin");
            var ivan = new OtherClient("ivan", "ivan");
            ivan.Send(new { Message = "раз" });
            ivan.Send(new { Message = "два" });
            Ui.Until(() => Messages.All.Count == 2);

            string count = null;
            string[] start = null, end = null;
            int meanwhile = 0;
            // The handler runs while the statistic window is open, so it copies the values it
            // reads into locals that are checked after the window closes.
            Ui.OnDialog(f => f is Statistic, f =>
            {
                count = f.Controls["label_count_message"].Text;
                var grid = (DataGridView)f.Controls["dataGridView_sessions"];
                start = grid.Rows.Cast<DataGridViewRow>().Where(r => !r.IsNewRow).Select(r => (string)r.Cells["Start"].Value).ToArray();
                end = grid.Rows.Cast<DataGridViewRow>().Where(r => !r.IsNewRow).Select(r => (string)r.Cells["End"].Value).ToArray();
                // The chat goes on while the window is open.
                ivan.Send(new { Message = "три" });
                try { Ui.Until(() => Messages.All.Count == 3); } catch (System.TimeoutException) { }
                meanwhile = Messages.All.Count;
                f.Close();
            });
            Member("ivan").labelUser.ContextMenuStrip.Items[1].PerformClick();
            Ui.Until(() => count != null);
            Assert.Equal("Общее количество сообщений: 2", count);
            Assert.Single(start);
            // There is one session row, and its End is empty because the member's current
            // connection has not ended.
            Assert.Equal(new[] { "" }, end);
            Assert.Equal(3, meanwhile);
        });
    }
}
