/*
 * Drives one electricity meter over a Bin2 frame protocol through an IOStream: it opens an
 * authenticated session, reads identity and configuration, takes live measurements, switches
 * calibration mode, restarts the device and sets its clock. Every exchange builds a Bin2 query
 * keyed with DefPass and addressed to NetAdress, and most go through Query_Execution, which on a
 * missed reply reopens the session once and resends. OpenConnect starts a session: it reads the
 * version first if none is known, answers the device's key challenge with CalcOpenPass and sets
 * OpenExchange. OpenExchange has a one-shot timer that clears the flag after AutoCloseAccess
 * milliseconds. NetAdress, NetOnSerial, Version and Revision are shared state that replies update,
 * and addresses 0xF8 to 0xFD trigger secondary addressing by serial number before a retry.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Argo.Protocols;

namespace Argo.Devices.SmartOn
{
    /// <summary>
    /// Only configuration fields are serialized; the session flag, its timer, the password and the
    /// journal state are marked NonSerialized and are not stored with the object.
    /// </summary>
    [Serializable]
    public class SmartOn
    {
        /// <summary>
        /// Result codes as they appear in a reply's Code byte; 0 means success, and
        /// ImpossibleRunOnThisTime is the one value that ActualReadings and GetFi answer by
        /// retrying.
        /// </summary>
        public enum ErrorCode : byte
        {
            Ok = 0,
            UnknownCommand = 1,
            IncorrectData = 2,
            ImpossibleRun = 3,
            DataNot = 4,
            ImpossibleRunOnThisTime = 5,
            BrokenDevice = 6,
            IncorrectCommand = 7,
            InsufficientAccess = 8,
            Unsupported = 9
        }
        /// <summary>
        /// Set by InitMeter from bit 3 of the configuration reply; variant_100A doubles the current
        /// scale in ActualReadings.
        /// </summary>
        [Serializable]
        public enum DeviceKind
        {
            variant_60A = 0,
            variant_100A
        }
        /// <summary>
        /// Sent as the single data byte of the first 0xA1 request in OpenConnect; UnSetVerification
        /// treats a null AccType as a cue to borrow Администратор for one operation.
        /// </summary>
        [Serializable]
        public enum AccessType : byte
        {
            Пользователь = 0,
            Администратор,
        }
        /// <summary>
        /// Mode byte read and written with command 0x42 by GetCalibration, SetVerification and
        /// UnSetVerification; UnSetVerification writes Normal (0).
        /// </summary>
        [Serializable]
        public enum CalibrType : byte
        {
            Normal = 0x00,
            Active = 0x01,
            Reactive = 0x02,
            Rtc = 0x03
        }
        /// <summary>
        /// Thirty-two fixed display labels, in a fixed order, exposed to callers as a read-only
        /// array reference.
        /// </summary>
        public readonly string[] IndicatorItems = new string[]{
                #region Перечень состояний индикатора
                "Активная энергия (прямое направление)", "Активная энергия (прямое направление, тариф 1)", "Активная энергия (прямое направление, тариф 2)",
                "Активная энергия (прямое направление, тариф 3)","Активная энергия (прямое направление, тариф 4)", 
                "Активная энергия (обратное направление)", "Активная энергия (обратное направление, тариф 1)",
                "Активная энергия (обратное направление, тариф 2)", "Активная энергия (обратное направление, тариф 3)",
                "Активная энергия (обратное направление, тариф 4)", 
                "Реактивная энергия (прямое направление)", "Реактивная энергия (прямое направление, тариф 1)",
                "Реактивная энергия (прямое направление, тариф 2)", "Реактивная энергия (прямое направление, тариф 3)",
                "Реактивная энергия (прямое направление, тариф 4)", 
                "Реактивная энергия (обратное направление)", "Реактивная энергия (обратное направление, тариф 1)",
		        "Реактивная энергия (обратное направление, тариф 2)",
		        "Реактивная энергия (обратное направление, тариф 3)",
                "Реактивная энергия (обратное направление, тариф 4)", 
                "Напряжение","Ток",
		        "Активная мощность", "Реактивная мощность", "Полная мощность","Коэффициент мощности", 
                "Частота",
		        "Дата", "Время", 
                "Текущий тариф",
		        "Состояние датчика магн. поля и эл. пломб",
                "Статус"
                #endregion
                };

        [NonSerialized]
        private Journal[] _journals = new Journal[0];

        [NonSerialized]
        private Map _deviceMap;

        // Set while UseSecondaryAddress runs InitMeter, whose version read may call it again.
        [NonSerialized]
        private bool _usingSecondary;

        /// <summary>
        /// Address 255 is replaced by the replying device's address in OpenConnect unless AlwaysFF
        /// is set; the 58000 ms auto-close value also creates the timer, because it goes through
        /// the AutoCloseAccess setter.
        /// </summary>
        public SmartOn()
        {
            NetAdress = 255;
            Protocol = ProtocolType.Bin2;
            Kind = DeviceKind.variant_60A;
            Have_IT = false;
            AccType = AccessType.Пользователь;
            AutoCloseAccess = 58000;
        }

        /// <summary>
        /// Copies one Map.BD descriptor into a Journal: period type, count per period, record
        /// length, address and record count map directly. The accuracy period is LenHead minus one,
        /// so LenHead 3 gives Periods value 2. The BString parameter list is added last.
        /// </summary>
        private Journal CreateJournal(Map.BD bd)
        {
            Journal journal = new Journal();
            journal.BasePeriod = (Periods)bd.Type_Per;
            journal.CountInBasePeriod = bd.CountByPer;
            journal.RecLength = bd.LenRec;
            journal.AccuracyOf = (Periods)(byte)(bd.LenHead - 1);
            journal.Address = bd.Adr;
            journal.RecCount = bd.CountAll;
            journal.AddParameters(bd.BString);
            return journal;
        }

        public ProtocolType Protocol { get; set; }

        /// <summary>
        /// Filled by ReadSerial; UseSecondaryAddress receives it to select the device, and
        /// callDebugMsg attaches it to every message.
        /// </summary>
        public uint Serial { get; set; }

        /// <summary>
        /// Hex text of the access password; CalcOpenPass accepts only text that parses to exactly
        /// four bytes.
        /// </summary>
        [NonSerialized]
        private string _password = string.Empty;
        private AccessType? _accType;
        /// <summary>
        /// Changing the level forces OpenExchange to false, so the session counts as closed until
        /// the next handshake; assigning the same value leaves the flag alone.
        /// </summary>
        public AccessType? AccType 
        {
            get
            {
                return _accType;
            }
            set
            {
                if (_accType != value)
                    OpenExchange = false;
                _accType = value;
            }
        }

        /// <summary>
        /// When true, an address of 0xFF is kept even if the device answers from another address.
        /// </summary>
        public bool AlwaysFF { get; set; }

        /// <summary>
        /// Address reported by command 0x05 in ReadNet, 0 when unknown; Restart and
        /// UnuseSecondaryAddress fall back to it.
        /// </summary>
        public byte NetOnSerial { get; private set; }
        public byte NetAdress { get; set; }
        public string Version { get; set; }
        /// <summary>
        /// Firmware revision from ReadOSVersion, 0 until read; GetFi needs at least 341 and
        /// ReadStatus at least 362.
        /// </summary>
        public uint Revision { get; private set; }

        [NonSerialized]
        private System.Timers.Timer _OpenCloseTimer = null;
        [NonSerialized]
        private bool _openExchange;
        private uint _autoCloseAccess = 58000;
        /// <summary>
        /// Setting true starts a one-shot timer, so the flag drops back to false after
        /// AutoCloseAccess milliseconds; setting false stops it. The timer is created lazily here
        /// or in AutoCloseAccess, whichever runs first.
        /// </summary>
        public bool OpenExchange 
        {
            get
            {
                return _openExchange;
            }
            set
            {
                _openExchange = value;
                if (_OpenCloseTimer == null)
                {
                    _OpenCloseTimer= new System.Timers.Timer(){ AutoReset = false };
                    _OpenCloseTimer.Interval = _autoCloseAccess;
                    _OpenCloseTimer.Elapsed += _OpenCloseTimer_Elapsed;
                }
                if (_openExchange)
                    _OpenCloseTimer.Start();
                else
                    _OpenCloseTimer.Stop();
            }
        }
        public DeviceKind Kind { get; private set; }
        public bool Have_IT { get; private set; }

        /// <summary>
        /// Updates the timer interval at once, creating the timer if needed, so a later
        /// OpenExchange = true uses the new value.
        /// </summary>
        public uint AutoCloseAccess
        {
            get
            {
                return _autoCloseAccess;
            }
            set
            {
                _autoCloseAccess = value;
                if (_OpenCloseTimer == null)
                {
                    _OpenCloseTimer = new System.Timers.Timer() { AutoReset = false };
                    _OpenCloseTimer.Elapsed += _OpenCloseTimer_Elapsed;
                }
                _OpenCloseTimer.Interval = _autoCloseAccess;
            }
        }

        /// <summary>
        /// Serves both as the frame CryptoKey of every query and as the hex source for
        /// CalcOpenPass.
        /// </summary>
        public string DefPass
        {
            get
            {
                return _password;
            }
            set
            {
                _password = value;
            }
        }

        private Map DeviceMap
        {
            get
            {
                return _deviceMap;
            }
            set
            {
                _deviceMap = value;
            }
        }

        #region Calc Open Pass
        //просчет открывающего пароля
        protected byte[] CalcOpenPass(AccessType type, byte[] key)
        {
            // Derives the 4-byte answer to the device's challenge by folding the four key bytes,
            // then the password bytes in reverse order, into a 32-bit accumulator. An empty or
            // wrong-length password yields an empty array; OpenConnect then fails when it reads
            // p[0].
            if (_password.Length == 0)
                return new byte[0];

            // Two hex digits make one byte, so only a password whose length halves to four, such
            // as eight hex characters, gets past this check.
            byte[] pass = new byte[_password.Length / 2];
            if (pass.Length != 4)
                return new byte[0];

            for (int i = 0; i < pass.Length; i++)
                pass[i] = Convert.ToByte(_password.Substring(i * 2, 2), 16);

            // Example: password "0A0B0C0D" parses to 0A 0B 0C 0D and is appended after the key
            // bytes as 0D 0C 0B 0A.
            byte[] data = new byte[8] { key[0], key[1], key[2], key[3],
                pass[3], pass[2], pass[1], pass[0] };

            uint auth_pass = 0;
            int forShift = 0x20;
            // Each step rotates the accumulator left by 9 within 32 bits (forShift is 32) and adds
            // the next byte; first bytes 1 and 2 give 1, then 2 + (1 << 9) = 514.
            for (int i = 0; i < data.Length; i++)
                auth_pass = (uint)data[i] + ((auth_pass << 9) | (auth_pass >> (forShift - 9)));

            // The bytes come out in BitConverter's platform order, and callers send them as p[0]
            // to p[3] in that order.
            return BitConverter.GetBytes(auth_pass);
        }
        #endregion

        public event DebugMsg OnDebugMsg;

        /// <summary>
        /// Raised on a thread-pool thread once the auto-close interval passes; clearing the flag
        /// through the property also stops the timer.
        /// </summary>
        private void _OpenCloseTimer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            OpenExchange = false;
        }

        /// <summary>
        /// Sends one query under a lock on io, so callers sharing a stream don't interleave frames.
        /// A null reply while an answer is awaited gets one recovery: wait 5 s, reopen with
        /// OpenConnect, then resend with retried = true. A second null reply is returned as null,
        /// and a failed reopen returns null at once.
        /// </summary>
        public virtual IArgoProtocol Query_Execution(IOStream io,
            Bin2 query, bool wait_answer = true, bool anotherNet = false, int destAdr = -1)
        {
            Bin2 ret;
            bool retried = false;
            do
            {
                lock (io)
                {
                    ret = io.Query_Execution(query, wait_answer, anotherNet, destAdr, retried) as Bin2;
                }
                if (ret == null && wait_answer && !retried)
                {
                    callDebugMsg(DateTime.Now.ToString("O") + " Пробуем открыть канал");
                    System.Threading.Thread.Sleep(5000);
                    string ses;
                    if (!OpenConnect(io, out ses))
                        return null;
                    retried = true;
                    continue;
                }
                break;
            } while (true);
            return ret;
        }

        /// <summary>
        /// Stream-driven form of the handshake: each yield hands back a frame for the caller to
        /// send. After resuming, the fields it reads come from the same answer object, so the
        /// caller must load each reply into it before continuing. Nothing is yielded if a session
        /// is already open or if answer isn't a Bin2.
        /// </summary>
        public IEnumerable<byte[]> OpenConnect(IArgoProtocol answer)
        {
            Bin2 bin = answer as Bin2;
            if (this.OpenExchange)
                yield break;
            if (bin == null)
                yield break;

            Bin2 buf = new Bin2();
            buf.CryptoKey = this.DefPass;
            buf.DS = this.NetAdress;
            buf.Code = 0xA1;
            buf.Data = new byte[] { (byte)this.AccType.Value };
            yield return buf.GetBytes4Send();

            // The challenge reply needs at least 5 data bytes (status plus a 4-byte key) and
            // success code 0.
            if (bin.Len < 5 || bin.Code > 0)
            {
                this.OpenExchange = false;
                yield break;
            }
            if (this.NetAdress == 0xFF && bin.SS != 0xFF && this.AlwaysFF == false)
            {
                NetAdress = bin.SS;
            }
            // dans[7] is the lowest bit of the status byte, since the string runs most significant
            // first. For example, 0x05 gives "00000101", so access is already granted and no
            // password is sent.
            string dans = Convert.ToString(bin.Data[0], 2).PadLeft(8, '0');
            if (dans[7] == '1')
            {
                this.OpenExchange = true;
                yield break;
            }
            byte[] p = CalcOpenPass(this.AccType.Value, 
                                    new byte[] { bin.Data[1], bin.Data[2], bin.Data[3], bin.Data[4] });

            buf.DS = this.NetAdress;
            buf.Code = 0xA1;
            buf.Data = new byte[] { p[0], p[1], p[2], p[3] };
            yield return buf.GetBytes4Send();

            // Code 0 opens the session; any other code leaves it closed.
            if (bin.Code == 0)
            {
                this.OpenExchange = true;
                System.Threading.Thread.Sleep(100);
                yield break;
            }
            this.OpenExchange = false;
            yield break;
        }

        /// <summary>
        /// Blocking handshake: it makes sure Version is known, then sends the access level with
        /// 0xA1. It either finds access already open or answers the 4-byte key with CalcOpenPass.
        /// After a successful password exchange it also refreshes NetOnSerial through ReadNet. Any
        /// exception, including one from a null AccType, lands in the catch and returns false.
        /// </summary>
        public virtual bool OpenConnect(IOStream IOS, out string sMess)
        {
            sMess = string.Empty;
            // Skipped once Version is set, so the version request runs only on the first connect
            // or after Version is cleared.
            if (string.IsNullOrEmpty(this.Version))
                if (!this.ReadOSVersion(IOS))
                {
                    sMess = "Соединение не установлено. Не прочитал версию.";
                    callDebugMsg(DateTime.Now.ToString("O") + " -SmartOn- " + sMess + " - " + (this.AccType.HasValue ? this.AccType.ToString() : "Разраб.")); 
                    return false;
                }

            do
            {
                System.Threading.Thread.Sleep(100);
                Bin2 at = new Bin2();
                at.CryptoKey = this.DefPass;
                at.DS = this.NetAdress;
                at.Code = 0xA1;

                try
                {
                    at.Data = new byte[] { (byte)this.AccType.Value };
                    Bin2 b = IOS.Query_Execution(at) as Bin2;
                    if (b != null && b.Len > 0)
                    {
                        // Exactly 5 data bytes are expected; any other length fails without
                        // sending a password.
                        if (b.Data.Length == 5)
                        {
                            #region access
                            if (this.NetAdress == 0xFF && b.SS != 0xFF && this.AlwaysFF == false)
                            {
                                NetAdress = b.SS;
                            }
                            // Bit 0 of the status byte means access is already granted; Data[1] to
                            // Data[4] are the challenge key.
                            System.Collections.BitArray block = new System.Collections.BitArray(new byte[] { b.Data[0] });
                            if (block[0])
                            {
                                sMess = "Соединение установлено";
                                callDebugMsg(DateTime.Now.ToString("O") + " -SmartOn- уже открыт - " + (this.AccType.HasValue ? this.AccType.ToString() : "Разраб.")); 
                                OpenExchange = true;
                                return true;
                            }
                            byte[] p = CalcOpenPass(this.AccType.Value, new byte[] { b.Data[1], b.Data[2], b.Data[3], b.Data[4] });

                            #region autorisation
                            at.DS = this.NetAdress;
                            at.Code = 0xA1;
                            at.Data = new byte[] { p[0], p[1], p[2], p[3] };
                            System.Threading.Thread.Sleep(100);
                            // Only the reply code counts in the password step: no reply fails with
                            // a general message, and a non-zero code is reported as a wrong
                            // password.
                            b = IOS.Query_Execution(at) as Bin2;
                            if (b != null)
                            {
                                if (b.Code == 0)
                                {
                                    sMess = "Соединение установлено";
                                    callDebugMsg(DateTime.Now.ToString("O") + " -SmartOn- открыт - " + (this.AccType.HasValue ? this.AccType.ToString() : "Разраб.")); 
                                    OpenExchange = true;
                                    System.Threading.Thread.Sleep(100);
                                    ReadNet(IOS);
                                    return true;
                                }
                                sMess = "Соединение не установлено. Пароль неверный.";
                                callDebugMsg(DateTime.Now.ToString("O") + " -SmartOn- " + sMess + " - " + (this.AccType.HasValue ? this.AccType.ToString() : "Разраб.")); 
                                OpenExchange = false;
                            }
                            else
                            {
                                sMess = "Соединение не установлено.";
                                callDebugMsg(DateTime.Now.ToString("O") + " -SmartOn- " + sMess + " - " + (this.AccType.HasValue ? this.AccType.ToString() : "Разраб.")); 
                            }
                            #endregion
                            return false;
                            #endregion
                        }
                        else
                        {
                            sMess = "Соединение не установлено. Неверная длина ответа.";
                            callDebugMsg(DateTime.Now.ToString("O") + " -SmartOn- " + sMess + " - " + (this.AccType.HasValue ? this.AccType.ToString() : "Разраб.")); 
                            OpenExchange = false;
                            return false;
                        }
                    }
                    else
                    {
                        // With no reply at an address from 0xF8 to 0xFD, the device is selected
                        // again by serial number through UseSecondaryAddress, and the whole
                        // request is repeated.
                        if (this.NetAdress > 0xF7 && this.NetAdress < 0xFE)
                        {
                            if (!UseSecondaryAddress(IOS, this.Serial, this.NetAdress))
                            {
                                sMess = "Запрос на подключение - ошибка вторичной адресации";
                                callDebugMsg(DateTime.Now.ToString("O") + " -SmartOn- " + sMess + " - " + (this.AccType.HasValue ? this.AccType.ToString() : "Разраб.")); 
                                OpenExchange = false;
                                return false;
                            }
                            continue;
                        }
                        else
                        {
                            sMess = "Нет ответа от устройства.";
                            callDebugMsg(DateTime.Now.ToString("O") + " -SmartOn- " + sMess + " - " + (this.AccType.HasValue ? this.AccType.ToString() : "Разраб.")); 
                            OpenExchange = false;
                            return false;
                        }
                    }
                }
                catch
                {
                    sMess = "Запрос на подключение - ошибка!!!";
                    callDebugMsg(DateTime.Now.ToString("O") + " -SmartOn- " + sMess + " - " + (this.AccType.HasValue ? this.AccType.ToString() : "Разраб.")); 
                    OpenExchange = false;
                    return false;
                }
            } while (true);
        }

        /// <summary>
        /// Reads the version text with 0x0a and no data, then the revision with 0x0a and data byte
        /// 1. The first request calls io directly, so a missed reply skips the recovery in
        /// Query_Execution. That recovery calls OpenConnect, which would come back here while
        /// Version is still empty.
        /// </summary>
        public virtual bool ReadOSVersion(IOStream io)
        {
            System.Threading.Thread.Sleep(100);
            Bin2 query;
            Bin2 answer;
            do
            {
                query = new Bin2()
                {
                    Code = 0x0a,
                    CryptoKey = this.DefPass,
                    DestAddress = this.NetAdress,
                    SourceAddress = 0
                };
                answer = io.Query_Execution(query) as Bin2;
                if (answer != null && !answer.ErrorOnLoad && answer.Code == 0)
                {
                    break;
                }
                // Only secondary addresses 0xF8 to 0xFD get a re-selection and retry; any other
                // failure returns false and leaves Version unchanged.
                if (this.NetAdress > 0xF7 && this.NetAdress < 0xFE)
                {
                    if (!UseSecondaryAddress(io, this.Serial, this.NetAdress))
                    {
                        string sMess = "Запрос на подключение - ошибка вторичной адресации";
                        callDebugMsg(DateTime.Now.ToString("O") + " -SmartOn- " + sMess + " - " + (this.AccType.HasValue ? this.AccType.ToString() : "Разраб.")); 
                        OpenExchange = false;
                        return false;
                    }
                    continue;
                }
                return false;
            } while (true);
            // Version is set before the revision request, so a reconnect started inside that
            // request finds it set and skips ReadOSVersion. Revision is reset to 0, so a failed
            // revision read keeps the revision-gated features off.
            Version = Encoding.ASCII.GetString(answer.Data);
            Revision = 0;

            System.Threading.Thread.Sleep(100);
            query = new Bin2()
            {
                Code = 0x0a,
                CryptoKey = this.DefPass,
                DestAddress = this.NetAdress,
                SourceAddress = 0,
                Data = new byte[]{1}
            };
            answer = Query_Execution(io, query) as Bin2;
            if (answer == null || answer.ErrorOnLoad || answer.Code != 0 || answer.Data.Length < 4)
                return false;
            // Taken from the first 4 data bytes in BitConverter order; bytes 55 01 00 00 give 341
            // on a little-endian host.
            Revision = BitConverter.ToUInt32(answer.Data, 0);

            return true;
        }

        /// <summary>
        /// Queries command 0x05 with one zero data byte and stores the first reply byte as
        /// NetOnSerial. Any failure or empty reply resets it to 0, which Restart and
        /// UnuseSecondaryAddress read as unknown.
        /// </summary>
        public virtual void ReadNet(IOStream io)
        {
            Bin2 query = new Bin2()
            {
                Code = 0x05,
                CryptoKey = this.DefPass,
                DestAddress = this.NetAdress,
                SourceAddress = 0,
                Data = new byte[1]
            };
            System.Threading.Thread.Sleep(200);
            query = Query_Execution(io, query) as Bin2;
            if (query == null || query.ErrorOnLoad || query.Code != 0 || query.Data == null || query.Data.Length == 0)
            {
                NetOnSerial = 0;
                return;
            }
            NetOnSerial = query.Data[0];
        }

        /// <summary>
        /// Reads the 4-byte serial with 0x03 and takes the reply's source address as NetAdress when
        /// it differs, regardless of AlwaysFF.
        /// </summary>
        public virtual bool ReadSerial(IOStream io)
        {
            System.Threading.Thread.Sleep(100);
            Bin2 query = new Bin2()
            {
                Code = 0x03,
                CryptoKey = this.DefPass,
                DestAddress = this.NetAdress,
                SourceAddress = 0
            };
            query = Query_Execution(io, query) as Bin2;
            if (query == null || query.ErrorOnLoad || query.Code != 0 || query.Data.Length < 4)
                return false;
            if (query.SourceAddress != this.NetAdress)
                this.NetAdress = (byte)query.SourceAddress;
            Serial = BitConverter.ToUInt32(query.Data, 0);
            return true;
        }

        /// <summary>
        /// Runs the version, serial and configuration (0x44) reads in that order and stops at the
        /// first failure. Because ReadSerial may change NetAdress, the 0x44 query goes to the
        /// address that ReadSerial settles on.
        /// </summary>
        public bool InitMeter(IOStream io)
        {
            if (!ReadOSVersion(io))
                return false;
            if (!ReadSerial(io))
                return false;
            Bin2 query = new Bin2()
            {
                Code = 0x44,
                CryptoKey = this.DefPass,
                DestAddress = this.NetAdress,
                SourceAddress = 0
            };
            System.Threading.Thread.Sleep(100);
            query = Query_Execution(io, query) as Bin2;
            
            if (query == null || query.ErrorOnLoad || query.Code != 0 || query.Data.Length == 0)
                return false;
            // Bit 3 of the first data byte selects variant_100A and bit 2 sets Have_IT; 0x0C sets
            // both, while 0x04 gives variant_60A with Have_IT.
            this.Kind = (query.Data[0] & 8) > 0 ? SmartOn.DeviceKind.variant_100A : SmartOn.DeviceKind.variant_60A;
            this.Have_IT = (query.Data[0] & 4) > 0;

            return true;
        }

        /// <summary>
        /// Command 0x42 without data reads the mode. A stream error, an error code or an empty
        /// reply gives null. The byte is cast unchecked, so values above Rtc come back as unnamed
        /// CalibrType values.
        /// </summary>
        public virtual CalibrType? GetCalibration(IOStream io)
        {
            System.Threading.Thread.Sleep(100);
            Bin2 query = new Bin2()
            {
                Code = 0x42,
                SourceAddress = 0,
                CryptoKey = this.DefPass,
                DestAddress = this.NetAdress
            };
            Bin2 answer = Query_Execution(io, query) as Bin2;
            if (io.IsError == true || answer == null || answer.Code > 0 || answer.Data.Length == 0)
            {
                return null;
            }
            else
                return (CalibrType)answer.Data[0];
        }

        /// <summary>
        /// Reads the mode first and returns true without writing if it already equals calibr.
        /// Otherwise it resends the same 0x42 query with the mode as its one data byte. A failed
        /// read returns false without attempting the write.
        /// </summary>
        public virtual bool SetVerification(IOStream io, CalibrType calibr)
        {
            bool result = false;
            Bin2 query = new Bin2()
            {
                Code = 0x42,
                SourceAddress = 0,
                CryptoKey = this.DefPass,
                DestAddress = this.NetAdress
            };
            System.Threading.Thread.Sleep(100);
            Bin2 answer = Query_Execution(io, query) as Bin2;
            if (io.IsError == true || answer == null || answer.Code > 0 || answer.Data.Length==0)
            {
                goto end;
            }
            else if (answer.Data[0] == (byte)calibr)
            {
                result = true;
                goto end ;
            }
            query.Data = new byte[1] { (byte)calibr };
            answer = Query_Execution(io, query) as Bin2;
            if (io.IsError == true || answer == null || answer.Code > 0)
            {
                goto end;
            }
            result = true;
        end:
            return result;
        }

        /// <summary>
        /// Same read-then-write as SetVerification, with mode 0 (Normal) as the target.
        /// </summary>
        public virtual bool UnSetVerification(IOStream io)
        {
            bool result = false;
            
            // With no access level set, the exchange runs as Администратор with a fixed default
            // password, and the level is set back to null at end. Both assignments go through the
            // AccType setter, so the session flag is cleared each time.
            bool AT_reset = AccType == null;
            if (AT_reset)
            {
                AccType = AccessType.Администратор;
                DefPass = "02020202";
            }
            System.Threading.Thread.Sleep(100);
            Bin2 query = new Bin2()
            {
                Code = 0x42,
                SourceAddress = 0,
                CryptoKey = this.DefPass,
                DestAddress = this.NetAdress
            };
            Bin2 answer = Query_Execution(io, query) as Bin2;
            if (io.IsError == true || answer == null || answer.Code > 0 || answer.Data.Length == 0)
            {
                goto end;
            }
            else if (answer.Data[0] == 0)
            {
                result = true;
                goto end;
            }
            query.Data = new byte[1] { 0 };
            System.Threading.Thread.Sleep(100);
            answer = Query_Execution(io, query) as Bin2;
            if (io.IsError == true || answer == null || answer.Code > 0)
            {
                goto end;
            }
            result = true;
end:
            if (AT_reset)
            {
                AccType = null;
            }
            
            return result;
        }

        /// <summary>
        /// Requests live values with 0xC2 and a bitmask of wanted parameter indexes. It then
        /// decodes whichever values the reply's own mask lists. Returns null on any failure,
        /// including a reply too short for the values its mask promises.
        /// </summary>
        public virtual Dictionary<ActualReadings, decimal> ActualReadings(IOStream io, params ActualReadings[] pars)
        {
            Dictionary<ActualReadings, decimal> values = null;
            // Bit n marks parameter n, and the array is trimmed to the highest requested index
            // plus one. Requesting indexes 2 and 9 sends a 10-bit mask; with no parameters the
            // array is trimmed to zero length.
            System.Collections.BitArray par = new System.Collections.BitArray(33);
            int lenRep = -1;
            foreach (ActualReadings p in pars)
            {
                par[(int)p] = true;
                lenRep = Math.Max((int)p, lenRep);
            }
            par.Length = lenRep + 1;

            byte[] bar = par.ToByteArray();
            Bin2 query = new Bin2()
            {
                Code = 0xC2,
                CryptoKey = this.DefPass,
                DestAddress = this.NetAdress,
                SourceAddress = 0,
                Data = bar
            };
            Bin2 answ = Query_Execution(io, query) as Bin2;
            // Busy code 5 gets up to three more attempts 300 ms apart, stopping early on success
            // or on no reply; any other non-zero code keeps the loop going until the attempts run
            // out.
            if (answ != null && answ.Code == (byte)ErrorCode.ImpossibleRunOnThisTime)
            {
                int repeat = 3;
                do
                {
                    callDebugMsg("Ошибка: " + answ.Code.ToString() + " выполняем повтор.");
                    System.Threading.Thread.Sleep(300);
                    answ = Query_Execution(io, query) as Bin2;
                } while ((--repeat) > 0 && answ != null && answ.Code != 0);
            }
            if (io.IsError == true || answ == null || answ.Code > 0)
            {
                return values;
            }

            // Reply layout: bytes 0 to 5 come before the mask, byte 6 holds the mask length N, and
            // bytes 7 to 6+N hold the mask. The values follow in ascending bit order.
            if (answ.Data == null || answ.Data.Length < 7)
                return values;
            lenRep = answ.Data[6];
            if (answ.Data.Length < 7 + lenRep)
                return values;
            bar = new byte[lenRep];

            Array.Copy(answ.Data, 7, bar, 0, lenRep);
            int ind = 7 + lenRep;
            par = new System.Collections.BitArray(bar);
            values = new Dictionary<ActualReadings, decimal>();
            for (int num = 0; num < par.Length; num++)
            {
                if (par[num] == false)
                    continue;

                decimal val = 0;
                // Indexes 0 to 20 take 4 bytes, 21 to 28 take 2 bytes, and 29 and above take 1
                // byte; a mask with bits 0 and 22 reads 4 bytes, then 2.
                int takes = ((num < 21) ? 4 : (num < 29) ? 2 : 1);
                byte[] buf = new byte[takes];
                if (answ.Data.Length < ind + takes)
                    return null;

                Array.Copy(answ.Data, ind, buf, 0, takes);

                // Unsigned 32-bit: index 0 stays raw, while 1 to 20 are scaled by 0.001, so 123456
                // becomes 123.456.
                if (takes == 4)
                {
                    val = BitConverter.ToUInt32(buf, 0);
                    if( num > 0 ) // только для энергии
                        val *= 0.001m;
                }
                else if (takes == 2)
                {
                    // Current (22, 23) scales by 0.002 on variant_100A, so raw 1000 reads 2.0
                    // there and 1.0 on variant_60A. Indexes 25, 26 and 28 are signed, so raw
                    // 0xFFFF gives -0.001.
                    if (num == 21 || num == 24)
                    {
                        val = BitConverter.ToUInt16(buf, 0) * 0.01m; //для напряжения и коеф.мощности
                    }
                    else if (num == 22 || num == 23)
                        val = BitConverter.ToUInt16(buf, 0) * ((Kind==DeviceKind.variant_100A) ? 0.002m : 0.001m); //ток
                    else if (num == 25 || num == 26 || num == 28)
                        val = BitConverter.ToInt16(buf, 0) * 0.001m; //для активной, реактивной, и полной мощности со знаком
                    else
                        val = BitConverter.ToUInt16(buf, 0) * 0.001m; //остальные без знака
                }
                else
                    val = buf[0];

                // The offset advances only for bits present in the reply's mask, so the values
                // must arrive in exactly the mask's order.
                ind += takes;
                values.Add((ActualReadings)num, val);
            }

            return values;
        }

        /// <summary>
        /// Needs Revision 341 or later and uses the same busy retry as ActualReadings. Returns a
        /// signed 16-bit value from bytes 0 to 1 unchanged, and a signed 32-bit value from bytes 2
        /// to 5 divided by 1000 and rounded to 4 places; 12345 gives 12.345.
        /// </summary>
        public float[] GetFi(IOStream io)
        {
            if( Revision < 341) return null;
            System.Threading.Thread.Sleep(100);
            Bin2 query = new Bin2()
            {
                Code = 0xC5,
                CryptoKey = this.DefPass,
                DestAddress = this.NetAdress,
                SourceAddress = 0
            };
            Bin2 answer = Query_Execution(io, query) as Bin2;
            if (answer != null && answer.Code == (byte)ErrorCode.ImpossibleRunOnThisTime)
            {
                int repeat = 3;
                do
                {
                    callDebugMsg("Ошибка: " + answer.Code.ToString() + " выполняем повтор.");
                    System.Threading.Thread.Sleep(300);
                    answer = Query_Execution(io, query) as Bin2;
                } while ((--repeat) > 0 && answer != null && answer.Code != 0);
            }
            if (answer == null || answer.ErrorOnLoad || answer.Code != 0 || answer.Data.Length < 6)
                return null;

            float[] answ = new float[2];
            answ[0] = BitConverter.ToInt16(answer.Data, 0);
            answ[1] = (float)Math.Round(BitConverter.ToInt32(answer.Data, 2) / 1000F, 4);
            return answ;
        }

        /// <summary>
        /// Sends 0xA5, switches to NetOnSerial if known, pauses 5 s, marks the session closed and
        /// pumps the Windows Forms message queue. It then polls ReadOSVersion until the device
        /// answers or 55 s have passed.
        /// </summary>
        public virtual bool Restart(IOStream io)
        {
            Bin2 query = new Bin2()
            {
                Code = 0xA5,
                CryptoKey = this.DefPass,
                DestAddress = this.NetAdress,
                SourceAddress = 0
            };
            query = Query_Execution(io, query) as Bin2;
            if (query == null || query.ErrorOnLoad || query.Code != 0)
                return false;
            if( NetOnSerial > 0 )
                NetAdress = NetOnSerial;
            System.Threading.Thread.Sleep(5000);
            OpenExchange = false;
            System.Windows.Forms.Application.DoEvents();
            DateTime now = DateTime.Now;
            do
            {
                // Each poll pauses 100 ms inside ReadOSVersion before sending, which paces this
                // loop.
                if (ReadOSVersion(io))
                {
                    return true;
                }
                if ((DateTime.Now - now).TotalMilliseconds > 55000)
                {
                    return false;
                }
            } while (true);
        }

        /// <summary>
        /// Needs Revision 362 or later and an open session. The reply must hold at least 9 bytes:
        /// four status bytes are copied to status, the 32-bit value at offset 4 is returned, and
        /// byte 8 becomes reason. Every failure path returns 0, with status as four zero bytes and
        /// reason 0.
        /// </summary>
        public uint ReadStatus(IOStream io, out byte[] status, out byte reason)
        {
            status = new byte[4];
            reason = 0;
            if (Revision < 362)
                return 0;

            string ses;
            if (!OpenConnect(io, out ses))
                return 0;

            Bin2 query = new Bin2()
            {
                Code = 0xC6,
                CryptoKey = this.DefPass,
                DestAddress = this.NetAdress,
                SourceAddress = 0
            };
            query = Query_Execution(io, query) as Bin2;
            if (query == null || query.ErrorOnLoad || query.Code != 0 || query.Data.Length < 8 + 1)
                return 0;
            Array.Copy(query.Data, 0, status, 0, 4);
            uint ret = BitConverter.ToUInt32(query.Data, 4);
            reason = query.Data[8];
            return ret;
        }

        #region Secondary Network
        /// <summary>
        /// Selects the device by serial number with a 0x04 frame to 255, marked for another
        /// network. The frame carries the target address, the byte 0x32 and the serial in
        /// BitConverter order. On success the method adopts net as NetAdress and runs InitMeter
        /// there. The _usingSecondary flag makes a nested call from InitMeter return false instead
        /// of recursing.
        /// </summary>
        public bool UseSecondaryAddress(IOStream io, uint serial, byte net = 253)
        {
            if (_usingSecondary)
                return false;
            bool wait_answer = true;
            Bin2 query;
            bool repeat = false;
            do
            {
                query = new Bin2()
                {
                    Code = 0x04,
                    CryptoKey = this.DefPass,
                    DestAddress = 255,
                    SourceAddress = 0
                };
                List<byte> data = new List<byte>();
                data.Add(net);
                data.Add(0x32);
                data.AddRange(BitConverter.GetBytes(serial));
                query.Data = data.ToArray();
                query = io.Query_Execution(query, wait_answer, true) as Bin2;

                // Codes 0 and 2 end the loop; any other result, or no reply, gets one retry after
                // UnuseSecondaryAddress.
                if (query != null && query.ErrorOnLoad == false && (query.Code == 0 || query.Code == 2))
                    break;
                if (repeat == true)
                    return false;
                UnuseSecondaryAddress(io);
                repeat = true;
            } while (true);
            // A code-2 reply is accepted only when its source address equals net.
            if (query.Code == 0x02 && query.SS != net)
            {
                return false;
            }
            this.NetAdress = net;
            System.Threading.Thread.Sleep(100);
            _usingSecondary = true;
            bool init = InitMeter(io);
            _usingSecondary = false;
            return init;
        }

        /// <summary>
        /// Static: sends 0x04 to 255 with no data and no key, without waiting, so no result is
        /// checked.
        /// </summary>
        public static void UnuseAllSecondaryAddress(IOStream io)
        {
            Bin2 query = new Bin2()
            {
                Code = 0x04,
                CryptoKey = null,
                DestAddress = 255,
                SourceAddress = 0
            };
            io.Query_Execution(query, false, true);
        }

        /// <summary>
        /// Sends 0x04 without data to the current address. On success the reply's source becomes
        /// NetAdress and the session is marked closed. On failure NetAdress falls back to
        /// NetOnSerial only when that is between 1 and 0xF7, outside the secondary range; otherwise
        /// it is left as is.
        /// </summary>
        public void UnuseSecondaryAddress(IOStream io)
        {
            Bin2 query = new Bin2()
            {
                Code = 0x04,
                CryptoKey = this.DefPass,
                DestAddress = this.NetAdress,
                SourceAddress = 0
            };
            query = io.Query_Execution(query, true, true) as Bin2;
            if (query == null || query.ErrorOnLoad == true || query.Code != 0)
            {
                if (this.NetOnSerial > 0 && this.NetOnSerial < 0xF8)
                    this.NetAdress = this.NetOnSerial;
                return;
            }
            this.NetAdress = query.SS;
            this.OpenExchange = false;
        }
        #endregion

        /// <summary>
        /// Opens the session, then writes the clock with 0x02 as six bytes converted by
        /// Utils.BytesToBCD: year minus 2000, month, day, hour, minute, second. The time is taken
        /// one second ahead and returned on success as the value written; any failure gives null.
        /// </summary>
        public DateTime? SetDateTime(IOStream io, string pass = "")
        {
            string ses;
            if( !OpenConnect(io, out ses))
                return null;
            Bin2 bin = new Bin2()
            {
                Code = 0x02,
                DestAddress = NetAdress
            };
            Bin2 answer;
            DateTime now = DateTime.Now.AddSeconds(1);
            byte[] time = new byte[6];
            time[0] = (byte)(now.Year - 2000);
            time[1] = (byte)now.Month;
            time[2] = (byte)now.Day;
            time[3] = (byte)now.Hour;
            time[4] = (byte)now.Minute;
            time[5] = (byte)now.Second;
            bin.Data = Utils.BytesToBCD(time);
            answer = Query_Execution(io, bin) as Bin2;
            if (answer == null || answer.ErrorOnLoad || answer.Code != 0)
                return null;            
            return now;
        }

        /// <summary>
        /// Raises OnDebugMsg with the meter's Serial attached, and does nothing when there are no
        /// subscribers.
        /// </summary>
        protected virtual void callDebugMsg(string msg)
        {
            if (OnDebugMsg != null)
                OnDebugMsg(this, new EventMsgArgs(msg, Serial));
        }

        public delegate void DebugMsg(object sender, EventMsgArgs e);
    }
}
