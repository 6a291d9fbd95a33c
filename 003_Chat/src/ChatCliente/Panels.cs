/*
 * Provides two dialogs for the chat client: one manages reply templates through Api, the other
 * picks a colleague to transfer a conversation to. TemplatesForm keeps the server's template
 * dictionaries in Items and mirrors them as Item entries in the list box. Selecting an entry loads
 * it into the title and body editors. After each save or delete the form refetches the templates,
 * rebuilds the list and reselects by id. Network calls run inside Task.Run, and ApiException
 * failures are shown in a message box. TransferForm only builds its controls; the caller reads
 * Agents and Note after the dialog returns.
 */
namespace ChatCliente
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows.Forms;
    using System.Drawing;
    using System.Threading.Tasks;

    // === Plantillas de respuesta ===
    internal class TemplatesForm : Form
    {
        private readonly Api api;
        private ListBox list = new ListBox { Dock = DockStyle.Fill, IntegralHeight = false };
        private TextBox title = new TextBox { Width = 380 };
        private TextBox body = new TextBox { Multiline = true, Width = 380, Height = 170, ScrollBars = ScrollBars.Vertical };
        /// <summary>
        /// Reload replaces this list rather than updating it, so a reference taken before a reload
        /// keeps the old data.
        /// </summary>
        public List<Dictionary<string, object>> Items;
        /// <summary>
        /// Id of the template shown in the editors; zero means a new, unsaved one. Save uses it to
        /// choose the URL, and Delete does nothing while it is zero.
        /// </summary>
        private long editingId;

        public TemplatesForm(Api api, List<Dictionary<string, object>> items)
        {
            this.api = api; Items = items;
            Text = "Plantillas de respuesta"; Font = U.Base; StartPosition = FormStartPosition.CenterParent; MinimizeBox = false;
            ClientSize = new Size(680, 440); MinimumSize = new Size(640, 470);

            var left = new Panel { Dock = DockStyle.Left, Width = 230, Padding = new Padding(12, 12, 6, 12) };
            var newBtn = new Btn { Text = "➕ Nueva plantilla", Dock = DockStyle.Bottom, Height = 32 };
            // Docked controls are laid out from the last one added, so the button takes the bottom
            // first, the spacer sits above it and the list fills the rest.
            left.Controls.Add(new Field(list) { Dock = DockStyle.Fill });
            left.Controls.Add(new Panel { Dock = DockStyle.Bottom, Height = 8 });
            left.Controls.Add(newBtn);

            var right = new FlowLayoutPanel { Dock = DockStyle.Fill, FlowDirection = FlowDirection.TopDown, WrapContents = false, Padding = new Padding(10, 12, 12, 12) };
            right.Controls.Add(new Label { Text = "Título (lo que verás en el menú)", AutoSize = true, ForeColor = Color.DimGray });
            right.Controls.Add(new Field(title, 400));
            right.Controls.Add(new Label { Text = "Texto de la respuesta", AutoSize = true, ForeColor = Color.DimGray, Margin = new Padding(3, 10, 3, 0) });
            right.Controls.Add(new Field(body, 400, 180));
            right.Controls.Add(new Label { Text = "Variables: {nombre} = nombre del cliente · {agente} = tu nombre", AutoSize = true, ForeColor = Color.Gray, Font = U.Small });
            var bar = new FlowLayoutPanel { AutoSize = true, FlowDirection = FlowDirection.LeftToRight, Margin = new Padding(0, 10, 0, 0) };
            var save = new Btn { Text = "💾 Guardar", Width = 120, Height = 32, BackColor = U.Brand, ForeColor = U.BrandInk, FlatStyle = FlatStyle.Flat }; save.FlatAppearance.BorderSize = 0;
            var del = new Btn { Text = "✕ Eliminar", Width = 110, Height = 32 };
            bar.Controls.Add(save); bar.Controls.Add(del); right.Controls.Add(bar);

            // Added after right, left is docked first and claims its 230 px; right then fills what
            // remains.
            Controls.Add(right); Controls.Add(left);

            // Item exposes Text as a field and also returns it from ToString, so each entry shows
            // the template title.
            list.DisplayMember = "Text";
            list.SelectedIndexChanged += (s, e) => LoadSelected();
            // ClearSelected raises SelectedIndexChanged, but LoadSelected returns when nothing is
            // selected, so the cleared editors stay empty.
            newBtn.Click += (s, e) => { list.ClearSelected(); editingId = 0; title.Text = ""; body.Text = ""; title.Focus(); };
            save.Click += async (s, e) => await Save();
            del.Click += async (s, e) => await Delete();
            // Starts with nothing selected unless some template has id 0.
            Fill(0);
        }
        private void Fill(long selectId)
        {
            list.Items.Clear();
            foreach (var it in Items)
            {
                list.Items.Add(new Item { Id = U.L(it, "id"), Text = U.S(it, "title") });
            }
            // Setting SelectedIndex raises SelectedIndexChanged, which reloads the editors from
            // the fresh Items. If no id matches, nothing is selected and the editors keep their
            // text. For example, Reload(7) after saving template 7 reselects it.
            for (int i = 0; i < list.Items.Count; i++) { if (((Item)list.Items[i]).Id == selectId) list.SelectedIndex = i; }
        }
        private void LoadSelected()
        {
            var it = list.SelectedItem as Item; if (it == null) return;
            // List entries hold only id and title, so the body is looked up in Items by id.
            var t = Items.FirstOrDefault(x => U.L(x, "id") == it.Id); if (t == null) return;
            editingId = it.Id; title.Text = U.S(t, "title"); body.Text = U.S(t, "body");
        }
        private async Task Reload(long selectId)
        {
            // Fetch runs on the thread pool. The await returns to the form's thread before Items
            // and the list box are touched.
            var resp = await Task.Run(Fetch);
            Items = U.A(resp, "templates");
            Fill(selectId);
        }
        private async Task Save()
        {
            var t = title.Text.Trim(); var b = body.Text.Trim();
            // Text that is empty after trimming is rejected before any request is sent.
            if (t == "" || b == "") { MessageBox.Show(this, "Escribe un título y un texto.", "Plantillas"); return; }
            try
            {
                // A nonzero id updates that template (editingId 12 posts to "/templates/12"); zero
                // creates a new one at "/templates".
                var resp = await Task.Run(() => api.Post(editingId != 0 ? "/templates/" + editingId : "/templates", new Dictionary<string, object> { { "title", t }, { "body", b } }));
                // Taking the id from the response makes a newly created template the one being
                // edited, so the next save updates it instead of creating another.
                editingId = U.L(resp["template"] as Dictionary<string, object>, "id");
                await Reload(editingId);
            }
            catch (ApiException ex) { MessageBox.Show(this, ex.Message, "Plantillas"); }
        }
        private async Task Delete()
        {
            if (editingId == 0) return;
            if (MessageBox.Show(this, "¿Eliminar la plantilla «" + title.Text + "»?", "Plantillas", MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes) return;
            // The editors are cleared before Reload(0), so after the list is rebuilt no entry is
            // selected and the form is ready for a new template.
            try { await Task.Run(() => api.Delete("/templates/" + editingId)); editingId = 0; title.Text = ""; body.Text = ""; await Reload(0); }
            catch (ApiException ex) { MessageBox.Show(this, ex.Message, "Plantillas"); }
        }
        private Dictionary<string, object> Fetch() { return api.Get("/templates"); }

        private class Item
        {
            public long Id; public string Text;
            public override string ToString() { return Text; }
        }
    }

    // === Transferir a otro compañero ===
    internal class TransferForm : Form
    {
        /// <summary>
        /// Entries of the Agents combo box: ToString supplies the shown text and Id identifies the
        /// chosen colleague.
        /// </summary>
        public class AgentItem
        {
            public long Id; public string Text;
            public override string ToString() { return Text; }
        }
        public ComboBox Agents = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Width = 340 };
        public TextBox Note = new TextBox { Multiline = true, Width = 340, Height = 70 };
        /// <summary>
        /// Passes 0 as myId, so only exclude removes a specific agent (plus any agent whose id is
        /// 0).
        /// </summary>
        public TransferForm(List<Dictionary<string, object>> agents, long exclude) : this(agents, exclude, 0) { }
        public TransferForm(List<Dictionary<string, object>> agents, long exclude, long myId)
        {
            Text = "Transferir conversación"; Font = U.Base;
            FormBorderStyle = FormBorderStyle.FixedDialog; MaximizeBox = false; MinimizeBox = false;
            StartPosition = FormStartPosition.CenterParent; ClientSize = new Size(380, 285);
            var pan = new FlowLayoutPanel { Dock = DockStyle.Fill, FlowDirection = FlowDirection.TopDown, Padding = new Padding(18), WrapContents = false };
            pan.Controls.Add(new Label { Text = "Transferir a:", AutoSize = true });
            foreach (var ag in agents)
            {
                long id = U.L(ag, "id");
                // Agents marked inactive, the excluded id and the current user's id are left out.
                if (U.L(ag, "active") == 0 || id == exclude || id == myId) continue;        // no a ti mismo
                if (!U.B(ag, "online")) continue;                                           // solo conectados ahora
                // A non-empty role_name wins. Otherwise "sales" maps to Comercial, "receptionist"
                // to Recepción, and any other role, including an empty one, to Admin.
                string role = U.S(ag, "role_name") != "" ? U.S(ag, "role_name") : (U.S(ag, "role") == "sales" ? "Comercial" : (U.S(ag, "role") == "receptionist" ? "Recepción" : "Admin"));
                Agents.Items.Add(new AgentItem { Id = id, Text = "● " + U.S(ag, "name") + " (" + role + ")" });
            }
            if (Agents.Items.Count > 0) Agents.SelectedIndex = 0;
            pan.Controls.Add(new Field(Agents, 340));
            // With no eligible colleague the combo is disabled and a red notice explains why; the
            // OK button below is disabled too.
            if (Agents.Items.Count == 0)
            {
                Agents.Enabled = false;
                pan.Controls.Add(new Label { Text = "No hay ningún compañero conectado ahora mismo.", AutoSize = true, ForeColor = Color.FromArgb(198, 40, 40), Margin = new Padding(0, 4, 0, 0) });
            }
            pan.Controls.Add(new Label { Text = "Nota para el compañero (opcional):", AutoSize = true, Margin = new Padding(0, 10, 0, 0) });
            pan.Controls.Add(new Field(Note, 340, 80));
            // DialogResult.OK closes the modal dialog with that result when clicked.
            var ok = new Btn { Text = "Transferir", DialogResult = DialogResult.OK, Width = 120, Height = 32, BackColor = U.Blue, ForeColor = Color.White, Enabled = Agents.Items.Count > 0 }; ok.FlatAppearance.BorderColor = U.Blue;
            var cancel = new Btn { Text = "Cancelar", DialogResult = DialogResult.Cancel, Width = 100, Height = 32 };
            var bar = new FlowLayoutPanel { FlowDirection = FlowDirection.RightToLeft, WrapContents = false, Size = new Size(346, 44), Margin = new Padding(0, 8, 0, 0) };
            bar.Controls.Add(ok); bar.Controls.Add(cancel);
            // Enter triggers Transferir and Escape triggers Cancelar.
            CancelButton = cancel; pan.Controls.Add(bar); AcceptButton = ok;
            Controls.Add(pan);
        }
    }
}
