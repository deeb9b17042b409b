using System.Windows.Forms;

namespace LanvoBex
{
    /// <summary>
    /// Временный (вторичный) сетевой адрес 253 по серийному номеру. FMain берет SN по OK.
    /// На адресе 253 счетчик уже во временной адресации, и диалог только подтверждает ее отмену.
    /// </summary>
    public partial class F_DoubleAdres : Form
    {
        public F_DoubleAdres(uint NetAdr)
        {
            InitializeComponent();
            if (NetAdr == 253)
            {
                l_Info.Text = "Отменить временный сетевой адрес 253?";
                SN.Enabled = false;
            }
        }
    }
}
