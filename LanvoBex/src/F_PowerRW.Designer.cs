using System.Windows.Forms;

namespace LanvoBex
{
    partial class F_PowerRW
    {
        private void InitializeComponent()
        {
            l_Info = new Label();
            fl_Buttons = new FlowLayoutPanel();
            b_Cancel = new Button();
            b_Write = new Button();
            b_Read = new Button();
            SuspendLayout();

            l_Info.Dock = DockStyle.Fill;
            l_Info.Padding = new Padding(6);
            l_Info.Text = "Энергия по тарифам Т1..Т4 (A+, A-, R+, R-): чтение из счетчика в файл ~temp_prw.txt или запись из файла в счетчик.";

            fl_Buttons.AutoSize = true;
            fl_Buttons.Controls.AddRange(new Control[] { b_Cancel, b_Write, b_Read });
            fl_Buttons.Dock = DockStyle.Bottom;
            fl_Buttons.FlowDirection = FlowDirection.RightToLeft;
            b_Cancel.DialogResult = DialogResult.Cancel;
            b_Cancel.Text = "Отмена";
            b_Write.DialogResult = DialogResult.Yes;
            b_Write.Text = "Записать";
            b_Read.DialogResult = DialogResult.OK;
            b_Read.Text = "Прочитать";

            CancelButton = b_Cancel;
            ClientSize = new System.Drawing.Size(320, 100);
            Controls.Add(l_Info);
            Controls.Add(fl_Buttons);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = MinimizeBox = ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            Text = "Энергетические регистры";
            ResumeLayout(false);
        }

        private Label l_Info;
        private FlowLayoutPanel fl_Buttons;
        private Button b_Cancel, b_Write, b_Read;
    }
}
