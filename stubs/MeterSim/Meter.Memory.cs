// Стенд-ин (заменитель) счетчика SmartOn и концентратора (ССЧ): память устройства.
// EEPROM с конфигурацией (0x05, 0x20, 0x21, 0x24), FRAM (0x22), внутреннее ОЗУ (0x3C),
// резервная конфигурация (0x70-0x76) и перечитывание конфигурации.
using System;
using System.IO;
using System.Linq;
using Argo.Checksums;
using Argo.Devices.SmartOn;
using Argo.Protocols;

namespace MeterSim
{
    public partial class Meter
    {
        /// <summary>EEPROM: образ конфигурации с адреса 0, остальное 0xFF.</summary>
        public byte[] Eeprom;
        public byte[] Fram;
        public byte[] Iram = new byte[4096];
        /// <summary>Резервная область: поток [u16 длина][образ][CRC16 Modbus обоих].</summary>
        public byte[] Reserve = new byte[2 + 0xFFFF + 2];
        /// <summary>Длина образа конфигурации: длина файла образа или наибольший записанный 0x24 байт + 1.</summary>
        public int ImageLength;
        public bool ReserveSupported = true;
        /// <summary>Размеры банков EEPROM в КБ (0x20).</summary>
        public byte[] Banks = { 64, 0, 0, 0, 0, 0, 0, 0 };
        public ushort FramKB = 8;

        /// <summary>Действующая конфигурация (снимок при последней загрузке) и ее годность.</summary>
        public byte[] Cfg { get; private set; }
        public bool ConfigValid { get; private set; }
        /// <summary>Конфигурация загружена из резервной области (основная испорчена).</summary>
        public bool UsingReserve { get; private set; }
        private byte[] _loaded;
        private int _loadErrors;

        /// <summary>Длина основной таблицы: 131 у счетчика, 456 у концентратора (последний байт — CRC8).</summary>
        private int TableLength { get { return Dcc ? 456 : 131; } }

        /// <summary>CRC8 (начало 0x55, отраженный полином 0x8C), как FMain.CRC8_dallas.</summary>
        public static byte Crc8(byte[] b, int start, int count)
        {
            return Map.CRC8(b, start, count);
        }

        private bool TableValid(byte[] img)
        {
            int n = TableLength - 1;
            return img.Length > n && Crc8(img, 0, n) == img[n];
        }

        private void InitMemory(string file)
        {
            byte[] img = file == null ? new byte[0] : File.ReadAllBytes(file);
            if (TableValid(img) && img.Skip(4).Take(8).All(b => b != 0xFF) && img.Skip(4).Take(8).Sum(b => b) > 0)
            {
                Banks = img.Skip(4).Take(8).ToArray();
                ushort f = BitConverter.ToUInt16(img, 12);
                if (f > 0 && f <= 256)
                    FramKB = f;
            }
            Eeprom = Enumerable.Repeat((byte)0xFF, Math.Max(Banks.Sum(b => b) * 1024, img.Length)).ToArray();
            img.CopyTo(Eeprom, 0);
            ImageLength = img.Length;
            Fram = new byte[FramKB * 1024];
            Fill(Reserve, 0xFF);
        }

        private static void Fill(byte[] b, byte v)
        {
            for (int i = 0; i < b.Length; i++)
                b[i] = v;
        }

        /// <summary>Блок конфигурации k (0..6 = A..G): адрес и длина из таблицы 0.</summary>
        private static bool Block(byte[] img, int k, out int addr, out int len)
        {
            addr = (int)BitConverter.ToUInt32(img, 48 + 8 * k);
            len = (int)BitConverter.ToUInt32(img, 52 + 8 * k);
            return len > 0 && addr >= 0 && (long)addr + len <= img.Length;
        }

        /// <summary>Перечитывание конфигурации (0xA6, перезапуск): адрес, расписание, журнал концентратора.</summary>
        private void Reload()
        {
            byte[] map = ReserveMap();
            bool main = TableValid(Eeprom);
            _loadErrors = main ? 0 : 1;
            for (int k = 0; main && !Dcc && k < 7; k++)
            {
                int a, n;
                bool present = Block(Eeprom, k, out a, out n);
                if (BitConverter.ToUInt32(Eeprom, 52 + 8 * k) > 0 && (!present || Crc8(Eeprom, a, n - 1) != Eeprom[a + n - 1]))
                    _loadErrors |= 2 << k;
            }
            UsingReserve = !main && map != null && TableValid(map);
            ConfigValid = main || UsingReserve;
            Cfg = (byte[])(UsingReserve ? map : Eeprom).Clone();
            _loaded = (byte[])Eeprom.Clone();
            if (ConfigValid && Cfg[0] != 0 && Cfg[0] != 255)
                Address = Cfg[0];
            if (Dcc)
                JournalResize();
            else
            {
                LoadTariffs();
                LoadSchedule();
            }
        }

        private void RegisterMemory()
        {
            On(0x05, d => d.Length >= 2 ? 1 : 0, WorkWithEeprom);
            On(0x20, 0, d => Ok(Cat(new byte[2], BitConverter.GetBytes(FramKB), Banks.SelectMany(b => BitConverter.GetBytes((ushort)b)).ToArray())));
            On(0x21, 0, d => Read(Eeprom, d));
            On(0x22, 0, d => { UpdateFram(); return Read(Fram, d); });
            On(0x3C, 0, d => { UpdateIram(); return Read(Iram, d); });
            On(0x24, 1, WriteEeprom);
            if (Dcc)
                return;
            On(0x70, 1, d => { Fill(Reserve, 0xFF); return Ok(0); });
            On(0x71, 1, CloneReserv);
            On(0x72, 1, WriteReserv);
            On(0x73, 1, d => Ok((byte)(ReserveMap() != null ? 0 : 1)));
            On(0x74, 1, RecoveryMap);
            On(0x75, 1, d => ReserveEqual() ? Ok(0) : Error(10));
            On(0x76, 1, d => Ok(BitConverter.GetBytes(MapStatus()).Take(3).ToArray()));
        }

        private static Bin2 Read(byte[] mem, byte[] d)
        {
            if (d.Length != 6)
                return Error(7);
            long addr = BitConverter.ToUInt32(d, 0);
            int n = BitConverter.ToUInt16(d, 4);
            if (addr + n > mem.Length)
                return Error(2);
            return Ok(mem.Skip((int)addr).Take(n).ToArray());
        }

        private Bin2 WriteEeprom(byte[] d)
        {
            if (d.Length < 5)
                return Error(7);
            long addr = BitConverter.ToUInt32(d, 0);
            if (addr + d.Length - 4 > Eeprom.Length)
                return Error(2);
            Array.Copy(d, 4, Eeprom, addr, d.Length - 4);
            ImageLength = Math.Max(ImageLength, (int)addr + d.Length - 4);
            if (Dcc && addr == 0)
                JournalAdd(3, 0);
            return Ok(0);
        }

        /// <summary>0x05: [i] — байт i (0 — адрес, 1..3 — UART); [i,v] и [i lo, i hi, v] — запись с пересчетом CRC таблицы.</summary>
        private Bin2 WorkWithEeprom(byte[] d)
        {
            if (d.Length == 1)
                return d[0] > 3 ? Error(2) : Ok(d[0] == 0 ? Address : Eeprom[d[0]]);
            if (d.Length != 2 && d.Length != 3)
                return Error(7);
            int item = d.Length == 2 ? d[0] : d[0] | d[1] << 8;
            byte v = d[d.Length - 1];
            if (item > 3 || item == 0 && (v == 0 || v == 255))
                return Error(2);
            bool valid = TableValid(Eeprom);
            Eeprom[item] = v;
            if (valid)
                Eeprom[TableLength - 1] = Crc8(Eeprom, 0, TableLength - 1);
            if (item == 0)
                Address = v;
            return Ok();
        }

        #region Резервная конфигурация
        /// <summary>Образ из резервной области или null, если длина или CRC16 неверны.</summary>
        private byte[] ReserveMap()
        {
            int len = BitConverter.ToUInt16(Reserve, 0);
            if (len == 0 || 2 + len + 2 > Reserve.Length)
                return null;
            byte[] crc = ModbusCRC16.Compute(Reserve, 0, 2 + len);
            if (crc[0] != Reserve[2 + len] || crc[1] != Reserve[3 + len])
                return null;
            return Reserve.Skip(2).Take(len).ToArray();
        }

        private bool ReserveEqual()
        {
            byte[] map = ReserveMap();
            return map != null && map.Length <= Eeprom.Length && map.SequenceEqual(Eeprom.Take(map.Length));
        }

        private Bin2 CloneReserv(byte[] d)
        {
            int len = Math.Max(ImageLength, TableLength);
            if (len > 0xFFFF)
                return Error(3);
            Fill(Reserve, 0xFF);
            BitConverter.GetBytes((ushort)len).CopyTo(Reserve, 0);
            Array.Copy(Eeprom, 0, Reserve, 2, len);
            ModbusCRC16.Compute(Reserve, 0, 2 + len).CopyTo(Reserve, 2 + len);
            return Ok(0);
        }

        private Bin2 WriteReserv(byte[] d)
        {
            if (d.Length < 5)
                return Error(7);
            long off = BitConverter.ToUInt32(d, 0);
            if (off + d.Length - 4 > Reserve.Length)
                return Error(2);
            Array.Copy(d, 4, Reserve, off, d.Length - 4);
            return Ok(0);
        }

        private Bin2 RecoveryMap(byte[] d)
        {
            byte[] map = ReserveMap();
            if (map == null || map.Length > Eeprom.Length)
                return Error(10);
            map.CopyTo(Eeprom, 0);
            ImageLength = map.Length;
            Reload();
            return Ok(0);
        }

        /// <summary>
        /// 0x76: биты 0-7 — ошибки загрузки основной таблицы и блоков A..G, 8-15 — их изменение после загрузки,
        /// 16 — резерв предусмотрен, 17 — работа по резерву, 18 — основная и резервная совпадают.
        /// </summary>
        private uint MapStatus()
        {
            uint s = (uint)_loadErrors;
            if (!Eeprom.Take(TableLength).SequenceEqual(_loaded.Take(TableLength)))
                s |= 1 << 8;
            for (int k = 0; !Dcc && k < 7; k++)
            {
                int a, n;
                if (Block(_loaded, k, out a, out n) && !Eeprom.Skip(a).Take(n).SequenceEqual(_loaded.Skip(a).Take(n)))
                    s |= 1u << 9 + k;
            }
            if (ReserveSupported) s |= 1 << 16;
            if (UsingReserve) s |= 1 << 17;
            if (ReserveEqual()) s |= 1 << 18;
            return s;
        }
        #endregion
    }
}
