/*
 * Restores or starts the user's session with the chat server, keeps local state in step through
 * periodic syncs, and handles taking incoming calls. ResumeSession reuses the saved token and
 * retries when the server cannot be reached. OnLoginClick runs the login, asking for a code while
 * the server answers 428, and saves the settings only after it succeeds. Sync uses the syncing
 * flag so runs do not overlap, and a 401 sends the user back to login. AcceptNext and Accept take
 * the queued conversation with the lowest RingOrder off the ringing set.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace ChatCliente
{
    /// <summary>El <b>Chat</b>: ventana principal + conexión con el servidor + icono de bandeja + aviso de llamadas entrantes.</summary>
    partial class MainForm : Form
    {
        // ---------------------------------------------------------------- sesión

        private async void ResumeSession()
        {
            if (string.IsNullOrEmpty(cfg.Token))
            {
                ShowLogin(null);
                return;
            }
            try
            {
                // If Normalize throws on the saved server address, the session cannot resume, so
                // the login form is shown instead.
                api.Base = Api.Normalize(cfg.Server);
            }
            catch
            {
                ShowLogin(null);
                return;
            }
            api.Token = cfg.Token;

            // This loop only ends by returning: after the user info is fetched, on a non-transient
            // error, or once a session has started or the token has been cleared during the wait.
            for (int attempt = 0; ; attempt++)
            {
                try
                {
                    Dictionary<string, object> r = await Task.Run(() => FetchMe());
                    // The me check skips StartSession if a login already produced a session while
                    // FetchMe was running; an empty token means a logout happened in the meantime.
                    if (me == null && !string.IsNullOrEmpty(api.Token))
                        StartSession(r["agent"] as Dictionary<string, object>);
                    return;
                }
                catch (ApiException ex)
                {
                    // Status 0 and 5xx responses fall through and are retried. Any other status
                    // means the token was refused, so the user must log in again.
                    if (ex.Status != 0 && ex.Status < 500)
                    {
                        ShowLogin(null);
                        return;
                    }
                }
                catch (Exception ex)
                {
                    Program.LogError(ex);
                    ShowLogin(null);
                    return;
                }

                // This is checked both before and after the delay because login or logout can run
                // while this method awaits.
                if (me != null || string.IsNullOrEmpty(api.Token)) return;
                status.Text = "Sin conexión con el servidor, reintentando…";
                tray.Text = U.Cut(U.App + " (sin conexión)");
                // The backoff grows by 5 s per attempt and is capped at 60 s: attempt 0 waits 5 s,
                // attempt 2 waits 15 s, and attempt 11 onward waits 60 s.
                await Task.Delay(Math.Min(60, 5 + attempt * 5) * 1000);
                if (me != null || string.IsNullOrEmpty(api.Token)) return;
            }
        }

        private async void OnLoginClick(LoginForm lf)
        {
            lf.LErr.Text = "";
            lf.BOk.Enabled = false;
            lf.BOk.Text = "Conectando…";
            try
            {
                try
                {
                    string server = Api.Normalize(lf.TServer.Text);
                    string email = lf.TEmail.Text.Trim();
                    string pass = lf.TPass.Text;
                    // A separate Api object leaves the shared api untouched until the login
                    // succeeds.
                    var a = new Api();
                    a.Base = server;
                    Dictionary<string, object> r = null;
                    string code = "";
                    string prompt = null;

                    // The first request sends an empty code. A 428 reply stores the server's
                    // message as the prompt and asks for a code; any other ApiException goes to
                    // the outer catch.
                    while (r == null)
                    {
                        try
                        {
                            r = await Task.Run(() => a.Post("/auth/login", new Dictionary<string, object>
                            {
                                { "email", email },
                                { "password", pass },
                                { "code", code }
                            }));
                        }
                        catch (ApiException ex)
                        {
                            if (ex.Status != 428) throw;
                            prompt = ex.Message;
                        }
                        // The code is assigned inside the condition. An empty answer from
                        // CodeDialog cancels the login.
                        if (r == null && (code = CodeDialog.Ask(lf, prompt)) == "")
                        {
                            lf.LErr.Text = "Acceso cancelado.";
                            return;
                        }
                    }

                    cfg.Server = server;
                    cfg.Email = email;
                    cfg.Token = U.S(r, "token");
                    cfg.Remember = lf.CRemember.Checked;
                    cfg.Save();
                    // The startup setting is only changed when the checkbox differs from the
                    // current state.
                    if (lf.CStartup.Checked != Config.StartupEnabled)
                    {
                        Config.SetStartup(lf.CStartup.Checked);
                        startupItem.Checked = lf.CStartup.Checked;
                    }
                    api.Base = server;
                    api.Token = cfg.Token;
                    me = r["agent"] as Dictionary<string, object>;
                    // Setting DialogResult tells the caller that the login succeeded. The main api
                    // then already holds the new base address and token.
                    lf.DialogResult = DialogResult.OK;
                }
                catch (ApiException ex)
                {
                    lf.LErr.Text = ex.Message;
                }
            }
            finally
            {
                // This runs on every path, including cancel and errors, so the button is
                // re-enabled and the password field is always cleared.
                lf.BOk.Enabled = true;
                lf.BOk.Text = "Entrar";
                lf.TPass.Text = "";
            }
        }

        private async void Logout()
        {
            // The timer is stopped first so that no sync tick runs while logging out.
            timer.Stop();
            Sounds.StopRing();
            ringForm.Hide();
            try
            {
                // Errors from the server-side logout are ignored, so the local token is always
                // cleared.
                await Task.Run(() => PostLogout());
            }
            catch
            {
            }
            cfg.Token = "";
            cfg.Save();
            api.Token = "";
            ShowLogin(null);
        }

        private async void ToggleOffline()
        {
            if (me == null) return;
            if (!offline)
            {
                // Going offline clears the ringing set, so pending calls stop being announced.
                offline = true;
                timer.Stop();
                ringing.Clear();
                UpdateRinging();
                ApplyOnlineUi();
                try
                {
                    await Task.Run(() => PostOffline());
                }
                catch
                {
                }
            }
            else
            {
                offline = false;
                ApplyOnlineUi();
                timer.Start();
                // Going back online syncs right away instead of waiting for the next timer tick.
                await Sync();
            }
        }

        // ---------------------------------------------------------------- sincronización

        private async Task Sync()
        {
            // The syncing flag stops overlapping runs when the timer fires while a request is
            // still pending.
            if (syncing || me == null || offline) return;
            syncing = true;
            try
            {
                try
                {
                    syncCount++;
                    // The sync is full (since=0) on the first run and on every 30th run that
                    // passes the guard, such as runs 30 and 60. All other runs are incremental.
                    bool full = since == 0L || syncCount % 30 == 0;
                    string path = "/sync?since=" + (full ? 0L : since);
                    Dictionary<string, object> r = await Task.Run(() => api.Get(path));
                    status.Text = U.B(r, "business_open") ? "  ● Conectado · En horario laboral" : "  ● Conectado · Fuera de horario";
                    status.ForeColor = Color.FromArgb(26, 127, 55);
                    // The second argument is true only for the periodic full resync, not for the
                    // initial load where since is still 0.
                    Apply(r, full && since != 0L);
                }
                catch (ApiException ex)
                {
                    if (ex.Status == 401)
                    {
                        cfg.Token = "";
                        cfg.Save();
                        ShowLogin("La sesión ha caducado. Vuelve a entrar.");
                        return;
                    }
                    status.Text = "  ⚠ Sin conexión con el servidor, reintentando…";
                    status.ForeColor = Color.FromArgb(198, 40, 40);
                }
            }
            finally
            {
                // The flag is reset on every exit, including the 401 return.
                syncing = false;
            }
        }

        /// <summary>
        /// Only ApiException is swallowed here; any other exception still reaches the caller.
        /// </summary>
        private async Task TryLoadThread(long id)
        {
            try
            {
                await Reload(id);
            }
            catch (ApiException)
            {
            }
        }

        // ---------------------------------------------------------------- llamadas entrantes

        private async void AcceptNext()
        {
            if (ringing.Count == 0) return;
            // The conversation with the lowest RingOrder value is accepted first.
            long id = ringing.OrderBy(x => RingOrder(x)).First();
            ShowMain();
            await Accept(id);
            // OpenChat runs even if Accept failed and showed an error box.
            OpenChat(id);
        }

        private async Task Accept(long id)
        {
            try
            {
                Dictionary<string, object> r = await Task.Run(() => api.Post("/conversations/" + id + "/accept", null));
                // The cached conversation is replaced by the server's copy before the list is
                // redrawn.
                convs[id] = r["conversation"] as Dictionary<string, object>;
                ringing.Remove(id);
                UpdateRinging();
                RenderList();
            }
            catch (ApiException ex)
            {
                MessageBox.Show(this, ex.Message, U.App);
            }
        }
    }
}
