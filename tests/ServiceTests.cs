/*
 * Drives the developer service pages of FMain against a MeterServer and verifies the results in
 * the meter's own state: loader and firmware upload, memory dump, calibrations, energy-register
 * backup and self-test. Each test runs inside Gui.Run, connects through Developer at level 2,
 * operates controls by name with Gui.Get and Gui.Click, and finally asserts that Gui.Errors stayed
 * empty. FirmwareFile builds firmware files in the loader's layout and returns the payload, so an
 * upload can be compared byte for byte. Temp gives every output file its own directory.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using Argo.Checksums;
using Argo.Protocols;
using DevExpress.XtraEditors;
using DevExpress.XtraTab;
using LanvoBex;
using MeterSim;
using Xunit;

namespace Tests
{
    /// <summary>Сервис на уровне разработчика: загрузчик и ПО, дамп памяти, калибровки, энергетические регистры, самотест.</summary>
    [Collection("Gui")]
    public class ServiceTests
    {
        private static FMain Developer(MeterServer sim)
        {
            // The form's log is passed as the failure message, so connection problems show in the
            // test output.
            var form = Gui.Start();
            Assert.True(Gui.Connect(form, sim.Port, 2, "03030303"), Gui.Log(form));
            return form;
        }

        private static string Temp(string name)
        {
            // A new directory per call lets tests reuse the same file name without clashing.
            string dir = Path.Combine(Path.GetTempPath(), "svc-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return Path.Combine(dir, name);
        }

        /// <summary>Файл ПО: 24 байта заголовка ("FW", log2 блока, LEN, cs16, CRC16, версия), затем блоки 25 + 2^log2 байтов.</summary>
        private static string FirmwareFile(string version, byte log2, int blocks, int len, out byte[] image)
        {
            // size is the block length. In J32, log2 = 6 gives 64 bytes, so 3 blocks make a
            // 192-byte image.
            int size = 1 << log2;
            // The pattern i*7+3, truncated to a byte, varies along the image, so a misplaced block
            // changes the comparison.
            image = Enumerable.Range(0, blocks * size).Select(i => (byte)(i * 7 + 3)).ToArray();
            var file = new List<byte>(Encoding.ASCII.GetBytes("FW")) { log2 };
            file.AddRange(BitConverter.GetBytes((uint)len));
            // The checksum is the byte sum of only the first len bytes, truncated to 16 bits; the
            // CRC below covers the same len bytes.
            file.AddRange(BitConverter.GetBytes((ushort)image.Take(len).Sum(b => b)));
            file.AddRange(BitConverter.GetBytes(ModbusCRC16.Calc(image, 0, len)));
            // Padding to 13 bytes makes the header 2 + 1 + 4 + 2 + 2 + 13 = 24 bytes, which is the
            // offset J32 skips when slicing the file.
            file.AddRange(Encoding.ASCII.GetBytes(version.PadRight(13, '\0')));
            for (int i = 0; i < blocks; i++)
            {
                // Each block is 25 zero bytes followed by its payload, so with log2 = 6 a block
                // takes 25 + 64 = 89 bytes.
                file.AddRange(new byte[25]);
                file.AddRange(image.Skip(i * size).Take(size));
            }
            // After the blocks are written, image is cut to len so the caller compares only the
            // declared length: 150 of 192 bytes in J32.
            image = image.Take(len).ToArray();
            string path = Temp("fw.bin");
            File.WriteAllBytes(path, file.ToArray());
            return path;
        }

        private static string Results(FMain form)
        {
            // Joining the result lines with newlines lets tests apply EndsWith and Contains to the
            // whole list.
            return string.Join("\n", Gui.Get<ListBox>(form, "listResult").Items.Cast<object>());
        }

        /// <summary>Страница обновления ПО; ее открытие отключает от устройства (с согласия).</summary>
        private static void OpenUpdatePage(FMain form)
        {
            // Switching the tab page alone triggers the disconnect; the assertion fails if the
            // form stays connected.
            Gui.Get<XtraTabControl>(form, "tc_Main").SelectedTabPage = Gui.Get<XtraTabPage>(form, "Page_UpdatePO");
            Assert.False(form.Connected);
        }

        [Fact]
        public void J31_LoaderTellsWhetherReserveIsSupported()
        {
            using (var sim = Gui.Meter())
                Gui.Run(() =>
                {
                    using (var form = Developer(sim))
                    {
                        OpenUpdatePage(form);
                        Gui.Click(form, "b_CheckReserv");
                        Assert.Contains("Проверка...: В ПО поддерживается резервная конфигурация", Gui.Messages);
                        Assert.Contains("Устройство выведено из загрузчика", Results(form));
                        // After the check, both the result line and LoaderMode show that the meter
                        // left the loader again.
                        Assert.False(sim.Meter.LoaderMode);
                    }
                    Assert.Empty(Gui.Errors);
                });
        }

        [Fact]
        public void J32_FirmwareIsSentFromFileAndResumed()
        {
            byte[] image;
            // Version 32.13A, 64-byte blocks, 3 blocks, 150 meaningful bytes; tbBlocksCount must
            // then show 3.
            string fw = FirmwareFile("32.13A", 6, 3, 150, out image);
            using (var sim = Gui.Meter())
                Gui.Run(() =>
                {
                    using (var form = Developer(sim))
                    {
                        OpenUpdatePage(form);
                        Gui.Files.Enqueue(fw);
                        Gui.Click(form, "bOpenFW");
                        Assert.Equal("3", Gui.Get<TextBox>(form, "tbBlocksCount").Text);
                        Assert.Equal("32.13A", Gui.Get<TextBox>(form, "tbVersion").Text);
                        Gui.Click(form, "b_CurVersPO");
                        // 32.12A is the version the meter reports before any upload.
                        Assert.Equal("32.12A", Gui.Get<TextBox>(form, "tbCurVersion").Text);

                        Gui.Click(form, "bStartFirmware");
                        Assert.True(Results(form).EndsWith("Обновление успешно завершено."), Results(form));
                        // After a successful upload the meter remains in loader mode; Version
                        // changes only after b_EndLoader.
                        Assert.True(sim.Meter.LoaderMode);
                        Gui.Click(form, "b_EndLoader");
                        Assert.Equal("32.13A", sim.Meter.Version);
                        Assert.Equal(image, sim.Meter.Firmware);

                        // Обрыв после первого блока: устройство осталось в загрузчике, передача продолжается со второго блока.
                        sim.Meter.LoaderMode = true;
                        // Three raw frames replay the start of an earlier upload: 0x85, then 0x88
                        // carrying version 32.14A, then 0x86 carrying the first block. That block
                        // is taken right after the 24-byte header, as its 25-byte prefix plus 64
                        // data bytes.
                        foreach (var f in new[] { new Bin2 { Code = 0x85 }, new Bin2 { Code = 0x88, Data = Encoding.ASCII.GetBytes("32.14A") },
                            new Bin2 { Code = 0x86, Data = File.ReadAllBytes(fw).Skip(24).Take(25 + 64).ToArray() } })
                        {
                            // Each frame gets DS = 1, and every reply must have Code 0 or the
                            // replay itself failed.
                            f.DS = 1;
                            Assert.Equal(0, sim.Meter.Handle(f).Code);
                        }
                        // With block 0 already delivered by the frames above, index 1 starts the
                        // transfer at the second block.
                        Gui.Get<NumericUpDown>(form, "numIndFW").Value = 1;
                        Gui.Click(form, "bStartFirmware");
                        Assert.True(Results(form).EndsWith("Обновление успешно завершено."), Results(form));
                        // No "Очистка" line in the results shows that the resumed upload skipped
                        // that step.
                        Assert.DoesNotContain("Очистка", Results(form));
                        Gui.Click(form, "b_EndLoader");
                        // The version comes from the 0x88 frame and not from the file, which still
                        // says 32.13A.
                        Assert.Equal("32.14A", sim.Meter.Version);
                    }
                    Assert.Empty(Gui.Errors);
                });
        }

        [Fact]
        public void J32_FileWithoutFwHeaderIsRejected()
        {
            string path = Temp("bad.bin");
            // An "MZ" prefix instead of "FW" must be rejected, with tbBlocksCount left empty.
            File.WriteAllBytes(path, Encoding.ASCII.GetBytes("MZ").Concat(new byte[100]).ToArray());
            Gui.Run(() =>
            {
                using (var form = Gui.Start())
                {
                    // No MeterServer is started, so rejection has to happen before any device
                    // access.
                    Gui.Level(form, 2);
                    Gui.Files.Enqueue(path);
                    Gui.Click(form, "bOpenFW");
                    Assert.Equal("Файл '" + path + "' не может быть загружен.", Results(form));
                    Assert.Equal("", Gui.Get<TextBox>(form, "tbBlocksCount").Text);
                }
            });
        }

        [Fact]
        public void J33_MemoryIsDumpedToFile()
        {
            string dump = Temp("eeprom.bin");
            using (var sim = Gui.Meter())
                Gui.Run(() =>
                {
                    using (var form = Developer(sim))
                    {
                        Gui.Files.Enqueue(dump);
                        // The button handler is invoked directly by name with a
                        // ButtonPressedEventArgs built around null, after queuing the dump path.
                        Gui.Call(form, "t_FileName_ButtonClick", Gui.Get<object>(form, "t_FileName"),
                            new DevExpress.XtraEditors.Controls.ButtonPressedEventArgs(null));
                        Gui.Get<NumericUpDown>(form, "n_AdrBegin").Value = 100;
                        Gui.Get<NumericUpDown>(form, "n_ByteCount").Value = 700;
                        Gui.Click(form, "b_ReadSaveMem");
                        // The dump must equal exactly bytes 100 through 799 of the meter's Eeprom.
                        Assert.Equal(sim.Meter.Eeprom.Skip(100).Take(700).ToArray(), File.ReadAllBytes(dump));
                    }
                    Assert.Empty(Gui.Errors);
                });
        }

        [Fact]
        public void J34_CalibrationIsReadAndWrittenOnTheDevice()
        {
            using (var sim = Gui.Meter())
                Gui.Run(() =>
                {
                    // CalibrMode is set before connecting; later the form must show b_CalibrOff,
                    // and clicking it returns the mode to 0.
                    sim.Meter.CalibrMode = 2;
                    using (var form = Developer(sim))
                    {
                        Gui.Get<XtraTabControl>(form, "tc_Main").SelectedTabPage = Gui.Get<XtraTabPage>(form, "Page_Calibr");
                        Gui.Click(form, "b_ReadA");
                        Gui.Click(form, "b_ReadB");
                        Assert.Equal(-12m, Gui.Get<SpinEdit>(form, "cA6").Value);
                        Assert.Equal(1m, Gui.Get<SpinEdit>(form, "cB9").Value);

                        Gui.Click(form, "b_ReadRTC");
                        Assert.Equal(127m, Gui.Get<SpinEdit>(form, "RTC_Ass").Value);
                        Gui.Get<SpinEdit>(form, "RTC_CalibrValue").Value = -40;
                        Gui.Click(form, "b_WriteRTC");
                        // The first byte is 127, as read into RTC_Ass. The last two are -40 as a
                        // little-endian 16-bit two's complement value: 0xFFD8 is stored as D8 FF.
                        Assert.Equal(new byte[] { 127, 255, 0, 0xD8, 0xFF }, sim.Meter.RtcCal);

                        Gui.Click(form, "b_ReadFlagsCalibr");
                        Assert.True(Gui.Get<CheckEdit>(form, "Flag_RTC").Checked);
                        Gui.Get<CheckEdit>(form, "Flag_B").Checked = false;
                        Gui.Click(form, "b_WriteFlagsCalibr");
                        Assert.Equal(5, sim.Meter.CalFlags);

                        Assert.True(Gui.Get<Control>(form, "b_CalibrOff").Visible);
                        Gui.Click(form, "b_CalibrOff");
                        Assert.Equal(0, sim.Meter.CalibrMode);
                        Assert.DoesNotContain("Ошибка", Gui.Log(form));
                    }
                    Assert.Empty(Gui.Errors);
                });
        }

        [Fact]
        public void J35_CalibrationFileIsSavedAndLoaded()
        {
            using (var sim = Gui.Meter())
                Gui.Run(() =>
                {
                    // The file is named after the meter's serial number and placed in its own temp
                    // directory.
                    string cal = Temp(sim.Meter.Serial + ".cal");
                    using (var form = Developer(sim))
                    {
                        Gui.Files.Enqueue(cal);
                        Gui.Click(form, "b_SaveCalibr");
                        string xml = File.ReadAllText(cal);
                        Assert.Contains("cA6=\"-12\"", xml);
                        Assert.Contains("RTC_PREDIV_A=\"127\"", xml);
                        Assert.Contains("Flag_RTC=\"1\"", xml);

                        // Hex "341201" yields RTC 4660 = 0x1234, so the first two bytes are read
                        // low byte first.
                        Gui.Get<TextEdit>(form, "HEX_RTC").Text = "341201";
                        Gui.Click(form, "b_HEX_RTC");
                        Assert.Equal(4660m, Gui.Get<SpinEdit>(form, "RTC").Value);
                        // Zeroing the fields before loading proves the values really come back
                        // from the file.
                        Gui.Get<SpinEdit>(form, "cA6").Value = 0;
                        Gui.Get<SpinEdit>(form, "RTC_Ass").Value = 0;
                        Gui.Files.Enqueue(cal);
                        Gui.Click(form, "b_LoadCalibr");
                        Assert.Equal(-12m, Gui.Get<SpinEdit>(form, "cA6").Value);
                        Assert.Equal(127m, Gui.Get<SpinEdit>(form, "RTC_Ass").Value);
                        Assert.Contains(Gui.Messages, m => m.StartsWith("Чтение из файла: Считывание параметров калибровки прошло успешно"));
                    }
                    Assert.Empty(Gui.Errors);
                });
        }

        [Fact]
        public void J36_ProgramCalibrationsAreWrittenAndReadBack()
        {
            using (var sim = Gui.Meter())
                Gui.Run(() =>
                {
                    using (var form = Developer(sim))
                    {
                        Gui.Get<SpinEdit>(form, "CalibValue2").Value = 4321;
                        Gui.Get<SpinEdit>(form, "CalibValue14").Value = 70000;
                        Gui.Click(form, "b_WritePro");
                        // CalibValue2 lands as a UInt16 at offset 2 and CalibValue14 as a UInt32
                        // at offset 36. 70000 exceeds 16 bits, so this checks the wider field.
                        Assert.Equal(4321, BitConverter.ToUInt16(sim.Meter.ProgramCal, 2));
                        Assert.Equal(70000u, BitConverter.ToUInt32(sim.Meter.ProgramCal, 36));

                        Gui.Get<SpinEdit>(form, "CalibValue2").Value = 0;
                        Gui.Click(form, "b_ReadPro");
                        Assert.Equal(4321m, Gui.Get<SpinEdit>(form, "CalibValue2").Value);
                        Assert.True(Gui.Log(form).Contains("Программные калибровки прочитаны"), Gui.Log(form));
                        sim.Meter.LoaderMode = true;   // счетчик в загрузчике отвергает запись
                        Gui.Click(form, "b_WritePro");
                        // The meter's rejection must be the last line in the log.
                        Assert.EndsWith("Запись программных калибровок. Неизвестная команда", Gui.Log(form));
                    }
                    Assert.Empty(Gui.Errors);
                });
        }

        [Fact]
        public void J37_EnergyRegistersAreBackedUpAndRestored()
        {
            // The relative name resolves against the working directory; finally deletes the file
            // even when the test fails.
            const string file = "~temp_prw.txt";
            using (var sim = Gui.Meter())
                try
                {
                    Gui.Run(() =>
                    {
                        sim.Meter.Relay = false;
                        using (var form = Developer(sim))
                        {
                            // Answering OK to F_PowerRW writes the registers to the file.
                            // Answering Yes below writes the edited file back to the meter.
                            Gui.OnDialog = f => f is F_PowerRW ? DialogResult.OK : DialogResult.Cancel;
                            Gui.Click(form, "m_PowerRW");
                            string[] lines = File.ReadAllLines(file);
                            // The file has 16 lines, and index 9 holds Energy[2, 1] as an unsigned
                            // integer.
                            Assert.Equal(16, lines.Length);
                            Assert.Equal(((uint)sim.Meter.Energy[2, 1]).ToString(), lines[9]);

                            // Replacing that line with 777 and writing the file back must change
                            // exactly that register on the meter.
                            lines[9] = "777";
                            File.WriteAllLines(file, lines);
                            Gui.OnDialog = f => f is F_PowerRW ? DialogResult.Yes : DialogResult.Cancel;
                            Gui.Click(form, "m_PowerRW");
                            Assert.Contains("Запись параметров: Данные записаны", Gui.Messages);
                            Assert.Equal(777, sim.Meter.Energy[2, 1]);
                        }
                        Assert.Empty(Gui.Errors);
                    });
                }
                finally { File.Delete(file); }
        }

        [Fact]
        public void J38_SelfTestRunsIsCancelledAndReports()
        {
            using (var sim = Gui.Meter())
                Gui.Run(() =>
                {
                    using (var form = Developer(sim))
                    {
                        // step counts dialog callbacks. The first starts a long test, the second
                        // cancels it and restarts with 300, and later calls poll until results
                        // appear. Returning None keeps the dialog open.
                        int step = 0;
                        var watch = Stopwatch.StartNew();
                        DataGridView grid = null;
                        Gui.OnDialog = f =>
                        {
                            grid = Gui.Get<DataGridView>(f, "G_OutPut");
                            var len = Gui.Get<SpinEdit>(f, "se_TestLen");
                            switch (step++)
                            {
                                case 0:
                                    len.Value = 60000;
                                    Gui.Click(f, "b_Start");
                                    break;
                                case 1:
                                    Assert.True(sim.Meter.TestRunning);
                                    Gui.Click(f, "b_Cancel");
                                    Assert.False(sim.Meter.TestRunning);
                                    len.Value = 300;
                                    Gui.Click(f, "b_Start");
                                    // The meter must receive the newly entered length before it is
                                    // overridden below.
                                    Assert.Equal(300u, sim.Meter.TestLength);
                                    // Счетчик продлил тест: первый опрос застает его идущим, опрос повторяется.
                                    sim.Meter.Handle(new Bin2 { Code = 0xD2, DS = 1, Data = BitConverter.GetBytes(900u) });
                                    break;
                                default:
                                    // Cancel closes the dialog once results arrive. The 20 s limit
                                    // keeps a stalled run from hanging the test.
                                    if (grid.Rows.Count > 0 || watch.Elapsed.TotalSeconds > 20)
                                        return DialogResult.Cancel;
                                    break;
                            }
                            return DialogResult.None;
                        };
                        Gui.Click(form, "m_TestDevice");
                        // The first row shows 900, the length set by the 0xD2 frame, not the 300
                        // entered in the dialog.
                        Assert.Equal(8, grid.Rows.Count);
                        Assert.Equal("900", grid.Rows[0].Cells[1].Value);
                        Assert.Equal("EPROM-Ok FRAM-Ok", grid.Rows[6].Cells[1].Value);
                    }
                    Assert.Empty(Gui.Errors);
                });
        }
    }
}
