/*
 * Declares the main window's state and builds its whole interface in the constructor. The fields
 * hold chat data keyed by long ids in dictionaries and sets, plus every control, menu, icon and
 * timer the window uses. The constructor lays out the conversation list on the left, the status
 * bar with the search box and the connection button, and the chat area with its header, messages,
 * reply bar, compose box and customer panel. It wires every button, menu item and timer to the
 * form's methods. Only after that does it start the update timer and schedule ResumeSession on a
 * one-shot 50 ms timer, so loading the session happens after the window exists.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;
using System.Windows.Forms;
using WinForms = System.Windows.Forms;

namespace ChatCliente {

    // ---------------------------------------------------------------- interfaz

    internal partial class MainForm : Form {
        /// <summary>
        /// Settings are loaded once when the form is built, and the emoji, mute and startup
        /// handlers below write back to this same instance.
        /// </summary>
        private Config cfg = Config.Load();
        private Api api = new Api();
        private Dictionary<long, Dictionary<string, object>> convs = new Dictionary<long, Dictionary<string, object>>();
        private Dictionary<long, List<Dictionary<string, object>>> msgs = new Dictionary<long, List<Dictionary<string, object>>>();
        private Dictionary<long, int> unread = new Dictionary<long, int>();
        /// <summary>
        /// Ids in this set drive the list click handler below: clicking the open chat's row reopens
        /// that row when another of its ids is in this set.
        /// </summary>
        private HashSet<long> ringing = new HashSet<long>();
        private HashSet<long> seenIn = new HashSet<long>();
        private List<Dictionary<string, object>> agents = new List<Dictionary<string, object>>();
        private bool firstSync = true;
        /// <summary>
        /// DateTime.MinValue means no snooze. The "later" link on the ring window moves this two
        /// minutes past the current time.
        /// </summary>
        private DateTime snoozeUntil = DateTime.MinValue;
        private ToolStripMenuItem startupItem = new ToolStripMenuItem("Iniciar con Windows");
        private ConvListBox list = new ConvListBox { Dock = DockStyle.Fill, DrawMode = DrawMode.OwnerDrawVariable, BorderStyle = BorderStyle.None, IntegralHeight = false };
        /// <summary>
        /// Holds header keys of collapsed list groups. Selecting a header toggles its key, and the
        /// "done" group starts out collapsed.
        /// </summary>
        private HashSet<string> collapsedGroups = new HashSet<string> { "done" };
        private TextBox search = new TextBox { Font = U.Base };
        private long waitMinutes = 5;
        private Panel head = new Panel { Dock = DockStyle.Top, BackColor = Color.White };
        private PictureBox picHead = new PictureBox { SizeMode = PictureBoxSizeMode.CenterImage };
        private Label lTitle = new Label { Font = U.Title, AutoSize = false, AutoEllipsis = true, ForeColor = U.Ink, UseMnemonic = false };
        private Label lSub = new Label { Font = U.Small, ForeColor = U.Muted, AutoSize = false, AutoEllipsis = true, UseMnemonic = false };
        private Label lWait = new Label { Font = U.SmallBold, AutoSize = true, Padding = new Padding(6, 2, 6, 2), Visible = false };
        private ToolTip tips = new ToolTip();
        private RowList flow = new RowList { Dock = DockStyle.Fill, BackColor = Color.FromArgb(245, 244, 240), Padding = new Padding(10) };
        /// <summary>
        /// Height 0 keeps the warning strip docked but taking no room until it is given a height.
        /// </summary>
        private Label lWarn = new Label { Dock = DockStyle.Bottom, Height = 0, BackColor = Color.FromArgb(255, 244, 229), ForeColor = Color.FromArgb(181, 71, 8), Padding = new Padding(8, 4, 8, 4), AutoSize = false };
        private Panel compose = new Panel { Dock = DockStyle.Bottom, BackColor = Color.White };
        private TextBox input = new TextBox { Multiline = true, Font = new Font("Segoe UI", 10.5f) };
        private Panel cust = new Panel { Dock = DockStyle.Right, BackColor = Color.White };
        private Panel custFull = new Panel { Dock = DockStyle.Fill, AutoScroll = true, BackColor = Color.White };
        private Panel custStrip = new Panel { Dock = DockStyle.Fill, BackColor = Color.White, Visible = false };
        private Button bTransfer = new Btn { Text = "⇄   Transferir", FlatStyle = FlatStyle.Flat, TextAlign = ContentAlignment.MiddleLeft, BackColor = Color.White };
        private Button bResolve = new Btn { Text = "✓   Resolver", FlatStyle = FlatStyle.Flat, TextAlign = ContentAlignment.MiddleLeft, BackColor = Color.White };
        private Button bEmail = new Btn { Text = "✉   Enviar por correo", FlatStyle = FlatStyle.Flat, TextAlign = ContentAlignment.MiddleLeft, BackColor = Color.White };
        private Button bDelete = new Btn { Text = "✕   Borrar", FlatStyle = FlatStyle.Flat, TextAlign = ContentAlignment.MiddleLeft, BackColor = Color.White, ForeColor = Color.FromArgb(163, 45, 45) };
        private Label sHistoryCount = new Label { Font = new Font("Segoe UI", 7f, FontStyle.Bold), ForeColor = Color.White, BackColor = U.BlueD, AutoSize = false, TextAlign = ContentAlignment.MiddleCenter, Visible = false };
        private Dictionary<long, List<Dictionary<string, object>>> histories = new Dictionary<long, List<Dictionary<string, object>>>();
        private HashSet<long> histLoading = new HashSet<long>();
        private ContextMenuStrip templatesMenu = new ContextMenuStrip();
        private List<Dictionary<string, object>> templates = new List<Dictionary<string, object>>();
        private Panel chatPanel = new Panel { Dock = DockStyle.Fill, Visible = false };
        private WatermarkLabel empty = new WatermarkLabel { Text = "Selecciona un chat de la lista", Dock = DockStyle.Fill,
                                                             TextAlign = ContentAlignment.MiddleCenter, ForeColor = Color.Gray,
                                                             BackColor = Color.FromArgb(245, 244, 240) };
        private Label status = new Label { Dock = DockStyle.Fill, ForeColor = Color.DimGray, TextAlign = ContentAlignment.MiddleLeft, UseMnemonic = false };
        private Panel statusBar = new Panel { Dock = DockStyle.Top, BackColor = Color.White };
        private Button bOnline = new Btn { Text = "⏻ Desconectarme", Dock = DockStyle.Right, FlatStyle = FlatStyle.Flat, BackColor = Color.White };
        private ToolStripMenuItem onlineItem = new ToolStripMenuItem("Desconectarme");
        private HashSet<long> rendered = new HashSet<long>();
        private List<Dictionary<string, object>> typing = new List<Dictionary<string, object>>();
        private string typingSig = "";
        private DateTime typedAt = DateTime.MinValue;
        private Dictionary<long, string> personOf = new Dictionary<long, string>();
        private Dictionary<string, List<Dictionary<string, object>>> people = new Dictionary<string, List<Dictionary<string, object>>>();
        private Dictionary<long, Dictionary<string, object>> thread = new Dictionary<long, Dictionary<string, object>>();
        /// <summary>
        /// Like lWarn, the reply bar starts at height 0 so it takes no space in the chat area.
        /// </summary>
        private Panel replyBar = new Panel { Dock = DockStyle.Bottom, Height = 0, BackColor = U.Paper };
        private LinkLabel lReply = new LinkLabel { Font = U.Small, AutoSize = false, AutoEllipsis = true, TextAlign = ContentAlignment.MiddleLeft, LinkColor = U.BlueD, ActiveLinkColor = U.Brand, LinkBehavior = LinkBehavior.HoverUnderline, UseMnemonic = false };
        private LinkLabel lReplyNew = new LinkLabel { Font = U.SmallBold, AutoSize = true, LinkColor = U.AmberD, ActiveLinkColor = U.Brand, LinkBehavior = LinkBehavior.AlwaysUnderline, UseMnemonic = false };
        private ContextMenuStrip replyMenu = new ContextMenuStrip();
        private ContextMenuStrip msgMenu = new ContextMenuStrip();
        private NotifyIcon tray = new NotifyIcon();
        private Icon icoNormal = U.MakeIcon(false);
        private Icon icoAlert = U.MakeIcon(true);
        private Icon icoOffline = Icon.FromHandle(BrandIcon.Render(32, Color.FromArgb(150, 156, 168)).GetHicon());
        private RingForm ringForm = new RingForm();
        /// <summary>
        /// The three timers tick at different rates: every 2 s, every 500 ms for the tray blink,
        /// and every 20 s for updTimer. Only updTimer is started here; the sync timer starts with
        /// the session.
        /// </summary>
        private WinForms.Timer timer = new WinForms.Timer { Interval = 2000 };
        private WinForms.Timer trayBlink = new WinForms.Timer { Interval = 500 };
        private WinForms.Timer updTimer = new WinForms.Timer { Interval = 20000 };
        private ToolStripMenuItem updItem = new ToolStripMenuItem("Buscar actualizaciones");
        private DateTime updChecked = DateTime.MinValue;
        private List<Dictionary<string, object>> signups = new List<Dictionary<string, object>>();
        private HashSet<long> signupsSeen = new HashSet<long>();

        /// <summary>
        /// The minimized argument is only stored in startHidden here. The window's size and
        /// position are set before any child control is added.
        /// </summary>
        public MainForm(bool minimized) {
            Text = U.App; Font = U.Base; Icon = icoNormal;
            Size = new Size(U.P(1120), U.P(720));
            MinimumSize = new Size(U.P(780), U.P(480));
            StartPosition = FormStartPosition.CenterScreen;
            startHidden = minimized;

            var left = new Panel { Dock = DockStyle.Left, Width = U.P(270), BackColor = Color.White };
            left.Controls.Add(list);
            left.Paint += (s, e) => { using (var p = new Pen(U.Line)) e.Graphics.DrawLine(p, left.Width - 1, 0, left.Width - 1, left.Height); };
            // Header rows are 28 high and chat rows 58, both through U.P. The bounds check gives
            // the chat-row height to any index outside the list.
            list.MeasureItem += (s, e) => { e.ItemHeight = (e.Index >= 0 && e.Index < list.Items.Count && list.Items[e.Index] is HeaderItem) ? U.P(28) : U.P(58); };
            list.DrawItem += DrawConv;
            // The trash icon applies only to chat rows, never to headers, and only while
            // Can("delete") allows it. TrashClicked checks the index again before it deletes by
            // the row's Id.
            list.CanTrash = i => i >= 0 && i < list.Items.Count && list.Items[i] is ConvItem && Can("delete");
            list.TrashClicked += i => { var item = (i >= 0 && i < list.Items.Count) ? list.Items[i] as ConvItem : null; if (item != null) DoDelete(item.Id); };
            // Seleccionar una cabecera pliega o despliega su grupo; seleccionar un
            // chat que no está abierto lo abre.
            list.SelectedIndexChanged += (s, e) => {
                // Rebuilding the list changes the selection, so changes made while renderingList
                // is set are ignored; otherwise a rebuild would toggle groups or reopen chats.
                if (renderingList) return;
                var header = list.SelectedItem as HeaderItem;
                // Remove returns false when the key is absent, so the Add runs only then; together
                // the two calls flip the group's state.
                if (header != null) { if (!collapsedGroups.Remove(header.Key)) collapsedGroups.Add(header.Key); RenderList(); return; }
                // A row can stand for several conversation ids. The chat is opened only if none of
                // them is the active one, so reselecting the open row does nothing.
                var c = list.SelectedItem as ConvItem; if (c != null && !c.Ids.Contains(activeId)) OpenChat(c.Id);
            };
            // Un clic en la fila del chat abierto, si su grupo tiene otro chat sonando,
            // abre el chat de esa fila.
            list.MouseClick += (s, e) => {
                int index = list.IndexFromPoint(e.Location);
                var item = (index >= 0 && index < list.Items.Count) ? list.Items[index] as ConvItem : null;
                // Only left clicks count. The row must hold the active chat and at least one other
                // id that is ringing.
                if (item != null && e.Button == MouseButtons.Left && item.Ids.Contains(activeId)
                    && item.Ids.Any(x => x != activeId && ringing.Contains(x)))
                    OpenChat(item.Id);
            };

            // Cabecera: identidad y tiempo de espera a la izquierda, acciones a la
            // derecha. Se reordena al cambiar de tamaño.
            head.Height = U.P(60);
            bPanel = U.IconButton("\uE89F", "Plegar o desplegar la ficha del cliente", tips);
            bPanel.Click += (s, e) => TogglePanel();
            head.Controls.AddRange(new Control[] { picHead, lTitle, lSub, lWait, bPanel });
            head.Resize += (s, e) => LayoutHead();
            head.Paint += (s, e) => { using (var p = new Pen(U.Line)) e.Graphics.DrawLine(p, 0, head.Height - 1, head.Width, head.Height - 1); };
            // When flags load, the list is repainted and panelSig is cleared. The header is
            // re-rendered only if a chat is open, since activeId 0 means none is.
            Flags.Loaded += () => { list.Invalidate(); panelSig = null; if (activeId != 0) RenderHead(); };

            // Caja de redacción: adjuntar, plantillas, emojis, texto y enviar.
            compose.Height = U.P(62);
            bAttach = U.IconButton("\uE723", "Adjuntar archivo (imagen, audio, vídeo o documento). También puedes arrastrarlo aquí.", tips);
            bTemplates = U.IconButton("\uE8A5", "Plantillas de respuesta", tips);
            bTemplates.Visible = false;
            bEmoji = U.IconButton("\uE76E", "Emojis", tips);
            bEmoji.AccessibleName = "Emojis";
            Emoji.LoadRecent(cfg.Emojis);
            // Recent emojis are read from cfg first. Each change is stored back as one
            // space-separated string and saved right away.
            Emoji.Attach(bEmoji, input, () => { cfg.Emojis = string.Join(" ", Emoji.Recent.ToArray()); cfg.Save(); });
            bSend = new Btn { Text = "\uE724", Font = U.Icons, Size = new Size(U.P(38), U.P(38)), FlatStyle = FlatStyle.Flat,
                BackColor = U.Brand, ForeColor = U.BrandInk, Cursor = Cursors.Hand, TabStop = false };
            bSend.FlatAppearance.BorderSize = 0;
            bSend.FlatAppearance.MouseOverBackColor = U.BrandD;
            ((Btn)bSend).Circle = true;
            inputField = new Field(input);
            input.TextChanged += (s, e) => { LayoutCompose(); SendTyping(); };
            tips.SetToolTip(bSend, "Enviar (Intro). Mayús + Intro: nueva línea");
            compose.Controls.AddRange(new Control[] { bAttach, bTemplates, bEmoji, inputField, bSend });
            compose.Resize += (s, e) => LayoutCompose();
            compose.Paint += (s, e) => { using (var p = new Pen(U.Line)) e.Graphics.DrawLine(p, 0, 0, compose.Width, 0); };
            bSend.Click += (s, e) => SendText();
            bAttach.Click += (s, e) => SendFile();
            bTemplates.Click += OnTemplatesClick;
            // Enter alone sends and suppresses the key press so no newline reaches the multiline
            // box. Shift+Enter is not handled here, so it inserts a line break.
            input.KeyDown += (s, e) => { if (e.KeyCode == Keys.Return && !e.Shift) { e.SuppressKeyPress = true; SendText(); } };

            // The four wide panel buttons share size, border, hover color and padding. The lines
            // after this one then recolor Resolve and Transfer.
            foreach (var a in new Button[] { bTransfer, bResolve, bEmail, bDelete }) {
                a.Size = new Size(U.P(192), U.P(32));
                a.FlatAppearance.BorderColor = U.Line;
                a.FlatAppearance.MouseOverBackColor = U.Paper;
                a.Cursor = Cursors.Hand;
                a.Padding = new Padding(U.P(6), 0, 0, 0);
            }
            bResolve.FlatAppearance.BorderColor = Color.FromArgb(151, 196, 89);
            bResolve.ForeColor = U.GreenD;
            bTransfer.BackColor = U.BlueL; bTransfer.ForeColor = U.BlueD; bTransfer.Font = U.Bold;
            bTransfer.FlatAppearance.BorderColor = U.Blue;
            bTransfer.FlatAppearance.MouseOverBackColor = Color.FromArgb(181, 212, 244);

            sTransfer = U.IconButton("\uE8AB", "Transferir a otro compañero", tips);
            sResolve = U.IconButton("\uE73E", "Marcar como resuelta", tips);
            sEmail = U.IconButton("\uE715", "Enviar la conversación por correo", tips);
            sHistory = U.IconButton("\uE81C", "Chats anteriores de este cliente", tips);
            ((Btn)sHistory).Extra = g => {
                // The badge is drawn only for a positive count. It sits in a 13-unit circle at the
                // button's top-right, and any count above 9 shows as "9+"; for example, 12 is
                // drawn as "9+".
                if (stripHistCount <= 0) return;
                var circle = new Rectangle(sHistory.Width - U.P(14), U.P(1), U.P(13), U.P(13));
                g.SmoothingMode = SmoothingMode.AntiAlias;
                using (var fill = new SolidBrush(U.Blue)) g.FillEllipse(fill, circle);
                // The hidden sHistoryCount label serves only as the source of the badge's font.
                TextRenderer.DrawText(g, stripHistCount > 9 ? "9+" : stripHistCount.ToString(), sHistoryCount.Font,
                    circle, Color.White, TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter | TextFormatFlags.NoPadding);
            };
            sDelete = U.IconButton("\uE74D", "Borrar definitivamente esta conversación", tips);
            sResolve.ForeColor = U.GreenD; sDelete.ForeColor = Color.FromArgb(163, 45, 45);
            sTransfer.BackColor = U.Blue; sTransfer.ForeColor = Color.White;
            sTransfer.FlatAppearance.BorderColor = U.Blue; sTransfer.FlatAppearance.MouseOverBackColor = U.BlueD;
            bHeadTransfer = new Btn { Text = "⇄  Transferir", Font = U.SmallBold, AutoSize = true,
                AutoSizeMode = AutoSizeMode.GrowAndShrink, FlatStyle = FlatStyle.Flat,
                BackColor = U.Blue, ForeColor = Color.White, Cursor = Cursors.Hand, TabStop = false,
                Padding = new Padding(U.P(6), U.P(2), U.P(6), U.P(2)), Visible = false };
            bHeadTransfer.FlatAppearance.BorderColor = U.Blue;
            bHeadTransfer.FlatAppearance.MouseOverBackColor = U.BlueD;
            tips.SetToolTip(bHeadTransfer, "Transferir la conversación a otro compañero conectado");
            bHeadTransfer.Click += (s, e) => DoTransfer();
            head.Controls.Add(bHeadTransfer);
            tips.SetToolTip(bTransfer, "Transferir la conversación a otro compañero conectado");
            tips.SetToolTip(bResolve, "Marcar la conversación como resuelta (deja de contar el tiempo de respuesta)");
            tips.SetToolTip(bEmail, "Enviar la conversación por correo electrónico");
            tips.SetToolTip(bDelete, "Borrar definitivamente esta conversación");
            bTransfer.Click += (s, e) => DoTransfer();
            sTransfer.Click += (s, e) => DoTransfer();
            bResolve.Click += (s, e) => DoResolve();
            sResolve.Click += (s, e) => DoResolve();
            bEmail.Click += (s, e) => DoEmail("");
            sEmail.Click += (s, e) => DoEmail("");
            bDelete.Click += (s, e) => DoDelete(activeId);
            sDelete.Click += (s, e) => DoDelete(activeId);
            // Abre el historial del cliente en la ficha, desplegándola si está plegada.
            sHistory.Click += (s, e) => { histOpen = true; if (PanelCollapsedNow) TogglePanel(); else { panelSig = null; RenderPanel(); } };
            cust.Controls.Add(custFull);
            cust.Controls.Add(custStrip);
            cust.Paint += (s, e) => { using (var p = new Pen(U.Line)) e.Graphics.DrawLine(p, 0, 0, 0, cust.Height); };
            custFull.Padding = custStrip.Padding = new Padding(1, 0, 0, 0);
            // La ficha se vuelve a pintar al cambiar de tamaño, salvo si ya se está pintando.
            custFull.Resize += (s, e) => { if (!renderingPanel) RenderPanel(); };

            replyBar.Controls.Add(lReply);
            replyBar.Controls.Add(lReplyNew);
            replyBar.Resize += (s, e) => LayoutReply();
            replyBar.Paint += (s, e) => { using (var p = new Pen(U.Line)) e.Graphics.DrawLine(p, 0, 0, replyBar.Width, 0); };
            lReply.LinkClicked += (s, e) => ShowReplyMenu();
            // The "new reply" link opens the conversation stored in replyNewId, not the active
            // one.
            lReplyNew.LinkClicked += (s, e) => SelectConv(replyNewId);

            // Docked controls are laid out from the last added to the first. So cust takes the
            // full right edge, head and compose span only the rest, the bottom strips stack above
            // compose in reverse order, and flow fills what is left.
            chatPanel.Controls.Add(flow);
            chatPanel.Controls.Add(lWarn);
            chatPanel.Controls.Add(replyBar);
            chatPanel.Controls.Add(compose); chatPanel.Controls.Add(head); chatPanel.Controls.Add(cust);
            flow.LayoutRow = LayoutRow;

            // La ficha del cliente se ajusta a su estado al cambiar de tamaño.
            this.Resize += (s, e) => { if (cust.Width != (PanelCollapsedNow ? U.P(44) : U.P(228))) ApplyPanelState(); };

            // Arrastrar un archivo a la conversacion o al texto lo envia.
            foreach (Control dz in new Control[] { flow, input }) {
                dz.AllowDrop = true;
                // Copy is offered only for file drops while a chat is open, since activeId 0 means
                // there is none. Any other drag shows the no-drop cursor.
                dz.DragEnter += (s, e) => e.Effect = (e.Data.GetDataPresent(WinForms.DataFormats.FileDrop) && activeId != 0) ? WinForms.DragDropEffects.Copy : WinForms.DragDropEffects.None;
                dz.DragDrop += async (s, e) => {
                    var files = e.Data.GetData(WinForms.DataFormats.FileDrop) as string[];
                    // Drops that are not a file list give null and are ignored.
                    if (files != null) await SendFile(files);
                };
            }

            // La franja de estado lleva a la derecha el buscador y el botón de conexión.
            statusBar.Height = U.P(46); statusBar.Padding = new Padding(U.P(10), U.P(7), U.P(10), U.P(7));
            bOnline.Width = U.P(150);
            bOnline.FlatAppearance.BorderColor = U.Line;
            // The search box wants at least U.P(320), or its hint text's width plus U.P(44) when
            // that is wider.
            int searchWidth = Math.Max(U.P(320), TextRenderer.MeasureText("Buscar por nombre, correo o teléfono", U.Base).Width + U.P(44));
            var searchHost = new Panel { Dock = DockStyle.Right, Width = searchWidth, Padding = new Padding(0, 0, U.P(10), 0) };
            searchHost.Controls.Add(new Field(search) { Dock = DockStyle.Fill });
            // The box gets whatever is left after padding, the connection button, the status text
            // and a U.P(12) gap, capped at searchWidth and never under U.P(180). For example, a
            // 1000-wide bar with padding 20, button 150, status text 300 and a gap of 12 leaves
            // 518, so the box gets searchWidth. With status text of 900 the room is negative, so
            // the box falls to U.P(180).
            Action fitSearch = () => { searchHost.Width = Math.Max(U.P(180), Math.Min(searchWidth, statusBar.Width - statusBar.Padding.Horizontal - bOnline.Width - TextRenderer.MeasureText(status.Text, status.Font).Width - U.P(12))); };
            statusBar.Resize += (s, e) => fitSearch();
            status.TextChanged += (s, e) => fitSearch();
            // The hint text is passed to the native box through SendMessage, which needs a window
            // handle. Running on HandleCreated means a recreated handle gets the hint again.
            search.HandleCreated += (s, e) => Native(() => SendMessage(search.Handle, 0x1501, new IntPtr(1), "Buscar por nombre, correo o teléfono") != IntPtr.Zero);
            search.TextChanged += (s, e) => RenderList();
            statusBar.Controls.Add(status);
            statusBar.Controls.Add(searchHost);
            statusBar.Controls.Add(bOnline);
            statusBar.Paint += (s, e) => { using (var p = new Pen(U.Line)) e.Graphics.DrawLine(p, 0, statusBar.Height - 1, statusBar.Width, statusBar.Height - 1); };
            tips.SetToolTip(bOnline, "Desconectado no recibes chats nuevos, avisos ni transferencias (los compañeros te ven desconectado)");
            bOnline.Click += (s, e) => ToggleOffline();

            this.Controls.Add(chatPanel);
            // statusBar is added last, so it docks first across the full top. left then fills the
            // height beneath it, and empty and chatPanel fill the rest, with chatPanel hidden at
            // first.
            this.Controls.Add(empty); this.Controls.Add(left); this.Controls.Add(statusBar);
            // Called once here so cust starts at the width that matches the saved panel state.
            ApplyPanelState();

            tray.Icon = icoNormal; tray.Text = U.Cut(U.App);
            tray.Visible = true;
            tray.DoubleClick += (s, e) => ShowMain();
            tray.BalloonTipClicked += (s, e) => ShowMain();   // clic en la notificación -> abre la app
            // The message menu opens only when BuildMsgMenu returns true; otherwise opening is
            // cancelled.
            msgMenu.Opening += (s, e) => { e.Cancel = !BuildMsgMenu(); };

            var tm = new ContextMenuStrip();
            tm.Items.Add("Abrir", null, (s, e) => ShowMain());
            var mute = new ToolStripMenuItem("Silenciar sonido") { CheckOnClick = true, Checked = cfg.Muted };
            // Muting is saved at once, and UpdateRinging runs so the change applies to calls
            // already ringing.
            mute.CheckedChanged += (s, e) => { cfg.Muted = mute.Checked; cfg.Save(); UpdateRinging(); };
            tm.Items.Add(mute);
            startupItem.Checked = Config.StartupEnabled;
            // After the change, the check mark is read back from Config.StartupEnabled rather than
            // flipped, so it shows the real state even if SetStartup did not take effect.
            startupItem.Click += (s, e) => { Config.SetStartup(!startupItem.Checked); startupItem.Checked = Config.StartupEnabled; };
            tm.Items.Add(startupItem);
            onlineItem.Click += (s, e) => ToggleOffline();
            tm.Items.Add(onlineItem);
            tm.Items.Add("Cerrar sesión", null, (s, e) => Logout());
            tm.Items.Add("-");
            updItem.Click += OnUpdateClick;
            tm.Items.Add(updItem);
            tm.Items.Add(new ToolStripMenuItem("Versión " + Updater.Current) { Enabled = false });
            tm.Items.Add("-");
            // quitting is set before Close, because Close raises the form's closing events right
            // away.
            tm.Items.Add("Salir", null, (s, e) => { quitting = true; Close(); });
            tray.ContextMenuStrip = tm;

            // Each 500 ms tick swaps between the alert and normal icons, so the tray icon blinks
            // while this timer runs.
            trayBlink.Tick += (s, e) => { tray.Icon = tray.Icon == icoAlert ? icoNormal : icoAlert; };
            timer.Tick += OnSyncTimerTick;
            updTimer.Tick += OnUpdateTimerTick;

            ringForm.BAnswer.Click += (s, e) => AcceptNext();
            // Snoozing sets snoozeUntil two minutes ahead, and UpdateRinging then re-evaluates
            // ringing.
            ringForm.LLater.LinkClicked += (s, e) => { snoozeUntil = DateTime.Now.AddMinutes(2); UpdateRinging(); };

            // This is the only timer started in the constructor. The sync timer and the blink
            // timer are only given tick handlers here.
            updTimer.Start();

            // Arrancar solo después de pintar la interfaz.
            var boot = new WinForms.Timer { Interval = 50 };
            // The timer stops and disposes itself before calling ResumeSession. This makes it fire
            // once even if ResumeSession takes longer than the 50 ms interval.
            boot.Tick += (s, e) => { boot.Stop(); boot.Dispose(); ResumeSession(); };
            boot.Start();
        }
    }
}
