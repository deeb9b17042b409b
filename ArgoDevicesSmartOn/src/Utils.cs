/*
 * Shared helpers for the meter tools. They convert hex text, BCD and bit fields, turn status words
 * and journal codes into readable strings through the name tables, and map frame text between hex
 * and a "$XX" escaped ASCII form. The name tables are indexed by bit or event number, so their
 * order is part of the contract with the decoders below.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace Argo
{
    public static class Utils
    {
        /// <summary>Биты полного статуса счетчика (тип 1), младший бит первым.</summary>
        public static readonly string[] MeterStatusBits = {
            "Ошибка EEPROM", "Ошибка FRAM", "Ошибка часов", "Ошибка измерителя ADE",
            "Ошибка конфигурации", "Ошибка контрольной суммы ПО", "Разряд батареи", "Перезапуск по сторожевому таймеру",
            "Вскрыта крышка клеммника", "Вскрыт корпус", "Воздействие магнитного поля", "Нарушена электронная пломба",
            "Реле отключено", "Превышен лимит мощности", "Превышен лимит энергии", "Обратное направление энергии",
            "Напряжение выше нормы", "Напряжение ниже нормы", "Ток выше нормы", "Частота вне нормы",
            "Небаланс токов фазы и нейтрали", "Режим калибровки", "Часы не установлены", "Переход на летнее время",
            "Резервная конфигурация в работе", "Ошибка архивов", "Ошибка журналов", "Ошибка расписания выходов",
            "Дискретный выход 1 включен", "Дискретный выход 2 включен", "Включен режим АСУНО", "Тестирование"
        };

        /// <summary>Биты регистра флагов (пункт 32 текущих показаний, тип 3).</summary>
        public static readonly string[] FlagBits = {
            "Реле (IO3) включено", "Линия Out включена", "Бит 2", "Реле установлено",
            "Линия InOut - выход", "Уровень линии InOut высокий", "Линия CALIBR включена", "Бит 7"
        };

        /// <summary>События журнала (маска BS1), номер события — младший байт кода записи.</summary>
        public static readonly string[] JurnalEvents = {
            "Включение питания", "Выключение питания", "Перезапуск", "Установка часов",
            "Изменение конфигурации", "Открытие доступа", "Вскрытие крышки клеммника", "Вскрытие корпуса",
            "Воздействие магнитного поля", "Включение реле", "Отключение реле", "Превышение лимита мощности",
            "Превышение лимита энергии", "Калибровка", "Очистка архива", "Обновление ПО"
        };

        /// <summary>События качества электроэнергии (маска BS2), номера 16..31.</summary>
        public static readonly string[] PKEEvents = {
            "Перенапряжение", "Провал напряжения", "Прерывание напряжения", "Отклонение частоты вверх",
            "Отклонение частоты вниз", "Превышение тока", "Небаланс токов", "Превышение tg φ",
            "Превышение активной мощности", "Превышение реактивной мощности", "Обратный поток мощности", "Искажение синусоиды",
            "Провал частоты", "Выброс напряжения", "Медленное изменение напряжения", "Восстановление напряжения"
        };

        /// <summary>События журнала концентратора.</summary>
        public static readonly string[] DCCEvents = {
            "Включение питания", "Выключение питания", "Установка часов", "Изменение конфигурации",
            "Авария канала", "Восстановление канала", "Калибровка канала", "Очистка журнала"
        };

        /// <summary>
        /// Odd-length input gets a leading zero, so "ABC" becomes 0x0A 0xBC. A pair that is not hex
        /// is left as 0 because the TryParse result is ignored.
        /// </summary>
        public static byte[] HexStringToBytes(string hex)
        {
            if (string.IsNullOrEmpty(hex))
                return new byte[0];
            if (hex.Length % 2 == 1)
                hex = "0" + hex;
            byte[] res = new byte[hex.Length / 2];
            for (int i = 0; i < res.Length; i++)
                byte.TryParse(hex.Substring(i * 2, 2), NumberStyles.HexNumber, null, out res[i]);
            return res;
        }

        /// <param name="separator">'\0' — без разделителя</param>
        /// <param name="reverse">выводить байты от последнего к первому</param>
        public static string BytesToHexString(byte[] data, char separator, bool reverse)
        {
            // Example: bytes 0x12 0x34 with '-' and reverse set give "34-12".
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < data.Length; i++)
            {
                if (i > 0 && separator != '\0')
                    sb.Append(separator);
                sb.Append(data[reverse ? data.Length - 1 - i : i].ToString("X2"));
            }
            return sb.ToString();
        }

        /// <summary>
        /// 42 becomes 0x42. Values above 99 cannot be encoded and become 0.
        /// </summary>
        public static byte[] BytesToBCD(byte[] data)
        {
            byte[] res = new byte[data.Length];
            for (int i = 0; i < data.Length; i++)
                res[i] = data[i] > 99 ? (byte)0 : (byte)(data[i] / 10 << 4 | data[i] % 10);
            return res;
        }

        /// <summary>
        /// Nibbles are not validated: 0x1A gives 1 * 10 + 10 = 20.
        /// </summary>
        public static byte[] BCDToBytes(byte[] data)
        {
            byte[] res = new byte[data.Length];
            for (int i = 0; i < data.Length; i++)
                res[i] = (byte)((data[i] >> 4) * 10 + (data[i] & 0x0F));
            return res;
        }

        /// <summary>Расшифровка статуса: 1 — полный (4 байта), 2 — краткий из записи архива, 3 — регистр флагов.</summary>
        public static List<string> GetDecodingStatus(byte[] status, int statusType)
        {
            // Types 1 and 2 both use MeterStatusBits. BitArray numbers bits from bit 0 of the
            // first byte onward, so four bytes cover all 32 names, and the loop stops at the
            // shorter of the bit count and name count.
            string[] names = statusType == 3 ? FlagBits : MeterStatusBits;
            List<string> res = new List<string>();
            BitArray bits = new BitArray(status);
            for (int i = 0; i < bits.Length && i < names.Length; i++)
                if (bits[i])
                    res.Add(names[i]);
            return res;
        }

        /// <summary>Дата и время из 6 байтов BCD: год, месяц, день, час, минута, секунда.</summary>
        public static DateTime Get_FullDateTime(byte[] dateTime)
        {
            byte[] d = BCDToBytes(dateTime);
            try
            {
                // Needs at least six bytes, and the year is taken as 2000 plus the first byte.
                // Fields out of range give DateTime.MinValue rather than an exception.
                return new DateTime(2000 + d[0], d[1], d[2], d[3], d[4], d[5]);
            }
            catch (ArgumentException)
            {
                return DateTime.MinValue;
            }
        }

        /// <summary>
        /// Заголовок записи архива: первые LenHead байтов BCD из (год, месяц, день, час, минута, секунда).
        /// Все байты 0xFF — запись пуста.
        /// </summary>
        public static string Get_StrBDDateTimeRecord(byte[] head)
        {
            // An empty array also passes TrueForAll and prints "---".
            if (Array.TrueForAll(head, b => b == 0xFF))
                return "---";
            byte[] d = BCDToBytes(head);
            // The number of head bytes decides how much is printed: three give year.month.day,
            // four add the hour, and bytes beyond six are ignored.
            string[] parts = { "20{0:00}", ".{0:00}", ".{0:00}", " {0:00}", ":{0:00}", ":{0:00}" };
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < d.Length && i < parts.Length; i++)
                sb.AppendFormat(parts[i], d[i]);
            return sb.ToString();
        }

        /// <summary>Код записи журнала: младший байт — номер события, старший — 1 начало, 0 окончание.</summary>
        public static string InterpretationJurnalRow(byte code0, byte code1)
        {
            // Codes 0..15 index JurnalEvents, and 16..31 index PKEEvents after subtracting 16, so
            // 17 maps to PKEEvents[1]. Any nonzero code1 counts as a start.
            string name = code0 < 16 ? JurnalEvents[code0] : code0 < 32 ? PKEEvents[code0 - 16] : "Неизвестное событие " + code0;
            return name + (code1 == 0 ? " (окончание)" : " (начало)");
        }

        public static string InterpretationDCCJurnalRow(byte code0, byte code1)
        {
            string name = code0 < DCCEvents.Length ? DCCEvents[code0] : "Неизвестное событие " + code0;
            // A nonzero code1 is shown as the channel number; zero adds nothing.
            return code1 == 0 ? name : name + ", канал " + code1;
        }

        /// <summary>Значение того же целого типа с установленным или сброшенным битом.</summary>
        public static object SetBitInObject(this object value, int bit, bool state)
        {
            // Works through ulong and converts back to the value's own type: a byte 0x01 with bit
            // 3 set becomes the byte 0x09. A negative input, or a bit beyond the type's width,
            // makes Convert throw OverflowException.
            ulong v = Convert.ToUInt64(value);
            v = state ? v | 1UL << bit : v & ~(1UL << bit);
            return Convert.ChangeType(v, value.GetType());
        }

        public static object GetBitFromObject(this object value, int bit)
        {
            // Returns a boxed bool, not the bit as a number.
            return (Convert.ToUInt64(value) >> bit & 1) == 1;
        }

        public static byte[] ToByteArray(this BitArray bits)
        {
            // Rounds the byte count up, so 10 bits need 2 bytes.
            byte[] res = new byte[(bits.Length + 7) / 8];
            bits.CopyTo(res, 0);
            return res;
        }

        /// <summary>Текст кадра: шестнадцатеричная запись и ASCII, где непечатные байты пишутся как $XX.</summary>
        public static class Hex_ASCII_Encoding
        {
            public static string HEX2ASCII(string hex)
            {
                StringBuilder sb = new StringBuilder();
                foreach (byte b in HexStringToBytes(hex.Replace(" ", "")))
                    sb.Append(b >= 0x20 && b < 0x7F && b != '$' ? ((char)b).ToString() : "$" + b.ToString("X2"));
                return sb.ToString();
            }

            public static string ASCII2HEX(string text)
            {
                StringBuilder sb = new StringBuilder();
                for (int i = 0; i < text.Length; i++)
                {
                    byte code;
                    // An escape is decoded only when two hex digits follow the '$'. Any other
                    // character contributes the low byte of its code, so "A$0D" gives "410D".
                    if (text[i] == '$' && i + 2 < text.Length && byte.TryParse(text.Substring(i + 1, 2), NumberStyles.HexNumber, null, out code))
                    {
                        sb.Append(code.ToString("X2"));
                        i += 2;
                    }
                    else
                        sb.Append(((byte)text[i]).ToString("X2"));
                }
                return sb.ToString();
            }
        }
    }
}
