// Стенд-ин (заменитель) счетчика SmartOn: выходы и входы.
// Реле (IO3), линии Out, InOut (IO1) и CALIBR (IO2), режим АСУНО, электронные пломбы, расписание дискретных
// выходов (блок B конфигурации). Команды 0x45-0x49, 0x4B-0x4E.
using System;
using System.Linq;
using Argo.Protocols;

namespace MeterSim
{
    public partial class Meter
    {
        public bool Relay = true, Out, InOutIsOutput, InOutLevel, CalibrLine, RelayFitted = true;
        /// <summary>Реле с входами в коробке (бит 3 состояния АСУНО).</summary>
        public bool RelInBox;
        /// <summary>Линии под управлением АСУНО — биты 5-7 байта 121 образа (ControlIO): бит 0 InOut, бит 1 CALIBR, бит 2 реле;
        /// в режиме АСУНО их ведет расписание.</summary>
        public byte AsunoControl { get { return (byte)(Eeprom[121] >> 5 & 7); } }
        public bool AsunoMode;
        /// <summary>Электронные пломбы 0..2: бит 1 — нарушена.</summary>
        public byte Seals = 0x03;
        /// <summary>Расписание: заголовок (тип &lt;&lt; 6 | переключений в сутки S) и сутки по S слов [час|IO1&lt;&lt;5|IO2&lt;&lt;6|Rel&lt;&lt;7][минута].</summary>
        public byte ScheduleHeader;
        public byte[] ScheduleDays;

        /// <summary>Регистр флагов (пункт 32): бит 0 реле, 1 Out, 3 реле установлено, 4 InOut — выход, 5 уровень InOut, 6 CALIBR.</summary>
        public byte FlagsRegister
        {
            get
            {
                return (byte)((Relay ? 1 : 0) | (Out ? 2 : 0) | (RelayFitted ? 8 : 0) | (InOutIsOutput ? 16 : 0)
                    | (InOutLevel ? 32 : 0) | (CalibrLine ? 64 : 0));
            }
        }

        /// <summary>Состояние АСУНО (0x47): биты 0-2 состояния L1..L3, 3 — реле с входами, 4-6 управление АСУНО, 7 режим.</summary>
        public byte AsunoState
        {
            get
            {
                return (byte)((InOutLevel ? 1 : 0) | (CalibrLine ? 2 : 0) | (Relay ? 4 : 0) | (RelInBox ? 8 : 0)
                    | AsunoControl << 4 | (AsunoMode ? 0x80 : 0));
            }
        }

        private int SwitchCount { get { return ScheduleHeader & 0x3F; } }

        private static int DaysOf(int type)
        {
            return new[] { 1, 8, 31, 366 }[type];
        }

        /// <summary>Расписание из блока B; без годного блока остается прежнее (изначально — 06:00 выкл., 18:30 IO1 и реле вкл.).</summary>
        private void LoadSchedule()
        {
            int a, n;
            if (ConfigValid && Block(Cfg, 1, out a, out n) && n >= 2 && Crc8(Cfg, a, n - 1) == Cfg[a + n - 1])
            {
                ScheduleHeader = Cfg[a];
                int sw = SwitchCount;
                int days = sw == 0 ? 0 : Math.Min((n - 2) / (sw * 2), DaysOf(ScheduleHeader >> 6));
                ScheduleDays = Cfg.Skip(a + 1).Take(days * sw * 2).ToArray();
            }
            else if (ScheduleDays == null)
            {
                ScheduleHeader = 0x02;
                ScheduleDays = new byte[] { 0x06, 0, 0x12 | 0x20 | 0x80, 30 };
            }
        }

        /// <summary>Сутки расписания на дату: 0, тип дня, число месяца или день года по типу расписания.</summary>
        private int ScheduleDay(DateTime t)
        {
            int season;
            switch (ScheduleHeader >> 6)
            {
                case 0: return 0;
                case 1: return DayType(t, out season);
                case 2: return t.Day - 1;
                default: return t.DayOfYear - 1;
            }
        }

        /// <summary>S слов суток day; сутки, которых нет в расписании, — FFFF.</summary>
        private byte[] ScheduleEntries(int day)
        {
            int len = SwitchCount * 2;
            return Enumerable.Range(day * len, len).Select(i => i < ScheduleDays.Length ? ScheduleDays[i] : (byte)0xFF).ToArray();
        }

        /// <summary>В режиме АСУНО линии под его управлением принимают состояние последнего прошедшего переключения суток.</summary>
        private void ApplySchedule()
        {
            if (!AsunoMode || AsunoControl == 0)
                return;
            DateTime t = Now;
            byte[] e = ScheduleEntries(ScheduleDay(t));
            int now = t.Hour * 60 + t.Minute, best = -1, bestAt = -1, last = -1, lastAt = -1;
            for (int j = 0; j + 1 < e.Length; j += 2)
            {
                if (e[j + 1] >= 60 || (e[j] & 31) >= 24)
                    continue;
                int at = (e[j] & 31) * 60 + e[j + 1];
                if (at <= now && at > bestAt) { bestAt = at; best = e[j]; }
                if (at > lastAt) { lastAt = at; last = e[j]; }
            }
            int s = best >= 0 ? best : last;
            if (s < 0)
                return;
            if ((AsunoControl & 1) != 0) InOutLevel = (s & 0x20) != 0;
            if ((AsunoControl & 2) != 0) CalibrLine = (s & 0x40) != 0;
            if ((AsunoControl & 4) != 0) Relay = (s & 0x80) != 0;
        }

        /// <summary>0x4D: чтение [ord u16][cou u16] → [hdr][cou × S × 2]; запись [hdr][ord u16][cou u16][cou × S × 2].</summary>
        private Bin2 Schedule(byte[] d)
        {
            if (d.Length == 4)
            {
                int ord = BitConverter.ToUInt16(d, 0), cou = BitConverter.ToUInt16(d, 2);
                if (ord + cou > DaysOf(ScheduleHeader >> 6))
                    return Error(2);
                return Ok(Cat(new[] { ScheduleHeader }, Enumerable.Range(ord, cou).SelectMany(ScheduleEntries).ToArray()));
            }
            if (d.Length < 5)
                return Error(7);
            byte hdr = d[0];
            int from = BitConverter.ToUInt16(d, 1), count = BitConverter.ToUInt16(d, 3), sw = hdr & 0x3F;
            if (d.Length != 5 + count * sw * 2 || from + count > DaysOf(hdr >> 6))
                return Error(2);
            if (hdr != ScheduleHeader)
            {
                ScheduleHeader = hdr;
                ScheduleDays = new byte[0];
            }
            if (ScheduleDays.Length < (from + count) * sw * 2)
                ScheduleDays = ScheduleDays.Concat(Enumerable.Repeat((byte)0xFF, (from + count) * sw * 2 - ScheduleDays.Length)).ToArray();
            Array.Copy(d, 5, ScheduleDays, from * sw * 2, count * sw * 2);
            int a, n;
            if (!UsingReserve && TableValid(Eeprom) && Block(Eeprom, 1, out a, out n) && Eeprom[a] == hdr && (from + count) * sw * 2 + 2 <= n)
            {
                Array.Copy(d, 5, Eeprom, a + 1 + from * sw * 2, count * sw * 2);
                Eeprom[a + n - 1] = Crc8(Eeprom, a, n - 1);
            }
            return Ok(0);
        }

        private static Bin2 Switch(byte[] d, Action<bool> set)
        {
            if (d.Length != 1 || d[0] > 1)
                return Error(2);
            set(d[0] == 1);
            return Ok(0);
        }

        private void RegisterOutputs()
        {
            On(0x45, 1, d => Switch(d, v => Relay = v));
            On(0x46, 1, d => Switch(d, v => CalibrLine = v));
            On(0x47, 1, d =>
            {
                if (d.Length == 0)
                    return Ok(AsunoState);
                InOutLevel = (d[0] & 1) != 0;
                CalibrLine = (d[0] & 2) != 0;
                Relay = (d[0] & 4) != 0;
                AsunoMode = (d[0] & 0x80) != 0;
                return Ok(0);
            });
            On(0x48, 1, d =>
            {
                if (d.Length == 1 && d[0] == 0)
                    InOutIsOutput = false;
                else if (d.Length == 2 && d[0] == 1)
                {
                    InOutIsOutput = true;
                    InOutLevel = d[1] != 0;
                }
                else
                    return Error(2);
                return Ok(0);
            });
            On(0x49, 1, d => Switch(d, v => Out = v));
            On(0x4B, 0, d => SwitchCount == 0 ? Error(4) : Ok(ScheduleEntries(ScheduleDay(Now))));
            On(0x4C, d => d.Length > 0 ? 1 : 0, d =>
            {
                if (d.Length == 0)
                    return Ok(Seals);
                Seals &= (byte)~(d[0] & 3);
                return Ok(0);
            });
            On(0x4D, d => d.Length >= 5 ? 1 : 0, Schedule);
            // Входы F1..F3: контакт реле, его инверсия, линия Out; с ревизии 600 — биты 4-6, раньше F1, F2 — биты 2-3.
            On(0x4E, 0, d =>
            {
                int f = (Relay ? 1 : 0) | (Relay ? 0 : 2) | (Out ? 4 : 0);
                return Ok((byte)(Revision >= 600 ? f << 4 : (f & 3) << 2));
            });
        }
    }
}
