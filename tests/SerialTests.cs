/*
 * Checks the SmartOn connection over a real serial path. An in-process MeterServer exposes its
 * serial side on a TCP port, socat bridges that port to a pty linked at a unique temp path, and
 * the test opens that path through IOStream as a COM port. Each SerialTests instance builds its
 * own SerialLine in a field initializer and tears it down in Dispose, which kills socat before the
 * server stops.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.IO.Ports;
using System.Threading;
using Argo;
using Argo.Devices.SmartOn;
using MeterSim;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Последовательная линия: стенд-ин счетчика в процессе с последовательной стороной (UART2) и socat, связывающий ее
    /// с pty. Хост тестов запускают с LD_PRELOAD=stubs/serial/ptyserial.so (см. README): без нее SerialPort не откроет pty.
    /// </summary>
    public sealed class SerialLine : IDisposable
    {
        public readonly MeterServer Sim;
        /// <summary>
        /// A fresh GUID per line keeps concurrent or leftover links from colliding; socat creates
        /// this path as a symlink to its pty.
        /// </summary>
        public readonly string Tty = Path.Combine(Path.GetTempPath(), "ttyUSB-" + Guid.NewGuid().ToString("N"));
        private readonly Process _socat;

        public SerialLine(bool dcc = false)
        {
            Assert.True((Environment.GetEnvironmentVariable("LD_PRELOAD") ?? "").Contains("ptyserial.so"),
                "Нет последовательной линии: запускайте тесты с LD_PRELOAD=.../stubs/serial/ptyserial.so (см. README)");
            Sim = new MeterServer(0, new MeterOptions { SerialPort = 0, Dcc = dcc });
            Sim.Start();
            try
            {
                // Sim.SerialPort is read only after Start, so the server must be running before
                // socat is launched.
                _socat = Process.Start(new ProcessStartInfo("socat", "pty,raw,echo=0,link=" + Tty + " tcp:127.0.0.1:" + Sim.SerialPort)
                    { UseShellExecute = false });
            }
            catch (Win32Exception)
            {
                // Dispose is never reached when the constructor throws, so the server is stopped
                // here to avoid leaving its listener running.
                Sim.Stop();
                throw new InvalidOperationException("Нет socat (apt-get install socat)");
            }
            // socat creates the link asynchronously. The loop waits at most 50 × 100 ms = 5 s and
            // then continues even without the link, leaving the failure to the port open.
            for (int i = 0; i < 50 && !File.Exists(Tty); i++)
                Thread.Sleep(100);
        }

        public void Dispose()
        {
            // socat is stopped first, so the pty disappears before the listener it forwards to.
            _socat.Kill();
            _socat.WaitForExit();
            Sim.Stop();
        }
    }

    public class SerialTests : IDisposable
    {
        private readonly SerialLine _line = new SerialLine();
        private MeterServer _sim { get { return _line.Sim; } }
        private string _tty { get { return _line.Tty; } }

        public void Dispose()
        {
            _line.Dispose();
        }

        [Fact]
        public void IOStream_Com_OpenConnect()
        {
            IOStream io = new IOStream(ConnectionType.COM, _tty, 9600, 1000, 1000, "8E1");   // с четностью: pty ее не хранит
            try
            {
                SmartOn s = new SmartOn { AccType = SmartOn.AccessType.Пользователь, DefPass = "01010101" };
                string msg;
                // msg carries the failure text, so a failed connect reports why.
                Assert.True(s.OpenConnect(io, out msg), msg);
                Assert.Equal(0, _sim.Meter.Session);
                io.Close();
                Assert.True(s.OpenConnect(io, out msg), msg);   // повторное открытие порта в том же процессе
            }
            finally
            {
                // Close is repeated in finally so the port is released even when an assertion
                // throws.
                io.Close();
            }
        }
    }
}
