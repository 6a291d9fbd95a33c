/*
 * Signs a member in over a WebSocket and leaves the open connection in CurrentUser.ClientWS for
 * the rest of the client. The button handler disables the sign-in button, awaits SignIn and
 * re-enables the button. It then either closes the dialog with OK or shows the returned text in
 * the red label. SignIn connects, sends the name and password as one JSON text frame and reads one
 * reply through CurrentUser.Receive; on success it stores the admin flag in CurrentUser.isAdmin.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Net.WebSockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using Newtonsoft.Json;

namespace Chat
{
    /// <summary>
    /// The sign-in dialog. It connects CurrentUser.ClientWS to the server and closes with OK once
    /// the server accepts the name and password; a refusal is shown in the dialog.
    /// </summary>
    public class auth : Form
    {
        private Label label_name;
        private TextBox textBox_name;
        private Label label_password;
        private TextBox textBox_password;
        private Label label_error;
        private Button button_ok;
        private Button button_cancel;
        private IContainer components = null;

        public auth()
        {
            InitializeComponent();
        }

        private async void button_ok_Click(object sender, EventArgs e)
        {
            button_ok.Enabled = false;
            label_error.Text = "";
            var error = await SignIn(textBox_name.Text, textBox_password.Text);
            button_ok.Enabled = true;
            // Enter also reaches this handler, because the sign-in button is the AcceptButton but
            // has no DialogResult, so the dialog stays open until the server has answered.
            if (error == null)
                DialogResult = DialogResult.OK;
            else
                label_error.Text = error;
        }

        /// <summary>
        /// Returns null when the server signs the member in, otherwise the text to show.
        /// </summary>
        public async Task<string> SignIn(string name, string password)
        {
            // Each attempt replaces the shared socket, so a retry starts on a new connection.
            CurrentUser.ClientWS = new ClientWebSocket();
            try
            {
                await CurrentUser.ClientWS.ConnectAsync(new Uri(Properties.Settings.Default.ServerUri), CancellationToken.None);
            }
            catch (WebSocketException)
            {
                return "Сервер недоступен";
            }
            var packet = JsonConvert.SerializeObject(new { name = name, password = password });
            await CurrentUser.ClientWS.SendAsync(new ArraySegment<byte>(Encoding.UTF8.GetBytes(packet)), WebSocketMessageType.Text, true, CancellationToken.None);
            var data = await CurrentUser.Receive();
            if (data == null)
                return "Сервер недоступен";
            // The reply must carry an auth flag, plus a reason when the sign-in is refused or an
            // isAdmin flag when it is accepted.
            dynamic res = JsonConvert.DeserializeObject(data);
            if (!(bool)res["auth"])
                return (string)res["reason"];
            CurrentUser.isAdmin = (bool)res["isAdmin"];
            return null;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            label_name = new Label();
            textBox_name = new TextBox();
            label_password = new Label();
            textBox_password = new TextBox();
            label_error = new Label();
            button_ok = new Button();
            button_cancel = new Button();
            SuspendLayout();

            label_name.AutoSize = true;
            label_name.Location = new Point(20, 20);
            label_name.Name = "label_name";
            label_name.Text = "Имя";

            textBox_name.Location = new Point(110, 17);
            textBox_name.Name = "textBox_name";
            textBox_name.Size = new Size(220, 22);
            textBox_name.TabIndex = 0;

            label_password.AutoSize = true;
            label_password.Location = new Point(20, 55);
            label_password.Name = "label_password";
            label_password.Text = "Пароль";

            textBox_password.Location = new Point(110, 52);
            textBox_password.Name = "textBox_password";
            textBox_password.Size = new Size(220, 22);
            textBox_password.TabIndex = 1;
            textBox_password.UseSystemPasswordChar = true;

            label_error.ForeColor = Color.Red;
            label_error.Location = new Point(20, 85);
            label_error.Name = "label_error";
            label_error.Size = new Size(310, 22);

            button_ok.Location = new Point(110, 115);
            button_ok.Name = "button_ok";
            button_ok.Size = new Size(105, 30);
            button_ok.TabIndex = 2;
            button_ok.Text = "Войти";
            button_ok.Click += button_ok_Click;

            button_cancel.DialogResult = DialogResult.Cancel;
            button_cancel.Location = new Point(225, 115);
            button_cancel.Name = "button_cancel";
            button_cancel.Size = new Size(105, 30);
            button_cancel.TabIndex = 3;
            button_cancel.Text = "Отмена";

            AcceptButton = button_ok;
            CancelButton = button_cancel;
            AutoScaleDimensions = new SizeF(8F, 16F);
            AutoScaleMode = AutoScaleMode.Font;
            ClientSize = new Size(350, 165);
            Controls.Add(label_name);
            Controls.Add(textBox_name);
            Controls.Add(label_password);
            Controls.Add(textBox_password);
            Controls.Add(label_error);
            Controls.Add(button_ok);
            Controls.Add(button_cancel);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "auth";
            StartPosition = FormStartPosition.CenterScreen;
            Text = "Вход";
            ResumeLayout(false);
            PerformLayout();
        }
    }
}
