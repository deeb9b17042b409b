// Стенд-ин (заменитель) счетчика SmartOn и концентратора (ССЧ): запуск из командной строки.
// MeterSim.exe [порт, по умолчанию 5000] [--dcc] [--image файл] [--session секунды] [--serial порт]
using System;
using System.Threading;

namespace MeterSim
{
    internal static class Program
    {
        private static int Main(string[] args)
        {
            MeterOptions options;
            int port;
            try
            {
                port = MeterOptions.Parse(args, out options);
            }
            catch (Exception)
            {
                Console.WriteLine("MeterSim.exe [порт] [--dcc] [--image файл] [--session секунды] [--serial порт]");
                return 2;
            }
            MeterServer server = new MeterServer(port, options);
            server.Start();
            Meter m = server.Meter;
            Console.WriteLine("MeterSim: {0} (адрес {1}, с/н {2}, версия {3}) слушает 127.0.0.1:{4}",
                options.Dcc ? "концентратор" : "счетчик", m.Address, m.Serial, m.Version, server.Port);
            if (options.SerialPort >= 0)
                Console.WriteLine("MeterSim: последовательная сторона (UART2) слушает 127.0.0.1:{0}", server.SerialPort);
            Thread.Sleep(Timeout.Infinite);
            return 0;
        }
    }
}
