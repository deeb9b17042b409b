// Стенд-ин (заменитель) счетчика SmartOn и концентратора (ССЧ): TCP-сервер на 127.0.0.1.
// Принимает повторные и одновременные соединения; состояние устройства (Meter) общее и переживает переподключения.
// Порт — канал UART1 (Bin2); с MeterOptions.SerialPort еще порт последовательной стороны — канал UART2 (Bin2 или Modbus RTU).
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Argo.Protocols;

namespace MeterSim
{
    public class MeterServer : IDisposable
    {
        private readonly TcpListener _listener;
        private readonly TcpListener _serial;
        private readonly List<TcpClient> _clients = new List<TcpClient>();
        private volatile bool _stopped;

        /// <param name="port">TCP-порт; 0 — любой свободный (см. Port после Start)</param>
        public MeterServer(int port, MeterOptions options)
        {
            Meter = new Meter(options);
            _listener = new TcpListener(IPAddress.Loopback, port);
            if (Meter.Options.SerialPort >= 0)
                _serial = new TcpListener(IPAddress.Loopback, Meter.Options.SerialPort);
        }

        public Meter Meter { get; private set; }
        public int Port { get; private set; }
        /// <summary>Порт последовательной стороны (после Start).</summary>
        public int SerialPort { get; private set; }

        public void Start()
        {
            _listener.Start();
            Port = ((IPEndPoint)_listener.LocalEndpoint).Port;
            new Thread(() => Accept(_listener, Meter.TcpChannel)) { IsBackground = true }.Start();
            if (_serial == null)
                return;
            _serial.Start();
            SerialPort = ((IPEndPoint)_serial.LocalEndpoint).Port;
            new Thread(() => Accept(_serial, Meter.SerialChannel)) { IsBackground = true }.Start();
        }

        public void Dispose() { Stop(); }

        public void Stop()
        {
            _stopped = true;
            _listener.Stop();
            if (_serial != null)
                _serial.Stop();
            lock (_clients)
                foreach (TcpClient c in _clients)
                    c.Close();
        }

        private void Accept(TcpListener listener, int channel)
        {
            while (!_stopped)
            {
                TcpClient client;
                try { client = listener.AcceptTcpClient(); }
                catch (Exception) { return; }
                lock (_clients)
                    _clients.Add(client);
                new Thread(() => Serve(client, channel)) { IsBackground = true }.Start();
            }
        }

        /// <summary>
        /// Собирает кадры Bin2 из потока (синхронизация по 0xB2) и отвечает на каждый; в канале Modbus — запросы
        /// RTU по 8 байтов (функции 03, 04, 06), синхронизация по CRC.
        /// </summary>
        private void Serve(TcpClient client, int channel)
        {
            byte[] buf = new byte[Bin2.HeadLength + 0x10000 + 2];
            int count = 0;
            try
            {
                NetworkStream net = client.GetStream();
                while (!_stopped)
                {
                    int n = net.Read(buf, count, buf.Length - count);
                    if (n <= 0)
                        break;
                    count += n;
                    while (count > 0)
                    {
                        bool modbus = Meter.ModbusOn(channel);
                        int start = modbus ? 0 : Array.IndexOf(buf, Bin2.Start, 0, count);
                        if (start != 0)
                        {
                            count = start < 0 ? 0 : count - start;
                            Array.Copy(buf, Math.Max(start, 0), buf, 0, count);
                            continue;
                        }
                        int need = modbus ? 8 : Bin2.FrameLength(buf, count);
                        if (need < 0 || count < need)
                            break;
                        byte[] frame = new byte[need];
                        Array.Copy(buf, frame, need);
                        if (!CrcOk(frame))
                            need = 1;   // битый кадр: ищем следующее начало
                        else
                        {
                            byte[] answer = modbus ? Meter.HandleModbus(frame) : Meter.HandleFrame(frame, channel);
                            if (answer != null)
                                net.Write(answer, 0, answer.Length);
                        }
                        count -= need;
                        Array.Copy(buf, need, buf, 0, count);
                    }
                }
            }
            catch (Exception) { }
            finally
            {
                client.Close();
                lock (_clients)
                    _clients.Remove(client);
            }
        }

        private static bool CrcOk(byte[] frame)
        {
            byte[] crc = Argo.Checksums.ModbusCRC16.Compute(frame, 0, frame.Length - 2);
            return crc[0] == frame[frame.Length - 2] && crc[1] == frame[frame.Length - 1];
        }
    }
}
