/*
 * Admin window that shows one user's sessions as a two-column grid of entry and exit times, above
 * the user's total message count. Both values come in through the constructor and are only read in
 * the Load handler. InitializeComponent builds the fixed controls and styles, while the grid's
 * columns and rows are created in Statistic_Load from the stored periods, so the grid is empty
 * until the form loads.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Chat
{
    public class Statistic : Form
    {
        int count;
        List<Dictionary<string, string>> periods;
        private Label label_count_message;
        private DataGridView dataGridView_sessions;
        private Label label1;
        private IContainer components = null;

        public Statistic()
        {
            InitializeComponent();
        }
        /// <summary>
        /// The fields are set before InitializeComponent and read later at Load. Each dictionary
        /// needs "start" and "end" keys, or Load throws KeyNotFoundException.
        /// </summary>
        public Statistic(int countMessage, List<Dictionary<string, string>> onlinePeriods)
        {
            count = countMessage;
            periods = onlinePeriods;
            InitializeComponent();
        }

        private void Statistic_Load(object sender, EventArgs e)
        {
            dataGridView_sessions.Columns.Add("Start", "Дата входа");
            dataGridView_sessions.Columns.Add("End", "Дата выхода");
            dataGridView_sessions.Columns["Start"].Resizable = DataGridViewTriState.False;
            dataGridView_sessions.Columns["End"].Resizable = DataGridViewTriState.False;
            dataGridView_sessions.Columns["Start"].DefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleCenter;
            dataGridView_sessions.Columns["End"].DefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleCenter;
            dataGridView_sessions.Columns["Start"].Width = 240;
            dataGridView_sessions.Columns["End"].Width = 240;
            dataGridView_sessions.RowHeadersVisible = false;
            dataGridView_sessions.ColumnHeadersHeight = 40;
            // One row per period, in list order; the values are shown as given, without date
            // parsing.
            foreach (var item in periods)
            {
                int r = dataGridView_sessions.Rows.Add();
                dataGridView_sessions.Rows[r].Cells["Start"].Value = item["start"];
                dataGridView_sessions.Rows[r].Cells["End"].Value = item["end"];
            }
            // Appends to the designer text, for example "Общее количество сообщений: 42".
            label_count_message.Text += " " + count.ToString();
            dataGridView_sessions.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill;
            dataGridView_sessions.AutoSizeRowsMode = DataGridViewAutoSizeRowsMode.AllCells;
            dataGridView_sessions.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            // Mono keeps its own row heights whatever the sizing mode; these fit the 12-point dates.
            foreach (DataGridViewRow row in dataGridView_sessions.Rows)
                row.Height = 30;
        }

        private void label1_Click(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Disposes the designer's component container, then lets Form dispose the controls.
        /// </summary>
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
            var headerStyle = new DataGridViewCellStyle();
            var cellStyle = new DataGridViewCellStyle();
            var resources = new ComponentResourceManager(typeof(Statistic));
            label_count_message = new Label();
            dataGridView_sessions = new DataGridView();
            label1 = new Label();
            ((ISupportInitialize)dataGridView_sessions).BeginInit();
            SuspendLayout();

            label_count_message.AutoSize = true;
            label_count_message.Font = new Font("Microsoft Sans Serif", 13.8F, FontStyle.Regular, GraphicsUnit.Point, 204);
            label_count_message.Location = new Point(82, 429);
            label_count_message.Name = "label_count_message";
            label_count_message.Size = new Size(372, 29);
            label_count_message.TabIndex = 1;
            label_count_message.Text = "Общее количество сообщений:";

            dataGridView_sessions.BorderStyle = BorderStyle.Fixed3D;
            headerStyle.Alignment = DataGridViewContentAlignment.MiddleLeft;
            headerStyle.BackColor = SystemColors.Control;
            headerStyle.Font = new Font("Microsoft Sans Serif", 13.8F, FontStyle.Bold, GraphicsUnit.Point, 204);
            headerStyle.ForeColor = SystemColors.WindowText;
            headerStyle.SelectionBackColor = SystemColors.Highlight;
            headerStyle.SelectionForeColor = SystemColors.HighlightText;
            headerStyle.WrapMode = DataGridViewTriState.True;
            dataGridView_sessions.ColumnHeadersDefaultCellStyle = headerStyle;
            dataGridView_sessions.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            cellStyle.Alignment = DataGridViewContentAlignment.MiddleLeft;
            cellStyle.BackColor = SystemColors.Window;
            cellStyle.Font = new Font("Microsoft Sans Serif", 12F, FontStyle.Regular, GraphicsUnit.Point, 204);
            cellStyle.ForeColor = SystemColors.ControlText;
            cellStyle.SelectionBackColor = SystemColors.Highlight;
            cellStyle.SelectionForeColor = SystemColors.HighlightText;
            cellStyle.WrapMode = DataGridViewTriState.False;
            dataGridView_sessions.DefaultCellStyle = cellStyle;
            dataGridView_sessions.Location = new Point(41, 59);
            dataGridView_sessions.Name = "dataGridView_sessions";
            dataGridView_sessions.RowHeadersWidth = 51;
            dataGridView_sessions.RowTemplate.Height = 24;
            dataGridView_sessions.Size = new Size(503, 313);
            dataGridView_sessions.TabIndex = 2;

            label1.AutoSize = true;
            label1.Font = new Font("Microsoft Sans Serif", 13.8F, FontStyle.Regular, GraphicsUnit.Point, 204);
            label1.Location = new Point(82, 17);
            label1.Name = "label1";
            label1.Size = new Size(401, 29);
            label1.TabIndex = 3;
            label1.Text = "Сеансы выбранного пользователя";
            label1.Click += label1_Click;

            AutoScaleDimensions = new SizeF(8F, 16F);
            AutoScaleMode = AutoScaleMode.Font;
            BackColor = SystemColors.Control;
            ClientSize = new Size(586, 513);
            Controls.Add(label1);
            Controls.Add(dataGridView_sessions);
            Controls.Add(label_count_message);
            Icon = (Icon)resources.GetObject("$this.Icon");
            Margin = new Padding(4, 4, 4, 4);
            Name = "Statistic";
            StartPosition = FormStartPosition.CenterScreen;
            Text = "Statistic";
            Load += Statistic_Load;
            ((ISupportInitialize)dataGridView_sessions).EndInit();
            ResumeLayout(false);
            PerformLayout();
        }
    }
}
