using System.Windows.Forms;

namespace LanvoBex
{
    partial class F_FindRecords
    {
        private void InitializeComponent()
        {
            fl_Top = new FlowLayoutPanel();
            dt_From = new DateTimePicker();
            dt_To = new DateTimePicker();
            b_Find = new Button();
            G_Found = new DataGridView();
            b_Close = new Button();
            ((System.ComponentModel.ISupportInitialize)G_Found).BeginInit();
            SuspendLayout();

            fl_Top.AutoSize = true;
            fl_Top.Dock = DockStyle.Top;
            fl_Top.Controls.AddRange(new Control[] { new Label { Text = "С", AutoSize = true }, dt_From,
                new Label { Text = "по", AutoSize = true }, dt_To, b_Find });
            dt_From.Format = dt_To.Format = DateTimePickerFormat.Custom;
            dt_From.CustomFormat = dt_To.CustomFormat = "dd.MM.yyyy HH:mm:ss";
            dt_From.Width = dt_To.Width = 150;
            b_Find.Text = "Найти";
            b_Find.Click += b_Find_Click;

            G_Found.AllowUserToAddRows = false;
            G_Found.AllowUserToDeleteRows = false;
            G_Found.Columns.Add("Ind", "Индекс записи");
            G_Found.Columns.Add("DT", "Дата/время");
            G_Found.Columns[1].Width = 250;
            G_Found.Dock = DockStyle.Fill;
            G_Found.ReadOnly = true;

            b_Close.Dock = DockStyle.Bottom;
            b_Close.DialogResult = DialogResult.OK;
            b_Close.Text = "Закрыть";

            CancelButton = b_Close;
            ClientSize = new System.Drawing.Size(460, 360);
            Controls.Add(G_Found);
            Controls.Add(fl_Top);
            Controls.Add(b_Close);
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            ((System.ComponentModel.ISupportInitialize)G_Found).EndInit();
            ResumeLayout(false);
        }

        private FlowLayoutPanel fl_Top;
        private DateTimePicker dt_From, dt_To;
        private Button b_Find, b_Close;
        private DataGridView G_Found;
    }
}
