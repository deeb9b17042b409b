// Пример: задания библиотеки Argo.Devices.SmartOn против счетчика (или стенд-ина stubs/MeterSim).
// Example.exe [хост, по умолчанию 127.0.0.1] [порт, по умолчанию 5000]
using System;
using System.Linq;
using System.Net.Sockets;
using Argo;
using Argo.Devices.SmartOn;
using Argo.Protocols;

/// <summary>
/// Runs one fixed sequence of library calls over a single IOStream and prints each result.
/// </summary>
internal static class Program
{
    private static void Main(string[] args)
    {
        string host = args.Length > 0 ? args[0] : "127.0.0.1";
        // int.Parse throws on a non-numeric port argument.
        int port = args.Length > 1 ? int.Parse(args[1]) : 5000;
        IOStream io = new IOStream(ConnectionType.Socket, host, port, 1000, 1000, null);
        SmartOn smart = new SmartOn { AccType = SmartOn.AccessType.Администратор, DefPass = "02020202" };
        string msg;

        // Format arguments are evaluated left to right, so OpenConnect runs before NetAdress and
        // NetOnSerial are read. The same ordering makes the property values shown in the following
        // lines reflect their calls.
        Console.WriteLine("OpenConnect: {0} ({1}); адрес {2}, ReadNet {3}", smart.OpenConnect(io, out msg), msg, smart.NetAdress, smart.NetOnSerial);
        Console.WriteLine("OpenConnect (итератор, оператор): {0}", ConnectByIterator(host, port));
        Console.WriteLine("ReadOSVersion: {0} — {1}, ревизия {2}", smart.ReadOSVersion(io), smart.Version, smart.Revision);
        Console.WriteLine("ReadSerial: {0} — {1}", smart.ReadSerial(io), smart.Serial);
        Console.WriteLine("InitMeter: {0} — {1}, ИТ {2}", smart.InitMeter(io), smart.Kind, smart.Have_IT);
        var values = smart.ActualReadings(io, ActualReadings.Status, ActualReadings.Ap, ActualReadings.Ap_T1, ActualReadings.Ap_T2,
            ActualReadings.U, ActualReadings.I, ActualReadings.P, ActualReadings.Tarif, ActualReadings.Flags);
        Console.WriteLine("ActualReadings: " + string.Join(", ", values.Select(v => v.Key + "=" + v.Value)));
        float[] fi = smart.GetFi(io);
        // GetFi may return null; otherwise its first two elements are printed.
        Console.WriteLine("GetFi: {0}", fi == null ? "нет" : fi[0] + "; " + fi[1]);
        byte[] status;
        byte reason;
        uint ade = smart.ReadStatus(io, out status, out reason);
        Console.WriteLine("ReadStatus: статус {0}, перезапусков ADE {1}, причина {2}", BitConverter.ToString(status), ade, reason);
        Console.WriteLine("SetDateTime: {0}", smart.SetDateTime(io));

        // Поверка — уровень разработчика (2), пароль 03030303.
        SmartOn dev = new SmartOn { AccType = (SmartOn.AccessType)2, DefPass = "03030303" };
        // A second SmartOn instance with its own access level and password shares the same io
        // connection.
        Console.WriteLine("OpenConnect (разработчик): {0}", dev.OpenConnect(io, out msg));
        Console.WriteLine("GetCalibration: {0}", dev.GetCalibration(io));
        // SetVerification runs before the second GetCalibration in the argument list, so the value
        // shown after it reflects the change.
        Console.WriteLine("SetVerification(Active): {0}, теперь {1}", dev.SetVerification(io, SmartOn.CalibrType.Active), dev.GetCalibration(io));
        Console.WriteLine("UnSetVerification: {0}, теперь {1}", dev.UnSetVerification(io), dev.GetCalibration(io));

        // Serial comes from the earlier ReadSerial, and NetAdress is read after the call so it
        // shows the new address.
        Console.WriteLine("UseSecondaryAddress(253): {0}, адрес {1}", smart.UseSecondaryAddress(io, smart.Serial, 253), smart.NetAdress);
        smart.UnuseSecondaryAddress(io);
        Console.WriteLine("UnuseSecondaryAddress: адрес {0}", smart.NetAdress);
        SmartOn.UnuseAllSecondaryAddress(io);
        Console.WriteLine("UnuseAllSecondaryAddress: отправлено");

        Console.WriteLine("Restart: {0}", smart.Restart(io));
        io.Close();
    }

    /// <summary>OpenConnect(IArgoProtocol): каждый ответ загружается в тот же Bin2, по которому идет итератор.</summary>
    private static bool ConnectByIterator(string host, int port)
    {
        // Uses its own TcpClient rather than IOStream, sending each request the iterator yields
        // and loading the answer before asking for the next one.
        SmartOn smart = new SmartOn { AccType = SmartOn.AccessType.Пользователь, DefPass = "01010101" };
        Bin2 bin = new Bin2();
        using (TcpClient tcp = new TcpClient(host, port))
        {
            NetworkStream net = tcp.GetStream();
            net.ReadTimeout = 2000;
            foreach (byte[] request in smart.OpenConnect(bin))
            {
                net.Write(request, 0, request.Length);
                // Large enough for a header plus 0x10000 payload bytes and two more, the same size
                // IOStream.ReadFrame uses.
                byte[] buf = new byte[Bin2.HeadLength + 0x10000 + 2];
                int n = 0, need;
                // FrameLength is negative until the header is in, so the first reads stop at
                // HeadLength. Later reads stop at the full frame length. A Read timeout throws and
                // is not caught here.
                while ((need = Bin2.FrameLength(buf, n)) < 0 || n < need)
                {
                    int r = net.Read(buf, n, (need < 0 ? Bin2.HeadLength : need) - n);
                    // A closed connection (zero bytes read) ends the handshake as failed.
                    if (r <= 0)
                        return false;
                    n += r;
                }
                // Only the n bytes actually received are loaded, not the whole buffer.
                bin.Load(buf.Take(n).ToArray());
            }
        }
        // The outcome is the instance state left after the last answer, not a value returned by
        // the iterator.
        return smart.OpenExchange;
    }
}
