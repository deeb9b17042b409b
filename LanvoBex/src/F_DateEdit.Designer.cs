using System.Windows.Forms;

namespace LanvoBex
{
    partial class F_DateEdit
    {
        private void InitializeComponent()
        {
            tl_Main = new TableLayoutPanel();
            c_Month = new ComboBox();
            r_Day = new RadioButton();
            e_Day = new NumericUpDown();
            r_WeekDay = new RadioButton();
            c_Order = new ComboBox();
            c_WeekDay = new ComboBox();
            fl_Buttons = new FlowLayoutPanel();
            b_Cancel = new Button();
            b_Ok = new Button();
            SuspendLayout();

            tl_Main.ColumnCount = 3;
            tl_Main.Controls.Add(new Label { Text = "Месяц", AutoSize = true, Anchor = AnchorStyles.Left }, 0, 0);
            tl_Main.Controls.Add(c_Month, 1, 0);
            tl_Main.SetColumnSpan(c_Month, 2);
            tl_Main.Controls.Add(r_Day, 0, 1);
            tl_Main.Controls.Add(e_Day, 1, 1);
            tl_Main.Controls.Add(r_WeekDay, 0, 2);
            tl_Main.Controls.Add(c_Order, 1, 2);
            tl_Main.Controls.Add(c_WeekDay, 2, 2);
            tl_Main.Dock = DockStyle.Fill;
            tl_Main.Padding = new Padding(6);

            c_Month.DropDownStyle = c_Order.DropDownStyle = c_WeekDay.DropDownStyle = ComboBoxStyle.DropDownList;
            c_Month.Items.AddRange(new object[] { "Январь", "Февраль", "Март", "Апрель", "Май", "Июнь", "Июль", "Август", "Сентябрь", "Октябрь", "Ноябрь", "Декабрь" });
            c_Month.SelectedIndexChanged += c_Month_SelectedIndexChanged;
            r_Day.AutoSize = r_WeekDay.AutoSize = true;
            r_Day.Text = "Число";
            r_Day.CheckedChanged += r_Day_CheckedChanged;
            e_Day.Minimum = 1;
            e_Day.Maximum = 31;
            e_Day.Width = 60;
            r_WeekDay.Text = "День недели";
            c_Order.Items.AddRange(new object[] { "первый", "второй", "третий", "последний" });
            c_Order.Width = 90;
            c_WeekDay.Width = 110;
            c_WeekDay.Items.AddRange(new object[] { "воскресенье", "понедельник", "вторник", "среда", "четверг", "пятница", "суббота" });

            fl_Buttons.AutoSize = true;
            fl_Buttons.Controls.Add(b_Cancel);
            fl_Buttons.Controls.Add(b_Ok);
            fl_Buttons.Dock = DockStyle.Bottom;
            fl_Buttons.FlowDirection = FlowDirection.RightToLeft;
            b_Cancel.DialogResult = DialogResult.Cancel;
            b_Cancel.Text = "Отмена";
            b_Ok.DialogResult = DialogResult.OK;
            b_Ok.Text = "OK";
            b_Ok.Click += b_Ok_Click;

            AcceptButton = b_Ok;
            CancelButton = b_Cancel;
            ClientSize = new System.Drawing.Size(360, 140);
            Controls.Add(tl_Main);
            Controls.Add(fl_Buttons);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = MinimizeBox = ShowInTaskbar = false;
            // FMain places the dialog under the cursor.
            StartPosition = FormStartPosition.Manual;
            Text = "Дата перехода";
            ResumeLayout(false);
        }

        private TableLayoutPanel tl_Main;
        private ComboBox c_Month, c_Order, c_WeekDay;
        private RadioButton r_Day, r_WeekDay;
        private NumericUpDown e_Day;
        private FlowLayoutPanel fl_Buttons;
        private Button b_Cancel, b_Ok;
    }
}
