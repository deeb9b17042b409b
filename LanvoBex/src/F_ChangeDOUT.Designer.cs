using System.Windows.Forms;
using DevExpress.XtraEditors;

namespace LanvoBex
{
    partial class F_ChangeDOUT
    {
        private void InitializeComponent()
        {
            tl_Main = new TableLayoutPanel();
            l_Count = new Label();
            Count_switch = new SpinEdit();
            l_Type = new Label();
            c_Type_Schedule = new ComboBox();
            fl_Buttons = new FlowLayoutPanel();
            b_Cancel = new Button();
            b_Ok = new Button();
            SuspendLayout();

            tl_Main.ColumnCount = 2;
            tl_Main.Controls.Add(l_Count, 0, 0);
            tl_Main.Controls.Add(Count_switch, 1, 0);
            tl_Main.Controls.Add(l_Type, 0, 1);
            tl_Main.Controls.Add(c_Type_Schedule, 1, 1);
            tl_Main.Dock = DockStyle.Fill;
            tl_Main.Padding = new Padding(6);

            l_Count.Anchor = l_Type.Anchor = AnchorStyles.Left;
            l_Count.AutoSize = true;
            l_Count.Text = "Переключений в сутки";
            // The schedule header byte keeps the count in its low 6 bits (FMain.Compil_B).
            Count_switch.Properties.MaxValue = 63;
            Count_switch.Width = 80;
            l_Type.AutoSize = true;
            l_Type.Text = "Тип расписания";
            // The index is the type code of the header: 1 day, e_maxtypeday, 31 or 366 days.
            c_Type_Schedule.DropDownStyle = ComboBoxStyle.DropDownList;
            c_Type_Schedule.Items.AddRange(new object[] { "Без сезонов", "По типам дней", "По дням месяца", "По дням года" });
            c_Type_Schedule.Width = 160;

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
            ClientSize = new System.Drawing.Size(330, 110);
            Controls.Add(tl_Main);
            Controls.Add(fl_Buttons);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = MinimizeBox = ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            Text = "Параметры расписания";
            ResumeLayout(false);
        }

        private TableLayoutPanel tl_Main;
        private Label l_Count, l_Type;
        public SpinEdit Count_switch;
        public ComboBox c_Type_Schedule;
        private FlowLayoutPanel fl_Buttons;
        private Button b_Cancel, b_Ok;
    }
}
