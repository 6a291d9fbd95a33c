/*
 * Turns message dictionaries into rows of the chat thread and keeps those rows, the local caches
 * and the conversation list in step after a send, edit or delete. MakeRow builds each bubble and
 * stores the message dictionary in the bubble's Tag and "msg"+id in the row's Name. BuildMsgMenu
 * later reads that Tag to offer copy, edit and delete, and ReplaceRow uses that Name to swap a
 * changed row in place. AfterChange and AfterSend take the server's conversation and message and
 * update convs, thread and msgs before re-rendering. The rest checks WhatsApp's 24-hour reply
 * window, inserts templates and forwards list, header and compose events to the form's actions.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace ChatCliente {
    internal partial class MainForm : Form {
        // ----------------------------------------------------------------- mensajes
        // Construye una fila del hilo.
        Control MakeRow(Dictionary<string, object> m) {
            // The direction picks the row alignment kept in the row's Tag: "system" and "sep" are
            // centred, "in" goes left, and every other value, such as "out" or "bot", goes right.
            string dir = U.S(m, "direction");
            Row row = new Row { Width = RowWidth, Height = 30, Margin = new Padding(0),
                Tag = (dir == "system" || dir == "sep") ? "center" : dir == "in" ? "left" : "right" };

            FlowLayoutPanel bubble = new FlowLayoutPanel { FlowDirection = FlowDirection.TopDown, WrapContents = false,
                AutoSize = true, AutoSizeMode = AutoSizeMode.GrowAndShrink, Padding = new Padding(9, 6, 9, 5) };
            // Text labels are capped at 62% of the row width so long text wraps. For example,
            // RowWidth 500 gives 310 px; MaximumSize height 0 leaves the height unlimited.
            int maxText = (int)(RowWidth * 0.62);
            Func<string, Font, Color, Label> add = (t, f, col) =>
                new EmojiLabel { Text = t, Font = f, ForeColor = col, AutoSize = true, MaximumSize = new Size(maxText, 0),
                    Margin = new Padding(0, 1, 0, 1), UseMnemonic = false };

            // A separator is a small blue pill holding only the body text, with no menu, Tag or
            // Name.
            if (dir == "sep") {
                bubble.BackColor = U.BlueL; bubble.Padding = new Padding(12, 3, 12, 3);
                bubble.Controls.Add(add(U.S(m, "body"), U.SmallBold, U.BlueD));
            } else if (dir == "system") {
                bubble.BackColor = Color.FromArgb(234, 232, 225); bubble.Padding = new Padding(10, 3, 10, 3);
                // A system line shows its body followed by the creation time on one grey pill.
                bubble.Controls.Add(add(U.S(m, "body") + "  ·  " + U.Time(U.L(m, "created_at")), U.Small, U.Ink2));
            } else {
                // "in" bubbles are white, "bot" uses Line2 and anything else uses BrandL; a
                // deleted message then overrides this with Line2.
                bubble.BackColor = dir == "in" ? Color.White : dir == "bot" ? U.Line2 : U.BrandL;
                bool wasDel = U.L(m, "deleted") != 0;
                if (wasDel) bubble.BackColor = U.Line2;
                // BuildMsgMenu finds this dictionary by walking up from the right-clicked control,
                // so only real message bubbles get a working menu.
                bubble.Tag = m;
                bubble.ContextMenuStrip = msgMenu;
                // ReplaceRow looks rows up by this Name, so only message rows, not separators or
                // system lines, can be replaced in place.
                row.Name = "msg" + U.L(m, "id");
                if (dir == "out") bubble.Controls.Add(add(AgentName(U.L(m, "agent_id")), U.SmallBold, U.BrandD));
                if (dir == "bot") bubble.Controls.Add(add("Mensaje automático", U.Small, U.Muted));
                var url = U.S(m, "media_url"); var mt = U.S(m, "media_type");
                if (url != "") {
                    if (mt == "image") {
                        var pic = new PictureBox { SizeMode = PictureBoxSizeMode.Zoom, Size = new Size(220, 160), Cursor = Cursors.Hand, Margin = new Padding(0, 2, 0, 2) };
                        // The 220x160 box is a placeholder; once loaded the image is shrunk to fit
                        // 260x220 and never enlarged. For example, 1040x440 gives z = min(1, 0.25,
                        // 0.5) = 0.25, which becomes 260x110.
                        pic.LoadCompleted += (s, e) => { if (e.Error != null || pic.Image == null) return; double z = Math.Min(1, Math.Min(260d / pic.Image.Width, 220d / pic.Image.Height)); pic.Size = new Size((int)(pic.Image.Width * z), (int)(pic.Image.Height * z)); };
                        pic.MouseClick += (s, e) => { if (e.Button == MouseButtons.Left) U.OpenUrl(url); };
                        // An exception when starting the load is swallowed, and the picture box is
                        // still added.
                        try { pic.LoadAsync(url); } catch { }
                        bubble.Controls.Add(pic);
                    } else {
                        // The link text depends on the media type; any other type is treated as a
                        // document and falls back to "Abrir documento" when media_name is empty.
                        var ll = new LinkLabel { Text = mt == "audio" ? "▶  Escuchar audio" : mt == "video" ? "▶  Ver vídeo" : "📄  " + (U.S(m, "media_name") != "" ? U.S(m, "media_name") : "Abrir documento"),
                            AutoSize = true, Font = U.Bold, Margin = new Padding(0, 3, 0, 3), UseMnemonic = false };
                        // Right clicks are ignored so that opening the context menu does not also
                        // open the URL.
                        ll.LinkClicked += (s, e) => { if (e.Button != MouseButtons.Right) U.OpenUrl(url); };
                        bubble.Controls.Add(ll);
                    }
                }
                string body = U.S(m, "body"), tr = U.S(m, "translated"), lang = U.S(m, "lang");
                if (wasDel) bubble.Controls.Add(add("Mensaje borrado", U.Base, U.Muted));
                else if (dir == "in" && tr != "") {
                    bubble.Controls.Add(add(tr, U.Base, Color.Black));
                    bubble.Controls.Add(add("Original (" + U.LangName(lang) + "): " + body, U.Small, Color.Gray));
                } else {
                    if (body != "") bubble.Controls.Add(add(body, U.Base, Color.Black));
                    // For outgoing messages the body is what the agent wrote, and tr is the
                    // version actually sent in the other language.
                    if (dir == "out" && tr != "") bubble.Controls.Add(add("Enviado en " + U.LangName(lang) + ": " + tr, U.Small, Color.Gray));
                }
                // The "error" send status adds a red line with the server's delivery error.
                if (U.S(m, "send_status") == "error")
                    bubble.Controls.Add(add("⚠ No entregado: " + U.S(m, "send_error"), U.Small, Color.FromArgb(198, 40, 40)));
                // An empty copyText means no "Copiar" link is added.
                var copyText = wasDel ? "" : CopyText(m);
                FlowLayoutPanel meta = new FlowLayoutPanel { FlowDirection = FlowDirection.LeftToRight, AutoSize = true, WrapContents = false, Margin = new Padding(0, 2, 0, 0) };
                // "editado" is prefixed only when changed_at is non-zero and the message is not
                // deleted.
                meta.Controls.Add(new Label { Text = (U.L(m, "changed_at") != 0 && !wasDel ? "editado · " : "") + U.Time(U.L(m, "created_at")), Font = U.Small, ForeColor = Color.Gray, AutoSize = true, Margin = new Padding(0, 1, 8, 0) });
                if (copyText != "") {
                    LinkLabel copy = new LinkLabel { Text = "Copiar", Font = U.Small, AutoSize = true, LinkColor = Color.FromArgb(90, 100, 120), ActiveLinkColor = U.Brand, LinkBehavior = LinkBehavior.HoverUnderline, Margin = new Padding(0, 1, 0, 0), UseMnemonic = false };
                    tips.SetToolTip(copy, "Copiar este mensaje al portapapeles");
                    copy.LinkClicked += (s, e) => {
                        if (e.Button == MouseButtons.Right) return;
                        try { Clipboard.SetText(copyText); copy.Text = "✓ Copiado"; } catch { copy.Text = "No se pudo copiar"; }
                        // A one-shot 1.5 s timer restores the label and disposes itself. The
                        // IsDisposed check covers a row that ReplaceRow has discarded in the
                        // meantime.
                        Timer t = new Timer { Interval = 1500 }; t.Tick += (s2, e2) => { t.Stop(); t.Dispose(); if (!copy.IsDisposed) copy.Text = "Copiar"; }; t.Start();
                    };
                    meta.Controls.Add(copy);
                }
                bubble.Controls.Add(meta);
            }
            row.Controls.Add(bubble);
            // Each size change re-lays out the row and rounds the bubble: centred pills use half
            // their height as radius, and other bubbles use a scaled 10.
            bubble.SizeChanged += (s, e) => { LayoutRow(row); RoundBubble(bubble, (dir == "system" || dir == "sep") ? bubble.Height / 2 : U.P(10)); };
            return row;
        }

        // Texto de una burbuja: lo que se muestra (original y traducción) o el enlace de un adjunto.
        static string CopyText(Dictionary<string, object> m) {
            string body = U.S(m, "body"), tr = U.S(m, "translated");
            // An incoming translated message copies as the translation, a new line, then
            // "(language name) original".
            if (U.S(m, "direction") == "in" && tr != "") return tr + Environment.NewLine + "(" + U.LangName(U.S(m, "lang")) + ") " + body;
            // With no body the media URL is copied; if both are empty the result is "", which
            // suppresses every copy option.
            return body == "" ? U.S(m, "media_url") : body;
        }

        // Monta el menú contextual del mensaje, según sea mío y el canal lo permita.
        bool BuildMsgMenu() {
            Dictionary<string, object> m = null;
            // The walk stops at the first ancestor whose Tag is a dictionary; row Tags are
            // strings, so they are skipped.
            for (Control c = msgMenu.SourceControl; c != null && m == null; c = c.Parent)
                m = c.Tag as Dictionary<string, object>;
            msgMenu.Items.Clear();
            // The menu is left empty and false is returned for anything that is not a message, or
            // for a deleted message.
            if (m == null || U.L(m, "deleted") != 0) return false;
            string copyText = CopyText(m);
            if (copyText != "")
                msgMenu.Items.Add("Copiar", null, (s, e) => { try { Clipboard.SetText(copyText); } catch { } });
            if (U.S(m, "direction") == "out") {
                var conv = ConvOf(U.L(m, "conversation_id"));
                string channel = conv != null ? U.S(conv, "channel") : "";
                bool mine = U.L(m, "agent_id") == U.L(me, "id");
                bool undelivered = U.S(m, "send_status") == "error";
                // Un correo que no llegó sigue siendo corregible: "Corregir y reenviar".
                bool canChange = channel == "web" || undelivered;
                var edit = new ToolStripMenuItem(channel != "web" && undelivered ? "Corregir y reenviar…" : "Editar…") {
                    Enabled = canChange && mine };
                edit.Click += (s, e) => EditMessage(m, channel != "web");
                // Deleting is allowed to the author or to a role with the "delete" permission,
                // always within canChange.
                var del = new ToolStripMenuItem("Borrar") { Enabled = canChange && (mine || Can("delete")),
                    ForeColor = Color.FromArgb(163, 45, 45) };
                del.Click += (s, e) => DeleteMessage(m, channel != "web");
                // The separator is added only when "Copiar" is already above it.
                if (msgMenu.Items.Count > 0) msgMenu.Items.Add(new ToolStripSeparator());
                msgMenu.Items.Add(edit);
                msgMenu.Items.Add(del);
                // A disabled item explains why edit is unavailable; when deletion is still
                // possible through the permission, the reason shown is the authorship one.
                string why = !canChange ? U.Channel(channel) + " no permite cambiar mensajes ya enviados"
                           : !mine ? "Solo su autor puede editarlo" : "";
                if (why != "") msgMenu.Items.Add(new ToolStripMenuItem(why) { Enabled = false, Font = U.Small });
            }
            return msgMenu.Items.Count > 0;
        }

        /// <summary>
        /// Every other server message is shown as it came.
        /// </summary>
        void ChangeError(ApiException ex) {
            // Sobre el servidor anterior (sin editar ni borrar) lo que llega es "Ruta no encontrada":
            // mejor decirlo en claro que arrastrar el mensaje sin traducir.
            MessageBox.Show(this, ex.Message == "Ruta no encontrada"
                ? "El servidor todavía no permite editar ni borrar mensajes: hay que actualizarlo." : ex.Message,
                U.App, MessageBoxButtons.OK, MessageBoxIcon.Warning);
        }

        // El servidor devuelve el mensaje cambiado y la conversación al día: se sustituye en local, sin recargar.
        void AfterChange(Dictionary<string, object> r) {
            var conv = r["conversation"] as Dictionary<string, object>;
            var msg = r["message"] as Dictionary<string, object>;
            // conv or msg being absent from the response is not checked here.
            long cid = U.L(conv, "id"), mid = U.L(msg, "id");
            // convs and thread are only updated when they already hold the conversation, so no new
            // entries appear.
            if (convs.ContainsKey(cid)) convs[cid] = conv;
            if (thread.ContainsKey(cid)) thread[cid] = conv;
            List<Dictionary<string, object>> list;
            if (msgs.TryGetValue(cid, out list)) {
                int i = list.FindIndex(x => U.L(x, "id") == mid);
                // The cached message is replaced by id; if it is not cached, only the visible row
                // is touched.
                if (i >= 0) list[i] = msg;
            }
            ReplaceRow(msg);
            BuildPeople();
            RenderList();
            if (U.S(msg, "send_status") == "error")
                MessageBox.Show(this, "No se pudo entregar:\n" + U.S(msg, "send_error"), U.App, MessageBoxButtons.OK, MessageBoxIcon.Warning);
        }

        void ReplaceRow(Dictionary<string, object> m) {
            string key = "msg" + U.L(m, "id");
            // If the row is not currently in the thread panel, nothing is rebuilt.
            Control old = flow.Controls.Cast<Control>().FirstOrDefault(x => x.Name == key);
            if (old == null) return;
            int at = flow.Controls.GetChildIndex(old);
            flow.SuspendLayout();
            // The new row is built and moved to the old index before the old one is disposed, so
            // the thread keeps its order and scroll content during the single suspended layout.
            Control row = MakeRow(m);
            flow.Controls.Remove(old);
            flow.Controls.Add(row);
            flow.Controls.SetChildIndex(row, at);
            LayoutRow(row);
            flow.ResumeLayout();
            old.Dispose();
        }

        void AfterSend(Dictionary<string, object> r) {
            var conv = r["conversation"] as Dictionary<string, object>;
            var m = r["message"] as Dictionary<string, object>;
            long id = U.L(conv, "id");
            convs[id] = conv;
            List<Dictionary<string, object>> list;
            // The message is appended only if the conversation's messages are loaded and no
            // message with the same id is already there, which avoids duplicates.
            if (msgs.TryGetValue(id, out list) && !list.Any(x => U.L(x, "id") == U.L(m, "id"))) list.Add(m);
            // Sending clears this conversation from the ringing set.
            ringing.Remove(id); UpdateRinging();
            if (U.S(m, "send_status") == "error")
                MessageBox.Show(this, "El mensaje se guardó pero no se pudo entregar:\n" + U.S(m, "send_error"),
                    U.App, MessageBoxButtons.OK, MessageBoxIcon.Warning);
            BuildPeople();
            // The chat is re-rendered and scrolled to the end only when the conversation is among
            // the active ids.
            if (ActiveIds().Contains(id)) { RenderChat(false); flow.ScrollToEnd(); }
            RenderList();
        }

        /// <summary>
        /// Only WhatsApp conversations can have a closed window; null or other channels return
        /// false.
        /// </summary>
        bool WindowClosed(Dictionary<string, object> c) {
            if (c == null || U.S(c, "channel") != "whatsapp") return false;
            // An open window still counts as closed once 86,400,000 ms (24 h) have passed since
            // last_customer_at, using the skew-adjusted clock. For example, a last message at T
            // and a current time of T + 86,400,000 gives closed.
            if (U.B(c, "window_open"))
                return DateTimeOffset.UtcNow.ToUnixTimeMilliseconds() + clockSkew - U.L(c, "last_customer_at") >= 86400000;
            return true;
        }

        void AskEmail(long id, string text) {
            string msg = "Han pasado más de 24 horas desde el último mensaje del cliente y WhatsApp no permite contestarle por el chat.\n\n" +
                "Usa el envío por correo.";
            // Without the "email" permission the agent is only told to ask a colleague.
            if (!Can("email")) {
                MessageBox.Show(this, msg + "\nTu rol no puede enviar correos desde el programa: pídeselo a un compañero.",
                    "Contesta por correo", MessageBoxButtons.OK, MessageBoxIcon.Information); return;
            }
            // For a conversation that is not the active one, the dialog only informs, because
            // DoEmail works on the open chat.
            if (id != activeId) { MessageBox.Show(this, msg, "Contesta por correo", MessageBoxButtons.OK, MessageBoxIcon.Information); return; }
            msg += text != "" ? "\n¿Abrirlo ahora con lo que has escrito?" : "\n¿Abrirlo ahora?";
            if (MessageBox.Show(this, msg, "Contesta por correo", MessageBoxButtons.YesNo, MessageBoxIcon.Information) == DialogResult.Yes)
                DoEmail(text);
        }

        // plantillas --------------------------------------------
        void InsertTemplate(string text) {
            // If the active conversation is not cached, conv stays null and the name placeholders
            // become empty.
            Dictionary<string, object> conv; convs.TryGetValue(activeId, out conv);
            string name = conv != null ? PersonField(conv, ActiveIds(), "name") : "";
            text = text.Replace("{nombre}", name).Replace("{name}", name).Replace("{agente}", U.S(me, "name"));
            // The text replaces the selection at the caret, and the caret is then placed right
            // after the inserted text.
            int start = input.SelectionStart;
            input.SelectedText = text;
            input.SelectionStart = start + text.Length;
            input.Focus();
        }

        void ManageTemplates() {
            using (TemplatesForm f = new TemplatesForm(api, templates)) {
                f.ShowDialog(this);
                // The dialog result is not checked, so the form's Items always become the new
                // template list.
                templates = f.Items;
            }
        }

        /// <summary>
        /// Several controls share each action through separate handlers with identical bodies.
        /// </summary>
        void ResolvedClick1(object s, EventArgs e) { DoResolve(); }
        void ResolvedClick2(object s, EventArgs e) { DoResolve(); }

        void EmailClick1(object s, EventArgs e) { DoEmail(""); }
        void EmailClick2(object s, EventArgs e) { DoEmail(""); }

        void DeleteClick1(object s, EventArgs e) { DoDelete(activeId); }
        void DeleteClick2(object s, EventArgs e) { DoDelete(activeId); }

        void ListMeasureItem(object s, MeasureItemEventArgs e) {
            // Header rows are a scaled 28 px tall; conversation rows and out-of-range indexes get
            // 58 px.
            e.ItemHeight = e.Index >= 0 && e.Index < list.Items.Count && list.Items[e.Index] is HeaderItem ? U.P(28) : U.P(58);
        }
        bool CanDeleteItem(int i) { return i >= 0 && i < list.Items.Count && list.Items[i] is ConvItem && Can("delete"); }
        void DeleteItem(int i) { ConvItem it = i >= 0 && i < list.Items.Count ? (list.Items[i] as ConvItem) : null; if (it != null) DoDelete(it.Id); }
        void ListSelectedIndexChanged(object s, EventArgs e) {
            // Selection changes fired while the list is being rebuilt are ignored.
            if (renderingList) return;
            HeaderItem hd = list.SelectedItem as HeaderItem;
            if (hd != null) {
                // Clicking a header toggles its group: Remove fails when the group is expanded, so
                // it is then added as collapsed.
                if (!collapsedGroups.Remove(hd.Key)) collapsedGroups.Add(hd.Key);
                RenderList(); return;
            }
            ConvItem it = list.SelectedItem as ConvItem;
            // A chat is only opened when the selected item does not already include the active
            // conversation.
            if (it != null && !it.Ids.Contains(activeId)) OpenChat(it.Id);
        }
        void ListMouseClick(object s, MouseEventArgs e) {
            int i = list.IndexFromPoint(e.Location);
            ConvItem it = i >= 0 && i < list.Items.Count ? (list.Items[i] as ConvItem) : null;
            if (it != null && e.Button == MouseButtons.Left && it.Ids.Contains(activeId) && it.Ids.Any(delegate (long x) { return x != activeId && ringing.Contains(x); }))
                OpenChat(it.Id);   // otro chat de esta misma persona llama: se salta directo y se ve el historial
        }

        void TogglePanelClick(object s, EventArgs e) { TogglePanel(); }
        void HeadResize(object s, EventArgs e) { LayoutHead(); }
        void HeadPaint(object s, PaintEventArgs e) {
            using (Pen p = new Pen(U.Line)) e.Graphics.DrawLine(p, 0, head.Height - 1, head.Width, head.Height - 1);
        }

        /// <summary>
        /// panelSig is cleared, and the header is redrawn only when a chat is open.
        /// </summary>
        void RefreshPanel() { list.Invalidate(); panelSig = null; if (activeId != 0) RenderHead(); }
        /// <summary>
        /// Recent emojis are stored as one space-separated string in the saved configuration.
        /// </summary>
        void SaveRecentEmojis() { cfg.Emojis = string.Join(" ", Emoji.Recent.ToArray()); cfg.Save(); }
        void InputTextChanged(object s, EventArgs e) { LayoutCompose(); SendTyping(); }
        void ComposeResize(object s, EventArgs e) { LayoutCompose(); }
        void ComposePaint(object s, PaintEventArgs e) {
            using (Pen p = new Pen(U.Line)) e.Graphics.DrawLine(p, 0, 0, compose.Width, 0);
        }
        void SendClick(object s, EventArgs e) { SendText(); }
        void FileClick(object s, EventArgs e) { SendFile(); }
        /// <summary>
        /// Enter sends and Shift+Enter keeps the normal key press.
        /// </summary>
        void InputKeyDown(object s, KeyEventArgs e) { if (e.KeyCode == Keys.Return && !e.Shift) { e.SuppressKeyPress = true; SendText(); } }
        void PaintHistoryBadge(Graphics g) {
            if (stripHistCount <= 0) return;
            var r = new Rectangle(sHistory.Width - U.P(14), U.P(1), U.P(13), U.P(13));
            g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
            using (var br = new SolidBrush(U.Blue)) g.FillEllipse(br, r);
            // Counts above nine are drawn as "9+" to fit the 13 px circle.
            TextRenderer.DrawText(g, stripHistCount > 9 ? "9+" : "" + stripHistCount, sHistoryCount.Font, r, Color.White,
                TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter | TextFormatFlags.NoPadding);
        }
        void TransferClick1(object s, EventArgs e) { DoTransfer(); }
        void TransferClick2(object s, EventArgs e) { DoTransfer(); }
        void TransferClick3(object s, EventArgs e) { DoTransfer(); }
    }
}
