/*
 * Modal dialog in which OK and Cancel close the form through their DialogResult, and Enter and
 * Escape act as those two buttons. The caller checks the result and then reads the reason with
 * GetTextFromDialog, which returns the box's text whichever button closed the dialog.
 */
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Chat
{
    /// <summary>
    /// Asks the admin for the reason of a ban. OK keeps the typed text for GetTextFromDialog.
    /// </summary>
    public class BanDialog : Form
    {
        private Label label_reason;
        private TextBox textBox_reason;
        private Button button_ok;
        private Button button_cancel;
        private IContainer components = null;

        public BanDialog()
        {
            InitializeComponent();
        }

        public string GetTextFromDialog() => textBox_reason.Text;

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            label_reason = new Label();
            textBox_reason = new TextBox();
            button_ok = new Button();
            button_cancel = new Button();
            SuspendLayout();

            label_reason.AutoSize = true;
            label_reason.Location = new Point(20, 20);
            label_reason.Name = "label_reason";
            label_reason.Text = "Причина блокировки";

            textBox_reason.Location = new Point(20, 45);
            textBox_reason.Name = "textBox_reason";
            textBox_reason.Size = new Size(310, 22);
            textBox_reason.TabIndex = 0;

            button_ok.DialogResult = DialogResult.OK;
            button_ok.Location = new Point(110, 80);
            button_ok.Name = "button_ok";
            button_ok.Size = new Size(105, 30);
            button_ok.TabIndex = 1;
            button_ok.Text = "OK";

            button_cancel.DialogResult = DialogResult.Cancel;
            button_cancel.Location = new Point(225, 80);
            button_cancel.Name = "button_cancel";
            button_cancel.Size = new Size(105, 30);
            button_cancel.TabIndex = 2;
            button_cancel.Text = "Отмена";

            AcceptButton = button_ok;
            CancelButton = button_cancel;
            AutoScaleDimensions = new SizeF(8F, 16F);
            AutoScaleMode = AutoScaleMode.Font;
            ClientSize = new Size(350, 130);
            Controls.Add(label_reason);
            Controls.Add(textBox_reason);
            Controls.Add(button_ok);
            Controls.Add(button_cancel);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "BanDialog";
            StartPosition = FormStartPosition.CenterParent;
            Text = "Блокировка";
            ResumeLayout(false);
            PerformLayout();
        }
    }
}
