using System.Windows.Forms;
using DevExpress.XtraEditors;

namespace LanvoBex
{
    partial class F_InputBox
    {
        private void InitializeComponent()
        {
            l_question = new Label();
            tl_Main = new TableLayoutPanel();
            ch_IO1 = new CheckBox();
            ch_IO2 = new CheckBox();
            ch_IO3 = new CheckBox();
            E_IO1 = new SpinEdit();
            E_IO2 = new SpinEdit();
            E_IO3 = new SpinEdit();
            fl_Buttons = new FlowLayoutPanel();
            b_Cancel = new Button();
            b_Ok = new Button();
            SuspendLayout();

            l_question.AutoSize = true;
            l_question.Dock = DockStyle.Top;
            l_question.Padding = new Padding(6);

            tl_Main.ColumnCount = 2;
            tl_Main.Dock = DockStyle.Fill;
            tl_Main.Padding = new Padding(6);
            CheckBox[] ch = { ch_IO1, ch_IO2, ch_IO3 };
            SpinEdit[] se = { E_IO1, E_IO2, E_IO3 };
            string[] names = { "Линия IO1, канал", "Линия IO2, канал", "Реле, канал" };
            for (int i = 0; i < 3; i++)
            {
                // The check marks come from FMain (lines under schedule control), not from the user.
                ch[i].AutoCheck = false;
                ch[i].AutoSize = true;
                ch[i].Text = names[i];
                ch[i].CheckedChanged += ch_IO_CheckedChanged;
                se[i].Properties.MinValue = 1;
                se[i].Enabled = false;
                se[i].Width = 60;
                tl_Main.Controls.Add(ch[i], 0, i);
                tl_Main.Controls.Add(se[i], 1, i);
            }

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
            ClientSize = new System.Drawing.Size(340, 200);
            Controls.Add(tl_Main);
            Controls.Add(l_question);
            Controls.Add(fl_Buttons);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = MinimizeBox = ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            Text = "Импорт расписания";
            ResumeLayout(false);
        }

        public Label l_question;
        private TableLayoutPanel tl_Main;
        public CheckBox ch_IO1, ch_IO2, ch_IO3;
        public SpinEdit E_IO1, E_IO2, E_IO3;
        private FlowLayoutPanel fl_Buttons;
        private Button b_Cancel, b_Ok;
    }
}
