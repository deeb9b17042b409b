using System.Windows.Forms;

namespace LanvoBex
{
    partial class F_DoubleAdres
    {
        private void InitializeComponent()
        {
            l_Info = new Label();
            SN = new NumericUpDown();
            fl_Buttons = new FlowLayoutPanel();
            b_Cancel = new Button();
            b_Ok = new Button();
            SuspendLayout();

            l_Info.Dock = DockStyle.Top;
            l_Info.Height = 40;
            l_Info.Padding = new Padding(6);
            l_Info.Text = "Серийный номер счетчика, которому будет присвоен временный сетевой адрес 253";
            SN.Dock = DockStyle.Top;
            SN.Maximum = uint.MaxValue;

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
            Controls.Add(SN);
            Controls.Add(l_Info);
            Controls.Add(fl_Buttons);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = MinimizeBox = ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            Text = "Временный сетевой адрес";
            ResumeLayout(false);
        }

        private Label l_Info;
        public NumericUpDown SN;
        private FlowLayoutPanel fl_Buttons;
        private Button b_Cancel, b_Ok;
    }
}
