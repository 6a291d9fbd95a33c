/*
 * Keeps the chat's members in a static list and shows each one as a coloured name label in the
 * form's user panel. A label is green and visible when the member is online, red and hidden when
 * offline. GetNewUser adds a member from a server JSON packet, and GetOnlineStatus passes a status
 * change to ChangeOnlineStatus. For administrators each label has a context menu: blocking asks
 * for a reason, removes the member locally and sends a ban packet, while the statistics item only
 * sends a request. Messages calls FindUserName to name authors.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Net.WebSockets;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Forms;
using Newtonsoft.Json;

namespace Chat
{
    public class Users
    {
        /// <summary>
        /// The key every lookup in this class matches on.
        /// </summary>
        int _id;
        /// <summary>
        /// Public and read again after the delay in ChangeOnlineStatus, so the latest status
        /// decides visibility.
        /// </summary>
        public bool OnlineStatus;
        public Label labelUser;
        public string Name { get; private set; }
        public static List<Users> All = new List<Users>();
        public Users(int id, string name, bool onlineStatus)
        {
            _id = id;
            Name = name;
            OnlineStatus = onlineStatus;

            // Must follow the assignments, since the label takes its text, colour and visibility
            // from Name and OnlineStatus.
            labelUser = _CreateLabel();
        }
        /// <summary>
        /// Adds only the label; adding the member to All is left to the caller.
        /// </summary>
        public static void AddUsersOnFLP(Users user) => Form1.userFLP.Controls.Add(user.labelUser);
        /// <summary>
        /// This is async void, so callers never wait for it. Going online shows the label at once.
        /// Going offline turns it red, then hides it after about one second unless the member is
        /// back online by then.
        /// </summary>
        public static async void ChangeOnlineStatus(int id, bool onlineStatus)
        {
            // The loop does not stop at a match, so every entry with that ID is updated, and the
            // await inside it delays the check of later entries.
            for (int i = 0; i < All.Count; i++)
            {
                if (All[i]._id == id)
                {
                    All[i].OnlineStatus = onlineStatus;
                    All[i].labelUser.ForeColor = (onlineStatus) ? Color.Green : Color.Red;
                    if (All[i].labelUser.ForeColor == Color.Green)
                    {
                        All[i].labelUser.Visible = true;
                    }
                    else
                    {
                        // The member is captured before the await, so after the delay the same
                        // object is read even if All has shifted.
                        var user = All[i];
                        await Task.Delay(1000);
                        // For example, offline at 0 s and back online at 0.5 s: the second call
                        // shows the label green, and the first wakes near 1 s, reads true and
                        // leaves it visible.
                        user.labelUser.Visible = user.OnlineStatus;
                    }
                }
            }
        }
        /// <summary>
        /// Returns the first match; an unknown ID gives "INDEFINITE" rather than null.
        /// </summary>
        public static string FindUserName(int id)
        {
            for (int i = 0; i < All.Count; i++)
                if (All[i]._id == id)
                    return All[i].Name;
            return "INDEFINITE";
        }
        Label _CreateLabel()
        {
            var label = new Label();

            label.Text = Name;
            label.Font = new Font("Unispace", 16, FontStyle.Bold);
            var color = (OnlineStatus) ? Color.Green : Color.Red;
            // Offline members start hidden and only appear when a status change marks them online.
            if (color == Color.Red) label.Visible = false;
            label.ForeColor = color;
            label.AutoSize = true;
            label.Margin = new Padding(55, 10, 10, 10);
            label.Anchor = AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Top | AnchorStyles.Bottom;

            if (CurrentUser.isAdmin)
            {
                var strip = new ContextMenuStrip();
                var ban = new ToolStripMenuItem("Заблокировать");
                ban.Click += _BanUserInMenu;
                strip.Items.Add(ban);
                var stat = new ToolStripMenuItem("Статистика");
                stat.Click += _StatisticUserInMenu;
                strip.Items.Add(stat);
                label.ContextMenuStrip = strip;
            }

            return label;
        }
        /// <summary>
        /// Nothing happens unless the dialog closes with OK.
        /// </summary>
        void _BanUserInMenu(object sender, EventArgs e)
        {
            var dialog = new BanDialog();
            var result = dialog.ShowDialog();
            if (result == DialogResult.OK)
            {
                // The member is removed locally before anything is sent; if it is already gone
                // from All, no ban packet goes out.
                var index = _FindIndexUser(_id);
                if(index != -1)
                {
                    All.RemoveAt(index);
                    Form1.userFLP.Controls.Remove(labelUser);
                }
                else
                    return;
                // Sends {"idUser": id, "reason": text, "_delete": true}; the send is not awaited.
                var packet = JsonConvert.SerializeObject(new { idUser = _id, reason = dialog.GetTextFromDialog(), _delete = true });
                CurrentUser.ClientWS.SendAsync(new ArraySegment<byte>(Encoding.UTF8.GetBytes(packet)), WebSocketMessageType.Text, true, System.Threading.CancellationToken.None);
            }
        }
        int _FindIndexUser(int ID)
        {
            for (int i = 0; i < All.Count; i++)
                if (All[i]._id == ID)
                    return i;
            return -1;
        }
        void _StatisticUserInMenu(object sender, EventArgs e)
        {
            // Sends {"idUser": id, "statistic": true}; nothing is shown locally here.
            var packet = JsonConvert.SerializeObject(new {  idUser = _id, statistic = true});
            CurrentUser.ClientWS.SendAsync(new ArraySegment<byte>(Encoding.UTF8.GetBytes(packet)), WebSocketMessageType.Text, true, System.Threading.CancellationToken.None);
        }
        public static void GetOnlineStatus(string data)
        {
            var res = JsonConvert.DeserializeObject<NewStatusOnlineDeserialize>(data);
            ChangeOnlineStatus(res.ID, res.OnlineStatus);
        }
        /// <summary>
        /// The new member is the last entry of All, so All[All.Count - 1] is the one whose label is
        /// added.
        /// </summary>
        public static void GetNewUser(string data)
        {
            var res = JsonConvert.DeserializeObject<NewUserDeserialize>(data);
            All.Add(new Users(res.ID, res.Name, res.OnlineStatus));
            AddUsersOnFLP(All[All.Count - 1]);
        }
    }
}
