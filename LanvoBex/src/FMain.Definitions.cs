/*
 * Shared definitions for FMain: device command codes, the configuration source, the connection
 * kinds and the MapRegister record for one measured value. It also holds the application entry
 * point and a byte-stream cipher. Program.Main builds FMain with the command-line arguments and
 * runs it as the message loop of an STA thread. FMain.coder only forwards to Security.coder, which
 * reverses the data in place and XORs it with an RC4-style keystream derived from the key.
 */
using System;
using System.Text;
using System.Windows.Forms;

namespace LanvoBex
{
    /// <summary>
    /// Конфигуратор Smarton_EE_v1
    /// </summary>
    public partial class FMain : Form
    {
        #region Comands
        /// <summary>
        /// Each member's value is the command byte itself, so declaration order does not matter.
        /// The register commands are written in decimal: 192 is 0xC0.
        /// </summary>
        public enum Commands
        {
            //Внутренние команды
            GetDateTime = 1,
            SetDateTime = 2,
            GetSN = 3,
            SetNetAdr = 4,
            WorkWithEEPROM = 5,
            GetVersionSoftware = 0x0A,
            GetMemSize = 0x20,
            CalibrOnOff = 0x42,
            CalibrInOut = 0x43,
            GetManufOptions = 0x44,
            RelayOn = 0x45,
            ControlCALIBR = 0x46,
            ReadASUNOState = 0x47,
            ControlInOut = 0x48,
            ReadInSwitchRel = 0x4E,
            ControlOut = 0x49,
            ReadTodaySchedule = 0x4B,
            ReadStamps = 0x4C,
            ReadWriteSchedule = 0x4D,
            ReadDefUART = 0x50,
            ReadDBRecords = 0x60,
            GetCurDBRecInd = 0x61,
            RunDBActivate = 0x62,
            RunDBClear = 0x64,
            RunFindInRec = 0x65,
            Run1RecCheck = 0x66,
            RunMRecCheck = 0x67,
            FindDBRecords = 0x69,
            ReadEEPROM = 0x21,
            ReadSRAM = 0x22,
            ReadIntSRAM = 0x3C,
            WriteEEPROM = 0x24,
            ClearReserv = 0x70,
            CloneReserv = 0x71,
            WriteReserv = 0x72,
            CheckReserv = 0x73,
            RecoveryMap = 0x74,
            CompareMap = 0x75,
            ReadStatusMap = 0x76,

            //Полеты
            ClearMemory = 0x85,
            WriteBlock = 0x86,
            EndOfUpdate = 0x87,
            CheckVersPO = 0x88,
            ExitFromLoader = 0x89,
            TempSpeedUART = 0x8A,
            ChekStartAdrAndReservFlag = 0x8F,

            OpenChannel = 0xA1,
            StartLoader = 0xA4,
            RestartDevice = 0xA5,
            ReReadConfig = 0xA6,
            ControlDiscretOUT = 0x41,

            //Registers
            FixCurVal = 192,
            ReadFixCurVal = 193,
            ReadCurVal = 194,
            ReadRawCurVal = 195,
            ReadPKECurVal = 196,

            ReadCurStatus = 198,

            ReadDateTimeRestert = 200,
            ReadMicroInfo = 205,
            WriteCurVal = 206,
            TestDevice = 210
        }
        #endregion

        #region Варианты считывания конфигурации
        public enum ReadFrom
        { None = 0, Device = 1, File = 2 }
        #endregion

        #region ConnectionType
        /// <summary>
        /// Values differ from Argo.ConnectionType, where COM is 0 and Socket is 1, so converting
        /// one to the other with a plain cast maps to the wrong kind.
        /// </summary>
        public enum ConnectionType
        {
            COMPort = 1,
            Socket = 2
        }
        #endregion

        #region MapRegister
        /// <summary>
        /// Holds one measured parameter: K converts the raw bytes to the physical value, and Znak
        /// marks a signed quantity.
        /// </summary>
        public struct MapRegister
        {
            public ushort Adr;//Измеряемый параметр начальный адрес
            public ushort Len;//количество байт занимаемых измеряемым параметром
            public string Name;//Измеряемый параметр
            public string EI;//Единица измерения/ текстовое состояние
            public double K;//множитель перевода в физическую величину
            public bool Znak;//знаковая величина
            public string Value;//текущее значение измеряемой величины 
            /// <summary>
            /// The constructor takes k before ei, the reverse of the field order, and starts Value
            /// as an empty string rather than null.
            /// </summary>
            public MapRegister(ushort _adr, ushort _len, string _name, double _k, string _ei, bool _zn = false)
            {
                Adr = _adr;
                Len = _len;
                Name = _name;
                EI = _ei;
                K = _k;
                Znak = _zn;
                Value = "";
            }
        }
        #endregion

        private static Encoding enc8 = Encoding.UTF8;

        /// <summary>
        /// Passes straight through, so the caller's array is changed in place.
        /// </summary>
        private static byte[] coder(byte[] dat, byte[] key) { return Security.coder(dat, key); }
    }

    static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            // The form receives the raw command-line arguments.
            Application.Run(new FMain(args));
        }
    }

    class Security
    {
        /// <summary>
        /// The data array is reversed and XORed in place, and the same array is returned. The first
        /// loop builds a 256-entry permutation, cycling through the key bytes; the second takes one
        /// keystream byte per data byte from that permutation.
        /// </summary>
        public static byte[] coder(byte[] dat, byte[] key)
        {
            Array.Reverse(dat);
            byte[] _Key1 = key; byte[] _Key2 = key;
            byte[] _CryptoSbox = new byte[256]; int i; int j = 0;
            int q = 0; int s; int t; int n; for (i = 0; i < 256; i++) _CryptoSbox[i] = (byte)i; for (i = 0; i < 256; i++)
            {
                // j stays in 0..255, so it is always a valid permutation index.
                j = (_Key2[q] + _CryptoSbox[i] + j) % 256; byte[] _tmp = swap_byte(_CryptoSbox[i], _CryptoSbox[j]);
                _CryptoSbox[j] = _tmp[1]; _CryptoSbox[i] = _tmp[0]; q = (q + 1) % _Key2.Length;
            }

            s = 0; t = 0; n = 0;
            for (i = 0; i < dat.Length; i++)
            {
                s = (s + 1) % 256; t = (_CryptoSbox[s] + t) % 256; byte[] _tmp = swap_byte(_CryptoSbox[s], _CryptoSbox[t]);
                // s and t walk the permutation while it keeps being shuffled, and the keystream
                // byte is the entry at (S[s] + S[t]) mod 256.
                _CryptoSbox[s] = _tmp[0]; _CryptoSbox[t] = _tmp[1]; n = (_CryptoSbox[s] + _CryptoSbox[t]) % 256; dat[i] ^= _CryptoSbox[n];
            }
            return dat;
        }

        /// <summary>
        /// Returns the two inputs in swapped order; callers write element 1 back to the other slot
        /// to complete the swap.
        /// </summary>
        internal static byte[] swap_byte(byte a, byte b) { byte c = a; a = b; b = c; return new byte[2] { a, b }; }
    }
}
