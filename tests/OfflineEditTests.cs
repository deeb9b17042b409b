/*
 * Drives the configuration window FMain through the Gui helper without a device, editing each
 * section as a user would. Each result is checked by compiling the image with CompilMap and
 * decoding it back with Map. Every test runs inside Gui.Run on a form from Gui.Start and queues
 * file names in Gui.Files ahead of clicks that read or write files. Gui.OnDialog scripts any modal
 * dialog the click opens. Shared helpers reach controls and the Data tables by name, build a DLMS
 * tariff plan, add frames through the editor and round-trip an image through a file. Most tests
 * finish by asserting Gui.Errors is empty, so an error raised inside the form fails the test even
 * when all assertions pass.
 */
using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Argo.Devices.SmartOn;
using DevExpress.XtraEditors;
using LanvoBex;
using Xunit;

namespace Tests
{
    /// <summary>Правка конфигурации без устройства (J14–J17, J19): итог виден в скомпилированном образе.</summary>
    [Collection("Gui")]
    public class OfflineEditTests
    {
        /// <summary>
        /// Looks a table up by name in the form's "Data" data set.
        /// </summary>
        static DataTable T(FMain f, string name) => Gui.Get<DataSet>(f, "Data").Tables[name];
        static SpinEdit Spin(FMain f, string name) => Gui.Get<SpinEdit>(f, name);
        /// <summary>
        /// Gives a fresh unique file name in the temp folder, and each test deletes what it
        /// creates.
        /// </summary>
        static string Temp(string ext) => Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ext);

        /// <summary>Образ, как его компилирует J11/J12, разобранный обратно.</summary>
        static Map Image(FMain f)
        {
            var m = new Map(false);
            // Compiles through the form's own CompilMap exactly as a user save would, then decodes
            // the bytes with an independent Map.
            var err = m.DeCompilDetail((byte[])Gui.Call(f, "CompilMap", false));
            // On failure the message joins the decoder errors with everything the form reported,
            // so the cause is visible.
            Assert.True(err.Count == 0, string.Join("\n", err.Concat(Gui.Messages)));
            return m;
        }

        static void SetMd(FMain f, params int[] md)
        {
            // Sets spins md1..md8 in order from md; fewer than eight values throw an index
            // exception.
            for (int i = 0; i < 8; i++) Spin(f, "md" + (i + 1)).Value = md[i];
        }

        /// <summary>Уровень разработчика тест выбирает сам (без подключаемого модуля его нет в списке).</summary>
        /// <summary>Рассылка включена, ее страница открыта (дерево фреймов получает выбор узла только показанным).</summary>
        static void Distribution(FMain f)
        {
            // Distribution is enabled before its page is shown, so the frame tree is live when the
            // helpers select nodes in it.
            Gui.Get<CheckEdit>(f, "ch_EnableDistrib").Checked = true;
            Gui.Get<DevExpress.XtraTab.XtraTabControl>(f, "tc_Main").SelectedTabPage = Gui.Get<DevExpress.XtraTab.XtraTabPage>(f, "Page_Distributions");
        }

        /// <summary>Новый фрейм в разделе через редактор; hex-вид включен при старте окна.</summary>
        static void NewFrame(FMain f, string sect, string tx, bool send = false)
        {
            // Selecting the section node first makes the new frame land in that section.
            Node(f, sect, -1);
            Gui.Click(f, "b_AddFrame");
            Gui.Get<TextBox>(f, "TxTextBox").Text = tx;
            // The three send flags are set together, so a frame is either sent in all three cases
            // or in none.
            foreach (string c in new[] { "Fr_SendOnWrite", "Fr_SendFirstCicle", "Fr_SendLastCicle" })
                Gui.Get<CheckBox>(f, c).Checked = send;
            Gui.Click(f, "b_SaveFrame");
        }

        /// <summary>Выбирает раздел дерева фреймов (i &lt; 0) или его i-й фрейм.</summary>
        static void Node(FMain f, string sect, int i)
        {
            var tree = Gui.Get<TreeView>(f, "FR_Tree");
            // Sections are found by node key; i < 0 selects the section itself, otherwise its i-th
            // child.
            tree.SelectedNode = i < 0 ? tree.Nodes[sect] : tree.Nodes[sect].Nodes[i];
        }

        /// <summary>
        /// TX strings in the order the compiled image stores the frames.
        /// </summary>
        static string Frames(Map.Block_F b) => string.Join(" ", b.LFrame.Select(x => x.TX));

        /// <summary>
        /// Skips the grid's new-row placeholder, joining cells with spaces and rows with "|".
        /// </summary>
        static string Grid(FMain f, string name) => string.Join("|", Gui.Get<DataGridView>(f, name).Rows.Cast<DataGridViewRow>()
            .Where(r => !r.IsNewRow).Select(r => string.Join(" ", r.Cells.Cast<DataGridViewCell>().Select(c => c.Value))));

        /// <summary>Тарифный план для календарей DLMS: два сезона, выходные — тип дня 2, праздник и особый день.</summary>
        static void DlmsPlan(FMain f)
        {
            Gui.Level(f, 1);
            Spin(f, "DLMS_Volum").Value = 3000;
            Gui.Get<TextEdit>(f, "CalActName").Text = "Calendar 1";
            // Two day types; the week grid later expected from this plan shows weekdays as type 1
            // and the last two days as type 2.
            SetMd(f, 2, 1, 1, 1, 1, 1, 2, 1);
            // Season rows are month then day, so seasons start on 1 April and 1 October.
            T(f, "Sesons").Rows.Add(4, 1);
            T(f, "Sesons").Rows.Add(10, 1);
            T(f, "Holiday").Rows.Add(1, 7);
            // The special day row is month, day and day type.
            T(f, "SpecialDay").Rows.Add(3, 8, 2);
            // Rows are season, day type, hour, minute and tariff. Season 1 type 1 switches to
            // tariff 1 at 07:00 and to tariff 2 at 23:00, which later become the two actions of
            // day 11.
            foreach (var t in new[] { new object[] { 1, 1, 7, 0, 1 }, new object[] { 1, 1, 23, 0, 2 }, new object[] { 1, 2, 0, 0, 2 },
                                      new object[] { 2, 1, 8, 0, 1 }, new object[] { 2, 2, 0, 0, 2 } })
                T(f, "Tariffing").Rows.Add(t);
            // Counts are set to match the plan: two tariffs, seasons, day types and switches per
            // day.
            foreach (var c in new[] { "tarif_Count", "dl_Sesons", "e_maxtypeday", "Switch_Tarif_Count" }) Spin(f, c).Value = 2;
            Spin(f, "dl_Holiday").Value = Spin(f, "dl_Special").Value = 1;
        }

        /// <summary>Образ сохраняется (J12) и читается обратно: календари показаны из его файлов.</summary>
        static void SaveAndLoadImage(FMain f)
        {
            string file = Temp(".bin");
            // The same file name is queued twice, once for the write click and once for the read
            // click.
            Gui.Files.Enqueue(file);
            Gui.Click(f, "mm_WriteToFile");
            Gui.Files.Enqueue(file);
            Gui.Click(f, "mm_ReadFromFile");
            File.Delete(file);
            // The log must end with the read-OK line, so a failed read fails here and shows the
            // whole log.
            Assert.True(Gui.Log(f).EndsWith("Чтение конфигурации из файла - OK"), Gui.Log(f));
        }

        /// <summary>
        /// File bodies as hex strings, so two images can be compared by value.
        /// </summary>
        static string[] Files(Map.Block_G g) => g.Files.Select(x => BitConverter.ToString(x.F_Body)).ToArray();

        static int[] Md(Map.Block_A a) => new int[] { a.md1, a.md2, a.md3, a.md4, a.md5, a.md6, a.md7, a.md8 };

        /// <summary>
        /// Saves a tariff template, wrecks the plan, then loads the template and checks that the
        /// image matches what was saved.
        /// </summary>
        [Fact]
        public void TariffTemplateSavedAndLoaded()
        {
            string file = Temp(".xml");
            Gui.Run(() =>
            {
                using (var form = Gui.Start())
                {
                    Spin(form, "tarif_Count").Value = 2;
                    // md7 is set to 3, above the limit that the reset below brings in.
                    SetMd(form, 2, 1, 1, 1, 1, 1, 3, 2);
                    T(form, "Sesons").Rows.Add(4, 1);
                    T(form, "Holiday").Rows.Add(5, 9);
                    // Three tariff rows, one per day type t, switching to tariff 2 at (6 + t):30.
                    for (int t = 1; t <= 3; t++)
                        T(form, "Tariffing").Rows.Add(1, t, 6 + t, 30, 2);
                    Gui.Files.Enqueue(file);
                    Gui.Click(form, "b_Save_Template");

                    // Resetting all day types to 1 and moving focus lets the form apply the new
                    // limit before loading.
                    SetMd(form, 1, 1, 1, 1, 1, 1, 1, 1);
                    Gui.Focus(form, "md8");
                    Gui.Focus(form, "tarif_Count");   // один тип дня: MaxValue md1..md8 = 2, а шаблон ставит и 3
                    T(form, "Sesons").Clear(); T(form, "Tariffing").Clear();
                    // tarif_Count is changed to 3 so the load must visibly restore 2.
                    Spin(form, "tarif_Count").Value = 3;
                    Gui.Files.Enqueue(file);
                    Gui.Click(form, "b_Load_Template");

                    var a = Image(form).Bl_A;
                    // The template restores md7 = 3 although the current limit is 2.
                    Assert.Equal(new[] { 2, 1, 1, 1, 1, 1, 3, 2 }, Md(a));
                    Assert.Equal(new byte[] { 2, 1, 3, 1, 1 }, new[] { a.Tarif_Count, a.Sesons_Count, a.Typeday_Count, a.Holiday_Count, a.Switch_Tarif_Max });
                    Assert.Equal("5.9", a.LHoliday[0].M + "." + a.LHoliday[0].D);
                    // The loop's rows give 1:7:30:2, 2:8:30:2 and 3:9:30:2.
                    Assert.Equal("1:7:30:2,2:8:30:2,3:9:30:2", string.Join(",", a.LTariffing.Select(s => s.TypeDay + ":" + s.HH + ":" + s.MM + ":" + s.Tarif)));
                    Assert.True(Gui.Log(form).Contains("Чтение тарифного расписания из файла - OK"), Gui.Log(form));

                    // This replaces the template with an empty data set, so the next load must
                    // fail to parse.
                    File.WriteAllText(file, "<NewDataSet />");     // файл без таблицы DayArray
                    Gui.Files.Enqueue(file);
                    Gui.Click(form, "b_Load_Template");
                    Assert.EndsWith("Чтение тарифного расписания из файла - ошибка разбора файла!", Gui.Log(form));
                }
                Assert.Empty(Gui.Errors);
            });
            File.Delete(file);
        }

        [Fact]
        public void TariffPlanEditedInDialogs()
        {
            Gui.Run(() =>
            {
                using (var form = Gui.Start())
                {
                    Spin(form, "tarif_Count").Value = 2;
                    // Day types 1, 3 and 5 are used with gaps, and the form renumbers them 1, 2
                    // and 3 once focus leaves md8.
                    SetMd(form, 1, 3, 3, 3, 3, 3, 5, 1);
                    Gui.Focus(form, "md8");
                    Gui.Focus(form, "tarif_Count");              // типы 1, 3, 5 становятся 1, 2, 3
                    Gui.Focus(form, "md8");
                    // md8 = 4 introduces a fourth day type after the renumbering.
                    Spin(form, "md8").Value = 4;                 // новый тип дня
                    Gui.Focus(form, "tarif_Count");

                    // Every "Добавить" button in the list dialog is clicked once, then the first
                    // season, holiday and special-day rows are edited through the tables.
                    Gui.OnDialog = dlg =>
                    {
                        foreach (Button b in Gui.Controls(dlg).OfType<Button>().Where(b => b.Text == "Добавить").ToArray())
                            b.PerformClick();
                        T(form, "Sesons").Rows[0]["M"] = 10;
                        T(form, "Holiday").Rows[0]["D"] = 7;
                        T(form, "SpecialDay").Rows[0].ItemArray = new object[] { 3, 8, 2 };
                        return DialogResult.OK;
                    };
                    // The Gui.OnDialog handler above runs when this button opens the dialog.
                    Gui.Click(form, "b_ListChang");

                    Gui.OnDialog = dlg =>
                    {
                        // For each of the four day types the handler selects grid row i and adds a
                        // switch. Type 1 gets one extra add after a delete, and its second row is
                        // set to 07:30 tariff 2.
                        for (int i = 0; i < 4; i++)
                        {
                            // The row-click handler is invoked directly with a synthetic left
                            // click on row i, which is how the dialog learns the chosen day type.
                            Gui.Call(dlg, "V_SD_RowCellClick", null, new DevExpress.XtraGrid.Views.Grid.RowCellClickEventArgs(
                                new MouseEventArgs(MouseButtons.Left, 1, 0, 0, 0), i, null));
                            Gui.Click(dlg, "b_Add");
                            if (i == 0)
                            {
                                Gui.Click(dlg, "b_Del");
                                Gui.Click(dlg, "b_Add");
                                Gui.Click(dlg, "b_Add");
                                T(form, "Tariffing").Rows[1].ItemArray = new object[] { 1, 1, 7, 30, 2 };
                            }
                        }
                        return DialogResult.OK;
                    };
                    Gui.Click(form, "b_Tarif");

                    var a = Image(form).Bl_A;
                    // The renumbered types 1, 2 and 3 plus the new type 4 reach the image.
                    Assert.Equal(new[] { 1, 2, 2, 2, 2, 2, 3, 4 }, Md(a));
                    // Type 1 has two switches and every other type has one, so Switch_Tarif_Max is
                    // 2.
                    Assert.Equal(new byte[] { 4, 2 }, new[] { a.Typeday_Count, a.Switch_Tarif_Max });
                    // The special day again reads 35.8 because its month byte packs type 2 with
                    // month 3.
                    Assert.Equal("10.1 1.7 35.8", string.Join(" ", a.LSesons.Concat(a.LHoliday).Concat(a.LSpecialDay).Select(x => x.M + "." + x.D)));
                    // Added switches default to 00:00 tariff 1; only type 1's edited second row
                    // differs.
                    Assert.Equal("1:0:0:1,1:7:30:2,2:0:0:1,3:0:0:1,4:0:0:1", string.Join(",", a.LTariffing.Select(x => x.TypeDay + ":" + x.HH + ":" + x.MM + ":" + x.Tarif)));
                }
                Assert.Empty(Gui.Errors);
            });
        }

        [Fact]
        public void DoutScheduleEditedByDay()
        {
            Gui.Run(() =>
            {
                using (var form = Gui.Start())
                {
                    Gui.OnDialog = dlg =>
                    {
                        Gui.Get<SpinEdit>(dlg, "Count_switch").Value = 2;
                        // Index 3 selects the by-day-of-year schedule that the comment names.
                        Gui.Get<ComboBox>(dlg, "c_Type_Schedule").SelectedIndex = 3;    // по дням года
                        return DialogResult.OK;
                    };
                    Gui.Click(form, "b_ChangeDOUT");
                    Gui.Get<ComboBoxEdit>(form, "c_month").SelectedIndex = 1;
                    // 29 February is day 31 + 29 = 60.
                    Gui.Click(form, "b_Day29");                     // 29 февраля, день 60
                    // Three adds are tried where only two switches are allowed; the third must be
                    // refused with the message checked next.
                    for (int i = 0; i < 3; i++) Gui.Click(form, "b_AddRecShedulDay");
                    Assert.Equal("Ввод нового переключения: Нельзя задать больше переключений, чем указано (2)", Gui.Messages.Last());
                    var dout = T(form, "DOUT");
                    dout.Rows[0].ItemArray = new object[] { 60, 6, 15, true, false, false };
                    dout.Rows[1].ItemArray = new object[] { 60, 20, 0, false, false, true };
                    // After this click the image holds 732 records, two for each of 366 days, and
                    // the last pair belongs to day 366, so the edited day was copied across the
                    // year.
                    Gui.Click(form, "b_Copy");

                    var b = Image(form).Bl_B;
                    Assert.Equal(new byte[] { 2, 3 }, new[] { b.Count_switch, b.Type_Schedule });
                    Assert.Equal(732, b.LDOUT.Count);
                    Assert.Equal("366 6:15 True False False|366 20:0 False False True", string.Join("|", b.LDOUT.Skip(730).Select(x =>
                        x.IndDay + " " + x.HH + ":" + x.MM + " " + x.OnOff_IO1 + " " + x.OnOff_IO2 + " " + x.OnOff_Rel)));
                }
                Assert.Empty(Gui.Errors);
            });
        }

        /// <summary>
        /// Adds, edits and deletes archive bases and journals at developer level, then checks that
        /// the survivors, their addresses and bit masks reach the image.
        /// </summary>
        [Fact]
        public void ArchivesAddedEditedAndDeletedAtDeveloperLevel()
        {
            Gui.Run(() =>
            {
                using (var form = Gui.Start())
                {
                    // Level 2 is set before any archive button is used.
                    Gui.Level(form, 2);
                    var par = Gui.Get<CheckedListBoxControl>(form, "CL_BDParams");
                    var events = Gui.Get<CheckedListBoxControl>(form, "JournalBits1List");
                    // Pass i fills base slot i at address 0x4000 + i and journal slot i at 0x6000
                    // + i, with event bit i.
                    for (int i = 0; i < 2; i++)
                    {
                        Gui.Click(form, "b_BD_Add");
                        Gui.Get<ComboBoxEdit>(form, "c_BD_Selector").SelectedIndex = i;
                        Gui.Focus(form, "se_AdrBD");
                        Spin(form, "se_AdrBD").Value = 0x4000 + i;
                        // The second base also gets its first parameter checked and type index 1.
                        if (i == 1) par.Items[0].CheckState = CheckState.Checked;
                        if (i == 1) Gui.Get<ComboBoxEdit>(form, "c_BDType").SelectedIndex = 1;
                        // The first base ends with every parameter checked. For the second, invert
                        // turns its one checked parameter off and all the others on.
                        Gui.Click(form, i == 0 ? "menu_SelectAll" : "menu_InvertSelect");
                        // Moving focus back to the selector is what stores the edits for the
                        // current slot.
                        Gui.Focus(form, "c_BD_Selector");

                        Gui.Click(form, "b_Jur_Add");
                        Gui.Get<ComboBoxEdit>(form, "c_Jur_Selector").SelectedIndex = i;
                        Gui.Focus(form, "JournalAddressSpin");
                        Spin(form, "JournalAddressSpin").Value = 0x6000 + i;
                        events.Items[i].CheckState = CheckState.Checked;
                        Gui.Focus(form, "c_Jur_Selector");
                    }
                    Gui.Get<ComboBoxEdit>(form, "c_BD_Selector").SelectedIndex = 1;
                    Gui.Focus(form, "c_BD_Selector");                 // тип базы 2 сохраняется снова
                    Gui.Get<ComboBoxEdit>(form, "c_BD_Selector").SelectedIndex = 0;
                    // Reselecting slot 0 must show the address stored for it, 0x4000.
                    Assert.Equal(0x4000, Spin(form, "se_AdrBD").Value);
                    // Deleting base 0 and journal 0 leaves the second base (0x4001) and the second
                    // journal (0x6001).
                    Gui.Click(form, "b_BD_Del");
                    Gui.Get<ComboBoxEdit>(form, "c_Jur_Selector").SelectedIndex = 0;
                    Gui.Click(form, "b_Jur_Del");

                    Gui.Get<DevExpress.XtraTab.XtraTabControl>(form, "Tab_Arc").SelectedTabPage = Gui.Get<DevExpress.XtraTab.XtraTabPage>(form, "Page_DLMS_Jur");
                    // Fills DLMS journal slot i with event type type at address 0x7000 + type,
                    // then moves focus back to the selector to store the row.
                    Action<int, int> jur2 = (i, type) =>
                    {
                        Gui.Get<ComboBoxEdit>(form, "c_Jur2_Selector").SelectedIndex = i;
                        Gui.Focus(form, "se_TypeEvent_Jur2");
                        Spin(form, "se_TypeEvent_Jur2").Value = type;
                        Spin(form, "se_AdrJur2").Value = 0x7000 + type;
                        Gui.Focus(form, "c_Jur2_Selector");
                    };
                    // Types 5 and 6 are added, then type 5 is deleted, leaving 6.
                    for (int i = 0; i < 2; i++)
                    {
                        Gui.Click(form, "b_Jur2_Add");
                        jur2(i, 5 + i);
                    }
                    Gui.Get<ComboBoxEdit>(form, "c_Jur2_Selector").SelectedIndex = 0;
                    Gui.Click(form, "b_Jur2_Del");
                    Gui.Click(form, "b_Jur2_Add");
                    Gui.Click(form, "b_Jur2_Add");
                    // Two more rows get types 12 and 11 out of order, and the one holding 11 is
                    // deleted, so 6 and 12 must remain.
                    jur2(2, 12);   // выбраны не по порядку: строка журнала 3 раньше строки журнала 2
                    jur2(1, 11);
                    Gui.Get<ComboBoxEdit>(form, "c_Jur2_Selector").SelectedIndex = 1;
                    Gui.Click(form, "b_Jur2_Del");

                    var e = Image(form).Bl_E;
                    Assert.Equal(0x4001u, e.LBD.Single().Adr);
                    // The first parameter was inverted off and the rest on, so the mask reads "0"
                    // followed by ones, with trailing zeros trimmed.
                    Assert.Equal("0" + new string('1', par.Items.Count - 1), e.LBD[0].BString.TrimEnd('0'));
                    // 0x6001 is 24577, and event bit 1 shows as "01".
                    Assert.Equal("24577 01", e.LJurnals.Single().Adr + " " + e.LJurnals[0].BS1.TrimEnd('0'));
                    Assert.Equal(new byte[] { 6, 12 }, e.LJurnals2.Select(j => j.TypeEvent));
                    Assert.Equal(0xFF, e.LBD[0].Type_Per);              // вторая база непериодическая

                    // The non-periodic type must also survive a save and reload and a reselection
                    // of the base.
                    SaveAndLoadImage(form);
                    Gui.Get<ComboBoxEdit>(form, "c_BD_Selector").SelectedIndex = 0;
                    Gui.Focus(form, "c_BD_Selector");
                    Assert.Equal(0xFF, Image(form).Bl_E.LBD.Single().Type_Per);
                }
                Assert.Empty(Gui.Errors);
            });
        }

        /// <summary>
        /// Adds frames to three sections, reorders and edits them in the tree, deletes one, then
        /// checks frame order, timeouts and the last-frame indexes in the image.
        /// </summary>
        [Fact]
        public void FramesEditedInTree()
        {
            Gui.Run(() =>
            {
                using (var form = Gui.Start())
                {
                    Distribution(form);
                    // Only the Send frame has the send flags set.
                    NewFrame(form, "Send", "0102", true);
                    foreach (string tx in new[] { "AA", "BB", "CC" }) NewFrame(form, "Connect", tx);
                    NewFrame(form, "IniCom", "DD");
                    Node(form, "Connect", 1);
                    Gui.Click(form, "b_FUp");                      // BB AA CC
                    Node(form, "Connect", 1);
                    Gui.Click(form, "b_FDown");                    // BB CC AA
                    Gui.Click(form, "b_Ref");
                    Node(form, "Connect", 2);
                    // The editor value 1500 comes out as 15 in the image.
                    Gui.Get<NumericUpDown>(form, "Fr_TimeOut").Value = 1500;
                    Gui.Click(form, "b_SaveFrame");
                    Node(form, "IniCom", 0);
                    Gui.Click(form, "b_DelFrame");
                    // After the IniCom frame is deleted, the Send frame follows the three Connect
                    // frames and is numbered 4.
                    Assert.Equal("4: Таймаут=0 Пауза=0 Попыток=0 Запрос=0102 Ответ=", Gui.Get<TreeView>(form, "FR_Tree").Nodes["Send"].Nodes[0].Text);

                    var b = Image(form).Bl_F;
                    // Connect frames come first in their reordered sequence, followed by the Send
                    // frame.
                    Assert.Equal("BB CC AA 0102", Frames(b));
                    Assert.Equal(15, b.LFrame[2].TimeOut);
                    // Indexes are 0-based in the image: AA, the last Connect frame, is 2, and the
                    // Send frame is 3.
                    Assert.Equal(new byte[] { 2, 3, 3, 3 }, new[] { b.ILastFrameConnect, b.ILastFrameSend, b.ISendFrameOnWrite, b.ISendFrameLastCicleBrCast });

                    // Four frames already exist at indexes 0..3, so the new frames take 4..12 and
                    // the eight variant ends are 4..11.
                    for (int i = 0; i < 9; i++)                   // 8 концов вариантов, последний фрейм не из них
                    {
                        Node(form, "IniCom", -1);
                        Gui.Click(form, "b_AddFrame");
                        Gui.Get<TextBox>(form, "TxTextBox").Text = "EE";
                        Gui.Get<CheckBox>(form, "Fr_LastFrameVar").Checked = i < 8;
                        Gui.Click(form, "b_SaveFrame");
                    }
                    b = Image(form).Bl_F;
                    Assert.Equal(new byte[] { 4, 11 }, new[] { b.ILastFrame_ICO_Var1, b.ILastFrame_ICO_Var8 });
                }
                Assert.Empty(Gui.Errors);
            });
        }

        [Fact]
        public void FramesSavedAndLoadedAsXml()
        {
            string file = Temp(".xml");
            Gui.Run(() =>
            {
                using (var form = Gui.Start())
                {
                    // The Connect frame BB is added after the save, and loading the file must drop
                    // it again.
                    Distribution(form);
                    NewFrame(form, "Send", "0102", true);
                    NewFrame(form, "Connect", "AA");
                    Gui.Files.Enqueue(file);
                    Gui.Click(form, "b_SaveDistr");
                    NewFrame(form, "Connect", "BB");
                    Gui.Files.Enqueue(file);
                    Gui.Click(form, "b_LoadDistr");
                    // Loading replaces the frame set rather than merging, so Connect holds only
                    // AA.
                    Assert.Single(Gui.Get<TreeView>(form, "FR_Tree").Nodes["Connect"].Nodes);
                    Assert.Equal("AA 0102", Frames(Image(form).Bl_F));
                }
                Assert.Empty(Gui.Errors);
            });
            File.Delete(file);
        }

        [Fact]
        public void FramesImportedFromTemplate()
        {
            string file = Temp(".xml");
            // Builds one XML frame row for device dev; send "true" puts it in Send with all send
            // flags set, and anything else puts it in Connect.
            Func<int, int, string, string, string> frame = (dev, ind, tx, send) =>
                "<Frames><Id_Dev>" + dev + "</Id_Dev><Ind>" + ind + "</Ind><Sect>" + (send == "true" ? "Send" : "Connect") +
                "</Sect><PowerKey1>0</PowerKey1><PowerKey2>0</PowerKey2><Timeout>10</Timeout><Pause>0</Pause><ICO_LastFrameVar>false</ICO_LastFrameVar>" +
                "<B_On>" + send + "</B_On><B_1>" + send + "</B_1><B_Last>" + send + "</B_Last><Trycount>1</Trycount><Endlim>0</Endlim><NFrame>255</NFrame>" +
                "<TX>" + Argo.Utils.Hex_ASCII_Encoding.ASCII2HEX(tx) + "</TX><RX>4F4B</RX></Frames>";
            // Two devices. The second owns two frames with %APN% and %SPEED% placeholders, and the
            // first owns a plain frame that must not be imported.
            File.WriteAllText(file, "<Template><TDevices><Id>1</Id><Name>Модем 1</Name></TDevices><TDevices><Id>2</Id><Name>Модем 2</Name></TDevices>" +
                frame(1, 1, "AT$0D", "true") + frame(2, 2, "AT+CSTT=\"%APN%\"$0D", "true") + frame(2, 1, "AT+IPR=%SPEED%$0D", "false") + "</Template>");
            Gui.Run(() =>
            {
                using (var form = Gui.Start())
                {
                    Distribution(form);
                    NewFrame(form, "Connect", "AA");                 // шаблон заменяет его
                    Assert.Single(T(form, "Frames").Rows);
                    string names = null;
                    Gui.OnDialog = dlg =>
                    {
                        // Index 1 picks the second device, so only its two frames and their two
                        // placeholders appear.
                        Gui.Get<ComboBox>(dlg, "cb_Devices").SelectedIndex = 1;
                        var grid = Gui.Get<DataGridView>(dlg, "Gr_Params");
                        // Placeholder names are collected from the first grid column before the
                        // values are typed in.
                        names = string.Join(" ", grid.Rows.Cast<DataGridViewRow>().Select(r => r.Cells[0].Value));
                        grid.Rows[0].Cells[1].Value = "internet";
                        grid.Rows[1].Cells[1].Value = "115200";
                        return DialogResult.OK;
                    };
                    Gui.Files.Enqueue(file);
                    Gui.Click(form, "b_ImportShablon");
                    Assert.Equal("%APN% %SPEED%", names);
                    // The Connect frame (Ind 1) comes before the Send frame (Ind 2) even though it
                    // is written later in the file, and both placeholders are substituted.
                    Assert.Equal(new[] { "AT+IPR=115200$0D", "AT+CSTT=\"internet\"$0D" },
                        Image(form).Bl_F.LFrame.Select(x => Argo.Utils.Hex_ASCII_Encoding.HEX2ASCII(x.TX)));
                }
                Assert.Empty(Gui.Errors);
            });
            File.Delete(file);
        }

        [Fact]
        public void ModemFramesGenerated()
        {
            Gui.Run(() =>
            {
                using (var form = Gui.Start())
                {
                    Distribution(form);
                    NewFrame(form, "Send", "0102", true);
                    NewFrame(form, "IniCom", "DD");
                    // Frame generation runs with the modem option on and all connection fields
                    // filled.
                    Gui.Get<CheckEdit>(form, "Simcom800").Checked = true;
                    Gui.Get<TextEdit>(form, "s800_Name").Text = "internet";
                    Gui.Get<TextEdit>(form, "s800_Login").Text = "u";
                    Gui.Get<TextEdit>(form, "s800_Pass").Text = "p";
                    Gui.Get<TextEdit>(form, "s800_IP").Text = "127.0.0.1";
                    Spin(form, "s800_Port").Value = 5000;
                    Spin(form, "s800_DevId").Value = 42;
                    Gui.Click(form, "s800_GenFrames");
                    Assert.Equal(2, Gui.Messages.Count);

                    var b = Image(form).Bl_F;
                    var tx = b.LFrame.Select(x => Argo.Utils.Hex_ASCII_Encoding.HEX2ASCII(x.TX)).ToArray();
                    // Sixteen frames in all: the generated frames together with the Send frame
                    // added above.
                    Assert.Equal(16, tx.Length);
                    Assert.Equal("TEST$0D$0A", tx[1]);
                    Assert.Equal("AT+CSTT=\"internet\",\"u\",\"p\"$0D", tx[5]);
                    Assert.Equal("AT+CIPSTART=\"TCP\",\"127.0.0.1\",5000$0D", tx[8]);
                    // 65 s and 100 ms become 650 and 1, counted in units of 100 ms.
                    Assert.Equal(new[] { 650, 1 }, new int[] { b.LFrame[8].TimeOut, b.LFrame[8].Pause });   // 65 с и 100 мс, в единицах 100 мс
                    Assert.Equal("DEVID:42$0D$0A", tx[15]);
                    // Each generated IniCom frame's LenTX must equal the byte count, half the
                    // length of its hex TX text.
                    Assert.All(T(form, "Frames").Select("Sect = 'IniCom'"), r => Assert.Equal(r["TX"].ToString().Length / 2, (byte)r["LenTX"]));   // в байтах
                    // Three variant ends are set, and 0xFF marks an unused variant slot.
                    Assert.Equal(new byte[] { 1, 9, 15, 0xFF }, new[] { b.ILastFrame_ICO_Var1, b.ILastFrame_ICO_Var2, b.ILastFrame_ICO_Var3, b.ILastFrame_ICO_Var4 });
                }
                Assert.Empty(Gui.Errors);
            });
        }

        [Fact]
        public void DoutScheduleExportedAndImportedAsCsv()
        {
            string file = Temp(".csv"), bad = Temp(".csv");
            // The second line has a non-numeric channel value, so the whole file must be rejected.
            File.WriteAllLines(bad, new[] { "01.01.2016;6:00;1;0;0", "01.01.2016;7:00;0;да;0" });
            Gui.Run(() =>
            {
                using (var form = Gui.Start())
                {
                    var dout = T(form, "DOUT");
                    dout.Rows.Add(1, 6, 0, true, false, false);
                    dout.Rows.Add(1, 12, 30, false, true, true);
                    dout.Rows.Add(1, 18, 45, false, false, false);
                    Gui.Files.Enqueue(file);
                    Gui.Click(form, "b_SaveSchedule");
                    Assert.Equal("01.01.2016;12:30;0;1;1", File.ReadAllLines(file)[1]);

                    Gui.OnDialog = dlg =>
                    {
                        // With this mapping, channel 2 feeds IO1 and channel 1 feeds IO2, so
                        // (1,0,0) imports as IO1 off, IO2 on.
                        Gui.Get<SpinEdit>(dlg, "E_IO1").Value = 2;     // IO1 берет второй канал, IO2 — первый
                        Gui.Get<SpinEdit>(dlg, "E_IO2").Value = 1;
                        return DialogResult.OK;
                    };
                    Gui.Files.Enqueue(bad);
                    Gui.Click(form, "b_Load_CSV");
                    // The rejected file leaves the existing three rows untouched.
                    Assert.Equal(3, dout.Rows.Count);                  // файл с ошибкой не загружен
                    dout.Clear();
                    Gui.Files.Enqueue(file);
                    Gui.Click(form, "b_Load_CSV");

                    var b = Image(form).Bl_B;
                    Assert.Equal(3, b.Count_switch);
                    Assert.Equal("6:0 False True False|12:30 True False True|18:45 False False False", string.Join("|", b.LDOUT.Select(x =>
                        x.HH + ":" + x.MM + " " + x.OnOff_IO1 + " " + x.OnOff_IO2 + " " + x.OnOff_Rel)));

                    // Заголовок и пустая строка пропускаются; каналов предложено столько, сколько есть в каждой строке (2).
                    File.WriteAllLines(bad, new[] { "Дата;Время;К1;К2;К3", "01.01.2016;5:00;1;0;1", "", "01.01.2016;8:15;0;1" });
                    // The handler installed above is still in place and answers the channel dialog
                    // for this load as well.
                    Gui.Files.Enqueue(bad);
                    Gui.Click(form, "b_Load_CSV");
                    b = Image(form).Bl_B;
                    Assert.Equal(2, b.Count_switch);
                    Assert.Equal("5:0 False True False|8:15 True False True", string.Join("|", b.LDOUT.Select(x =>
                        x.HH + ":" + x.MM + " " + x.OnOff_IO1 + " " + x.OnOff_IO2 + " " + x.OnOff_Rel)));
                }
                Assert.Empty(Gui.Errors);
            });
            File.Delete(file);
            File.Delete(bad);
        }

        [Fact]
        public void DlmsCalendarsBuiltFromTariffPlan()
        {
            Gui.Run(() =>
            {
                using (var form = Gui.Start())
                {
                    DlmsPlan(form);
                    // Builds the activity calendar and special days from the tariff plan, then
                    // saves and reloads the image so the grids are refilled from its files.
                    Gui.Click(form, "b_CopyFromEEToDLMS_Act");
                    Gui.Click(form, "b_CopyFromEEToDLMS_SDays");
                    SaveAndLoadImage(form);

                    Assert.Equal("Calendar 1", Gui.Get<TextEdit>(form, "CalActName").Text);
                    Assert.Equal("Season1 01.04.* 00:00:* WeekForS1|Season2 01.10.* 00:00:* WeekForS2", Grid(form, "g_ActSeason"));
                    // Day IDs join season and day type: 11 is season 1 type 1, and 22 is season 2
                    // type 2.
                    Assert.Equal("WeekForS1 11 11 11 11 11 12 12|WeekForS2 21 21 21 21 21 22 22", Grid(form, "g_ActWeek"));
                    Assert.Equal("12|11|22|21", Grid(form, "g_ActDayId"));
                    // Special-day rows show index, day, month and a wildcard: the holiday 7
                    // January and the 8 March special day.
                    Assert.Equal("1 07 01 *|2 08 03 *", Grid(form, "G_SpDays"));
                    // Day 11 holds the plan's two switches: tariff 1 at 07:00 and tariff 2 at
                    // 23:00.
                    Assert.Equal("7:0:255 0.0.10.0.100.255 1 11 3|23:0:255 0.0.10.0.100.255 2 11 3", string.Join("|",
                        T(form, "Days").Select("DayId = '11'").Select(r => string.Join(" ", r.ItemArray))));

                    // A renamed season must survive compile, save and reload.
                    Gui.Get<DataGridView>(form, "g_ActSeason").Rows[0].Cells[0].Value = "Лето";
                    SaveAndLoadImage(form);
                    Assert.StartsWith("Лето 01.04.* 00:00:* WeekForS1|Season2", Grid(form, "g_ActSeason"));
                }
                Assert.Empty(Gui.Errors);
            });
        }

        [Fact]
        public void DlmsCalendarsExportedAndImportedAsXml()
        {
            string cal = Temp(".xml"), days = Temp(".xml");
            Gui.Run(() =>
            {
                using (var form = Gui.Start())
                {
                    DlmsPlan(form);
                    Gui.Click(form, "b_CopyFromEEToDLMS_Act");
                    Gui.Click(form, "b_CopyFromEEToDLMS_SDays");
                    // The DLMS file bodies are taken before exporting, as the baseline for the
                    // round trip.
                    var before = Files(Image(form).Bl_G);
                    Gui.Files.Enqueue(cal);
                    Gui.Click(form, "b_ActExp");
                    Gui.Files.Enqueue(days);
                    Gui.Click(form, "b_SDaysExp");
                    // With no file name queued, the prompt is cancelled and the log records that.
                    Gui.Click(form, "b_SDaysExp");               // отмена
                    Assert.True(Gui.Log(form).EndsWith("Запись списка специальных дней в файл - отмена"), Gui.Log(form));
                    Gui.Click(form, "bActImp");                  // отмена
                    Gui.Click(form, "b_SDaysImp");               // отмена
                    // Cancelled imports must leave the image files unchanged.
                    Assert.Equal(before, Files(Image(form).Bl_G));

                    Gui.Files.Enqueue(cal);
                    Gui.Click(form, "bActImp");
                    // The special-day grid is cleared so the import has to rebuild it.
                    Gui.Get<DataGridView>(form, "G_SpDays").Rows.Clear();
                    Gui.Files.Enqueue(days);
                    Gui.Click(form, "b_SDaysImp");
                    var after = Files(Image(form).Bl_G);
                    Assert.Equal(before, after);
                    // The compared bodies must be non-trivial: file 3 longer than 100 hex
                    // characters, file 8 longer than 20.
                    Assert.True(before[3].Length > 100 && before[8].Length > 20, before[3] + " " + before[8]);
                }
                Assert.Empty(Gui.Errors);
            });
            File.Delete(cal);
            File.Delete(days);
        }

        [Fact]
        public void DlmsFileBodiesShownAndDefaultSlotSizesSet()
        {
            Gui.Run(() =>
            {
                using (var form = Gui.Start())
                {
                    DlmsPlan(form);
                    Gui.Level(form, 2);
                    Gui.Click(form, "b_CopyFromEEToDLMS_Act");
                    SaveAndLoadImage(form);
                    var files = Gui.Get<ComboBoxEdit>(form, "cb_FileName");
                    Gui.Get<DataGridView>(form, "g_ActWeek").Rows.Clear();
                    // Selecting file 2 must refill the cleared week grid from the image and point
                    // F_ind at it.
                    files.SelectedIndex = 2;
                    Assert.Equal("WeekForS1 11 11 11 11 11 12 12|WeekForS2 21 21 21 21 21 22 22", Grid(form, "g_ActWeek"));
                    Assert.Equal(2, Spin(form, "F_ind").Value);
                    int days = T(form, "Days").Rows.Count;
                    // Selecting the calendar file repeatedly must not add its day actions to the
                    // Days table a second time.
                    files.SelectedIndex = 3;                     // календарь: его действия дня не удваиваются
                    Assert.Equal(days, T(form, "Days").Rows.Count);
                    var objOut = Gui.Get<ListBoxControl>(form, "ObjOut");
                    objOut.Items.Clear();
                    files.SelectedIndex = 0;
                    // File 0's body is the calendar name, copied to the clipboard with a line
                    // break.
                    Gui.Click(form, "m_bodyfile2clipboard");
                    Assert.Equal("Копирование лога: Содержимое лога скопировано в буфер обмена", Gui.Messages.Last());
                    Assert.Equal("Calendar 1\r\n", Clipboard.GetText());

                    Gui.Click(form, "m_DefVal");
                    var g = Image(form).Bl_G;
                    // Default slot sizes for the ten memory areas in the compiled image.
                    Assert.Equal(new[] { 34, 400, 300, 3600, 34, 400, 300, 3600, 256, 5 }, g.MemArea.Select(m => (int)m.Area_Size));
                }
                Assert.Empty(Gui.Errors);
            });
        }

        [Fact]
        public void SummerAndWinterDatesEditedInDialog()
        {
            Gui.Run(() =>
            {
                using (var form = Gui.Start())
                {
                    Gui.Get<CheckEdit>(form, "cb_PLZ").Checked = true;
                    // Both dates use the 0xB0 day code that the comment reads as the last Sunday.
                    Spin(form, "Plv_m").Value = 3; Spin(form, "Plv_d").Value = 0xB0;   // последнее воскресенье марта
                    Spin(form, "Pzv_m").Value = 10; Spin(form, "Pzv_d").Value = 0xB0;
                    int shownMonth = 0;
                    Gui.OnDialog = dlg =>
                    {
                        // Records the month the dialog opened with, then sets 5 November.
                        shownMonth = Gui.Get<ComboBox>(dlg, "c_Month").SelectedIndex + 1;
                        Gui.Get<ComboBox>(dlg, "c_Month").SelectedIndex = 10;      // ноябрь
                        Gui.Get<RadioButton>(dlg, "r_Day").Checked = true;
                        Gui.Get<NumericUpDown>(dlg, "e_Day").Value = 5;
                        Gui.Click(dlg, "b_Ok");
                        return DialogResult.OK;
                    };
                    Gui.Call(form, "be_Leto_ButtonClick", Gui.Get<object>(form, "be_Zima"), null);
                    // The winter date's dialog opens on its stored month, October.
                    Assert.Equal(10, shownMonth);
                    Assert.Equal("Ноябрь, 5", Gui.Get<ButtonEdit>(form, "be_Zima").Text);

                    // Дата концентратора: диалог открывается с датой перехода на летнее время.
                    Gui.OnDialog = dlg => { shownMonth = Gui.Get<ComboBox>(dlg, "c_Month").SelectedIndex + 1; Gui.Click(dlg, "b_Ok"); return DialogResult.OK; };
                    // The concentrator's summer date opens on the summer month, March.
                    Gui.Call(form, "be_Leto_ButtonClick", Gui.Get<object>(form, "dcbe_Leto"), null);
                    Assert.Equal(3, shownMonth);

                    var b0 = Image(form).Bl_0;
                    // Only the winter date changes, and it reaches the image as month 11, day 5.
                    Assert.Equal(new byte[] { 3, 0xB0, 11, 5 }, new[] { b0.Plv_m, b0.Plv_d, b0.Pzv_m, b0.Pzv_d });
                }
                Assert.Empty(Gui.Errors);
            });
        }

        [Fact]
        public void IndicatorListSelectAllAndInvert()
        {
            Gui.Run(() =>
            {
                using (var form = Gui.Start())
                {
                    var cl = Gui.Get<CheckedListBoxControl>(form, "CL_Indicator");
                    // After select all, unchecking item 1 and inverting, only item 1 is set, so
                    // Indicator must be 1 << 1 = 2.
                    Gui.Click(form, "b_SelAll");
                    cl.Items[1].CheckState = CheckState.Unchecked;
                    Gui.Click(form, "b_Invert");
                    Assert.Equal(1u << 1, Image(form).Bl_D.Indicator);
                }
            });
        }

        [Fact]
        public void CompilFRefusesTwoFramesThatStartRecording()
        {
            Gui.Run(() =>
            {
                using (var form = Gui.Start())
                {
                    Distribution(form);
                    // Both frames carry the send flags, so two frames claim the recording role.
                    NewFrame(form, "Send", "01", true);
                    NewFrame(form, "Send", "02", true);
                    Assert.Equal(2, T(form, "Frames").Rows.Count);
                    // Compil_F refuses with an empty array and exactly one message.
                    Assert.Empty((byte[])Gui.Call(form, "Compil_F"));
                    Assert.Equal("Ошибка: Внимание! Не указан фрейм (или их указано больше одного), который включает блок записи.", Gui.Messages.Single());
                }
            });
        }

        [Fact]
        public void CompilEReportsDatabaseCountMismatch()
        {
            Gui.Run(() =>
            {
                using (var form = Gui.Start())
                {
                    Gui.Level(form, 2);
                    // The base row is added with no slot selected, so the base count and its rows
                    // disagree.
                    Gui.Click(form, "b_BD_Add");       // база не выбрана, ее строки нет
                    Assert.Empty((byte[])Gui.Call(form, "Compil_E"));
                    Assert.Equal(": Найдено несоответствие количества записей по базам", Gui.Messages.Last());
                }
            });
        }

        [Fact]
        public void DlmsPasswordOver16BytesRefused()
        {
            Gui.Run(() =>
            {
                using (var form = Gui.Start())
                {
                    // 32 hex characters give 16 bytes, and the result is 17 bytes, matching the
                    // count byte plus 16 of the DLMS password field.
                    Assert.Equal(17, ((byte[])Gui.Call(form, "SetPasworg", new string('A', 32))).Length);
                    // 34 characters would be 17 bytes, so an empty array and the warning are
                    // expected.
                    Assert.Empty((byte[])Gui.Call(form, "SetPasworg", new string('A', 34)));
                    Assert.Equal("Внимание!!!: В статических параметрах DLMS задан пароль длиннее 16 байт", Gui.Messages.Single());
                }
            });
        }
    }
}
