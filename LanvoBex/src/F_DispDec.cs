using System.Windows.Forms;

namespace LanvoBex
{
    /// <summary>Расшифровка статуса: FMain передает строки в DecList.DataSource.</summary>
    public partial class F_DispDec : Form
    {
        public F_DispDec()
        {
            InitializeComponent();
        }
    }
}
