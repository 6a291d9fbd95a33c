/*
 * Event handlers and small helpers for the chat client's main form. UI events such as painting
 * separator lines, drag-and-drop uploads, tray and menu clicks and timer ticks are forwarded to
 * other members of the form. Short accessor functions wrap API calls and dictionary lookups and
 * return values such as timestamps, ranks and counts. Reload fetches one conversation's thread,
 * falls back to fetching messages per conversation on a 404, and merges the rows into the shared
 * thread, convs and msgs dictionaries before redrawing the chat.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using System.Net.Sockets;
using System.IO.Compression;
using System.Threading.Tasks;
using Microsoft.Win32;

namespace ChatCliente
{
partial class MainForm : Form
{
    /// <summary>
    /// Lookups ignore case, so an extension given as ".JPG" matches the ".jpg" entry.
    /// </summary>
    private static readonly HashSet<string> AllowedExt = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
    { ".jpg",".jpeg",".png",".gif",".webp",".mp4",".3gp",".mov",
      ".mp3",".ogg",".m4a",".aac",".wav",".opus",
      ".pdf",".doc",".docx",".xls",".xlsx",".ppt",".pptx",".odt",".ods",".odp",".rtf",".txt",".csv" };

    private class ConvItem { public long Id; public string Group; public List<long> Ids = new List<long>(); }
    private class HeaderItem { public string Key; public string Title; public int Count; public Color Bg; public Color Fg; }

    private void OnCustWrapPaint(object s, PaintEventArgs e) { using (var p = new Pen(U.Line)) { e.Graphics.DrawLine(p, 0, 0, 0, cust.Height); } }

    private void OnCustChanged(object s, EventArgs e) { if (!renderingPanel) RenderPanel(); }

    private void OnReplyBarResize(object s, EventArgs e) { LayoutReply(); }

    private void OnReplyBarPaint(object s, PaintEventArgs e) { using (var p = new Pen(U.Line)) { e.Graphics.DrawLine(p, 0, 0, replyBar.Width, 0); } }

    private void OnReplyLinkClicked(object s, LinkLabelLinkClickedEventArgs e) { ShowReplyMenu(); }

    private void OnReplyNewClicked(object s, LinkLabelLinkClickedEventArgs e) { SelectConv(replyNewId); }

    /// <summary>
    /// ApplyPanelState runs only when the width differs from U.P(44) while collapsed or U.P(228)
    /// while expanded.
    /// </summary>
    private void OnCustWrapSizeChanged(object s, EventArgs e) { if (cust.Width != (PanelCollapsedNow ? U.P(44) : U.P(228))) ApplyPanelState(); }

    /// <summary>
    /// Copy is offered only when files are dragged and a conversation is active; activeId of 0
    /// rejects the drop.
    /// </summary>
    private void OnDragEnter(object s, DragEventArgs e) { e.Effect = e.Data.GetDataPresent(DataFormats.FileDrop) && activeId != 0 ? DragDropEffects.Copy : DragDropEffects.None; }

    /// <summary>
    /// Each dropped path is awaited before the next starts, so uploads run one at a time in drop
    /// order; a drop without a file list does nothing.
    /// </summary>
    private async void OnDragDrop(object s, DragEventArgs e) { var fs = e.Data.GetData(DataFormats.FileDrop) as string[]; if (fs != null) foreach (var pth in fs) await UploadPath(activeId, pth); }

    /// <summary>
    /// Runs once the search box's window handle exists, because SendMessage needs that handle.
    /// </summary>
    private void OnSearchHandleCreated(object s, EventArgs e) { SendMessage(search.Handle, 0x1501, (IntPtr)1, "Buscar por nombre, correo o teléfono"); }

    private void OnSearchTextChanged(object s, EventArgs e) { RenderList(); }

    private void OnStatusBarPaint(object s, PaintEventArgs e) { using (var p = new Pen(U.Line)) { e.Graphics.DrawLine(p, 0, statusBar.Height - 1, statusBar.Width, statusBar.Height - 1); } }

    private void OnOnlineClick(object s, EventArgs e) { ToggleOffline(); }

    private void OnTrayDoubleClick(object s, EventArgs e) { ShowMain(); }

    private void OnTrayBalloonClick(object s, EventArgs e) { ShowMain(); }

    /// <summary>
    /// The message menu does not open when BuildMsgMenu returns false.
    /// </summary>
    private void OnMsgMenuOpening(object s, CancelEventArgs e) { e.Cancel = !BuildMsgMenu(); }

    private void OnOpenClick(object s, EventArgs e) { ShowMain(); }

    /// <summary>
    /// The check mark is read back from Config.StartupEnabled after the change, so it shows the
    /// resulting setting rather than only the requested one.
    /// </summary>
    private void OnStartupClick(object s, EventArgs e) { Config.SetStartup(!startupItem.Checked); startupItem.Checked = Config.StartupEnabled; }

    private void OnStatusToggleClick(object s, EventArgs e) { ToggleOffline(); }

    private void OnLogoutClick(object s, EventArgs e) { Logout(); }

    /// <summary>
    /// When updReady is set the app restarts for the update; otherwise a check runs with true
    /// passed in.
    /// </summary>
    private async void OnUpdateClick(object s, EventArgs e) { if (updReady != null) RestartForUpdate(); else await CheckUpdate(true); }

    /// <summary>
    /// quitting is set before Close so that the close handling can read it.
    /// </summary>
    private void OnQuitClick(object s, EventArgs e) { quitting = true; Close(); }

    /// <summary>
    /// Swaps between the two icons on each tick; any icon other than icoAlert is replaced by
    /// icoAlert.
    /// </summary>
    private void OnBlinkTick(object s, EventArgs e) { tray.Icon = tray.Icon == icoAlert ? icoNormal : icoAlert; }

    private void OnAnswerClick(object s, EventArgs e) { AcceptNext(); }

    /// <summary>
    /// Silences ringing for two minutes from now, then refreshes the ringing state.
    /// </summary>
    private void OnSnoozeClicked(object s, LinkLabelLinkClickedEventArgs e) { snoozeUntil = DateTime.Now.AddMinutes(2); UpdateRinging(); }

    private async void OnUpdateTimerTick(object s, EventArgs e) { await UpdateTick(); }

    private async void OnSyncTimerTick(object s, EventArgs e) { await Sync(); }

    private async void OnTemplatesClick(object s, EventArgs e) { await ShowTemplatesMenu(); }

    private Dictionary<string, object> FetchMe() { return api.Get("/me"); }

    private Dictionary<string, object> PostLogout() { return api.Post("/auth/logout", null); }

    private Dictionary<string, object> PostOffline() { return api.Post("/me/offline", null); }

    /// <summary>
    /// Unknown ids yield 0 instead of throwing.
    /// </summary>
    private long ConvUpdatedAt(long x) { return convs.ContainsKey(x) ? U.L(convs[x], "updated_at") : 0; }

    private static string GroupKey(IGrouping<string, Dictionary<string, object>> g) { return g.Key; }

    private static List<Dictionary<string, object>> GroupList(IGrouping<string, Dictionary<string, object>> g) { return g.ToList(); }

    private int RingingRank(Dictionary<string, object> c) { return ringing.Contains(U.L(c, "id")) ? 1 : 0; }

    /// <summary>
    /// Uses last_customer_at when it is positive; for example, with last_customer_at 0 and
    /// updated_at 1700 the result is 1700.
    /// </summary>
    private static long LastActivity(Dictionary<string, object> c) { return U.L(c, "last_customer_at") > 0 ? U.L(c, "last_customer_at") : U.L(c, "updated_at"); }

    private static long UpdatedAt(Dictionary<string, object> c) { return U.L(c, "updated_at"); }

    /// <summary>
    /// Unlike ConvUpdatedAt, this throws KeyNotFoundException for an id missing from convs.
    /// </summary>
    private Dictionary<string, object> ConvById(long k) { return convs[k]; }

    private static long UpdatedAtKey(Dictionary<string, object> k) { return U.L(k, "updated_at"); }

    private long WaitKey(Dictionary<string, object> k) { return WaitMs(k); }

    private int UnreadOf(long k) { return unread.ContainsKey(k) ? unread[k] : 0; }

    /// <summary>
    /// A collapsed panel is expanded through TogglePanel and the method returns; otherwise panelSig
    /// is cleared before RenderPanel.
    /// </summary>
    private void OnHistoryClick(object s, EventArgs e) { histOpen = true; if (PanelCollapsedNow) { TogglePanel(); return; } panelSig = null; RenderPanel(); }

    private IEnumerable<Dictionary<string, object>> MessagesOf(long x) { return msgs[x]; }

    private static long CreatedAt(Dictionary<string, object> m) { return U.L(m, "created_at"); }

    private static long MessageId(Dictionary<string, object> m) { return U.L(m, "id"); }

    private Dictionary<string, object> FetchTemplates() { return api.Get("/templates"); }

    private void OnManageTemplatesClick(object s, EventArgs e) { ManageTemplates(); }

    private bool IsNotResolved(long x) { return U.S(ConvOf(x), "status") != "resolved"; }

    private static long CreatedAtOf(Dictionary<string, object> x) { return U.L(x, "created_at"); }

    /// <summary>
    /// Builds lines such as "   •  &lt;channel&gt;, 05/03/2024 (abierto, &lt;agent&gt;)". The agent
    /// part appears only when assigned_to is nonzero, and the parenthesis only for status "open".
    /// </summary>
    private string HistoryLine(Dictionary<string, object> x) { return "   •  " + U.Channel(U.S(x, "channel")) + ", " + DateTimeOffset.FromUnixTimeMilliseconds(U.L(x, "created_at")).LocalDateTime.ToString("dd/MM/yyyy") + (U.S(x, "status") == "open" ? " (abierto" + (U.L(x, "assigned_to") != 0 ? ", " + AgentName(U.L(x, "assigned_to")) : "") + ")" : ""); }

    private async Task Reload(long id)
    {
        // A second call for the same id while one is loading returns at once.
        if (threadId == id) return;
        threadId = id;
        try
        {
            List<Dictionary<string, object>> rows = null, msgList = null;
            try
            {
                // The request runs on a worker thread so the UI thread stays free.
                Dictionary<string, object> datos = await Task.Run(() => api.Get("/conversations/" + id + "/thread"));
                rows = U.A(datos, "conversations");
                msgList = U.A(datos, "messages");
            }
            catch (ApiException ex)
            {
                // Only a 404 is absorbed. It leaves rows null, which selects the per-conversation
                // fallback below.
                if (ex.Status != 404) throw;
            }
            if (rows == null) {
                rows = new List<Dictionary<string, object>>();
                msgList = new List<Dictionary<string, object>>();
                // One request per id from PersonIds; the conversation and message lists are
                // concatenated across them.
                foreach (var pid in PersonIds(id)) {
                    var one = await Task.Run(() => api.Get("/conversations/" + pid + "/messages"));
                    rows.Add(one["conversation"] as Dictionary<string, object>);
                    msgList.AddRange(U.A(one, "messages"));
                }
            }
            // After the awaits the id may no longer be active, so the fetched data is discarded
            // rather than merged.
            if (!ActiveIds().Contains(id)) return;
            foreach (var c in rows) {
                long cid = U.L(c, "id"); thread[cid] = c;
                // convs only gains entries that are already known or the requested id itself;
                // thread gets every row.
                if (convs.ContainsKey(cid) || cid == id) convs[cid] = c;
                // Messages are split by conversation_id, so each conversation's list holds only
                // its own messages.
                msgs[cid] = msgList.Where(m => U.L(m, "conversation_id") == cid).ToList();
            }
            BuildPeople();
            // Every active id gets at least an empty list, so later msgs[id] lookups such as
            // MessagesOf do not throw.
            foreach (var pid in ActiveIds()) if (!msgs.ContainsKey(pid)) msgs[pid] = new List<Dictionary<string, object>>();
            RenderChat(true);
        }
        finally
        {
            // Cleared only if no other Reload has since set threadId to a different id.
            if (threadId == id) threadId = 0;
        }
    }
}
}
