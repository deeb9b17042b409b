// Стенд-ин (заменитель) счетчика SmartOn и концентратора (ССЧ): измерения.
// Имитируемая нагрузка меняется со временем; энергии интегрируются по тарифам (блок A конфигурации,
// без него — день T1 7-23 ч, ночь T2). Команды 0xC0-0xC6, 0xC8, 0xCE.
using System;
using System.Linq;
using Argo;
using Argo.Protocols;

namespace MeterSim
{
    public partial class Meter
    {
        /// <summary>Мгновенные значения нагрузки: U В, I и In А, P Вт, Q вар, S ВА, F Гц, Phi рад.</summary>
        public struct Load
        {
            public double U, I, In, P, Q, S, F, Phi;
        }

        /// <summary>Энергии счетчика, Вт·ч (вар·ч): [вид A+, A-, R+, R-; тариф T1..T4].</summary>
        public double[,] Energy =
        {
            { 8123456, 3210987, 0, 0 },
            { 12345, 2345, 0, 0 },
            { 1234567, 456789, 0, 0 },
            { 23456, 3456, 0, 0 },
        };

        /// <summary>Счетчик перезапусков измерителя ADE и причина последнего (0xC6).</summary>
        public uint AdeRestarts;
        public byte AdeReason;

        private DateTime _lastAdvance;
        private readonly DateTime _created = DateTime.UtcNow;
        private DateTime _fixTime;
        private byte[][] _fix;
        private byte[] _tarA;

        private static double Seconds(DateTime t)
        {
            return (t - new DateTime(2000, 1, 1)).TotalSeconds;
        }

        private static Load Simulate(double t, double amps, double shift, bool export)
        {
            Load l;
            l.U = 230 + 4 * Math.Sin(2 * Math.PI * t / 900 + shift);
            l.I = amps * (6 + 4 * Math.Sin(2 * Math.PI * t / 3600 + shift) + 1.5 * Math.Sin(2 * Math.PI * t / 420));
            l.In = l.I * 1.01;
            l.Phi = (25 + 15 * Math.Sin(2 * Math.PI * t / 1800 + shift)) * Math.PI / 180 + (export ? Math.PI : 0);
            l.S = l.U * l.I;
            l.P = l.S * Math.Cos(l.Phi);
            l.Q = l.S * Math.Sin(l.Phi);
            l.F = 50 + 0.04 * Math.Sin(2 * Math.PI * t / 300);
            return l;
        }

        /// <summary>Нагрузка счетчика в момент t по его часам: нет тока при отключенном реле, иногда отдача в сеть.</summary>
        public Load MeterLoad(DateTime t)
        {
            double s = Seconds(t);
            return Simulate(s, Relay ? 1 : 0, 0, Math.Sin(2 * Math.PI * s / 7200) < -0.8);
        }

        /// <summary>Интегрирование энергий до текущего момента (шаг не более 10 с), затем журнал ССЧ или выходы по расписанию и архивы счетчика.</summary>
        public void Advance()
        {
            DateTime now = DateTime.UtcNow;
            double dt = (now - _lastAdvance).TotalSeconds;
            _lastAdvance = now;
            if (dt > 0)
            {
                int n = (int)Math.Min(Math.Ceiling(dt / 10), 2000);
                DateTime t0 = Now.AddSeconds(-dt);
                for (int i = 1; i <= n; i++)
                {
                    DateTime t = t0.AddSeconds(dt * i / n);
                    double h = dt / n / 3600;
                    if (Dcc)
                    {
                        for (int ch = 0; ch < Channels.Length; ch++)
                        {
                            Load c = ChannelLoad(ch, t);
                            Channels[ch].Energy[c.P >= 0 ? 0 : 1] += Math.Abs(c.P) * h;
                        }
                        continue;
                    }
                    Load l = MeterLoad(t);
                    int k = Tariff(t) - 1;
                    Energy[l.P >= 0 ? 0 : 1, k] += Math.Abs(l.P) * h;
                    Energy[l.Q >= 0 ? 2 : 3, k] += Math.Abs(l.Q) * h;
                }
            }
            if (Dcc)
                JournalAdvance();
            else
            {
                ApplySchedule();
                ArchiveAdvance();
            }
        }

        #region Тарифы
        private void LoadTariffs()
        {
            int a, n;
            _tarA = ConfigValid && Block(Cfg, 0, out a, out n) && n >= 15 ? Cfg.Skip(a).Take(n).ToArray() : null;
        }

        /// <summary>Тип дня (индекс) по блоку A: особые дни, праздники, день недели; без блока A — день недели.</summary>
        private int DayType(DateTime t, out int season)
        {
            byte[] b = _tarA;
            season = 0;
            if (b == null)
                return (int)t.DayOfWeek;
            int sc = b[1], hc = b[12], spc = b[13], p = 14;
            season = sc > 0 ? sc - 1 : 0;
            for (int i = 0; i < sc && p + 2 * i + 1 < b.Length; i++)
                if (t.Month > b[p + 2 * i] || t.Month == b[p + 2 * i] && t.Day >= b[p + 2 * i + 1])
                    season = i;
            p += 2 * sc;
            int type = b[3 + (int)t.DayOfWeek];
            for (int i = 0; i < hc && p + 2 * i + 1 < b.Length; i++)
                if (b[p + 2 * i] == t.Month && b[p + 2 * i + 1] == t.Day)
                    type = b[10];
            p += 2 * hc;
            for (int i = 0; i < spc && p + 2 * i + 1 < b.Length; i++)
                if ((b[p + 2 * i] & 0x1F) == t.Month && b[p + 2 * i + 1] == t.Day)
                    type = b[p + 2 * i] >> 5;
            return type;
        }

        /// <summary>Текущий тариф 1..4: последнее переключение суток не позже t (слова tariff-1 &lt;&lt; 13 | час &lt;&lt; 6 | минута).</summary>
        private int Tariff(DateTime t)
        {
            int def = t.Hour >= 7 && t.Hour < 23 ? 1 : 2;
            byte[] b = _tarA;
            if (b == null)
                return def;
            int season, type = DayType(t, out season);
            int dtc = b[2], sw = b[11];
            int p = 14 + 2 * (b[1] + b[12] + b[13]) + (season * dtc + type) * sw * 2;
            if (sw == 0 || type >= dtc || p + sw * 2 > b.Length)
                return def;
            int now = t.Hour * 60 + t.Minute, best = 0, bestAt = -1, last = 0, lastAt = -1;
            for (int j = 0; j < sw; j++)
            {
                int w = b[p + 2 * j] << 8 | b[p + 2 * j + 1];
                if (w == 0xFFFF)
                    continue;
                int at = (w >> 6 & 0x7F) * 60 + (w & 0x3F), tar = Math.Min((w >> 13) + 1, 4);
                if (at <= now && at > bestAt) { bestAt = at; best = tar; }
                if (at > lastAt) { lastAt = at; last = tar; }
            }
            return best > 0 ? best : last > 0 ? last : def;
        }
        #endregion

        #region Текущие значения
        /// <summary>Полный статус счетчика (биты Utils.MeterStatusBits).</summary>
        public uint Status(Load l)
        {
            uint s = 0;
            if (!ConfigValid) s |= 1 << 4;
            if (Seals != 0) s |= 1 << 11;
            if (!Relay) s |= 1 << 12;
            if (l.P < 0) s |= 1 << 15;
            if (l.U > 253) s |= 1 << 16;
            if (l.U < 207) s |= 1 << 17;
            if (l.I > (Is100A ? 100 : 60)) s |= 1 << 18;
            if (CalibrMode != 0) s |= 1 << 21;
            if (!ClockSet) s |= 1 << 22;
            if (Summer) s |= 1 << 23;
            if (UsingReserve) s |= 1 << 24;
            if (InOutIsOutput && InOutLevel) s |= 1 << 28;
            if (Out) s |= 1 << 29;
            if (AsunoMode) s |= 1 << 30;
            if (TestRunning) s |= 1u << 31;
            return s;
        }

        private static byte[] U16(double v)
        {
            return BitConverter.GetBytes((ushort)Math.Max(0, Math.Min(65535, Math.Round(v))));
        }

        private static byte[] I16(double v)
        {
            return BitConverter.GetBytes((short)Math.Max(-32768, Math.Min(32767, Math.Round(v))));
        }

        /// <summary>Дата двоичными байтами: гг мм дд чч мм сс.</summary>
        private static byte[] Date6(DateTime t)
        {
            return new[] { (byte)(t.Year % 100), (byte)t.Month, (byte)t.Day, (byte)t.Hour, (byte)t.Minute, (byte)t.Second };
        }

        private static byte[] Bcd6(DateTime t)
        {
            return Utils.BytesToBCD(Date6(t));
        }

        /// <summary>Значение пункта текущих показаний (0..20 — 4 байта, 21..28 — 2, 29..32 — 1).</summary>
        public byte[] Item(int i, Load l, DateTime t)
        {
            if (i == 0)
                return BitConverter.GetBytes(Status(l));
            if (i <= 20)
            {
                int type = (i - 1) / 5, k = (i - 1) % 5;
                double e = 0;
                for (int j = 0; j < 4; j++)
                    if (k == 0 || k == j + 1)
                        e += Energy[type, j];
                return BitConverter.GetBytes((uint)e);
            }
            double ik = Is100A ? 0.002 : 0.001;
            switch (i)
            {
                case 21: return U16(l.U * 100);
                case 22: return U16(l.I / ik);
                case 23: return U16(l.In / ik);
                case 24: return U16(Math.Abs(Math.Cos(l.Phi)) * 100);
                case 25: return I16(l.P);
                case 26: return I16(l.Q);
                case 27: return U16(l.F * 1000);
                case 28: return I16(l.S);
                case 29: return new[] { (byte)Tariff(t) };
                case 30: return new[] { Seals };
                case 31: return new byte[1];
                default: return new[] { FlagsRegister };
            }
        }

        /// <summary>[6 BCD даты][n][маска n байтов, эхо запроса][значения отмеченных пунктов по возрастанию].</summary>
        private static Bin2 CurVal(byte[] mask, DateTime t, Func<int, byte[]> item)
        {
            if (mask.Length == 0)
                return Error(2);
            byte[] m = (byte[])mask.Clone();
            for (int i = 33; i < m.Length * 8; i++)
                m[i / 8] &= (byte)~(1 << i % 8);
            byte[] values = Enumerable.Range(0, Math.Min(33, m.Length * 8)).Where(i => (m[i / 8] >> i % 8 & 1) != 0).SelectMany(item).ToArray();
            return Ok(Cat(Bcd6(t), new[] { (byte)m.Length }, m, values));
        }

        private Bin2 ReadCurVal(byte[] d)
        {
            DateTime t = Now;
            Load l = MeterLoad(t);
            return CurVal(d, t, i => Item(i, l, t));
        }

        private Bin2 FixCurVal(byte[] d)
        {
            _fixTime = Now;
            Load l = MeterLoad(_fixTime);
            _fix = Enumerable.Range(0, 33).Select(i => Item(i, l, _fixTime)).ToArray();
            return Ok(0);
        }

        /// <summary>"Сырые" значения измерителя, 48 байтов (0xC3).</summary>
        private Bin2 ReadRaw(byte[] d)
        {
            Load l = MeterLoad(Now);
            double ms = (DateTime.UtcNow - _created).TotalMilliseconds;
            return Ok(Cat(BitConverter.GetBytes((uint)(l.U * 10000)), BitConverter.GetBytes((uint)(ms / 10)),
                BitConverter.GetBytes((uint)(l.I * 10000)), BitConverter.GetBytes((uint)(l.In * 10000)),
                BitConverter.GetBytes((uint)(223750 / l.F)), BitConverter.GetBytes((uint)(Energy[0, 0] + Energy[0, 1])),
                BitConverter.GetBytes((int)(Math.Cos(l.Phi) * 32767)), BitConverter.GetBytes((int)(l.P * 100)),
                BitConverter.GetBytes((int)(l.Q * 100)), BitConverter.GetBytes((int)(l.S * 100)),
                BitConverter.GetBytes((int)(l.P * 99)), BitConverter.GetBytes((int)(l.Q * 99))));
        }

        /// <summary>Показатели качества (0xC4): отклонения U и f в сотых, флаги событий ПКЭ.</summary>
        private Bin2 ReadPke(byte[] d)
        {
            Load l = MeterLoad(Now);
            int f = (l.U > 253 ? 1 : 0) | (l.U < 207 ? 2 : 0) | (l.U < 23 ? 4 : 0) | (l.F > 50.2 ? 8 : 0) | (l.F < 49.8 ? 16 : 0)
                | (l.I > (Is100A ? 100 : 60) ? 32 : 0) | (Math.Abs(l.In - l.I) > 0.1 * l.I + 0.1 ? 64 : 0) | (Math.Abs(Math.Tan(l.Phi)) > 0.5 ? 128 : 0);
            return Ok(Cat(U16(Math.Abs(l.U - 230) / 230 * 10000), U16(Math.Abs(l.F - 50) * 100), new[] { (byte)f, (byte)(l.P < 0 ? 0x80 : 0) }));
        }

        private Bin2 WriteCurVal(byte[] d)
        {
            if (d.Length != 6)
                return Error(7);
            if (d[0] > 3 || d[1] < 1 || d[1] > 4)
                return Error(2);
            Energy[d[0], d[1] - 1] = BitConverter.ToUInt32(d, 2);
            return Ok(0);
        }

        /// <summary>Живые значения в FRAM (энергии) и во внутреннем ОЗУ (мгновенные значения).</summary>
        private void UpdateFram()
        {
            byte[] e = Dcc ? Channels.SelectMany(c => c.Energy.SelectMany(v => BitConverter.GetBytes((ulong)v))).ToArray()
                : Enumerable.Range(0, 16).SelectMany(i => BitConverter.GetBytes((uint)Energy[i / 4, i % 4])).ToArray();
            Array.Copy(e, Fram, Math.Min(e.Length, Fram.Length));
        }

        private void UpdateIram()
        {
            Load l = Dcc ? ChannelLoad(0, Now) : MeterLoad(Now);
            byte[] v = new[] { l.U, l.I, l.P, l.F }.SelectMany(x => BitConverter.GetBytes((float)x)).ToArray();
            Array.Copy(v, Iram, v.Length);
        }
        #endregion

        private void RegisterReadings()
        {
            On(0xC0, 0, FixCurVal);
            On(0xC1, 0, d => _fix == null ? Error(4) : CurVal(d, _fixTime, i => _fix[i]));
            On(0xC2, 0, ReadCurVal);
            On(0xC3, 0, ReadRaw);
            On(0xC4, 0, ReadPke);
            On(0xC5, 0, d =>
            {
                Load l = MeterLoad(Now);
                return Ok(Cat(BitConverter.GetBytes((short)Math.Round(l.Phi * 1800 / Math.PI)), BitConverter.GetBytes((int)Math.Round(Math.Tan(l.Phi) * 1000))));
            });
            On(0xC6, 0, d => Ok(Cat(BitConverter.GetBytes(Status(MeterLoad(Now))), BitConverter.GetBytes(AdeRestarts), new[] { AdeReason })));
            On(0xC8, 0, d => Ok(Date6(RestartTime)));
            On(0xCE, 2, WriteCurVal);
        }
    }
}
