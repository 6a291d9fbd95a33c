/*
 * Renders emoji-bearing text in WinForms through Direct2D and DirectWrite, called through COM
 * vtable slots of factories created by P/Invoke. It falls back to GDI TextRenderer when that
 * engine can't start or a paint fails. Emoji holds the shared engine state (two factories, one DC
 * render target and a one-shot readiness flag), the emoji groups and a most-recent-first list;
 * Draw and Measure are its entry points. EmojiPicker turns its tabs and cells into Emoji.Item
 * lists on every paint, and Attach hosts it in a drop-down that inserts picks into a TextBox.
 * EmojiLabel uses the rich path only when Emoji.Has finds emoji and Measure succeeds, and
 * ConvListBox intercepts clicks on a per-row trash icon before the ListBox handles them.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace ChatCliente
{
    // Emojis a color: si el motor no está disponible, el texto se dibuja con GDI sin más.
    internal static class Emoji
    {
        /// <summary>
        /// One drawable piece for Draw. Rect is in the Graphics' coordinates, and Fill paints a
        /// rounded background only when it is not Color.Empty. An empty Text draws only the fill.
        /// Center chooses centered single-line layout instead of word wrap.
        /// </summary>
        public class Item
        {
            public string Text = "";
            /// <summary>
            /// Required whenever Text is non-empty, because Layout reads its size, family and
            /// boldness.
            /// </summary>
            public Font Font;
            public Rectangle Rect;
            public Color Color = Color.Black;
            public Color Fill = Color.Empty;
            public bool Center;
        }

        /// <summary>
        /// LoadRecent and Use both enforce this cap.
        /// </summary>
        public const int MaxRecent = 20;
        /// <summary>
        /// Each string is split on single spaces into one tab's emoji. Some entries carry U+FE0F or
        /// a U+200D joiner, so one entry can be several UTF-16 chars and must stay whole. The order
        /// matches picker tabs 1 to 5; tab 0 is Recent.
        /// </summary>
        public static readonly string[][] Groups = new[]
        {
            "😀 😃 😄 😁 😆 😅 😂 🤣 😊 😇 🙂 🙃 😉 😌 😍 🥰 😘 😋 😜 🤪 🤔 🤗 🤭 🤫 😎 🤩 🥳 😏 😐 😶 🙄 😬 😴 😷 🤒 🤕 🙁 😕 😮 😲 😳 🥺 😢 😭 😱 😤 😡 🤯",
            "👍 👎 👌 ✌\uFE0F 🤞 🤝 👏 🙌 🙏 💪 👋 ✋ 👉 👈 👆 👇 ☝\uFE0F ✍\uFE0F 👀 🙋 🤷 🤦 👨\u200D💻 👩\u200D💻",
            "❤\uFE0F 🧡 💛 💚 💙 💜 🖤 💔 💯 🎉 🎊 🎁 🎂 🏆 🥇 ⭐ 🌟 ✨ 🔥 ☀\uFE0F 🌈 🌍 ☕ 🍀",
            "📦 🚚 ✈\uFE0F 🚢 🏭 🏢 🏠 🚗 🔧 🔨 ⚙\uFE0F 🔩 🧰 📏 💡 🔋 🔌 📞 📱 💻 📧 📎 📄 📋 📊 📅 ⏰ ⏳ 💶 💳 🛒 🔍 🔒 🔑 📍 📷",
            "✅ ❌ ⚠\uFE0F ❗ ❓ ℹ\uFE0F 🚫 ⛔ ➡\uFE0F ⬅\uFE0F ⬆\uFE0F ⬇\uFE0F 🔄 ➕ ➖ 🆗 🆕 🔴 🔵 ⚫",
        }.Select(s => s.Split(' ')).ToArray();
        /// <summary>
        /// Most recent first, and shared by every picker.
        /// </summary>
        public static readonly List<string> Recent = new List<string>();

        /// <summary>
        /// d2d and dw receive the factories created in Ready, and rt holds the DC render target
        /// from Target; only rt is replaced after a failed Paint.
        /// </summary>
        static IntPtr d2d, dw, rt;
        /// <summary>
        /// tried makes Ready attempt setup once per process, and ok caches the result; Paint also
        /// clears ok when it can't rebuild the target.
        /// </summary>
        static bool tried, ok;

        [DllImport("d2d1.dll")]
        static extern int D2D1CreateFactory(int type, ref Guid iid, IntPtr options, out IntPtr factory);
        [DllImport("dwrite.dll")]
        static extern int DWriteCreateFactory(int type, ref Guid iid, out IntPtr factory);

        /// <summary>
        /// Rebuilds Recent from a space-separated string. Null gives an empty list; duplicates,
        /// empty tokens and anything not in Groups are dropped, and at most MaxRecent are kept in
        /// order. For example, "😀 x 😀 👍" gives [😀, 👍].
        /// </summary>
        public static void LoadRecent(string s)
        {
            Recent.Clear();
            foreach (var e in (s ?? "").Split(' '))
                if (Recent.Count < MaxRecent && !Recent.Contains(e)
                    && Groups.Any(g => g.Contains(e)))   // lista blanca
                    Recent.Add(e);
        }

        /// <summary>
        /// Moves e to the front, removing any earlier copy first so it never appears twice. When
        /// the count reaches 21, the entry at index 20 is dropped. e is not checked against Groups
        /// here.
        /// </summary>
        public static void Use(string e)
        {
            Recent.Remove(e);
            Recent.Insert(0, e);
            if (Recent.Count > MaxRecent) Recent.RemoveAt(MaxRecent);
        }

        // Rangos en UTF-16: sustitutos altos D83C-D83E (U+1F000-1FBFF), el selector FE0F
        // y unos pocos símbolos sueltos.
        public static bool Has(string s)
        {
            // Null or empty input returns false. "ok 👍" is true because 👍 begins with a high
            // surrogate in that range, while plain "ok" stays on the ordinary Label path.
            foreach (char c in s ?? "")
                if (c >= 0xD83C && c <= 0xD83E || "⭐✨☕⏰⏳⛔✅❌❗❓➕➖⚫✋".IndexOf(c) >= 0
                    || c == 0xFE0F)   // VS-16 (❤️, ✌️...)
                    return true;
            return false;
        }

        // Dibuja con Direct2D/DirectWrite (emojis a color); si no se puede, con GDI.
        public static void Draw(Graphics g, Rectangle area, Color back, IList<Item> items)
        {
            // Ready is read first, so the engine starts lazily on the first draw. When Paint
            // returns false it has already released its HDC, so the GDI path below can repaint the
            // whole area.
            if (Ready && Paint(g, area, back, items)) return;

            // Sin render enriquecido: los emojis salen sin color pero la etiqueta jamás
            // queda en blanco.
            using (var sb = new SolidBrush(back)) g.FillRectangle(sb, area);
            // Fallback path: background first, then each item's fill and text in list order, so
            // later items cover earlier ones.
            g.SmoothingMode = SmoothingMode.AntiAlias;
            foreach (var it in items)
            {
                if (!it.Fill.IsEmpty)
                    using (var sb = new SolidBrush(it.Fill))
                    using (var p = U.Round(it.Rect, U.P(6))) g.FillPath(sb, p);
                // NoPrefix keeps '&' literal. Non-centered items wrap at word boundaries inside
                // Rect.
                var fl = TextFormatFlags.NoPrefix | TextFormatFlags.NoPadding | (it.Center
                    ? TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter : TextFormatFlags.WordBreak);
                TextRenderer.DrawText(g, it.Text, it.Font, it.Rect, it.Color, fl);
            }
        }

        // Tamaño natural del texto enriquecido (medido una vez por etiqueta); vacío si falla.
        public static Size Measure(string text, Font font, int maxWidth)
        {
            // Returns Size.Empty when the engine is off or any call throws, and EmojiLabel then
            // behaves as a plain Label. A maxWidth of 0 or less becomes a 100000-wide box, so the
            // text effectively never wraps.
            if (!Ready) return Size.Empty;
            IntPtr layout = IntPtr.Zero;
            try
            {
                layout = Layout(text, font, maxWidth > 0 ? maxWidth : 100000, 100000, false);
                Metrics m;
                // Both values are rounded up so the text is not clipped. The width used is the one
                // that includes trailing whitespace. The finally frees the layout even after a
                // failure.
                Check(Fn<GetMetrics>(layout, 60)(layout, out m));
                return new Size((int)Math.Ceiling(m.WidthTrailing), (int)Math.Ceiling(m.Height));
            }
            catch { return Size.Empty; }
            finally { Free(layout); }
        }

        #region Direct2D / DirectWrite por vtable
        /// <summary>
        /// Reads the object's vtable pointer, then the function pointer at index slot scaled by
        /// pointer size, and wraps it in delegate T. Callers pass the object again as the first
        /// self argument, as COM methods require.
        /// </summary>
        static T Fn<T>(IntPtr o, int slot) where T : class
        {
            return (T)(object)Marshal.GetDelegateForFunctionPointer(
                Marshal.ReadIntPtr(Marshal.ReadIntPtr(o), slot * IntPtr.Size), typeof(T));
        }
        /// <summary>
        /// Negative HRESULTs are failures and become exceptions, which the callers' catch blocks
        /// turn into the GDI fallback.
        /// </summary>
        static void Check(int hr) { if (hr < 0) Marshal.ThrowExceptionForHR(hr); }
        /// <summary>
        /// Releases one COM reference. Zero pointers are skipped, so cleanup can run on objects
        /// that were only partly built.
        /// </summary>
        static void Free(IntPtr p) { if (p != IntPtr.Zero) Marshal.Release(p); }

        delegate void Begin(IntPtr self);
        delegate int GetMetrics(IntPtr self, out Metrics m);

        /// <summary>
        /// GetMetrics writes into this struct directly, so the sequential layout must match the
        /// native metrics struct field for field.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        struct Metrics
        {
            public float Left, Top, Width, WidthTrailing, Height, LayoutWidth, LayoutHeight;
            public uint Bidi, Lines;
        }

        /// <summary>
        /// Strings are marshalled as null-terminated UTF-16, which is what DirectWrite takes.
        /// </summary>
        delegate int CreateTextFormat(IntPtr self, [MarshalAs(UnmanagedType.LPWStr)] string family,
            IntPtr coll, int weight, int style, int stretch, float size,
            [MarshalAs(UnmanagedType.LPWStr)] string locale, out IntPtr fmt);
        delegate int CreateTextLayout(IntPtr self, [MarshalAs(UnmanagedType.LPWStr)] string text,
            uint len, IntPtr fmt, float w, float h, out IntPtr layout);
        delegate int SetInt(IntPtr self, int v);
        delegate int CreateBrush(IntPtr self, ref ColorF c, IntPtr props, out IntPtr brush);
        delegate void ClearTo(IntPtr self, ref ColorF c);
        delegate void DrawLayout(IntPtr self, Pt origin, IntPtr layout, IntPtr brush, int options);

        [StructLayout(LayoutKind.Sequential)] struct Pt { public float X, Y; }
        [StructLayout(LayoutKind.Sequential)] struct ColorF { public float R, G, B, A; }
        [StructLayout(LayoutKind.Sequential)]
        struct RoundRect { public float L, T, R, B, Rx, Ry; }
        delegate void FillRound(IntPtr self, ref RoundRect r, IntPtr brush);

        // ID2D1Factory::CreateDCRenderTarget y el target que dibuja sobre un HDC.
        delegate int CreateDCTarget(IntPtr self, ref RtProps p, out IntPtr rt);
        delegate int End(IntPtr self, IntPtr tag1, IntPtr tag2);
        delegate int BindDC(IntPtr self, IntPtr dc, ref Rc r);
        [StructLayout(LayoutKind.Sequential)]
        struct Rc { public int L, T, R, B; }
        /// <summary>
        /// Target fills this struct before creating the DC render target.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        struct RtProps { public int Type, Format, Alpha; public float DpiX, DpiY; public int Usage, Level; }
        // Las factorías se guardan abiertas; si el dibujo falla se recrea SOLO el target.

        // Un solo intento: si el motor no arranca, todo se dibuja con GDI.
        static bool Ready
        {
            get
            {
                // Later calls return the cached result, even a failure. tried is set before the
                // attempt, so an exception still counts as the one try.
                if (tried) return ok;
                tried = true;
                try
                {
                    {
                        // Each block creates one factory. A failed Check throws and leaves ok
                        // false, and neither Draw nor Measure tries again.
                        Guid iid = new Guid("06152247-6f50-465a-9245-118bfd3b6007"); // ID2D1Factory
                        Check(D2D1CreateFactory(0, ref iid, IntPtr.Zero, out d2d)); }
                    { 
                        Guid iid = new Guid("b859ee5a-d838-4b5b-a2e8-1adc7d93db48"); // IDWriteFactory
                        Check(DWriteCreateFactory(0, ref iid, out dw)); }
                    // The render target comes last because it is created from d2d.
                    ok = Target();
                }
                catch { ok = false; }
                return ok;
            }
        }

        // Target de tipo DC: se enlaza al HDC de cada Paint.
        static bool Target()
        {
            // Writes a new target into rt at 96 DPI without releasing the previous pointer; Paint
            // saves and frees the old one itself.
            var p = new RtProps { Type = 1, Format = 87, Alpha = 3, DpiX = 96, DpiY = 96 };
            Check(Fn<CreateDCTarget>(d2d, 16)(d2d, ref p, out rt));
            // Failure surfaces only as an exception from Check, never as false.
            return true;
        }

        static IntPtr Layout(string text, Font font, float w, float h, bool center)
        {
            IntPtr fmt = IntPtr.Zero;
            try
            {
                // Points to DIPs at 96/72 (9 pt gives 12 before the U.K factor).
                float dip = font.SizeInPoints * U.K * 96f / 72f;
                // Only Bold is carried over from the font style, as weight 700 instead of 400.
                Check(Fn<CreateTextFormat>(dw, 15)(dw, font.FontFamily.Name, IntPtr.Zero,
                    font.Bold ? 700 : 400, 0, 5, dip, "es-ES", out fmt));
                // Centering and no-wrap are set on the format, so they apply to the layout built
                // from it.
                if (center)
                {
                    Check(Fn<SetInt>(fmt, 3)(fmt, 2));   // centrado
                    Check(Fn<SetInt>(fmt, 4)(fmt, 2));   // centrado vertical
                    Check(Fn<SetInt>(fmt, 5)(fmt, 1));   // sin salto de línea
                }
                IntPtr layout;
                // The caller owns the returned layout and must Free it. fmt is released in the
                // finally whether or not the layout was created.
                Check(Fn<CreateTextLayout>(dw, 18)(dw, text, (uint)text.Length, fmt, w, h, out layout));
                return layout;
            }
            finally { Free(fmt); }
        }

        // Dibujo rico sobre el HDC del Graphics; devuelve false si falla y el llamador
        // usa el dibujo plano.
        static bool Paint(Graphics g, Rectangle area, Color back, IList<Item> items)
        {
            IntPtr hdc = IntPtr.Zero;
            bool began = false;
            try
            {
                // GetHdc locks the Graphics for GDI until ReleaseHdc in the finally. Draw's GDI
                // fallback therefore runs only after Paint has returned.
                hdc = g.GetHdc();
                // Binding maps this part of the HDC to the target's origin, so item positions are
                // converted to area-relative offsets below.
                var r = new Rc { L = area.Left, T = area.Top, R = area.Right, B = area.Bottom };
                Check(Fn<BindDC>(rt, 57)(rt, hdc, ref r));
                // began records that BeginDraw ran, so the catch can close the frame before
                // rebuilding the target.
                Fn<Begin>(rt, 48)(rt);
                began = true;
                ColorF bg = C(back);
                Fn<ClearTo>(rt, 47)(rt, ref bg);

                foreach (var it in items)
                {
                    IntPtr br = IntPtr.Zero, lay = IntPtr.Zero;
                    // For example, Rect.X 40 with area.X 10 draws at x = 30.
                    float ox = it.Rect.X - area.X, oy = it.Rect.Y - area.Y;
                    try
                    {
                        if (!it.Fill.IsEmpty)
                        {
                            ColorF cf = C(it.Fill);
                            // One brush per fill and per text, freed right after use. The finally
                            // releases whatever is still held if an exception leaves the loop.
                            Check(Fn<CreateBrush>(rt, 8)(rt, ref cf, IntPtr.Zero, out br));
                            var rr = new RoundRect { L = ox, T = oy, R = ox + it.Rect.Width,
                                B = oy + it.Rect.Height, Rx = U.P(6), Ry = U.P(6) };
                            Fn<FillRound>(rt, 19)(rt, ref rr, br);
                            Free(br); br = IntPtr.Zero;
                        }
                        // An item with empty text gets only its fill; continue still runs the
                        // finally.
                        if (it.Text == "") continue;
                        ColorF c = C(it.Color);
                        Check(Fn<CreateBrush>(rt, 8)(rt, ref c, IntPtr.Zero, out br));
                        lay = Layout(it.Text, it.Font, it.Rect.Width, it.Rect.Height, it.Center);
                        Fn<DrawLayout>(rt, 28)(rt, new Pt { X = ox, Y = oy }, lay, br, 4);
                    }
                    finally
                    {
                        Free(lay);
                        Free(br);
                    }
                }
                // began is cleared before EndDraw, so a failing EndDraw is not ended a second time
                // in the catch.
                began = false;
                // EndDraw reports deferred drawing errors. A failure here moves control to the
                // catch, and Draw repaints with GDI.
                Check(Fn<End>(rt, 49)(rt, IntPtr.Zero, IntPtr.Zero));
                return true;
            }
            catch
            {
                // Errors while closing the frame are swallowed so the recovery below still runs.
                try { if (began) Fn<End>(rt, 49)(rt, IntPtr.Zero, IntPtr.Zero); } catch { }
                // Se reconstruye el target... y si tampoco, el camino rico se apaga: no se
                // reintenta en cada mensaje.
                var vieja = rt;
                // The old pointer was saved because Target overwrites rt. If no new target can be
                // made, ok turns false and every later Draw and Measure uses GDI; the old target
                // is released either way.
                try { ok = Target(); } catch { ok = false; rt = IntPtr.Zero; }
                Free(vieja);
                return false;
            }
            finally { if (hdc != IntPtr.Zero) g.ReleaseHdc(hdc); }
        }

        /// <summary>
        /// Scales 0–255 channels to 0–1 and forces alpha to 1, so translucent colours paint opaque.
        /// For example, (255, 128, 0) becomes (1, 0.502, 0, 1).
        /// </summary>
        static ColorF C(Color c) { return new ColorF { R = c.R / 255f, G = c.G / 255f, B = c.B / 255f, A = 1 }; }
        #endregion

        // Conecta un botón a un selector emergente que inserta el emoji en el cursor de la caja.
        public static void Attach(Button button, TextBox box, Action saved)
        {
            // The click handler captures these two, so each button keeps its own popup and its
            // last close time.
            ToolStripDropDown pop = null;
            int closed = 0;
            button.Click += delegate
            {
                // A click within 250 ms of the popup closing is ignored, so the click that
                // dismissed it does not reopen it at once.
                if (pop != null && Environment.TickCount - closed < 250) return;
                // Each open builds a fresh picker and drop-down and disposes the previous one.
                if (pop != null) pop.Dispose();

                var p = new EmojiPicker();
                bool used = false;
                p.Picked += delegate(string em)
                {
                    // The pick is dropped if the box is gone or the result would exceed MaxLength.
                    // For example, with MaxLength 100, 99 chars and no selection, a two-char 😀 is
                    // refused.
                    if (box.IsDisposed || box.TextLength - box.SelectionLength + em.Length > box.MaxLength) return;
                    // Replaces the selection, or inserts at the caret when nothing is selected,
                    // and then marks the emoji as recently used.
                    box.SelectedText = em;        // inserta en el cursor
                    Use(em);
                    used = true;
                    // NO se "guarda" aquí: solo cuando se cierra.
                };
                // Popup con el fondo blanco y sombra.
                pop = new ToolStripDropDown { Padding = new Padding(1), BackColor = Color.White,
                    DropShadowEnabled = true };
                // The host is fixed to the picker's size, so the drop-down sizes to the grid.
                pop.Items.Add(new ToolStripControlHost(p)
                { AutoSize = false, Size = p.Size, Margin = Padding.Empty, Padding = Padding.Empty });
                pop.Closed += delegate
                {
                    // Stores the close time for the 250 ms guard. saved runs at most once per
                    // popup, and only if something was inserted.
                    closed = Environment.TickCount;
                    if (used && saved != null) saved();   // una sola vez, al cerrar
                    if (!box.IsDisposed && box.CanFocus) box.Focus();   // al campo, para seguir escribiendo
                };
                // Se abre justo encima del botón.
                pop.Show(button, new Point(0, -pop.PreferredSize.Height - U.P(4)));
                p.Focus();   // teclado y Esc
            };
            // The last popup is disposed along with the button.
            button.Disposed += delegate { if (pop != null) pop.Dispose(); };
        }
    }

    // Rejilla de emojis con una pestaña por grupo, navegable con ratón y teclado.
    internal class EmojiPicker : Control
    {
        /// <summary>
        /// Rows only sizes the control; Cell keeps adding rows for any index.
        /// </summary>
        const int Cols = 10, Rows = 5;
        static readonly Font Face = new Font("Segoe UI Emoji", 14);
        static readonly Font TabFace = new Font("Segoe UI Emoji", 11);
        /// <summary>
        /// Index 0 is Recent and 1–5 map to Groups[0..4]; Names gives each tab's tooltip in the
        /// same order.
        /// </summary>
        static readonly string[] Tabs = { "🕒", "😀", "👍", "❤\uFE0F", "📦", "✅" };
        readonly int cell = U.P(34), pad = U.P(6);
        readonly ToolTip tip = new ToolTip();
        /// <summary>
        /// hover holds a cell index from 0 up, a tab encoded as -2 - tabIndex, or -1 for nothing;
        /// -3 means tab 1.
        /// </summary>
        int tab, hover = -1;
        /// <summary>
        /// Recent is copied to an array, so Use calls made while the picker is open don't change
        /// the grid.
        /// </summary>
        IList<string> list;
        static readonly string[] Names = { "Recientes", "Caras", "Manos", "Celebración",
            "Trabajo", "Símbolos" };

        public event Action<string> Picked;

        public EmojiPicker()
        {
            SetStyle(ControlStyles.UserPaint | ControlStyles.Selectable
                | ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);
            BackColor = Color.White;
            AccessibleName = "Emojis";
            // The width fits 10 cells plus side padding. The height fits the tab row and 5 grid
            // rows, with padding at the top, between tabs and grid, and at the bottom.
            Size = new Size(Cols * cell + pad * 2, (Rows + 1) * cell + pad * 3);
            // Opens on Recent only when it has entries, otherwise on the first group.
            Open(Emoji.Recent.Count > 0 ? 0 : 1);
        }

        public void Open(int t)
        {
            tab = t;
            // hover is reset because indexes from the previous tab no longer apply.
            list = t == 0 ? (IList<string>)Emoji.Recent.ToArray() : Emoji.Groups[t - 1];
            hover = -1;
            Invalidate();
        }

        /// <summary>
        /// If cell is 34 and pad is 6, index 13 sits at column 3, row 1, which gives x = 6 + 102 =
        /// 108 and y = 12 + 34 + 34 = 80.
        /// </summary>
        Rectangle Cell(int i) { return new Rectangle(pad + (i % Cols) * cell, pad * 2 + cell + (i / Cols) * cell, cell, cell); }
        /// <summary>
        /// Tabs split the inner width equally with integer division, so a few pixels may remain on
        /// the right.
        /// </summary>
        Rectangle TabRect(int i) { int w = (Width - pad * 2) / Tabs.Length; return new Rectangle(pad + i * w, pad, w, cell); }

        /// <summary>
        /// Tabs are tested first and return -2 - i, cells return their index, and anything else
        /// returns -1, the same encoding hover uses.
        /// </summary>
        int Hit(Point p)
        {
            for (int i = 0; i < Tabs.Length; i++) if (TabRect(i).Contains(p)) return -2 - i;
            for (int i = 0; i < list.Count; i++) if (Cell(i).Contains(p)) return i;
            return -1;
        }

        void Hover(int h)
        {
            if (h == hover) return;
            hover = h;
            // Only tabs get a tooltip; the empty string clears it over cells or empty space.
            tip.SetToolTip(this, h <= -2 ? Names[-2 - h] : "");
            Cursor = h == -1 ? Cursors.Default : Cursors.Hand;
            Invalidate();
        }

        protected override void OnMouseMove(MouseEventArgs e) { base.OnMouseMove(e); Hover(Hit(e.Location)); }
        protected override void OnMouseLeave(EventArgs e) { base.OnMouseLeave(e); Hover(-1); }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
            if (e.Button != MouseButtons.Left) return;
            int h = Hit(e.Location);
            // A tab switches the grid, and a cell raises Picked.
            if (h <= -2) Open(-2 - h);
            else if (h >= 0) Pick(h);
        }

        /// <summary>
        /// The range check makes Enter with nothing hovered (index -1) do nothing.
        /// </summary>
        void Pick(int i) { if (Picked != null && i >= 0 && i < list.Count) Picked(list[i]); }

        // Sin esto no habría forma de elegir uno sin el ratón
        protected override bool IsInputKey(Keys k)
        {
            // Claiming these keys stops the container's own navigation from taking them, so
            // OnKeyDown receives them.
            switch (k & Keys.KeyCode)
            {
                case Keys.Tab: case Keys.Return: case Keys.Space:
                case Keys.Left: case Keys.Up: case Keys.Right: case Keys.Down: return true;
                default: return base.IsInputKey(k);
            }
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);
            // Moves start from the hovered cell; a hovered tab (-2 or below) counts as -1.
            int i = Math.Max(-1, hover);
            switch (e.KeyCode)
            {
                case Keys.Right: i++; break;
                case Keys.Left: i--; break;
                // Down from nothing selects the first cell. Up from row 0 gives a negative index,
                // which the final check ignores.
                case Keys.Down: i = i < 0 ? 0 : i + Cols; break;
                case Keys.Up: i -= Cols; break;
                case Keys.Tab:
                    // Adding Length - 1 instead of subtracting 1 keeps the modulo non-negative;
                    // from tab 0, Shift+Tab gives (0 + 5) % 6 = 5.
                    Open((tab + (e.Shift ? Tabs.Length - 1 : 1)) % Tabs.Length);
                    e.Handled = true; return;
                case Keys.Return: case Keys.Space: Pick(i); e.Handled = true; return;
                case Keys.PageUp: case Keys.PageDown: case Keys.End: case Keys.Home: return;
                default: return;
            }
            e.Handled = true;
            // A move that lands outside the list keeps the old highlight, so Right on the last
            // cell does nothing.
            if (i >= 0 && i < list.Count) Hover(i);
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            // Tabs and cells go into one item list, so a single Draw call, with its GDI fallback,
            // paints the whole control.
            var items = new List<Emoji.Item>();
            // Las pestañas con su emoji
            for (int i = 0; i < Tabs.Length; i++)
                items.Add(new Emoji.Item { Text = Tabs[i], Font = TabFace, Rect = TabRect(i), Center = true,
                    Fill = i == tab ? U.BrandL : (hover == -2 - i ? U.Line2 : Color.Empty) });
            for (int i = 0; i < list.Count; i++)
                items.Add(new Emoji.Item { Text = list[i], Font = Face, Rect = Cell(i), Center = true,
                    Fill = i == hover ? U.Line2 : Color.Empty });
            // An empty Recent tab shows a hint instead of the grid.
            if (list.Count == 0)
                items.Add(new Emoji.Item { Text = "Aquí aparecerán los que uses", Font = U.Base,
                    Rect = new Rectangle(0, pad * 2 + cell, Width, cell * 2), Center = true, Color = U.Muted });
            Emoji.Draw(e.Graphics, ClientRectangle, BackColor, items);
        }

        /// <summary>
        /// The tooltip belongs to this control and is disposed with it.
        /// </summary>
        protected override void Dispose(bool disposing) { if (disposing) tip.Dispose(); base.Dispose(disposing); }
    }

    // Como Label pero con emojis color: si no hay nada especial, Label de toda la vida.
    internal class EmojiLabel : Label
    {
        /// <summary>
        /// Caches the last measurement together with the text, width and font it was made for, so
        /// Rich re-measures only when one of the three changes.
        /// </summary>
        Size measured;
        string forText;
        int forWidth;
        Font forFont;  // (el tamaño depende del texto, del ancho Y de la fuente)

        bool Rich(int maxWidth)
        {
            // Text without emoji skips measuring and keeps Label's own layout and painting.
            if (!Emoji.Has(Text)) return false;
            if (forText != Text || forWidth != maxWidth || forFont != Font)
            {
                forText = Text; forWidth = maxWidth; forFont = Font;
                // Measured against MaximumSize.Width minus the side margin, or unbounded when that
                // width is 0.
                measured = Emoji.Measure(Text, Font, maxWidth > 0 ? maxWidth - U.P(6) : 0);
            }
            // An empty measurement means the engine is off or measuring failed, so the Label path
            // is used. That result is cached too, so it is not retried for the same text, width
            // and font.
            return !measured.IsEmpty;
        }

        public override Size GetPreferredSize(Size proposed)
        {
            // On the rich path, MaximumSize.Width is the wrap limit and proposed is ignored.
            if (!Rich(MaximumSize.Width)) return base.GetPreferredSize(proposed);
            // Medida propia más el margen lateral que deja el dibujo.
            return new Size(measured.Width + U.P(6), measured.Height + 1);
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            if (!Rich(MaximumSize.Width)) { base.OnPaint(e); return; }  // todo como siempre
            // Inset by U.P(3) on each side, matching the U.P(6) added in GetPreferredSize. Max(1,
            // …) keeps the width positive on very narrow labels.
            var r = new Rectangle(U.P(3), 0, Math.Max(1, Width - U.P(6)) + 1, Height);
            // Draw paints the background opaque, so a translucent BackColor is replaced by
            // U.BackOf(this).
            Emoji.Draw(e.Graphics, ClientRectangle, BackColor.A == 255 ? BackColor : U.BackOf(this),
                new[] { new Emoji.Item { Text = Text, Font = Font, Rect = r, Color = ForeColor } });
        }
    }

    // Bandeja de conversaciones: doble búfer (el repintado por filas deja rastros sobre
    // el azul) y borrado con icono de papelera. Hit-test en WM_LBUTTONDOWN: el clic en la
    // papelera no llega a la base.
    internal class ConvListBox : ListBox
    {
        /// <summary>
        /// The caller decides per row whether a trash icon exists. The default shows none, so no
        /// click is intercepted.
        /// </summary>
        public Func<int, bool> CanTrash = delegate { return false; };
        public event Action<int> TrashClicked;
        /// <summary>
        /// -1 when the pointer is over no trash icon.
        /// </summary>
        public int HoverTrash = -1;

        public ConvListBox() { DoubleBuffered = true; }

        public Rectangle TrashRect(int index)
        {
            var r = GetItemRectangle(index);
            // If U.P returned its argument, a row with right 300 and bottom 60 would get a 22x22
            // box at (270, 33).
            return new Rectangle(r.Right - U.P(30), r.Bottom - U.P(27), U.P(22), U.P(22));
        }

        bool HitTrash(Point p, out int index)
        {
            index = IndexFromPoint(p);
            // IndexFromPoint is negative off the items, and the range check keeps such values away
            // from CanTrash and TrashRect.
            return index >= 0 && index < Items.Count && CanTrash(index) && TrashRect(index).Contains(p);
        }

        protected override void WndProc(ref Message m)
        {
            if (m.Msg == 0x201 || m.Msg == 0x203)  // LBUTTONDOWN / DBLCLK: aquí y no en OnClick
            {
                // Client coordinates are packed in LParam, x in the low word and y in the high
                // word. Each is cast to short so negative values keep their sign.
                long l = m.LParam.ToInt64();
                int x = (short)(l & 0xFFFF), y = (short)((l >> 16) & 0xFFFF);
                int idx;
                if (HitTrash(new Point(x, y), out idx))
                {
                    // Tras salir del WndProc, no en medio del mensaje.
                    var h = TrashClicked;
                    if (h != null) BeginInvoke((Action)(delegate { h(idx); }));
                    return;
                }
            }
            base.WndProc(ref m);
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            int idx;
            // Only rows whose icon state changed are repainted: the previous row, if its index is
            // still valid, and the new one.
            int h = HitTrash(e.Location, out idx) ? idx : -1;
            if (h != HoverTrash)
            {
                int was = HoverTrash;
                HoverTrash = h;
                if (was >= 0 && was < Items.Count) Invalidate(GetItemRectangle(was));
                if (h >= 0) Invalidate(GetItemRectangle(h));
                Cursor = h >= 0 ? Cursors.Hand : Cursors.Default;
            }
            base.OnMouseMove(e);
        }

        protected override void OnMouseLeave(EventArgs e)
        {
            // Repaints the row so the icon loses its hover look.
            if (HoverTrash >= 0 && HoverTrash < Items.Count) Invalidate(GetItemRectangle(HoverTrash));
            HoverTrash = -1;
            Cursor = Cursors.Default;
            base.OnMouseLeave(e);
        }

        /// <summary>
        /// Draws a fixed 14x16 trash-can outline centered in r: lid line, handle, tapered body and
        /// two slats. hover switches the pen colour and adds a filled circle behind it.
        /// </summary>
        public static void DrawTrash(Graphics g, Rectangle r, bool hover)
        {
            if (hover)
                using (var b = new SolidBrush(Color.FromArgb(253, 236, 236))) g.FillEllipse(b, r);
            // A 22x22 r at (100, 50) gives cx = 104 and cy = 53.
            float cx = r.Left + (r.Width - 14) / 2f, cy = r.Top + (r.Height - 16) / 2f;
            using (var p = new Pen(hover ? Color.FromArgb(198, 40, 40) : Color.FromArgb(150, 156, 168), 1.5f))
            {
                p.StartCap = p.EndCap = LineCap.Round;
                g.DrawLine(p, cx + 1, cy + 3.5f, cx + 13, cy + 3.5f);
                g.DrawLine(p, cx + 5, cy + 1.5f, cx + 9, cy + 1.5f);
                g.DrawPolygon(p, new[] {
                    new PointF(cx + 2.5f, cy + 5.5f), new PointF(cx + 11.5f, cy + 5.5f),
                    new PointF(cx + 10.5f, cy + 15), new PointF(cx + 3.5f, cy + 15) });
                g.DrawLine(p, cx + 5.8f, cy + 8, cx + 6.1f, cy + 12.5f);
                g.DrawLine(p, cx + 8.2f, cy + 8, cx + 7.9f, cy + 12.5f);
            }
        }
    }
}
