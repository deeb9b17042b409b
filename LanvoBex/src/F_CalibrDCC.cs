using System.Windows.Forms;

namespace LanvoBex
{
    /// <summary>
    /// Этап калибровки канала концентратора: FMain задает заголовок и номинал (DCC_CalibrNominal),
    /// пользователь подает его на вход канала и подтверждает OK. Форма показывается дважды.
    /// </summary>
    public partial class F_CalibrDCC : Form
    {
        public F_CalibrDCC()
        {
            InitializeComponent();
        }
    }
}
