using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Argo.Devices.SmartOn
{
    /// <summary>
    /// Модель конфигурации счетчика (образ EEPROM: таблица 0, строка наименования, блоки A..G) и
    /// концентратора (НД). Разбирает образы в том виде, в каком их собирает конфигуратор
    /// (CompilMap, Compil_A..G, DCC_CompilMap), и хранит значения по умолчанию и списки наименований.
    /// Байты карта не формирует: это делает конфигуратор по своим элементам управления.
    /// </summary>
    public class Map
    {
        public Block_0 Bl_0 = new Block_0();
        public Block_A Bl_A = new Block_A();
        public Block_B Bl_B = new Block_B();
        public Block_C Bl_C = new Block_C();
        public Block_D Bl_D = new Block_D();
        public Block_E Bl_E = new Block_E();
        public Block_F Bl_F = new Block_F();
        public Block_G Bl_G = new Block_G();
        /// <summary>Конфигурация концентратора, заполняется DCC_Decompil.</summary>
        public DCC mapDCC = new DCC();

        /// <summary>Текущие показания (команда 0xC2), пункт i = бит i маски запроса.</summary>
        public List<Param> CurValues = CreateParams();
        /// <summary>Параметры записи базы (архива), символ i строки BD.BString = параметр i.</summary>
        public List<Param> BDPar;
        /// <summary>Биты маски событий журнала (BS1).</summary>
        public List<string> JurEventList = new List<string>(Utils.JurnalEvents);
        /// <summary>Биты маски событий ПКЭ (BS2).</summary>
        public List<string> JurPKEList = new List<string>(Utils.PKEEvents);

        /// <param name="dlms">вариант со списком параметров баз DLMS (длина маски 14 байт)</param>
        public Map(bool dlms)
        {
            Bl_0.LenBDParameters = (byte)(dlms ? 14 : 10);
            LoadBDParameters(dlms);
        }

        #region Описатели параметров

        public class Param
        {
            public string Name;
            /// <summary>Единица измерения.</summary>
            public string EI;
            /// <summary>Длина в байтах: 1, 2 или 4.</summary>
            public int Len;
            /// <summary>Множитель перевода в физическую величину.</summary>
            public double K;
            /// <summary>Знаковое 16-битное значение.</summary>
            public bool Znak;
            /// <summary>Множитель удваивается для варианта исполнения 1 (100 А).</summary>
            public bool VarIsp;

            public Param(string name, int len, double k, string ei, bool znak = false, bool varIsp = false)
            {
                Name = name; Len = len; K = k; EI = ei; Znak = znak; VarIsp = varIsp;
            }
        }

        /// <summary>
        /// 33 параметра в порядке SmartOn.ActualReadings: 0..20 по 4 байта, 21..28 по 2 байта, 29..32 по 1 байту.
        /// </summary>
        private static List<Param> CreateParams()
        {
            var l = new List<Param> { new Param("Статус счетчика (полный)", 4, 1, "") };
            foreach (string kind in new[] { "Активная энергия (прямое", "Активная энергия (обратное",
                                            "Реактивная энергия (прямое", "Реактивная энергия (обратное" })
                for (int t = 0; t <= 4; t++)
                    l.Add(new Param(kind + " направление" + (t == 0 ? ")" : ", тариф " + t + ")"), 4, 0.001,
                                    kind.StartsWith("Активная") ? "кВт*ч" : "кВар*ч"));
            l.AddRange(new[]
            {
                new Param("Напряжение", 2, 0.01, "В"),
                new Param("Ток фазы", 2, 0.001, "А", varIsp: true),
                new Param("Ток нуля", 2, 0.001, "А", varIsp: true),
                new Param("Коэффициент мощности", 2, 0.01, ""),
                new Param("Активная мощность", 2, 0.001, "кВт", znak: true),
                new Param("Реактивная мощность", 2, 0.001, "кВар", znak: true),
                new Param("Частота", 2, 0.001, "Гц"),
                new Param("Полная мощность", 2, 0.001, "кВА", znak: true),
                new Param("Текущий тариф", 1, 1, ""),
                new Param("Состояние датчика магн. поля и эл. пломб", 1, 1, ""),
                new Param("Статус счетчика (краткий)", 1, 1, ""),
                new Param("Регистр флагов", 1, 1, "")
            });
            return l;
        }

        /// <summary>Список параметров баз; вариант DLMS длиннее (маска 14 байт против 10).</summary>
        public void LoadBDParameters(bool dlms)
        {
            BDPar = CreateParams();
            if (dlms)
                BDPar.AddRange(new[]
                {
                    new Param("Коэффициент реактивной мощности (tg φ)", 2, 0.01, ""),
                    new Param("Активная мощность (прямое направление)", 2, 0.001, "кВт"),
                    new Param("Активная мощность (обратное направление)", 2, 0.001, "кВт"),
                    new Param("Реактивная мощность (прямое направление)", 2, 0.001, "кВар"),
                    new Param("Реактивная мощность (обратное направление)", 2, 0.001, "кВар")
                });
        }

        #endregion

        #region Блоки

        /// <summary>Поля, общие для таблицы 0 счетчика и конфигурации НД.</summary>
        public class Head
        {
            public byte NetAdr;
            public byte UART1_P, UART1_F, UART1_S, UART2_P, UART2_F, UART2_S, UART3_P, UART3_F, UART3_S;
            /// <summary>Объемы банков памяти, КБ.</summary>
            public byte bank_a0a1, bank_a2a3, bank_a4a5, bank_a6a7, bank_a8a9, bank_aaab, bank_acad, bank_aeaf;
            public byte ADE7953;
            /// <summary>Переход на летнее (Plv) и зимнее (Pzv) время: час, день, месяц.</summary>
            public byte Plv_h, Plv_d, Plv_m, Pzv_h, Pzv_d, Pzv_m;
            public bool SummerWinter;
            /// <summary>Пароль администратора: байты образа в hex (конфигуратор показывает их в обратном порядке).</summary>
            public string Pass1 = "00000000";
            /// <summary>Пароль пользователя в том виде, который конфигуратор раскодирует при показе (по умолчанию 00000000).</summary>
            public string Pass2 = DefPass2;
            public string PointName = "";
        }

        /// <summary>Таблица 0 «Параметры счетчика» (131 байт с адреса 0) и строка наименования точки учета.</summary>
        public class Block_0 : Head
        {
            public ushort ramfram;
            public byte TrigerMask;
            public uint Adr_ASCII = 131;
            public byte Len_ASCII = 255;
            public byte PowerOut;
            /// <summary>Лимиты; бит 15 — единица (режим), остальные — значение.</summary>
            public ushort Lim_Energi, Lim_Power;
            public byte P22_1_RelayByCosem;
            public uint adr_a, adr_b, adr_c, adr_d, adr_e, adr_f, adr_g;
            /// <summary>Длины блоков вместе с их контрольной суммой; 0 — блока нет.</summary>
            public int len_a, len_b, len_c, len_d, len_e, len_f, len_g;
            /// <summary>Адрес буфера регистров энергии; 0xFFFFFFFF — буфера нет.</summary>
            public uint AdrBufPower = 0xFFFFFFFF;
            /// <summary>Уровни доступа UART1..3 по 2 бита, начиная с младших.</summary>
            public byte UART_Access;
            /// <summary>Длина маски параметров записи базы: 14 — DLMS, 10 — без DLMS.</summary>
            public byte LenBDParameters = 10;
            public ushort TgMax;
            public byte TgGist;
            /// <summary>Номер базы, выводимой на индикатор; 0xFF — нет.</summary>
            public byte BD_On_Indikator = 0xFF;
            /// <summary>Байт 79h.</summary>
            public byte ControlIO;

            public Block_0()
            {
                // Суммарный объем банков должен вмещать образ (проверка ReCalcMemSize).
                bank_a0a1 = 64;
            }
        }

        public class DateMD
        {
            /// <summary>Месяц; у особых дней — упакованный байт (тип дня - 1) &lt;&lt; 5 | месяц.</summary>
            public byte M;
            public byte D;
        }

        public class TariffSwitch
        {
            /// <summary>Сезон, тип дня и тариф нумеруются с 1.</summary>
            public byte Seson, TypeDay, HH, MM, Tarif;
        }

        /// <summary>Блок A «Описание тарификации».</summary>
        public class Block_A
        {
            public byte Tarif_Count = 1, Sesons_Count, Typeday_Count = 1, Switch_Tarif_Max, Holiday_Count, SpecialDay_Count;
            /// <summary>Типы дней (с 1) для вс, пн .. сб и праздника.</summary>
            public byte md1 = 1, md2 = 1, md3 = 1, md4 = 1, md5 = 1, md6 = 1, md7 = 1, md8 = 1;
            /// <summary>Даты окончания сезонов.</summary>
            public List<DateMD> LSesons = new List<DateMD>();
            public List<DateMD> LHoliday = new List<DateMD>();
            public List<DateMD> LSpecialDay = new List<DateMD>();
            public List<TariffSwitch> LTariffing = new List<TariffSwitch>();
        }

        public class DoutSwitch
        {
            /// <summary>Номер дня расписания с 1.</summary>
            public int IndDay;
            public byte HH, MM;
            public bool OnOff_IO1, OnOff_IO2, OnOff_Rel;
        }

        /// <summary>Блок B «Описание управления дискретным выходом».</summary>
        public class Block_B
        {
            public byte Count_switch;
            /// <summary>0 — без сезонов, 1 — по типам дней, 2 — по дням месяца, 3 — по дням года.</summary>
            public byte Type_Schedule;
            /// <summary>Хранится только при Count_switch = 0 (бит 7 байта 0).</summary>
            public byte Type_DOut;
            public List<DoutSwitch> LDOUT = new List<DoutSwitch>();
        }

        /// <summary>Блок C «Описание измерителя ПКЭ»: пороги в сотых, кроме Cx08 и Cx16.</summary>
        public class Block_C
        {
            public ushort Cx00, Cx02, Cx04, Cx06, Cx08, Cx0a, Cx0c, Cx0e, Cx10, Cx12, Cx14, Cx16, Cx18, Cx1a, Cx1c, Cx1e, Cx20;
        }

        /// <summary>Блок D «Настройки индикатора».</summary>
        public class Block_D
        {
            /// <summary>Бит j — пункт j списка SmartOn.IndicatorItems.</summary>
            public uint Indicator = 1;
            /// <summary>Время показа, с.</summary>
            public byte TimeShow = 10;
        }

        /// <summary>Описание базы (архива).</summary>
        public class BD
        {
            public int Ind;
            /// <summary>Базовый период (Periods); 0xFF — непериодическая база.</summary>
            public byte Type_Per;
            /// <summary>Записей за период; больше 128 — второй тип периода.</summary>
            public byte CountByPer;
            public byte LenRec;
            /// <summary>Длина заголовка записи (дата/время), 1..7.</summary>
            public byte LenHead;
            public ushort CountAll;
            public uint Adr;
            /// <summary>Маска параметров: символ i = '1', если параметр BDPar[i] есть в записи.</summary>
            public string BString;
            public bool AlgRecCreate3b, AlgRecCreate4b, AlgRecCreate5b, AlgRecCreate6b;
        }

        public class Jurnal
        {
            public int Ind;
            public ushort RecCount;
            public uint Adr;
            /// <summary>Маски событий (JurEventList, JurPKEList): символ i = бит i.</summary>
            public string BS1, BS2;
        }

        /// <summary>Журнал событий DLMS.</summary>
        public class Jurnal2
        {
            public int Ind;
            public byte TypeEvent, LenRec;
            public ushort RecCount;
            public uint Adr;
        }

        /// <summary>Блок E «Описание архивов».</summary>
        public class Block_E
        {
            /// <summary>1 — события при питании от хвоста (запись журнала 13 байт вместо 9).</summary>
            public byte JurType;
            public int BD_Count, J_Count, J2_Count;
            public List<BD> LBD = new List<BD>();
            public List<Jurnal> LJurnals = new List<Jurnal>();
            public List<Jurnal2> LJurnals2 = new List<Jurnal2>();
        }

        public class Frame
        {
            public ushort PowerKey1, PowerKey2, TimeOut, Pause;
            public byte TryCount, EndLimit, NFrame, LenTX, LenRX;
            /// <summary>Кадры в hex без разделителей.</summary>
            public string TX = "", RX = "";
        }

        /// <summary>Блок F «Описание рассылки»; пустой, если рассылка выключена.</summary>
        public class Block_F
        {
            /// <summary>0 — год, 1 — месяц, 2 — сутки, 3 — час.</summary>
            public byte BasePeriod, BP_Active;
            /// <summary>Биты 0..4 — флаги, 5..7 — тип; старший байт: биты 0..1 — режим, бит 2 — флаг.</summary>
            public ushort DType;
            public ushort MinRec, MaxRec;
            public byte BDMask, JurMask;
            /// <summary>Идентификатор (24 бита) и алгоритм отправки (старший байт).</summary>
            public uint DFilter;
            public byte ISendFrameOnWrite, ISendFrame1CicleBrCast, ISendFrameLastCicleBrCast;
            /// <summary>Последние кадры разделов; 0xFF — раздела нет.</summary>
            public byte ILastFrameConnect = 0xFF, ILastFrameSend = 0xFF, ILastFrameDisconnect = 0xFF, ILastFrameBreak = 0xFF;
            public byte BasePeriod_ICO, BP_Active_ICO;
            /// <summary>Последние кадры вариантов инициализации ком. оборудования; 0xFF — нет.</summary>
            public byte ILastFrame_ICO_Var1 = 0xFF, ILastFrame_ICO_Var2 = 0xFF, ILastFrame_ICO_Var3 = 0xFF, ILastFrame_ICO_Var4 = 0xFF,
                        ILastFrame_ICO_Var5 = 0xFF, ILastFrame_ICO_Var6 = 0xFF, ILastFrame_ICO_Var7 = 0xFF, ILastFrame_ICO_Var8 = 0xFF;
            public List<Frame> LFrame = new List<Frame>();
        }

        /// <summary>Блок G «Описание DLMS/COSEM».</summary>
        public class Block_G
        {
            /// <summary>Тип данных A-XDR и его длина; 0 — длина в следующем байте.</summary>
            public struct TypeElement
            {
                public byte Id, Len;
                public TypeElement(byte id, byte len) { Id = id; Len = len; }
            }

            /// <summary>Область файла: смещение от начала блока и размер.</summary>
            public struct MemFiles
            {
                public ushort Area_Addr, Area_Size;
                public MemFiles(ushort addr, ushort size) { Area_Addr = addr; Area_Size = size; }
            }

            public class StructFiles
            {
                public byte[] F_Body = new byte[0];
                public ushort F_Size;
                /// <summary>0xF1, у файла 8 — 0xF0 (без контрольной суммы, F_CRC = 0xFF).</summary>
                public byte F_Format, F_CRC, F_Index;
            }

            /// <summary>Статические параметры, заголовок блока (128 байт).</summary>
            public class StaticParams
            {
                public ushort P1_Addres, P3_Ictmo;
                public byte P2_Timeout, P7_daylight_deviation;
                /// <summary>Пароли: байт длины и 16 байт.</summary>
                public byte[] P4_PassLow = new byte[17], P5_Pass_High = new byte[17];
                public short P6_DLMS_Flag, P8_time_zone;
                public uint save_last_readed_time, calendar_activated_last_timedate, config_wr_last_timedate, config_wr_count,
                            Reserved_1, Reserved_2, Reserved_3, Reserved_4, Reserved_5, Reserved_6, Reserved_7, Reserved_8;
                /// <summary>Дата активации пассивного календаря: год-2000 (бит 7 — лето), месяц, день, ч, мин, с; все 0xFF — нет.</summary>
                public byte[] P9_time_calendar_activale = { 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF };
                public uint msg_addr_lo, msg_addr_hi;
                public byte[] msg_mask = new byte[8];
                public byte cosem_relay1_mode, cosem_relay1_connection_state;
                /// <summary>Байты после контрольной суммы заголовка до 128.</summary>
                public byte[] P10_reserv_params = new byte[0];
            }

            public StaticParams StatPar = new StaticParams();
            public List<MemFiles> MemArea = new List<MemFiles>();
            public List<StructFiles> Files = new List<StructFiles>();
            /// <summary>Типы, встречающиеся в файлах календаря.</summary>
            public List<TypeElement> ListTE = new List<TypeElement>
            {
                new TypeElement(1, 0),  // array
                new TypeElement(2, 0),  // structure
                new TypeElement(9, 0),  // octet-string
                new TypeElement(17, 1), // unsigned
                new TypeElement(18, 2)  // long-unsigned (старшим байтом вперед)
            };
        }

        /// <summary>Конфигурация концентратора (НД), 456 байт.</summary>
        public class DCC : Head
        {
            public ushort FRAMSize, JurRecCount, AmperMax;
        }

        #endregion

        #region Разбор

        // Пароль 2 проходит через coder (RC4 с ключом 04 A1 FC 32, байты наоборот): в образе лежит text ^ KS,
        // а конфигуратор показывает HexToBytes(Pass2) ^ reverse(KS). Поэтому Pass2 = образ ^ KS ^ reverse(KS).
        private static readonly byte[] KS = { 0xF4, 0x27, 0x96, 0x0B };
        private const string DefPass2 = "0B9627F4";

        public bool Check_CRC(byte[] buf, int start, int len)
        {
            return buf != null && buf.Length > start + len && CRC8(buf, start, len) == buf[start + len];
        }

        /// <summary>CRC8 как FMain.CRC8_dallas: начальное 0x55, отраженный полином 0x8C.</summary>
        public static byte CRC8(byte[] buf, int start, int len)
        {
            byte crc = 0x55;
            for (int i = start; i < start + len; i++)
            {
                crc ^= buf[i];
                for (int k = 0; k < 8; k++)
                    crc = (crc & 1) != 0 ? (byte)((crc >> 1) ^ 0x8C) : (byte)(crc >> 1);
            }
            return crc;
        }

        /// <summary>Разбор образа EEPROM счетчика с адреса 0. Возвращает список ошибок (пустой — без ошибок).</summary>
        public List<string> DeCompilDetail(byte[] img)
        {
            var err = new List<string>();
            if (img == null || img.Length < 131)
            {
                err.Add("Размер конфигурации меньше 131 байта");
                return err;
            }
            if (!Check_CRC(img, 0, 130)) err.Add("Ошибка контрольной суммы: параметры счетчика");
            Parse0(img);
            LoadBDParameters(Bl_0.LenBDParameters == 14);
            // Порядок важен: B читает число типов дней из A, E — длину маски из таблицы 0.
            ParseBlock(img, err, "описание тарификации", Bl_0.adr_a, Bl_0.len_a, ParseA);
            ParseBlock(img, err, "описание управления дискретным выходом", Bl_0.adr_b, Bl_0.len_b, ParseB);
            ParseBlock(img, err, "описание измерителя ПКЭ", Bl_0.adr_c, Bl_0.len_c, ParseC);
            ParseBlock(img, err, "настройки индикатора", Bl_0.adr_d, Bl_0.len_d,
                b => Bl_D = new Block_D { Indicator = U32(b, 0), TimeShow = b[4] });
            ParseBlock(img, err, "описание архивов", Bl_0.adr_e, Bl_0.len_e, ParseE);
            ParseBlock(img, err, "описание рассылки", Bl_0.adr_f, Bl_0.len_f, ParseF);
            ParseBlock(img, err, "описание DLMS/COSEM", Bl_0.adr_g, Bl_0.len_g, b => ParseG(b, err));
            return err;
        }

        /// <summary>Разбор конфигурации НД (456 байт) в mapDCC.</summary>
        public List<string> DCC_Decompil(byte[] buf)
        {
            var err = new List<string>();
            if (buf == null || buf.Length < 456)
            {
                err.Add("Размер конфигурации НД меньше 456 байт");
                return err;
            }
            if (!Check_CRC(buf, 0, 455)) err.Add("Ошибка контрольной суммы конфигурации НД");
            var d = new DCC { FRAMSize = U16(buf, 12), JurRecCount = U16(buf, 15), AmperMax = U16(buf, 23) };
            ParseHead(d, buf, 17, 25);
            d.PointName = Encoding.Default.GetString(buf, 48, 407);
            mapDCC = d;
            return err;
        }

        private static void ParseHead(Head h, byte[] b, int dst, int pass)
        {
            h.NetAdr = b[0];
            Uart(b[1], out h.UART1_P, out h.UART1_F, out h.UART1_S);
            Uart(b[2], out h.UART2_P, out h.UART2_F, out h.UART2_S);
            Uart(b[3], out h.UART3_P, out h.UART3_F, out h.UART3_S);
            h.bank_a0a1 = b[4]; h.bank_a2a3 = b[5]; h.bank_a4a5 = b[6]; h.bank_a6a7 = b[7];
            h.bank_a8a9 = b[8]; h.bank_aaab = b[9]; h.bank_acad = b[10]; h.bank_aeaf = b[11];
            h.ADE7953 = b[14];
            h.Plv_h = b[dst]; h.Plv_d = b[dst + 1]; h.Plv_m = b[dst + 2];
            h.Pzv_h = b[dst + 3]; h.Pzv_d = b[dst + 4]; h.Pzv_m = b[dst + 5];
            // При выключенном переходе все шесть байтов нулевые.
            h.SummerWinter = Enumerable.Range(dst, 6).Any(i => b[i] != 0);
            h.Pass1 = Utils.BytesToHexString(Sub(b, pass, 4), '\0', false);
            byte[] p2 = Sub(b, pass + 4, 4);
            for (int i = 0; i < 4; i++) p2[i] ^= (byte)(KS[i] ^ KS[3 - i]);
            h.Pass2 = Utils.BytesToHexString(p2, '\0', false);
        }

        /// <summary>Байт порта: протокол (2 бита) | формат (2 бита) | скорость (4 бита).</summary>
        private static void Uart(byte v, out byte p, out byte f, out byte s)
        {
            p = (byte)(v >> 6);
            f = (byte)((v >> 4) & 3);
            s = (byte)(v & 0x0F);
        }

        private void Parse0(byte[] b)
        {
            var t = new Block_0();
            ParseHead(t, b, 23, 122);
            // Полный номер протокола хранится в байтах 35..37, в байтах 1..3 — только 2 его бита.
            if (b[35] != 0xFF) t.UART1_P = b[35];
            if (b[36] != 0xFF) t.UART2_P = b[36];
            if (b[37] != 0xFF) t.UART3_P = b[37];
            t.ramfram = U16(b, 12);
            t.TrigerMask = b[17];
            t.Adr_ASCII = U32(b, 18);
            t.Len_ASCII = b[22];
            t.PowerOut = b[29];
            t.Lim_Energi = U16(b, 30);
            t.Lim_Power = U16(b, 32);
            t.P22_1_RelayByCosem = b[34];
            t.adr_a = U32(b, 48); t.len_a = (int)U32(b, 52);
            t.adr_b = U32(b, 56); t.len_b = (int)U32(b, 60);
            t.adr_c = U32(b, 64); t.len_c = (int)U32(b, 68);
            t.adr_d = U32(b, 72); t.len_d = (int)U32(b, 76);
            t.adr_e = U32(b, 80); t.len_e = (int)U32(b, 84);
            t.adr_f = U32(b, 88); t.len_f = (int)U32(b, 92);
            t.adr_g = U32(b, 96); t.len_g = (int)U32(b, 100);
            t.AdrBufPower = U32(b, 104);
            t.UART_Access = b[108];
            t.LenBDParameters = b[109];
            t.TgMax = U16(b, 110);
            t.TgGist = b[112];
            t.BD_On_Indikator = b[113];
            t.ControlIO = b[121];
            if (t.Adr_ASCII < b.Length)
                t.PointName = Encoding.Default.GetString(b, (int)t.Adr_ASCII, Math.Min(t.Len_ASCII, b.Length - (int)t.Adr_ASCII));
            Bl_0 = t;
        }

        private void ParseBlock(byte[] img, List<string> err, string name, uint adr, int len, Action<byte[]> parse)
        {
            if (len == 0) return;
            if (len < 2 || (long)adr + len > img.Length)
            {
                err.Add("Блок «" + name + "» выходит за пределы конфигурации");
                return;
            }
            byte[] b = Sub(img, (int)adr, len);
            if (!Check_CRC(b, 0, len - 1)) err.Add("Ошибка контрольной суммы: " + name);
            try
            {
                parse(b);
            }
            catch (Exception)
            {
                err.Add("Ошибка разбора: " + name);
            }
        }

        private void ParseA(byte[] b)
        {
            var a = new Block_A
            {
                Tarif_Count = b[0], Sesons_Count = b[1], Typeday_Count = b[2],
                // В образе тип дня хранится с 0.
                md1 = (byte)(b[3] + 1), md2 = (byte)(b[4] + 1), md3 = (byte)(b[5] + 1), md4 = (byte)(b[6] + 1),
                md5 = (byte)(b[7] + 1), md6 = (byte)(b[8] + 1), md7 = (byte)(b[9] + 1), md8 = (byte)(b[10] + 1),
                Switch_Tarif_Max = b[11], Holiday_Count = b[12], SpecialDay_Count = b[13]
            };
            int p = 14;
            foreach (var l in new[] { Tuple.Create(a.LSesons, a.Sesons_Count), Tuple.Create(a.LHoliday, a.Holiday_Count),
                                      Tuple.Create(a.LSpecialDay, a.SpecialDay_Count) })
                for (int i = 0; i < l.Item2; i++, p += 2)
                    l.Item1.Add(new DateMD { M = b[p], D = b[p + 1] });
            // Тарификатор: (сезонов или 1) x типов дней x переключений, слово старшим байтом вперед:
            // (тариф-1) << 13 | час << 6 | минута; FFFF — пусто.
            for (int s = 0; s < Math.Max(1, (int)a.Sesons_Count); s++)
                for (int t = 0; t < a.Typeday_Count; t++)
                    for (int k = 0; k < a.Switch_Tarif_Max; k++, p += 2)
                    {
                        int w = b[p] << 8 | b[p + 1];
                        if (w != 0xFFFF)
                            a.LTariffing.Add(new TariffSwitch { Seson = (byte)(s + 1), TypeDay = (byte)(t + 1),
                                Tarif = (byte)((w >> 13) + 1), HH = (byte)((w >> 6) & 0x1F), MM = (byte)(w & 0x3F) });
                    }
            Bl_A = a;
        }

        private void ParseB(byte[] b)
        {
            var d = new Block_B();
            if ((b[0] & 0x3F) == 0)
                d.Type_DOut = (byte)(b[0] >> 7);
            else
            {
                d.Count_switch = (byte)(b[0] & 0x3F);
                d.Type_Schedule = (byte)(b[0] >> 6);
                int days = new[] { 1, Bl_A.Typeday_Count, 31, 366 }[d.Type_Schedule];
                int p = 1;
                for (int day = 1; day <= days; day++)
                    for (int k = 0; k < d.Count_switch; k++, p += 2)
                        // Байт 0: час (биты 0..4), IO1, IO2, реле (биты 5..7); байт 1: минуты; FF FF — пусто.
                        if (b[p] != 0xFF || b[p + 1] != 0xFF)
                            d.LDOUT.Add(new DoutSwitch { IndDay = day, HH = (byte)(b[p] & 0x1F), MM = b[p + 1],
                                OnOff_IO1 = (b[p] & 0x20) != 0, OnOff_IO2 = (b[p] & 0x40) != 0, OnOff_Rel = (b[p] & 0x80) != 0 });
            }
            Bl_B = d;
        }

        private void ParseC(byte[] b)
        {
            Bl_C = new Block_C
            {
                Cx00 = U16(b, 0x00), Cx02 = U16(b, 0x02), Cx04 = U16(b, 0x04), Cx06 = U16(b, 0x06), Cx08 = U16(b, 0x08),
                Cx0a = U16(b, 0x0a), Cx0c = U16(b, 0x0c), Cx0e = U16(b, 0x0e), Cx10 = U16(b, 0x10), Cx12 = U16(b, 0x12),
                Cx14 = U16(b, 0x14), Cx16 = U16(b, 0x16), Cx18 = U16(b, 0x18), Cx1a = U16(b, 0x1a), Cx1c = U16(b, 0x1c),
                Cx1e = U16(b, 0x1e), Cx20 = U16(b, 0x20)
            };
        }

        private void ParseE(byte[] b)
        {
            int h = Bl_0.LenBDParameters;
            var e = new Block_E { JurType = (byte)(b[1] >> 7), J_Count = b[1] & 0x7F };
            // Compil_E пишет в байт 0 число баз (до 32, т.е. 6 бит) и младшие 3 бита числа журналов DLMS (биты 5..7);
            // старшие биты журналов DLMS теряются. Берутся счетчики, согласные и с байтом 0, и с длиной блока.
            int rest = b.Length - 3 - e.J_Count * 10;
            e.BD_Count = b[0] & 0x1F;
            e.J2_Count = b[0] >> 5;
            for (int j2 = 0; j2 < 64 && e.BD_Count * (h + 10) + e.J2_Count * 8 != rest; j2++)
                for (int bd = 0; bd < 64; bd++)
                    if ((byte)(bd | (j2 & 7) << 5) == b[0] && bd * (h + 10) + j2 * 8 == rest)
                    {
                        e.BD_Count = bd;
                        e.J2_Count = j2;
                        break;
                    }
            int p = 2;
            for (int i = 0; i < e.BD_Count; i++, p += h + 10)
                e.LBD.Add(new BD
                {
                    Ind = i, Type_Per = b[p], CountByPer = b[p + 1], CountAll = U16(b, p + 2), LenRec = b[p + 4],
                    LenHead = (byte)(b[p + 5] & 7), AlgRecCreate3b = (b[p + 5] & 0x08) != 0, AlgRecCreate4b = (b[p + 5] & 0x10) != 0,
                    AlgRecCreate5b = (b[p + 5] & 0x20) != 0, AlgRecCreate6b = (b[p + 5] & 0x40) != 0,
                    Adr = U32(b, p + 6), BString = Bits(b, p + 10, h * 8)
                });
            for (int i = 0; i < e.J_Count; i++, p += 10)
                e.LJurnals.Add(new Jurnal { Ind = i, RecCount = U16(b, p), Adr = U32(b, p + 2), BS1 = Bits(b, p + 6, 16), BS2 = Bits(b, p + 8, 16) });
            for (int i = 0; i < e.J2_Count; i++, p += 8)
                e.LJurnals2.Add(new Jurnal2 { Ind = i, TypeEvent = b[p], RecCount = U16(b, p + 1), Adr = U32(b, p + 3), LenRec = b[p + 7] });
            Bl_E = e;
        }

        private void ParseF(byte[] b)
        {
            var f = new Block_F
            {
                BasePeriod = b[0], BP_Active = b[1], DType = U16(b, 2), MinRec = U16(b, 4), MaxRec = U16(b, 6),
                BDMask = b[8], JurMask = b[9], DFilter = U32(b, 10),
                ISendFrameOnWrite = b[14], ISendFrame1CicleBrCast = b[15], ISendFrameLastCicleBrCast = b[16],
                ILastFrameConnect = b[17], ILastFrameSend = b[18], ILastFrameDisconnect = b[19], ILastFrameBreak = b[20],
                BasePeriod_ICO = b[21], BP_Active_ICO = b[22],
                ILastFrame_ICO_Var1 = b[23], ILastFrame_ICO_Var2 = b[24], ILastFrame_ICO_Var3 = b[25], ILastFrame_ICO_Var4 = b[26],
                ILastFrame_ICO_Var5 = b[27], ILastFrame_ICO_Var6 = b[28], ILastFrame_ICO_Var7 = b[29], ILastFrame_ICO_Var8 = b[30]
            };
            // [31] — число кадров N, затем N смещений кадров от начала блока.
            for (int i = 0; i < b[31]; i++)
            {
                int p = U16(b, 32 + 2 * i);
                var fr = new Frame
                {
                    PowerKey1 = U16(b, p), PowerKey2 = U16(b, p + 2), TimeOut = U16(b, p + 4), Pause = U16(b, p + 6),
                    TryCount = b[p + 8], EndLimit = b[p + 9], NFrame = b[p + 10], LenTX = b[p + 11], LenRX = b[p + 12]
                };
                fr.TX = Utils.BytesToHexString(Sub(b, p + 13, fr.LenTX), '\0', false);
                fr.RX = Utils.BytesToHexString(Sub(b, p + 13 + fr.LenTX, fr.LenRX), '\0', false);
                f.LFrame.Add(fr);
            }
            Bl_F = f;
        }

        private void ParseG(byte[] b, List<string> err)
        {
            var g = new Block_G();
            var s = g.StatPar;
            s.P1_Addres = U16(b, 0);
            s.P2_Timeout = b[2];
            s.P3_Ictmo = U16(b, 3);
            s.P4_PassLow = Sub(b, 5, 17);
            s.P5_Pass_High = Sub(b, 22, 17);
            s.P6_DLMS_Flag = BitConverter.ToInt16(b, 39);
            s.P7_daylight_deviation = b[41];
            s.P8_time_zone = BitConverter.ToInt16(b, 42);
            // Ширина счетчиков в коде не задана; принято по 4 байта: тогда заголовок занимает ровно 128 байт.
            s.save_last_readed_time = U32(b, 44); s.calendar_activated_last_timedate = U32(b, 48);
            s.config_wr_last_timedate = U32(b, 52); s.config_wr_count = U32(b, 56);
            s.Reserved_1 = U32(b, 60); s.Reserved_2 = U32(b, 64); s.Reserved_3 = U32(b, 68); s.Reserved_4 = U32(b, 72);
            s.Reserved_5 = U32(b, 76); s.Reserved_6 = U32(b, 80); s.Reserved_7 = U32(b, 84); s.Reserved_8 = U32(b, 88);
            s.P9_time_calendar_activale = Sub(b, 92, 6);
            s.msg_addr_lo = U32(b, 98);
            s.msg_addr_hi = U32(b, 102);
            s.msg_mask = Sub(b, 106, 8);
            s.cosem_relay1_mode = b[114];
            s.cosem_relay1_connection_state = b[115];
            if (!Check_CRC(b, 0, 116)) err.Add("Ошибка контрольной суммы: статические параметры DLMS");
            s.P10_reserv_params = Sub(b, 117, 11);
            // Таблица областей: [128] число, затем адрес и размер (u16) каждой; CRC только по записям.
            int n = b[128];
            if (!Check_CRC(b, 129, 4 * n)) err.Add("Ошибка контрольной суммы: таблица файлов DLMS");
            for (int i = 0; i < n; i++)
            {
                var m = new Block_G.MemFiles(U16(b, 129 + 4 * i), U16(b, 131 + 4 * i));
                g.MemArea.Add(m);
                int a = m.Area_Addr;
                var file = new Block_G.StructFiles { F_Format = b[a], F_CRC = b[a + 1], F_Size = U16(b, a + 2), F_Index = (byte)i };
                file.F_Body = Sub(b, a + 4, file.F_Size);
                if (file.F_Format == 0xF1 && CRC8(file.F_Body, 0, file.F_Size) != file.F_CRC)
                    err.Add("Ошибка контрольной суммы: файл DLMS " + i);
                g.Files.Add(file);
            }
            Bl_G = g;
        }

        private static ushort U16(byte[] b, int i) => BitConverter.ToUInt16(b, i);

        private static uint U32(byte[] b, int i) => BitConverter.ToUInt32(b, i);

        private static byte[] Sub(byte[] b, int start, int len)
        {
            byte[] r = new byte[len];
            Array.Copy(b, start, r, 0, len);
            return r;
        }

        /// <summary>Строка '0'/'1' из n бит, начиная с младшего бита байта b[start].</summary>
        private static string Bits(byte[] b, int start, int n)
        {
            var s = new StringBuilder(n);
            for (int i = 0; i < n; i++)
                s.Append((b[start + i / 8] >> (i % 8) & 1) == 1 ? '1' : '0');
            return s.ToString();
        }

        #endregion
    }
}
