using System;
using System.Windows.Forms;
using Argo.Protocols;

namespace LanvoBex
{
    /// <summary>
    /// Перевод канала связи устройства с протокола BIN2 на ModBus. Обмен идет через FMain.
    /// </summary>
    public partial class F_Bin2MB : Form
    {
        private FMain FM;

        public F_Bin2MB(FMain _fm)
        {
            InitializeComponent();
            FM = _fm;
        }

        // WorkWithEEPROM [n] reads the settings byte of channel n (protocol in bits 7..6, format 5..4, speed 3..0,
        // as in FMain.WriteUARTAccess); [n, p] writes it. Bit 6 set selects ModBus, as in FMain.b_Bin2_2_MB_Click;
        // the other bits are written back unchanged.
        private void b_Start_Click(object sender, EventArgs e)
        {
            byte ch = (byte)(c_Chanel.SelectedIndex + 1);
            if (!FM.OpenCon()) return;
            try
            {
                Bin2 ans = FM.GetAnswer(FM.CreateNewCom(FMain.Commands.WorkWithEEPROM, new byte[] { ch }));
                if (!FM.AnalAnswer(ans, "Чтение параметров канала " + ch, 1)) return;
                byte p = (byte)(ans.Data[0] | 0x40);
                if (p == ans.Data[0])
                {
                    FM.PrintStatus("В канале " + ch + " уже установлен протокол ModBus");
                    return;
                }
                ans = FM.GetAnswer(FM.CreateNewCom(FMain.Commands.WorkWithEEPROM, new byte[] { ch, p }));
                if (FM.AnalAnswer(ans, "Установка протокола ModBus в канале " + ch, -1))
                {
                    FM.PrintStatus("Протокол в канале " + ch + " установлен в ModBus. Если вы подключены по этому каналу, то вам потребуется переподключение.");
                    DialogResult = DialogResult.OK;
                }
            }
            finally
            {
                FM.IoStream.Close();
            }
        }
    }
}
