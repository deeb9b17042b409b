using System;
using System.Windows.Forms;

namespace LanvoBex
{
    /// <summary>
    /// Новый сетевой адрес. FMain заносит текущий адрес в NetAdrNew и запрещает b_Ok; кнопка
    /// разрешается, когда адрес изменен. FMain берет NetAdrNew по OK.
    /// </summary>
    public partial class F_InpAdr : Form
    {
        public F_InpAdr()
        {
            InitializeComponent();
        }

        private void NetAdrNew_EditValueChanged(object sender, EventArgs e)
        {
            b_Ok.Enabled = true;
        }
    }
}
