/*
 * Runs a timed self-test on the device through FMain's command exchange and shows the results in a
 * grid. Start sends the test length. TestTimer then waits and polls, re-arming itself with the
 * time the device reports as left. At zero, a final request fetches a 27-byte result block that
 * OutResultTest decodes into rows. Cancel stops the timer and sends the abort request.
 */
using System;
using System.Windows.Forms;
using Argo.Protocols;
using System.Collections;

namespace LanvoBex
{
    public partial class F_TestDev : Form
    {
        /// <summary>
        /// Owner form that supplies the connection, command building, answer checks and status
        /// output; set once in the constructor.
        /// </summary>
        private FMain FM;

        public F_TestDev(FMain _fm)
        {
            InitializeComponent();
            FM = _fm;           
        }


        private void b_Start_Click(object sender, EventArgs e)
        {
            if (!FM.OpenCon()) return;
            G_OutPut.Rows.Clear();
            b_Cancel.Visible = true;
            b_Start.Enabled = false;

            // The test length in ms goes out as a 4-byte uint; the spin editor caps it at 65535.
            byte[] par = BitConverter.GetBytes((uint)se_TestLen.Value);
            Bin2 com = FM.CreateNewCom(FMain.Commands.TestDevice, par);
            Bin2 ans = FM.GetAnswer(com);

            if (FM.AnalAnswer(ans, "Тестирование счетчика"))
            {
                // The first poll happens after the full requested duration.
                TestTimer.Interval = (int)se_TestLen.Value;
                TestTimer.Start();
                Cursor = Cursors.WaitCursor;
            }
        }

        private void b_Cancel_Click(object sender, EventArgs e)
        {
            Cursor = Cursors.Default;
            b_Cancel.Visible = false;
            b_Start.Enabled = true;
            TestTimer.Stop();
            // A single 0xff parameter byte is sent as the abort request; ans may be null, hence
            // ans?.Code below.
            Bin2 com = FM.CreateNewCom(FMain.Commands.TestDevice, new byte[] { 0xff });
            Bin2 ans = FM.GetAnswer(com);
            if (FM.AnalAnswer(ans, "Тестирование счетчика (отмена выполнения теста)")) FM.PrintStatus("Команда отмены тестов - OK");
            else FM.PrintStatus("Команда отмены тестов - ошибка " + ans?.Code, true);
        }

        private void TestTimer_Tick(object sender, EventArgs e)
        {
            // Stopped first so the timer cannot fire again during the synchronous exchange; it is
            // restarted only when time remains.
            TestTimer.Stop();

            // One zero byte asks for the remaining time, which the reply carries as a uint in its
            // first 4 bytes.
            Bin2 com = FM.CreateNewCom(FMain.Commands.TestDevice, new byte[1]);
            Bin2 ans = FM.GetAnswer(com);
            try
            {
                if (FM.AnalAnswer(ans, "Тестирование счетчика (опрос завершения теста)", 4))
                {
                    uint timeLeft = BitConverter.ToUInt32(ans.Data, 0);
                    if (timeLeft > 0)
                    {
                        // The next poll waits exactly the time left, e.g. 1500 left gives an
                        // interval of 1500 ms.
                        TestTimer.Interval = (int)timeLeft;
                        TestTimer.Start();
                    }
                    else
                    {
                        // With no parameter the command returns the result block; 27 is its size:
                        // six uints (24 bytes), one flag byte and a ushort at offset 25.
                        com = FM.CreateNewCom(FMain.Commands.TestDevice);
                        ans = FM.GetAnswer(com);
                        if (FM.AnalAnswer(ans, "Тестирование счетчика (опрос завершения теста)", 27)) OutResultTest(ans.Data);
                    }
                }
            }
            finally
            {
                // Runs on every tick, so the wait cursor is dropped even while polling continues.
                this.Cursor = Cursors.Default;
            }
        }

        private void OutResultTest(byte[] Data)
        {
            this.Cursor = Cursors.Default;
            b_Cancel.Visible = false;
            b_Start.Enabled = true;
            TestTimer.Stop();

            int ir;
            ir = G_OutPut.Rows.Add();
            G_OutPut.Rows[ir].Cells[0].Value = "Заданное время выполнения тестов, мс";
            G_OutPut.Rows[ir].Cells[1].Value = BitConverter.ToUInt32(Data, 0).ToString();

            ir = G_OutPut.Rows.Add();
            G_OutPut.Rows[ir].Cells[0].Value = "Количество прерываний RTC за время выполнения тестов";
            G_OutPut.Rows[ir].Cells[1].Value = BitConverter.ToUInt32(Data, 4).ToString();

            ir = G_OutPut.Rows.Add();
            G_OutPut.Rows[ir].Cells[0].Value = "Общее количество прерываний от ADE";
            G_OutPut.Rows[ir].Cells[1].Value = BitConverter.ToUInt32(Data, 8).ToString();

            ir = G_OutPut.Rows.Add();
            G_OutPut.Rows[ir].Cells[0].Value = "Количество прерываний от ADE, связанных с пересечением нуля";
            G_OutPut.Rows[ir].Cells[1].Value = BitConverter.ToUInt32(Data, 12).ToString();

            ir = G_OutPut.Rows.Add();
            G_OutPut.Rows[ir].Cells[0].Value = "Количество блоков данных с ADE";
            G_OutPut.Rows[ir].Cells[1].Value = BitConverter.ToUInt32(Data, 16).ToString();

            ir = G_OutPut.Rows.Add();
            G_OutPut.Rows[ir].Cells[0].Value = "Количество обработанных блоков данных";
            G_OutPut.Rows[ir].Cells[1].Value = BitConverter.ToUInt32(Data, 20).ToString();

            ir = G_OutPut.Rows.Add();
            // Bit 0 of byte 24 flags EPROM and bit 1 flags FRAM; a set bit shows Err.
            BitArray ER = new BitArray(new byte[] { Data[24] });
            G_OutPut.Rows[ir].Cells[0].Value = "Результаты тестирования банков памяти";
            G_OutPut.Rows[ir].Cells[1].Value = ("EPROM-" + (ER[0] ? ("Err") : ("Ok")) + " FRAM-" + (ER[1] ? ("Err") : ("Ok")));

            ir = G_OutPut.Rows.Add();
            G_OutPut.Rows[ir].Cells[0].Value = "Среднеквадратичное значение напряжения";
            // The voltage arrives in hundredths, so a raw 23012 is shown as 230.12.
            G_OutPut.Rows[ir].Cells[1].Value = Math.Round((decimal)BitConverter.ToUInt16(Data, 25) / 100m, 2).ToString();
        }
    }
}
