/*
 * Runs the SmartOn device library directly against a MeterServer simulator on a free local port,
 * without any window. xUnit builds a new instance for each test, so each test gets its own
 * simulator and an IOStream socket to it. Dispose closes the stream before stopping the server.
 * Helpers create a SmartOn for an access level with that level's password, and log it in when
 * asked. Each test then calls one library job and compares the result with the simulator's Meter
 * state.
 */
using System;
using System.Linq;
using System.Net.Sockets;
using System.Threading;
using Argo;
using Argo.Devices.SmartOn;
using Argo.Protocols;
using MeterSim;
using Xunit;

namespace Tests
{
    /// <summary>Задания библиотеки SmartOn против стенд-ина счетчика, запущенного в процессе на свободном порту.</summary>
    /// <remarks>SmartOn.Restart вызывает Application.DoEvents, поэтому класс не идет параллельно с окнами (коллекция Gui).</remarks>
    [Collection("Gui")]
    public class LibraryTests : IDisposable
    {
        private static readonly string[] Passwords = { "01010101", "02020202", "03030303" };
        /// <summary>
        /// Port 0 lets the server choose a free port, which is then read back through Port.
        /// </summary>
        private readonly MeterServer _sim = new MeterServer(0, new MeterOptions());
        private readonly IOStream _io;

        public LibraryTests()
        {
            _sim.Start();
            _io = new IOStream(ConnectionType.Socket, "127.0.0.1", _sim.Port, 500, 1000, null);
        }

        public void Dispose()
        {
            _io.Close();
            _sim.Stop();
        }

        private Meter M { get { return _sim.Meter; } }

        private static SmartOn Smart(int level)
        {
            // The level also serves as the index into Passwords, so only 0, 1 and 2 are valid
            // here.
            return new SmartOn { AccType = (SmartOn.AccessType)level, DefPass = Passwords[level] };
        }

        private SmartOn Connected(int level)
        {
            SmartOn s = Smart(level);
            string msg;
            Assert.True(s.OpenConnect(_io, out msg), msg);
            return s;
        }

        [Fact]
        public void OpenConnect_LogsIn_LearnsAddress_ReadsNet()
        {
            M.Address = 17;
            SmartOn s = Connected(0);
            // Session holds the access level of the open session, 0 here. Address 17 is learned
            // from the meter, not configured.
            Assert.Equal(0, M.Session);
            Assert.Equal(17, s.NetAdress);
            Assert.Equal(17, s.NetOnSerial);
        }

        [Fact]
        public void OpenConnect_WrongPassword_Refused()
        {
            SmartOn s = new SmartOn { AccType = SmartOn.AccessType.Администратор, DefPass = "12345678" };
            string msg;
            Assert.False(s.OpenConnect(_io, out msg));
            Assert.Contains("Пароль неверный", msg);
            Assert.Null(M.Session);
        }

        [Fact]
        public void OpenConnect_Iterator_FedWithAnswers()
        {
            SmartOn s = Smart(1);
            Bin2 bin = new Bin2();
            using (TcpClient tcp = new TcpClient("127.0.0.1", _sim.Port))
            {
                NetworkStream net = tcp.GetStream();
                net.ReadTimeout = 2000;
                // The iterator yields each request frame and reads the answer from the same Bin2
                // object. So bin.Load must run before the loop asks for the next request.
                foreach (byte[] request in s.OpenConnect(bin))
                {
                    net.Write(request, 0, request.Length);
                    // The buffer has room for the header, the largest payload of 0x10000 bytes and
                    // two more bytes.
                    byte[] buf = new byte[Bin2.HeadLength + 0x10000 + 2];
                    int n = 0, need;
                    // FrameLength is negative until enough of the header has arrived. Until then
                    // each read aims at HeadLength bytes, and after that at the full frame length,
                    // so each answer is read exactly to its end.
                    while ((need = Bin2.FrameLength(buf, n)) < 0 || n < need)
                        n += net.Read(buf, n, (need < 0 ? Bin2.HeadLength : need) - n);
                    bin.Load(buf.Take(n).ToArray());
                }
            }
            Assert.True(s.OpenExchange);
            Assert.Equal(1, M.Session);
            Assert.Equal(M.Address, s.NetAdress);
        }

        [Fact]
        public void InitMeter_ReadsVersionSerialAndVariant()
        {
            M.Serial = 4242;
            M.ManufFlags = 0x0C;
            SmartOn s = Smart(0);
            // InitMeter must succeed on a SmartOn that was never connected through OpenConnect.
            Assert.True(s.InitMeter(_io));
            Assert.Equal(M.Version, s.Version);
            Assert.Equal(M.Revision, s.Revision);
            Assert.Equal(4242u, s.Serial);
            Assert.Equal(SmartOn.DeviceKind.variant_100A, s.Kind);
            Assert.True(s.Have_IT);
        }

        [Fact]
        public void Verification_SetAndUnset()
        {
            M.Passwords[1] = "12345678";   // пароль администратора сменен: сеанса нет, вход отвергнут
            // With no access type the job must fail and leave AccType null. With the administrator
            // type and a changed password, the read returns null and setting fails.
            SmartOn dev = new SmartOn { AccType = null };
            Assert.False(dev.UnSetVerification(_io));
            Assert.Null(dev.AccType);
            dev.AccType = SmartOn.AccessType.Администратор;
            Assert.Null(dev.GetCalibration(_io));
            Assert.False(dev.SetVerification(_io, SmartOn.CalibrType.Reactive));

            // Level 2 still logs in with its own password. Reactive shows in the simulator as
            // CalibrMode 2, and unsetting returns it to 0.
            SmartOn s = Connected(2);
            Assert.Equal(SmartOn.CalibrType.Normal, s.GetCalibration(_io));
            Assert.True(s.SetVerification(_io, SmartOn.CalibrType.Reactive));
            Assert.Equal(2, M.CalibrMode);
            Assert.Equal(SmartOn.CalibrType.Reactive, s.GetCalibration(_io));
            Assert.True(s.UnSetVerification(_io));
            Assert.Equal(0, M.CalibrMode);
        }

        [Fact]
        public void ActualReadings_AndFi()
        {
            SmartOn s = Connected(0);
            var r = s.ActualReadings(_io, ActualReadings.Ap, ActualReadings.Ap_T1, ActualReadings.Ap_T2, ActualReadings.U, ActualReadings.Flags);
            Assert.InRange(r[ActualReadings.U], 220m, 240m);
            // Total active energy must equal the sum of the two tariffs within 0.002. The
            // simulator keeps energy in units a thousand times smaller. The reading may trail the
            // simulator by up to 0.05 but lead it by no more than 0.001.
            Assert.InRange(r[ActualReadings.Ap] - r[ActualReadings.Ap_T1] - r[ActualReadings.Ap_T2], -0.002m, 0.002m);
            Assert.InRange((double)r[ActualReadings.Ap] - (M.Energy[0, 0] + M.Energy[0, 1]) / 1000, -0.05, 0.001);
            Assert.Equal(M.FlagsRegister, r[ActualReadings.Flags]);
            float[] fi = s.GetFi(_io);
            Assert.NotNull(fi);
            Assert.InRange(fi[0], 0, 3600);
        }

        [Fact]
        public void Restart_ThenReadStatus()
        {
            SmartOn s = Connected(1);
            DateTime before = M.RestartTime;
            Assert.True(s.Restart(_io));
            Assert.True(M.RestartTime > before);
            byte[] status;
            byte reason;
            // After the restart, ReadStatus must return 1 and reason 3.
            Assert.Equal(1u, s.ReadStatus(_io, out status, out reason));
            Assert.Equal(3, reason);
            Assert.Equal(0x40, status[2] & 0x40);   // часы не установлены
        }

        [Fact]
        public void SecondaryAddress_UseUnuseAndUnuseAll()
        {
            SmartOn s = Smart(0);
            // 253 and then 0xF8 (248) are used as temporary addresses. Releasing one restores
            // NetAdress to the meter's own address.
            Assert.True(s.UseSecondaryAddress(_io, M.Serial, 253));
            Assert.Equal(253, s.NetAdress);
            Assert.Equal(253, M.SecondaryAddress);
            s.UnuseSecondaryAddress(_io);
            Assert.Equal(M.Address, s.NetAdress);
            Assert.Equal(0, M.SecondaryAddress);
            Assert.True(s.UseSecondaryAddress(_io, M.Serial, 0xF8));
            // No result from UnuseAllSecondaryAddress is used. Instead the test polls the
            // simulator up to 20 times at 50 ms intervals, about one second in all.
            SmartOn.UnuseAllSecondaryAddress(_io);
            for (int i = 0; i < 20 && M.SecondaryAddress != 0; i++)
                Thread.Sleep(50);
            Assert.Equal(0, M.SecondaryAddress);
        }

        [Fact]
        public void SetDateTime_SetsDeviceClock()
        {
            // The five-hour offset must disappear. Afterwards the meter's clock must be within -1
            // to +3 seconds of the PC clock and be marked as set.
            M.ClockOffset = TimeSpan.FromHours(5);
            Assert.NotNull(Smart(1).SetDateTime(_io));
            Assert.True(M.ClockSet);
            Assert.InRange((M.Now - DateTime.Now).TotalSeconds, -1, 3);
        }

        [Fact]
        public void QueryExecution_RelogsIn_AfterSessionLapse()
        {
            // With a one-second session, the 1.5-second sleep lets the session lapse, so
            // ActualReadings must log in again by itself. Session 0 shows the new login.
            M.Options.SessionSeconds = 1;
            SmartOn s = Connected(0);
            Thread.Sleep(1500);
            Assert.Null(M.Session);
            Assert.NotNull(s.ActualReadings(_io, ActualReadings.U));
            Assert.Equal(0, M.Session);

            M.Passwords[0] = "12345678";   // сеанс истек, а повторный вход отвергнут: показаний нет
            Thread.Sleep(1500);
            // After the second lapse the new login is refused, so the read returns null.
            Assert.Null(s.ActualReadings(_io, ActualReadings.U));
        }
    }
}
