/*
 * Loads the main form's controls for several device settings tabs and reads some of them back: the
 * F-send block, the calendar and day types, tariffs, passwords, databases and journals.
 * Load_Block_F unpacks the packed fields of SmartMap.Bl_F into check boxes, combos and spins. It
 * then adds one Data.Frames row per frame and rebuilds the frame tree from those rows, using
 * GetSectionName to place each frame. The calendar, day-type and tariff handlers share the
 * md1..md8 spins and e_maxtypeday, which set how many day types exist and so how many rows
 * b_Tarif_Click builds. Database settings move between the controls and the BD row for the
 * selected index: selecting an index loads the row, and entering the selector writes the controls
 * back.
 */
using System;
using System.Collections;
using System.Windows.Forms;
using DevExpress.XtraEditors;
using DevExpress.XtraGrid.Views.Grid;
using DevExpress.XtraEditors.Controls;
using System.Linq;
using System.Data;
using DevExpress.XtraEditors.Repository;

namespace LanvoBex
{
    public partial class FMain : Form
    {
        #region Методы отдельные
                #region Работа с вкладкой F-Отправка
                /// <summary>
                /// Copies SmartMap.Bl_F into the F-send tab, adds a Data.Frames row for each frame,
                /// and finally rebuilds the frame tree from those rows.
                /// </summary>
                private void Load_Block_F()
                {
                    ch_EnableDistrib.Checked = SmartMap.Bl_0.len_f > 0;
                    ch_EnableIniCom.Checked = SmartMap.Bl_F.BP_Active_ICO != 0;
                    F0_1.SelectedIndex = (int)SmartMap.Bl_F.BasePeriod;
                    
                    // The combo holds int items, so the stored value is matched by item value
                    // rather than used as an index. A value with no matching item falls back to
                    // the first entry and shows a warning.
                    int itemIndex = CycleValueBox.Items.IndexOf((int)SmartMap.Bl_F.BP_Active);
                    if (itemIndex > -1)
                        CycleValueBox.SelectedIndex = itemIndex;
                    else
                    {
                        CycleValueBox.SelectedIndex = 0;
                        MessageBox.Show("Не определено количество активаций за период для рассылок. Проверьте значение.", "Внимание");
                    }

                    // Byte 0 is the low byte on a little-endian machine. Bits 0-4 are five flags,
                    // bits 5-7 give the type index 0..7, and byte 1 carries the mode in bits 0-1
                    // and one more flag in bit 2.
                    Byte[] arb = BitConverter.GetBytes(SmartMap.Bl_F.DType);
                    Flag0Check.Checked = (arb[0] & 0x01) == 0x01;
                    Flag1Check.Checked = (arb[0] & 0x02) == 0x02;
                    Flag2Check.Checked = (arb[0] & 0x04) == 0x04;
                    Flag3Check.Checked = (arb[0] & 0x08) == 0x08;
                    Flag4Check.Checked = (arb[0] & 0x10) == 0x10;
                    // Example: a low byte of 0x65 sets Flag0 and Flag2 (0x65 & 0x1F = 0x05) and
                    // gives type index (0x60 >> 5) = 3.
                    TypeCombo.SelectedIndex = (arb[0] & 0xE0) >> 5;
                    ModeRadioGroup.SelectedIndex = (arb[1] & 0x03);
                    Flag10Check.Checked = (arb[1] & 0x04) == 0x04;
                    
                    FirstTimeSpin.Value = SmartMap.Bl_F.MinRec;
                    SecondTimeSpin.Value = SmartMap.Bl_F.MaxRec;
                    
                    // The low 24 bits hold the identifier and the top 8 bits hold the send
                    // algorithm, so 0x02000010 yields identifier 16 and algorithm 2.
                    IdentifierSpin.Value = SmartMap.Bl_F.DFilter & 0x00FFFFFF;
                    SendAlgoritm.Value = (SmartMap.Bl_F.DFilter & 0xFF000000) >> 24;
                    
                    EndTypeCombo.SelectedIndex = (int)SmartMap.Bl_F.BasePeriod_ICO;
                    itemIndex = EndCountCombo.Items.IndexOf((int)SmartMap.Bl_F.BP_Active_ICO);
                    if (itemIndex > -1)
                        EndCountCombo.SelectedIndex = itemIndex;
                    else
                    {
                        EndCountCombo.SelectedIndex = 0;
                        MessageBox.Show("Не определено количество активаций за период для раздела инициализации ком.оборудования. Проверьте значение.", "Внимание");
                    }
                    // These are the eight frame indices that can end the initialization section.
                    // Below, any frame whose index appears among them gets ICO_LastFrameVar set.
                    Byte[] lastFrmVarAr = new byte[] { 
                        SmartMap.Bl_F.ILastFrame_ICO_Var1, 
                        SmartMap.Bl_F.ILastFrame_ICO_Var2, 
                        SmartMap.Bl_F.ILastFrame_ICO_Var3, 
                        SmartMap.Bl_F.ILastFrame_ICO_Var4, 
                        SmartMap.Bl_F.ILastFrame_ICO_Var5, 
                        SmartMap.Bl_F.ILastFrame_ICO_Var6, 
                        SmartMap.Bl_F.ILastFrame_ICO_Var7, 
                        SmartMap.Bl_F.ILastFrame_ICO_Var8
                    };

                    UpdateBDJurList();

                    Byte[] ab = new Byte[1];
                    ab[0] = SmartMap.Bl_F.BDMask;
                    // A BitArray built from one byte has eight bits, bit 0 being the lowest. List
                    // item i takes bit i, so a mask of 0x05 checks items 0 and 2.
                    BitArray S = new BitArray(ab);
                    for (int i = 0; i < SendFlags1List.ItemCount; i++)
                        SendFlags1List.Items[i].CheckState = S[i] ? CheckState.Checked : CheckState.Unchecked;
                    ab[0] = SmartMap.Bl_F.JurMask;
                    S = new BitArray(ab);
                    for (int i = 0; i < SendFlags2List.ItemCount; i++)
                        SendFlags2List.Items[i].CheckState = S[i] ? CheckState.Checked : CheckState.Unchecked;

                    DataRow ro;
                    int zIndexFind;
                    // Id is the zero-based frame index and Ind the one-based position used to
                    // order the tree. Each of the three B_ columns is true only for the frame
                    // whose index equals the matching Bl_F field.
                    for (int i = 0; i < SmartMap.Bl_F.LFrame.Count() ; i++)
                    {
                        ro = Data.Frames.NewRow();
                        ro["Id"] = i;
                        ro["Sect"] = GetSectionName(i);
                        ro["Ind"] = i + 1;
                        ro["Timeout"] = SmartMap.Bl_F.LFrame[i].TimeOut;
                        ro["Pause"] = SmartMap.Bl_F.LFrame[i].Pause;
                        ro["Trycount"] = SmartMap.Bl_F.LFrame[i].TryCount;
                        ro["Endlim"] = SmartMap.Bl_F.LFrame[i].EndLimit;
                        ro["Nframe"] = SmartMap.Bl_F.LFrame[i].NFrame;
                        ro["LenRX"] = SmartMap.Bl_F.LFrame[i].LenRX;
                        ro["LenTX"] = SmartMap.Bl_F.LFrame[i].LenTX;
                        ro["RX"] = SmartMap.Bl_F.LFrame[i].RX;
                        ro["TX"] = SmartMap.Bl_F.LFrame[i].TX;
                        ro["B_On"] = i == SmartMap.Bl_F.ISendFrameOnWrite;
                        ro["B_1"] = i == SmartMap.Bl_F.ISendFrame1CicleBrCast;
                        ro["B_Last"] = i == SmartMap.Bl_F.ISendFrameLastCicleBrCast;
                        ro["PowerKey1"] = SmartMap.Bl_F.LFrame[i].PowerKey1;
                        ro["PowerKey2"] = SmartMap.Bl_F.LFrame[i].PowerKey2;
                        zIndexFind = Array.IndexOf<byte>(lastFrmVarAr, (byte)i);
                        ro["ICO_LastFrameVar"] = zIndexFind>-1;
                        Data.Frames.Rows.Add(ro);
                    }
                    // Committing here makes the loaded rows read as unchanged, so they count as
                    // the starting state and not as user edits.
                    Data.AcceptChanges();


                    ReCreateFramesTree();
                }
                /// <summary>
                /// Empties the five section nodes and refills them from Data.Frames rows whose Sect
                /// is not empty, in Ind order. Each row goes under the root node keyed by its Sect
                /// text, so section names must match the tree's node keys.
                /// </summary>
                private void ReCreateFramesTree()
                {
                    FR_Tree.Nodes["Connect"].Nodes.Clear();
                    FR_Tree.Nodes["Send"].Nodes.Clear();
                    FR_Tree.Nodes["Disconnect"].Nodes.Clear();
                    FR_Tree.Nodes["Break"].Nodes.Clear();
                    FR_Tree.Nodes["IniCom"].Nodes.Clear();
                    DataRow[] Rs = Data.Frames.Select("Sect<>''", "Ind");
                    foreach (DataRow R in Rs)
                    {
                        TreeNode Nod = CreateNode(R);
                        TreeNode Rod = FR_Tree.Nodes[R["Sect"].ToString()];
                        Rod.Nodes.Add(Nod);
                    }
                }
                /// <summary>
                /// Frames sit in consecutive ranges, and each ILastFrame field is the last index of
                /// its section. A field equal to 255 skips that section, and anything past the last
                /// used boundary is IniCom. Example: Connect=1, Send=4, Disconnect=255, Break=6
                /// puts indices 0-1 in Connect, 2-4 in Send, 5-6 in Break and 7 onward in IniCom.
                /// </summary>
                private String GetSectionName(Int32 Ind)
                {
                    if (SmartMap.Bl_F.ILastFrameConnect != 255 && !(Ind > SmartMap.Bl_F.ILastFrameConnect))
                        return "Connect";
                    else
                        if (SmartMap.Bl_F.ILastFrameSend != 255 && !(Ind > SmartMap.Bl_F.ILastFrameSend))
                            return "Send";
                        else
                            if (SmartMap.Bl_F.ILastFrameDisconnect != 255 && !(Ind > SmartMap.Bl_F.ILastFrameDisconnect))
                                return "Disconnect";
                            else
                                if (SmartMap.Bl_F.ILastFrameBreak != 255 && !(Ind > SmartMap.Bl_F.ILastFrameBreak))
                                    return "Break";
                                else 
                                    return "IniCom";
                }
               #endregion
                #region Календарь
                private void b_SelAll_Click(object sender, EventArgs e)
                {
                    for (int i = 0; i < CL_Indicator.Items.Count; i++)
                        CL_Indicator.Items[i].CheckState = CheckState.Checked;
                }
                private void b_Invert_Click(object sender, EventArgs e)
                {
                    for (int i = 0; i < CL_Indicator.Items.Count; i++)
                        if (CL_Indicator.Items[i].CheckState == CheckState.Checked)
                            CL_Indicator.Items[i].CheckState = CheckState.Unchecked;
                        else
                            CL_Indicator.Items[i].CheckState = CheckState.Checked;
                }
                /// <summary>
                /// Takes the day number from the button name after its first five characters, so
                /// "b_Day12" gives 12, and builds a day/month/year string. The fixed year 2016 is a
                /// leap year, so February 29 parses and later days count it. Example: day 12 in
                /// March gives 31 + 29 + 12 = 72.
                /// </summary>
                private int DayOfYear(Control dayButton)
                {
                    String s1 = int.Parse(dayButton.Name.Substring(5)).ToString().PadLeft(2, '0') + "/" + (c_month.SelectedIndex + 1).ToString().PadLeft(2, '0') + "/2016";
                    return Convert.ToDateTime(s1).DayOfYear;
                }
                /// <summary>
                /// The chosen day of the year is kept in G_DOUT.Tag and used as the IndDay filter,
                /// so the schedule grid shows only that day's rows.
                /// </summary>
                private void b_Day1_Click(object sender, EventArgs e)
                {
                    int i1 = DayOfYear(sender as SimpleButton);

                    G_DOUT.Tag = i1.ToString();
                    gb_ScheduleForDay.Text = "Расписание на день " + i1.ToString();
                    V_DOUT.ActiveFilterString = "IndDay=" + i1.ToString();
                }
                /// <summary>
                /// Shows as many day buttons as the selected month has. February always gets 29,
                /// which matches the leap year used by DayOfYear.
                /// </summary>
                private void c_month_SelectedIndexChanged(object sender, EventArgs e)
                {
                    switch (c_month.SelectedIndex + 1)
                    {
                        case 1:
                        case 3:
                        case 5:
                        case 7:
                        case 8:
                        case 10:
                        case 12:
                            SetButtonsVisible(31);
                            break;
                        case 4:
                        case 6:
                        case 9:
                        case 11:
                            SetButtonsVisible(30);
                            break;
                        case 2:
                            SetButtonsVisible(29);
                            break;
                    }
                }
                //-------------------------------Закладка для расписания DOUT
                private void b_ChangeDOUT_Click(object sender, EventArgs e)
                {
                    // Only values the user confirms are copied back: the dialog starts from the
                    // current switch count and schedule type, and these are taken back only when
                    // it closes with OK.
                    if (MessageBox.Show("При смене параметров расписания ОЧЕНЬ ВЕРОЯТНА потеря данных текущего варианта! Вы все равно хотите поменять параметры?", "Внимание!!!", MessageBoxButtons.YesNo, MessageBoxIcon.Exclamation) != DialogResult.Yes)
                        return;
                    F_ChangeDOUT xF_CDOUT = new F_ChangeDOUT();
                    xF_CDOUT.Count_switch.Value = (int)Count_switch.Value;
                    xF_CDOUT.c_Type_Schedule.SelectedIndex = c_Type_Schedule.SelectedIndex;
                    xF_CDOUT.ShowDialog();
                    if (xF_CDOUT.DialogResult == DialogResult.OK)
                    {
                        Count_switch.Value = xF_CDOUT.Count_switch.Value;
                        c_Type_Schedule.SelectedIndex = xF_CDOUT.c_Type_Schedule.SelectedIndex;
                    }
                    xF_CDOUT.Dispose();
                }
                private void V_DOUT_ValidatingEditor(object sender, BaseContainerValidateEditorEventArgs e)
                {
                    // On/off columns are not checked; every other edited value must parse as an
                    // integer, or it is marked invalid.
                    String Coll = (sender as  DevExpress.XtraGrid.Views.Base.ColumnView).FocusedColumn.Name;
                    // IndexOf skips every column whose name contains "colOnOff", not only an exact
                    // match.
                    if (Coll.IndexOf("colOnOff") > -1)
                        return;
                    Int32 i;
                    // On top of parsing as an integer, hours must lie in 0..23 and minutes in
                    // 0..59, so "24" in colHH or "60" in colMM is rejected.
                    if (!int.TryParse(Convert.ToString(e.Value), out i) || (Coll == "colHH" && (i < 0 || i > 23)) || (Coll == "colMM" && (i < 0 || i > 59)))
                        e.Valid = false;
                    else
                        e.Valid = true;
                }
                private void b_ListChang_Click(object sender, EventArgs e)
                {
                    // The dialog works on the shared dataset and hands it back in dS. After it
                    // closes, Data is replaced and the three count fields are refreshed from the
                    // row counts.
                    F_ListChange xFLC = new F_ListChange();
                    xFLC.dS = Data;
                    xFLC.G_Ses.DataSource = Data.Sesons;
                    xFLC.G_Hol.DataSource = Data.Holiday;
                    xFLC.G_Spec.DataSource = Data.SpecialDay;

                    RepositoryItemComboBox LookUpRISD = new RepositoryItemComboBox();
                    // Resizing the array trims the choices to the current number of day types, so
                    // an e_maxtypeday of 3 offers only 1, 2 and 3.
                    Byte[] ab = new Byte[] { 1, 2, 3, 4 ,5 ,6 ,7 ,8};
                    Array.Resize<Byte>(ref ab, (int)e_maxtypeday.Value);
                    LookUpRISD.Items.AddRange(ab);
                    xFLC.G_Spec.RepositoryItems.Add(LookUpRISD);
                    xFLC.colTypeDay.ColumnEdit = LookUpRISD;

                    xFLC.ShowDialog();
                    Data = xFLC.dS;

                    dl_Sesons.Value = Data.Sesons.Rows.Count;
                    dl_Holiday.Value = Data.Holiday.Rows.Count;
                    dl_Special.Value = Data.SpecialDay.Rows.Count;

                }
                /// <summary>
                /// When a day-type spin is raised to its current maximum, that value becomes the
                /// number of day types. Below 8, every md spin may then go one higher, so a new
                /// type number can be chosen next. Example: setting md3 to its maximum 3 makes
                /// e_maxtypeday 3 and all maxima 4.
                /// </summary>
                private void md1_Leave(object sender, EventArgs e)
                {
                    if ((sender as  SpinEdit).Value == (sender as  SpinEdit).Properties.MaxValue)
                    {
                        e_maxtypeday.Value = (sender as  SpinEdit).Value;
                        if ((sender as  SpinEdit).Value < 8)
                            for (int i = 0; i < gb_DayArray.Controls.Count; i++)
                            {
                                if (gb_DayArray.Controls[i].Name.Substring(0, 2) == "md")
                                    ((gb_DayArray.Controls[i] as  SpinEdit).Properties as RepositoryItemSpinEdit).MaxValue = (sender as  SpinEdit).Value + 1;
                            }
                    }
                }
                //--------------------------Закладка для типов дней
                private void CheckValInAff(ref Byte[] fv, Byte newval)
                {
                    if (Array.IndexOf(fv, newval) == -1)
                    {
                        Array.Resize<Byte>(ref fv, fv.Length + 1);
                        fv[fv.Length - 1] = newval;
                    }
                }
                /// <summary>
                /// Collects the distinct day-type numbers, always including 1, and stores their
                /// count as the number of day types. It then renumbers them to run 1..n without
                /// gaps. Example: spin values {1,1,4,4,1,2,1,1} give sorted {1,2,4}, so spins
                /// holding 4 become 3 and the count is 3.
                /// </summary>
                private void gb_DayArray_Leave(object sender, EventArgs e)
                {
                    Byte[] fv = new Byte[] { 1 };
                    CheckValInAff(ref fv, (Byte)md1.Value);
                    CheckValInAff(ref fv, (Byte)md2.Value);
                    CheckValInAff(ref fv, (Byte)md3.Value);
                    CheckValInAff(ref fv, (Byte)md4.Value);
                    CheckValInAff(ref fv, (Byte)md5.Value);
                    CheckValInAff(ref fv, (Byte)md6.Value);
                    CheckValInAff(ref fv, (Byte)md7.Value);
                    CheckValInAff(ref fv, (Byte)md8.Value);
                    e_maxtypeday.Value = fv.Length;
                    Array.Sort(fv);
                    Byte[] fR = new Byte[] { 1, 2, 3, 4, 5, 6, 7, 8 };
                    // The list is sorted, distinct and starts at 1, so a mismatch at position i
                    // means fv[i] is greater than i + 1. Changing those spins to i + 1 therefore
                    // never collides with a value handled later.
                    for (int i = 0; i < fv.Length; i++)
                    {
                        if (fv[i] != fR[i])
                        {
                            for (int j = 0; j < gb_DayArray.Controls.Count; j++)
                                if (gb_DayArray.Controls[j].Name.Substring(0, 2) == "md" && (gb_DayArray.Controls[j] as  SpinEdit).Value == fv[i])
                                {
                                    (gb_DayArray.Controls[j] as  SpinEdit).Value = fR[i];
                                }
                        }
                    }
                    // Each md spin may then go up to one more than the number of types, which
                    // leaves room to add exactly one new type.
                    for (int i = 0; i < gb_DayArray.Controls.Count; i++)
                    {
                        if (gb_DayArray.Controls[i].Name.Substring(0, 2) == "md")
                            ((gb_DayArray.Controls[i] as  SpinEdit).Properties as RepositoryItemSpinEdit).MaxValue = fv.Length + 1;
                    }
                }

                //Режим тарифов
                private void b_Tarif_Click(object sender, EventArgs e)
                {
                    // Rebuilds SesDays with one row for each season and day-type pair, using at
                    // least one season. It then opens the tariff editor and finally sets
                    // Switch_Tarif_Count to the longest switch list of any pair. Example: 2
                    // seasons and 3 day types give 6 rows.
                    F_Tarif F = new F_Tarif((Byte)tarif_Count.Value,this);
                    F.g_SD.DataSource = Data.SesDays;
                    F.g_Tar.DataSource = Data.Tariffing;
                    //Просчет режима сезонов
                    Data.SesDays.Clear();
                    DataRow ro;
                    String slv = "";
                    int Maxsezon = (int)dl_Sesons.Value;
                    if (Maxsezon == 0) Maxsezon = 1;
                    for (int i = 1; i <= Maxsezon  ; i++)
                        for (int j = 1; j <= e_maxtypeday.Value; j++)
                        {
                            // Days lists the weekdays and holiday (md8) whose spin holds this type
                            // number, so md1 and md7 both set to 2 give "вс.сб." for type 2.
                            slv = "";
                            ro = Data.SesDays.NewRow();
                            ro["Seson"] = i;
                            ro["TypeDay"] = j;
                            if (md1.Value == j) slv += "вс.";
                            if (md2.Value == j) slv += "пн.";
                            if (md3.Value == j) slv += "вт.";
                            if (md4.Value == j) slv += "ср.";
                            if (md5.Value == j) slv += "чт.";
                            if (md6.Value == j) slv += "пт.";
                            if (md7.Value == j) slv += "сб.";
                            if (md8.Value == j) slv += "прзд.";
                            ro["Days"] = slv;
                            Data.SesDays.Rows.Add(ro);
                        }
                        Data.AcceptChanges();
                        RepositoryItemComboBox LookUpNTar = new RepositoryItemComboBox();
                        // Tariff numbers offered in the editor are limited to 1..tarif_Count in
                        // the same way as the day-type choices.
                        Byte[] ab = new Byte[] { 1, 2, 3, 4, 5, 6, 7, 8 };
                        Array.Resize<Byte>(ref ab, (int)tarif_Count.Value);
                        LookUpNTar.Items.AddRange(ab);
                        F.g_Tar.RepositoryItems.Add(LookUpNTar);
                        F.colTarif.ColumnEdit = LookUpNTar;

                        F.ShowDialog();
                        F.Dispose();
                        Switch_Tarif_Count.Value = GetMaxSwitch();
                }
                /// <summary>
                /// First removes Tariffing rows whose HH or MM is empty and reports any removal. It
                /// then returns the length of the longest run of rows sharing Seson and TypeDay,
                /// and returns 0 for an empty table.
                /// </summary>
                private int GetMaxSwitch()
                {
                    Boolean fD = false;
                    // After this commit every row is Unchanged, so Delete below only marks a row
                    // and does not drop it from Rows during the foreach. An Added row would be
                    // removed at once instead.
                    Data.Tariffing.AcceptChanges();
                    foreach (DataRow rd in Data.Tariffing.Rows)
                        if (rd.RowState != DataRowState.Deleted && (String.IsNullOrEmpty(rd["HH"].ToString()) || String.IsNullOrEmpty(rd["MM"].ToString())))
                        {
                            rd.Delete();
                            fD = true;
                        }
                    Data.Tariffing.AcceptChanges();

                    Data.Tariffing.DefaultView.Sort = "Seson ASC,TypeDay ASC,HH ASC,MM ASC";
                    String prev_s = ""; String prev_d = "";
                    int cur_Count = 0; int max_count = 0;
                    // cur_Count is raised before the group check, so when a new group starts, the
                    // finished group's size is cur_Count - 1. Example: pairs
                    // (1,1),(1,1),(1,2),(2,1),(2,1),(2,1) form runs of 2, 1 and 3, giving 3.
                    foreach (DataRowView drv in Data.Tariffing.DefaultView)
                    {
                        cur_Count++;
                        DataRow rd = drv.Row;
                        if (rd["Seson"].ToString() != prev_s || rd["TypeDay"].ToString() != prev_d)
                        {
                            if (prev_s != "")
                                max_count = (cur_Count - 1) > max_count ? (cur_Count - 1) : max_count;
                            cur_Count = 1;
                            prev_s = rd["Seson"].ToString();
                            prev_d = rd["TypeDay"].ToString();
                        }
                    }
                    // The last group has no following row to close it, so it is compared here
                    // after the loop.
                    max_count = cur_Count > max_count ? cur_Count : max_count;
                    if (fD)
                        MessageBox.Show("Обнаруженные записи с пустыми полями удалены.");
                    return max_count;
                }
                #endregion
                #region Пароли
                /// <summary>
                /// Writes two uppercase hex digits per byte, so {0x0A, 0xFF} gives "0AFF" and an
                /// empty array gives an empty string.
                /// </summary>
                static public String BytesToHexString(byte[] bbs)
                {
                    String ret = String.Empty;
                    foreach (byte c in bbs)
                        ret += c.ToString("X2");
                    return ret;
                }
                /// <summary>
                /// Null or empty input gives an empty array. Odd-length input gets a leading "0",
                /// so "ABC" becomes {0x0A, 0xBC}. A pair that fails to parse becomes 0, because
                /// TryParse sets its output to 0 on failure.
                /// </summary>
                static public byte[] HexStringToBytes(String sTemp)
                {
                    Byte bTemp;
                    Byte[] outb = new Byte[0];
                    if (sTemp != null && sTemp != "")
                    {
                        if (sTemp.Length % 2 != 0) sTemp = "0" + sTemp;
                        for (int j = 0; j < sTemp.Length; j += 2)
                        {
                            Byte.TryParse(sTemp.Substring(j, 2), System.Globalization.NumberStyles.HexNumber, null, out bTemp);
                            Array.Resize<Byte>(ref outb, outb.Length + 1);
                            outb[outb.Length - 1] = bTemp;
                        }
                    }
                    return outb;
                }
                /// <summary>
                /// Lets through backspace, digits, '.' and the hex letters A-F in either case.
                /// Every other key is marked handled, so it never reaches the editor.
                /// </summary>
                private void Pass1_KeyPress(object sender, KeyPressEventArgs e)
                {
                    if (e.KeyChar == '\b')
                        return;
                    if (!char.IsDigit(e.KeyChar) && e.KeyChar != '.' && e.KeyChar != 'A' && e.KeyChar != 'a' && e.KeyChar != 'B' && e.KeyChar != 'b' && e.KeyChar != 'C' && e.KeyChar != 'c' && e.KeyChar != 'D' && e.KeyChar != 'd' && e.KeyChar != 'E' && e.KeyChar != 'e' && e.KeyChar != 'F' && e.KeyChar != 'f')
                        e.Handled = true;
                }
                private void Pass1_Validating(object sender, System.ComponentModel.CancelEventArgs e)
                {
                    String s = (sender as  TextEdit).Text;
                    // Cancelling keeps focus in the password field until it holds at least 8
                    // characters.
                    if (s.Length < 8)
                        e.Cancel = true;
                }

                #endregion
                #region Работа с базами данных

                #region Нстройки немного подвинуты куда-то в FMain_base
                /// <summary>
                /// Keeps the selector's items equal in number to C_BD, labelled "1".."n", by adding
                /// at the end or trimming from the end. Example: 3 items and a value of 5 add "4"
                /// and "5". The selection is then cleared, which hides the delete button.
                /// </summary>
                private void C_BD_EditValueChanged(object sender, EventArgs e)
                {
                    if ((int)C_BD.Value > (c_BD_Selector.Properties.Items).Count)
                    {
                        for (int i = (c_BD_Selector.Properties.Items).Count; i < (int)C_BD.Value; i++)
                            c_BD_Selector.Properties.Items.Add((i + 1).ToString());
                    }
                    else
                        if ((int)C_BD.Value < (c_BD_Selector.Properties.Items).Count)
                        {
                            for (int i = (c_BD_Selector.Properties.Items).Count; i > (int)C_BD.Value; i--)
                                c_BD_Selector.Properties.Items.Remove(c_BD_Selector.Properties.Items[i - 1]);
                        }
                    c_BD_Selector.SelectedIndex = -1;
                }
                private void c_BD_Selector_SelectedIndexChanged(object sender, EventArgs e)
                {
                    //------------В режиме загрузки конфигурации из файла кнопку не показывать
                    b_BD_Del.Visible = (c_BD_Selector.SelectedIndex != -1 && TAcc.SelectedIndex == 2);
                    //-------------Конец
                    if (c_BD_Selector.SelectedIndex == -1) return;
                    // The selector's zero-based index is used as the BD row key, so the item
                    // labelled "1" maps to Ind=0.
                    DataRow[] db_row = Data.Tables["BD"].Select("Ind=" + c_BD_Selector.SelectedIndex.ToString());
                    if (db_row.Count() > 1)
                    {
                        MessageBox.Show("Найдено записей по БД более 1", "Поиск информации по БД");
                        return;
                    }
                    DataRow gr;
                    // The first time an index is chosen, it gets a new committed row, which is why
                    // its empty fields fall back to the defaults below.
                    if (db_row.Count() == 0)
                    {
                        gr = Data.BD.NewRow();
                        gr["Ind"] = c_BD_Selector.SelectedIndex;
                        Data.BD.Rows.Add(gr);
                        Data.AcceptChanges();
                    }
                    else
                        gr = db_row[0];
                    if (!String.IsNullOrEmpty(gr["Type_BD"].ToString()))
                        c_BDType.SelectedIndex = int.Parse(gr["Type_BD"].ToString());
                    else
                        c_BDType.SelectedIndex = 0;
                    if (!String.IsNullOrEmpty(gr["Adr"].ToString()))
                    {
                        try
                        {
                            se_AdrBD.Value = int.Parse(gr["Adr"].ToString());
                        }
                        catch
                        {
                            se_AdrBD.Value = 0;
                        }
                    }
                    else
                        se_AdrBD.Value = 0;
                    if (!String.IsNullOrEmpty(gr["Type_Per"].ToString()))
                        c_BPer.SelectedIndex = int.Parse(gr["Type_Per"].ToString());
                    else
                        c_BPer.SelectedIndex = 3;
                    // Values above 128 mean the second period type with a count of value - 128. So
                    // 133 gives type 1 with count 5, while 128 itself stays type 0 with count 128.
                    if (!String.IsNullOrEmpty(gr["CountByPer"].ToString()))
                    {
                        Int32 xq;
                        xq = int.Parse(gr["CountByPer"].ToString());
                        if (xq > 128)
                        {
                            c_TypeReriod.SelectedIndex = 1;
                            se_CountRecBP.Value = xq - 128;
                        }
                        else
                        {
                            c_TypeReriod.SelectedIndex = 0;
                            se_CountRecBP.Value = xq;
                        }
                    }
                    else
                    {
                        c_TypeReriod.SelectedIndex = 0;
                        se_CountRecBP.Value = 1;
                    }
                    if (!String.IsNullOrEmpty(gr["CountAll"].ToString()))
                        se_CountRecAll.Value = int.Parse(gr["CountAll"].ToString());
                    else
                        se_CountRecAll.Value = 1;
                    // LenHead is stored one-based. It maps to combo index value - 1, and an empty
                    // value selects index 5.
                    if (!String.IsNullOrEmpty(gr["LenHead"].ToString()))
                        c_LenHead.SelectedIndex = int.Parse(gr["LenHead"].ToString()) - 1;
                    else
                        c_LenHead.SelectedIndex = 5;
                    

                    // A3..A6 map to checklist items 0..3. For a new row the fields are empty, so
                    // bool.Parse throws and every item is unchecked.
                    try
                    {
                        chbl_AlgoritmRecoredCreate.Properties.Items[0].CheckState = bool.Parse(gr["A3"].ToString()) ? CheckState.Checked : CheckState.Unchecked;
                        chbl_AlgoritmRecoredCreate.Properties.Items[1].CheckState = bool.Parse(gr["A4"].ToString()) ? CheckState.Checked : CheckState.Unchecked;
                        chbl_AlgoritmRecoredCreate.Properties.Items[2].CheckState = bool.Parse(gr["A5"].ToString()) ? CheckState.Checked : CheckState.Unchecked;
                        chbl_AlgoritmRecoredCreate.Properties.Items[3].CheckState = bool.Parse(gr["A6"].ToString()) ? CheckState.Checked : CheckState.Unchecked;
                    }
                    catch
                    {
                        for (int j = 0; j < chbl_AlgoritmRecoredCreate.Properties.Items.Count; j++)
                            chbl_AlgoritmRecoredCreate.Properties.Items[j].CheckState = CheckState.Unchecked;
                    }

                    // Simplifies to: checked when any of the four items is not unchecked.
                    ch_GenRecordsInOutPower.Checked =
                        !((chbl_AlgoritmRecoredCreate.Properties.Items[0].CheckState == CheckState.Unchecked) &&
                           (chbl_AlgoritmRecoredCreate.Properties.Items[1].CheckState == CheckState.Unchecked) &&
                           (chbl_AlgoritmRecoredCreate.Properties.Items[2].CheckState == CheckState.Unchecked)
                        )
                        || chbl_AlgoritmRecoredCreate.Properties.Items[3].CheckState != CheckState.Unchecked;



                    // Each character of BString sets the item at the same position, '1' meaning
                    // checked. Items past the end of the string are unchecked, so "101" with 5
                    // items checks only items 0 and 2.
                    if (!String.IsNullOrEmpty(gr["BString"].ToString()))
                    {
                        char[] sf = gr["BString"].ToString().ToCharArray();
                        for (int i = 0; i < CL_BDParams.Items.Count; i++)
                            if (i < sf.Length)
                            {
                                if (sf[i] == '1')
                                    CL_BDParams.Items[i].CheckState = CheckState.Checked;
                                else
                                    CL_BDParams.Items[i].CheckState = CheckState.Unchecked;
                            }
                            else
                                CL_BDParams.Items[i].CheckState = CheckState.Unchecked;
                    }
                    else
                    {
                        for (int i = 0; i < CL_BDParams.Items.Count; i++)
                            CL_BDParams.Items[i].CheckState = CheckState.Unchecked;
                    }
                }
                /// <summary>
                /// Runs when the selector gains focus, before the user can pick another index. This
                /// writes the controls back into the row of the index still selected, using the
                /// same encodings that the load reads. Nothing is written unless exactly one row
                /// matches.
                /// </summary>
                private void c_BD_Selector_Enter(object sender, EventArgs e)
                {
                    if (c_BD_Selector.SelectedIndex == -1) return;
                    DataRow[] db_row = Data.Tables["BD"].Select("Ind=" + c_BD_Selector.SelectedIndex.ToString());
                    if (db_row.Count() != 1) return;
                    DataRow gr = db_row[0];
                    // Mirror of the load: period type 1 adds 128, so count 5 is stored as 133 and
                    // reads back as type 1 and count 5.
                    Int32 cbp = (int)se_CountRecBP.Value;
                    if (c_TypeReriod.SelectedIndex == 1)
                        cbp += 128;


                    gr["Type_BD"] = c_BDType.SelectedIndex;
                    gr["Type_Per"] = c_BPer.SelectedIndex;

                    gr["CountByPer"] = cbp;
                    gr["CountAll"] = se_CountRecAll.Value;
                    gr["LenHead"] = c_LenHead.SelectedIndex + 1;

                    gr["A3"] = (chbl_AlgoritmRecoredCreate.Properties.Items[0].CheckState == CheckState.Checked);
                    gr["A4"] = (chbl_AlgoritmRecoredCreate.Properties.Items[1].CheckState == CheckState.Checked);
                    gr["A5"] = (chbl_AlgoritmRecoredCreate.Properties.Items[2].CheckState == CheckState.Checked);
                    gr["A6"] = (chbl_AlgoritmRecoredCreate.Properties.Items[3].CheckState == CheckState.Checked);

                    // LenRec is saved here but not read back on selection, because ReCalcLehRec
                    // derives it again from the checked parameters.
                    gr["LenRec"] = se_LenRec.Value;
                    gr["Adr"] = se_AdrBD.Value;

                    char[] dw = new char[CL_BDParams.Items.Count];
                    for (int i = 0; i < dw.Length; i++)
                    {
                        if (CL_BDParams.Items[i].CheckState == CheckState.Checked)
                            dw[i] = '1';
                        else
                            dw[i] = '0';
                    }
                    gr["BString"] = new String(dw);
                    Data.Tables["BD"].AcceptChanges();
                }
                /// <summary>
                /// Record lengths are recalculated only while the tab at index 2 of TAcc is active.
                /// </summary>
                private void CL_BDParams_ItemCheck(object sender, DevExpress.XtraEditors.Controls.ItemCheckEventArgs e)
                {
                    if (TAcc.SelectedIndex == 2)
                        ReCalcLehRec();
                }


                /// <summary>
                /// Adds the Len of each checked parameter, matched to SmartMap.BDPar by position,
                /// plus the header length (combo index + 1) plus one more byte. The database length
                /// is that record length times the record count. Example: lengths 4 and 2 with
                /// header index 5 give 4 + 2 + 6 + 1 = 13, and 100 records give 1300.
                /// </summary>
                private void ReCalcLehRec()
                {
                    int tl = 0;
                    // The parameter definitions are reloaded when the list shows more items than
                    // BDPar holds, so that BDPar[i] exists for every item.
                    if (this.CL_BDParams.Items.Count > SmartMap.BDPar.Count)
                        SmartMap.LoadBDParameters(true);
                    for (int i = 0; i < CL_BDParams.Items.Count; i++)
                    {
                        if (CL_BDParams.Items[i].CheckState == CheckState.Checked)
                        {
                            tl += SmartMap.BDPar[i].Len;
                        }
                    }
                    se_LenRec.Value = tl + (c_LenHead.SelectedIndex + 1) + 1;
                    se_LenBD.Value = se_LenRec.Value * se_CountRecAll.Value;
                    if (se_LenRec.Value > 255)
                        MessageBox.Show("Длина записи не может превышать 255 байт. Необходимо удалить какие-то поля из списка.", "Внимание!!!");
                }
                #endregion
                #region Журналы
                /// <summary>
                /// Works like C_BD_EditValueChanged, but for the journal selector: the items are
                /// kept at C_Jurnal in number, labelled from "1", and the selection is cleared.
                /// </summary>
                private void C_Jurnal_EditValueChanged(object sender, EventArgs e)
                {
                    if ((int)C_Jurnal.Value > c_Jur_Selector.Properties.Items.Count)
                    {
                        for (int i = c_Jur_Selector.Properties.Items.Count; i < (int)C_Jurnal.Value; i++)
                            c_Jur_Selector.Properties.Items.Add((i + 1).ToString());
                    }
                    else
                        if ((int)C_Jurnal.Value < c_Jur_Selector.Properties.Items.Count)
                        {
                            for (int i = c_Jur_Selector.Properties.Items.Count; i > (int)C_Jurnal.Value; i--)
                                c_Jur_Selector.Properties.Items.Remove(c_Jur_Selector.Properties.Items[i - 1]);
                        }
                    c_Jur_Selector.SelectedIndex = -1;
                }
                #endregion
                #endregion
        #endregion
    }
}
