// Стенд-ин (заменитель) счетчика SmartOn и концентратора (ССЧ): каналы связи и ведомый Modbus RTU.
// UART1 — TCP-порт стенд-ина (всегда Bin2), UART2 — его последовательная сторона (MeterSim --serial, pty через
// socat, см. stubs/serial): Bin2 или Modbus RTU по байту канала в образе (байты 1..3 — UART1..3:
// протокол (2 бита) << 6 | формат << 4 | скорость; протокол 1, бит 6 — Modbus). Команда 0x50 — номер канала запроса.
using System;
using System.Linq;
using Argo.Checksums;

namespace MeterSim
{
    public partial class Meter
    {
        public const int TcpChannel = 1, SerialChannel = 2;
        /// <summary>Адрес ведомого Modbus.</summary>
        public const byte ModbusSlave = 247;

        private int _channel = TcpChannel;
        /// <summary>Запись журнала ССЧ, выбранная регистром хранения 9 (FFFF — текущая).</summary>
        private int _jurSelect = 0xFFFF;

        private void RegisterSerial()
        {
            On(0x50, 0, d => Ok((byte)_channel));
        }

        /// <summary>Канал отвечает по Modbus RTU: протокол 1 в байте канала (стертый байт FF — Bin2); TCP — всегда Bin2.</summary>
        public bool ModbusOn(int channel)
        {
            lock (_sync)
                return channel == SerialChannel && Eeprom[channel] >> 6 == 1;
        }

        /// <summary>Кадр Bin2, пришедший по каналу channel.</summary>
        public byte[] HandleFrame(byte[] frame, int channel)
        {
            lock (_sync)
            {
                _channel = channel;
                try { return HandleFrame(frame); }
                finally { _channel = TcpChannel; }
            }
        }

        /// <summary>
        /// Запрос Modbus RTU [адрес, функция, 2 байта, 2 байта, CRC] (CRC уже проверен): 03, 04 — чтение регистров,
        /// 06 — запись регистра. Ответ с CRC; null — запрос не этому ведомому.
        /// </summary>
        public byte[] HandleModbus(byte[] q)
        {
            lock (_sync)
            {
                if (q[0] != ModbusSlave)
                    return null;
                Advance();
                int fn = q[1], a = q[2] << 8 | q[3], n = q[4] << 8 | q[5];
                byte[] answer;
                if (fn == 6)
                {
                    byte error = WriteHolding(a, n);
                    answer = error == 0 ? q.Take(6).ToArray() : MbError(fn, error);
                }
                else if (fn == 3 || fn == 4)
                {
                    DateTime t = Now;
                    Load l = Dcc ? new Load() : MeterLoad(t);
                    int[] r = n < 1 || n > 125 ? null
                        : Enumerable.Range(a, n).Select(i => fn == 3 ? Holding(i) : Dcc ? DccInput(i, t) : MeterInput(i, l, t)).ToArray();
                    answer = r == null ? MbError(fn, 3) : r.Any(v => v < 0) ? MbError(fn, 2)
                        : Cat(new[] { ModbusSlave, (byte)fn, (byte)(n * 2) }, r.SelectMany(v => new[] { (byte)(v >> 8), (byte)v }).ToArray());
                }
                else
                    answer = MbError(fn, 1);
                return Cat(answer, ModbusCRC16.Compute(answer, 0, answer.Length));
            }
        }

        /// <summary>Ответ-исключение Modbus: 1 — нет функции, 2 — нет регистра, 3 — неверное значение.</summary>
        private static byte[] MbError(int fn, byte code)
        {
            return new[] { ModbusSlave, (byte)(fn | 0x80), code };
        }

        /// <summary>Старшее (high) или младшее слово 32-битного значения: первый регистр пары — старший.</summary>
        private static int Word(uint v, bool high)
        {
            return (int)(high ? v >> 16 : v & 0xFFFF);
        }

        private static int Reg(byte[] b)
        {
            return BitConverter.ToUInt16(b, 0);
        }

        /// <summary>Регистры хранения: 1..3 — байт канала UART1..3; у ССЧ 5 — размер журнала, 9 — выбор записи. -1 — нет такого.</summary>
        private int Holding(int a)
        {
            if (a >= 1 && a <= 3)
                return Eeprom[a];
            if (Dcc && a == 5)
                return DccJournal.Length;
            if (Dcc && a == 9)
                return _jurSelect;
            return -1;
        }

        /// <summary>Запись регистра хранения; ответ — код исключения Modbus (0 — записано).</summary>
        private byte WriteHolding(int a, int v)
        {
            if (a >= 1 && a <= 3)
            {
                if (v > 255)
                    return 3;
                WorkWithEeprom(new[] { (byte)a, (byte)v });
                return 0;
            }
            if (Dcc && a == 9)
            {
                if (v != 0xFFFF && v >= DccJournal.Length)
                    return 3;
                _jurSelect = v;
                return 0;
            }
            return 2;
        }

        /// <summary>Входные регистры счетчика (FMain.b_ReadModBus_Click): 256.. мгновенные, 272.. энергии, 336.. с/н, статус, флаги.</summary>
        private int MeterInput(int a, Load l, DateTime t)
        {
            switch (a)
            {
                case 256: return Reg(Item(21, l, t));          // U, 0,01 В
                case 257: return Reg(U16(l.I * 1000));         // I, In, мА
                case 258: return Reg(U16(l.In * 1000));
                case 259: return Reg(U16(l.F * 100));          // f, 0,01 Гц
                case 260: return Reg(U16(Math.Abs(Math.Cos(l.Phi)) * 1000));
                case 261: return Reg(U16(Math.Abs(l.P)));      // |P|, |Q|, S: Вт, вар, ВА, без знака
                case 262: return Reg(U16(Math.Abs(l.Q)));
                case 263: return Reg(U16(l.S));
                case 336: case 337: return Word(Serial, a == 336);
                case 338: case 339: return Word(Status(l), a == 338);
                case 340: return FlagsRegister;
            }
            // Энергии A+, A-, R+, R- с шагом 16: сумма, T1..T4 по 2 регистра, 0,01 кВт·ч.
            int e = a - 272, type = e / 16, k = e % 16 / 2;
            if (e < 0 || type > 3 || k > 4)
                return -1;
            return Word(BitConverter.ToUInt32(Item(1 + 5 * type + k, l, t), 0) / 10, e % 2 == 0);
        }

        /// <summary>
        /// Входные регистры ССЧ: 0..5 — с/н, статус, наработка; (канал+1)·256.. — I (0,1 А), U (2, 0,1 В), P (0,1 кВт),
        /// E+ и E- (по 2, 0,01 кВт·ч), статус канала; 0x400..0x409 — запись журнала, выбранная регистром 9.
        /// </summary>
        private int DccInput(int a, DateTime t)
        {
            if (a < 6)
                return Word(new[] { Serial, DccStatus, RunTime }[a / 2], a % 2 == 0);
            if (a >= 0x400 && a < 0x40A)
                return JournalRegister(a - 0x400);
            int ch = a / 256 - 1, k = a % 256;
            if (ch < 0 || ch >= Channels.Length || k > 8)
                return -1;
            Channel c = Channels[ch];
            Load l = ChannelLoad(ch, t);
            switch (k)
            {
                case 0: return (ushort)(short)Math.Round(l.I * 10);
                case 1: case 2: return Word((uint)Math.Round(l.U * 10), k == 1);
                case 3: return (ushort)(short)Math.Round(l.P / 100);
                case 4: case 5: return Word((uint)(c.Energy[0] / 10), k == 4);
                case 6: case 7: return Word((uint)(c.Energy[1] / 10), k == 6);
                default: return c.Fault ? 1 : 0;
            }
        }

        /// <summary>
        /// Запись журнала [дата 6][u32 значение][u32 статус][событие][канал][CRC8] в регистрах: 0 — индекс, 1 — резерв (0),
        /// 2..4 — дата (гг:мм, дд:чч, мм:сс), 5-6 — значение, 7-8 — статус, 9 — событие:канал.
        /// </summary>
        private int JournalRegister(int r)
        {
            int i = _jurSelect == 0xFFFF ? JournalIndex : _jurSelect;
            byte[] rec = DccJournal[i];
            if (r == 0)
                return i;
            if (r == 1)
                return 0;
            if (r <= 4)
                return rec[2 * r - 4] << 8 | rec[2 * r - 3];
            if (r == 9)
                return rec[14] << 8 | rec[15];
            return Word(BitConverter.ToUInt32(rec, r <= 6 ? 6 : 10), r % 2 == 1);
        }
    }
}
