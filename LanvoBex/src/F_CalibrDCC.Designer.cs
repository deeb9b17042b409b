using System.Windows.Forms;
using DevExpress.XtraEditors;

namespace LanvoBex
{
    partial class F_CalibrDCC
    {
        private void InitializeComponent()
        {
            l_Info = new Label();
            DCC_CalibrNominal = new SpinEdit();
            fl_Buttons = new FlowLayoutPanel();
            b_Cancel = new Button();
            b_Ok = new Button();
            SuspendLayout();

            l_Info.Dock = DockStyle.Top;
            l_Info.Height = 40;
            l_Info.Padding = new Padding(6);
            l_Info.Text = "Подайте на вход канала номинальное значение и нажмите OK";
            DCC_CalibrNominal.Dock = DockStyle.Top;
            DCC_CalibrNominal.ReadOnly = true;

            fl_Buttons.AutoSize = true;
            fl_Buttons.Controls.Add(b_Cancel);
            fl_Buttons.Controls.Add(b_Ok);
            fl_Buttons.Dock = DockStyle.Bottom;
            fl_Buttons.FlowDirection = FlowDirection.RightToLeft;
            b_Cancel.DialogResult = DialogResult.Cancel;
            b_Cancel.Text = "Отмена";
            b_Ok.DialogResult = DialogResult.OK;
            b_Ok.Text = "OK";

            AcceptButton = b_Ok;
            CancelButton = b_Cancel;
            ClientSize = new System.Drawing.Size(320, 100);
            Controls.Add(DCC_CalibrNominal);
            Controls.Add(l_Info);
            Controls.Add(fl_Buttons);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = MinimizeBox = ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            Text = "Калибровка канала";
            ResumeLayout(false);
        }

        private Label l_Info;
        public SpinEdit DCC_CalibrNominal;
        private FlowLayoutPanel fl_Buttons;
        private Button b_Cancel, b_Ok;
    }
}
