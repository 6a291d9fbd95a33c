/*
 * Turns the state that MainForm keeps into what the user sees, and sends the agent's actions to
 * the server. Apply is the hub for /sync replies: it updates the shared convs, msgs, unread and
 * ringing collections, then calls RenderList, UpdateRinging and, while a chat is open, RenderChat.
 * The renderers only read that state. Requests run through api inside Task.Run, and after the
 * await their results come back to the UI thread, where AfterSend, AfterChange or a message box
 * takes over.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace ChatCliente
{
    partial class MainForm : Form
    {
        // ---------------------------------------------------------------- lista de chats

        static readonly string[] Groups = { "transfer", "mine", "new", "others", "done" };
        /// <summary>
        /// Indexed in parallel with Groups, as are the colour arrays in RenderList; the order of
        /// Groups is also the order of the groups on screen.
        /// </summary>
        static readonly string[] GroupTitles = { "Transferidos a ti", "Mis chats", "Nuevos", "De compañeros", "Resueltos" };

        // Traspaso pendiente de aceptar, propia, nueva sin dueño, de otro compañero o ya hecha.
        private string GroupOf(Dictionary<string, object> c)
        {
            // A non-open status decides first, so a closed chat is done whoever holds it; a chat
            // of mine stays in transfer while transferred_by is non-zero.
            if (U.Status(U.S(c, "status")) != "open") return "done";
            long owner = U.L(c, "assigned_to");
            if (owner == 0) return "new";
            if (owner != U.L(me, "id")) return "others";
            return U.L(c, "transferred_by") != 0 ? "transfer" : "mine";
        }

        private string ConvName(Dictionary<string, object> c)
        {
            // Takes the first non-empty of name, email and phone, so a chat with only a phone
            // shows the phone; with none of them the id is used.
            foreach (var f in new[] { "name", "email", "phone" }) if (U.S(c, f) != "") return U.S(c, f);
            return "Visitante " + U.L(c, "id");
        }

        private string AgentName(long id)
        {
            var a = agents.FirstOrDefault(x => U.L(x, "id") == id);
            if (a != null) return U.S(a, "name");
            return id != 0 && id == U.L(me, "id") ? U.S(me, "name") : "";
        }

        // Nombre, correo o teléfono; el teléfono se compara solo por sus cifras.
        private bool Matches(Dictionary<string, object> c, string q)
        {
            // q arrives lowercased from RenderList. A search for "600 12" also tries PhoneKey with
            // "60012", and a query with no digits never tries the phone.
            string digits = new string(q.Where(char.IsDigit).ToArray());
            return ConvName(c).ToLowerInvariant().Contains(q) || U.S(c, "name").ToLowerInvariant().Contains(q)
                || MailKey(c).Contains(q) || (digits != "" && PhoneKey(c).Contains(digits));
        }

        // Una fila por persona, en su grupo; dentro del grupo primero lo que suena, luego la espera más
        // larga y luego la actividad más reciente. Con búsqueda, todos los grupos desplegados.
        private void RenderList()
        {
            string q = search.Text.Trim().ToLowerInvariant();
            // Chats are keyed by personOf so that all chats of one person make one row, and a chat
            // with no entry gets its own "c:"+id key. A person stays in the list when any of their
            // chats matches. The row takes its group and sort keys from the Representative chat,
            // while Ids keeps all of them.
            var rows = convs.Values.GroupBy(c => { string k; return personOf.TryGetValue(U.L(c, "id"), out k) ? k : "c:" + U.L(c, "id"); })
                .Select(GroupList).Where(l => q == "" || l.Any(c => Matches(c, q)))
                .Select(l => { var rep = Representative(l); return new ConvItem { Id = U.L(rep, "id"), Group = GroupOf(rep), Ids = l.Select(c => U.L(c, "id")).ToList() }; })
                .OrderByDescending(i => RingingRank(ConvById(i.Id))).ThenByDescending(i => WaitKey(ConvById(i.Id))).ThenByDescending(i => LastActivity(ConvById(i.Id)))
                .ToList();
            Color[] bg = { U.BlueL, U.BrandL, U.AmberL, U.Line2, U.Line2 }, fg = { U.BlueD, U.BrandD, U.AmberD, U.Ink2, U.Muted };
            var items = new List<object>();
            for (int g = 0; g < Groups.Length; g++)
            {
                var inGroup = rows.Where(i => i.Group == Groups[g]).ToList();
                if (inGroup.Count == 0) continue;
                items.Add(new HeaderItem { Key = Groups[g], Title = GroupTitles[g], Count = inGroup.Count, Bg = bg[g], Fg = fg[g] });
                // A collapsed group keeps its header and count; while searching, collapsing is
                // ignored.
                if (q != "" || !collapsedGroups.Contains(Groups[g])) items.AddRange(inGroup);
            }
            // True only while the items are replaced and the selection restored; the finally
            // clears it even if that throws.
            renderingList = true;
            try
            {
                int top = list.TopIndex;
                list.BeginUpdate();
                list.Items.Clear();
                list.Items.AddRange(items.ToArray());
                // The selection follows the open chat by content, so it lands on the right row
                // even after that person moved to another group; TopIndex is restored only if it
                // still fits.
                int sel = items.FindIndex(x => x is ConvItem && ((ConvItem)x).Ids.Contains(activeId));
                if (sel >= 0) list.SelectedIndex = sel; else list.ClearSelected();
                if (top < list.Items.Count) list.TopIndex = top;
                list.EndUpdate();
            }
            finally { renderingList = false; }
        }

        // ---------------------------------------------------------------- sincronización

        // Aplica la respuesta de /sync: reloj, conversaciones, mensajes nuevos o cambiados, compañeros,
        // quién escribe y solicitudes. Con fullRefresh la lista llega entera y lo que falta se ha borrado.
        private void Apply(Dictionary<string, object> r, bool fullRefresh)
        {
            long now = U.L(r, "now");
            // clockSkew is server time minus local time in milliseconds, so 1,000,500 against
            // 1,000,000 gives 500. since becomes the server time for the next sync, and a missing
            // or zero now keeps both values.
            if (now > 0) { clockSkew = now - DateTimeOffset.UtcNow.ToUnixTimeMilliseconds(); since = now; }
            // Waiting minutes are replaced only by a positive value, and agents only when the
            // reply has the key, so a partial reply keeps the old ones.
            if (U.L(r, "wait_minutes") > 0) waitMinutes = U.L(r, "wait_minutes");
            if (r.ContainsKey("agents")) agents = U.A(r, "agents");
            var list = U.A(r, "conversations");
            if (fullRefresh)
            {
                var keep = new HashSet<long>(list.Select(c => U.L(c, "id")));
                // With convs holding 1, 2 and 3 and a full reply of 1 and 3, chat 2 is dropped
                // from all four collections. ToList copies the keys first, so the dictionary is
                // not changed while it is being enumerated.
                foreach (long gone in convs.Keys.Where(k => !keep.Contains(k)).ToList())
                { convs.Remove(gone); msgs.Remove(gone); unread.Remove(gone); ringing.Remove(gone); }
            }
            foreach (var c in list)
            {
                long id = U.L(c, "id");
                convs[id] = c;
                // thread is only updated, never extended, so it keeps just the chats already in
                // it.
                if (thread.ContainsKey(id)) thread[id] = c;
                string g = GroupOf(c);
                // Ringing is recomputed from the group each time, so a chat that someone accepts
                // leaves new and stops ringing.
                if (g == "new" || g == "transfer") ringing.Add(id); else ringing.Remove(id);
            }
            BuildPeople();
            var open = ActiveIds();
            // A chat of the open person that arrives now gets its list, so its messages are kept.
            foreach (long x in open) if (!msgs.ContainsKey(x)) msgs[x] = new List<Dictionary<string, object>>();
            bool looking = Visible && WindowState != FormWindowState.Minimized;
            var changed = new List<Dictionary<string, object>>();
            foreach (var m in U.A(r, "messages"))
            {
                // A message is stored only if its chat already has a list in msgs, yet every
                // incoming message is still weighed for unread below. The exception is a chat that
                // is open while the window is in view.
                long cid = U.L(m, "conversation_id"), mid = U.L(m, "id");
                List<Dictionary<string, object>> l;
                if (msgs.TryGetValue(cid, out l))
                {
                    int i = l.FindIndex(x => U.L(x, "id") == mid);
                    // A known id is replaced in place and queued in changed, so its row is redrawn
                    // after RenderChat; an unknown id is appended.
                    if (i < 0) l.Add(m); else { l[i] = m; changed.Add(m); }
                }
                // Cada mensaje del cliente cuenta una sola vez; en la primera vuelta solo se anota.
                if (U.S(m, "direction") == "in" && seenIn.Add(mid) && !firstSync && !(looking && open.Contains(cid)))
                    unread[cid] = UnreadOf(cid) + 1;
            }
            typing = U.A(r, "typing");
            UpdateSignups(U.A(r, "signups"));
            // Cleared only after the loop, so the whole first reply is recorded as seen without
            // counting.
            firstSync = false;
            RenderList();
            UpdateRinging();
            if (activeId == 0) return;
            // An open chat dropped by a full refresh closes the panel instead of being rendered.
            if (!convs.ContainsKey(activeId)) { CloseChat(); return; }
            RenderChat(false);
            foreach (var m in changed) ReplaceRow(m);
        }

        // ---------------------------------------------------------------- llamadas entrantes

        // Primero los traspasos, luego el chat que lleva más tiempo esperando.
        private long RingOrder(long id)
        {
            var c = ConvOf(id);
            // Transfers sort by created_at and other chats by 2^50 plus created_at, so any
            // transfer comes first while created_at stays below 2^50. A transfer at 5000 rings
            // before a new chat at 3000, and an id that ConvOf cannot find sorts last.
            return c == null ? long.MaxValue : (GroupOf(c) == "transfer" ? 0 : 1L << 50) + U.L(c, "created_at");
        }

        // Ventana, timbre y parpadeo de la bandeja mientras haya chats sonando; "más tarde" los calla 2 minutos.
        private void UpdateRinging()
        {
            ringing.RemoveWhere(id => !convs.ContainsKey(id));
            // Being offline silences everything and restores the plain tray icon, even while chats
            // are waiting.
            if (ringing.Count == 0 || offline)
            {
                trayBlink.Stop(); tray.Icon = offline ? icoOffline : icoNormal;
                Sounds.StopRing(); ringForm.Hide();
                return;
            }
            // During a snooze the tray keeps blinking; only the toast and the sound stop.
            if (!trayBlink.Enabled) trayBlink.Start();
            if (DateTime.Now < snoozeUntil) { Sounds.StopRing(); ringForm.Hide(); return; }
            long first = ringing.OrderBy(RingOrder).First();
            var c = convs[first];
            // The toast names the first chat by RingOrder and, when more than one chat is ringing,
            // adds how many are waiting in total.
            ringForm.Ring(PersonName(c, PersonIds(first)),
                (GroupOf(c) == "transfer" ? "Te lo transfiere " + AgentName(U.L(c, "transferred_by")) : "Chat nuevo por " + U.Channel(U.S(c, "channel")))
                + (ringing.Count > 1 ? " · " + ringing.Count + " esperando" : ""));
            if (cfg.Muted) Sounds.StopRing(); else Sounds.Ring();
        }

        private void ApplyOnlineUi()
        {
            bOnline.Text = offline ? "⏻ Conectarme" : "⏻ Desconectarme";
            onlineItem.Text = offline ? "Conectarme" : "Desconectarme";
            if (offline) { status.Text = "  ○ Desconectado: no recibes chats nuevos"; status.ForeColor = U.Muted; }
            tray.Icon = offline ? icoOffline : icoNormal;
            tray.Text = U.Cut(U.App + (offline ? " (desconectado)" : ""));
        }

        // ---------------------------------------------------------------- conversación abierta

        private async void OpenChat(long id)
        {
            if (!convs.ContainsKey(id)) return;
            activeId = id;
            thread.Clear(); histOpen = false; panelSig = null;
            ClearRows();
            // Mono no coloca un panel oculto: se le da el sitio del aviso antes de mostrarlo.
            if (!chatPanel.Visible) chatPanel.Bounds = empty.Bounds;
            chatPanel.Visible = true; empty.Visible = false;
            // Unread is cleared for every chat of this person, because they share one list row.
            foreach (long x in PersonIds(id)) unread.Remove(x);
            RenderHead();
            RenderList();
            LoadHistory(id);
            input.Focus();
            // A ringing chat is accepted first, and that is awaited before its thread is loaded.
            if (ringing.Contains(id)) await Accept(id);
            await TryLoadThread(id);
        }

        private async void SendText()
        {
            // The id is read once, so the message goes to the chat that was open when Send was
            // pressed.
            long id = activeId;
            string text = input.Text.Trim();
            if (id == 0 || text == "") return;
            // When WindowClosed reports true, the text goes to AskEmail instead of being posted.
            if (WindowClosed(ConvOf(id))) { AskEmail(id, text); return; }
            bSend.Enabled = false;
            try
            {
                var r = await Task.Run(() => api.Post("/conversations/" + id + "/messages", new Dictionary<string, object> { { "body", text } }));
                // The input is cleared only if it still holds the sent text, so anything typed
                // during the request survives.
                if (input.Text.Trim() == text) input.Clear();
                AfterSend(r);
            }
            catch (ApiException ex) { MessageBox.Show(this, ex.Message, U.App, MessageBoxButtons.OK, MessageBoxIcon.Warning); }
            finally { bSend.Enabled = true; }
        }

        private async void SendFile()
        {
            if (activeId == 0) return;
            using (var d = new OpenFileDialog { Multiselect = true, Title = "Adjuntar archivo",
                Filter = "Imágenes, audio, vídeo y documentos|" + string.Join(";", AllowedExt.Select(x => "*" + x)) })
                if (d.ShowDialog(this) == DialogResult.OK) await SendFile(d.FileNames);
        }

        private async Task SendFile(string[] files)
        {
            // Files go one at a time, and activeId is read again for each file rather than once
            // for the batch.
            foreach (var f in files) await UploadPath(activeId, f);
        }

        private async Task UploadPath(long id, string path)
        {
            if (id == 0) return;
            // A rejected file only shows its message, so the rest of a batch is still sent.
            if (!AllowedExt.Contains(Path.GetExtension(path)))
            {
                MessageBox.Show(this, "No se puede enviar «" + Path.GetFileName(path) + "»: ese tipo de archivo no está permitido.", U.App, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }
            if (WindowClosed(ConvOf(id))) { AskEmail(id, ""); return; }
            bAttach.Enabled = false;
            try { AfterSend(await Task.Run(() => api.Upload("/conversations/" + id + "/files", path))); }
            catch (ApiException ex) { MessageBox.Show(this, ex.Message, U.App, MessageBoxButtons.OK, MessageBoxIcon.Warning); }
            finally { bAttach.Enabled = true; }
        }

        private async void EditMessage(Dictionary<string, object> m, bool resend)
        {
            using (var f = new EditMessageForm(U.S(m, "body"), resend, U.S(m, "media_url") != ""))
            {
                if (f.ShowDialog(this) != DialogResult.OK) return;
                string body = f.NewText;
                try { AfterChange(await Task.Run(() => api.Post("/messages/" + U.L(m, "id"), new Dictionary<string, object> { { "body", body } }))); }
                catch (ApiException ex) { ChangeError(ex); }
            }
        }

        private async void DeleteMessage(Dictionary<string, object> m, bool undelivered)
        {
            // Button2 is the default, so Enter answers No.
            if (MessageBox.Show(this, undelivered ? "¿Borrar este mensaje que no llegó al cliente?"
                    : "¿Borrar este mensaje? El cliente dejará de verlo en su ventana de chat.",
                    "Borrar mensaje", MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2) != DialogResult.Yes) return;
            try { AfterChange(await Task.Run(() => api.Delete("/messages/" + U.L(m, "id")))); }
            catch (ApiException ex) { ChangeError(ex); }
        }

        // Menú de plantillas encima del botón, con las del servidor y la opción de gestionarlas.
        private async Task ShowTemplatesMenu()
        {
            // Templates are fetched each time the menu opens; on failure the error is shown and no
            // menu appears.
            try { templates = U.A(await Task.Run(() => FetchTemplates()), "templates"); }
            catch (ApiException ex) { MessageBox.Show(this, ex.Message, U.App); return; }
            templatesMenu.Items.Clear();
            foreach (var t in templates)
            {
                string body = U.S(t, "body");
                // body is copied for each template, so each menu item inserts its own text.
                templatesMenu.Items.Add(U.S(t, "title"), null, (s, e) => InsertTemplate(body));
            }
            if (templates.Count == 0) templatesMenu.Items.Add(new ToolStripMenuItem("Aún no hay plantillas") { Enabled = false });
            templatesMenu.Items.Add(new ToolStripSeparator());
            templatesMenu.Items.Add("Gestionar plantillas…", null, OnManageTemplatesClick);
            templatesMenu.Show(bTemplates, new Point(0, -templatesMenu.PreferredSize.Height));
        }

        // Las llamadas a user32 no existen bajo Mono: sin ellas se sigue como si hubieran fallado.
        private static bool Native(Func<bool> call)
        {
            // Any other exception still propagates, and a call that returns false looks the same
            // as a missing library.
            try { return call(); }
            catch (DllNotFoundException) { return false; }
            catch (EntryPointNotFoundException) { return false; }
        }
    }
}
