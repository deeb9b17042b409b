using System;
using System.Windows.Forms;

namespace LanvoBex
{
    /// <summary>
    /// Дата перехода на летнее/зимнее время: месяц и день. День — число месяца или, с битом 7,
    /// день недели в месяце: биты 6..4 — порядковый номер (0..2, 3 = последний), биты 2..0 — день
    /// недели (0 = воскресенье), как его читает FMain.GetDaySrting. Итог в _month и _day по OK.
    /// </summary>
    public partial class F_DateEdit : Form
    {
        public byte? _month { get; private set; }
        public byte? _day { get; private set; }

        public F_DateEdit(byte month, byte day)
        {
            InitializeComponent();
            c_Month.SelectedIndex = month >= 1 && month <= 12 ? month - 1 : 0;
            if (day > 127)
            {
                r_WeekDay.Checked = true;
                c_Order.SelectedIndex = Math.Min((day >> 4) & 7, 3);
                c_WeekDay.SelectedIndex = (day & 7) < 7 ? day & 7 : 0;
            }
            else
            {
                r_Day.Checked = true;
                e_Day.Value = Math.Min(Math.Max(day, (byte)1), e_Day.Maximum);
                c_Order.SelectedIndex = 3;
                c_WeekDay.SelectedIndex = 0;
            }
            r_Day_CheckedChanged(null, null);
        }

        private void r_Day_CheckedChanged(object sender, EventArgs e)
        {
            e_Day.Enabled = r_Day.Checked;
            c_Order.Enabled = c_WeekDay.Enabled = !r_Day.Checked;
        }

        // February allows 29: the code uses the leap year 2016 for day numbers.
        private void c_Month_SelectedIndexChanged(object sender, EventArgs e)
        {
            e_Day.Maximum = DateTime.DaysInMonth(2016, c_Month.SelectedIndex + 1);
        }

        private void b_Ok_Click(object sender, EventArgs e)
        {
            _month = (byte)(c_Month.SelectedIndex + 1);
            _day = r_Day.Checked ? (byte)e_Day.Value : (byte)(0x80 | c_Order.SelectedIndex << 4 | c_WeekDay.SelectedIndex);
        }
    }
}
