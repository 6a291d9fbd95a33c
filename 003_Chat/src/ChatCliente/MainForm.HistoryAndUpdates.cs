/*
 * Lets the user switch to a conversation, loads its history and shows a past chat as a read-only
 * dialog. It also runs the self-update cycle and handles decisions on pending access requests. The
 * update methods share updBusy, updReady and updChecked. UpdateTick checks about once an hour and
 * calls CheckUpdate, which downloads a release and stores it in updReady. RestartForUpdate then
 * swaps the executable and relaunches it. Network calls run on Task.Run, and the code after each
 * await updates shared fields and controls.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace ChatCliente
{
    partial class MainForm : Form
    {
        #region Conversaciones

        async void SelectConv(long id)
        {
            // Does nothing for id 0, for the conversation already shown, or for an id not among
            // the active ones.
            if (id == 0 || id == activeId || !ActiveIds().Contains(id)) return;
            var conv = ConvOf(id);
            if (conv == null) return;
            activeId = id;
            // A conversation not yet cached is added to convs, and BuildPeople is rerun so the
            // people data includes it.
            if (!convs.ContainsKey(id)) { convs[id] = conv; BuildPeople(); }
            panelSig = null;
            LoadHistory(id);
            RenderHead();
            RenderList();
            input.Focus();
            // A conversation that is still ringing is accepted as soon as it is opened.
            if (ringing.Contains(id)) await Accept(id);
        }

        #endregion

        #region Historial

        async void LoadHistory(long id)
        {
            // histLoading stops a second request for the same id while one is still pending.
            if (histLoading.Contains(id)) return;
            histLoading.Add(id);
            // The panel is redrawn while loading only if this conversation is still the active
            // one.
            if (activeId == id) { panelSig = null; RenderPanel(); }
            List<Dictionary<string, object>> list;
            try
            {
                // Runs the blocking GET off the UI thread.
                var env = await Task.Run(() => api.Get("/conversations/" + id + "/history"));
                list = U.A(env, "history");
            }
            catch { list = new List<Dictionary<string, object>>(); }
            histories[id] = list;
            histLoading.Remove(id);
            // activeId is checked again because the user may have switched conversations during
            // the await.
            if (activeId == id) { panelSig = null; RenderPanel(); }
        }

        async void ShowPastChat(Dictionary<string, object> h)
        {
            long hid = U.L(h, "id");
            try
            {
                var env = await Task.Run(() => api.Get("/conversations/" + hid + "/messages"));
                var conv = env["conversation"] as Dictionary<string, object>;
                var text = new StringBuilder();
                foreach (var m in U.A(env, "messages"))
                {
                    string dir = U.S(m, "direction");
                    // The sender label depends on direction. Incoming messages use the
                    // conversation name, and outgoing ones use the agent's name or "Agente" if
                    // that name is empty. Bot messages get a fixed label, and any other direction
                    // is shown as a note.
                    string who = dir == "in" ? ConvName(conv) : dir == "out" ? (AgentName(U.L(m, "agent_id")) != "" ? AgentName(U.L(m, "agent_id")) : "Agente") : dir == "bot" ? "Mensaje automático" : "Nota";
                    var body = U.S(m, "body");
                    var tran = U.S(m, "translated");
                    if (U.L(m, "deleted") != 0) body = "(mensaje borrado)";
                    // For incoming messages that have a translation, the translation is shown
                    // first and the original text follows in brackets with its language name.
                    if (dir == "in" && tran != "") body = tran + "   [" + U.LangName(U.S(m, "lang")) + ": " + body + "]";
                    // An attachment label is appended, using the file name if there is one and
                    // otherwise the media type.
                    if (U.S(m, "media_url") != "") body += (body != "" ? "  " : "") + "[adjunto: " + (U.S(m, "media_name") != "" ? U.S(m, "media_name") : U.S(m, "media_type")) + "]";
                    // created_at is read as Unix milliseconds and shown in local time to the
                    // minute.
                    text.Append("[").Append(DateTimeOffset.FromUnixTimeMilliseconds(U.L(m, "created_at")).LocalDateTime.ToString("dd/MM/yyyy HH:mm")).Append("] ").Append(who).Append(": ").Append(body).Append(Environment.NewLine);
                }
                string date = DateTimeOffset.FromUnixTimeMilliseconds(U.L(conv, "created_at")).LocalDateTime.ToString("dd/MM/yyyy");
                using (var f = new Form { Text = "Chat anterior · " + ConvName(conv) + " · " + date, Size = new Size(U.P(680), U.P(540)), StartPosition = FormStartPosition.CenterParent, Font = U.Base, Icon = Icon, MinimizeBox = false, ShowInTaskbar = false })
                {
                    // Any status other than resolved or closed is shown as open.
                    string status = U.S(conv, "status") == "resolved" ? "resuelto" : U.S(conv, "status") == "closed" ? "cerrado" : "abierto";
                    var head = new Label { Dock = DockStyle.Top, Height = U.P(30), Text = "  " + U.Channel(U.S(conv, "channel")) + " · " + status + " · solo lectura", ForeColor = U.Muted, TextAlign = ContentAlignment.MiddleLeft, BackColor = U.Paper };
                    var tb = new TextBox { Multiline = true, ReadOnly = true, ScrollBars = ScrollBars.Vertical, Dock = DockStyle.Fill, Text = text.Length > 0 ? text.ToString() : "(sin mensajes)", BackColor = Color.White, BorderStyle = BorderStyle.None, Font = U.Base };
                    f.Controls.Add(tb);
                    // The label is added after the text box so its top docking is applied first
                    // and the text box fills the remaining space.
                    f.Controls.Add(head);
                    // Clears the selection once the dialog is shown, so the text is not left
                    // selected and the view starts at the top.
                    f.Shown += (s, e) => { tb.SelectionStart = 0; tb.SelectionLength = 0; };
                    f.ShowDialog(this);
                }
            }
            catch (ApiException ex) { MessageBox.Show(this, ex.Message, U.App); }
        }

        #endregion

        #region Actualizaciones

        async Task UpdateTick()
        {
            if (JustUpdated)
            {
                JustUpdated = false;
                // This balloon appears only once per run because the flag is cleared first.
                tray.ShowBalloonTip(4000, U.App + " actualizado", "Ya tienes la versión " + Updater.Current + ".", ToolTipIcon.Info);
            }
            if (updReady != null)
            {
                // A downloaded update waits for a good moment, and no new check runs while it is
                // pending.
                if (GoodMomentToUpdate()) RestartForUpdate();
                return;
            }
            // Automatic checks run only once 60 minutes have passed since the last attempt.
            if ((DateTime.UtcNow - updChecked).TotalMinutes >= 60) await CheckUpdate(false);
        }

        async Task CheckUpdate(bool manual)
        {
            // Skipped while a check is running or an update is already waiting.
            if (updBusy || updReady != null) return;
            updBusy = true;
            // The time is recorded before the attempt, so a failed check also waits an hour.
            updChecked = DateTime.UtcNow;
            string exe = Application.ExecutablePath;
            string error = null;
            Updater.Release rel = null;
            try
            {
                try
                {
                    string server = Api.Normalize(cfg.Server);
                    rel = await Task.Run(() =>
                    {
                        // A release is downloaded next to the executable only when Check returns
                        // one.
                        var r = Updater.Check(server, Updater.Current, null);
                        if (r != null) Updater.Download(server, r, exe);
                        return r;
                    });
                }
                catch (Exception ex)
                {
                    error = ex.Message;
                    // WebExceptions are not logged, and other errors are.
                    if (!(ex is WebException)) Program.LogError(ex);
                }
            }
            finally { updBusy = false; }
            if (rel != null)
            {
                updReady = rel;
                updItem.Text = "Reiniciar para actualizar a la " + rel.VersionText;
                // A manual check that finds an update restarts right away.
                if (manual) RestartForUpdate();
                return;
            }
            // Manual checks always report a result. Automatic failures stay silent unless the
            // program folder can't be written to, and even then the tray warning is shown only
            // once.
            if (manual)
                MessageBox.Show(error == null ? "Tienes la última versión (" + Updater.Current + ")." : "No se ha podido comprobar o descargar la actualización:\n" + error, U.App);
            else if (error != null && !updWarned && !CanWrite(exe))
            {
                updWarned = true;
                tray.ShowBalloonTip(8000, "No se puede actualizar " + U.App, "La carpeta del programa no permite escribir. Muévelo a una carpeta tuya, por ejemplo en Documentos.", ToolTipIcon.Warning);
            }
        }

        async void RestartForUpdate()
        {
            if (updReady == null || updBusy) return;
            string exe = Application.ExecutablePath;
            try { Updater.Swap(exe); } catch (Exception ex)
            {
                // A failed swap is retried on later calls. It is abandoned after 30 failures or
                // once the ".new" file is gone, and then the pending update and menu text are
                // reset.
                if (++updFails >= 30 || !File.Exists(exe + ".new")) { Program.LogError(ex); updReady = null; updFails = 0; updItem.Text = "Buscar actualizaciones"; }
                return;
            }
            // updBusy stays true from here, which blocks further checks and restart attempts.
            updReady = null; updBusy = true;
            // If the window is hidden or minimized, the new process is started with --minimized.
            bool backInTray = !Visible || WindowState == FormWindowState.Minimized;
            for (int t = 0; t < 25; t++)
            {
                try
                {
                    // Launches the swapped executable from its own folder, then closes this
                    // instance.
                    Process.Start(new ProcessStartInfo(exe, "--updated" + (backInTray ? " --minimized" : "")) { UseShellExecute = false, WorkingDirectory = Path.GetDirectoryName(exe) });
                    quitting = true;
                    Close(); return;
                }
                catch (Win32Exception ex) { if (t == 24) Program.LogError(ex); }
                await Task.Delay(2000);
            }
            // Reached after 25 failed launches at 2-second intervals.
            updItem.Text = "Actualizado: vuelve a abrir el programa"; updItem.Enabled = false;
        }

        #endregion

        #region Solicitudes de acceso

        async void Decide(Dictionary<string, object> item, string action)
        {
            // Marks a request as in progress while the POST is pending.
            signupBusy = true;
            try
            {
                var env = await Task.Run(() => api.Post("/signups/" + U.L(item, "id"), new Dictionary<string, object> { { "action", action } }));
                // The server replies with the updated list of pending requests.
                signups = U.A(env, "signups");
                if (action == "enable") tray.ShowBalloonTip(4000, "Cuenta habilitada", U.S(item, "name") + " ya puede entrar.", ToolTipIcon.Info);
            }
            catch (ApiException ex)
            {
                MessageBox.Show(signupForm, ex.Message, "Solicitud de acceso", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                // Ya no está pendiente: fuera de la lista
                if (ex.Status == 404) signups = signups.Where(x => U.L(x, "id") != U.L(item, "id")).ToList();
            }
            finally { signupBusy = false; }
            // Every listed request is recorded as seen.
            foreach (var s in signups) signupsSeen.Add(U.L(s, "id"));
            // Shows the first remaining request along with the total count, or hides the form when
            // none remain.
            if (signups.Count > 0) signupForm.ShowItem(signups[0], signups.Count);
            else signupForm.Hide();
        }

        #endregion
    }
}
