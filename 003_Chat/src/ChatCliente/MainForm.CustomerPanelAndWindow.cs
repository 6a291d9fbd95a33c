using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using System.Windows.Forms;
using Microsoft.Win32;

namespace ChatCliente {
  internal partial class MainForm : Form {
    // ---- Panel derecho: información del cliente --------------------------
    // Se reconstruye sólo cuando cambian los datos importantes del chat
    // (no en cada minuto de reloj, para que no parpadee)
    private void RenderPanelCore() {
      Dictionary<string, object> c;
      if (activeId == 0 || !convs.TryGetValue(activeId, out c)) return;
      var ids = ActiveIds();
      var nm = PersonName(c, ids);
      var email = PersonField(c, ids, "email");
      var country = PersonField(c, ids, "country");
      // The active conversation is listed first. Distinct makes a channel and phone pair shared by
      // several linked chats produce only one row.
      var chs = ids.OrderBy(x => x == activeId ? 0 : 1).Select(ConvOf).Where(x => x != null)
                   .Select(x => U.S(x, "channel") + "|" + U.S(x, "phone")).Distinct().ToList();
      string lang = U.S(c, "lang");
      var collapsed = PanelCollapsedNow;
      List<Dictionary<string, object>> hist;
      histories.TryGetValue(activeId, out hist);
      bool histL = histLoading.Contains(activeId);
      var answers = new List<string[]>();
      var cs = new List<Dictionary<string, object>>();
      foreach (var x in ids) { var v = ConvOf(x); if (v != null) cs.Add(v); }
      cs = cs.OrderBy(x => U.L(x, "created_at")).ToList();
      foreach (var x in cs) {
        // Chats are taken oldest first. RemoveAll followed by Add lets the newest answer for a
        // label win and moves that label to the end.
        foreach (var a in U.A(x, "answers")) { answers.RemoveAll(p => p[0] == U.S(a, "label")); answers.Add(new string[] { U.S(a, "label"), U.S(a, "value") }); }
      }
      // La firma abarca todo lo que pinta el panel
      var sig = string.Join("|", new object[] {
        string.Join(";", answers.Select(x => x[0] + "=" + x[1])), activeId, collapsed, custFull.Width, custFull.Height,
        ActiveResolved(), nm, email, string.Join(",", chs), country, lang, U.L(c, "assigned_to"),
        hist == null ? -1 : hist.Count, histL, histOpen, permKey, bResolve.Enabled
      });
      if (sig == panelSig) return; // nada cambió: no tocar nada (cero parpadeo)
      // The signature is stored before anything is rebuilt. Callers that need a forced repaint set
      // panelSig to null first.
      panelSig = sig;
      bool resolved = ActiveResolved();
      var ch = U.S(c, "channel");

      // These shared buttons outlive each rebuild. They are kept out of the disposal and added
      // again below.
      var keep = new HashSet<Control> { bTransfer, bResolve, bEmail, bDelete,
                                        sTransfer, sResolve, sEmail, sHistory, sDelete, sHistoryCount };
      bResolve.Text = resolved ? "↺   Reabrir" : "✓   Resolver";
      tips.SetToolTip(sResolve, resolved ? "Volver a abrir la conversación" : "Marcar como resuelta");
      sResolve.Text = resolved ? "\uE7A7" : "\uE73E";

      int hn = hist == null ? 0 : hist.Count;
      if (collapsed) {
        // ----- Tira plegada: solo iconos -----
        custStrip.SuspendLayout();
        DisposeChildren(custStrip, keep);
        var pic = new PictureBox {
          Image = Flags.Circle(country, U.P(28), ch),
          SizeMode = PictureBoxSizeMode.CenterImage,
          Bounds = new Rectangle(U.P(7), U.P(12), U.P(30), U.P(30))
        };
        tips.SetToolTip(pic, nm + (country != "" ? " · " + Flags.Name(country) : ""));
        custStrip.Controls.Add(pic);
        int y = U.P(54);
        foreach (var b in new[] { sTransfer, sResolve, sEmail, sHistory, sDelete }) {
          // sHistory is always shown and the rest depend on permissions. y only advances for
          // buttons that are shown, so no gaps appear.
          bool show = b == sTransfer ? Can("transfer") : b == sResolve ? Can("resolve") :
                      b == sEmail ? Can("email") : b == sDelete ? Can("delete") : true;
          if (!show) continue;
          b.Location = new Point(U.P(6), y);
          custStrip.Controls.Add(b);
          y += b.Height + U.P(6);
        }
        tips.SetToolTip(sHistory, hist == null ? "Chats anteriores de este cliente"
          : hn == 0 ? "Sin chats anteriores"
          : (hn + (hn == 1 ? " chat anterior" : " chats anteriores")));
        stripHistCount = hn;
        sHistory.Invalidate();
        custStrip.ResumeLayout();
        return;
      }

      // ----- Panel completo -----
      custFull.SuspendLayout();
      DisposeChildren(custFull, keep);
      // The scrollbar width is always subtracted, so the layout doesn't shift when the scrollbar
      // appears.
      int cw = custFull.Width - SystemInformation.VerticalScrollBarWidth;   // ancho de la ventana, sin la barra
      int x0 = U.P(14), w = cw - U.P(22);
      int yy = U.P(18);

      var big = new PictureBox {
        Image = Flags.Circle(country, U.P(56), ch),
        SizeMode = PictureBoxSizeMode.CenterImage,
        Bounds = new Rectangle((cw - U.P(58)) / 2, yy, U.P(58), U.P(58))
      };
      custFull.Controls.Add(big);
      yy = big.Bottom + U.P(6);
      custFull.Controls.Add(new Label { Text = nm, Font = U.Bold, ForeColor = U.Ink,
        TextAlign = ContentAlignment.MiddleCenter, AutoEllipsis = true, UseMnemonic = false,
        Bounds = new Rectangle(x0, yy, w, U.P(22)) });
      yy += U.P(22);
      var flat = new List<string>();
      if (country != "") flat.Add(Flags.Name(country));
      if (lang != "") flat.Add(U.LangName(lang));
      custFull.Controls.Add(new Label { Text = flat.Count > 0 ? string.Join(" · ", flat) : U.Channel(ch), Font = U.Small, ForeColor = U.Muted,
        TextAlign = ContentAlignment.MiddleCenter, AutoEllipsis = true,
        Bounds = new Rectangle(x0, yy, w, U.P(18)) });
      yy += U.P(28);
      custFull.Controls.Add(new Panel { BackColor = U.Line2, Bounds = new Rectangle(x0, yy, w, 1) });
      yy += U.P(10);

      // Filas de datos
      Action<string, string, string> row = (icon, text, hint) => {
        var l = new Label { Text = icon + "   " + text, Font = U.Small, ForeColor = U.Muted,
          Tag = icon, AutoEllipsis = true, Bounds = new Rectangle(x0, yy, w, U.P(20)), TextAlign = ContentAlignment.MiddleLeft };
        // Clipboard errors are ignored, so the "Copiado" tip is simply skipped.
        if (hint != null) { tips.SetToolTip(l, hint + "\nDoble clic → copiar"); int ky = yy; l.DoubleClick += (s, e) => { try { Clipboard.SetText(hint); tips.Show("Copiado", custFull, ky - custFull.VerticalScroll.Value, 22, 1200); } catch { } }; l.Cursor = Cursors.Hand; }
        custFull.Controls.Add(l);
        yy += U.P(25);
      };
      foreach (var x in chs) { var pn = x.Split('|')[0]; var pi = x.Split('|')[1]; row(pn == "whatsapp" ? "\uE717" : (pn == "facebook" ? "\uE8BD" : "\uE774"), U.Channel(pn) + (pi != "" ? " · " + pi : ""), null); }
      if (email != "") row("\uE715", email, null);
      foreach (var f in answers) row("\uE8BD", f[0] + ": " + f[1], null);
      row("\uE823", "Inicio " + U.Time(U.L(c, "created_at")), null);
      long asg = U.L(c, "assigned_to");
      row("\uE77B", asg != 0 ? "Atiende: " + AgentName(asg) : "Sin asignar", null);
      string url = U.S(c, "page_url");
      if (ch == "web" && url != "") row("\uE774", "Desde: " + url, url);
      yy += U.P(4);

      // --- Chats anteriores de este cliente ---
      if (hist == null || histL) {
        custFull.Controls.Add(new Label { Text = "Buscando chats anteriores…", Font = U.Small, ForeColor = U.Muted,
          Bounds = new Rectangle(x0, yy, w, U.P(22)), TextAlign = ContentAlignment.MiddleLeft });
      } else if (hn == 0) {
        custFull.Controls.Add(new Label { Text = "Sin chats anteriores", Font = U.Small, ForeColor = U.Muted,
          Bounds = new Rectangle(x0, yy, w, U.P(22)), TextAlign = ContentAlignment.MiddleLeft });
      } else {
        var it = new Btn { Text = (histOpen ? "▴  " : "▾  ") + hn + (hn == 1 ? " chat anterior" : " chats anteriores"),
          Font = U.Small, ForeColor = U.BlueD, FlatStyle = FlatStyle.Flat, BackColor = Color.White,
          TextAlign = ContentAlignment.MiddleLeft, Cursor = Cursors.Hand, Bounds = new Rectangle(x0, yy, w, U.P(28)) };
        it.FlatAppearance.BorderColor = U.Line;
        it.FlatAppearance.MouseOverBackColor = U.Paper;
        tips.SetToolTip(it, "Conversaciones anteriores de este cliente (mismo correo, teléfono o remitente)");
        it.Click += (s, e) => { histOpen = !histOpen; panelSig = null; RenderPanel(); };
        custFull.Controls.Add(it);
        yy += U.P(32);
        if (histOpen) {
          foreach (var h2 in hist) {
            // A C# foreach variable is new on each pass, so each row's handler opens its own chat.
            Action<object, EventArgs> go = (s, e) => GoToChat(h2);
            string est = U.S(h2, "status") == "resolved" ? "resuelto" : (U.S(h2, "status") == "closed" ? "cerrado" : "abierto");
            // created_at is in Unix milliseconds and is shown as a local date.
            string fe = DateTimeOffset.FromUnixTimeMilliseconds(U.L(h2, "created_at")).LocalDateTime.ToString("dd/MM/yyyy");
            string meta = U.S(h2, "subject") + (U.S(h2, "agent") != "" ? " · " + U.S(h2, "agent") : "") + " · " + est;
            var bar = new Panel { BackColor = Color.FromArgb(181, 212, 244), Bounds = new Rectangle(x0, yy + U.P(2), U.P(2), U.P(34)) };
            var l1 = new LinkLabel { Text = fe + " · " + U.Channel(U.S(h2, "channel")), Font = U.SmallBold, LinkColor = U.Ink, ActiveLinkColor = U.Brand,
              LinkBehavior = LinkBehavior.HoverUnderline, AutoSize = false, UseMnemonic = false,
              Bounds = new Rectangle(x0 + U.P(8), yy, w - U.P(8), U.P(18)) };
            var l2 = new Label { Text = meta, Font = U.Small, ForeColor = U.Muted, AutoEllipsis = true, UseMnemonic = false,
              Cursor = Cursors.Hand, Bounds = new Rectangle(x0 + U.P(8), yy + U.P(18), w - U.P(8), U.P(18)) };
            tips.SetToolTip(l1, "Ir a este chat en la conversación");
            tips.SetToolTip(l2, meta);
            l1.LinkClicked += (s, e) => go(s, e);
            l2.Click += (s, e) => go(s, e);
            custFull.Controls.Add(bar); custFull.Controls.Add(l1); custFull.Controls.Add(l2);
            yy += U.P(42);
          }
        }
      }

      // --- Acciones al pie ---
      var act = new List<Button>();
      if (Can("transfer")) act.Add(bTransfer);
      if (Can("resolve")) act.Add(bResolve);
      if (Can("email")) act.Add(bEmail);
      if (Can("delete")) act.Add(bDelete);
      Func<Button, int> bh = (b) => (b == bTransfer ? U.P(40) : U.P(32));
      int total = act.Sum(bh) + U.P(6) * (act.Count - 1);
      // The buttons sit at the bottom of the panel unless the content reaches lower down. With
      // U.P(n) equal to n, a height of 600 and buttons of 40+32+32 with two gaps of 6 give 476,
      // unless the content ends below 460.
      int ay = Math.Max(yy + U.P(16), custFull.Height - total - U.P(8));
      foreach (var b in act) {
        b.Bounds = new Rectangle(x0, ay, w, bh(b));
        custFull.Controls.Add(b);
        ay += bh(b) + U.P(6);
      }
      custFull.ResumeLayout();
    }

    // Ir a un chat anterior en la conversación
    private void GoToChat(Dictionary<string, object> h) {
      var ctl = flow.Controls.Cast<Control>().FirstOrDefault(x => x.Name == "conv" + U.L(h, "id"));
      if (ctl == null) { ShowPastChat(h); return; }
      // ctl.Top is measured from the current scroll offset, so the scroll value is added to get
      // the absolute position.
      flow.AutoScrollPosition = new Point(0, flow.VerticalScroll.Value + ctl.Top);
    }

    // Arranque oculto: se crea la ventana sin mostrarla
    protected override void SetVisibleCore(bool value) {
      // Only the first show is suppressed. The handle is created so the hidden window exists, and
      // later Show calls behave normally.
      if (startHidden && value && !IsHandleCreated) { CreateHandle(); value = false; }
      base.SetVisibleCore(value);
    }

    // El usuario cerró la ventana: queda en la bandeja, sigue recibiendo
    protected override void OnFormClosing(FormClosingEventArgs e) {
      // Only a close by the user is turned into hiding. Closes from Windows, or after quitting is
      // set, go through.
      if (!quitting && e.CloseReason == CloseReason.UserClosing) {
        e.Cancel = true;
        Hide();
        tray.ShowBalloonTip(3000, U.App + " sigue activo", "Seguirás recibiendo los avisos. Para salir: clic derecho en este icono → Salir.", ToolTipIcon.Info);
        return;
      }
      Sounds.StopRing();
      tray.Visible = false;
      // Quedarse "desconectado" (sin esperar el timeout del servidor)
      if (me != null && !offline && !string.IsNullOrEmpty(api.Token)) {
        // The offline notice runs off the UI thread and is waited on for at most 2 seconds, so
        // closing can't hang. Errors are ignored.
        try { Task.Run(() => api.Post("/me/offline", null)).Wait(2000); } catch { }
      }
      base.OnFormClosing(e);
      // Traspasar la actualización ya descargada (si la hay) al salir
      if (!e.Cancel && updReady != null) {
        try { Updater.Swap(Application.ExecutablePath); updReady = null; }
        catch (Exception ex) { Program.LogError(ex); }
      }
    }

    // ====== Actualización del propio programa ============

    private static double IdleSeconds() {
      var li = new LastInput { cbSize = (uint)Marshal.SizeOf(typeof(LastInput)) };
      if (!Native(() => GetLastInputInfo(ref li))) return 0;
      // The subtraction is done in int and then cast to uint, so the elapsed time stays right when
      // the tick count wraps past int.MaxValue. For example, now 5000 and last input 2000 give 3.0
      // seconds. A failed call returns 0, which counts as not idle.
      return (uint)(Environment.TickCount - (int)li.dwTime) / 1000.0;
    }

    // Reiniciarse solo cuando no estorba: sin trabajo pendiente, conectado y, o bien la ventana
    // se usó por última vez hace un rato, o no hay nada más frente al escritorio
    private bool GoodMomentToUpdate() {
      if (ringing.Count > 0) return false;																 // llamada entrante
      if (input.Text.Trim() != "" || signupBusy || !bSend.Enabled || !bAttach.Enabled) return false;	// cualquier cosa a medio hacer
      if (Application.OpenForms.Cast<Form>().Any(f => f != this && f != ringForm && f != signupForm && f.Visible)) return false;	// envío, correo, transferir, ventana de llamada…
      // Without a remembered session, a restart would come back at the login screen.
      if (me != null && !cfg.Remember) return false;													 // sin sesión que recordar, se volvería al login
      // When another app is in front, one idle minute is enough if this window is hidden or
      // minimized. Otherwise three minutes are needed.
      return (ActiveForm == null && (!Visible || WindowState == FormWindowState.Minimized || IdleSeconds() > 60)) || IdleSeconds() > 180; // el teclado lleva un minuto quieto (si no está en primer plano) o tres minutos (si lo está)
    }

    // ¿Se puede escribir junto al ejecutable?
    private static bool CanWrite(string exe) {
      // Any exception, such as a denied write or a read-only folder, gives false.
      try { string z = exe + ".tmp"; File.WriteAllText(z, "");
            File.Delete(z); return true; } catch { return false; }
    }

    // Actualiza la cola; si llega una solicitud nueva, avisa con pitido
    // y muestra la ventana de solicitudes
    private void UpdateSignups(List<Dictionary<string, object>> list) {
      if (signupBusy) return;	// no tocar la ventana mientras se está confirmando o descartando una
      signups = list;
      if (list.Count == 0) {
        if (signupForm != null) signupForm.Hide();
        return;
      }
      // Count is used instead of Any because Any would stop at the first unseen id. Count runs the
      // Add for every item, so every id is recorded as seen, and nuevo is true if at least one was
      // new.
      bool nuevo = list.Count(x => signupsSeen.Add(U.L(x, "id"))) > 0;
      if (signupForm == null)
        signupForm = new SignupForm { Decide = Decide };
      if (nuevo) {
        if (!cfg.Muted) Sounds.Ping();
        // The window shows the head of the list, which isn't necessarily the new item.
        signupForm.ShowItem(list[0], list.Count);
      } else if (signupForm.Visible && !list.Any((x) => U.L(x, "id") == U.L(signupForm.Item, "id"))) {
        signupForm.ShowItem(list[0], list.Count);   // el de la ventana ya lo procesó otro
      }
    }

    // Traer la ventana a primer plano (desde el icono de la bandeja)
    private void ShowMain() {
      startHidden = false;
      if (!ShowInTaskbar) ShowInTaskbar = true;
      Show();
      if (WindowState == FormWindowState.Minimized || Native(() => IsIconic(Handle))) {
        // Restoring through Win32 also covers a window that is iconic while WindowState disagrees.
        Native(() => ShowWindow(Handle, 9));    // SW_RESTORE
        WindowState = FormWindowState.Normal;
      }
      Activate();
      Native(() => SetForegroundWindow(Handle));
    }

    // Mostrar la ventana en la pantalla de inicio de sesión (misma ventana, sin duplicados)
    private void ShowLogin(string error) {
      // The timer stops so nothing syncs while no one is logged in.
      timer.Stop();
      me = null;
      if (signupForm != null) signupForm.Hide();
      // Clearing this makes the next session's pending requests count as new.
      signupsSeen.Clear();
      Hide();
      startHidden = false;
      WindowState = FormWindowState.Normal;
      using (var lf = new LoginForm(cfg)) {
        if (error != null) lf.LErr.Text = error;
        lf.BOk.Click += (o, e) => OnLoginClick(lf);
        if (lf.ShowDialog() != DialogResult.OK) {
          // quitting makes the close exit the app instead of going to the tray.
          quitting = true;
          Close();
          return;
        }
      }
      StartSession(me);
    }

    // Entrar con una sesión ya abierta: arranca la bandeja, el panel y el bucle de avisos
    private void StartSession(Dictionary<string, object> agent) {
      me = agent;
      // Every per-session cache is emptied before the new agent's data arrives.
      convs.Clear(); msgs.Clear(); unread.Clear(); ringing.Clear(); seenIn.Clear(); thread.Clear(); histories.Clear();
      BuildPeople();
      since = 0; firstSync = true; activeId = 0; syncCount = 0; offline = false;
      ApplyOnlineUi();
      Text = U.App + " — " + U.S(me, "name");
      tray.Text = U.Cut(U.App);
      ApplyPerms();
      templates.Clear();
      chatPanel.Visible = false;
      empty.Visible = true;
      if (startHidden) {
        startHidden = false;
        tray.ShowBalloonTip(3000, U.App, "Conectado como " + U.S(me, "name") + ". Recibirás los avisos de chat aquí.", ToolTipIcon.Info);
      } else ShowMain();
      timer.Start();
      Sync();
    }

    // ¿Puede este agente usar una función? (perms del servidor; respaldo por rol)
    private bool Can(string perm) {
      if (me == null) return false;
      object p;
      // If the server sends a perms array, only that array counts, and an empty array allows
      // nothing. The role rules below apply only when perms is missing.
      if (me.TryGetValue("perms", out p) && p is object[])
        return ((object[])p).Any(x => Convert.ToString(x) == perm);
      string r = U.S(me, "role");
      // Under the role rules, sales can't transfer or delete, only receptionists get templates,
      // and every other permission is allowed.
      if (perm == "transfer" || perm == "delete") return r != "sales";
      return perm == "templates" ? r == "receptionist" : true;
    }

    private void ApplyPerms() {
      templatesShown = Can("templates");
      bTemplates.Visible = templatesShown;
      LayoutCompose();
      headTransferShown = Can("transfer");
      bHeadTransfer.Visible = headTransferShown;
      LayoutHead();
      // El panel cambia de forma mostrando y ocultando botones: recolocar siempre lo visible
      object perms;
      // The permissions go into the panel signature, so the panel is rebuilt whenever they change.
      // Without a perms array the key is empty.
      permKey = me != null && me.TryGetValue("perms", out perms) && perms is object[] ? string.Join(",", ((object[])perms).Select(Convert.ToString)) : "";
      panelSig = null;
      RenderPanel();
      list.Invalidate();
    }
  }
}
