/*
 * Holds the main window's connection and port settings for a meter configurator, and decides which
 * commands, tab pages and editors the user may reach. The constructor builds the form first. If
 * the first command-line argument names a file in the application's startup folder, it loads that
 * file as an assembly and tries to create one named type from it into DMethods. SetAccessLevel
 * then fills the access-level list, adding a third level only when that instance exists.
 * SetAccess2Control reads the selected access level, the selected device type and the connect
 * button's Tag, and from them sets enabled, visible and read-only flags across the form.
 */
using System;
using System.Data;
using System.IO;
using System.Reflection;
using System.Windows.Forms;

using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Repository;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraTab;

using Argo.Devices.SmartOn;
using DeviceConnect = Argo.Devices.SmartOn.SmartOn;

namespace LanvoBex
{
    public partial class FMain : Form
    {
        DeviceConnect Smart = new DeviceConnect();
        Map SmartMap = new Map(false); byte TypeDevice = 0;
        Map.DCC DCCMap = new Map.DCC();
        bool ReadCalibrAll = false;						// считанные значения калибровочных постоянных на закладке "Передача значений непосредственно по коду"

        #region Общие параметры

        public int lASCIImax = 0xFF;
        public bool ASCII_Always255 = true;
        public int lBufPower = 162;
        /// <summary>
        /// Eleven baud rates ordered from 115200 down to 300; index 5 holds 9600.
        /// </summary>
        public int[] ArraySpeed = { 115200, 57600, 38400, 28800, 19200, 9600, 4800, 2400, 1200, 600, 300 };
        /// <summary>
        /// Frame formats in the usual data-bits, parity, stop-bits notation: 8 data bits with no,
        /// odd or even parity and one stop bit.
        /// </summary>
        public string[] FCOM = { "8N1", "8O1", "8E1" };
        public ConnectionType TypeConnect = ConnectionType.COMPort;
        public string IP = "127.0.0.1"; public int IPPort = 5000;

        public string DefaultCom = "COM1";					// умалчиваемый порт, используется при ASCII
        public Byte DefaultBaudRateID = 5;
        public Byte FormatCOM = 0;
        public int TimeOut = 2000;							// тайм-аут для опроса
        public bool NeedCrypto = false;						// флаг использования крипографической защиты
        public byte DefAcc = 0;                             // умалчиваемый уровень доступа после чтения
        public string CurrentVersPO = "32.01A";

        #endregion

        #region Вспомогательные параметры работы

        ReadFrom RFrom = ReadFrom.None;
        public string DefaultPassword = string.Empty;
        public bool Connected = false;
        private int BufferSize = 300;

        #endregion

        private byte oldNetAdr = 0;

        private dynamic DMethods = null;
        public int ManufVariant = -1;

        private bool IsReservConfig = false;
        private Control[] b_DOUT;                           // кнопки дней расписания DOUT
        private DataTable DefaultJurnalTable;               // таблица журналов, выбранная для правки
        private UInt32 LEN;                                 // заголовок файла прошивки: длина,
        private UInt16 cs16, crc16;                         // сумма и CRC16
        private byte[] VER;                                 // и версия
        private int DefUART = 1;
        /// <summary>
        /// Starts as an empty array, not null.
        /// </summary>
        private byte[] _dump = new byte[0];
        private ushort blockSize = 153;
        /// <summary>
        /// Three decimal slots, all zero until filled.
        /// </summary>
        private decimal[] TariffSums = new decimal[3];

        public FMain(string[] args)
        {
            InitializeComponent();

            // Without arguments DMethods stays null, so the access list gets no developer entry.
            if (args.Length > 0)
            {
                // The argument is taken relative to the startup folder and joined with a
                // backslash. A missing file is skipped silently and DMethods keeps null.
                string assemblyPath = Application.StartupPath + "\\" + args[0];
                if (File.Exists(assemblyPath))
                {
                    // dynamically load
                    Assembly pluginAssembly = Assembly.LoadFile(assemblyPath);
                    if (pluginAssembly != null)
                    {
                        // Assembly.CreateInstance returns null when the assembly has no type of
                        // that name, which leaves the form in the same two-level mode as having no
                        // argument. The instance is held as dynamic, so its members are resolved
                        // only at run time.
                        DMethods = pluginAssembly.CreateInstance("Argo.Devices.SmartOn.SmartOnDevelop");
                    }
                }
            }

            l_TypeDev.Visible = c_TypeDev.Visible = true;
            // Must follow the assembly load, because the list's third entry depends on DMethods.
            SetAccessLevel();
        }

        #region Уровни доступа

        private void SetAccessLevel()
        {
            TAcc.Properties.Items.Clear();
            TAcc.Properties.Items.Add("Оператор");
            TAcc.Properties.Items.Add("Администратор");
            // Index 2 exists only when the instance was created, so every SelectedIndex == 2 test
            // in SetAccess2Control can succeed only then. With nothing selected SelectedIndex is
            // -1 and all those tests fail.
            if (DMethods != null) TAcc.Properties.Items.Add("Разработчик");
        }

        private void SetAccess2Control()
        {
            L_DCCVarIsp.Visible = (c_TypeDev.SelectedIndex == 1);
            this.Text = "Конфигуратор электросчетчика " + c_TypeDev.Text;

            // DefAcc copies the selected index; with nothing selected it is the operator's 0, so
            // no "DefAcc > 0" check passes without a level.
            DefAcc = (byte)Math.Max(TAcc.SelectedIndex, 0);
            // The connect button's Tag string acts as the connection state. "1" opens reading and,
            // above operator level, writing. "0" unlocks the connection parameters, access list,
            // password and address. Any other value locks both groups. For device types other than
            // 1 the write rule here is overwritten further down.
            b_Write2Device.Enabled = mm_WriteToDevice.Enabled = (b_Connect.Tag.ToString() == "1") && (TAcc.SelectedIndex > 0);  //- запись
            b_ReadFromDevice.Enabled = mm_ReadFromDevice.Enabled = gr_AnyData.Enabled = (b_Connect.Tag.ToString() == "1");		//- чтение
            gr_ParCon.Enabled = TAcc.Enabled = Pass.Enabled = se_DefAdr.Enabled = (b_Connect.Tag.ToString() == "0");

            if (c_TypeDev.SelectedIndex == 0)
            {
                // For index 0, administrator may see the security page here, but the meter branch
                // below then limits it to the developer; the later assignment wins.
                Page_Security.PageVisible = b_ReadMemSize.Enabled = DefAcc > 0;			//защита
                Pan_LinesIO.Enabled = pan_ASUNO.Enabled = Connected && (TAcc.SelectedIndex > 0);

            }

            b_Restar.Enabled = (b_Connect.Tag.ToString() == "1") && DefAcc > 0;
            b_ReReadConfig.Enabled = (b_Connect.Tag.ToString() == "1") && DefAcc > 0;
            b_CalibrOff.Visible = Connected && (TAcc.SelectedIndex == 2);

            // Device type 1 hides every tab page except the first and last, shows its own pages
            // and returns. None of the access-level settings below are applied to it, and its
            // write buttons keep the Tag-and-level result set above.
            if (c_TypeDev.SelectedIndex == 1)	//------------------ССЧ
            {
                for (int i = 1; i < tc_Main.TabPages.Count - 1; i++) tc_Main.TabPages[i].PageVisible = false;
                Page_DCC.PageVisible = true;
                Page_DCSecur.PageVisible = b_DCReadMemSize.Enabled = DefAcc > 0;
                gr_Isp.Visible = false;
                return;
            }
            else
            {
                // Other device types bring back the pages that type 1 hid, then narrow security
                // and memory to the developer level.
                for (int i = 1; i < tc_Main.TabPages.Count - 1; i++) tc_Main.TabPages[i].PageVisible = true;
                Page_DCC.PageVisible = false;
                gr_Isp.Visible = true;
                Page_Security.PageVisible = TAcc.SelectedIndex == 2;
                Page_Memory.PageVisible = TAcc.SelectedIndex == 2;
            }

            // From here on only device types other than 1 are handled; most pages and editors are
            // tied to SelectedIndex == 2, the developer entry.
            Page_Calibr.PageVisible = TAcc.SelectedIndex == 2;
            Page_UpdatePO.PageVisible = TAcc.SelectedIndex == 2;
            Page_ReadMemory.PageVisible = TAcc.SelectedIndex == 2;

            Page_BDExt.PageVisible = Page_DLMS_Jur.PageVisible = TAcc.SelectedIndex == 2;
            Page_DCC.PageVisible = false;
            Page_DLMS.PageVisible = TAcc.SelectedIndex > 0;
            xtraTabPage1.PageVisible = xtraTabPage3.PageVisible = xtraTabPage4.PageVisible = (TAcc.SelectedIndex == 2);

            // These editors are read-only unless the developer level is chosen.
            dlms_disconnect_timeout.ReadOnly = dlms_byte_ictmo.ReadOnly = dlms_flags.ReadOnly = time_daylight_deviation.ReadOnly = time_zone.ReadOnly = s_RelayMode.ReadOnly = s_RelayConState.ReadOnly = !(TAcc.SelectedIndex == 2);
            Page_RawVal.PageVisible = Page_Status.PageVisible = TAcc.SelectedIndex == 2;
            
            c_TypeReriod.ReadOnly = c_BPer.ReadOnly = se_CountRecBP.ReadOnly = se_CountRecAll.ReadOnly = c_LenHead.ReadOnly = chbl_AlgoritmRecoredCreate.ReadOnly = !(TAcc.SelectedIndex == 2);
            se_RecCount_Jur.ReadOnly = isDLMS.ReadOnly = !(TAcc.SelectedIndex == 2);
            //в стиле старого конфигуратора на РУ
            b_Write2Device.Enabled = mm_WriteToDevice.Enabled = TAcc.SelectedIndex > 0;
            m_Service.Enabled = m_Reserv.Enabled = TAcc.SelectedIndex > 0;
            m_TestDevice.Visible = TAcc.SelectedIndex == 2;

            // Seventeen spin editors are locked unless the developer level is chosen, and the next
            // statement hides their first button under the same condition.
            ValueSpin00.ReadOnly = ValueSpin02.ReadOnly = ValueSpin04.ReadOnly = ValueSpin06.ReadOnly = ValueSpin08.ReadOnly = ValueSpin0A.ReadOnly = ValueSpin0C.ReadOnly = ValueSpin0E.ReadOnly = ValueSpin10.ReadOnly = ValueSpin12.ReadOnly = ValueSpin14.ReadOnly = ValueSpin16.ReadOnly = ValueSpin18.ReadOnly = ValueSpin1A.ReadOnly = ValueSpin1C.ReadOnly = ValueSpin1E.ReadOnly = ValueSpin20.ReadOnly = !(TAcc.SelectedIndex == 2);

            ValueSpin00.Properties.Buttons[0].Visible = ValueSpin02.Properties.Buttons[0].Visible = ValueSpin04.Properties.Buttons[0].Visible = ValueSpin06.Properties.Buttons[0].Visible = ValueSpin08.Properties.Buttons[0].Visible = ValueSpin0A.Properties.Buttons[0].Visible =
                ValueSpin0C.Properties.Buttons[0].Visible = ValueSpin0E.Properties.Buttons[0].Visible = ValueSpin10.Properties.Buttons[0].Visible = ValueSpin12.Properties.Buttons[0].Visible = ValueSpin14.Properties.Buttons[0].Visible = ValueSpin16.Properties.Buttons[0].Visible =
                    ValueSpin18.Properties.Buttons[0].Visible = ValueSpin1A.Properties.Buttons[0].Visible = ValueSpin1C.Properties.Buttons[0].Visible = ValueSpin1E.Properties.Buttons[0].Visible = ValueSpin20.Properties.Buttons[0].Visible = TAcc.SelectedIndex == 2;

            // The add, delete and extra-parameter buttons for the table and journal lists appear
            // only at developer level.
            b_ProParams.Visible = b_BD_Del.Visible = b_BD_Add.Visible = b_Jur_Add.Visible = b_Jur_Del.Visible = b_Jur2_Add.Visible = b_Jur2_Del.Visible = TAcc.SelectedIndex == 2;

            b_WriteVarIsp.Visible = TAcc.SelectedIndex == 2;
            VarIsp.ReadOnly = VarIsp_Trans.ReadOnly = VarIsp_React.ReadOnly = VarIsp_Act.ReadOnly = !(TAcc.SelectedIndex == 2);

            // Last visibility rule; it runs only for device types other than 1.
            m_PowerRW.Visible = TAcc.SelectedIndex == 2;
        }

        #endregion
    }
}
