// Стенд-ин (заменитель) счетчика SmartOn и концентратора (ССЧ): сервис.
// Загрузчик и обновление ПО (0xA4, 0x85-0x8A, 0x8F), калибровки (0x42, 0x43), самотестирование (0xD2),
// сведения о микроконтроллере (0xCD).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Argo.Checksums;
using Argo.Protocols;

namespace MeterSim
{
    public partial class Meter
    {
        #region Загрузчик
        /// <summary>Режим загрузчика (после 0xA4): версия "BTLDR…", отвечают только 0x0A и команды загрузчика.</summary>
        public bool LoaderMode;
        /// <summary>Принятая прошивка (после успешных 0x87 и 0x89).</summary>
        public byte[] Firmware;
        private List<byte> _fw = new List<byte>();
        private int _fwLength = -1;
        private string _fwVersion;

        /// <summary>
        /// 0x86: блок 2^n + 25 байтов — 25 байтов заголовка блока (не разбираются), затем 2^n байтов прошивки,
        /// дописываемых по порядку приема. 0x87 [LEN u32][CRC16 u16]: CRC16 Modbus первых LEN байтов.
        /// </summary>
        private Bin2 WriteBlock(byte[] d)
        {
            int n = d.Length - 25;
            if (n <= 0 || (n & n - 1) != 0)
                return Error(2);
            _fw.AddRange(d.Skip(25));
            return Ok(0);
        }

        private Bin2 EndOfUpdate(byte[] d)
        {
            if (d.Length != 6)
                return Error(7);
            long len = BitConverter.ToUInt32(d, 0);
            if (len == 0 || len > _fw.Count || ModbusCRC16.Calc(_fw.ToArray(), 0, (int)len) != BitConverter.ToUInt16(d, 4))
                return Error(2);
            _fwLength = (int)len;
            return Ok(0);
        }

        private Bin2 ExitFromLoader(byte[] d)
        {
            LoaderMode = false;
            if (_fwLength > 0 && _fwVersion != null)
            {
                Firmware = _fw.Take(_fwLength).ToArray();
                Version = _fwVersion;
            }
            Restart();
            return Ok(0);
        }
        #endregion

        #region Калибровки
        /// <summary>Режим поверки/калибровки (0x42): 0 нормальный, 1 активная, 2 реактивная, 3 RTC.</summary>
        public byte CalibrMode;
        /// <summary>Калибровки канала A (5 u32 + 7 i32) и B (4 u32 + 5 i32).</summary>
        public byte[] CalA = Words(0x400000, 0x400000, 0x400000, 0x2000, 0x1000, -12, 5, 0, -3, 7, 0, 0);
        public byte[] CalB = Words(0x400000, 0x400000, 0x2000, 0x1000, 4, -6, 0, 0, 1);
        /// <summary>Калибровка RTC: 3 байта [u16 RTC][BKP_RTCCR] у МК типа 1, 5 байтов [PREDIV_A][u16 PREDIV_S][i16 CAL] у типов 2, 3.</summary>
        public byte[] RtcCal;
        /// <summary>Программные калибровки: 8 u16 + 6 u32.</summary>
        public byte[] ProgramCal = Enumerable.Range(0, 8).SelectMany(i => BitConverter.GetBytes((ushort)(1000 + i))).Concat(Words(100, 200, 300, 400, 500, 600)).ToArray();
        /// <summary>Флаги калибровок (0x43 [07]): бит 0 A, бит 1 B, бит 2 RTC.</summary>
        public byte CalFlags = 0x07;
        /// <summary>
        /// 0x43 [04] — один запрос у чтения RTC (3 или 5 байтов по типу МК) и у чтения программных калибровок (40 байтов).
        /// При неизвестном типе МК конфигуратор RTC не читает, и [04] — программные калибровки. При известном
        /// запросы совпадают, и ответ — того же вида, что последняя запись [05] (длина записи их различает).
        /// </summary>
        public bool ProgramCalRead;

        private static byte[] Words(params long[] v)
        {
            return v.SelectMany(x => BitConverter.GetBytes((int)x)).ToArray();
        }

        private int RtcLength { get { return McuType == 1 ? 3 : McuType > 1 ? 5 : 0; } }

        private byte[] Rtc
        {
            get
            {
                if (RtcCal == null || RtcCal.Length != RtcLength)
                    RtcCal = RtcLength == 3 ? new byte[] { 0xFF, 0x7F, 0 } : new byte[] { 127, 255, 0, 0, 0 };
                return RtcCal;
            }
        }

        private Bin2 SetCal(byte[] target, byte[] v)
        {
            if (v.Length != target.Length)
                return Error(2);
            v.CopyTo(target, 0);
            AdeRestarts++;
            AdeReason = 5;
            return Ok(0);
        }

        /// <summary>
        /// 0x43: [00,00] → канал A (48), [00,01] → канал B (36), [04] → RTC или программные,
        /// [05]+3/5 запись RTC, [05]+40 запись программных, [06,b] вариант исполнения (биты 0-3), [07] → флаги, [08,f] запись флагов.
        /// </summary>
        private Bin2 CalibrInOut(byte[] d)
        {
            if (d.Length == 0)
                return Error(7);
            byte[] v = d.Skip(1).ToArray();
            switch (d[0])
            {
                case 0: return v.Length != 1 || v[0] > 1 ? Error(2) : Ok(v[0] == 0 ? CalA : CalB);
                case 4:
                    if (v.Length != 0)
                        return Error(2);
                    return ProgramCalRead || RtcLength == 0 ? Ok(ProgramCal) : Ok(Rtc);
                case 5:
                    if (v.Length == ProgramCal.Length)
                    {
                        ProgramCalRead = true;
                        return SetCal(ProgramCal, v);
                    }
                    if (RtcLength == 0 || v.Length != RtcLength)
                        return Error(2);
                    ProgramCalRead = false;
                    RtcCal = v;
                    return Ok(0);
                case 6:
                    if (v.Length != 1)
                        return Error(2);
                    ManufFlags = (byte)(ManufFlags & 0xF0 | v[0] & 0x0F);
                    return Ok(0);
                case 7: return Ok(CalFlags);
                case 8:
                    if (v.Length != 1)
                        return Error(2);
                    CalFlags = v[0];
                    return Ok(0);
            }
            return Error(2);
        }
        #endregion

        #region Самотестирование
        public uint TestLength;
        private DateTime? _testStart;
        private DateTime _testEnd;

        public bool TestRunning { get { return _testStart != null && DateTime.UtcNow < _testEnd; } }

        private void TestStop()
        {
            if (TestRunning)
                _testEnd = DateTime.UtcNow;
        }

        /// <summary>0xD2: [u32 мс] — запуск, [00] → остаток мс, [FF] — отмена, [] → 27 байтов результатов.</summary>
        private Bin2 TestDevice(byte[] d)
        {
            if (d.Length == 4)
            {
                TestLength = BitConverter.ToUInt32(d, 0);
                _testStart = DateTime.UtcNow;
                _testEnd = _testStart.Value.AddMilliseconds(TestLength);
                return Ok(0);
            }
            if (d.Length == 1 && d[0] == 0)
                return Ok(BitConverter.GetBytes(TestRunning ? (uint)Math.Ceiling((_testEnd - DateTime.UtcNow).TotalMilliseconds) : 0));
            if (d.Length == 1 && d[0] == 0xFF)
            {
                TestStop();
                return Ok(0);
            }
            if (d.Length != 0)
                return Error(2);
            if (_testStart == null)
                return Error(4);
            if (TestRunning)
                return Error(5);
            Load l = MeterLoad(Now);
            double ms = (_testEnd - _testStart.Value).TotalMilliseconds;
            uint zero = (uint)(2 * l.F * ms / 1000), blocks = (uint)(ms / 10);
            return Ok(Cat(BitConverter.GetBytes(TestLength), BitConverter.GetBytes((uint)(ms / 1000)), BitConverter.GetBytes(zero + blocks),
                BitConverter.GetBytes(zero), BitConverter.GetBytes(blocks), BitConverter.GetBytes(blocks), new byte[1], U16(l.U * 100)));
        }
        #endregion

        /// <summary>0xCD: [u16 семейство][u16 модель][u16 флеш КБ][ревизия кристалла] по типу МК из версии.</summary>
        private Bin2 MicroInfo(byte[] d)
        {
            int[][] mcu = { new[] { 0, 0, 0 }, new[] { 0x414, 256, 256 }, new[] { 0x423, 256, 256 }, new[] { 0x415, 128, 1024 } };
            int[] m = mcu[McuType];
            return Ok(Cat(BitConverter.GetBytes((ushort)m[0]), BitConverter.GetBytes((ushort)m[1]), BitConverter.GetBytes((ushort)m[2]), new byte[] { 1 }));
        }

        private void RegisterService()
        {
            On(0xA4, 2, d =>
            {
                CloseSession();
                LoaderMode = true;
                _fw = new List<byte>();
                _fwLength = -1;
                _fwVersion = null;
                return Ok(0);
            });
            On(0x85, 0, d => { _fw = new List<byte>(); _fwLength = -1; return Ok(0); }, true);
            On(0x86, 0, WriteBlock, true);
            On(0x87, 0, EndOfUpdate, true);
            On(0x88, 0, d =>
            {
                if (d.Length == 0 || d.Length > 13)
                    return Error(2);
                _fwVersion = Encoding.ASCII.GetString(d).TrimEnd('\0');
                return Ok(0);
            }, true);
            On(0x89, 0, ExitFromLoader, true);
            On(0x8A, 0, d => d.SequenceEqual(new byte[] { 9, 0xFF, 9 }) ? Ok(0) : Error(2), true);
            On(0x8F, 0, d => Ok(0, (byte)(ReserveSupported ? 1 : 0)), true);
            if (Dcc)
                return;
            On(0x42, d => d.Length > 0 ? 2 : 0, d =>
            {
                if (d.Length == 0)
                    return Ok(CalibrMode);
                if (d[0] > 3)
                    return Error(2);
                CalibrMode = d[0];
                return Ok(CalibrMode);
            });
            On(0x43, d => d.Length > 0 && new[] { 5, 6, 8 }.Contains(d[0]) ? 2 : 0, CalibrInOut);
            On(0xCD, 0, MicroInfo);
            On(0xD2, 2, TestDevice);
        }
    }
}
