/*
 * Checks how Form1 turns incoming JSON packets into the static Users.All and Messages.All lists
 * and their labels, with no server involved. Each test clears both lists, builds a fresh Form1 on
 * the Ui thread and feeds packets to the static GetPacket. A user packet carries ID, Name and
 * OnlineStatus, a message packet carries ID, OwnerID, Date and text, and a packet with idMessage
 * and Delete removes a message.
 */
using System.Linq;
using Xunit;

namespace Chat.Tests.ChatWinForms
{
    public class ChatClientRuleTests
    {
        // Windows Forms objects live on the one thread Ui runs the tests on.
        static void Fresh(System.Action body) => Ui.Run(() =>
        {
            // Both lists are static and shared by every test, so they are emptied before the form
            // is built.
            Users.All.Clear();
            Messages.All.Clear();
            new Form1();
            body();
        });

        static string Message(int id, int owner) => "{\"ID\":" + id + ",\"OwnerID\":" + owner + ",\"Date\":\"2026-01-02 03:04:05\",\"Message\":\"текст\"}";

        [Fact]
        public void AnUnknownSenderShowsAsIndefinite() => Fresh(() =>
        {
            Form1.GetPacket("{\"ID\":1,\"Name\":\"ivan\",\"OnlineStatus\":true}");
            Form1.GetPacket(Message(1, 1));
            // No user packet has ID 9, so this message's owner name falls back to INDEFINITE.
            Form1.GetPacket(Message(2, 9));
            Assert.Equal(new[] { "ivan", "INDEFINITE" }, Messages.All.Select(m => m.OwnerName));
        });

        [Fact]
        public void ARepeatedDeleteChangesNothing() => Fresh(() =>
        {
            Form1.GetPacket(Message(1, 1));
            Form1.GetPacket(Message(2, 1));
            Form1.GetPacket("{\"idMessage\":1,\"Delete\":true}");
            // The second delete finds no message with ID 1. The remaining message, and its labels
            // as the only controls in the message panel, stay as they were.
            Form1.GetPacket("{\"idMessage\":1,\"Delete\":true}");
            Assert.Equal(2, Messages.All.Single().ID);
            Assert.Equal(Messages.All[0].Labels, Form1.messageFLP.Controls.Cast<object>());
        });

        [Fact]
        public void AdminMenusExistOnlyForAnAdmin() => Fresh(() =>
        {
            // isAdmin is read as each packet is handled, so labels created while it was false keep
            // no context menu after it turns true.
            CurrentUser.isAdmin = false;
            Form1.GetPacket("{\"ID\":1,\"Name\":\"ivan\",\"OnlineStatus\":true}");
            Form1.GetPacket(Message(1, 1));
            CurrentUser.isAdmin = true;
            Form1.GetPacket("{\"ID\":2,\"Name\":\"maria\",\"OnlineStatus\":true}");
            Form1.GetPacket(Message(2, 2));

            Assert.Null(Users.All[0].labelUser.ContextMenuStrip);
            Assert.All(Messages.All[0].Labels, l => Assert.Null(l.ContextMenuStrip));
            Assert.Equal(new[] { "Заблокировать", "Статистика" }, Users.All[1].labelUser.ContextMenuStrip.Items.Cast<System.Windows.Forms.ToolStripItem>().Select(i => i.Text));
            Assert.Equal("Удалить", Messages.All[1].Labels[1].ContextMenuStrip.Items[0].Text);
        });
    }
}
