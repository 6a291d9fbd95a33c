using System;
using System.Drawing;
using System.Windows.Forms;

namespace ChatCliente {
	/// <summary>Panel con scroll que apila sus filas una bajo otra y <b>mantiene abajo al cliente cuando este ya lo
	///  estaba al cambiar las filas</b>. Cada fila es un control aparte.</summary>
	internal class RowList : Panel {
		public RowList() {
			AutoScroll = true; DoubleBuffered = true; ResizeRedraw = true;
		}
		protected override CreateParams CreateParams {
			// 0x02000000 is WS_CLIPCHILDREN, so painting the background and watermark skips the
			// areas the rows cover.
			get { var cp = base.CreateParams; cp.Style |= 0x02000000; return cp; } // sin parpadeo al redimensionar
		}
		// La marca de agua se dibuja con el fondo, detrás de las filas
		protected override void OnPaintBackground(PaintEventArgs e) {
			base.OnPaintBackground(e);
			Watermark.Draw(e.Graphics, ClientSize);
		}
		/// <summary>
		/// The handler is added and removed in pairs, so a removed row stops invalidating this
		/// panel.
		/// </summary>
		protected override void OnControlAdded(ControlEventArgs e) { base.OnControlAdded(e); e.Control.LocationChanged += RowMoved; }
		protected override void OnControlRemoved(ControlEventArgs e) { e.Control.LocationChanged -= RowMoved; base.OnControlRemoved(e); }
		protected override void OnClientSizeChanged(EventArgs e) {
			base.OnClientSizeChanged(e);
			// Con el tamaño nuevo se repintan todas las filas
			foreach (Control row in Controls) row.Invalidate();
		}
		// Al moverse una fila se repintan ella y el panel
		void RowMoved(object s, EventArgs e) { ((Control)s).Invalidate(); Invalidate(); }

		int lastTotal, lastHeight, lastWidth; bool busy, again;
		/// <summary>
		/// Uses the sizes from the last layout, so it tells where the user was before the rows
		/// changed. It is also true when everything fits, or when within U.P(60) of the bottom.
		/// </summary>
		bool AtEnd { get { return lastTotal <= lastHeight || -AutoScrollPosition.Y + lastHeight >= lastTotal - U.P(60); } }
		public void ScrollToEnd() {
			PerformLayout(); // para conocer la altura ya con las filas creadas
			AutoScrollPosition = new Point(0, lastTotal);
		}

		/// <summary>Se llama para cada fila cuando cambia el ancho del panel.</summary>
		public Action<Control> LayoutRow;
		protected override void OnLayout(LayoutEventArgs e) {
			// Si se pide otra disposición mientras se calcula esta, se marca para repetir la vuelta
			if (busy) { again = true; return; }
			Size sz = ClientSize;
			// Too small a size is skipped and the previous totals are kept.
			if (sz.Height < 20 || Width < 100) return;
			busy = true;
			try {
				// Si se estaba al final, se vuelve a él tras colocar las filas
				bool atEnd = AtEnd;
				for (int guard = 0; guard < 4; guard++) {
					// Cambio de ancho: las filas pueden medir otra altura
					if (Width != lastWidth && LayoutRow != null) {
						lastWidth = Width;
						foreach (Control row in Controls) LayoutRow(row);
					}
					// Padding.Vertical adds both the top and bottom padding to the height of the
					// rows.
					int top = Padding.Vertical;
					foreach (Control c in Controls) top += c.Height;
					if (AutoScrollMinSize.Height != top) AutoScrollMinSize = new Size(0, top);
					Stack(); again = false;
					base.OnLayout(e);
					lastTotal = top; lastHeight = ClientSize.Height;
					// A value past the end is clamped to the real maximum.
					if (atEnd) AutoScrollPosition = new Point(0, top);
					// Runs again because the scroll position may have moved since the first stack.
					Stack();
					if (!again) break;
				}
			} finally { busy = false; }
		}
		/// <summary>Coloca cada fila bajo la anterior, con el desplazamiento actual.</summary>
		void Stack() {
			int left = Padding.Left + AutoScrollPosition.X, y = Padding.Top + AutoScrollPosition.Y;
			foreach (Control c in Controls) {
				if (c.Left != left || c.Top != y) c.Location = new Point(left, y);
				y += c.Height;
			}
		}
	}
}
