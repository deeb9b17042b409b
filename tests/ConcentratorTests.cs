using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Argo;
using DevExpress.XtraEditors;
using LanvoBex;
using MeterSim;
using Xunit;

namespace Tests
{
    /// <summary>Концентратор (ССЧ, c_TypeDev = 1): конфигурация, текущие значения, журнал, калибровка каналов.</summary>
    [Collection("Gui")]
    public class ConcentratorTests
    {
        /// <summary>Окно в режиме ССЧ, подключенное к стенд-ину на уровне level.</summary>
        private static FMain Start(int port, int level = 1)
        {
            // The device type is chosen (index 1, concentrator) before Connect, so the connection
            // is made in that mode.
            FMain form = Gui.Start();
            Gui.Get<ComboBoxEdit>(form, "c_TypeDev").SelectedIndex = 1;
            // Level 0 sends one password and every other level sends the other. The form's log is
            // the failure message, so a refused connection shows why.
            Assert.True(Gui.Connect(form, port, level, level == 0 ? "01010101" : "02020202"), Gui.Log(form));
            return form;
        }

        /// <summary>Окно в режиме ССЧ с протоколом чтения ModBus через основной COM-порт — линию стенд-ина.</summary>
        private static FMain StartModbus(SerialLine line)
        {
            line.Sim.Meter.Eeprom[Meter.SerialChannel] = 0x45;   // UART2: протокол 1 (Modbus), 8N1, 9600
            FMain form = Gui.Start();
            Gui.Get<ComboBoxEdit>(form, "c_TypeDev").SelectedIndex = 1;
            var com = C<ComboBoxEdit>(form, "c_COM");
            // The line's port name is appended to the c_COM items and the new last item is
            // selected. No Connect follows here; the tests go straight to the read buttons.
            com.Properties.Items.Add(line.Tty);
            com.SelectedIndex = com.Properties.Items.Count - 1;
            C<RadioGroup>(form, "r_ProtocolRead").SelectedIndex = 1;
            return form;
        }

        /// <summary>
        /// Control lookup by name, the same as Gui.Get; an unknown name fails there.
        /// </summary>
        private static T C<T>(FMain form, string name)
        {
            return Gui.Get<T>(form, name);
        }

        /// <summary>Таблица текущих значений: наименование → значение.</summary>
        private static Dictionary<string, string> CurVal(FMain form)
        {
            // Reads the CurVal table of the form's Data set. ToDictionary throws on a repeated
            // Name, so two rows with one label fail the test instead of hiding a value. Values
            // stay strings until Num parses them.
            return Gui.Get<DataSet>(form, "Data").Tables["CurVal"].Rows.Cast<DataRow>()
                .ToDictionary(r => r["Name"].ToString(), r => r["Val"].ToString());
        }

        private static double Num(string s)
        {
            // Parses with the current culture's decimal separator. Text that is not a number
            // throws FormatException and fails the test.
            return double.Parse(s, System.Globalization.CultureInfo.CurrentCulture);
        }

        /// <summary>Настройки ССЧ на странице Page_DCSet и пароли на Page_DCSecur.</summary>
        private static void Fill(FMain form)
        {
            C<SpinEdit>(form, "dcNetAdr").Value = 1;
            C<ComboBoxEdit>(form, "dcP1").SelectedIndex = 0;
            C<ComboBoxEdit>(form, "dcF1").SelectedIndex = 0;
            C<ComboBoxEdit>(form, "dcS1").SelectedIndex = 0;
            C<ComboBoxEdit>(form, "dcP2").SelectedIndex = 1;
            C<ComboBoxEdit>(form, "dcF2").SelectedIndex = 2;
            C<ComboBoxEdit>(form, "dcS2").SelectedIndex = 5;
            C<ComboBoxEdit>(form, "dcP3").SelectedIndex = 0;
            C<ComboBoxEdit>(form, "dcF3").SelectedIndex = 0;
            C<ComboBoxEdit>(form, "dcS3").SelectedIndex = 5;
            C<SpinEdit>(form, "dca0a1").Value = 64;
            C<SpinEdit>(form, "dcFRAM").Value = 8;
            C<SpinEdit>(form, "dc_RecCount").Value = 500;
            C<CheckEdit>(form, "dc_PLZ").Checked = true;
            C<SpinEdit>(form, "dcPlv_h").Value = 2;
            C<SpinEdit>(form, "Plv_d").Value = 28;
            C<SpinEdit>(form, "Plv_m").Value = 3;
            C<SpinEdit>(form, "dcPzv_h").Value = 3;
            C<SpinEdit>(form, "Pzv_d").Value = 31;
            C<SpinEdit>(form, "Pzv_m").Value = 10;
            C<SpinEdit>(form, "dcAMax").Value = 100;
            C<TextEdit>(form, "dc_PointName").Text = "TP-7 input 2";
            // These two strings are the ones Start sends for levels 1 and 0. A Start made after
            // this configuration is written therefore sends the same strings that were written.
            C<TextEdit>(form, "dcPass1").Text = "02020202";
            C<TextEdit>(form, "dcPass2").Text = "01010101";
        }

        /// <summary>Поля, которые Fill задает, показаны снова (после чтения из устройства или файла).</summary>
        private static void AssertFilled(FMain form)
        {
            // Checks only part of what Fill sets. The address, P1/F1/S1, P3/F3/S3, FRAM, record
            // count and most day/month fields are left out, and dc_RecCount is checked separately
            // in the device test.
            Assert.Equal(1, C<ComboBoxEdit>(form, "dcP2").SelectedIndex);
            Assert.Equal(2, C<ComboBoxEdit>(form, "dcF2").SelectedIndex);
            Assert.Equal(5, C<ComboBoxEdit>(form, "dcS2").SelectedIndex);
            Assert.Equal(64, C<SpinEdit>(form, "dca0a1").Value);
            Assert.True(C<CheckEdit>(form, "dc_PLZ").Checked);
            Assert.Equal(2, C<SpinEdit>(form, "dcPlv_h").Value);
            Assert.Equal(10, C<SpinEdit>(form, "Pzv_m").Value);
            Assert.Equal(100, C<SpinEdit>(form, "dcAMax").Value);
            Assert.Equal("TP-7 input 2", C<TextEdit>(form, "dc_PointName").Text);
            Assert.Equal("02020202", C<TextEdit>(form, "dcPass1").Text);
            Assert.Equal("01010101", C<TextEdit>(form, "dcPass2").Text);
        }

        [Fact]
        public void Configuration_WrittenToDevice_ReadsBack()
        {
            using (var sim = Gui.Meter(dcc: true))
                Gui.Run(() =>
                {
                    using (var form = Start(sim.Port))
                    {
                        Fill(form);
                        Gui.Focus(form, "dc_PointName");          // отключение после записи скрывает и показывает страницы
                        Gui.Click(form, "mm_WriteToDevice");
                        // Writing ends the connection, which is why reading back opens a new
                        // window through Start.
                        Assert.False(form.Connected);
                        var tabs = C<TabControl>(form, "tc_Main").TabPages;
                        // Both pages must still be present after the write's disconnect has hidden
                        // and shown pages again.
                        Assert.True(tabs.Contains(C<TabPage>(form, "Page_Data")) && tabs.Contains(C<TabPage>(form, "Page_DCC")));
                        byte[] img = sim.Meter.Eeprom;
                        Assert.Equal(Meter.Crc8(img, 0, 455), img[455]);
                        Assert.Equal(0x65, img[2]);
                        // dc_RecCount's 500 is read as a 16-bit value at offsets 15 and 16 in
                        // BitConverter's byte order (little-endian on usual hardware).
                        Assert.Equal(500, BitConverter.ToUInt16(img, 15));
                    }
                    using (var form = Start(sim.Port))
                    {
                        Gui.Click(form, "b_ReadFromDevice");
                        AssertFilled(form);
                        // dc_RecCount is not in AssertFilled, so it is compared here with the 500
                        // that Fill wrote.
                        Assert.Equal(500, C<SpinEdit>(form, "dc_RecCount").Value);
                    }
                    // Gui.Errors must stay empty across both windows, not only the last one.
                    Assert.Empty(Gui.Errors);
                });
        }

        [Fact]
        public void ConfigurationFile_HoldsTheImage_AndLoads()
        {
            // A fresh name is made for each run. The finally block deletes it even when an assert
            // fails, and File.Delete does not throw if the file was never written.
            string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".bin");
            try
            {
                Gui.Run(() =>
                {
                    using (var form = Gui.Start())
                    {
                        // No device is used: only the mode is set, and the image Fill produces
                        // goes straight to the file.
                        Gui.Get<ComboBoxEdit>(form, "c_TypeDev").SelectedIndex = 1;
                        Fill(form);
                        // The queued path answers the save dialog. With nothing queued, the save
                        // counts as cancelled (see SavesAndLoadsTheConfigurationFile).
                        Gui.Files.Enqueue(file);
                        Gui.Click(form, "mm_WriteToFile");
                    }
                    byte[] img = File.ReadAllBytes(file);
                    // The file is the bare 456-byte image, with the CRC-8 of its first 455 bytes
                    // in the last byte, as on the device.
                    Assert.Equal(456, img.Length);
                    Assert.Equal(Meter.Crc8(img, 0, 455), img[455]);
                    // This is a new window, so the fields AssertFilled checks can only come from
                    // the file.
                    using (var form = Gui.Start())
                    {
                        Gui.Get<ComboBoxEdit>(form, "c_TypeDev").SelectedIndex = 1;
                        Gui.Files.Enqueue(file);
                        Gui.Click(form, "mm_ReadFromFile");
                        AssertFilled(form);
                    }
                    Assert.Empty(Gui.Errors);
                });
            }
            finally
            {
                File.Delete(file);
            }
        }

        [Fact]
        public void MemorySize_ReadFromDevice()
        {
            using (var sim = Gui.Meter(dcc: true))
                Gui.Run(() =>
                {
                    sim.Meter.Banks[1] = 32;
                    using (var form = Start(sim.Port))
                    {
                        Gui.Click(form, "b_DCReadMemSize");
                        Assert.Equal(sim.Meter.FramKB, C<SpinEdit>(form, "dcFRAM").Value);
                        Assert.Equal(64, C<SpinEdit>(form, "dca0a1").Value);
                        Assert.Equal(32, C<SpinEdit>(form, "dca2a3").Value);
                    }
                });
        }

        [Fact]
        public void ConfigurationWithDamagedCrc_StopsTheRead()
        {
            using (var sim = Gui.Meter(dcc: true))
                Gui.Run(() =>
                {
                    using (var form = Start(sim.Port))
                    {
                        Fill(form);
                        // Gui.Call runs DCC_CompilMap(false) by name to get the image the form
                        // would write from Fill's values. XOR 1 flips the low bit of the CRC byte,
                        // so the stored CRC no longer matches.
                        byte[] img = (byte[])Gui.Call(form, "DCC_CompilMap", false);
                        img[455] ^= 1;
                        img.CopyTo(sim.Meter.Eeprom, 0);
                        // The field is cleared before reading. If the read went on past the CRC
                        // check, this field would be filled from the image, so finding it still
                        // empty proves the read stopped.
                        C<TextEdit>(form, "dc_PointName").Text = "";
                        Gui.Click(form, "b_ReadFromDevice");
                        Assert.Contains("Не совпадают контрольная сумма конфигурации!", Gui.Log(form));
                        Assert.Equal("", C<TextEdit>(form, "dc_PointName").Text);
                    }
                });
        }

        [Fact]
        public void CurrentValues_Bin2_ValuesRawAndPke()
        {
            using (var sim = Gui.Meter(dcc: true))
                Gui.Run(() =>
                {
                    using (var form = Start(sim.Port, 0))
                    {
                        // Index 1 selects the second channel, whose counters the assertions take
                        // from Channels[1].
                        C<RadioGroup>(form, "r_DCC_Chanel").SelectedIndex = 1;
                        Gui.Click(form, "b_DCC_Read_CurVal");
                        var v = CurVal(form);
                        Assert.Equal(9, v.Count);
                        Assert.Equal(sim.Meter.Channels[1].Energy[1] / 1000, Num(v["Энергия возвращенная"]), 0.01);
                        Assert.InRange(Num(v["Напряжение. Мгновенное значение"]), 225, 235);

                        // Read type 1 gives 7 rows with voltage 1000 times larger, so 230 shows as
                        // 230000.
                        C<RadioGroup>(form, "r_DCC_TypeRead").SelectedIndex = 1;
                        Gui.Click(form, "b_DCC_Read_CurVal");
                        v = CurVal(form);
                        Assert.Equal(7, v.Count);
                        Assert.InRange(Num(v["Напряжение. Мгновенное значение"]), 225000, 235000);

                        // Read type 2 gives energy in the counter's own units, from one below up
                        // to equal. A counter of 12345 may show 12344 or 12345.
                        C<RadioGroup>(form, "r_DCC_TypeRead").SelectedIndex = 2;
                        Gui.Click(form, "b_DCC_Read_CurVal");
                        v = CurVal(form);
                        Assert.Equal(7, v.Count);
                        Assert.InRange(Num(v["Энергия возвращенная"]) - sim.Meter.Channels[1].Energy[1], -1, 0);
                        // Any "Ошибка" in the log fails the test, even when every value matched.
                        Assert.DoesNotContain("Ошибка", Gui.Log(form));
                    }
                });
        }

        [Fact]
        public void CurrentValues_Modbus_ThroughTheSerialLine()
        {
            using (var line = new SerialLine(dcc: true))
                Gui.Run(() =>
                {
                    using (var form = StartModbus(line))
                    {
                        C<RadioGroup>(form, "r_DCC_Chanel").SelectedIndex = 1;
                        Gui.Click(form, "b_DCC_Read_CurVal");
                        var v = CurVal(form);
                        // The count is checked with Assert.True so that the form's log is shown on
                        // failure.
                        Assert.True(v.Count == 9, Gui.Log(form));
                        // The Modbus path labels its rows differently from Bin2 ("Энергия-" rather
                        // than "Энергия возвращенная"), and it includes the serial number.
                        Assert.Equal(line.Sim.Meter.Serial.ToString(), v["Серийный номер"]);
                        Assert.Equal(line.Sim.Meter.Channels[1].Energy[1] / 1000, Num(v["Энергия-"]), 0.01);
                        Assert.InRange(Num(v["Напряжение"]), 225, 235);
                        Assert.True(Num(v["Мощность"]) <= 0);   // канал 2 отдает энергию: мощность со знаком
                    }
                });
        }

        [Fact]
        public void Journal_Bin2_FromTheCurrentIndex()
        {
            using (var sim = Gui.Meter(dcc: true))
                Gui.Run(() =>
                {
                    using (var form = Start(sim.Port, 0))
                    {
                        C<CheckEdit>(form, "ch_DefInd").Checked = true;
                        Assert.False(C<NumericUpDown>(form, "n_BeginInd").Enabled);
                        C<NumericUpDown>(form, "n_ReadRecCount").Value = 2;
                        Gui.Click(form, "b_DCCReadJur");
                        var grid = C<DataGridView>(form, "G_DCCJur");
                        Assert.Equal(2, grid.Rows.Count);
                        Assert.Equal("1897", C<TextEdit>(form, "t_IndAll").Text);
                        Meter m = sim.Meter;
                        byte[] rec = m.DccJournal[m.JournalIndex];
                        Assert.Equal(m.JournalIndex.ToString(), grid.Rows[1].Cells[0].Value);
                        // Selecting a cell fills the detail fields from that record. rec[14] and
                        // rec[15] give the event text, and the 32-bit value at offset 10 gives the
                        // status flags.
                        grid.CurrentCell = grid.Rows[1].Cells[0];
                        Assert.Equal("Событие: " + Utils.InterpretationDCCJurnalRow(rec[14], rec[15]), C<TextEdit>(form, "t_DCCCodeEvent").Text);
                        var status = C<CheckedListBox>(form, "chl_DCCStatus");
                        // Mask 4 is bit 2 and is matched against item 2 of chl_DCCStatus. A status
                        // of 0x06 must leave that item checked, and 0x03 must leave it unchecked.
                        Assert.Equal((BitConverter.ToUInt32(rec, 10) & 4) != 0, status.GetItemChecked(2));
                    }
                });
        }

        [Fact]
        public void Journal_Modbus_ThroughTheSerialLine()
        {
            using (var line = new SerialLine(dcc: true))
                Gui.Run(() =>
                {
                    Meter m = line.Sim.Meter;
                    using (var form = StartModbus(line))
                    {
                        C<CheckEdit>(form, "ch_DefInd").Checked = true;
                        // Only one record is read, so the current record is row 0.
                        C<NumericUpDown>(form, "n_ReadRecCount").Value = 1;
                        Gui.Click(form, "b_DCCReadJur");
                        var grid = C<DataGridView>(form, "G_DCCJur");
                        Assert.True(grid.Rows.Count == 1, Gui.Log(form));
                        Assert.Equal("1897", C<TextEdit>(form, "t_IndAll").Text);
                        // Unlike the Bin2 grid, this path adds " (тек.запись)" after the index of
                        // the current record.
                        Assert.Equal(m.JournalIndex + " (тек.запись)", grid.Rows[0].Cells[0].Value);
                        byte[] rec = m.DccJournal[m.JournalIndex];
                        // Column 3 shows the status as uppercase hex without leading zeros, so
                        // 0x000000A4 shows as "A4".
                        Assert.Equal(BitConverter.ToUInt32(rec, 10).ToString("X"), grid.Rows[0].Cells[3].Value);
                        grid.CurrentCell = grid.Rows[0].Cells[1];
                        Assert.Equal("Событие: " + Utils.InterpretationDCCJurnalRow(rec[14], rec[15]), C<TextEdit>(form, "t_DCCCodeEvent").Text);
                    }
                });
        }

        [Fact]
        public void Calibration_ReadAndTwoStageDialog()
        {
            using (var sim = Gui.Meter(dcc: true))
                Gui.Run(() =>
                {
                    using (var form = Start(sim.Port))
                    {
                        // Second channel. The spin edits are compared with fields of its Calibr
                        // bytes: unsigned at offset 4 and signed at offset 24.
                        C<RadioGroup>(form, "r_DCCCalibrChanel").SelectedIndex = 1;
                        Gui.Click(form, "b_DCCReadCalibr");
                        byte[] cal = sim.Meter.Channels[1].Calibr;
                        Assert.Equal(BitConverter.ToUInt32(cal, 4), C<SpinEdit>(form, "DCC_Calibr2").Value);
                        Assert.Equal(BitConverter.ToInt32(cal, 24), C<SpinEdit>(form, "DCC_Calibr7").Value);

                        var stages = new List<string>();
                        // Every dialog the click opens is answered OK and recorded as its title
                        // plus its F_CalibrDCC nominal, so both the number and the order of stages
                        // are checked.
                        Gui.OnDialog = f =>
                        {
                            stages.Add(f.Text + " " + ((F_CalibrDCC)f).DCC_CalibrNominal.Value);
                            return DialogResult.OK;
                        };
                        Gui.Click(form, "b_DCCWriteCalibr");
                        // Exactly two stages are expected for channel 2 (index 1): nominal 75
                        // first, then 10.
                        Assert.Equal(new[] { "Калибровка канала №2. Этап 1 75", "Калибровка канала №2. Этап 2 10" }, stages);
                        Assert.DoesNotContain("Ошибка", Gui.Log(form));
                    }
                });
        }

        [Fact]
        public void WriteKeepsTheAddress_WhenAskedTo()
        {
            using (var sim = Gui.Meter(dcc: true))
                Gui.Run(() =>
                {
                    using (var form = Start(sim.Port))
                    {
                        Fill(form);
                        // Set after Fill, so the field holds 7 while dc_NotChangeNetAdr tells the
                        // write to keep the stored address.
                        C<SpinEdit>(form, "dcNetAdr").Value = 7;
                        C<CheckEdit>(form, "dc_NotChangeNetAdr").Checked = true;
                        Gui.Click(form, "b_Write2Device");
                        // Byte 0 is still 1 after the write, not the 7 shown in the field.
                        Assert.Equal(1, sim.Meter.Eeprom[0]);
                    }
                    Assert.Empty(Gui.Errors);
                });
        }
    }
}
