using System.Windows.Forms;

namespace LanvoBex
{
    partial class F_FramesImport
    {
        private void InitializeComponent()
        {
            cb_Devices = new ComboBox();
            Gr_Params = new DataGridView();
            fl_Buttons = new FlowLayoutPanel();
            b_Cancel = new Button();
            b_Ok = new Button();
            ((System.ComponentModel.ISupportInitialize)Gr_Params).BeginInit();
            SuspendLayout();

            cb_Devices.Dock = DockStyle.Top;
            cb_Devices.DropDownStyle = ComboBoxStyle.DropDownList;
            cb_Devices.SelectedIndexChanged += cb_Devices_SelectedIndexChanged;

            Gr_Params.AllowUserToAddRows = false;
            Gr_Params.AllowUserToDeleteRows = false;
            Gr_Params.Columns.Add("Param", "Параметр");
            Gr_Params.Columns.Add("Value", "Значение");
            Gr_Params.Columns.Add("Name", "Имя");
            Gr_Params.Columns[0].ReadOnly = true;
            Gr_Params.Columns[0].Width = 200;
            Gr_Params.Columns[1].Width = 200;
            Gr_Params.Columns[2].Visible = false;
            Gr_Params.Dock = DockStyle.Fill;

            fl_Buttons.AutoSize = true;
            fl_Buttons.Controls.Add(b_Cancel);
            fl_Buttons.Controls.Add(b_Ok);
            fl_Buttons.Dock = DockStyle.Bottom;
            fl_Buttons.FlowDirection = FlowDirection.RightToLeft;
            b_Cancel.DialogResult = DialogResult.Cancel;
            b_Cancel.Text = "Отмена";
            b_Ok.DialogResult = DialogResult.OK;
            b_Ok.Text = "Импорт";

            CancelButton = b_Cancel;
            ClientSize = new System.Drawing.Size(460, 320);
            Controls.Add(Gr_Params);
            Controls.Add(cb_Devices);
            Controls.Add(fl_Buttons);
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            Text = "Импорт фреймов из шаблона";
            ((System.ComponentModel.ISupportInitialize)Gr_Params).EndInit();
            ResumeLayout(false);
        }

        public ComboBox cb_Devices;
        public DataGridView Gr_Params;
        private FlowLayoutPanel fl_Buttons;
        private Button b_Cancel, b_Ok;
    }
}
