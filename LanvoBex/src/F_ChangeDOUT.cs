using System.Windows.Forms;

namespace LanvoBex
{
    /// <summary>
    /// Параметры расписания дискретных выходов. FMain заносит текущие значения в Count_switch и
    /// c_Type_Schedule до показа и забирает их, только если диалог закрыт по OK.
    /// </summary>
    public partial class F_ChangeDOUT : Form
    {
        public F_ChangeDOUT()
        {
            InitializeComponent();
        }
    }
}
