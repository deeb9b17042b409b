using System.Windows.Forms;

namespace LanvoBex
{
    partial class F_DispDec
    {
        private void InitializeComponent()
        {
            DecList = new ListBox();
            b_Close = new Button();
            SuspendLayout();

            DecList.Dock = DockStyle.Fill;
            b_Close.Dock = DockStyle.Bottom;
            b_Close.DialogResult = DialogResult.OK;
            b_Close.Text = "Закрыть";

            CancelButton = b_Close;
            ClientSize = new System.Drawing.Size(400, 300);
            Controls.Add(DecList);
            Controls.Add(b_Close);
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            Text = "Расшифровка статуса";
            ResumeLayout(false);
        }

        public ListBox DecList;
        private Button b_Close;
    }
}
