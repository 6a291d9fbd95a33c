/*
 * Runs the main window's conversation actions: resolve or reopen, delete, email and transfer. Each
 * action starts from the active conversation id and the shared convs cache. It calls the server
 * through api inside Task.Run, then stores the returned conversation in convs or removes its
 * entries from the local caches, and redraws the list, header or panel. The action's buttons are
 * disabled while requests run and re-enabled in finally blocks. An ApiException is shown in a
 * message box instead of being rethrown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace ChatCliente
{
    partial class MainForm : Form
    {
        /// <summary>
        /// Sequential layout keeps the two fields in declaration order, so the struct can be
        /// marshalled to native code as is.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct LastInput
        {
            public uint cbSize;
            public uint dwTime;
        }

        /// <summary>
        /// Toggles the active chat's state. If it is not resolved, only that id is resolved. If it
        /// is, every id from ActionIds whose status is "resolved" is reopened.
        /// </summary>
        private async void DoResolve()
        {
            long id = activeId;
            if (id == 0 || !convs.ContainsKey(id)) return;
            // The direction is fixed once here, so a status that changes during the awaits does
            // not flip the action halfway through.
            bool resolve = !ActiveResolved();
            List<long> ids = resolve
                ? new List<long> { id }
                : ActionIds().Where(one => convs.TryGetValue(one, out var cc)
                                           && U.Status(U.S(cc, "status")) == "resolved").ToList();
            bResolve.Enabled = sResolve.Enabled = false;
            try
            {
                foreach (var one in ids)
                {
                    var r = await Task.Run(() => api.Post("/conversations/" + one + "/" +
                        (resolve ? "resolve" : "reopen"), new Dictionary<string, object> { }));
                    // Replaces the cached conversation with the server's copy, so the status shown
                    // comes from the server's reply.
                    convs[one] = r["conversation"] as Dictionary<string, object>;
                    ringing.Remove(one);
                }
                // RenderHead runs only if the user is still on the same chat, because activeId can
                // change while the requests are awaited.
                UpdateRinging(); RenderList(); if (activeId == id) RenderHead(); Sync();
            }
            catch (ApiException ex) { MessageBox.Show(this, ex.Message, U.App); }
            finally { bResolve.Enabled = sResolve.Enabled = true; panelSig = null; RenderPanel(); }
        }

        // ----- borrar conversación(es) -----
        private async void DoDelete(long id)
        {
            // c0 is kept for the person's name in the confirmation text and the balloon tip.
            if (id == 0 || !convs.TryGetValue(id, out var c0)) return;
            var chats = new Dictionary<long, Dictionary<string, object>>();
            // Seeds the set from the local cache. The server thread fetched below adds to it and
            // replaces entries with the same id.
            foreach (var one in PersonIds(id)) if (convs.ContainsKey(one)) chats[one] = convs[one];
            bool ok = true;
            bDelete.Enabled = false;
            try
            {
                var fresh = U.A(await Task.Run(() => api.Get("/conversations/" + id + "/thread")), "conversations");
                foreach (var c in fresh) chats[U.L(c, "id")] = c;
            }
            catch (ApiException ex)
            {
                // A 404 is not treated as an error, and deletion continues with the locally known
                // chats. Any other failure shows a warning and aborts.
                ok = ex.Status == 404;
                if (!ok) MessageBox.Show(this, ex.Message, U.App, MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
            finally { bDelete.Enabled = true; }
            if (!ok) return;
            string who = PersonName(c0, chats.Keys);
            // When there are several chats, the 8 newest by created_at are listed. For example, 12
            // chats give 8 bullet lines plus "…", and a single chat adds no text.
            string extra = chats.Count == 1 ? "" : "Son " + chats.Count + " chats:\n" + string.Join("\n",
                chats.Values.OrderByDescending(c => U.L(c, "created_at")).Take(8)
                    .Select(c => "   • " + PersonName(c, new[] { U.L(c, "id") }))) +
                (chats.Count > 8 ? "\n   …" : "") + "\n\n";
            // Button2 makes "No" the default, so pressing Enter does not delete anything.
            if (MessageBox.Show(this,
                "¿Borrar definitivamente la conversación con " + who + "?\n\n" + extra +
                "Se borrarán todos sus mensajes y archivos adjuntos para todo el equipo. " +
                "Esta acción no se puede deshacer.\n\n" +
                "Consejo: si quieres conservar una copia, envíala antes con «Enviar por correo».",
                "Borrar conversación", MessageBoxButtons.YesNo, MessageBoxIcon.Warning,
                MessageBoxDefaultButton.Button2) != DialogResult.Yes) return;
            bDelete.Enabled = false;
            try
            {
                // Deletes one chat at a time, iterating over a copy of the keys. Each chat's local
                // caches are cleared only after its delete succeeds, so a failure part way through
                // leaves the remaining chats in place.
                foreach (var one in chats.Keys.ToList())
                {
                    await Task.Run(() => api.Delete("/conversations/" + one));
                    convs.Remove(one); thread.Remove(one); msgs.Remove(one); unread.Remove(one); ringing.Remove(one);
                }
                tray.ShowBalloonTip(2500, "Conversación borrada", who, ToolTipIcon.Info);
            }
            catch (ApiException ex) { MessageBox.Show(this, ex.Message, U.App, MessageBoxButtons.OK, MessageBoxIcon.Warning); }
            finally
            { bDelete.Enabled = true; if (activeId != 0 && !convs.ContainsKey(activeId)) CloseChat(); UpdateRinging(); RenderList(); }
        }

        // ----- enviar la conversación por correo electrónico -----
        private async void DoEmail(string draft)
        {
            long id = activeId;
            if (id == 0 || !convs.TryGetValue(id, out var cc)) return;
            var ids = ActiveIds();
            // The channel and creation date are added only when the active thread spans more than
            // one conversation.
            string extra = ids.Count <= 1 ? ""
                : U.Channel(U.S(cc, "channel")) + " del " +
                  DateTimeOffset.FromUnixTimeMilliseconds(U.L(cc, "created_at")).LocalDateTime.ToString("dd/MM/yyyy");
            using (var form = new EmailForm(PersonField(cc, ids, "email"), PersonName(cc, ids), extra))
            {
                // A non-empty draft is wrapped in a greeting and a signature, and its line endings
                // are normalised to CRLF. The {nombre}, {agente} and {empresa} placeholders stay
                // literal in the text.
                if (draft != "") form.Intro.Text =
                    "Hola {nombre},\r\n\r\n" + draft.Replace("\r\n", "\n").Replace("\n", "\r\n") +
                    "\r\n\r\nUn saludo,\r\n{agente} · {empresa}";
                if (form.ShowDialog(this) != DialogResult.OK) return;
                var tos = form.Recipients();
                // A loose shape check: no spaces, exactly one @, and a dot after it.
                var bad = tos.Where(x => !Regex.IsMatch(x, @"^[^@\s]+@[^@\s]+\.[^@\s]+$")).ToList();
                // Checks run in this order: no recipients, then malformed addresses, then more
                // than 10 recipients. Only the first failing check is reported.
                if (tos.Count == 0)
                {
                    MessageBox.Show(this, "Escribe al menos un correo electrónico.", U.App); return;
                }
                if (bad.Count > 0)
                {
                    MessageBox.Show(this, "Revisa estos correos:\n" + string.Join("\n", bad), U.App); return;
                }
                if (tos.Count > 10)
                {
                    MessageBox.Show(this, "Como máximo 10 destinatarios por envío.", U.App); return;
                }
                // If the intro still matches the default template once trimmed, an empty string is
                // sent instead of the text.
                string to = string.Join(",", tos),
                       intro = form.Intro.Text.Trim() == ("Hola {nombre},\r\n\r\nTe enviamos la transcripción de tu conversación con {empresa} del {fecha}.\r\n" +
                           "Los enlaces a archivos adjuntos caducan en 7 días.").Trim() ? "" : form.Intro.Text.Trim();

                bEmail.Enabled = sEmail.Enabled = false;
                bEmail.Text = "✉   Enviando…";
                try
                {
                    var r = await Task.Run(() => api.Post("/conversations/" + id + "/email",
                        new Dictionary<string, object>
                        { ["to"] = to, ["intro"] = intro, }));
                    // The reply's "failed" entry is read only when it is an object array. Any
                    // other shape counts as no failures.
                    var failed = r.TryGetValue("failed", out var f) && f is object[]
                        ? ((object[])f).Select(Convert.ToString).ToList() : new List<string>();
                    if (failed.Count > 0)
                        MessageBox.Show(this, "Enviado, pero no se pudo entregar a:\n" + string.Join("\n", failed),
                            U.App, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    else
                        tray.ShowBalloonTip(3000, "Correo enviado", "Conversación enviada a " + string.Join(", ", tos),
                            ToolTipIcon.Info);
                    // Clears the input box only if it still holds exactly the draft that was
                    // emailed.
                    if (draft != "" && input.Text.Trim() == draft) input.Clear();
                }
                catch (ApiException ex)
                { MessageBox.Show(this, ex.Message, U.App, MessageBoxButtons.OK, MessageBoxIcon.Warning); }
                finally { bEmail.Enabled = sEmail.Enabled = true; bEmail.Text = "✉   Enviar por correo"; }
            }
        }

        // ----- transferir la conversación a otro técnico -----
        private async void DoTransfer()
        {
            long id = activeId;
            if (id == 0 || !convs.TryGetValue(id, out var cc)) return;
            // Transfers the ids from ActionIds in reverse order.
            var ids = Enumerable.Reverse(ActionIds()).ToList();
            using (var form = new TransferForm(agents, U.L(cc, "assigned_to"), U.L(me, "id")))
            {
                // Returns without transferring if the dialog was cancelled or no agent was
                // selected.
                if (form.ShowDialog(this) != DialogResult.OK || form.Agents.SelectedItem == null) return;
                var to = (TransferForm.AgentItem)form.Agents.SelectedItem;
                string note = form.Note.Text;
                try
                {
                    foreach (var one in ids)
                    {
                        var r = await Task.Run(() => api.Post("/conversations/" + one + "/transfer",
                            new Dictionary<string, object> { ["agent_id"] = to.Id, ["note"] = note }));
                        convs[one] = r["conversation"] as Dictionary<string, object>; ringing.Remove(one);
                    }
                    UpdateRinging();
                    tray.ShowBalloonTip(2500, "Transferido", "Conversación transferida a " + to.Text, ToolTipIcon.Info);
                    // Reopens the original chat so its view reflects the updated assignment.
                    RenderList(); OpenChat(id);
                }
                catch (ApiException ex) { MessageBox.Show(this, ex.Message, U.App); }
            }
        }
    }
}
