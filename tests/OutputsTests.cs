/*
 * Drives the configurator's main form against a simulated meter to check the output pages: the
 * DOUT switching schedule, the relay, ASUNO mode and line states, the IO lines and the electronic
 * seals. Every test goes through WithMeter, which prepares the simulator, opens and connects the
 * form, runs the checks inside Gui.Run and finally requires that no unexpected errors were
 * recorded. The tests click form buttons by name, then compare form controls, tables of the form's
 * DataSet or the simulator's fields with expected values.
 */
using System;
using System.Data;
using System.Linq;
using DevExpress.XtraEditors;
using LanvoBex;
using MeterSim;
using Xunit;

namespace Tests
{
    /// <summary>Выходы и линии устройства: расписание DOUT, реле, АСУНО, линии IO, электронные пломбы.</summary>
    [Collection("Gui")]
    public class OutputsTests
    {
        /// <summary>Подключается к стенд-ину администратором (или на уровне level) и выполняет действия с окном.</summary>
        private static void WithMeter(Action<Meter> setup, Action<FMain, Meter> test, int level = 1)
        {
            // The simulator is disposed only after the whole GUI run, so its port stays open for
            // the entire test.
            using (var sim = Gui.Meter())
            {
                // Setup runs before the form connects, so whatever meter state it changes is
                // already in place on the first exchange.
                setup(sim.Meter);
                Gui.Run(() =>
                {
                    using (var form = Gui.Start())
                    {
                        // Only level 2 uses the second password; every other level gets the first
                        // one. The log is the failure message, so a refused connection shows its
                        // reason.
                        Assert.True(Gui.Connect(form, sim.Port, level, level == 2 ? "03030303" : "02020202"), Gui.Log(form));
                        test(form, sim.Meter);
                    }
                    // Checked after the form is disposed, so errors raised while closing also fail
                    // the test.
                    Assert.Empty(Gui.Errors);
                });
            }
        }

        private static T C<T>(FMain form, string name)
        {
            return Gui.Get<T>(form, name);
        }

        private static DataTable Table(FMain form, string name)
        {
            // The DataTableCollection indexer returns null for an unknown table name, so a
            // misspelt name shows up as a null reference in the test.
            return Gui.Get<DataSet>(form, "Data").Tables[name];
        }

        [Fact]
        public void ScheduleReadsInPacketsAndWritesBack()
        {
            // По типам дней, 40 переключений в сутки: 8 суток читаются пакетами по 2, 5 типов дней пишутся пакетами 2, 2, 1.
            byte[] days = Enumerable.Range(0, 8 * 40).SelectMany(i => new[] { (byte)(i % 40 * 24 / 40 | (i % 3 == 0 ? 0x80 : 0)), (byte)(i % 40) }).ToArray();
            // The header's low bits carry 40, the switch count the form is expected to show. The
            // array is cloned so the simulator gets its own copy and days remains the expected
            // image that is edited below.
            WithMeter(m => { m.ScheduleHeader = 0x40 | 40; m.ScheduleDays = (byte[])days.Clone(); }, (form, m) =>
            {
                Gui.Click(form, "b_LoadScheduleFromDevice");
                DataTable t = Table(form, "DOUT");
                Assert.Equal(8 * 40, t.Rows.Count);
                // The form is expected to pick schedule type index 1 from this header.
                Assert.Equal(1, C<ComboBoxEdit>(form, "c_Type_Schedule").SelectedIndex);
                Assert.Equal(40m, C<SpinEdit>(form, "Count_switch").Value);
                // Day type 5 is zero-based entry 4, so its minute-39 row comes from i = 4*40+39 =
                // 199. That gives hour 39*24/40 = 23, and since 199 % 3 is 1 there is no 0x80
                // flag, so all three outputs are off.
                DataRow r = t.Select("IndDay=5 AND MM=39").Single();
                Assert.Equal(new object[] { (ushort)23, false, false, false }, new[] { r["HH"], r["OnOff_IO1"], r["OnOff_IO2"], r["OnOff_Rel"] });

                r["OnOff_IO2"] = true;
                // Only five day types are written, so the last three days in the simulator must
                // keep their original bytes; the full-array comparison checks this too.
                C<SpinEdit>(form, "e_maxtypeday").Value = 5;
                Gui.Click(form, "b_SaveSchedule2Device");
                // Turning IO2 on in that row is expected to set bit 0x40 in the first byte of
                // entry 199, at index 2*199 = 398.
                days[2 * (4 * 40 + 39)] |= 0x40;
                Assert.Equal(days, m.ScheduleDays);
                Assert.Contains("Конфигурация скопирована в резервную область памяти", Gui.Log(form));

                m.LoaderMode = true;   // прибор в загрузчике: заголовок расписания не читается
                Gui.Click(form, "b_LoadScheduleFromDevice");
                // The failed header read is logged as an unknown command, and nothing is loaded.
                Assert.EndsWith("Чтение расписания. Неизвестная команда", Gui.Log(form));
            });
        }

        [Fact]
        public void RelaySwitchesOffAndOn()
        {
            WithMeter(m => { }, (form, m) =>
            {
                Gui.Click(form, "b_ReleOff");
                // The log is the failure message, so a rejected command shows the meter's reply.
                Assert.False(m.Relay, Gui.Log(form));
                Gui.Click(form, "b_ReleOn");
                Assert.True(m.Relay, Gui.Log(form));
            });
        }

        [Fact]
        public void AsunoModeLetsTheScheduleDriveTheLines()
        {
            // Часы стенд-ина — 19:00: по расписанию (06:00 все выкл., 18:30 IO1 и реле вкл.) IO1 включена.
            WithMeter(m => { m.ClockOffset = DateTime.Today.AddHours(19) - DateTime.Now; m.RelInBox = true; }, (form, m) =>
            {
                // The setup put the simulator's clock at 19:00, after the 18:30 switch.
                Gui.Click(form, "b_ReadASUNOSate");
                Assert.Equal(0, C<RadioGroup>(form, "r_RegASUNO").SelectedIndex);
                Assert.True(C<CheckEdit>(form, "ch_Control_L1").Checked && C<CheckEdit>(form, "ch_Control_L2").Checked);
                Assert.False(C<CheckEdit>(form, "ch_State_L1").Checked);
                Assert.True(C<CheckEdit>(form, "ch_IsSwitchRelInDownBox").Checked);
                Assert.True(C<CheckEdit>(form, "Ch_F1").Checked && !C<CheckEdit>(form, "Ch_F2").Checked);
                // Today's rows are printed as hour:minute without zero padding, so 06:00 appears
                // as "6:0".
                Assert.Equal(new[] { "6:0", "18:30" }, Table(form, "DOUTToday").Rows.Cast<DataRow>().Select(r => r["HH"] + ":" + r["MM"]));

                // Index 1 of the mode group is expected to set AsunoMode. After re-reading, the
                // 18:30 entry is in effect, so L1 is on and L2 stays off.
                C<RadioGroup>(form, "r_RegASUNO").SelectedIndex = 1;
                Gui.Click(form, "b_WriteAUNOSate");
                Assert.True(m.AsunoMode, Gui.Log(form));
                Gui.Click(form, "b_ReadASUNOSate");
                Assert.True(C<CheckEdit>(form, "ch_State_L1").Checked);
                Assert.False(C<CheckEdit>(form, "ch_State_L2").Checked);
                Assert.Equal(1, C<RadioGroup>(form, "r_RegASUNO").SelectedIndex);
            });
        }

        [Fact]
        public void AsunoStopsWhenTheMeterHasNoOutputs()
        {
            // The only difference from LinesChangeAndReadBack is this EEPROM byte. With 0x1F the
            // form warns that there are no ASUNO-controlled outputs.
            WithMeter(m => m.Eeprom[121] = 0x1F, (form, m) =>
            {
                Gui.Click(form, "b_ReadASUNOSate");
                Assert.Contains("Внимание.: В устройстве нет дискретных выходов, управляемых АСУНО.", Gui.Messages);
                // The button's Tag is "0" again after the warning, showing that the read stopped
                // there.
                Assert.Equal("0", C<SimpleButton>(form, "b_ReadASUNOSate").Tag);
            });
        }

        [Fact]
        public void LinesChangeAndReadBack()
        {
            WithMeter(m => m.Eeprom[121] = 0, (form, m) =>
            {
                Gui.Click(form, "b_ReadLinesIOState");
                Assert.True(C<CheckEdit>(form, "ch_LIO3").Checked, Gui.Log(form));
                // In the starting state IO3 is on and the direction is index 0.
                Assert.Equal(0, C<RadioGroup>(form, "rg_LineIO_InOut").SelectedIndex);

                C<CheckEdit>(form, "ch_LIO2").Checked = true;
                Gui.Click(form, "b_Change_IO2");
                C<CheckEdit>(form, "ch_LIO3").Checked = false;
                Gui.Click(form, "b_Change_IO3");
                C<CheckEdit>(form, "ch_LOut").Checked = true;
                Gui.Click(form, "b_Change_LOut");
                C<RadioGroup>(form, "rg_LineIO_InOut").SelectedIndex = 1;
                Gui.Click(form, "b_Change_IO1");
                // Sending direction 1 logs the line as an output in the off state.
                Assert.EndsWith("Направление линии InOut - ВЫВОД. Состояние ВЫКЛЮЧЕНО.", Gui.Log(form));
                C<CheckEdit>(form, "ch_LIO4").Checked = true;
                Gui.Click(form, "b_Change_IO4");
                // Five flag bits are expected after these changes: 0x02 + 0x08 + 0x10 + 0x20 +
                // 0x40 = 0x7A.
                Assert.Equal(0x02 | 0x08 | 0x10 | 0x20 | 0x40, m.FlagsRegister);

                // Each control is set opposite to the meter's state before reading, so the
                // assertions below can pass only if the read overwrites them.
                foreach (string c in new[] { "ch_LIO2", "ch_LOut", "ch_LIO4" })
                    C<CheckEdit>(form, c).Checked = false;
                C<CheckEdit>(form, "ch_LIO3").Checked = true;
                C<RadioGroup>(form, "rg_LineIO_InOut").SelectedIndex = 0;
                Gui.Click(form, "b_ReadLinesIOState");
                Assert.Equal(1, C<RadioGroup>(form, "rg_LineIO_InOut").SelectedIndex);
                Assert.Equal(new[] { true, false, true, true }, new[] { "ch_LIO2", "ch_LIO3", "ch_LOut", "ch_LIO4" }.Select(c => C<CheckEdit>(form, c).Checked));
            });
        }

        [Fact]
        public void SealsReadAndInitialise()
        {
            WithMeter(m => { }, (form, m) =>
            {
                Gui.Click(form, "b_ReadStamps");
                // Seal states are read as group indices. Initialising seal 0 moves it from 1 to 0,
                // while seals 1 and 2 keep their values.
                Assert.Equal(new[] { 1, 1, 0 }, new[] { "rg_Stamp0", "rg_Stamp1", "rg_Stamp2" }.Select(c => C<RadioGroup>(form, c).SelectedIndex));
                C<CheckEdit>(form, "St0_ini").Checked = true;
                Gui.Click(form, "b_WriteStamps");
                Gui.Click(form, "b_ReadStamps");
                Assert.Equal(new[] { 0, 1, 0 }, new[] { "rg_Stamp0", "rg_Stamp1", "rg_Stamp2" }.Select(c => C<RadioGroup>(form, c).SelectedIndex));
            }, 2);   // страница пломб у счетчика — уровня разработчика
        }

        [Fact]
        public void ScheduleWithMissingDaysIsNotWritten()
        {
            WithMeter(m => { }, (form, m) =>
            {
                // The handler fills in the dialog that b_ChangeDOUT opens: one switch a day and
                // schedule type 2. That type needs an entry for all 31 days.
                Gui.OnDialog = dlg =>
                {
                    Gui.Get<SpinEdit>(dlg, "Count_switch").Value = 1;
                    Gui.Get<System.Windows.Forms.ComboBox>(dlg, "c_Type_Schedule").SelectedIndex = 2;    // по дням месяца
                    return System.Windows.Forms.DialogResult.OK;
                };
                Gui.Click(form, "b_ChangeDOUT");
                // Only days 1 to 7 get a row, so the table is incomplete for that type.
                for (int d = 1; d <= 7; d++)
                    Table(form, "DOUT").Rows.Add(d, 6, 0, true, false, false);
                // The reference is taken before the save attempt. Equality afterwards shows the
                // simulator's schedule was left untouched.
                byte[] days = m.ScheduleDays;
                Gui.Click(form, "b_SaveSchedule2Device");
                Assert.Contains(Gui.Messages, s => s.Contains("заполнены не по всем дням (31день)"));
                Assert.Equal(days, m.ScheduleDays);
                // After the refusal, the form's port is expected to be closed as well.
                Assert.False(C<Argo.IOStream>(form, "IoStream").IsOpen);
            });
        }
    }
}
