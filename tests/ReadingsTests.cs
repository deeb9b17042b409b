/*
 * Runs the configurator's main form against the simulator to check current values, raw developer
 * values and status, Modbus values over a serial line, and archive records of databases and
 * journals. Small helpers fetch controls, collect DataSet rows by Name, switch tab pages, count
 * log lines and call grid click handlers that open the decoding dialog. ArchiveMeter gives the
 * archive tests a meter started from a memory image that the form itself compiled, with one
 * database and one journal. SelectObject and Read then drive the reading page. Each test takes the
 * form's log and messages, or the simulator's state, as evidence.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using DevExpress.XtraEditors;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Views.Grid;
using DevExpress.XtraTab;
using LanvoBex;
using MeterSim;
using Xunit;

namespace Tests
{
    /// <summary>Текущие значения и архивы (J20-J25) через окно конфигуратора и стенд-ин.</summary>
    [Collection("Gui")]
    public class ReadingsTests
    {
        /// <summary>
        /// Row name the form shows in place of a record's data when that record fails its check.
        /// </summary>
        private const string BadRecord = "Данные в записи не достоверны";

        private static T C<T>(FMain form, string name) { return Gui.Get<T>(form, name); }

        private static DataTable Table(FMain form, string name)
        {
            return C<DataSet>(form, "Data").Tables[name];
        }

        /// <summary>Значения строк таблицы с данным Name (по порядку).</summary>
        private static string[] Vals(FMain form, string table, string name)
        {
            // Name is matched exactly, including leading spaces, and table order is kept. When
            // several records are read, a repeated name gives one value per record, in order.
            return Table(form, table).Rows.Cast<DataRow>().Where(r => r["Name"].ToString() == name).Select(r => r["Val"].ToString()).ToArray();
        }

        private static void Page(FMain form, string tabs, string page)
        {
            var tc = C<XtraTabControl>(form, tabs);
            // First throws when no page has that name, so a renamed page fails the test
            // immediately.
            tc.SelectedTabPage = tc.TabPages.Cast<XtraTabPage>().First(p => p.Name == page);
        }

        private static int Count(FMain form, string text)
        {
            // Counts lines, not occurrences, so two matches on one log line count once.
            return Gui.Log(form).Split('\n').Count(l => l.Contains(text));
        }

        /// <summary>Щелчок по ячейке столбца column в строке вида с данным Name; возвращает строки открытого F_DispDec.</summary>
        private static List<string> ClickCell(FMain form, string view, string column, string name, string handler)
        {
            var v = C<GridView>(form, view);
            // Handle of the first row with this Name; First throws when there is none.
            int h = Enumerable.Range(0, v.RowCount).First(i => v.GetDataRow(i)["Name"].ToString() == name);
            List<string> shown = null;
            // The hook captures the F_DispDec list when the handler opens the dialog, then closes
            // it with OK. If no dialog opens, the method returns null.
            Gui.OnDialog = f => { shown = (List<string>)((F_DispDec)f).DecList.DataSource; return DialogResult.OK; };
            // The handler is invoked directly with a synthetic single left click on that row and
            // column, without going through the grid control.
            Gui.Call(form, handler, v, new RowCellClickEventArgs(new MouseEventArgs(MouseButtons.Left, 1, 0, 0, 0), h,
                v.Columns.Cast<GridColumn>().First(c => c.Name == column)));
            return shown;
        }

        /// <summary>
        /// Конфигурация по умолчанию с базой №1 (запись в минуту, кольцо из 10: статус, A+, U, P; 19 байтов) по адресу 4096
        /// и журналом №1 (8 записей, все общие события) по адресу 8192: форма компилирует ее в файл (J12), стенд-ин
        /// стартует с этим образом.
        /// </summary>
        private static MeterServer ArchiveMeter(FMain form)
        {
            C<SpinEdit>(form, "C_BD").Value = 1;
            C<SpinEdit>(form, "C_Jurnal").Value = 1;
            // Positions 0, 1, 21 and 25 of the 80-position selection string are set; all others
            // stay '0'.
            char[] bs = new string('0', 80).ToCharArray();
            foreach (int i in new[] { 0, 1, 21, 25 })
                bs[i] = '1';
            // A ring of 10 records of 19 bytes each takes 10*19 = 190 bytes from 4096, well below
            // the journal at 8192.
            Table(form, "BD").Rows.Add(0, 3, 60, 10, 19, 6, false, false, false, false, 4096L, new string(bs), 0);
            Table(form, "Jurnals").Rows.Add(0, new string('1', 16), 8192L, new string('0', 16), 8);
            // A new GUID in the name keeps repeated runs from reusing one temporary file.
            string file = Path.Combine(Path.GetTempPath(), "archives-" + Guid.NewGuid().ToString("N") + ".bin");
            // The file name is queued before the click, for the file step of mm_WriteToFile to
            // use.
            Gui.Files.Enqueue(file);
            Gui.Click(form, "mm_WriteToFile");
            var sim = new MeterServer(0, new MeterOptions { ImageFile = file });
            sim.Start();
            // The temporary image is removed once the simulator has started, so no file is left
            // behind.
            File.Delete(file);
            return sim;
        }

        /// <summary>Вид объектов архива на странице чтения: rg_ReadSelector (0 база, 1 журнал); первый объект списка выбран без щелчка.</summary>
        private static void SelectObject(FMain form, int src)
        {
            Page(form, "tc_Main", "Page_BDReader");
            C<RadioGroup>(form, "rg_ReadSelector").SelectedIndex = src;
        }

        /// <summary>Чтение записей (b_ReadBD): count записей с текущей (start &lt; 0) или с индекса start.</summary>
        private static void Read(FMain form, int count, bool forward, int start = -1)
        {
            C<SpinEdit>(form, "RecCountForRead").Value = count;
            C<CheckEdit>(form, "ForwardRead").Checked = forward;
            // When ch_DefIndex is checked, reading starts at the current record. se_SpecInd is set
            // only for an explicit start, so otherwise it keeps any earlier value.
            C<CheckEdit>(form, "ch_DefIndex").Checked = start < 0;
            if (start >= 0)
                C<SpinEdit>(form, "se_SpecInd").Value = start;
            Gui.Click(form, "b_ReadBD");
        }

        [Fact]
        public void J20_CurrentValues_OnceAndPeriodically_FixedSnapshot_Quality_StatusDecoding()
        {
            using (var sim = Gui.Meter())
                Gui.Run(() =>
                {
                    using (var form = Gui.Start())
                    {
                        Assert.True(Gui.Connect(form, sim.Port, 0, "01010101"), Gui.Log(form));
                        // The first item is unchecked first, so that the full selection is shown
                        // to come from b_SelAllCV.
                        C<CheckedListBoxControl>(form, "CL_CV").Items[0].CheckState = CheckState.Unchecked;
                        Gui.Click(form, "b_SelAllCV");

                        // Периодически: второе нажатие (через 1,3 с) останавливает опрос.
                        C<CheckEdit>(form, "ch_Period").Checked = true;
                        // A WinForms timer ticks on the UI thread, so its tick can press the
                        // button again while the first click is still polling. That second press
                        // ends the periodic read and lets the first click return.
                        var stop = new System.Windows.Forms.Timer { Interval = 1300 };
                        stop.Tick += (s, e) => { stop.Stop(); Gui.Click(form, "b_ReadCurVal"); };
                        stop.Start();
                        Gui.Click(form, "b_ReadCurVal");
                        // At least two "read" lines prove that the poll repeated within the 1.3 s.
                        Assert.True(Count(form, "Показания прочитаны") >= 2, Gui.Log(form));
                        Assert.Equal(34, Table(form, "CurVal").Rows.Count);
                        // The seal state row shows the simulator's Seals value in decimal.
                        Assert.Equal(sim.Meter.Seals.ToString(), Vals(form, "CurVal", "Состояние датчика магн. поля и эл. пломб").Single());
                        C<CheckEdit>(form, "ch_Period").Checked = false;

                        // Снимок: энергия, добавленная после фиксации, видна в текущих значениях, но не в снимке;
                        // добавленная до нее — в обоих.
                        const string t1 = "Активная энергия (прямое направление, тариф 1)";
                        // The million added before fixing appears in both readings; the second one
                        // appears only in the current reading. The displayed gap of 1000 to 1001
                        // means a raw million shows as about 1000, with one unit of room.
                        sim.Meter.Energy[0, 0] += 1000000;
                        Gui.Click(form, "b_FixCurVal");
                        sim.Meter.Energy[0, 0] += 1000000;
                        Gui.Click(form, "b_ReadFix");
                        double fixedE = double.Parse(Vals(form, "CurVal", t1).Single());
                        Gui.Click(form, "b_ReadCurVal");
                        double e1 = double.Parse(Vals(form, "CurVal", t1).Single());
                        Assert.InRange(e1 - fixedE, 1000, 1001);

                        // Часы стенд-ина не установлены — бит 22 полного статуса.
                        Assert.Contains("Часы не установлены", ClickCell(form, "V_CurVal", "colVal", "Статус счетчика (полный)", "V_CurVal_RowCellClick"));

                        Page(form, "tc_CV", "Page_CurPKE");
                        Gui.Click(form, "b_ReadCurVal");
                        // PKE1 is the voltage deviation from 230 as a percent of 230; for example,
                        // U = 232.3 gives 1.0. PKE2 is the frequency deviation from 50 in the same
                        // units as F.
                        Meter.Load l = sim.Meter.MeterLoad(sim.Meter.Now);
                        Assert.InRange((double)C<SpinEdit>(form, "s_PKE1").Value, Math.Abs(l.U - 230) / 2.3 - 0.05, Math.Abs(l.U - 230) / 2.3 + 0.05);
                        Assert.InRange((double)C<SpinEdit>(form, "s_PKE2").Value, Math.Abs(l.F - 50) - 0.01, Math.Abs(l.F - 50) + 0.01);
                        Assert.Empty(Gui.Errors);
                    }
                });
        }

        [Fact]
        public void J21_Developer_RawValues_Status_RestartTime()
        {
            using (var sim = Gui.Meter())
            {
                // Set before the form starts, so both values are in the meter's status from the
                // first read.
                sim.Meter.AdeRestarts = 7;
                sim.Meter.AdeReason = 4;
                Gui.Run(() =>
                {
                    using (var form = Gui.Start())
                    {
                        Assert.True(Gui.Connect(form, sim.Port, 2, "03030303"), Gui.Log(form));
                        Page(form, "tc_CV", "Page_RawVal");
                        Gui.Click(form, "b_ReadCurVal");
                        Assert.InRange(C<SpinEdit>(form, "cR1").Value, 2200000, 2400000);   // U × 10000

                        Page(form, "tc_CV", "Page_Status");
                        Gui.Click(form, "b_ReadCurVal");
                        // Bit 22 of status word 10 must be set, since the simulator's clock was
                        // never set.
                        Assert.NotEqual(0u, uint.Parse(C<TextEdit>(form, "t_Status_10").Text) & 1u << 22);
                        Assert.Equal("7", C<TextEdit>(form, "t_ADE_Count").Text);
                        // Reason code 4 is expected to be shown as this text.
                        Assert.Equal("изменение CRC регистров", C<TextEdit>(form, "t_ADE_Last").Text);
                        DateTime r = sim.Meter.RestartTime;
                        // The restart time is shown as a short date plus a long time in the
                        // current culture.
                        Assert.Equal(r.ToShortDateString() + " " + r.ToLongTimeString(), C<TextEdit>(form, "t_DTRestart").Text);

                        sim.Meter.Address = 99;   // счетчик не отвечает
                        Page(form, "tc_CV", "Page_RawVal");
                        Gui.Click(form, "b_ReadCurVal");
                        // With the address changed, the raw read ends with a no-reply entry in the
                        // log.
                        Assert.EndsWith("Чтение <сырых> показаний. Нет ответа от устройства", Gui.Log(form));
                        Assert.Empty(Gui.Errors);
                    }
                });
            }
        }

        [Fact]
        public void J22_CurrentValuesOverModbus()
        {
            using (var line = new SerialLine())
            {
                Meter m = line.Sim.Meter;
                m.Eeprom[Meter.SerialChannel] = 0x45;   // UART2: Modbus
                // Shifts the clock so the seconds since 2000-01-01 are 5400 modulo 7200. A
                // remainder of 1000 gives +4400 s, and a remainder of 6000 gives −600 s.
                m.ClockOffset += TimeSpan.FromSeconds(5400 - (m.Now - new DateTime(2000, 1, 1)).TotalSeconds % 7200);   // отдача в сеть
                Gui.Run(() =>
                {
                    using (var form = Gui.Start())
                    {
                        Page(form, "tc_CV", "Page_ModBus");
                        var com = C<ComboBoxEdit>(form, "COMModBus");
                        // The serial line's device name is not in the port list, so it is added
                        // and selected as the last item.
                        com.Properties.Items.Add(line.Tty);
                        com.SelectedIndex = com.Properties.Items.Count - 1;
                        Gui.Click(form, "b_ReadModBus");
                        Assert.True(Gui.Log(form).Contains("Значения считаны"), Gui.Log(form));
                        Assert.InRange(double.Parse(Vals(form, "CurVal", "Напряжение").Single()), 220, 240);
                        // These row names start with a space, and Vals matches them exactly.
                        Assert.Equal(m.Serial.ToString(), Vals(form, "CurVal", " Серийный номер счетчика").Single());
                        Assert.Equal(m.FlagsRegister.ToString(), Vals(form, "CurVal", " Регистр флагов(младший байт)").Single());
                        // Dividing by 1000 brings the simulator's power to the displayed units;
                        // the tolerance is 0.05.
                        double p = -m.MeterLoad(m.Now).P / 1000;   // мощность без знака
                        Assert.InRange(double.Parse(Vals(form, "CurVal", "Активная мощность").Single()), p - 0.05, p + 0.05);
                    }
                });
            }
        }

        [Fact]
        public void J23_DatabaseRecords_BackwardAndForwardFromCurrent_Navigation_Decoding_Copy()
        {
            Gui.Run(() =>
            {
                using (var form = Gui.Start())
                using (var sim = ArchiveMeter(form))
                {
                    Assert.True(Gui.Connect(form, sim.Port, 0, "01010101"), Gui.Log(form));
                    sim.Meter.ClockOffset += TimeSpan.FromMinutes(15);   // 15 минутных записей: кольцо из 10 полно
                    SelectObject(form, 0);

                    // Three records are read backward, ending at the current one.
                    Read(form, 3, false);
                    string[] ind = Vals(form, "BDView", "Индекс записи");
                    Assert.Equal(3, ind.Length);
                    Assert.EndsWith("(текущая)", ind[2]);
                    // The record index is the text before "(".
                    int cur = int.Parse(ind[2].Substring(0, ind[2].IndexOf('(')));
                    // Records are listed oldest first, so ind[0] is two before the current one
                    // around the ring of 10. For example, current 1 gives (1+8)%10 = 9.
                    Assert.Equal(((cur + 8) % 10).ToString(), ind[0]);
                    // Последняя запись — граница минуты; напряжение — нагрузки стенд-ина в тот момент.
                    DateTime t = DateTime.ParseExact(Vals(form, "BDView", "Дата/время")[2], "yyyy.MM.dd HH:mm:ss", null);
                    Assert.Equal(0, t.Second);
                    // Voltage is expected as whole hundredths in a ushort. For example, U =
                    // 231.456 becomes 23146 and is shown as 231.46.
                    Assert.Equal(((ushort)Math.Round(sim.Meter.MeterLoad(t).U * 100) * 0.01).ToString(), Vals(form, "BDView", "Напряжение")[2]);

                    // Вперед: текущая, за ней самая старая (кольцо полно).
                    Read(form, 2, true);
                    ind = Vals(form, "BDView", "Индекс записи");
                    cur = int.Parse(ind[0].Substring(0, ind[0].IndexOf('(')));
                    // In a full ring of 10, the next slot after the current one is the oldest
                    // record, written 9 minutes earlier.
                    Assert.Equal(new[] { cur + "(текущая)", ((cur + 1) % 10).ToString() }, ind);
                    string[] dt = Vals(form, "BDView", "Дата/время");
                    Assert.Equal(DateTime.ParseExact(dt[0], "yyyy.MM.dd HH:mm:ss", null).AddMinutes(-9).ToString("yyyy.MM.dd HH:mm:ss"), dt[1]);

                    var v = C<GridView>(form, "V_BDView");
                    Gui.Click(form, "b_2Last");
                    // After b_2Last the view is expected to show record 2, and after b_2First only
                    // record 1.
                    Assert.Equal(2, (int)v.GetDataRow(0)["Ind_Rec"]);
                    // Копирование HEX значения строки напряжения записи 2.
                    int h = Enumerable.Range(0, v.RowCount).First(i => v.GetDataRow(i)["Name"].ToString() == "Напряжение");
                    DataGridView grid = Gui.Get<DataGridView>(v.GridControl, "Grid");
                    // The current cell is set on the inner DataGridView, so m_Copy2Clip copies the
                    // HexVal of that row.
                    grid.CurrentCell = grid.Rows[h].Cells[0];
                    Gui.Click(form, "m_Copy2Clip");
                    string hex = v.GetDataRow(h)["HexVal"].ToString();
                    // Four hex digits, two bytes for the voltage value.
                    Assert.Equal(4, hex.Length);
                    Assert.Contains("Копирование Hex значения: Значение " + hex + " скопировано в буфер обмена", Gui.Messages);
                    Assert.Equal(hex, Clipboard.GetText());
                    Gui.Click(form, "b_2First");
                    Assert.True(Enumerable.Range(0, v.RowCount).All(i => (int)v.GetDataRow(i)["Ind_Rec"] == 1));
                    Assert.Contains("Часы не установлены", ClickCell(form, "V_BDView", "colVal1", "Статус счетчика (полный)", "V_BDView_RowCellClick"));

                    Assert.Empty(Gui.Errors);
                }
            });
        }

        [Fact]
        public void J23_RecordWithWrongCrc_IsShownAsNotReliable()
        {
            Gui.Run(() =>
            {
                using (var form = Gui.Start())
                using (var sim = ArchiveMeter(form))
                {
                    Assert.True(Gui.Connect(form, sim.Port, 0, "01010101"), Gui.Log(form));
                    // Three minutes forward, so that new records are due.
                    sim.Meter.ClockOffset += TimeSpan.FromMinutes(3);
                    SelectObject(form, 0);
                    Read(form, 1, true, 0);   // новые записи создает первая команда после перевода часов
                    // Offset 4096 + 19 + 7 is byte 7 of the second 19-byte record. XOR with 0x55
                    // changes that byte without updating its check value.
                    sim.Meter.Eeprom[4096 + 19 + 7] ^= 0x55;   // статус в записи 1
                    Read(form, 2, true, 0);
                    var rows = Table(form, "BDView").Rows.Cast<DataRow>().ToArray();
                    // Two records are read from index 0 and numbered 1 and 2. Only the second is
                    // replaced by the BadRecord row, with no date row, while the first still
                    // decodes its voltage.
                    Assert.Equal(new[] { 2 }, rows.Where(r => r["Name"].ToString() == BadRecord).Select(r => (int)r["Ind_Rec"]));
                    Assert.Single(rows, r => (int)r["Ind_Rec"] == 1 && r["Name"].ToString() == "Напряжение");
                    Assert.DoesNotContain(rows, r => (int)r["Ind_Rec"] == 2 && r["Name"].ToString() == "Дата/время");
                }
            });
        }

        [Fact]
        public void J24_ClearingJournal_EmptiesIt()
        {
            Gui.Run(() =>
            {
                using (var form = Gui.Start())
                using (var sim = ArchiveMeter(form))
                {
                    // The journal is read and cleared at level 1 with the administrator password.
                    Assert.True(Gui.Connect(form, sim.Port, 1, "02020202"), Gui.Log(form));
                    SelectObject(form, 1);
                    Read(form, 1, false);
                    // The newest journal record of the freshly started meter is expected to be
                    // power-on.
                    Assert.Equal("Включение питания (начало)", Vals(form, "BDView", "Расшифровка кода").Single());

                    Gui.Click(form, "b_ClearBD");
                    // The confirmation text is recorded in Gui.Messages. The read that follows
                    // finds no records and logs that data are absent.
                    Assert.Contains("Внимание!!!: Вы хотите очистить текущую базу. Все данные в ней будут потеряны! Продолжить?", Gui.Messages);
                    Read(form, 1, false);
                    Assert.Equal(0, Table(form, "BDView").Rows.Count);
                    Assert.EndsWith("Чтение записей. Данные отсутствуют", Gui.Log(form));
                }
            });
        }

        [Fact]
        public void J25_FindRecords_ByDateInterval()
        {
            Gui.Run(() =>
            {
                using (var form = Gui.Start())
                using (var sim = ArchiveMeter(form))
                {
                    Assert.True(Gui.Connect(form, sim.Port, 0, "01010101"), Gui.Log(form));
                    Gui.Click(form, "b_ReadFromDevice");   // поиск идет по карте памяти прочитанной конфигурации
                    // Eight minutes forward, so eight new minute records are due when the next
                    // command arrives.
                    sim.Meter.ClockOffset += TimeSpan.FromMinutes(8);
                    SelectObject(form, 0);
                    // m is the simulator's clock cut to the whole minute.
                    DateTime now = sim.Meter.Now, m = now.Date.AddHours(now.Hour).AddMinutes(now.Minute);
                    var found = new List<string>();
                    Gui.OnDialog = f =>
                    {
                        // The interval m−4 to m−2 covers three minute records: m−4, m−3 and m−2.
                        Gui.Get<DateTimePicker>(f, "dt_From").Value = m.AddMinutes(-4);
                        Gui.Get<DateTimePicker>(f, "dt_To").Value = m.AddMinutes(-2);
                        Gui.Click(f, "b_Find");
                        found.AddRange(Gui.Get<DataGridView>(f, "G_Found").Rows.Cast<DataGridViewRow>()
                            .Select(r => r.Cells[0].Value + " " + r.Cells[1].Value));
                        return DialogResult.OK;
                    };
                    Gui.Click(form, "b_FindRec");
                    Assert.Equal(3, found.Count);
                    int first = int.Parse(found[0].Split(' ')[0]);
                    // The three hits have consecutive ring indices modulo 10 and consecutive
                    // minute timestamps. For example, a first index of 9 gives 9, 0 and 1.
                    Assert.Equal(Enumerable.Range(0, 3).Select(k => (first + k) % 10 + " " + m.AddMinutes(k - 4).ToString("yyyy.MM.dd HH:mm:ss")), found);
                    Assert.Contains("Поиск записей: найдено 3", Gui.Log(form));
                }
            });
        }
    }
}
