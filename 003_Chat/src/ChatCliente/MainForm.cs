using System;
using System.Collections.Generic;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace ChatCliente {
    internal partial class MainForm : Form {
        Config cfg;
        Api api;
        Dictionary<string, object> me;
        Dictionary<long, Dictionary<string, object>> convs = new Dictionary<long, Dictionary<string, object>>();
        Dictionary<long, List<Dictionary<string, object>>> msgs = new Dictionary<long, List<Dictionary<string, object>>>();
        Dictionary<long, int> unread = new Dictionary<long, int>();
        HashSet<long> ringing = new HashSet<long>();
        HashSet<long> seenIn = new HashSet<long>();
        List<Dictionary<string, object>> agents = new List<Dictionary<string, object>>();
        long since = 0;
        long activeId = 0;
        int syncCount = 0;
        bool syncing = false;
        bool firstSync = false;
        bool quitting = false;
        /// <summary>
        /// MinValue is earlier than any real clock reading, so comparing it with the current time
        /// finds no snooze in effect.
        /// </summary>
        DateTime snoozeUntil = DateTime.MinValue;
        bool startHidden = false;
        ToolStripMenuItem startupItem;

        /// <summary>
        /// CharSet.Unicode passes l as a UTF-16 pointer that is valid only for the duration of the
        /// call.
        /// </summary>
        [DllImport("user32.dll", CharSet = CharSet.Unicode)] static extern IntPtr SendMessage(
            IntPtr h, int msg, IntPtr w, string l);

        ConvListBox list;
        HashSet<string> collapsedGroups = new HashSet<string>();
        bool renderingList = false;
        TextBox search;

        long waitMinutes = 0;
        long clockSkew = 0;

        Panel head;
        PictureBox picHead;
        Label lTitle, lSub, lWait;
        Button bPanel;
        ToolTip tips;
        RowList flow;
        Label lWarn;
        Panel compose;
        TextBox input;
        Field inputField;
        Button bSend, bAttach, bTemplates, bEmoji;
        Panel cust;
        Panel custFull;
        Panel custStrip;
        Button bTransfer, bResolve, bEmail, bDelete;
        // mini-controles que viram visiveis ao recolher a faixa de dados do
        // cliente, na propria barra do chat, sem abrir o painel.
        Button sTransfer, sResolve, sEmail, sHistory, sDelete, bHeadTransfer;
        // quantos registros o historico do cliente tem, na barra recolhida.
        int stripHistCount = 0;
        Label sHistoryCount;
        // historico do cliente (conversas anteriores), carregado do servidor.
        Dictionary<long, List<Dictionary<string, object>>> histories =
            new Dictionary<long, List<Dictionary<string, object>>>();
        HashSet<long> histLoading = new HashSet<long>();
        bool histOpen = false;
        bool panelForceOpen = false;
        bool renderingPanel = false;
        bool waitShown = false;
        bool templatesShown = false;
        bool headTransferShown = false;
        string panelSig = "";
        ContextMenuStrip templatesMenu;
        List<Dictionary<string, object>> templates =
            new List<Dictionary<string, object>>();
        Panel chatPanel;
        Label empty, status;
        Panel statusBar;
        Button bOnline;
        ToolStripMenuItem onlineItem;
        bool offline = false;
        // mensagens ja pintadas da conversa aberta. Recarregar a caixa apaga
        // o estado dos links (blocos de opcoes), entao so a mensagem recem
        // chegada e acrescentada; repintar por completo so na troca de conversa.
        HashSet<long> rendered = new HashSet<long>();
        List<Dictionary<string, object>> typing =
            new List<Dictionary<string, object>>();
        string typingSig = "";
        // enquanto um cliente escreve, nao ha evento que avise para onde ele
        // saiu, entao o aviso e refeito sozinho.
        DateTime typedAt = DateTime.MinValue;
        long typedConv = 0;
        /// <summary>
        /// volatile makes a write from another thread visible to the next read here without a lock.
        /// It covers only single reads and writes, not a read followed by a write.
        /// </summary>
        volatile bool typingOff = false;
        // um cliente que volta em outro chat e a mesma pessoa. O e-mail e o
        // telefone batem entre os chats dele e provam isso; o aparelho que
        // reconhece o Customer-Key nao bate e prova o contrario. Onde aquela
        // prova falta, o relatorio de quem respondeu cai rebuscando o nome,
        // e ele some quando o registro some.
        Dictionary<long, string> personOf =
            new Dictionary<long, string>();
        Dictionary<string, List<Dictionary<string, object>>> people =
            new Dictionary<string, List<Dictionary<string, object>>>();
        // a conversa e a sua propria entrada na lista, as notas por baixo do
        // seu contato e o historico do mesmo contato antes deste.
        Dictionary<long, Dictionary<string, object>> thread =
            new Dictionary<long, Dictionary<string, object>>();
        long threadId = 0;
        // conversa da ultima linha de notas: um intervalo maior que um dia
        // troca a divisoria, mesmo entre duas notas da mesma conversa.
        long lastRowConv = 0;
        // a barra de resposta: fixa no rodape da caixa, nas conversas
        // anteriores do mesmo cliente, e um aviso ao lado quando chega mais
        // de uma mensagem nova da mesma pessoa pendente.
        Panel replyBar;
        LinkLabel lReply, lReplyNew;
        ContextMenuStrip replyMenu, msgMenu;
        long replyNewId = 0;
        bool replyNewShown = false;

        NotifyIcon tray;
        Icon icoNormal, icoAlert, icoOffline;
        RingForm ringForm;
        /// <summary>
        /// Only System.Windows.Forms is imported, so Timer here is the Forms timer. Its Tick runs
        /// on the UI thread, so handlers can touch controls and these fields without locking.
        /// </summary>
        Timer timer, trayBlink;
        public bool JustUpdated = false;
        Timer updTimer;
        ToolStripMenuItem updItem;
        Updater.Release updReady;
        /// <summary>
        /// MinValue makes the first comparison with the current time treat the last check as long
        /// past.
        /// </summary>
        DateTime updChecked = DateTime.MinValue;
        bool updBusy = false, updWarned = false;
        int updFails = 0;
        SignupForm signupForm;
        List<Dictionary<string, object>> signups =
            new List<Dictionary<string, object>>();
        HashSet<long> signupsSeen = new HashSet<long>();
        bool signupBusy = false;
        /// <summary>
        /// The field order and uint types follow the Win32 LASTINPUTINFO layout. cbSize has to hold
        /// the struct size (8 bytes) before GetLastInputInfo is called, or the call fails. dwTime
        /// is a millisecond tick count that wraps after about 49.7 days.
        /// </summary>
        struct LastInput { public uint cbSize; public uint dwTime; }

        string permKey;

        /// <summary>
        /// IsIconic returns true while the window is minimized.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("user32.dll")]
        static extern bool IsIconic(IntPtr h);
        [System.Runtime.InteropServices.DllImport("user32.dll",
            CharSet = System.Runtime.InteropServices.CharSet.Unicode)]
        static extern bool ShowWindow(IntPtr h, int cmd);
        [System.Runtime.InteropServices.DllImport("user32.dll")]
        static extern bool SetForegroundWindow(IntPtr h);
        [System.Runtime.InteropServices.DllImport("user32.dll")]
        static extern bool GetLastInputInfo(ref LastInput p);
    }
}
