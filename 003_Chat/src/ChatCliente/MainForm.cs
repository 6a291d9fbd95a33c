using System;
using System.Collections.Generic;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace ChatCliente {
    internal partial class MainForm : Form {
        Dictionary<string, object> me;
        long since = 0;
        long activeId = 0;
        int syncCount = 0;
        bool syncing = false;
        bool quitting = false;
        bool startHidden = false;

        /// <summary>
        /// CharSet.Unicode passes l as a UTF-16 pointer that is valid only for the duration of the
        /// call.
        /// </summary>
        [DllImport("user32.dll", CharSet = CharSet.Unicode)] static extern IntPtr SendMessage(
            IntPtr h, int msg, IntPtr w, string l);

        bool renderingList = false;

        long clockSkew = 0;

        Button bPanel;
        Field inputField;
        Button bSend, bAttach, bTemplates, bEmoji;
        // mini-controles que viram visiveis ao recolher a faixa de dados do
        // cliente, na propria barra do chat, sem abrir o painel.
        Button sTransfer, sResolve, sEmail, sHistory, sDelete, bHeadTransfer;
        // quantos registros o historico do cliente tem, na barra recolhida.
        int stripHistCount = 0;
        bool histOpen = false;
        bool panelForceOpen = false;
        bool renderingPanel = false;
        bool waitShown = false;
        bool templatesShown = false;
        bool headTransferShown = false;
        string panelSig = "";
        bool offline = false;
        // enquanto um cliente escreve, nao ha evento que avise para onde ele
        // saiu, entao o aviso e refeito sozinho.
        long typedConv = 0;
        /// <summary>
        /// volatile makes a write from another thread visible to the next read here without a lock.
        /// It covers only single reads and writes, not a read followed by a write.
        /// </summary>
        volatile bool typingOff = false;
        long threadId = 0;
        // conversa da ultima linha de notas: um intervalo maior que um dia
        // troca a divisoria, mesmo entre duas notas da mesma conversa.
        long lastRowConv = 0;
        // a barra de resposta: fixa no rodape da caixa, nas conversas
        // anteriores do mesmo cliente, e um aviso ao lado quando chega mais
        // de uma mensagem nova da mesma pessoa pendente.
        long replyNewId = 0;
        bool replyNewShown = false;

        public bool JustUpdated = false;
        Updater.Release updReady;
        bool updBusy = false, updWarned = false;
        int updFails = 0;
        SignupForm signupForm;
        bool signupBusy = false;

        string permKey;

        /// <summary>
        /// IsIconic returns true while the window is minimized.
        /// </summary>
        [DllImport("user32.dll")]
        static extern bool IsIconic(IntPtr h);
        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        static extern bool ShowWindow(IntPtr h, int cmd);
        [DllImport("user32.dll")]
        static extern bool SetForegroundWindow(IntPtr h);
        [DllImport("user32.dll")]
        static extern bool GetLastInputInfo(ref LastInput p);
    }
}
