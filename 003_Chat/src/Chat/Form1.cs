/*
 * Shows the chat window and runs its receive loop. On load it awaits packets from the socket in
 * CurrentUser and passes each to GetPacket, which hands it to Messages, Statistic or Users
 * according to the keys it holds. Sending uses the same socket, with the box text wrapped as a
 * Message packet. The loop ends when Receive returns null; any close reason from the server is
 * then shown and the form closes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Net.WebSockets;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Chat
{
    /// <summary>
    /// The chat window: messages on the left, members on the right, a text box and a send button
    /// below. It reads the socket until the server closes it and hands each packet on.
    /// </summary>
    public class Form1 : Form
    {
        /// <summary>
        /// Static, so these panels are reachable through the Form1 type without a form instance.
        /// </summary>
        public static FlowLayoutPanel messageFLP;
        public static FlowLayoutPanel userFLP;
        private Panel panel_send;
        private TextBox textBox_message;
        private Button button_send;
        private IContainer components = null;

        public Form1()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Runs on the UI thread, so every packet is handled there between awaits.
        /// </summary>
        private async void Form1_Load(object sender, EventArgs e)
        {
            string data;
            // Receive returns null once the server closes the socket or the connection breaks,
            // which ends the loop.
            while ((data = await CurrentUser.Receive()) != null)
                GetPacket(data);
            // The server names the reason when it closes the socket itself, as on a ban.
            if (!string.IsNullOrEmpty(CurrentUser.ClientWS.CloseStatusDescription))
                MessageBox.Show(CurrentUser.ClientWS.CloseStatusDescription, "Соединение закрыто");
            Close();
        }

        /// <summary>
        /// Tells the packets apart by their keys: idMessage is a deletion, Message a new message,
        /// statistic the answer to a statistic request, Name a member, OnlineStatus a status change.
        /// </summary>
        public static void GetPacket(string data)
        {
            var res = JObject.Parse(data);
            // The first matching key wins, so a packet holding both idMessage and Message is
            // handled as a deletion.
            if (res["idMessage"] != null)
                Messages.DeleteMessage(data);
            else if (res["Message"] != null)
                Messages.GetNewMessage(data);
            else if (res["statistic"] != null)
                new Statistic((int)res["count"], res["periods"].ToObject<List<Dictionary<string, string>>>()).Show();
            else if (res["Name"] != null)
                Users.GetNewUser(data);
            else if (res["OnlineStatus"] != null)
                Users.GetOnlineStatus(data);
        }

        private void button_send_Click(object sender, EventArgs e)
        {
            // Only an empty box is skipped; text made only of spaces is still sent.
            if (textBox_message.Text == "")
                return;
            var packet = JsonConvert.SerializeObject(new { Message = textBox_message.Text });
            // The packet goes out as one complete UTF-8 text frame, since endOfMessage is true.
            CurrentUser.ClientWS.SendAsync(new ArraySegment<byte>(Encoding.UTF8.GetBytes(packet)), WebSocketMessageType.Text, true, CancellationToken.None);
            textBox_message.Text = "";
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// AcceptButton makes Enter send, because the multiline box leaves Return to the form.
        /// </summary>
        private void InitializeComponent()
        {
            messageFLP = new FlowLayoutPanel();
            userFLP = new FlowLayoutPanel();
            panel_send = new Panel();
            textBox_message = new TextBox();
            button_send = new Button();
            panel_send.SuspendLayout();
            SuspendLayout();

            messageFLP.AutoScroll = true;
            messageFLP.BorderStyle = BorderStyle.FixedSingle;
            messageFLP.Dock = DockStyle.Fill;
            messageFLP.FlowDirection = FlowDirection.TopDown;
            messageFLP.Name = "messageFLP";
            messageFLP.WrapContents = false;

            userFLP.AutoScroll = true;
            userFLP.BorderStyle = BorderStyle.FixedSingle;
            userFLP.Dock = DockStyle.Right;
            userFLP.FlowDirection = FlowDirection.TopDown;
            userFLP.Name = "userFLP";
            userFLP.Size = new Size(220, 470);
            userFLP.WrapContents = false;

            textBox_message.Dock = DockStyle.Fill;
            textBox_message.Font = new Font("Arial", 12);
            textBox_message.Multiline = true;
            textBox_message.Name = "textBox_message";
            textBox_message.TabIndex = 0;

            button_send.Dock = DockStyle.Right;
            button_send.Name = "button_send";
            button_send.Size = new Size(140, 60);
            button_send.TabIndex = 1;
            button_send.Text = "Отправить";
            button_send.Click += button_send_Click;

            panel_send.Controls.Add(textBox_message);
            panel_send.Controls.Add(button_send);
            panel_send.Dock = DockStyle.Bottom;
            panel_send.Name = "panel_send";
            panel_send.Padding = new Padding(5);
            panel_send.Size = new Size(720, 70);

            AcceptButton = button_send;
            AutoScaleDimensions = new SizeF(8F, 16F);
            AutoScaleMode = AutoScaleMode.Font;
            ClientSize = new Size(720, 540);
            Controls.Add(messageFLP);
            Controls.Add(userFLP);
            Controls.Add(panel_send);
            Name = "Form1";
            StartPosition = FormStartPosition.CenterScreen;
            Text = "Чат";
            Load += Form1_Load;
            ResumeLayout(false);
            panel_send.ResumeLayout(false);
            PerformLayout();
        }
    }
}
