/*
 * Shows the auth dialog modally; the main chat form runs only when it closes with OK, otherwise
 * Main returns.
 */
using System;
using System.Windows.Forms;

namespace Chat
{
    static class Program
    {
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            var auth = new auth();
            if (auth.ShowDialog() == DialogResult.OK)
                Application.Run(new Form1());

        }
    }
}
