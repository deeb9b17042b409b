using System.Windows.Forms;
using DevExpress.XtraEditors;

namespace LanvoBex
{
    partial class F_InpAdr
    {
        private void InitializeComponent()
        {
            l_Adr = new Label();
            NetAdrNew = new SpinEdit();
            fl_Buttons = new FlowLayoutPanel();
            b_Cancel = new Button();
            b_Ok = new Button();
            SuspendLayout();

            l_Adr.AutoSize = true;
            l_Adr.Location = new System.Drawing.Point(10, 14);
            l_Adr.Text = "Новый сетевой адрес";
            // 1..247: 248..253 are the secondary addresses and 255 the broadcast one.
            NetAdrNew.Properties.MinValue = 1;
            NetAdrNew.Properties.MaxValue = 247;
            NetAdrNew.Location = new System.Drawing.Point(160, 10);
            NetAdrNew.Width = 70;
            NetAdrNew.EditValueChanged += NetAdrNew_EditValueChanged;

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
            ClientSize = new System.Drawing.Size(250, 80);
            Controls.Add(l_Adr);
            Controls.Add(NetAdrNew);
            Controls.Add(fl_Buttons);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = MinimizeBox = ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            Text = "Сетевой адрес";
            ResumeLayout(false);
        }

        private Label l_Adr;
        public SpinEdit NetAdrNew;
        private FlowLayoutPanel fl_Buttons;
        private Button b_Cancel;
        public Button b_Ok;
    }
}
