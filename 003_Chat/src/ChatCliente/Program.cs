/*
 * Paints the owner-drawn rows of the conversation list, builds the header of the open
 * conversation, and renders its message bubbles and typing indicators into a flow panel; a small
 * entry point starts the form and logs errors. Conversations and messages are dictionaries kept in
 * convs and msgs by id, and both a list item and the open view can span several ids (it.Ids,
 * ActiveIds()), so recency, waits and unread counts are combined across them. RenderChat works
 * incrementally: rendered holds the message ids already painted and lastRowConv the conversation
 * of the last row, and ClearRows resets both, so a reset is needed whenever the open set changes.
 * Typing rows are removed before messages are appended and rebuilt afterwards by UpdateTyping,
 * which keeps them when the sorted set of typists in typingSig is unchanged. Each row's bubble is
 * placed by LayoutRow from the side string in the row's Tag.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace ChatCliente {
    internal partial class MainForm : Form {
        // ------------------------------------------------------------ fila del panel izquierdo
        private void DrawConv(object sender, DrawItemEventArgs e) {
            // Returns on the negative index a list box passes when it is empty, and on any index
            // past the current items.
            if (e.Index < 0 || e.Index >= list.Items.Count) return;
            var g = e.Graphics; var r = e.Bounds;
            g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;

            // Group headers and conversation items share the list; a header is drawn as a band
            // with an arrow and a count pill, and the method returns.
            var h = list.Items[e.Index] as HeaderItem;
            if (h != null) {
                using (var p = new SolidBrush(U.Paper)) g.FillRectangle(p, r);
                using (var pen = new Pen(U.Line2)) { g.DrawLine(pen, r.Left, r.Top, r.Right, r.Top); g.DrawLine(pen, r.Left, r.Bottom - 1, r.Right, r.Bottom - 1); }
                // The arrow shows collapsed only while the search box is empty, so during a search
                // every header is drawn expanded even if its key is in collapsedGroups.
                bool collapsed = collapsedGroups.Contains(h.Key) && search.Text.Trim() == "";
                TextRenderer.DrawText(g, (collapsed ? "▸  " : "▾  ") + h.Title, U.SmallBold,
                    new Rectangle(r.Left + U.P(10), r.Top, r.Width - U.P(60), r.Height), U.Ink2, TextFormatFlags.VerticalCenter | TextFormatFlags.NoPadding);
                U.Pill(g, h.Count.ToString(), U.SmallBold, r.Right - U.P(10), r.Top + (r.Height - U.P(17)) / 2, U.P(17), h.Bg, h.Fg);
                return;
            }

            // Any item that is not a header is cast to ConvItem; the row draws nothing if its main
            // Id is no longer in convs.
            var it = (ConvItem)list.Items[e.Index];
            long id = it.Id;
            Dictionary<string, object> c;
            if (!convs.TryGetValue(id, out c)) return;

            // Todas las conversaciones del item; la mas reciente da la hora y la vista previa.
            var all = it.Ids.Where(convs.ContainsKey).Select(k => convs[k]).ToList();
            var last = all.OrderByDescending(k => U.L(k, "updated_at")).First();
            bool cur = it.Ids.Contains(activeId);
            // Las llamadas sin atender se resaltan en la fila.
            bool ringingItem = it.Ids.Any(ringing.Contains);
            // Status, group, name and avatar come from the main conversation c, while the time and
            // the preview come from the newest one in all.
            string state = U.S(c, "status");
            string grp = it.Group;
            bool done = state == "resolved", closed = state == "closed";

            // Background priority: a ringing item beats the open one, and the open one beats plain
            // white.
            using (var bg = new SolidBrush(ringingItem ? Color.FromArgb(255, 240, 214) : cur ? U.BrandL : Color.White)) g.FillRectangle(bg, r);
            using (var p = new Pen(U.Line2)) g.DrawLine(p, r.Left, r.Bottom - 1, r.Right, r.Bottom - 1);
            // A narrow accent bar at the left edge marks the item holding the open conversation.
            if (cur) using (var b = new SolidBrush(U.Brand)) g.FillRectangle(b, r.Left, r.Top, U.P(3), r.Height);

            // avatar (a la izquierda) con un circulito de estado
            var av = new Rectangle(r.Left + U.P(12), r.Top + (r.Height - U.P(34)) / 2, U.P(34), U.P(34));
            Flags.DrawCircle(g, PersonField(c, it.Ids, "country"), av, U.S(c, "channel"));
            // Resolved gets a green dot with a check mark, closed a silver dot without one, and
            // any other state no dot.
            if (done || closed) {
                var dot = new Rectangle(av.Right - U.P(12), av.Bottom - U.P(12), U.P(14), U.P(14));
                using (var p = new SolidBrush(done ? U.Green : Color.Silver)) g.FillEllipse(p, dot);
                using (var p = new Pen(Color.White, 1.5f)) g.DrawEllipse(p, dot);
                if (done) using (var p = new Pen(Color.White, 1.8f) { StartCap = System.Drawing.Drawing2D.LineCap.Round, EndCap = System.Drawing.Drawing2D.LineCap.Round }) {
                    // The check is three points given as fractions of the dot, so it keeps its
                    // shape at any dot size.
                    g.DrawLines(p, new PointF[] { new PointF(dot.Left + dot.Width * .27f, dot.Top + dot.Height * .52f), new PointF(dot.Left + dot.Width * .44f, dot.Top + dot.Height * .68f), new PointF(dot.Left + dot.Width * .74f, dot.Top + dot.Height * .34f) });
                }
            }

            int tx = av.Right + U.P(10);
            int rt = r.Right - U.P(10);
            // Si alguien espera respuesta se ve el tiempo de espera; si no, la hora.
            long worstWait = all.Where(k => GroupOf(k) == grp).Select(k => WaitMs(k)).DefaultIfEmpty(0L).Max();

            int nameRight;
            // The "done" group shows the clock time even when a wait is reported.
            if (worstWait > 0 && grp != "done") {
                Color wbg, wfg; WaitColors(worstWait, out wbg, out wfg);
                // The pill's return value is used as its left edge, leaving a gap of 6 before the
                // name.
                nameRight = U.Pill(g, U.Wait(worstWait), U.SmallBold, rt, r.Top + U.P(9), U.P(17), wbg, wfg) - U.P(6);
            } else {
                string t = U.Time(U.L(last, "updated_at"));
                // The time is measured so it can be right-aligned at rt and the name clipped just
                // before it.
                int tw = TextRenderer.MeasureText(g, t, U.Small).Width;
                TextRenderer.DrawText(g, t, U.Small, new Rectangle(rt - tw, r.Top + U.P(9), tw, U.P(17)), U.Muted, TextFormatFlags.Right | TextFormatFlags.VerticalCenter);
                nameRight = rt - tw - U.P(6);
            }

            // The name is cut with an ellipsis at nameRight, so long names stop before the time or
            // the wait pill.
            TextRenderer.DrawText(g, (ringingItem ? "📞 " : "") + PersonName(c, it.Ids), U.Bold, new Rectangle(tx, r.Top + U.P(8), nameRight - tx, U.P(20)),
                closed ? U.Muted : U.Ink, TextFormatFlags.EndEllipsis | TextFormatFlags.VerticalCenter | TextFormatFlags.NoPadding);

            // En traspasos y en conversaciones de otros, quien la lleva va delante de la vista previa.
            string prefix = grp == "transfer" ? "De " + AgentName(U.L(c, "transferred_by")) + " · " :
                            grp == "others" ? AgentName(U.L(c, "assigned_to")) + " · " : "";

            // Space reserved on the preview line: 26 for the trash icon when the row can be
            // trashed and 28 for the unread bubble; with both, the preview ends 54 before rt.
            bool removable = list.CanTrash(e.Index);
            // Unread counts are summed over every id of the item; ids absent from unread count as
            // zero.
            int unr = it.Ids.Sum(k => unread.ContainsKey(k) ? unread[k] : 0);
            bool hasBubble = unr > 0;
            int limit = rt - (removable ? U.P(26) : 0) - (hasBubble ? U.P(28) : 0);
            TextRenderer.DrawText(g, prefix + U.S(last, "last_preview"), U.Small,
                new Rectangle(tx, r.Top + U.P(31), limit - tx, U.P(18)), U.Muted, TextFormatFlags.EndEllipsis | TextFormatFlags.VerticalCenter | TextFormatFlags.NoPadding);

            // bocadillo de mensajes sin leer, antes de la papelera
            if (hasBubble) {
                // The bubble sits just left of the trash slot when there is one, otherwise against
                // the right edge.
                var bub = new Rectangle(rt - (removable ? U.P(26) : 0) - U.P(24), r.Top + U.P(31), U.P(22), U.P(18));
                using (var f = new SolidBrush(U.Brand))
                using (var p = U.Round(bub, bub.Height / 2)) g.FillPath(f, p);
                // Counts above 9 are shown as "9+" so they fit the bubble.
                TextRenderer.DrawText(g, unr > 9 ? "9+" : unr.ToString(), U.SmallBold, bub, Color.White, TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter | TextFormatFlags.NoPadding);
            }

            // The trash icon is drawn in its hover state when HoverTrash equals this row's index.
            if (removable) ConvListBox.DrawTrash(g, list.TrashRect(e.Index), list.HoverTrash == e.Index);
        }

        // ------------------------------------------------------------ vista : abrir / cerrar conversacion
        private void CloseChat() {
            // An activeId of 0 means no open conversation; SendTyping, for one, returns early on
            // it.
            activeId = 0;
            thread.Clear();
            chatPanel.Visible = false;
            empty.Visible = true;
        }

        private void RenderHead() {
            Dictionary<string, object> c;
            if (!convs.TryGetValue(activeId, out c)) return;
            // ids can hold more than the active conversation; the title and the country are looked
            // up across all of them.
            var ids = ActiveIds();

            lTitle.Text = PersonName(c, ids);
            // Igual que en la lista: la bandera del país, o el canal si no se conoce.
            string country = PersonField(c, ids, "country"), ch = U.S(c, "channel");
            // The key includes whether a flag exists, so the picture is rebuilt only when country,
            // channel or flag availability change.
            string key = country + "|" + ch + "|" + (Flags.Get(country) != null);
            if ((string)picHead.Tag != key) {
                var old = picHead.Image;
                picHead.Image = Flags.Circle(country, U.P(38), ch);
                // The old image is disposed only after the new one is assigned, so the picture box
                // is not left showing a disposed image.
                if (old != null) old.Dispose();
                picHead.Tag = key;
                tips.SetToolTip(picHead, country != "" ? Flags.Name(country) : U.Channel(ch));
            }

            string channel = U.S(c, "channel"), lang = U.S(c, "lang");
            // Channel names of all open conversations, the active one first, de-duplicated and
            // joined with " + "; two chats on the same channel show it once.
            var parts = new List<string> { string.Join(" + ", (from x in ids.OrderBy(x => x == activeId ? 0 : 1) let v = ConvOf(x) where v != null select U.Channel(U.S(v, "channel"))).Distinct()) };
            if (lang != "" && lang != "es") parts.Add("escribe en " + U.LangName(lang));
            long assigned = U.L(c, "assigned_to");
            parts.Add(assigned != 0 ? "atiende " + AgentName(assigned) : "sin asignar");
            lSub.Text = string.Join(" · ", parts);

            // Tiempo que lleva esperando el cliente, solo si espera.
            long wait = WaitMs(c);
            waitShown = wait > 0;
            lWait.Visible = waitShown;
            if (wait > 0) {
                Color wbg, wfg;
                WaitColors(wait, out wbg, out wfg);
                lWait.Text = "esperando " + U.Wait(wait);
                lWait.BackColor = wbg; lWait.ForeColor = wfg;
            }
            LayoutHead();

            RenderPanel();
            string warn = "";
            // Only the first matching warning is shown: the Facebook window, then any closed
            // window, then translation for languages other than "es" and "en".
            if (!U.B(c, "window_open") && channel == "facebook")
                warn = "⚠ Han pasado más de 24 h desde el último mensaje del cliente: Facebook no permite escribirle hasta que vuelva a escribir.";
            else if (WindowClosed(c))
                warn = "⚠ Han pasado más de 24 h desde el último mensaje del cliente: no se le puede escribir por este chat. Usa el envío por correo.";
            else if (lang != "" && lang != "es" && lang != "en")
                warn = "El cliente escribe en " + U.LangName(lang) + ": tus respuestas se traducirán automáticamente.";
            lWarn.Text = warn;
            // A height of 0 hides the warning bar when there is no text.
            lWarn.Height = warn == "" ? 0 : U.P(28);

            RenderReplyBar(c);
            bool resolved = ActiveResolved();
            // The resolve button's color and tooltip switch between resolving and reopening.
            bResolve.ForeColor = resolved ? U.Ink2 : U.GreenD;
            tips.SetToolTip(bResolve, resolved ? "Volver a abrir la conversación" : "Marcar la conversación como resuelta (deja de contar el tiempo de respuesta)");
        }

        // ------------------------------------------------------------ mensajes : burbujas
        private void ClearRows() {
            flow.SuspendLayout();
            // Each control is removed and then disposed, because removing it from the collection
            // alone does not dispose it.
            while (flow.Controls.Count > 0) { var x = flow.Controls[0]; flow.Controls.RemoveAt(0); x.Dispose(); }
            flow.ResumeLayout();
            // Clearing rendered and lastRowConv makes the next RenderChat repaint every message
            // and separator, and an empty typingSig forces the indicator to be rebuilt.
            rendered.Clear();
            lastRowConv = 0;
            typingSig = "";
        }

        private void RemoveTyping() {
            typingSig = "";
            // ToList copies the matches first, because Controls can't be changed while it is being
            // enumerated.
            foreach (var x in flow.Controls.Cast<Control>().Where(x => x.Name == "typing").ToList()) {
                flow.Controls.Remove(x); x.Dispose();
            }
        }

        // Quien esta escribiendo en las conversaciones abiertas, sin contarme a mi; 0 es el cliente.
        private void UpdateTyping() {
            var ids = ActiveIds();
            long myId = U.L(me, "id");
            // Keeps entries whose "id" is an open conversation and whose "by" isn't the current
            // user; sorting makes the signature independent of arrival order, so typists 7 and 0
            // give "0,7" either way.
            var by = typing.Where(x => ids.Contains(U.L(x, "id")) && U.L(x, "by") != myId)
                           .Select(x => U.L(x, "by")).Distinct().OrderBy(x => x).ToList();
            string sig = string.Join(",", by);
            if (sig == typingSig) return;
            flow.SuspendLayout();
            RemoveTyping();
            foreach (long x in by) {
                // The Tag "left" for the customer (0) and "right" for agents tells LayoutRow which
                // side gets the bubble.
                var row = new Row { Name = "typing", Width = RowWidth, Height = 30, Margin = new Padding(0), Tag = x == 0 ? "left" : "right" };
                var b = new FlowLayoutPanel {
                    FlowDirection = FlowDirection.TopDown, WrapContents = false, AutoSize = true, AutoSizeMode = AutoSizeMode.GrowAndShrink,
                    Padding = new Padding(U.P(11), U.P(6), U.P(11), U.P(6)), BackColor = x == 0 ? Color.White : U.BrandL
                };
                if (x != 0) b.Controls.Add(new Label {                 // el nombre va arriba, como en las burbujas de mensaje
                    Text = AgentName(x) + " está respondiendo", Font = U.SmallBold, ForeColor = U.BrandD, AutoSize = true,
                    Margin = new Padding(0, 0, 0, 1), UseMnemonic = false
                });
                var td = new TypingDots { AccessibleName = x == 0 ? "El cliente está escribiendo" : AgentName(x) + " está respondiendo" };
                tips.SetToolTip(td, td.AccessibleName);
                b.Controls.Add(td);
                row.Controls.Add(b);
                b.SizeChanged += (s, e) => { LayoutRow(row); RoundBubble(b, U.P(10)); };   // el globo mide lo que dice: hay que rehacer su forma
                flow.Controls.Add(row);
                // LayoutRow does nothing until the row has a RowList parent, so it is called only
                // after the row is added.
                LayoutRow(row);
                RoundBubble(b, U.P(10));
            }
            typingSig = sig;
            flow.ResumeLayout();
        }

        // Recorta el control a un rectangulo con las esquinas redondeadas.
        private static void RoundBubble(Control b, int radius) {
            var old = b.Region;
            // The region is built from the current size, so it has to be rebuilt whenever the
            // bubble resizes, as the SizeChanged handler does.
            using (var path = U.Round(new Rectangle(0, 0, b.Width, b.Height), radius)) b.Region = new Region(path);
            if (old != null) old.Dispose();
        }

        // "estoy escribiendo" va a la conversacion que tienes abierta; se repite como mucho cada 3 s y se quita una vez al borrar.
        private void SendTyping() {
            long id = activeId;
            // Nothing is sent with no open conversation, once typingOff is set, while offline, or
            // before me is known.
            if (id == 0 || typingOff || offline || me == null) return;
            bool on = input.Text.Trim() != "";
            double elapsed = (DateTime.UtcNow - typedAt).TotalSeconds;
            // With text, a repeat for the same conversation within 3 s is skipped; with empty
            // text, a stop goes out only if typedConv still holds this id, and typedConv becomes 0
            // so later stops are skipped.
            if (on ? (typedConv == id && elapsed < 3) : typedConv != id) return;
            typedAt = DateTime.UtcNow; typedConv = on ? id : 0;
            // The post runs on a worker thread with id and on captured, so later changes on screen
            // don't alter what is sent; other failures are ignored.
            Task.Run(() => {
                try { api.Post("/conversations/" + id + "/typing", new Dictionary<string, object> { { "typing", on } }); }
                catch (ApiException ex) { if (ex.Message == "Ruta no encontrada") typingOff = true; }
                catch (Exception) { }
            });
        }

        // Pinta los mensajes que faltan, en orden por tiempo; con "reset" se limpia antes lo pintado.
        private void RenderChat(bool reset) {
            RenderHead();
            // Nothing is painted when the active id has no message list in msgs, even if another
            // open id has one.
            if (!msgs.ContainsKey(activeId)) return;
            var ids = ActiveIds();
            // Messages of every open conversation are merged and sorted by created_at, with id
            // breaking ties so equal times keep a fixed order.
            var list = msgs.Where(e => ids.Contains(e.Key)).SelectMany(e => e.Value).OrderBy(m => U.L(m, "created_at")).ThenBy(m => U.L(m, "id")).ToList();
            if (reset) ClearRows();
            flow.SuspendLayout();
            // The typing rows are taken out first so new messages are appended above where the
            // indicator goes back.
            RemoveTyping();
            foreach (var x in list) {
                long mid = U.L(x, "id");
                if (rendered.Contains(mid)) continue;          // ya pintado
                rendered.Add(mid);
                long conv = U.L(x, "conversation_id");
                var f = ConvOf(conv);
                // Separador con el canal y la fecha cada vez que cambia de chat (solo si hay mas de uno).
                if (ids.Count > 1 && conv != lastRowConv && f != null) {
                    // created_at is read as Unix milliseconds and shown in local time.
                    string when = DateTimeOffset.FromUnixTimeMilliseconds(U.L(f, "created_at")).LocalDateTime.ToString("dd/MM/yyyy, HH:mm");
                    var sep = MakeRow(new Dictionary<string, object> { { "direction", "sep" }, { "body", U.Channel(U.S(f, "channel")) + "  ·  chat del " + when } });
                    sep.Name = "conv" + conv;
                    flow.Controls.Add(sep);
                }
                // lastRowConv is updated for every message, so a separator appears only at a
                // switch between conversations, including the first row after ClearRows set it to
                // 0.
                lastRowConv = conv;
                flow.Controls.Add(MakeRow(x));
            }
            RelayoutRows();                                     // primero, que el indicador se ponga a continuacion del ultimo globo
            UpdateTyping();
            flow.ResumeLayout();
            // Only a reset scrolls to the end; incremental appends leave the scroll position where
            // it was.
            if (reset) flow.ScrollToEnd();
        }

        private int RowWidth {
            // At least 200: the panel width minus its padding and a scroll bar's width, which is
            // reserved whether or not one is shown.
            get { return Math.Max(200, flow.Width - flow.Padding.Horizontal - SystemInformation.VerticalScrollBarWidth); }
        }

        private void RelayoutRows() {
            // Skipped while the panel is narrower than 100, for example before it has been sized.
            if (flow.Width < 100) return;
            flow.SuspendLayout();
            foreach (Control x in flow.Controls) LayoutRow(x);
            flow.ResumeLayout();
        }

        // Cada fila ocupa el ancho de la lista; su burbuja se alinea segun la etiqueta: izquierda, derecha o centro.
        private static void LayoutRow(Control row) {
            var parent = row.Parent as RowList;
            if (parent == null || row.Controls.Count == 0) return;
            // Same formula as RowWidth, computed from the row's own parent so the method can stay
            // static.
            row.Width = Math.Max(200, parent.Width - parent.Padding.Horizontal - SystemInformation.VerticalScrollBarWidth);
            var b = row.Controls[0];
            string side = (string)row.Tag;
            // The bubble is capped at 68% of the row on either side and 90% when centered, so a
            // 500 px row allows 340 or 450; height 0 leaves the height free.
            b.MaximumSize = new Size((int)(row.Width * (side == "center" ? 0.9 : 0.68)), 0);
            // Side bubbles keep a 4 px margin; a centered one splits the spare width evenly.
            b.Left = side == "right" ? row.Width - b.Width - 4 : side == "center" ? (row.Width - b.Width) / 2 : 4;
            b.Top = 3;
            // Row height is the bubble plus 3 px above and 3 px below.
            row.Height = b.Height + 6;
        }
    }
}

namespace ChatCliente {
    /// <summary>
    /// Starts the main form from the command line and writes errors to a log file.
    /// </summary>
    internal static class Program {
        [STAThread]
        static void Main(string[] args) {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            // Only exceptions raised on the UI thread reach this handler; those in worker tasks do
            // not.
            Application.ThreadException += (s, e) => LogError(e.Exception);
            // "--minimized" goes to the constructor and "--updated" sets JustUpdated.
            var main = new MainForm(args.Contains("--minimized")) { JustUpdated = args.Contains("--updated") };
            // Con la ventana oculta al arrancar, Mono no da la hora a los temporizadores de Application.Run(form):
            // el bucle corre sin ventana principal y se acaba cuando ella se cierra.
            main.FormClosed += (s, e) => Application.ExitThread();
            main.Show();
            // Run gets no form, so the loop ends only through ExitThread in the FormClosed
            // handler.
            Application.Run();
        }

        // Los fallos que no se muestran al usuario quedan en errores.log, junto a los ajustes.
        public static void LogError(Exception e) {
            // Each entry is a sortable local timestamp followed by the exception's full text with
            // its stack trace; any failure while writing is swallowed so logging itself never
            // throws.
            try { System.IO.File.AppendAllText(System.IO.Path.Combine(System.IO.Path.GetDirectoryName(Config.File), "errores.log"), DateTime.Now.ToString("s") + " " + e + Environment.NewLine); }
            catch { }
        }
    }
}
