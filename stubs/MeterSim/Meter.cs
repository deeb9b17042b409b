// Стенд-ин (заменитель) счетчика SmartOn и концентратора (ССЧ): устройство, отвечающее на кадры Bin2.
// Здесь ядро: разбор запроса, адресация, сеанс доступа (0xA1), шифрование, идентификация, часы, перезапуск.
// Остальные команды — в Meter.*.cs по областям; каждая область регистрирует свои команды методом Register*.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Argo;
using Argo.Protocols;

namespace MeterSim
{
    /// <summary>Параметры стенд-ина (командная строка: [порт] [--dcc] [--image файл] [--session секунды] [--serial порт]).</summary>
    public class MeterOptions
    {
        public bool Dcc;
        public string ImageFile;
        public int SessionSeconds = 60;
        /// <summary>TCP-порт последовательной стороны (UART2, Meter.Serial.cs): -1 — нет, 0 — любой свободный.</summary>
        public int SerialPort = -1;

        /// <summary>Разбор командной строки; возвращает порт (по умолчанию 5000).</summary>
        public static int Parse(string[] args, out MeterOptions options)
        {
            options = new MeterOptions();
            int port = 5000;
            for (int i = 0; i < args.Length; i++)
            {
                if (args[i] == "--dcc") options.Dcc = true;
                else if (args[i] == "--image") options.ImageFile = args[++i];
                else if (args[i] == "--session") options.SessionSeconds = int.Parse(args[++i]);
                else if (args[i] == "--serial") options.SerialPort = int.Parse(args[++i]);
                else port = int.Parse(args[i]);
            }
            return port;
        }
    }

    public partial class Meter
    {
        /// <summary>Команда без сеанса доступа.</summary>
        private const int Free = -1;

        private class Command
        {
            public Func<byte[], int> Need;   // требуемый уровень доступа по данным запроса; Free — без сеанса
            public Func<byte[], Bin2> Run;   // ответ (Code и Data); null — молчать
            public bool Loader;              // команда загрузчика
        }

        private readonly Dictionary<byte, Command> _commands = new Dictionary<byte, Command>();
        private readonly Random _rnd = new Random();
        private readonly object _sync = new object();
        private int _replyFrom = -1;         // адрес SS ответа, если команда его задает (0x04)

        public Meter(MeterOptions options)
        {
            Options = options ?? new MeterOptions();
            Dcc = Options.Dcc;
            InitMemory(Options.ImageFile);
            RegisterCore();
            RegisterSerial();
            RegisterMemory();
            RegisterService();
            if (Dcc)
                RegisterConcentrator();
            else
            {
                RegisterReadings();
                RegisterOutputs();
                // Архивы (0x60, 0x64, 0x69) — последними: RegisterArchives оборачивает уже зарегистрированные команды.
                RegisterArchives();
            }
            _lastAdvance = DateTime.UtcNow;
            Reload();
            RestartTime = Now;
            if (Dcc)
                JournalAdd(0, 0);
        }

        /// <summary>Архивы счетчика (0x60, 0x64, 0x69): реализуется в отдельном файле Meter.Archives.cs.</summary>
        partial void RegisterArchives();

        public MeterOptions Options { get; private set; }
        public bool Dcc { get; private set; }

        #region Идентификация
        public byte Address = 1;
        /// <summary>Вторичный адрес (253 или F8..FD), 0 — не назначен.</summary>
        public byte SecondaryAddress;
        public uint Serial = 10512345;
        /// <summary>Версия ПО: символ [3] != '0' — есть DLMS, символ [4] '1'/'2'/'3' — тип микроконтроллера.</summary>
        public string Version = "32.12A";
        public uint Revision = 612;
        public uint HW = 3;
        public string LoaderVersion = "BTLDR 2.04";
        /// <summary>Вариант исполнения (0x44): бит 0 класс A, бит 1 класс R, бит 2 ИТ, бит 3 — 100 А, бит 6 сплит, бит 7 рассылка.</summary>
        public byte ManufFlags = 0x03;

        /// <summary>Версия, которую сообщает 0x0A [] (в загрузчике — версия загрузчика).</summary>
        public string ReportedVersion { get { return LoaderMode ? LoaderVersion : Version; } }
        /// <summary>Тип микроконтроллера по символу [4] версии: 1, 2, 3 или 0 (неизвестен).</summary>
        public int McuType { get { return Version.Length > 4 && Version[4] >= '1' && Version[4] <= '3' ? Version[4] - '0' : 0; } }
        public bool Is100A { get { return (ManufFlags & 8) != 0; } }
        /// <summary>Контрольная сумма ПО (0x44): CRC16 прошивки, а без нее — строки версии.</summary>
        public ushort ChecksumPO
        {
            get
            {
                byte[] fw = Firmware != null ? Firmware : Encoding.ASCII.GetBytes(Version);
                return Argo.Checksums.ModbusCRC16.Calc(fw, 0, fw.Length);
            }
        }
        #endregion

        #region Доступ
        /// <summary>Пароли уровней 0 (оператор), 1 (администратор), 2 (разработчик).</summary>
        public string[] Passwords = { "01010101", "02020202", "03030303" };
        private int? _level;
        private DateTime _sessionUntil;
        private int _pendingLevel = -1;
        private byte[] _pendingKey;
        private int _lastLevel;

        /// <summary>Уровень открытого сеанса доступа или null (сеанс не открыт или истек).</summary>
        public int? Session
        {
            get { return _level != null && DateTime.UtcNow < _sessionUntil ? _level : null; }
        }

        private void CloseSession()
        {
            _level = null;
            _pendingLevel = -1;
        }

        /// <summary>Ключ шифрования уровня: текст пароля, для разработчика — строка версии.</summary>
        private string KeyOf(int level)
        {
            return level >= 2 ? ReportedVersion : Passwords[level];
        }

        /// <summary>Свертка пароля с ключом по правилу SmartOn.CalcOpenPass.</summary>
        private static byte[] PassHash(byte[] key, string password)
        {
            byte[] p = Utils.HexStringToBytes(password);
            byte[] data = { key[0], key[1], key[2], key[3], p[3], p[2], p[1], p[0] };
            uint h = 0;
            foreach (byte b in data)
                h = b + (h << 9 | h >> 23);
            return BitConverter.GetBytes(h);
        }

        private Bin2 OpenChannel(byte[] d)
        {
            if (d.Length == 1)
            {
                if (d[0] > 2)
                    return Error(2);
                _lastLevel = d[0];
                _pendingKey = new byte[4];
                _rnd.NextBytes(_pendingKey);
                bool open = Session == d[0];
                _pendingLevel = open ? -1 : d[0];
                return Ok(Cat(new[] { (byte)(open ? 1 : 0) }, _pendingKey));
            }
            if (d.Length != 4)
                return Error(7);
            if (_pendingLevel < 0)
                return Error(3);
            int level = _pendingLevel;
            _pendingLevel = -1;
            if (!PassHash(_pendingKey, Passwords[level]).SequenceEqual(d))
                return Error(8);
            _level = level;
            _sessionUntil = DateTime.UtcNow.AddSeconds(Options.SessionSeconds);
            return Ok((byte)level);
        }
        #endregion

        #region Часы
        /// <summary>Смещение часов устройства от часов ПК.</summary>
        public TimeSpan ClockOffset;
        /// <summary>Часы устанавливались командой 0x02.</summary>
        public bool ClockSet;
        public DateTime Now { get { return DateTime.Now + ClockOffset; } }
        public DateTime RestartTime { get; private set; }

        /// <summary>Летнее время по правилу перехода из конфигурации (часы, день, месяц перехода на летнее и на зимнее).</summary>
        public bool Summer
        {
            get
            {
                int o = Dcc ? 17 : 23;
                if (!ConfigValid || Cfg.Skip(o).Take(6).All(b => b == 0))
                    return false;
                DateTime t = Now;
                try
                {
                    DateTime on = new DateTime(t.Year, Cfg[o + 2], Cfg[o + 1], Cfg[o], 0, 0);
                    DateTime off = new DateTime(t.Year, Cfg[o + 5], Cfg[o + 4], Cfg[o + 3], 0, 0);
                    return on < off ? t >= on && t < off : t >= on || t < off;
                }
                catch (ArgumentException) { return false; }
            }
        }

        private Bin2 GetDateTime(byte[] d)
        {
            DateTime t = Now;
            return Ok(Cat(new[] { (byte)(Summer ? 1 : 0) }, Bcd6(t)));
        }

        private Bin2 SetDateTime(byte[] d)
        {
            if (d.Length != 6 || d.Any(b => (b & 0x0F) > 9 || b >> 4 > 9))
                return Error(2);
            byte[] v = Utils.BCDToBytes(d);
            DateTime t;
            try { t = new DateTime(2000 + v[0], v[1], v[2], v[3], v[4], v[5]); }
            catch (ArgumentException) { return Error(2); }
            Advance();
            ClockOffset = t - DateTime.Now;
            ClockSet = true;
            if (Dcc)
            {
                _faultMinute = -1;
                JournalAdd(2, 0);
            }
            return Ok(0);
        }
        #endregion

        /// <summary>Перезапуск (0xA5, выход из загрузчика): сеанс и вторичный адрес сброшены, конфигурация перечитана.</summary>
        private void Restart()
        {
            Advance();
            CloseSession();
            SecondaryAddress = 0;
            TestStop();
            RestartTime = Now;
            AdeRestarts++;
            AdeReason = 3;
            if (Dcc)
            {
                JournalAdd(1, 0);
                JournalAdd(0, 0);
            }
            Reload();
        }

        private void RegisterCore()
        {
            On(0x01, 0, GetDateTime);
            On(0x02, 1, SetDateTime);
            On(0x03, Free, d => Ok(BitConverter.GetBytes(Serial)));
            On(0x04, Free, SetNetAdr);
            On(0x0A, Free, GetVersion);
            On(0xA1, Free, OpenChannel);
            On(0xA5, 1, d => { Restart(); return Ok(0); });
            On(0xA6, 1, d => { Reload(); return Ok(0); });
            if (!Dcc)
                On(0x44, Free, d => Ok(Cat(new[] { ManufFlags }, BitConverter.GetBytes(ChecksumPO))));
        }

        private Bin2 GetVersion(byte[] d)
        {
            if (d.Length == 0)
                return Ok(Encoding.ASCII.GetBytes(ReportedVersion));
            switch (d[0])
            {
                case 0: return Ok(Encoding.ASCII.GetBytes(LoaderVersion));
                case 1: return Ok(BitConverter.GetBytes(Revision));
                case 2: return Ok(BitConverter.GetBytes(HW));
            }
            return Error(2);
        }

        /// <summary>
        /// 0x04: на 255 [net, 0x32, SN] — при совпадении номера вторичный адрес net и ответ с него, иначе молчание;
        /// [] на вторичный адрес — выход из вторичной адресации, ответ с основного; [] на 255 — выход молча.
        /// </summary>
        private Bin2 SetNetAdr(byte[] d)
        {
            if (d.Length == 0)
            {
                bool broadcast = _requestDS == 255;
                SecondaryAddress = 0;
                _replyFrom = Address;
                return broadcast ? null : Ok(Address);
            }
            byte net = d[0];
            if (d.Length != 6 || d[1] != 0x32 || !(net == 253 || net >= 0xF8 && net <= 0xFD))
                return Error(2);
            if (BitConverter.ToUInt32(d, 2) != Serial)
                return null;
            SecondaryAddress = net;
            _replyFrom = net;
            return Ok(net);
        }

        #region Обработка запроса
        private byte _requestDS;

        /// <summary>Регистрирует команду: need — уровень доступа по данным запроса (Free — без сеанса).</summary>
        private void On(byte code, Func<byte[], int> need, Func<byte[], Bin2> run, bool loader = false)
        {
            _commands[code] = new Command { Need = need, Run = run, Loader = loader };
        }

        private void On(byte code, int need, Func<byte[], Bin2> run, bool loader = false)
        {
            On(code, d => need, run, loader);
        }

        /// <summary>Кадр запроса → кадр ответа (null — молчать). Расшифровка ключом уровня сеанса.</summary>
        public byte[] HandleFrame(byte[] frame)
        {
            lock (_sync)
            {
                Bin2 answer = Handle(Decode(frame));
                return answer == null ? null : answer.GetBytes4Send();
            }
        }

        private Bin2 Decode(byte[] frame)
        {
            if (frame.Length < Bin2.HeadLength || (frame[4] & 1) == 0)
                return new Bin2(frame);
            // Открытие канала шифрованным кадром: уровень узнается по ключу, которым он расшифровывается.
            if (frame[3] == 0xA1 && Bin2.FrameLength(frame, frame.Length) == Bin2.HeadLength + 3)
                for (int l = 0; l < 3; l++)
                {
                    Bin2 b = new Bin2(frame, KeyOf(l));
                    if (!b.ErrorOnLoad && b.Data[0] == l)
                        return b;
                }
            int level = frame[3] == 0xA1 && _pendingLevel >= 0 ? _pendingLevel : Session ?? _lastLevel;
            return new Bin2(frame, KeyOf(level));
        }

        /// <summary>Единственный вход устройства: ответ на запрос или null (молчание). Не зависит от транспорта.</summary>
        public Bin2 Handle(Bin2 request)
        {
            lock (_sync)
            {
                if (request == null || request.ErrorOnLoad)
                    return null;
                byte ds = request.DS;
                if (ds != Address && ds != 255 && (SecondaryAddress == 0 || ds != SecondaryAddress))
                    return null;
                _requestDS = ds;
                _replyFrom = -1;
                Bin2 answer = Dispatch(request);
                if (answer == null)
                    return null;
                answer.DS = request.SS;
                answer.SS = _replyFrom >= 0 ? (byte)_replyFrom
                    : ds != 255 ? ds : SecondaryAddress != 0 ? SecondaryAddress : Address;
                answer.Encrypt = request.Encrypt;
                answer.CryptoKey = request.CryptoKey;
                return answer;
            }
        }

        private Bin2 Dispatch(Bin2 request)
        {
            Command c;
            _commands.TryGetValue(request.Code, out c);
            if (LoaderMode)
                return c != null && (c.Loader || request.Code == 0x0A) ? c.Run(request.Data) : Error(1);
            if (c == null)
                return Error(1);
            int need = c.Need(request.Data);
            int? level = Session;
            if (need != Free && level == null)
                return null;
            if (level != null)
                _sessionUntil = DateTime.UtcNow.AddSeconds(Options.SessionSeconds);
            if (level < need)
                return Error(8);
            if (c.Loader)
                return Error(3);
            Advance();
            return c.Run(request.Data);
        }

        private static Bin2 Ok(params byte[] data)
        {
            return new Bin2 { Code = 0, Data = data };
        }

        private static Bin2 Error(byte code)
        {
            return new Bin2 { Code = code };
        }

        private static byte[] Cat(params byte[][] parts)
        {
            return parts.SelectMany(p => p).ToArray();
        }
        #endregion
    }
}
