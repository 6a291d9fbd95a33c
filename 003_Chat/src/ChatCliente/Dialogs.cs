/*
 * Secondary windows of the desktop chat client, each built entirely in its constructor; none of
 * them talks to the server. RingForm and SignupForm stay alive and their owner refreshes them
 * through Ring and ShowItem, reaching the answer, snooze and decision actions through public
 * members it wires up. LoginForm and EmailForm expose their fields so the owner can read them
 * after showing the form. CodeDialog builds, shows and disposes a form in one call and returns
 * just the text.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Forms;

namespace ChatCliente
{
    // === Llamada entrante: aviso en la esquina de la pantalla, sin quitar el foco ===
    internal class RingForm : Form
    {
        /// <summary>
        /// Public and given no handler here, so the owner attaches what answering and snoozing do.
        /// </summary>
        public Button BAnswer = new Btn { Text = "📞  Contestar", Font = U.Bold, BackColor = U.Green, ForeColor = Color.White, Size = new Size(U.P(150), U.P(34)) };
        public LinkLabel LLater = new LinkLabel { Text = "Más tarde (2 min)", AutoSize = true, Font = U.Small, LinkColor = U.Ink2 };
        /// <summary>
        /// UseMnemonic is off so an ampersand in a caller's name is shown as typed instead of
        /// underlining the next letter.
        /// </summary>
        readonly Label who = new Label { Font = U.Title, ForeColor = U.Ink, AutoEllipsis = true, UseMnemonic = false };
        readonly Label what = new Label { Font = U.Small, ForeColor = U.Muted, AutoEllipsis = true, UseMnemonic = false };

        public RingForm()
        {
            Text = U.App; FormBorderStyle = FormBorderStyle.None; TopMost = true; ShowInTaskbar = false;
            StartPosition = FormStartPosition.Manual; BackColor = Color.White; Font = U.Base;
            ClientSize = new Size(U.P(320), U.P(130));
            who.SetBounds(U.P(16), U.P(12), U.P(290), U.P(26));
            what.SetBounds(U.P(16), U.P(40), U.P(290), U.P(20));
            BAnswer.Location = new Point(U.P(16), U.P(76));
            BAnswer.FlatAppearance.BorderColor = U.Green;
            LLater.Location = new Point(U.P(184), U.P(85));
            Controls.AddRange(new Control[] { who, what, BAnswer, LLater });
            // Draws the brand-colour frame inset by one pixel, so the 2-pixel pen stays inside the
            // borderless window.
            Paint += (s, e) => { using (var p = new Pen(U.Brand, 2)) e.Graphics.DrawRectangle(p, 1, 1, Width - 2, Height - 2); };
        }

        /// <summary>
        /// Lets Show display the toast without taking focus from the window the user is typing in.
        /// </summary>
        protected override bool ShowWithoutActivation { get { return true; } }

        // Muestra quién llama en la esquina inferior derecha del escritorio.
        public void Ring(string name, string detail)
        {
            who.Text = name; what.Text = detail;
            var area = Screen.PrimaryScreen.WorkingArea;
            // Placed at the bottom right of the primary screen's working area, so it sits above
            // the taskbar: with Right 1920, Bottom 1040, Width 320, Height 130 and a margin value
            // of 12 it lands at (1588, 898).
            Location = new Point(area.Right - Width - U.P(12), area.Bottom - Height - U.P(12));
            // Calling Ring while the toast is visible only updates its texts and position, so
            // repeated rings reuse the one window.
            if (!Visible) Show();
        }
    }

    // === Solicitudes de acceso de compañeros nuevos ===
    internal class SignupForm : Form
    {
        /// <summary>
        /// Called with the shown item and either "enable" or "reject"; the form neither hides nor
        /// moves to another request afterwards, which is left to the owner.
        /// </summary>
        public Action<Dictionary<string, object>, string> Decide;
        public Dictionary<string, object> Item;
        readonly Label head = new Label { Dock = DockStyle.Top, Height = U.P(30), Font = U.Bold, ForeColor = U.Ink };
        readonly Label info = new Label { Dock = DockStyle.Fill, ForeColor = U.Ink2, UseMnemonic = false };

        public SignupForm()
        {
            Text = "Solicitud de acceso"; Font = U.Base; TopMost = true; ShowInTaskbar = false;
            FormBorderStyle = FormBorderStyle.FixedDialog; MaximizeBox = false; MinimizeBox = false;
            StartPosition = FormStartPosition.CenterScreen; ClientSize = new Size(U.P(380), U.P(170)); Padding = new Padding(U.P(16));
            var enable = new Btn { Text = "✓ Habilitar", Size = new Size(U.P(120), U.P(32)), BackColor = U.Green, ForeColor = Color.White };
            var reject = new Btn { Text = "✕ Rechazar", Size = new Size(U.P(110), U.P(32)) };
            enable.Click += (s, e) => { if (Decide != null) Decide(Item, "enable"); };
            reject.Click += (s, e) => { if (Decide != null) Decide(Item, "reject"); };
            var bar = new FlowLayoutPanel { Dock = DockStyle.Bottom, Height = U.P(40), FlowDirection = FlowDirection.RightToLeft };
            bar.Controls.Add(enable); bar.Controls.Add(reject);
            // WinForms docks the last-added control first, so head and bar take their edges before
            // info fills what remains.
            Controls.Add(info); Controls.Add(bar); Controls.Add(head);
        }

        public void ShowItem(Dictionary<string, object> item, int count)
        {
            Item = item;
            // The shown request is always counted as the first: count 3 gives "(1 de 3)" and count
            // 1 adds nothing.
            head.Text = "Quiere entrar al chat" + (count > 1 ? " (1 de " + count + ")" : "");
            // An empty email or a zero created_at leaves out its line, so a request may show only
            // the name.
            info.Text = U.S(item, "name") + (U.S(item, "email") != "" ? "\n" + U.S(item, "email") : "")
                + (U.L(item, "created_at") != 0 ? "\nPedido " + U.Time(U.L(item, "created_at")) : "");
            if (!Visible) Show();
        }

        // Cerrar la ventana solo la oculta: la solicitud sigue pendiente.
        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            // Only UserClosing is cancelled, so a Close from code, application exit or Windows
            // shutdown still closes the form.
            if (e.CloseReason == CloseReason.UserClosing) { e.Cancel = true; Hide(); }
            base.OnFormClosing(e);
        }
    }

    // === Inicio de sesión ===
    internal class LoginForm : Form
    {
        /// <summary>
        /// With AutoSize off the label keeps its space reserved, so the button below does not move
        /// when the owner sets an error.
        /// </summary>
        public Label LErr = new Label { AutoSize = false, Size = new Size(U.P(300), U.P(36)), ForeColor = Color.FromArgb(198, 40, 40), UseMnemonic = false };
        public Button BOk = new Btn { Text = "Entrar", Size = new Size(U.P(300), U.P(36)), BackColor = U.Brand, ForeColor = U.BrandInk, Font = U.Bold };
        public TextBox TServer = new TextBox(), TEmail = new TextBox(), TPass = new TextBox { UseSystemPasswordChar = true };
        public CheckBox CRemember = new CheckBox { Text = "Recordarme en este equipo", AutoSize = true };
        public CheckBox CStartup = new CheckBox { Text = "Iniciar con Windows", AutoSize = true };

        public LoginForm(Config cfg)
        {
            Text = U.App + " · Iniciar sesión"; Font = U.Base; Icon = U.MakeIcon(false);
            FormBorderStyle = FormBorderStyle.FixedDialog; MaximizeBox = false; StartPosition = FormStartPosition.CenterScreen;
            ClientSize = new Size(U.P(340), U.P(440)); BackColor = Color.White;
            var pan = new FlowLayoutPanel { Dock = DockStyle.Fill, FlowDirection = FlowDirection.TopDown, WrapContents = false, Padding = new Padding(U.P(20)) };
            pan.Controls.Add(new PictureBox { Image = BrandIcon.Render(U.P(48), U.Brand), Size = new Size(U.P(300), U.P(56)), SizeMode = PictureBoxSizeMode.CenterImage });
            // Each field gets its caption above it and is wrapped in a Field of the same width
            // value as the other controls.
            foreach (var f in new[] { Tuple.Create("Servidor", TServer), Tuple.Create("Correo electrónico", TEmail), Tuple.Create("Contraseña", TPass) })
            {
                pan.Controls.Add(new Label { Text = f.Item1, AutoSize = true, ForeColor = U.Ink2, Margin = new Padding(0, U.P(6), 0, U.P(2)) });
                pan.Controls.Add(new Field(f.Item2, U.P(300)));
            }
            pan.Controls.Add(CRemember); pan.Controls.Add(CStartup);
            pan.Controls.Add(LErr); pan.Controls.Add(BOk);
            Controls.Add(pan);
            AcceptButton = BOk;
            // Server and email come from the saved config and the password is never prefilled; the
            // startup box reads Config.StartupEnabled rather than cfg.
            TServer.Text = cfg.Server; TEmail.Text = cfg.Email;
            CRemember.Checked = cfg.Remember; CStartup.Checked = Config.StartupEnabled;
            // Focus goes to the first empty box among server and email, otherwise to the password,
            // so a remembered server and email put the cursor straight in the password box. This
            // runs on Shown because a control cannot take focus before its form is visible.
            Shown += (s, e) => (TServer.Text == "" ? TServer : TEmail.Text == "" ? TEmail : TPass).Focus();
        }
    }

    // === Código de verificación que pide el servidor ===
    internal static class CodeDialog
    {
        // Devuelve el código escrito, o "" si se cancela.
        public static string Ask(IWin32Window owner, string prompt)
        {
            // The using block disposes the ad-hoc form and its controls, and the return expression
            // reads tb.Text before that happens.
            using (var f = new Form { Text = "Código de verificación", Font = U.Base, FormBorderStyle = FormBorderStyle.FixedDialog,
                MaximizeBox = false, MinimizeBox = false, ShowInTaskbar = false, StartPosition = FormStartPosition.CenterParent,
                ClientSize = new Size(U.P(340), U.P(150)) })
            {
                var tb = new TextBox { Font = U.Title, Width = U.P(140) };
                var ok = new Btn { Text = "Aceptar", DialogResult = DialogResult.OK, Size = new Size(U.P(100), U.P(32)) };
                var cancel = new Btn { Text = "Cancelar", DialogResult = DialogResult.Cancel, Size = new Size(U.P(100), U.P(32)) };
                var pan = new FlowLayoutPanel { Dock = DockStyle.Fill, FlowDirection = FlowDirection.TopDown, Padding = new Padding(U.P(14)) };
                // A null prompt gets the default text; the width cap with height 0 makes the
                // auto-sized label wrap and grow downward.
                pan.Controls.Add(new Label { Text = prompt ?? "Escribe el código que te hemos enviado por correo.", MaximumSize = new Size(U.P(310), 0), AutoSize = true, UseMnemonic = false });
                pan.Controls.Add(new Field(tb));
                var bar = new FlowLayoutPanel { AutoSize = true, FlowDirection = FlowDirection.LeftToRight };
                bar.Controls.Add(ok); bar.Controls.Add(cancel); pan.Controls.Add(bar);
                f.Controls.Add(pan);
                f.AcceptButton = ok; f.CancelButton = cancel;
                // The code is trimmed, so spaces around a pasted code are dropped; cancelling and
                // confirming an empty box both give an empty string.
                return f.ShowDialog(owner) == DialogResult.OK ? tb.Text.Trim() : "";
            }
        }
    }

    // === Enviar la conversación por correo ===
    internal class EmailForm : Form
    {
        /// <summary>
        /// Public so the owner can read the edited introduction; the braced placeholders are left
        /// as typed, and nothing here replaces them.
        /// </summary>
        public TextBox Intro = new TextBox { Multiline = true, ScrollBars = ScrollBars.Vertical, AcceptsReturn = true, Width = U.P(420), Height = U.P(130),
            Text = "Hola {nombre},\r\n\r\nTe enviamos la transcripción de tu conversación con {empresa} del {fecha}.\r\nLos enlaces a archivos adjuntos caducan en 7 días." };
        readonly TextBox to = new TextBox { Width = U.P(420) };

        public EmailForm(string email, string name, string extra)
        {
            Text = "Enviar la conversación por correo"; Font = U.Base; StartPosition = FormStartPosition.CenterParent;
            FormBorderStyle = FormBorderStyle.FixedDialog; MaximizeBox = false; MinimizeBox = false; ShowInTaskbar = false;
            ClientSize = new Size(U.P(470), U.P(360));
            var pan = new FlowLayoutPanel { Dock = DockStyle.Fill, FlowDirection = FlowDirection.TopDown, WrapContents = false, Padding = new Padding(U.P(18)) };
            // The extra part is added after a dot only when it is not empty: name N with extra E
            // gives "Conversación con N · E".
            pan.Controls.Add(new Label { Text = "Conversación con " + name + (extra != "" ? " · " + extra : ""), Font = U.Bold, AutoSize = true, UseMnemonic = false });
            pan.Controls.Add(new Label { Text = "Para (varios, separados por comas):", AutoSize = true, ForeColor = U.Ink2, Margin = new Padding(0, U.P(10), 0, U.P(2)) });
            pan.Controls.Add(new Field(to, U.P(430)));
            pan.Controls.Add(new Label { Text = "Introducción:", AutoSize = true, ForeColor = U.Ink2, Margin = new Padding(0, U.P(10), 0, U.P(2)) });
            pan.Controls.Add(new Field(Intro, U.P(430), U.P(140)));
            var ok = new Btn { Text = "✉ Enviar", DialogResult = DialogResult.OK, Size = new Size(U.P(110), U.P(32)), BackColor = U.Brand, ForeColor = U.BrandInk };
            var cancel = new Btn { Text = "Cancelar", DialogResult = DialogResult.Cancel, Size = new Size(U.P(100), U.P(32)) };
            var bar = new FlowLayoutPanel { FlowDirection = FlowDirection.RightToLeft, Size = new Size(U.P(430), U.P(44)) };
            bar.Controls.Add(ok); bar.Controls.Add(cancel); pan.Controls.Add(bar);
            Controls.Add(pan);
            AcceptButton = ok; CancelButton = cancel;
            to.Text = email;
        }

        public List<string> Recipients()
        {
            // Splitting "a; B,, A " on runs of commas, semicolons and whitespace gives a, B, A and
            // an empty piece at the end. Empties are dropped and the case-insensitive Distinct
            // keeps the first spelling, leaving a and B.
            return Regex.Split(to.Text, @"[,;\s]+").Where(x => x != "").Distinct(StringComparer.OrdinalIgnoreCase).ToList();
        }
    }
}
