// Стенд-ин (заменитель) концентратора (ССЧ), режим --dcc: каналы измерения, их калибровка и журнал.
// Команды 0x43 [00,ch], 0x44 (4 байта), 0x60, 0x61, 0xC2/0xC3/0xC4 [ch]; образ конфигурации — 456 байтов (CRC8 в байте 455).
using System;
using System.Linq;
using Argo.Protocols;

namespace MeterSim
{
    public partial class Meter
    {
        /// <summary>Канал концентратора: энергии E+ и E- (Вт·ч), калибровка (3 u32 + 4 i32), признак аварии.</summary>
        public class Channel
        {
            public double[] Energy = new double[2];
            public byte[] Calibr;
            public bool Fault;
            internal double[] RawMark = new double[2];
        }

        public Channel[] Channels =
        {
            new Channel { Energy = new[] { 5432100.0, 1200.0 }, Calibr = Words(0x200000, 0x200000, 0x200000, -7, 3, 0, 12) },
            new Channel { Energy = new[] { 2100.0, 3456700.0 }, Calibr = Words(0x200000, 0x1FF000, 0x200800, 4, -2, 1, -9) },
        };

        /// <summary>Журнал концентратора: кольцо 17-байтовых записей [дата 6][u32 значение][u32 статус][событие][канал][CRC8].</summary>
        public byte[][] DccJournal;
        /// <summary>Индекс текущей (последней записанной) записи.</summary>
        public int JournalIndex;
        private int _journalCount;
        private long _faultMinute = -1;
        public uint RunTimeBase = 1000000;

        /// <summary>Наработка, с.</summary>
        public uint RunTime { get { return RunTimeBase + (uint)(DateTime.UtcNow - _created).TotalSeconds; } }

        /// <summary>Статус концентратора: биты 0-1 авария каналов, 2 часы не установлены, 3 ошибка конфигурации.</summary>
        public uint DccStatus
        {
            get
            {
                uint s = 0;
                for (int ch = 0; ch < Channels.Length; ch++)
                    if (Channels[ch].Fault) s |= 1u << ch;
                if (!ClockSet) s |= 4;
                if (!ConfigValid) s |= 8;
                return s;
            }
        }

        /// <summary>Канал в аварии одну минуту из каждых 30 (у каждого канала своя).</summary>
        private static bool ChannelFault(int ch, long minute)
        {
            return (minute + 11 * ch) % 30 == 0;
        }

        /// <summary>Нагрузка канала: канал 1 отдает энергию в сеть, в аварии тока нет.</summary>
        public Load ChannelLoad(int ch, DateTime t)
        {
            double s = Seconds(t);
            return Simulate(s, ChannelFault(ch, (long)Math.Floor(s / 60)) ? 0 : 3, ch, ch == 1);
        }

        private void JournalResize()
        {
            int cap = ConfigValid ? BitConverter.ToUInt16(Cfg, 15) : 0;
            if (cap == 0 || cap == 0xFFFF)
                cap = 1897;
            if (DccJournal != null && DccJournal.Length == cap)
                return;
            DccJournal = Enumerable.Range(0, cap).Select(i => Enumerable.Repeat((byte)0xFF, 17).ToArray()).ToArray();
            JournalIndex = 0;
            _journalCount = 0;
        }

        /// <summary>Запись журнала: событие ev (Utils.DCCEvents), канал ch (1.., 0 — без канала).</summary>
        private void JournalAdd(byte ev, byte ch, DateTime? at = null)
        {
            DateTime t = at ?? Now;
            if (_journalCount++ > 0)
                JournalIndex = (JournalIndex + 1) % DccJournal.Length;
            uint value = ch > 0 ? (uint)(Channels[ch - 1].Energy[0] / 10) : RunTime;
            byte[] r = Cat(Date6(t),
                BitConverter.GetBytes(value), BitConverter.GetBytes(DccStatus), new[] { ev, ch });
            DccJournal[JournalIndex] = Cat(r, new[] { Crc8(r, 0, r.Length) });
        }

        /// <summary>События аварии и восстановления каналов за прошедшие минуты (не более недели назад).</summary>
        private void JournalAdvance()
        {
            long now = (long)Math.Floor(Seconds(Now) / 60);
            if (_faultMinute < 0 || now < _faultMinute || now - _faultMinute > 7 * 1440)
            {
                for (int ch = 0; ch < Channels.Length; ch++)
                    Channels[ch].Fault = ChannelFault(ch, now);
                _faultMinute = now;
            }
            for (long m = _faultMinute + 1; m <= now; m++)
                for (int ch = 0; ch < Channels.Length; ch++)
                    if (ChannelFault(ch, m) != Channels[ch].Fault)
                    {
                        Channels[ch].Fault = !Channels[ch].Fault;
                        JournalAdd((byte)(Channels[ch].Fault ? 4 : 5), (byte)(ch + 1), new DateTime(2000, 1, 1).AddMinutes(m));
                    }
            _faultMinute = now;
        }

        /// <summary>0x60 [start u16 (FFFF — текущая)][count i16 (&lt;0 — |count| записей, кончая start)] → [u16 первый индекс][записи].</summary>
        private Bin2 ReadJournal(byte[] d)
        {
            if (d.Length != 4)
                return Error(7);
            int cap = DccJournal.Length, start = BitConverter.ToUInt16(d, 0), count = BitConverter.ToInt16(d, 2), n = Math.Abs(count);
            if (start == 0xFFFF)
                start = JournalIndex;
            if (start >= cap || n == 0 || n > cap || 2 + n * 17 > 0xFFFF)
                return Error(2);
            int first = count > 0 ? start : ((start - n + 1) % cap + cap) % cap;
            return Ok(Cat(BitConverter.GetBytes((ushort)first), Enumerable.Range(first, n).SelectMany(i => DccJournal[i % cap]).ToArray()));
        }

        private bool Chan(byte[] d, out int ch)
        {
            ch = d.Length == 1 ? d[0] : -1;
            return ch >= 0 && ch < Channels.Length;
        }

        /// <summary>0xC2 [ch], 43 байта: статус, дата, наработка, статус, E+ и E- (0,01 кВт·ч), P (0,1 кВт), I (0,1 А), U (0,1 В).</summary>
        private Bin2 DccCurVal(byte[] d)
        {
            int ch;
            if (!Chan(d, out ch))
                return Error(2);
            DateTime t = Now;
            Load l = ChannelLoad(ch, t);
            Channel c = Channels[ch];
            return Ok(Cat(new[] { (byte)(c.Fault ? 1 : 0) }, Date6(t),
                BitConverter.GetBytes(RunTime), BitConverter.GetBytes(DccStatus),
                BitConverter.GetBytes((ulong)(c.Energy[0] / 10)), BitConverter.GetBytes((ulong)(c.Energy[1] / 10)),
                BitConverter.GetBytes((int)Math.Round(l.P / 100)), BitConverter.GetBytes((int)Math.Round(l.I * 10)), BitConverter.GetBytes((uint)Math.Round(l.U * 10))));
        }

        /// <summary>0xC3 [ch], 25 байтов: статус, счетчик выборок, I мА, U мВ, P Вт, приращения E+ и E- (мВт·ч) с прошлого чтения.</summary>
        private Bin2 DccRaw(byte[] d)
        {
            int ch;
            if (!Chan(d, out ch))
                return Error(2);
            Load l = ChannelLoad(ch, Now);
            Channel c = Channels[ch];
            byte[] delta = Enumerable.Range(0, 2).SelectMany(k => BitConverter.GetBytes((uint)((c.Energy[k] - c.RawMark[k]) * 1000))).ToArray();
            c.RawMark = (double[])c.Energy.Clone();
            return Ok(Cat(new[] { (byte)(c.Fault ? 1 : 0) }, BitConverter.GetBytes((uint)((DateTime.UtcNow - _created).TotalMilliseconds / 20)),
                BitConverter.GetBytes((int)(l.I * 1000)), BitConverter.GetBytes((uint)(l.U * 1000)), BitConverter.GetBytes((int)l.P), delta));
        }

        /// <summary>0xC4 [ch], 33 байта: статус, метка времени (с от 2000 г.), I мА, U мВ, P Вт, E+ и E- (Вт·ч).</summary>
        private Bin2 DccPke(byte[] d)
        {
            int ch;
            if (!Chan(d, out ch))
                return Error(2);
            DateTime t = Now;
            Load l = ChannelLoad(ch, t);
            Channel c = Channels[ch];
            return Ok(Cat(new[] { (byte)(c.Fault ? 1 : 0) }, BitConverter.GetBytes((uint)Seconds(t)),
                BitConverter.GetBytes((int)(l.I * 1000)), BitConverter.GetBytes((uint)(l.U * 1000)), BitConverter.GetBytes((int)l.P),
                BitConverter.GetBytes((ulong)c.Energy[0]), BitConverter.GetBytes((ulong)c.Energy[1])));
        }

        private void RegisterConcentrator()
        {
            On(0x44, Free, d => Ok(Cat(new[] { ManufFlags, Eeprom[1] }, BitConverter.GetBytes(ChecksumPO))));
            On(0x43, 0, d => d.Length == 2 && d[0] == 0 && d[1] < Channels.Length ? Ok(Channels[d[1]].Calibr) : Error(2));
            On(0x60, 0, ReadJournal);
            On(0x61, 0, d => Ok(Cat(BitConverter.GetBytes((ushort)JournalIndex), BitConverter.GetBytes((ushort)DccJournal.Length))));
            On(0xC2, 0, DccCurVal);
            On(0xC3, 0, DccRaw);
            On(0xC4, 0, DccPke);
        }
    }
}
