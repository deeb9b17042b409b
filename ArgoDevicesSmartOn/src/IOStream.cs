/*
 * Wraps either a serial port or a TCP client as a request and answer channel for Bin2 frames.
 * Query_Execution opens the link if needed and drains stale input, then writes the request. It
 * then reads whole frames through ReadFrame until one is addressed back to the sender, all within
 * a single ReadTimeout deadline. ReadFrame realigns on the start byte and asks Bin2.FrameLength
 * how many bytes are needed, while ReadSome turns read timeouts into a zero count. Any exception
 * closes the link, so the next query reopens it.
 */
using System;
using System.IO.Ports;
using System.Net.Sockets;
using Argo.Protocols;

namespace Argo
{
    public enum ConnectionType { COM, Socket }

    /// <summary>
    /// Канал обмена с устройством: COM-порт или TCP. Открывается сам при первом запросе,
    /// Close можно звать сколько угодно раз.
    /// </summary>
    public class IOStream
    {
        private readonly ConnectionType _type;
        private readonly string _name;
        /// <summary>
        /// Used only for COM: the first character is the data-bit digit and the second the parity
        /// letter; null or empty means "8N1".
        /// </summary>
        private readonly string _format;
        private SerialPort _port;
        private TcpClient _client;
        private NetworkStream _net;

        /// <param name="name">имя COM-порта или IP-адрес</param>
        /// <param name="speedOrPort">скорость COM-порта или TCP-порт</param>
        /// <param name="format">формат COM-порта: "8N1", "8O1", "8E1"</param>
        public IOStream(ConnectionType type, string name, int speedOrPort, int readTimeout, int writeTimeout, string format)
        {
            _type = type;
            _name = name;
            SpeedPort = speedOrPort;
            ReadTimeout = readTimeout;
            WriteTimeout = writeTimeout;
            _format = format;
        }

        public int SpeedPort { get; set; }
        public int ReadTimeout { get; set; }
        public int WriteTimeout { get; set; }
        public bool ConstantlyListen { get; set; }
        public bool IsError { get; private set; }

        public bool IsOpen
        {
            get { return _type == ConnectionType.COM ? _port != null && _port.IsOpen : _client != null && _client.Connected; }
        }

        public bool Open()
        {
            if (IsOpen)
                return true;
            // Releases any port or client left half-open before building a new one, so a dead TCP
            // connection is replaced rather than reused.
            Close();
            try
            {
                if (_type == ConnectionType.COM)
                {
                    string f = string.IsNullOrEmpty(_format) ? "8N1" : _format;
                    // For "8E1" this gives Parity.Even and 8 data bits (from '8' - '0'). Any
                    // characters after the second are ignored, and stop bits are always one.
                    Parity parity = f[1] == 'O' ? Parity.Odd : f[1] == 'E' ? Parity.Even : Parity.None;
                    _port = new SerialPort(_name, SpeedPort, parity, f[0] - '0', StopBits.One);
                    _port.Open();
                }
                else
                {
                    _client = new TcpClient();
                    // The connect wait is never shorter than 1000 ms, even when ReadTimeout is
                    // smaller. A timeout throws here, and the catch below closes the link and
                    // returns false.
                    if (!_client.ConnectAsync(_name, SpeedPort).Wait(Math.Max(ReadTimeout, 1000)))
                        throw new TimeoutException();
                    _net = _client.GetStream();
                }
                return true;
            }
            catch (Exception)
            {
                Close();
                return false;
            }
        }

        /// <summary>
        /// Exceptions from closing are swallowed. Nulling the fields makes IsOpen false, so Open
        /// builds a fresh port or client next time.
        /// </summary>
        public void Close()
        {
            try
            {
                if (_port != null) _port.Close();
                if (_client != null) _client.Close();
            }
            catch (Exception) { }
            _port = null;
            _client = null;
            _net = null;
        }

        /// <summary>
        /// Отправляет запрос и ждет ответ от опрошенного адреса (при запросе на 255 или anotherNet — от любого).
        /// Нет ответа, ошибка связи или битый кадр: null и IsError.
        /// </summary>
        public IArgoProtocol Query_Execution(IArgoProtocol query, bool wait_answer = true, bool anotherNet = false, int destAdr = -1, bool retried = false)
        {
            // The cast sits outside the try, so a query that is not a Bin2 throws to the caller
            // instead of setting IsError.
            Bin2 q = (Bin2)query;
            IsError = false;
            try
            {
                if (!Open())
                {
                    IsError = true;
                    return null;
                }
                // Stale bytes from an earlier exchange are dropped before writing, so they are not
                // taken as this answer.
                Discard();
                Write(q.GetBytes4Send());
                if (!wait_answer)
                    return null;
                // One deadline covers every frame read below, so frames that are skipped use up
                // the same time budget.
                DateTime end = DateTime.Now.AddMilliseconds(ReadTimeout);
                int from = destAdr >= 0 ? destAdr : q.DS;
                while (true)
                {
                    byte[] frame = ReadFrame(end);
                    Bin2 answer = frame == null ? null : new Bin2(frame, q.CryptoKey);
                    // A single corrupt or missing frame ends the query; it is not skipped like a
                    // frame for another address.
                    if (answer == null || answer.ErrorOnLoad)
                    {
                        IsError = true;
                        return null;
                    }
                    // The frame must be addressed to the request's SS and come from the polled
                    // address. For a request with SS 0 and DS 5, a frame from SS 7 is ignored
                    // unless anotherNet is set or the poll went to 0xFF.
                    if (answer.DS == q.SS && (anotherNet || from == 0xFF || answer.SS == from))
                        return answer;
                }
            }
            catch (Exception)
            {
                IsError = true;
                Close();
                return null;
            }
        }

        /// <summary>
        /// For TCP this reads byte by byte while data is already waiting and does not wait for
        /// more.
        /// </summary>
        private void Discard()
        {
            if (_port != null)
                _port.DiscardInBuffer();
            else
                while (_net.DataAvailable)
                    _net.ReadByte();
        }

        private void Write(byte[] buf)
        {
            if (_port != null)
            {
                _port.WriteTimeout = WriteTimeout;
                _port.Write(buf, 0, buf.Length);
            }
            else
            {
                _net.WriteTimeout = WriteTimeout;
                _net.Write(buf, 0, buf.Length);
            }
        }

        private byte[] ReadFrame(DateTime end)
        {
            byte[] buf = new byte[Bin2.HeadLength + 0x10000 + 2];
            int count = 0;
            while (true)
            {
                int need = Bin2.FrameLength(buf, count);
                // Reads are capped at the header length, or at the known frame length, so bytes of
                // a following frame are never pulled into this one.
                if (need > 0 && count >= need)
                {
                    byte[] frame = new byte[need];
                    Array.Copy(buf, frame, need);
                    return frame;
                }
                // The remaining wait is recomputed before every read, so a slow trickle of bytes
                // still ends at the shared deadline.
                int wait = (int)(end - DateTime.Now).TotalMilliseconds;
                if (wait <= 0)
                    return null;
                int n = ReadSome(buf, count, (need > 0 ? need : Bin2.HeadLength) - count, wait);
                if (n <= 0)
                    return null;
                count += n;
                // Realigns on the start byte. With 5 bytes and the start byte at index 2, bytes
                // 2..4 move to the front and count becomes 3; with no start byte the buffer is
                // emptied.
                int start = Array.IndexOf(buf, Bin2.Start, 0, count);
                if (start != 0)
                {
                    count = start < 0 ? 0 : count - start;
                    Array.Copy(buf, Math.Max(start, 0), buf, 0, count);
                }
            }
        }

        /// <summary>
        /// Read timeouts and stream IO errors, which NetworkStream raises for a timeout, return 0.
        /// ReadFrame then yields null and the query reports IsError.
        /// </summary>
        private int ReadSome(byte[] buf, int offset, int count, int wait)
        {
            try
            {
                if (_port != null)
                {
                    _port.ReadTimeout = wait;
                    return _port.Read(buf, offset, count);
                }
                _net.ReadTimeout = wait;
                return _net.Read(buf, offset, count);
            }
            catch (TimeoutException) { return 0; }
            catch (System.IO.IOException) { return 0; }
        }
    }
}
