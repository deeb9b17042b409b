using System;
using System.Collections.Generic;
using System.Text;

namespace Argo.Protocols
{
    public enum ProtocolType { Bin2 }

    public interface IArgoProtocol { }

    public class EventMsgArgs : EventArgs
    {
        public EventMsgArgs(string message, uint serial)
        {
            Message = message;
            Serial = serial;
        }
        public string Message { get; private set; }
        public uint Serial { get; private set; }
    }

    /// <summary>
    /// Кадр протокола Bin2. Раскладка кадра — собственная раскладка этого проекта (описания
    /// настоящей в исходниках нет), ею пользуются и конфигуратор, и имитатор счетчика:
    /// [0xB2][DS][SS][Code][Flags][Len lo][Len hi][Data, Len байт][CRC16-MODBUS lo][CRC16-MODBUS hi].
    /// CRC считается по всем предыдущим байтам кадра. Flags бит 0 — данные зашифрованы потоком RC4,
    /// ключ которого — байты CryptoKey (шестнадцатеричная строка, иначе ASCII); шифр одинаков в обе стороны.
    /// </summary>
    public class Bin2 : IArgoProtocol
    {
        public const byte Start = 0xB2;
        public const int HeadLength = 7;

        private byte[] _data = new byte[0];

        public Bin2() { }

        /// <summary>Кадр из принятых байтов; ключ нужен, если данные зашифрованы.</summary>
        public Bin2(byte[] frame, string cryptoKey = null)
        {
            CryptoKey = cryptoKey;
            Load(frame);
        }

        public byte Code { get; set; }
        public byte[] Data { get { return _data; } set { _data = value ?? new byte[0]; } }
        public int Len { get { return _data.Length; } }
        public ulong DestAddress { get; set; }
        public ulong SourceAddress { get; set; }
        public byte DS { get { return (byte)DestAddress; } set { DestAddress = value; } }
        public byte SS { get { return (byte)SourceAddress; } set { SourceAddress = value; } }
        public string CryptoKey { get; set; }
        public bool Encrypt { get; set; }
        public bool ErrorOnLoad { get; private set; }

        public byte[] GetBytes4Send()
        {
            byte[] buf = new byte[HeadLength + _data.Length + 2];
            buf[0] = Start;
            buf[1] = DS;
            buf[2] = SS;
            buf[3] = Code;
            buf[4] = (byte)(Encrypt ? 1 : 0);
            buf[5] = (byte)_data.Length;
            buf[6] = (byte)(_data.Length >> 8);
            byte[] data = Encrypt ? Cipher(_data, CryptoKey) : _data;
            Array.Copy(data, 0, buf, HeadLength, data.Length);
            Array.Copy(Checksums.ModbusCRC16.Compute(buf, 0, buf.Length - 2), 0, buf, buf.Length - 2, 2);
            return buf;
        }

        /// <summary>Длина кадра, начало которого лежит в buf; -1, пока заголовок не принят целиком.</summary>
        public static int FrameLength(byte[] buf, int count)
        {
            if (count < HeadLength)
                return -1;
            return HeadLength + (buf[5] | buf[6] << 8) + 2;
        }

        /// <summary>Загружает кадр из принятых байтов. Кадр, не прошедший проверку, ставит ErrorOnLoad.</summary>
        public bool Load(byte[] frame)
        {
            ErrorOnLoad = true;
            if (frame == null || frame.Length < HeadLength + 2 || frame[0] != Start
                || FrameLength(frame, frame.Length) != frame.Length)
                return false;
            byte[] crc = Checksums.ModbusCRC16.Compute(frame, 0, frame.Length - 2);
            if (crc[0] != frame[frame.Length - 2] || crc[1] != frame[frame.Length - 1])
                return false;
            DS = frame[1];
            SS = frame[2];
            Code = frame[3];
            Encrypt = (frame[4] & 1) != 0;
            byte[] data = new byte[frame.Length - HeadLength - 2];
            Array.Copy(frame, HeadLength, data, 0, data.Length);
            if (Encrypt)
            {
                if (string.IsNullOrEmpty(CryptoKey))
                    return false;
                data = Cipher(data, CryptoKey);
            }
            Data = data;
            ErrorOnLoad = false;
            return true;
        }

        /// <summary>Поток RC4, наложенный на данные; повторное наложение возвращает исходные.</summary>
        public static byte[] Cipher(byte[] data, string cryptoKey)
        {
            byte[] key = KeyBytes(cryptoKey);
            byte[] s = new byte[256];
            for (int i = 0; i < 256; i++)
                s[i] = (byte)i;
            for (int i = 0, j = 0; i < 256; i++)
            {
                j = (j + s[i] + key[i % key.Length]) & 0xFF;
                byte t = s[i]; s[i] = s[j]; s[j] = t;
            }
            byte[] res = new byte[data.Length];
            for (int n = 0, i = 0, j = 0; n < data.Length; n++)
            {
                i = (i + 1) & 0xFF;
                j = (j + s[i]) & 0xFF;
                byte t = s[i]; s[i] = s[j]; s[j] = t;
                res[n] = (byte)(data[n] ^ s[(s[i] + s[j]) & 0xFF]);
            }
            return res;
        }

        private static byte[] KeyBytes(string cryptoKey)
        {
            string key = cryptoKey ?? "";
            bool hex = key.Length > 0 && key.Length % 2 == 0;
            foreach (char c in key)
                hex &= Uri.IsHexDigit(c);
            byte[] res = hex ? Utils.HexStringToBytes(key) : Encoding.ASCII.GetBytes(key);
            return res.Length == 0 ? new byte[1] : res;
        }
    }

    public enum Periods : byte { Year = 0, Month = 1, Day = 2, Hour = 3, Minute = 4, Second = 5 }

    /// <summary>Пункты текущих показаний в порядке битов маски команды 0xC2.</summary>
    public enum ActualReadings
    {
        Status = 0,
        Ap, Ap_T1, Ap_T2, Ap_T3, Ap_T4,
        Am, Am_T1, Am_T2, Am_T3, Am_T4,
        Rp, Rp_T1, Rp_T2, Rp_T3, Rp_T4,
        Rm, Rm_T1, Rm_T2, Rm_T3, Rm_T4,
        U, I, In, Cos, P, Q, F, S,
        Tarif, MagnetAndSeals, ShortStatus, Flags
    }

    /// <summary>Описание архива счетчика: период, длина записи, адрес и состав параметров.</summary>
    public class Journal
    {
        public Periods BasePeriod { get; set; }
        public int CountInBasePeriod { get; set; }
        public int RecLength { get; set; }
        public Periods AccuracyOf { get; set; }
        public uint Address { get; set; }
        public int RecCount { get; set; }
        public List<int> Parameters { get; } = new List<int>();

        /// <summary>Маска "0"/"1" по списку параметров: номера отмеченных параметров.</summary>
        public void AddParameters(string mask)
        {
            for (int i = 0; i < (mask ?? "").Length; i++)
                if (mask[i] == '1')
                    Parameters.Add(i);
        }
    }
}
