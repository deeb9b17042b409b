using System.Windows.Forms;

namespace LanvoBex
{
    /// <summary>
    /// Выбор операции с энергетическими регистрами: OK — прочитать в файл ~temp_prw.txt,
    /// Yes — записать из него в счетчик (выполняет FMain.m_PowerRW_Click).
    /// </summary>
    public partial class F_PowerRW : Form
    {
        public F_PowerRW()
        {
            InitializeComponent();
        }
    }
}
