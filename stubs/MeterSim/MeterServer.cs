// Стенд-ин (заменитель) счетчика SmartOn и концентратора (ССЧ): TCP-сервер на 127.0.0.1.
// Принимает повторные и одновременные соединения; состояние устройства (Meter) общее и переживает переподключения.
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Argo.Protocols;

namespace MeterSim
{
    public class MeterServer
    {
        private readonly TcpListener _listener;
        private readonly List<TcpClient> _clients = new List<TcpClient>();
        private volatile bool _stopped;

        /// <param name="port">TCP-порт; 0 — любой свободный (см. Port после Start)</param>
        public MeterServer(int port, MeterOptions options)
        {
            Meter = new Meter(options);
            _listener = new TcpListener(IPAddress.Loopback, port);
        }

        public Meter Meter { get; private set; }
        public int Port { get; private set; }

        public void Start()
        {
            _listener.Start();
            Port = ((IPEndPoint)_listener.LocalEndpoint).Port;
            new Thread(Accept) { IsBackground = true }.Start();
        }

        public void Stop()
        {
            _stopped = true;
            _listener.Stop();
            lock (_clients)
                foreach (TcpClient c in _clients)
                    c.Close();
        }

        private void Accept()
        {
            while (!_stopped)
            {
                TcpClient client;
                try { client = _listener.AcceptTcpClient(); }
                catch (Exception) { return; }
                lock (_clients)
                    _clients.Add(client);
                new Thread(() => Serve(client)) { IsBackground = true }.Start();
            }
        }

        /// <summary>Собирает кадры Bin2 из потока (синхронизация по 0xB2) и отвечает на каждый.</summary>
        private void Serve(TcpClient client)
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
                        int start = Array.IndexOf(buf, Bin2.Start, 0, count);
                        if (start != 0)
                        {
                            count = start < 0 ? 0 : count - start;
                            Array.Copy(buf, Math.Max(start, 0), buf, 0, count);
                            continue;
                        }
                        int need = Bin2.FrameLength(buf, count);
                        if (need < 0 || count < need)
                            break;
                        byte[] frame = new byte[need];
                        Array.Copy(buf, frame, need);
                        if (!CrcOk(frame))
                            need = 1;   // битый кадр: ищем следующее начало
                        else
                        {
                            byte[] answer = Meter.HandleFrame(frame);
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
