// Стенд-ин (заменитель) счетчика SmartOn: архивы — базы, журналы событий и журналы DLMS, как их описывает блок E
// конфигурации (Map.DeCompilDetail). Каждый архив — кольцо записей в EEPROM с его адреса; запись кончается CRC8.
// Периодические базы пополняются на границах периодов по часам счетчика (пропущенные периоды — при переводе часов
// вперед), непериодические — при перезапуске; журналы — событиями: включение, перезапуск, установка часов, реле.
// Команды 0x60 (чтение записей), 0x64 (очистка объекта), 0x69 (поиск записей по интервалу дат).
// 0x65, 0x66, 0x67 конфигуратор не посылает: они не зарегистрированы (Code 1).
using System;
using System.Collections.Generic;
using System.Linq;
using Argo;
using Argo.Devices.SmartOn;
using Argo.Protocols;

namespace MeterSim
{
    public partial class Meter
    {
        /// <summary>Кольцо записей архива в EEPROM.</summary>
        private class Archive
        {
            /// <summary>0 — база, 1 — журнал, 2 — журнал DLMS; Ind — индекс объекта в блоке E.</summary>
            public int Src, Ind;
            public int Adr, Size, LenRec, LenHead = 6;
            /// <summary>Описание базы (null у журналов), журнала с масками событий (null у баз и журналов DLMS).</summary>
            public Map.BD Bd;
            public Map.Jurnal Jur;
            /// <summary>Индекс последней (текущей) записи, число записей в кольце.</summary>
            public int Current = -1, Count;
            /// <summary>Граница периода последней записи периодической базы.</summary>
            public DateTime Last;
        }

        private List<Archive> _archives = new List<Archive>();
        private List<Map.Param> _bdPar;
        private byte[] _archCfg;
        private DateTime _archRestart;
        private TimeSpan _archClock;
        private bool _archRelay;

        partial void RegisterArchives()
        {
            _archClock = ClockOffset;
            _archRelay = Relay;
            On(0x60, 0, ReadRecords);
            On(0x64, 1, ClearArchive);
            On(0x69, 0, FindRecords);
            // События (перезапуск, установка часов, реле) записываются сразу после команды, которая их вызвала.
            foreach (Command c in _commands.Values)
            {
                Func<byte[], Bin2> run = c.Run;
                c.Run = d =>
                {
                    Bin2 answer = run(d);
                    ArchiveAdvance();
                    return answer;
                };
            }
        }

        private Archive FindArchive(byte src, byte ind)
        {
            return _archives.Find(a => a.Src == src && a.Ind == ind);
        }

        /// <summary>Разбор блока E после перезагрузки конфигурации; кольца с прежним размещением сохраняются.</summary>
        private void LoadArchives()
        {
            _archCfg = Cfg;
            List<Archive> old = _archives;
            _archives = new List<Archive>();
            if (!ConfigValid)
                return;
            Map m = new Map(false);
            m.DeCompilDetail(Cfg);
            _bdPar = m.BDPar;
            var list = m.Bl_E.LBD.Select(b => new Archive { Src = 0, Ind = b.Ind, Adr = (int)b.Adr, Size = b.CountAll, LenRec = b.LenRec, LenHead = b.LenHead, Bd = b })
                .Concat(m.Bl_E.LJurnals.Select(j => new Archive { Src = 1, Ind = j.Ind, Adr = (int)j.Adr, Size = j.RecCount, LenRec = m.Bl_E.JurType == 0 ? 9 : 13, Jur = j }))
                .Concat(m.Bl_E.LJurnals2.Select(j => new Archive { Src = 2, Ind = j.Ind, Adr = (int)j.Adr, Size = j.RecCount, LenRec = j.LenRec }));
            foreach (Archive a in list)
            {
                // Объект без адреса или не помещающийся в EEPROM не хранится.
                if (a.Adr <= 0 || a.Size == 0 || a.LenRec < 2 || (long)a.Adr + (long)a.Size * a.LenRec > Eeprom.Length)
                    continue;
                Archive o = old.Find(x => x.Src == a.Src && x.Ind == a.Ind && x.Adr == a.Adr && x.Size == a.Size && x.LenRec == a.LenRec);
                if (o != null)
                {
                    a.Current = o.Current;
                    a.Count = o.Count;
                    a.Last = o.Last;
                }
                _archives.Add(a);
            }
        }

        /// <summary>Новые записи: события по изменению состояния и периодические записи баз до текущего момента.</summary>
        private void ArchiveAdvance()
        {
            if (!ReferenceEquals(_archCfg, Cfg))
                LoadArchives();
            if (RestartTime != _archRestart)
            {
                // Первое включение стенд-ина — «Включение питания», дальше — «Перезапуск».
                Event(_archRestart == default(DateTime) ? 0 : 2, RestartTime);
                _archRestart = RestartTime;
                foreach (Archive a in _archives.Where(a => a.Src == 0 && a.Bd.Type_Per > 3))
                    Write(a, DbRecord(a, RestartTime));
            }
            if (ClockOffset != _archClock)
            {
                _archClock = ClockOffset;
                Event(3, Now);
            }
            if (Relay != _archRelay)
            {
                _archRelay = Relay;
                Event(Relay ? 9 : 10, Now);
            }
            DateTime now = Now;
            foreach (Archive a in _archives.Where(a => a.Src == 0 && a.Bd.Type_Per <= 3))
            {
                DateTime b = PeriodStart(a.Bd, now);
                // Начало работы базы или часы переведены назад: записи пойдут со следующей границы.
                if (a.Last == default(DateTime) || b < a.Last)
                {
                    a.Last = b;
                    continue;
                }
                // Границы после последней записи, не больше размера кольца (собираются от поздней к ранней).
                var times = new List<DateTime>();
                for (DateTime t = b; t > a.Last && times.Count < a.Size; t = PeriodStart(a.Bd, t.AddSeconds(-1)))
                    times.Add(t);
                times.Reverse();
                foreach (DateTime t in times)
                    Write(a, DbRecord(a, t));
                a.Last = b;
            }
        }

        /// <summary>
        /// Последняя граница периода не позже t: базовый период (0 год, 1 месяц, 2 сутки, 3 час) делится на CountByPer
        /// частей (больше 128 — «момент смены периода», одна запись за период).
        /// </summary>
        private static DateTime PeriodStart(Map.BD bd, DateTime t)
        {
            int n = bd.CountByPer > 128 ? 1 : Math.Max(1, (int)bd.CountByPer);
            int step = Math.Max(1, new[] { 12, 30, 1440, 60 }[bd.Type_Per] / n);
            switch (bd.Type_Per)
            {
                case 0: return new DateTime(t.Year, 1, 1).AddMonths(Math.Min((t.Month - 1) / step, n - 1) * step);
                case 1: return new DateTime(t.Year, t.Month, 1).AddDays(Math.Min((t.Day - 1) / step, n - 1) * step);
                case 2: return t.Date.AddMinutes((t.Hour * 60 + t.Minute) / step * step);
                default: return t.Date.AddHours(t.Hour).AddMinutes(t.Minute / step * step);
            }
        }

        /// <summary>Запись базы: заголовок (первые LenHead байтов BCD гг мм дд чч мм сс), поля по маске BString в порядке списка.</summary>
        private byte[] DbRecord(Archive a, DateTime t)
        {
            Load l = MeterLoad(t);
            // Поля списка DLMS (33..37): tg φ, P+, P-, Q+, Q-.
            double[] dlms = { Math.Abs(Math.Tan(l.Phi)) * 100, Math.Max(l.P, 0), Math.Max(-l.P, 0), Math.Max(l.Q, 0), Math.Max(-l.Q, 0) };
            byte[] fields = a.Bd.BString.Select((c, i) => c != '1' || i >= _bdPar.Count ? new byte[0] : i < 33 ? Item(i, l, t) : U16(dlms[i - 33]))
                .SelectMany(f => f).ToArray();
            return Cat(Bcd6(t).Concat(new byte[1]).Take(a.LenHead).ToArray(), fields);
        }

        /// <summary>Общее событие ev (младший байт кода; старший 1 — начало) в журналы, где его разрешает маска BS1, и в журналы DLMS.</summary>
        private void Event(int ev, DateTime t)
        {
            foreach (Archive a in _archives.Where(a => a.Src > 0))
            {
                if (a.Src == 1 && a.Jur.BS1[ev] != '1')
                    continue;
                byte[] rec = Cat(Bcd6(t), new[] { (byte)ev, (byte)1 });
                // Журнал с 13-байтовыми записями хранит еще наработку; запись DLMS дополняется нулями до своей длины.
                Write(a, a.Src == 2 ? rec.Concat(new byte[Math.Max(0, a.LenRec - 1 - rec.Length)]).ToArray()
                    : a.LenRec == 13 ? Cat(rec, BitConverter.GetBytes(RunTime)) : rec);
            }
        }

        /// <summary>Следующая запись кольца: тело, подогнанное к LenRec-1 байтам (недостающие FF), и CRC8.</summary>
        private void Write(Archive a, byte[] body)
        {
            byte[] rec = Enumerable.Range(0, a.LenRec).Select(i => i < body.Length ? body[i] : (byte)0xFF).ToArray();
            rec[a.LenRec - 1] = Crc8(rec, 0, a.LenRec - 1);
            a.Current = (a.Current + 1) % a.Size;
            a.Count = Math.Min(a.Count + 1, a.Size);
            rec.CopyTo(Eeprom, a.Adr + a.Current * a.LenRec);
        }

        private byte[] Slot(Archive a, int i)
        {
            byte[] rec = new byte[a.LenRec];
            Array.Copy(Eeprom, a.Adr + i * a.LenRec, rec, 0, a.LenRec);
            return rec;
        }

        /// <summary>0x60 [src][obj][start u16, FFFF — текущая][n i16, меньше 0 — n записей, кончая start] → [u16 первый индекс][записи].</summary>
        private Bin2 ReadRecords(byte[] d)
        {
            if (d.Length != 6)
                return Error(7);
            Archive a = FindArchive(d[0], d[1]);
            if (a == null)
                return Error(2);
            int start = BitConverter.ToUInt16(d, 2), n = BitConverter.ToInt16(d, 4);
            if (start == 0xFFFF)
            {
                if (a.Count == 0)
                    return Error(4);
                start = a.Current;
            }
            if (n == 0 || Math.Abs(n) > a.Size || start >= a.Size)
                return Error(2);
            if (n < 0)
            {
                n = -n;
                start = (start - n + 1 + a.Size) % a.Size;
            }
            return Ok(Cat(BitConverter.GetBytes((ushort)start), Enumerable.Range(0, n).SelectMany(k => Slot(a, (start + k) % a.Size)).ToArray()));
        }

        /// <summary>0x64 [src][obj]: область объекта стирается (FF), кольцо пусто.</summary>
        private Bin2 ClearArchive(byte[] d)
        {
            if (d.Length != 2)
                return Error(7);
            Archive a = FindArchive(d[0], d[1]);
            if (a == null)
                return Error(2);
            for (int i = 0; i < a.Size * a.LenRec; i++)
                Eeprom[a.Adr + i] = 0xFF;
            a.Current = -1;
            a.Count = 0;
            return Ok(0);
        }

        /// <summary>
        /// 0x69 [src][obj][с: гг мм дд чч мм сс BCD][по: так же] → [u16 индекс первой записи с датой в интервале (концы входят)]
        /// [u16 число записей до последней такой в порядке кольца]; Code 4 — таких нет. Записи с неверной CRC не учитываются.
        /// </summary>
        private Bin2 FindRecords(byte[] d)
        {
            if (d.Length != 14)
                return Error(7);
            Archive a = FindArchive(d[0], d[1]);
            if (a == null)
                return Error(2);
            DateTime from = Utils.Get_FullDateTime(d.Skip(2).Take(6).ToArray()), to = Utils.Get_FullDateTime(d.Skip(8).Take(6).ToArray());
            int oldest = (a.Current - a.Count + 1 + a.Size) % a.Size, first = -1, last = -1;
            for (int k = 0; k < a.Count; k++)
            {
                byte[] rec = Slot(a, (oldest + k) % a.Size);
                // Заголовок короче 6 байтов дополняется началом периода: месяц и день 1, время 0.
                byte[] head = new byte[] { 0, 1, 1, 0, 0, 0 };
                Array.Copy(rec, head, Math.Min(a.LenHead, 6));
                DateTime t = Utils.Get_FullDateTime(head);
                if (rec[a.LenRec - 1] != Crc8(rec, 0, a.LenRec - 1) || t < from || t > to)
                    continue;
                if (first < 0)
                    first = k;
                last = k;
            }
            if (first < 0)
                return Error(4);
            return Ok(Cat(BitConverter.GetBytes((ushort)((oldest + first) % a.Size)), BitConverter.GetBytes((ushort)(last - first + 1))));
        }
    }
}
