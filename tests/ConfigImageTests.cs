using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using DevExpress.XtraEditors;
using DevExpress.XtraTab;
using LanvoBex;
using MeterSim;
using Xunit;

namespace Tests
{
    /// <summary>Образ конфигурации: чтение и запись в устройство (J10, J11), файл .bin (J12), память (J13), резерв (J30).</summary>
    [Collection("Gui")]
    public class ConfigImageTests
    {
        private static SpinEdit Spin(FMain form, string name) { return Gui.Get<SpinEdit>(form, name); }

        private static TextEdit Text(FMain form, string name) { return Gui.Get<TextEdit>(form, name); }

        /// <summary>Стенд-ин, запущенный с образом, который собрала форма (CompilMap), как с --image.</summary>
        private static MeterServer MeterWithImage(FMain form)
        {
            // GetTempFileName creates an empty file, which WriteAllBytes overwrites with the
            // form's CompilMap image. Port 0 lets the server pick a free port, read back later
            // from Port.
            string path = Path.GetTempFileName();
            File.WriteAllBytes(path, (byte[])Gui.Call(form, "CompilMap", false));
            var sim = new MeterServer(0, new MeterOptions { ImageFile = path });
            sim.Start();
            // The file is deleted right after Start, so the image must already be taken in by
            // then. The caller owns the returned server and disposes it.
            File.Delete(path);
            return sim;
        }

        [Fact]
        public void ReadsTheConfigurationFromTheDevice()
        {
            Gui.Run(() =>
            {
                using (var form = Gui.Start())
                {
                    Text(form, "PointName").Text = "TP-12 vvod 2";
                    Spin(form, "Lim_Energi").Value = 1234;
                    using (var sim = MeterWithImage(form))
                    {
                        Text(form, "PointName").Text = "";
                        Spin(form, "Lim_Energi").Value = 0;
                        // Connects at level 0 with that level's password, and shows the log on
                        // failure.
                        Assert.True(Gui.Connect(form, sim.Port, 0, "01010101"), Gui.Log(form));
                        Gui.Click(form, "b_ReadFromDevice");
                    }
                    Assert.EndsWith("Чтение конфигурации из устройства - OK", Gui.Log(form));
                    Assert.Equal("TP-12 vvod 2", Text(form, "PointName").Text);
                    Assert.Equal(1234m, Spin(form, "Lim_Energi").Value);
                }
                Assert.Empty(Gui.Errors);
            });
        }

        [Fact]
        public void WritesTheConfigurationAndReadsItBack()
        {
            using (var sim = Gui.Meter())
                Gui.Run(() =>
                {
                    using (var form = Gui.Start())
                    {
                        Assert.True(Gui.Connect(form, sim.Port, 1, "02020202"), Gui.Log(form));
                        Spin(form, "ValueSpin02").Value = 2.5m;   // блок C, страница ПКЭ
                        Spin(form, "Dx04").Value = 7;             // блок D, страница индикатора
                        Gui.Click(form, "b_Write2Device");
                        byte[] map = (byte[])Gui.Call(form, "CompilMap", false);   // с размерами памяти, прочитанными при записи
                        Assert.Contains("Клонирование конфигурации ОК", Gui.Log(form));
                        Assert.Equal(map, sim.Meter.Cfg.Take(map.Length));
                        // The write has ended the connection, hence the second Connect before
                        // reading back.
                        Assert.False(form.Connected);

                        // Both fields are zeroed so that only the read can bring back 2.5 and 7.
                        Spin(form, "ValueSpin02").Value = 0;
                        Spin(form, "Dx04").Value = 0;
                        Assert.True(Gui.Connect(form, sim.Port, 1, "02020202"), Gui.Log(form));
                        Gui.Click(form, "b_ReadFromDevice");
                        Assert.Equal(2.5m, Spin(form, "ValueSpin02").Value);
                        Assert.Equal(7m, Spin(form, "Dx04").Value);
                    }
                    Assert.Empty(Gui.Errors);
                });
        }

        [Fact]
        public void SavesAndLoadsTheConfigurationFile()
        {
            string path = Path.Combine(Path.GetTempPath(), "map_" + Guid.NewGuid().ToString("N") + ".bin");
            using (var sim = Gui.Meter())
                Gui.Run(() =>
                {
                    using (var form = Gui.Start())
                    {
                        Spin(form, "Lim_Power").Value = 321;
                        Gui.Click(form, "mm_WriteToFile");   // диалог отменен
                        // No path is queued for this first save, so it is cancelled and the log
                        // says so.
                        Assert.EndsWith("Запись конфигурации в файл - отмена", Gui.Log(form));
                        Assert.True(Gui.Connect(form, sim.Port, 1, "02020202"), Gui.Log(form));
                        Gui.Click(form, "b_Write2Device");   // перечитывает размеры памяти
                        Gui.Files.Enqueue(path);
                        Gui.Click(form, "mm_WriteToFile");
                        Assert.Equal(sim.Meter.Eeprom.Take(sim.Meter.ImageLength), File.ReadAllBytes(path));

                        // The field is zeroed, then loaded from the same path; only the file can
                        // restore 321.
                        Spin(form, "Lim_Power").Value = 0;
                        Gui.Files.Enqueue(path);
                        Gui.Click(form, "mm_ReadFromFile");
                        Assert.EndsWith("Чтение конфигурации из файла - OK", Gui.Log(form));
                        Assert.Equal(321m, Spin(form, "Lim_Power").Value);
                    }
                    Assert.Empty(Gui.Errors);
                });
            File.Delete(path);
        }

        [Fact]
        public void PlacesArchivesInTheDeviceMemory()
        {
            using (var sim = Gui.Meter())
                Gui.Run(() =>
                {
                    using (var form = Gui.Start())
                    {
                        // Connects at level 2 with that level's password.
                        Assert.True(Gui.Connect(form, sim.Port, 2, "03030303"), Gui.Log(form));
                        // База из 100 записей по 20 байтов, еще не размещенная (адрес 0).
                        Spin(form, "C_BD").Value = 1;
                        var data = Gui.Get<DataSet>(form, "Data");
                        data.Tables["BD"].Rows.Add(0, 3, 1, 100, 20, 6, false, false, false, false, 0L, "", 0);
                        // Selecting the memory page runs the layout check, which must report the
                        // unplaced base through Gui.Messages.
                        Gui.Get<XtraTabControl>(form, "tc_Main").SelectedTabPage = Gui.Get<XtraTabPage>(form, "Page_Memory");
                        Assert.Contains("Ошибка: Внимание, обнаружена ошибка в распределении памяти. Требуется вмешательство.", Gui.Messages);

                        // Two banks of 64 and 32 KB give 96 KB, which is 98304 bytes or 0x18000;
                        // v_eeprom shows it in both forms.
                        sim.Meter.Banks[1] = 32;   // 64 + 32 КБ
                        Gui.Click(form, "b_ReadMemSize");
                        Assert.Equal("98304/18000h", Text(form, "v_eeprom").Text);
                        Gui.Click(form, "b_ReCalc");
                        // b_ReCalc places the base at the top of memory. 100 records of 20 bytes
                        // take 2000 bytes, so the address is 98304 − 2000 = 96304.
                        Assert.Equal(98304L - 2000, data.Tables["BD"].Rows[0]["Adr"]);
                        // After recalculation, every object in the memory map must be marked
                        // right.
                        Assert.All(data.Tables["Obj_In_Mem"].Rows.Cast<DataRow>(), r => Assert.True((bool)r["IsRight"]));
                        data.Tables["BD"].Rows[0]["Adr"] = 0L;   // база снова на адресе 0: карта памяти обновляется кнопкой
                        Gui.Click(form, "b_MemRefredh");
                        // After the refresh, at least one object must be marked wrong.
                        Assert.Contains(data.Tables["Obj_In_Mem"].Rows.Cast<DataRow>(), r => !(bool)r["IsRight"]);
                    }
                    Assert.Empty(Gui.Errors);
                });
        }

        [Fact]
        public void ReserveMenuKeepsAndRestoresTheConfiguration()
        {
            using (var sim = Gui.Meter())
                Gui.Run(() =>
                {
                    using (var form = Gui.Start())
                    {
                        Assert.True(Gui.Connect(form, sim.Port, 1, "02020202"), Gui.Log(form));
                        Assert.True(Gui.Get<ToolStripMenuItem>(form, "m_Reserv").Enabled);
                        Spin(form, "SCHED_Volum").Value = 164;   // образ 600 байтов: два полных куска по 300
                        foreach (string item in new[] { "m_WriteMapToReserv", "m_CheckReserv", "m_CompareMapWorkReserv", "m_RecoveryFromRezerv",
                            "m_CompareMapWorkReserv", "m_StatusMap", "m_CleanReserv", "m_CheckReserv", "m_ClonMapToReserv", "m_CheckReserv" })
                            Gui.Click(form, item);
                        byte[] map = (byte[])Gui.Call(form, "CompilMap", false);   // с размерами памяти, прочитанными 0x20
                        Assert.Equal(map, sim.Meter.Eeprom.Take(map.Length));
                        // Each log line loses its first nine characters before the comparison, and
                        // Skip(1) below ignores the first line. A line shorter than nine
                        // characters would throw here.
                        string[] log = Gui.Log(form).Split('\n').Select(l => l.Substring(9)).ToArray();
                        // StatusMap adds no log line; its text goes to Gui.Messages. The first
                        // comparison after writing and checking the reserve reports errors, while
                        // the one after restoring reports a match.
                        Assert.Equal(new[]
                        {
                            "Опрос объема памяти устройства закончился удачно.",
                            "Очистка области резервной конфигурации - Ok",
                            "Запись резервной конфигурации ОК",
                            "Проверка резервной конфигурации ОК",
                            "Ошибка: Сравнение конфигурации. Ошибка с резервной конфигурацией",
                            "Ошибка: Сравнение конфигурации - Ошибка",
                            "Восстановление конфигурации ОК",
                            "Основная и резервная конфигурации совпадают",
                            "Очистка области резервной конфигурации - Ok",
                            "Ошибка: Проверка резервной конфигурации - резервная копия не корректна",
                            "Клонирование конфигурации ОК",
                            "Проверка резервной конфигурации ОК",
                        }, log.Skip(1));
                        // Single fails unless exactly one message starts with the status heading.
                        string status = Gui.Messages.Single(m => m.StartsWith("Статус конфигурации:"));
                        Assert.Contains("предусмотрено использование резервного блока конфигурации - Да", status);
                        Assert.Contains("конфигурации основного и резервного блоков совпадают - Да", status);
                        Assert.Contains("ошибка загрузки основного конфигурационного блока - Нет", status);
                    }
                    Assert.Empty(Gui.Errors);
                });
        }

        [Fact]
        public void ReadReportsDamagedChecksums()
        {
            Gui.Run(() =>
            {
                using (var form = Gui.Start())
                using (var sim = MeterWithImage(form))
                {
                    byte[] eeprom = sim.Meter.Eeprom;
                    // The 32-bit value at offset 64 is used as the offset of block C. XOR 0xFF
                    // changes that byte whatever it held, so the block's checksum fails.
                    eeprom[BitConverter.ToUInt32(eeprom, 64)] ^= 0xFF;   // первый байт блока C
                    Assert.True(Gui.Connect(form, sim.Port, 0, "01010101"), Gui.Log(form));
                    Gui.Click(form, "b_ReadFromDevice");
                    // This damage must produce a checksum error for the PKE block in the log.
                    Assert.Contains("Ошибка: Ошибка контрольной суммы: описание измерителя ПКЭ", Gui.Log(form));

                    // The earlier damage stays in place. A damaged table CRC must stop the second
                    // read, made on the same connection, and its message must be the last in the
                    // log.
                    eeprom[130] ^= 0xFF;   // CRC таблицы 0
                    Gui.Click(form, "b_ReadFromDevice");
                    Assert.EndsWith("Не совпадают контрольные суммы в описателе конфигурации! Чтение прервано", Gui.Log(form));
                }
                Assert.Empty(Gui.Errors);
            });
        }
    }
}
