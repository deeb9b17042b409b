using System.Windows.Forms;

namespace LanvoBex
{
    partial class F_Bin2MB
    {
        private void InitializeComponent()
        {
            l_Chanel = new Label();
            c_Chanel = new ComboBox();
            fl_Buttons = new FlowLayoutPanel();
            b_Close = new Button();
            b_Start = new Button();
            SuspendLayout();

            l_Chanel.AutoSize = true;
            l_Chanel.Location = new System.Drawing.Point(10, 14);
            l_Chanel.Text = "Канал";
            c_Chanel.DropDownStyle = ComboBoxStyle.DropDownList;
            c_Chanel.Items.AddRange(new object[] { "Канал 1", "Канал 2", "Канал 3" });
            c_Chanel.Location = new System.Drawing.Point(70, 10);
            c_Chanel.SelectedIndex = 0;

            fl_Buttons.AutoSize = true;
            fl_Buttons.Controls.Add(b_Close);
            fl_Buttons.Controls.Add(b_Start);
            fl_Buttons.Dock = DockStyle.Bottom;
            fl_Buttons.FlowDirection = FlowDirection.RightToLeft;
            b_Close.DialogResult = DialogResult.Cancel;
            b_Close.Text = "Закрыть";
            b_Start.AutoSize = true;
            b_Start.Text = "Перевести в ModBus";
            b_Start.Click += b_Start_Click;

            CancelButton = b_Close;
            ClientSize = new System.Drawing.Size(280, 80);
            Controls.Add(l_Chanel);
            Controls.Add(c_Chanel);
            Controls.Add(fl_Buttons);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = MinimizeBox = ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            Text = "Смена протокола BIN2 -> ModBus";
            ResumeLayout(false);
        }

        private Label l_Chanel;
        private ComboBox c_Chanel;
        private FlowLayoutPanel fl_Buttons;
        private Button b_Close, b_Start;
    }
}
