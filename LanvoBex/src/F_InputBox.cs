using System;
using System.Windows.Forms;

namespace LanvoBex
{
    /// <summary>
    /// Какой канал CSV-файла ведет какую линию (IO1, IO2, реле). FMain пишет вопрос в l_question,
    /// отмечает в ch_IO1..3 линии под управлением расписания, задает E_IO1..3 (1..число каналов)
    /// и берет E_IO1..3 по OK. Канал выбирается только для отмеченной линии.
    /// </summary>
    public partial class F_InputBox : Form
    {
        public F_InputBox()
        {
            InitializeComponent();
        }

        private void ch_IO_CheckedChanged(object sender, EventArgs e)
        {
            E_IO1.Enabled = ch_IO1.Checked;
            E_IO2.Enabled = ch_IO2.Checked;
            E_IO3.Enabled = ch_IO3.Checked;
        }
    }
}
