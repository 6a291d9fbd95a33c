/*
 * Shows a modal dialog to correct the text of a message already sent, or to fix and resend one
 * that did not arrive. The OK button stays enabled only while the text is not blank (unless blank
 * is allowed) and, when not resending, differs from the original once both are normalized. Enter
 * without Shift clicks it. NewText gives the result with bare line feeds and trimmed.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace ChatCliente {
	/// <summary>Para corregir un mensaje ya enviado, o para reenviar uno que no llegó.</summary>
	internal class EditMessageForm : Form {
		public TextBox Body;
		public EditMessageForm(string text, bool resend, bool canBeEmpty) {
			Text = resend ? "Corregir y reenviar" : "Editar mensaje";
			Font = U.Base; StartPosition = FormStartPosition.CenterParent;
			MinimizeBox = false; ShowInTaskbar = false; ClientSize = new Size(U.P(460), U.P(250));
			MinimumSize = new Size(U.P(360), U.P(220)); Padding = new Padding(U.P(16));

			var warning = new Label { Dock = DockStyle.Top, Height = U.P(40), ForeColor = U.Muted, Font = U.Small, UseMnemonic = false,
				Text = resend ? "Este mensaje no llegó al cliente. Al guardar se intentará enviar de nuevo."
				: "El cliente verá el texto nuevo en su ventana de chat, marcado como «editado». Puede haber leído ya el anterior." };
			Body = new TextBox { Multiline = true, ScrollBars = ScrollBars.Vertical, AcceptsReturn = true,
				Font = new Font("Segoe UI", 10.5f), Dock = DockStyle.Fill, MaxLength = 4000 };
			var buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, FlowDirection = FlowDirection.RightToLeft,
				WrapContents = false, Height = U.P(46), Padding = new Padding(0, U.P(10), 0, 0) };
			var cancel = new Btn { Text = "Cancelar", DialogResult = DialogResult.Cancel, Size = new Size(U.P(100), U.P(32)) };
			var ok = new Btn { Text = resend ? "Reenviar" : "Guardar", DialogResult = DialogResult.OK, Size = new Size(U.P(110), U.P(32)) };
			var emoji = U.IconButton("\uE76E", "Emojis", null); emoji.AccessibleName = "Emojis"; Emoji.Attach(emoji, Body, null);
			buttons.Controls.Add(ok); buttons.Controls.Add(cancel); buttons.Controls.Add(emoji);

			// Turns any mix of \r\n and \n into \r\n, which the multiline TextBox needs to show
			// line breaks. For example, "a\nb\r\nc" becomes "a\r\nb\r\nc".
			Body.Text = text.Replace("\r\n", "\n").Replace("\n", "\r\n");
			// Both sides are normalized, so only real changes count. Editing "hola" into "hola
			// \r\n" leaves OK disabled. A resend enables it even when the text is unchanged.
			Action check = delegate { ok.Enabled = (canBeEmpty || Body.Text.Trim().Length > 0) && (resend || NewText != text.Replace("\r\n", "\n").Trim()); };
			Body.TextChanged += delegate { check(); };
			Body.KeyDown += delegate(object s, KeyEventArgs e) {
				// Shift+Enter still inserts a line break. Plain Enter is swallowed even while OK
				// is disabled.
				if (e.KeyCode == Keys.Return && !e.Shift) { e.SuppressKeyPress = true; if (ok.Enabled) ok.PerformClick(); }
			};
			// Sets the initial button state before any typing.
			check();

			// Fill is added first so that it gets the space left once the Top and Bottom controls
			// added after it are docked.
			Controls.Add(new Field(Body) { Dock = DockStyle.Fill });
			Controls.Add(buttons);
			Controls.Add(warning);
			CancelButton = cancel;
			// Puts the cursor after the existing text.
			Shown += delegate { Body.Focus(); Body.SelectionStart = Body.TextLength; };
		}
		/// <summary>El texto nuevo, con «\n» sueltos y sin espacios ni saltos de más a los lados.</summary>
		public string NewText { get { return Body.Text.Replace("\r\n", "\n").Trim(); } }
	}
}
