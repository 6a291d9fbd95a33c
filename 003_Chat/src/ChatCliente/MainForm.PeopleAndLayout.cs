/*
 * Lays out the chat window's header, compose row and reply bar, groups conversations into people,
 * and switches the customer panel between its full and collapsed forms. BuildPeople fills personOf
 * (conversation id to person key) and people (person key to conversations). PersonIds, ActiveIds,
 * ActionIds, the reply menu and the reply bar all read those maps, so BuildPeople must run after
 * convs or thread change. ConvOf resolves an id against convs first, then thread. The layout
 * methods place controls from the right edge inward, leaving the remaining width to titles or the
 * input.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Web.Script.Serialization;
using System.Windows.Forms;

namespace ChatCliente
{
    internal partial class MainForm : Form
    {
        /// <summary>
        /// Starts at the right edge with the panel button, then adds the transfer button and wait
        /// label only when they are shown, each moving right leftward by its width plus a gap;
        /// title and subtitle take what is left, never under 50 px.
        /// </summary>
        private void LayoutHead()
        {
            int w = head.Width;
            int pad = U.P(14);
            picHead.SetBounds(pad, (head.Height - U.P(40)) / 2, U.P(40), U.P(40));
            bPanel.Location = new Point(w - pad - bPanel.Width, (head.Height - bPanel.Height) / 2);
            int right = bPanel.Left - U.P(10);
            if (headTransferShown) { bHeadTransfer.Location = new Point(right - bHeadTransfer.Width, (head.Height - bHeadTransfer.Height) / 2); right = bHeadTransfer.Left - U.P(10); }
            if (waitShown) { lWait.Location = new Point(right - lWait.Width, (head.Height - lWait.Height) / 2); right = lWait.Left - U.P(10); }
            int left = picHead.Right + U.P(10);
            lTitle.SetBounds(left, U.P(9), Math.Max(50, right - left), U.P(24));
            lSub.SetBounds(left, U.P(33), Math.Max(50, right - left), U.P(18));
        }

        private void LayoutCompose()
        {
            // The input grows with its line count but stops at four lines: with 3 lines and a 15
            // px font, innerH is 45 + U.P(20).
            int lines = Math.Min(4, inputField.Lines);
            int innerH = lines * input.Font.Height + U.P(20);
            // Height is only adjusted once compose is wider than 100 px.
            if (compose.Height != innerH + U.P(20) && compose.Width > 100)
            {
                compose.Height = innerH + U.P(20);
                return;   // el cambio de alto vuelve a disparar este layout
            }
            // The buttons are centred on a row one text line tall, aligned to the input's bottom,
            // so they stay beside the last line as the box grows.
            int btn = input.Font.Height + U.P(20);
            int rowBottom = compose.Height - U.P(10);
            int x = U.P(10);
            int rowY = rowBottom - (btn + bAttach.Height) / 2;
            bAttach.Location = new Point(x, rowY);
            x = bAttach.Right + U.P(6);
            // The templates button takes a slot only when shown; otherwise the emoji button moves
            // left into its place.
            if (templatesShown)
            {
                bTemplates.Location = new Point(x, rowY);
                x = bTemplates.Right + U.P(6);
            }
            bEmoji.Location = new Point(x, rowY);
            x = bEmoji.Right + U.P(6);
            bSend.Location = new Point(compose.Width - U.P(10) - bSend.Width, rowBottom - (btn + bSend.Height) / 2);
            // The input fills the space between the last left-hand button and Send, with a minimum
            // width of 80 px.
            inputField.SetBounds(x + U.P(2), rowBottom - innerH, Math.Max(80, bSend.Left - U.P(10) - x), innerH);
        }

        /// <summary>
        /// Runs in two passes: first it learns phone-to-email from every conversation in convs and
        /// thread that has both, then it keys each convs entry by email, else by an email found
        /// through its phone, else by phone, else by its own id. Example: A has email E and phone
        /// "+34 600 1", giving the digits 346001; B has only the phone "346001", so B also gets the
        /// key "e:"+E and is grouped with A.
        /// </summary>
        private void BuildPeople()
        {
            // Both maps are rebuilt from scratch, so a key from a previous build cannot linger.
            personOf.Clear();
            people.Clear();
            Dictionary<string, string> byPhone = new Dictionary<string, string>();
            foreach (Dictionary<string, object> c in convs.Values.Concat(thread.Values))
            {
                // If one phone appears with different emails, the last conversation seen wins.
                if (MailKey(c) != "" && PhoneKey(c) != "") byPhone[PhoneKey(c)] = MailKey(c);
            }
            foreach (Dictionary<string, object> c in convs.Values)
            {
                string mail = MailKey(c), phone = PhoneKey(c), key;
                if (mail != "") key = "e:" + mail;
                else if (phone != "") key = byPhone.TryGetValue(phone, out string m) ? "e:" + m : "p:" + phone;
                else key = "c:" + U.L(c, "id"); // sin datos no se cruza con nadie
                // Only convs entries get person keys; thread conversations feed the phone map
                // alone.
                personOf[U.L(c, "id")] = key;
                List<Dictionary<string, object>> list;
                if (!people.TryGetValue(key, out list)) people[key] = list = new List<Dictionary<string, object>>();
                list.Add(c);
            }
        }

        /// <summary>
        /// Emails match case-insensitively and ignore surrounding spaces.
        /// </summary>
        private static string MailKey(Dictionary<string, object> c) { return U.S(c, "email").Trim().ToLowerInvariant(); }
        /// <summary>
        /// Only digits are kept, so "+34 600-111" and "34600111" give the same key.
        /// </summary>
        private static string PhoneKey(Dictionary<string, object> c) { return new string(U.S(c, "phone").Where(char.IsDigit).ToArray()); }

        /// <summary>
        /// Returns every conversation id sharing id's person key and always includes id itself,
        /// even when BuildPeople never saw it.
        /// </summary>
        private List<long> PersonIds(long id)
        {
            string key;
            List<Dictionary<string, object>> list;
            List<long> ids = personOf.TryGetValue(id, out key) && people.TryGetValue(key, out list)
                ? list.Select(c => U.L(c, "id")).ToList()
                : new List<long>();
            if (!ids.Contains(id)) ids.Add(id);
            return ids;
        }

        // Las conversaciones de la persona activa y las del hilo cargado.
        private HashSet<long> ActiveIds()
        {
            HashSet<long> ids = new HashSet<long>();
            // An activeId of 0 means no conversation is selected, so the result is empty.
            if (activeId == 0) return ids;
            foreach (long id in PersonIds(activeId)) ids.Add(id);
            foreach (long id in thread.Keys) ids.Add(id);
            return ids;
        }

        private Dictionary<string, object> ConvOf(long id)
        {
            Dictionary<string, object> c;
            // When an id is in both maps, convs wins over thread.
            if (convs.TryGetValue(id, out c)) return c;
            if (thread.TryGetValue(id, out c)) return c;
            return null;
        }

        // Si la conversación no tiene el dato, se toma de la más reciente de la
        // misma persona que sí lo tenga.
        private string PersonField(Dictionary<string, object> c, IEnumerable<long> ids, string field)
        {
            string fromC = U.S(c, field);
            if (fromC != "") return fromC;
            // Picks the value from the conversation with the highest updated_at; returns "" when
            // no conversation has the field.
            return ids.Select(ConvOf).Where(x => x != null && U.S(x, field) != "").OrderByDescending(x => U.L(x, "updated_at")).Select(x => U.S(x, field)).FirstOrDefault() ?? "";
        }

        private string PersonName(Dictionary<string, object> c, IEnumerable<long> ids)
        {
            string name = PersonField(c, ids, "name");
            return name != "" ? name : ConvName(c);
        }

        // La mostrada y, del resto de la persona y del hilo, las abiertas sin dueño
        // o del propio agente.
        private List<long> ActionIds()
        {
            // The active id is always first, whatever its status or owner; other ids are added
            // only when open and either unassigned (0) or assigned to the current agent.
            long myId = U.L(me, "id");
            List<long> ids = new List<long> { activeId };
            foreach (long id in ActiveIds())
            {
                Dictionary<string, object> c = ConvOf(id);
                if (id == activeId || c == null || U.S(c, "status") != "open") continue;
                long owner = U.L(c, "assigned_to");
                if (owner == 0 || owner == myId) ids.Add(id);
            }
            return ids;
        }

        private bool ActiveResolved()
        {
            // True only if every conversation in ActionIds exists and is resolved; a missing
            // active conversation makes it false.
            return ActionIds().Select(ConvOf).All(c => c != null && U.S(c, "status") == "resolved");
        }

        // Primero la que suena, luego por grupo (traspaso, propia, nueva, de otros,
        // hecha) y, a igualdad, la de actividad más reciente.
        private Dictionary<string, object> Representative(List<Dictionary<string, object>> l)
        {
            // This method requires a non-empty list, because First throws on an empty one. The
            // group rank comes from the group's position in Groups; a group not listed gets -1 and
            // sorts ahead of the rest. The tie-break uses the later of last_customer_at and
            // created_at, so a conversation with no customer message still ranks by when it was
            // created.
            return l.OrderBy(c => ringing.Contains(U.L(c, "id")) ? 0 : 1)
                .ThenBy(c => Array.IndexOf(Groups, GroupOf(c)))
                .ThenByDescending(c => Math.Max(U.L(c, "last_customer_at"), U.L(c, "created_at")))
                .First();
        }

        private void ShowReplyMenu()
        {
            // Items are rebuilt on every opening: open conversations first, then by the latest
            // customer message, at most 15.
            replyMenu.Items.Clear();
            foreach (Dictionary<string, object> c in ActiveIds().Select(ConvOf)
                .Where(x => x != null)
                .OrderBy(x => U.S(x, "status") == "open" ? 0 : 1)
                .ThenByDescending(x => U.L(x, "last_customer_at"))
                .Take(15))
            {
                long id = U.L(c, "id");
                string extra = U.S(c, "status") == "resolved" ? " · resuelto" : U.S(c, "status") == "closed" ? " · cerrado" : "";
                string time = U.Time(U.L(c, "last_customer_at"));
                ToolStripMenuItem it = new ToolStripMenuItem(ReplyName(c)
                    + (time != "" ? " · último mensaje " + time : "") + extra)
                    { Checked = id == activeId };
                // id is a fresh local on each iteration, so each item selects its own
                // conversation.
                it.Click += delegate { SelectConv(id); };
                replyMenu.Items.Add(it);
            }
            // The negative offset opens the menu upward, above lReply.
            replyMenu.Show(lReply, new Point(0, -replyMenu.PreferredSize.Height));
        }

        private static string ReplyName(Dictionary<string, object> c)
        {
            // Web conversations show the channel only; other channels append the phone when there
            // is one.
            return U.Channel(U.S(c, "channel")) + (U.S(c, "channel") == "web" ? "" : U.S(c, "phone") != "" ? " " + U.S(c, "phone") : "");
        }

        /// <summary>
        /// The bar is shown only when the active person plus the loaded thread span more than one
        /// conversation; otherwise its height of 0 hides it.
        /// </summary>
        private void RenderReplyBar(Dictionary<string, object> c)
        {
            HashSet<long> ids = ActiveIds();
            bool multi = ids.Count > 1;
            // Reset on every call so a hint from an earlier render cannot survive.
            replyNewId = 0;
            replyNewShown = false;
            if (multi)
            {
                // Otra conversación que suena o espera respuesta con un mensaje más nuevo.
                Dictionary<string, object> other = ids.Where(x => x != activeId).Select(ConvOf)
                    .Where(x => x != null && (ringing.Contains(U.L(x, "id")) || WaitMs(x) > 0) && U.L(x, "last_customer_at") > U.L(c, "last_customer_at"))
                    .OrderByDescending(x => U.L(x, "last_customer_at"))
                    .FirstOrDefault();
                lReply.Text = "Respondes por " + ReplyName(c) + (U.S(c, "channel") == "web" ? " (correo sin verificar)" : "") + "  ▾";
                tips.SetToolTip(lReply, "Elegir por qué canal responder." + (U.S(c, "channel") == "web" ? " El correo lo escribió el visitante: confirma que es esa persona antes de dar datos de sus otros chats." : ""));
                if (other != null)
                {
                    replyNewId = U.L(other, "id");
                    lReplyNew.Text = "Ha escrito por " + ReplyName(other) + " a las " + U.Time(U.L(other, "last_customer_at")) + " · responder ahí";
                    replyNewShown = true;
                }
                // An amber background flags another conversation that needs a reply.
                replyBar.BackColor = replyNewShown ? U.AmberL : U.Paper;
            }
            lReplyNew.Visible = replyNewShown;
            replyBar.Height = multi ? U.P(26) : 0;
            LayoutReply();
        }

        private void LayoutReply()
        {
            int pad = U.P(10);
            int right = replyBar.Width - pad;
            if (replyNewShown)
            {
                // The hint is pinned to the right but never starts left of the padding; lReply
                // gets the rest, clamped to 0.
                lReplyNew.Location = new Point(Math.Max(pad, right - lReplyNew.Width), (replyBar.Height - lReplyNew.Height) / 2);
                right = lReplyNew.Left - pad;
            }
            lReply.SetBounds(pad, 1, Math.Max(0, right - pad), Math.Max(0, replyBar.Height - 1));
        }

        private bool PanelCollapsedNow
        {
            // The panel is collapsed when the saved setting says so or the window is narrower than
            // U.P(1000), unless panelForceOpen overrides both.
            get { return !panelForceOpen && (cfg.PanelCollapsed || ClientSize.Width < U.P(1000)); }
        }

        private void TogglePanel()
        {
            // Opening on a narrow window must also set panelForceOpen, because clearing the saved
            // flag alone would not beat the width rule; collapsing clears the override.
            if (PanelCollapsedNow)
            {
                cfg.PanelCollapsed = false;
                panelForceOpen = ClientSize.Width < U.P(1000);
            }
            else
            {
                cfg.PanelCollapsed = true;
                panelForceOpen = false;
            }
            cfg.Save();
            ApplyPanelState();
        }

        private void ApplyPanelState()
        {
            bool collapsed = PanelCollapsedNow;
            cust.Width = collapsed ? U.P(44) : U.P(228);
            custFull.Visible = !collapsed;
            custStrip.Visible = collapsed;
            bPanel.Text = collapsed ? "\uE8A0" : "\uE89F";
            tips.SetToolTip(bPanel, collapsed ? "Desplegar la ficha del cliente" : "Plegar la ficha del cliente");
            panelSig = null;
            RenderPanel();
        }

        /// <summary>
        /// Returns 0 unless the conversation is open and the customer wrote after both the last
        /// agent message and the window notice. Otherwise it returns the elapsed ms, corrected by
        /// clockSkew and at least 1, so a waiting conversation never reads as 0.
        /// </summary>
        private long WaitMs(Dictionary<string, object> c)
        {
            long lastCustomer = U.L(c, "last_customer_at");
            long lastAnswer = Math.Max(U.L(c, "last_agent_at"), U.L(c, "window_notice_at"));
            if (U.S(c, "status") != "open" || lastCustomer <= 0 || lastCustomer <= lastAnswer) return 0;
            return Math.Max(1, DateTimeOffset.UtcNow.ToUnixTimeMilliseconds() + clockSkew - lastCustomer);
        }

        private void WaitColors(long ms, out Color bg, out Color fg)
        {
            // With waitMinutes = 10, a wait of 10 minutes or more gets brand colours, 5 to 9
            // minutes amber, and less than that grey. With waitMinutes = 1, both thresholds are 1
            // and the brand branch wins.
            long m = ms / 60000;
            if (m >= waitMinutes)
            {
                bg = U.BrandL; fg = U.BrandD;
            }
            else if (m >= Math.Max(1, waitMinutes / 2))
            {
                bg = U.AmberL; fg = U.AmberD;
            }
            else
            {
                bg = U.Line2; fg = U.Ink2;
            }
        }

        // Vacía el contenedor y libera los hijos que no estén en keep.
        private static void DisposeChildren(Control parent, HashSet<Control> keep)
        {
            // The children are copied before Clear because Clear empties the collection; kept
            // controls are detached but left undisposed so they can be re-added.
            List<Control> old = parent.Controls.Cast<Control>().ToList();
            parent.Controls.Clear();
            foreach (Control child in old)
            {
                if (!keep.Contains(child)) child.Dispose();
            }
        }

        private void RenderPanel()
        {
            // The flag is reset in finally, so an exception inside RenderPanelCore cannot block
            // all later renders.
            if (renderingPanel) return; // evita la reentrada
            renderingPanel = true;
            try
            {
                RenderPanelCore();
            }
            finally
            {
                renderingPanel = false;
            }
        }
    }
}
