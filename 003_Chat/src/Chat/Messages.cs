/*
 * Keeps every chat message received from the server in a static list and shows each one as three
 * labels in the form's shared message panel: author, text and timestamp. Server packets arrive as
 * JSON strings. GetNewMessage deserializes a packet, looks up the author's name through Users,
 * appends the message to All, adds its labels and scrolls down. DeleteMessage finds an entry by
 * ID, removes and disposes its labels and drops it from All. For administrators the text label has
 * a context menu whose delete item only sends a request over the current user's WebSocket, and
 * removes nothing locally.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Net.WebSockets;
using System.Text;
using System.Timers;
using System.Windows.Forms;
using Newtonsoft.Json;

namespace Chat
{
    /// <summary>
    /// One instance per message; the static All list holds them in arrival order and is what the ID
    /// lookup searches.
    /// </summary>
    public class Messages
    {
        public int ID { get; private set; }
        public string OwnerName { get; private set; }
        public DateTime Date { get; private set; }
        public string Message { get; private set; }
        /// <summary>
        /// Always three controls, in the order name, text, date, which is also the order they are
        /// added to the panel.
        /// </summary>
        public Control[] Labels { get; private set; }
        /// <summary>
        /// This counts ScrollEnd calls across all messages and is never reset, so each scroll jumps
        /// further than the last; the panel stops it at the end.
        /// </summary>
        static int coeffAutoScroll = 0;

        public static List<Messages> All = new List<Messages>();
        /// <summary>
        /// The date string is parsed with DateTime.Parse under the current culture; an unparseable
        /// value throws here, so GetNewMessage fails before anything is added to All.
        /// </summary>
        public Messages(int ID, string ownerName, string date, string message)
        {
            this.ID = ID;
            OwnerName = ownerName;
            Date = DateTime.Parse(date);
            Message = message;

            Labels = new Control[3]
            {
                _CreateNameLable(ownerName),
                _CreateMessageLable(message),
                _CreateDateLable(DateTime.Parse(date))
            };
        }
        /// <summary>
        /// Adds only the labels, keeping their order; putting the message into All is left to the
        /// caller, as GetNewMessage does.
        /// </summary>
        public static void AddMessageOnFLP(Messages message) => Form1.messageFLP.Controls.AddRange(message.Labels);
        Label _CreateNameLable(string name)
        {
            var label = new Label();

            label.Text = name;
            label.Font = new Font("Unispace", 16, FontStyle.Bold);
            label.AutoSize = true;
            label.Margin = new Padding(10, 15, 10, 0);
            label.Anchor = AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Top | AnchorStyles.Bottom;

            return label;
        }
        Label _CreateMessageLable(string message)
        {
            var label = new Label();

            label.Text = message;
            label.Font = new Font("Arial", 12);
            label.AutoSize = true;
            label.Margin = new Padding(10, 0, 10, 0);
            label.Anchor = AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Top | AnchorStyles.Bottom;

            // The menu is attached only if the current user is an admin when the label is built;
            // labels built earlier keep what they had.
            if (CurrentUser.isAdmin)
            {
                var strip = new ContextMenuStrip();
                var remove = new ToolStripMenuItem("Удалить");
                remove.Click += _RemoveMessageInMenu;
                strip.Items.Add(remove);
                label.ContextMenuStrip = strip;
            }

            return label;
        }
        /// <summary>
        /// An unknown OwnerID gets the fallback name from Users.FindUserName. The message was just
        /// appended, so All[All.Count - 1] is it.
        /// </summary>
        public static void GetNewMessage(string data)
        {
                var res = JsonConvert.DeserializeObject<NewMessageDeserialize>(data);
                All.Add(new Messages(res.ID, Users.FindUserName(res.OwnerID), res.Date, res.Message));
                AddMessageOnFLP(All[All.Count - 1]);
                ScrollEnd();
        }
        public static void ScrollEnd()
        {
            coeffAutoScroll += 1;
            // The getter reports Y as a negative offset and the setter takes it positive. For example,
            // with a Y of -200, a height of 400 and a third call, the new Y is 200 + 400 * 3 = 1400.
            Form1.messageFLP.AutoScrollPosition = new Point(0, -Form1.messageFLP.AutoScrollPosition.Y + Form1.messageFLP.Height * coeffAutoScroll);
        }
        /// <summary>
        /// Works on this instance's ID; the lookup only checks that the message is still in All
        /// before a request is sent.
        /// </summary>
        void _RemoveMessageInMenu(object sender, EventArgs e)
        {
            MessageBox.Show(sender.ToString());
            var index = _FindIndexMessage(this.ID);
            if (index != -1)
            {
                // Sends {"IdMessage": id, "Delete": true}; the SendAsync task is not awaited, so
                // the handler returns at once.
                var packet = JsonConvert.SerializeObject(new { IdMessage = this.ID, Delete = true });
                CurrentUser.ClientWS.SendAsync(new ArraySegment<byte>(Encoding.UTF8.GetBytes(packet)), WebSocketMessageType.Text, true, System.Threading.CancellationToken.None);
            }
            else
            {
                MessageBox.Show("Сообщение уже удалено");
            }
        }
        /// <summary>
        /// Expects a JSON object with an "idMessage" field. An ID not in All returns at once, so a
        /// repeated delete packet changes nothing.
        /// </summary>
        public static void DeleteMessage(string data)
        {
            dynamic res = JsonConvert.DeserializeObject(data);
            int index = _FindIndexMessage(Convert.ToInt32(res["idMessage"]));
            if (index == -1)
                return;
            foreach (var item in All[index].Labels)
            {
                Form1.messageFLP.Controls.Remove(item);
                // Each text label of an admin has its own strip, so it is disposed with that
                // label.
                item.ContextMenuStrip?.Dispose();
                item.Dispose();
                item.Font.Dispose();
            }
            // The entry leaves All only after its labels are gone, so the index stays valid
            // throughout the loop.
            All.RemoveAt(index);
        }
        /// <summary>
        /// Linear search that returns the first matching index, or -1 when there is no match or All
        /// is empty.
        /// </summary>
        static int _FindIndexMessage(int IDMessage)
        {
            for (int i = 0; i < All.Count; i++)
                if (All[i].ID == IDMessage)
                    return i;
            return -1;
        }
        Label _CreateDateLable(DateTime date)
        {
            var label = new Label();

            // ToString uses the current culture's default date and time format.
            label.Text = date.ToString();
            label.Font = new Font("Arial", 8);
            label.AutoSize = true;
            label.Margin = new Padding(10, 0, 10, 15);
            label.Anchor = AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Top | AnchorStyles.Bottom;

            return label;
        }
    }
}
