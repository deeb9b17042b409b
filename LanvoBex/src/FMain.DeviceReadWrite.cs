/*
 * Drives the main form's memory-map view and its configuration transfers with the connected meter.
 * Switching tabs refreshes the page being shown. For the memory page, LoadInTable_Obj_In_Mem lists
 * every object's address and size in Data.Obj_In_Mem, built from the compiled blocks and the
 * database, journal and DLMS tables. Reading from the device fills a byte buffer in chunks and
 * passes it to SmartMap for parsing. Writing compiles the map and sends it in chunks through
 * WriteToDevice. Every exchange follows the same order: OpenCon, then GetAnswer with CreateNewCom,
 * then AnalAnswer, then IoStream.Close.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows.Forms;
using Argo.Protocols;

namespace LanvoBex
{
    public partial class FMain
    {
        /// <summary>
        /// Keeps the two send-flag lists to one label per row of Data.BD and Data.Jurnals. The add
        /// loops stop before 9, so neither list grows past eight entries. For example, with 3 items
        /// and 5 database rows, labels 4 and 5 are added.
        /// </summary>
        private void UpdateBDJurList()
        {
            if (SendFlags1List.Items.Count < Data.BD.Count)
            {
                for (int i = SendFlags1List.Items.Count + 1; i < 9; i++)
                {
                    if (i > Data.BD.Count) break;
                    SendFlags1List.Items.Add("База №" + i.ToString());
                }
            }
            // Surplus labels are removed from the end, so the remaining labels stay numbered 1..N
            // in order.
            if (SendFlags1List.Items.Count > Data.BD.Count)
                while (SendFlags1List.Items.Count > Data.BD.Count) SendFlags1List.Items.Remove(SendFlags1List.Items[SendFlags1List.Items.Count - 1]);
            if (SendFlags2List.Items.Count < Data.Jurnals.Count)
            {
                for (int i = SendFlags2List.Items.Count + 1; i < 9; i++)
                {
                    if (i > Data.Jurnals.Count) break;
                    SendFlags2List.Items.Add("Журнал №" + i.ToString());
                }
            }
            if (SendFlags2List.Items.Count > Data.Jurnals.Count)
                while (SendFlags2List.Items.Count > Data.Jurnals.Count) SendFlags2List.Items.Remove(SendFlags2List.Items[SendFlags2List.Items.Count - 1]);
        }
        /// <summary>
        /// Runs on every tab switch and is also called directly with null arguments after a
        /// configuration is read. Each branch refreshes only the page that was just selected.
        /// </summary>
        private void tc_Main_SelectedPageChanged(object sender, DevExpress.XtraTab.TabPageChangedEventArgs e)
        {
            if (tc_Main.SelectedTabPage == Page_Distributions) { UpdateBDJurList(); }
            
            if (tc_Main.SelectedTabPage == Page_UpdatePO)
            {
                // The speed option is shown only when the COM connection tab is active.
                ch_SpeedPlus.Visible = tc_Connect.SelectedTabPage == P_COM;
                // Any Tag other than "0" triggers the prompt. Declining sends the user back to the
                // data page; agreeing calls b_Connect_Click before the firmware page is used.
                if (b_Connect.Tag.ToString() != "0")
                {
                    if (MessageBox.Show("Для работы с загрузкой внутреннего ПО следует отключиться от устройства! Продолжить?",
                        "Внимание!!!", MessageBoxButtons.YesNo, MessageBoxIcon.Warning) != DialogResult.Yes)
                    {
                        tc_Main.SelectedTabPage = Page_Data;
                        return;
                    }
                    b_Connect_Click(null, null);
                }
            }
            
            if (tc_Main.SelectedTabPage == Page_Memory)
            {
                // The object table is rebuilt first, then the available size is recalculated.
                // CheckMem runs last, so it sees both.
                LoadInTable_Obj_In_Mem();
                a0a1_ValueChanged(null, null);
                int s = ReCalcMemSize();
                // ReCalcMemSize returns kilobytes, shown in decimal and upper-case hex. For
                // example, s = 64 gives "65536/10000h".
                v_eeprom.Text = ((uint)(s * 1024)).ToString() + "/" + Convert.ToString(((uint)(s * 1024)), 16).ToUpper() + "h";
                r_BDLocation.SelectedIndex = 1;
                if (!CheckMem())
                    MessageBox.Show("Внимание, обнаружена ошибка в распределении памяти. Требуется вмешательство.", "Ошибка");
            }
            
            if (tc_Main.SelectedTabPage == Page_Indikator)
            {
                // The drop-down gets one entry per database in Bl_E, numbered from 1. A stored
                // index past the last database clears the selection.
                cb_BD_On_Indikator.Properties.Items.Clear();
                for (int i = 0; i < SmartMap.Bl_E.BD_Count; i++)
                    cb_BD_On_Indikator.Properties.Items.Add((i + 1).ToString());
                if (SmartMap.Bl_0.BD_On_Indikator > SmartMap.Bl_E.BD_Count - 1) cb_BD_On_Indikator.SelectedIndex = -1;
                else cb_BD_On_Indikator.SelectedIndex = SmartMap.Bl_0.BD_On_Indikator;
                // A stored value of 255 leaves the checkbox unchecked, and any other value checks
                // it.
                ch_NeedBDOnIndikator.Checked = SmartMap.Bl_0.BD_On_Indikator != 255;
            }
            if (tc_Main.SelectedTabPage == Page_DCC)
            {
                Tab_DC.SelectedTabPage = Page_DCSet;
            }
        }

        /// <summary>
        /// Lays out every memory object in a fixed order and gives each a planned start address
        /// (Adr_Beg) and size (ObjVol). Planned addresses come from a running counter Adr. The
        /// address and size the map actually records go in Adr_F and Vol_F, so the grid can show
        /// both side by side. The final value of Adr is the total size reported in z_eeprom.
        /// </summary>
        private void LoadInTable_Obj_In_Mem(bool AsIs = true)
        {
            Data.Obj_In_Mem.Clear();
            Grid_Obj.DataSource = Data.Obj_In_Mem;
            int counter = 0;
            int Adr = 0;
            int ind_p = 1;
            int asciilen;
            // The ASCII area takes the full maximum length when either ASCII_Always255 or
            // ch_ASCII_FF is set. Otherwise it takes only the trimmed length of the point name.
            if (ASCII_Always255) asciilen = lASCIImax;

            else
            {
                if (!ch_ASCII_FF.Checked) asciilen = PointName.Text.Trim().Length;
                else asciilen = lASCIImax;
            }
            // The first object always covers bytes 0..130, so every later object starts at 131 or
            // above.
            AddObj(counter++, 0, 131, 0, 131, 0, ind_p++, "Параметры счетчика", "Params");
            Adr = 131;
            AddObj(counter++, (uint)Adr, asciilen, SmartMap.Bl_0.Adr_ASCII, SmartMap.Bl_0.Len_ASCII, 0, ind_p++, "Строка - наименования точки учета", "ASCII");
            Adr += asciilen;
            // When the buffer is kept in EEPROM it gets the next planned slot. Otherwise it is
            // listed with address uint.MaxValue and size 0, and Adr does not advance.
            if (ch_NeedBufferInEEPROM.Checked)
            {
                AddObj(counter++, (uint)Adr, lBufPower, SmartMap.Bl_0.AdrBufPower,
                    SmartMap.Bl_0.AdrBufPower != uint.MaxValue ? lBufPower : 0, 0, ind_p++, "Буфер регистров энергии", "BufPower");
                Adr += lBufPower;
            }
            else
            {
                AddObj(counter++, uint.MaxValue, 0, SmartMap.Bl_0.AdrBufPower,
                    SmartMap.Bl_0.AdrBufPower != uint.MaxValue ? lBufPower : 0, 0, ind_p++, "Буфер регистров энергии", "BufPower");
            }
            // Each block is compiled fresh here. Its last byte, in hex, fills the CRC column, and
            // "-" is used when the block compiles to nothing.
            var byte_a = Compil_A();
            string crc;
            if (byte_a.Length != 0) crc = byte_a[byte_a.Length - 1].ToString("X");
            else crc = "-";
            AddObj(counter++, (uint)Adr, byte_a.Length, (uint)SmartMap.Bl_0.adr_a, SmartMap.Bl_0.len_a, 0, ind_p++, "Описание тарификации", "Block_A", crc);
            Adr += byte_a.Length;

            var byte_b = Compil_B();
            if (byte_b.Length != 0) crc = byte_b[byte_b.Length - 1].ToString("X");
            else crc = "-";
            AddObj(counter++, (uint)Adr, byte_b.Length, (uint)SmartMap.Bl_0.adr_b, SmartMap.Bl_0.len_b, 0, ind_p++, "Описание управления дискретным выходом", "Block_B", crc);
            Adr += byte_b.Length;

            var byte_c = Compil_C();
            if (byte_c.Length != 0) crc = byte_c[byte_c.Length - 1].ToString("X");
            else crc = "-";
            AddObj(counter++, (uint)Adr, byte_c.Length, (uint)SmartMap.Bl_0.adr_c, SmartMap.Bl_0.len_c, 0, ind_p++, "Описание измерителя ПКЭ", "Block_C", crc);
            Adr += byte_c.Length;
          
            var byte_d = Compil_D();
            if (byte_d.Length != 0) crc = byte_d[byte_d.Length - 1].ToString("X");
            else crc = "-";
            AddObj(counter++, (uint)Adr, byte_d.Length, (uint)SmartMap.Bl_0.adr_d, SmartMap.Bl_0.len_d, 0, ind_p++, "Настройки индикатора", "Block_D", crc);
            Adr += byte_d.Length;

            var byte_e = Compil_E();
            if (byte_e.Length != 0) crc = byte_e[byte_e.Length - 1].ToString("X");
            else crc = "-";
            AddObj(counter++, (uint)Adr, byte_e.Length, (uint)SmartMap.Bl_0.adr_e, SmartMap.Bl_0.len_e, 0, ind_p++, "Описание архивов", "Block_E", crc);
            Adr += byte_e.Length;

            var byte_f = Compil_F();
            if (byte_f.Length != 0) crc = byte_f[byte_f.Length - 1].ToString("X");
            else crc = "-";
            AddObj(counter++, (uint)Adr, byte_f.Length, (uint)SmartMap.Bl_0.adr_f, SmartMap.Bl_0.len_f, 0, ind_p++, "Описание рассылки", "Block_F", crc);
            Adr += byte_f.Length;

            // Block G has no recorded address in the map, so its actual address and size are
            // listed as 0.
            var byte_g = Compil_G();
            AddObj(counter++, (uint)Adr, byte_g.Length, 0, 0, 0, ind_p++, "Описание DLMS/COSEM", "Block_G");
            Adr += byte_g.Length;

            // Only grid rows with text in the first two cells are counted, and the new-row
            // placeholder is skipped. Cell 0 is the address, with empty meaning 0, and cell 1 is
            // the size. int.Parse throws if the size cell is not a number.
            if (dlmsTableGrid.Rows.Count > 0)
            {
                string Str = "";
                int cn = 0;
                for (int i = 0; i < dlmsTableGrid.Rows.Count; i++)
                {
                    Str = "";
                    if (!dlmsTableGrid.Rows[i].IsNewRow)
                        for (int r = 0; r < 2; r++) Str += Convert.ToString(dlmsTableGrid.Rows[i].Cells[r].Value).Trim();
                    if (Str != "")
                    {
                        cn++;
                        var a = Convert.ToString(dlmsTableGrid.Rows[i].Cells[0].Value);
                        var b = dlmsTableGrid.Rows[i].Cells[1].Value.ToString();
                        // Type code 3 marks DLMS areas. Their index is zero-based while the name
                        // is numbered from 1, and the address comes from the grid rather than from
                        // Adr.
                        AddObj(counter++, a == "" ? 0 : uint.Parse(a), int.Parse(b), 0, 0, 3, cn - 1, "Область DLMS №" + cn.ToString(), "DLMS" + cn.ToString());
                        Adr += int.Parse(b);
                    }
                }
            }

            int objtype;
            // Databases that already have an address are listed first, with the same stored
            // address as both planned and actual. Their size is CountAll * LenRec; for example,
            // 100 records of 16 bytes take 1600 bytes.
            foreach (DataRow dr in Data.BD.Rows)
                if (dr["Adr"].ToString() != "0")
                {
                    objtype = int.Parse(dr["Ind"].ToString());
                    AddObj(counter++, uint.Parse(dr["Adr"].ToString()), int.Parse(dr["CountAll"].ToString()) * int.Parse(dr["LenRec"].ToString()), uint.Parse(dr["Adr"].ToString()),
                        (int)(uint.Parse(dr["CountAll"].ToString()) * uint.Parse(dr["LenRec"].ToString())), 1,
                        objtype, "База №" + (int.Parse(dr["Ind"].ToString()) + 1).ToString(), "BD" + dr["Ind"].ToString());
                    Adr += int.Parse(dr["CountAll"].ToString()) * int.Parse(dr["LenRec"].ToString());
                }

            int jsize = 9;
            // A journal record is 9 bytes, or 13 when JurType is 1. For example, 200 records with
            // JurType 1 take 2600 bytes.
            if (SmartMap.Bl_E.JurType == 1) jsize = 13;
            foreach (DataRow dr in Data.Jurnals.Rows)
                if (dr["Adr"].ToString() != "0")
                {
                    objtype = int.Parse(dr["Ind"].ToString());
                    AddObj(counter++, uint.Parse(dr["Adr"].ToString()), int.Parse(dr["RecCount"].ToString()) * jsize, uint.Parse(dr["Adr"].ToString()),
                        int.Parse(dr["RecCount"].ToString()) * jsize, 2,
                        objtype, "Журнал №" + (int.Parse(dr["Ind"].ToString()) + 1).ToString(), "J" + dr["Ind"].ToString());
                    Adr += int.Parse(dr["RecCount"].ToString()) * jsize;
                }
            
            // Databases and journals without an address are listed after all the addressed ones,
            // with actual address and size 0. Their sizes still count toward the total.
            foreach (DataRow dr in Data.BD.Rows)
                if (dr["Adr"] == null || dr["Adr"].ToString() == "0")
                {
                    AddObj(counter++, uint.Parse(dr["Adr"].ToString()), int.Parse(dr["CountAll"].ToString()) * int.Parse(dr["LenRec"].ToString()), 0, 0, 1,
                        int.Parse(dr["Ind"].ToString()), "База №" + (int.Parse(dr["Ind"].ToString()) + 1).ToString(), "BD" + dr["Ind"].ToString());
                    Adr += int.Parse(dr["CountAll"].ToString()) * int.Parse(dr["LenRec"].ToString());
                }
            foreach (DataRow dr in Data.Jurnals.Rows)
                if (dr["Adr"] == null || dr["Adr"].ToString() == "0")
                {
                    AddObj(counter++, uint.Parse(dr["Adr"].ToString()), int.Parse(dr["RecCount"].ToString()) * jsize, 0, 0, 2,
                        int.Parse(dr["Ind"].ToString()), "Журнал №" + (int.Parse(dr["Ind"].ToString()) + 1).ToString(), "J" + dr["Ind"].ToString());
                    Adr += int.Parse(dr["RecCount"].ToString()) * jsize;
                }

            // Every DLMS journal row is listed, with size RecCount * LenRec and type code 2,
            // whatever its address.
            foreach (DataRow dr in Data.Jurnals2.Rows)
            {
                AddObj(counter++, uint.Parse(dr["Adr"].ToString()), int.Parse(dr["RecCount"].ToString()) * int.Parse(dr["LenRec"].ToString()), 0, 0, 2,
                    int.Parse(dr["Ind"].ToString()), "Журнал DLMS №" + (int.Parse(dr["Ind"].ToString()) + 1).ToString(), "JD" + dr["Ind"].ToString());
                Adr += int.Parse(dr["RecCount"].ToString()) * int.Parse(dr["LenRec"].ToString());
            }
            // AcceptChanges marks all the new rows as unchanged, so the grid shows a clean table.
            Data.Obj_In_Mem.AcceptChanges();
            z_eeprom.Text = Adr.ToString() + "/" + Convert.ToString(Adr, 16).ToUpper() + "h";
        }
        /// <summary>
        /// Appends one row to Data.Obj_In_Mem. The column names used here must exist in that
        /// table's schema, or the indexer throws.
        /// </summary>
        private void AddObj(int counter, uint Adr, int Volume, uint Adr_Fact, int Vol_Fact, int TObj, int Ind, string Name, string Cod, string CRC = "-")
        {
            DataRow row = Data.Obj_In_Mem.NewRow();
            row["Id"] = counter; row["Adr_Beg"] = Adr; row["ObjVol"] = Volume; row["ObjType"] = TObj; row["ObjInd"] = Ind; row["Name_Obj"] = Name;
            row["CRC"] = CRC;
            row["Cod"] = Cod;
            row["Adr_F"] = Adr_Fact;
            row["Vol_F"] = Vol_Fact;
            Data.Obj_In_Mem.Rows.Add(row);
        }
        /// <summary>
        /// Recomputes the available memory, in kilobytes times 1024, whenever the size inputs
        /// change. The same formatting is used on the memory page.
        /// </summary>
        private void a0a1_ValueChanged(object sender, EventArgs e)
        {
            int s = ReCalcMemSize();
            v_eeprom.Text = ((uint)(s * 1024)).ToString() + "/" + Convert.ToString(((uint)(s * 1024)), 16).ToUpper() + "h";
        }

        // запись метки времени в устройство   
        private void b_SetDateTime_Click(object sender, EventArgs e)
        {
            // Does nothing if the connection cannot be opened.
            if (!OpenCon()) return;
            byte[] s;
            // Six bytes are built: year minus 2000, month, day, hour, minute and second. They come
            // either from the date and time editors or from the PC clock when ch_SysDT is checked.
            // BytesToBCD converts them before they go into the command.
            if (!ch_SysDT.Checked)
            {
                s = new byte[6] { (byte)(d_Date.DateTime.Year - 2000), (byte)d_Date.DateTime.Month,
                                       (byte)d_Date.DateTime.Day, (byte)d_Time.Time.Hour, (byte)d_Time.Time.Minute, (byte)d_Time.Time.Second };
            }
            else {
                s = new byte[6] { (byte)(DateTime.Now.Year - 2000), (byte)DateTime.Now.Month, (byte)DateTime.Now.Day,
                                (byte)DateTime.Now.Hour, (byte)DateTime.Now.Minute, (byte)DateTime.Now.Second };
            }
            var ans = GetAnswer(CreateNewCom(Commands.SetDateTime, BytesToBCD(s)));
            if (AnalAnswer(ans, "Установка даты/времени")) PrintStatus("Дата и время установлены.");
            // The stream is closed whatever the answer was.
            IoStream.Close();
        }

        /// <summary>
        /// Replaces the program's current configuration with one read from the device. The user
        /// must confirm first, because unsaved data is lost. c_TypeDev index 0 selects the meter
        /// map format; any other index selects the DCC map.
        /// </summary>
        private void b_ReadFromDevice_Click(object sender, EventArgs e)
        {
            if (MessageBox.Show("При чтении конфигурации имеющиеся в программе несохраненные данные будут потеряны! Продолжить?",
                "Внимание!!!", MessageBoxButtons.YesNo, MessageBoxIcon.Warning) != DialogResult.Yes) return;

            if (!OpenCon()) return;
            if (c_TypeDev.SelectedIndex == 0)   // мап счетчик
            {
                uint Adr = 0;
                ushort Len = 131;
                byte[] Adr2 = BitConverter.GetBytes(Adr);
                byte[] Len2 = BitConverter.GetBytes(Len);
                // Every read request is 6 bytes: a 4-byte address followed by a 2-byte length,
                // both from BitConverter, so little-endian on Windows.
                byte[] com = new byte[6] { Adr2[0], Adr2[1], Adr2[2], Adr2[3], Len2[0], Len2[1] };
                int RecCount = Len;
                PrintStatus("Читаем заголовок конфигурации " + Len.ToString() + "байт. Итого " + RecCount.ToString());
                byte[] _mbuf;
                _mbuf = new byte[0];
                try
                {
                    var ans = GetAnswer(CreateNewCom(Commands.ReadEEPROM, com));
                    if (!AnalAnswer(ans, "Чтение конфигурации из устройства", Len)) { IoStream.Close(); return; }
                    
                    // A fresh map object is created only after the header answer passes
                    // AnalAnswer. On failure the previous SmartMap is left in place.
                    SmartMap = new Argo.Devices.SmartOn.Map(false);
                    _mbuf = ans.Data;
                    // Check_CRC runs over bytes 0..130 of the header. On a mismatch the read stops
                    // before any further requests.
                    if (!SmartMap.Check_CRC(_mbuf, 0, 130))
                    {
                        PrintStatus("Не совпадают контрольные суммы в описателе конфигурации! Чтение прервано", true);
                        IoStream.Close();
                        return;
                    }
                    PrBar.Minimum = 0;
                    int[] LenList = new int[7] { 52, 60, 68, 76, 84, 92, 100 };
                    // The progress maximum is 131, plus the byte at offset 22, plus the seven
                    // UInt32 values at offsets 52, 60, and so on up to 100.
                    uint ListAddAdr = (uint)(131 + _mbuf[22]);
                    for (int i = 0; i < LenList.Length; i++) ListAddAdr += BitConverter.ToUInt32(_mbuf, LenList[i]);
                    PrBar.Maximum = (int)ListAddAdr;
                    PrBar.Visible = true;

                    UInt32 adr = 0;
                    UInt32 len = 0;
                    // получение массива конфигурации в виде массива байт
                    byte adr_b = 100;
                    // The header is scanned at offsets 100, 92, 84 and so on down to 60. The first
                    // non-zero address found decides how much to read: its length is the UInt32
                    // four bytes before it.
                    for (int i = 0; i < 6; i++)
                    {
                        adr = BitConverter.ToUInt32(_mbuf, adr_b - i * 8);
                        if (adr != 0)
                        {
                            System.Threading.Thread.Sleep(200);
                            len = BitConverter.ToUInt32(_mbuf, adr_b - i * 8 - 4);
                            // bufsize becomes address + length - 131, truncated to ushort. That is
                            // the number of bytes from the end of the header to the end of that
                            // block.
                            ushort bufsize = (ushort)(len + adr);

                            Adr = 131;
                            PrBar.Value = 130;


                            bufsize -= (ushort)Adr;
                            int asize = 0;
                            int st = 0;
                            // Reads from address 131 in chunks of at most BufferSize, appending
                            // each chunk to _mbuf after the header. For example, with BufferSize
                            // 200 and bufsize 450, the reads are 200, 200 and 50 bytes, at 131,
                            // 331 and 531.
                            do
                            {
                                st++;
                                if (bufsize > BufferSize * st) asize = BufferSize;
                                else asize = bufsize - BufferSize * (st - 1);

                                Adr2 = BitConverter.GetBytes(Adr);
                                // asize is an int, so GetBytes returns 4 bytes. Only the low two
                                // go into the length field.
                                Len2 = BitConverter.GetBytes(asize);
                                com = new byte[6] { Adr2[0], Adr2[1], Adr2[2], Adr2[3], Len2[0], Len2[1] };

                                if (RecCount > PrBar.Maximum) PrBar.Maximum = RecCount;
                                PrBar.Value = RecCount;
                                RecCount += asize;
                                PrintStatus("Читаем " + asize.ToString() + " байт конфигурации. Итого " + RecCount.ToString());

                                ans = GetAnswer(CreateNewCom(Commands.ReadEEPROM, com));
                                if (AnalAnswer(ans, "Чтение ПОЛНОЙ конфигурации из устройства", asize, true))
                                {
                                    _mbuf = _mbuf.Concat(ans.Data).ToArray();
                                }
                                else
                                {
                                    System.Threading.Thread.Sleep(300);
                                    // Any failed chunk throws. The catch below then closes the
                                    // stream and hides the progress bar, so a partial buffer is
                                    // never parsed.
                                    throw new ArgumentException("Answer is null", "original");
                                }

                                Adr = Adr + (uint)asize;
                            }
                            while (bufsize > BufferSize * st);
                            // Only one block range is read, because the loop exits after the first
                            // non-zero address.
                            break;
                        }
                    }

                    // With no block address found, only the name string is fetched. Its address
                    // comes from header bytes 18..21 and its length from byte 22. If that read
                    // fails, the string is simply not appended.
                    if (adr == 0)
                    {
                        byte LenASCII = _mbuf[22];
                        if (LenASCII > 0)
                        {
                            com = new byte[6] { _mbuf[18], _mbuf[19], _mbuf[20], _mbuf[21], LenASCII, 0 };
                            RecCount += LenASCII;
                            PrintStatus("Чтение мапа. ASCII строка. Читаем " + LenASCII.ToString() + " байт. Итого " + RecCount.ToString());
                            ans = GetAnswer(CreateNewCom(Commands.ReadEEPROM, com));
                            if (AnalAnswer(ans, "Чтение строки наименования точки учета", LenASCII, true))
                                _mbuf = _mbuf.Concat(ans.Data).ToArray();
                        }
                    }
                }
                catch
                {
                    PrintStatus("Чтение конфигурации из устройства - ошибка!!!", true);
                    IoStream.Close();
                    PrBar.Visible = false;
                    return;
                }
                PrBar.Visible = false;

                
                Save2File("debug_map.bin", _mbuf);
                List<string> messblst = SmartMap.DeCompilDetail(_mbuf);
                if (messblst.Count > 0)
                {
                    PrintStatus("При декомпиляции конфигурации возникли ошибки!", true);
                    for (int i = 0; i < messblst.Count; i++)
                    {
                        PrintStatus(messblst[i], true);
                    }
                }

                // On success the source is recorded as ReadFrom.File. The BD reader and the
                // current tab are then refreshed so they show the new map.
                if (LoadMap())
                {
                    RFrom = ReadFrom.File;
                    PrintStatus("Чтение конфигурации из устройства - OK");
                    if (tc_Main.SelectedTabPage == Page_BDReader) rg_ReadSelector_SelectedIndexChanged(sender, e);
                    tc_Main_SelectedPageChanged(null, null);
                }
                else
                {
                    PrintStatus("Чтение конфигурации из устройства - ошибка разбора!", true);
                }
            }
            else       // мап НД
            {
                // The DCC configuration is a single 456-byte read. Check_CRC runs over bytes
                // 0..455, and there are no chunked follow-up reads.
                uint Adr = 0; ushort Len = 456;
                byte[] Adr2 = BitConverter.GetBytes(Adr);
                byte[] Len2 = BitConverter.GetBytes(Len);
                byte[] com = new byte[6] { Adr2[0], Adr2[1], Adr2[2], Adr2[3], Len2[0], Len2[1] };
                int RecCount = Len;
                byte[] _mbuf;
                _mbuf = new byte[0];
                
                try
                {
                    var ans = GetAnswer(CreateNewCom(Commands.ReadEEPROM, com));
                    if (!AnalAnswer(ans, "Чтение конфигурации из устройства", Len)) { IoStream.Close(); return; }
                    DCCMap = new Argo.Devices.SmartOn.Map.DCC();
                    _mbuf = ans.Data;
                    // The raw answer is saved to a file before the checksum is tested, so even a
                    // rejected buffer is kept.
                    Save2File("debug_map_DCC.bin", _mbuf);
                    if (!SmartMap.Check_CRC(_mbuf, 0, 455))
                    {
                        PrintStatus("Не совпадают контрольная сумма конфигурации!", true);
                        IoStream.Close();
                        return;
                    }
                }
                catch
                {
                    PrintStatus("Чтение конфигурации из устройства - ошибка!!!", true);
                    IoStream.Close();
                    return;
                }
                List<string> messblst = SmartMap.DCC_Decompil(_mbuf);
                if (messblst.Count > 0)
                {
                    PrintStatus("При декомпиляции конфигурации возникли ошибки!", true);
                    for (int i = 0; i < messblst.Count; i++)
                    {
                        PrintStatus(messblst[i], true);
                    }
                }
                if (LoadDCCMap())
                {
                    RFrom = ReadFrom.File;
                    PrintStatus("Чтение конфигурации из устройства - OK");
                    if (tc_Main.SelectedTabPage == Page_BDReader) rg_ReadSelector_SelectedIndexChanged(sender, e);
                    tc_Main_SelectedPageChanged(null, null);
                }
                else
                {
                    PrintStatus("Чтение конфигурации из устройства - ошибка разбора!", true);
                }
            }
            // Reached after both branches finish parsing, whatever the outcome.
            IoStream.Close();
        }

        /// <summary>
        /// Checks that writing is allowed, compiles the map for the selected device type and sends
        /// it. It then calls b_Connect_Click, because the device reloads its configuration.
        /// </summary>
        private void b_Write2Device_Click(object sender, EventArgs e)
        {
            // Writing is refused while ch_AlwaysFF is set. The device must be reached at a
            // specific address.
            if (ch_AlwaysFF.Checked)
            {
                MessageBox.Show("Для записи конфигурации в устройство нужно подключиться к нему по конкретному сетевому адресу. " +
                    "Для этого отключитесь от прибора, снимите галку <Всегда 255> и подключитесь снова.",
                    "Внимание!!!", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }
            // Writing needs an access level of at least 1.
            if (DefAcc < 1)
            {
                MessageBox.Show("Уровень доступа недостаточен для выполнения записи конфигурации.", "Запись конфигурации", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }
            if (c_TypeDev.SelectedIndex == 0)
            {
                // For the meter type, a DLMS configuration is refused when the fourth character of
                // CurrentVersPO is "0".
                if ((CurrentVersPO.Substring(3, 1) == "0") && isDLMS.Checked)
                {
                    MessageBox.Show("Обнаружено несоответствие загружаемой конфигурации и версии исполнения целевого устройства.\r\n" +
                        "Запись невозможна.", "Запись конфигурации", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return;
                }
            }
            if (MessageBox.Show("После записи конфигурации произойдет отключение от устройства и произойдет перезагрузка его конфигурации, " +
                "поэтому потребуется переподключение (через некоторое время!!!). Продолжить?",
                "Внимание!!!", MessageBoxButtons.YesNo, MessageBoxIcon.Warning) != DialogResult.Yes) return;


            if (!OpenCon()) return;
            byte[] Map;
            if (c_TypeDev.SelectedIndex == 0)
                Map = CompilMap(true);
            else
                Map = DCC_CompilMap(true);

            // An empty compile result is reported and the stream is closed without sending
            // anything.
            if (Map.Length == 0)
            {
                MessageBox.Show("Конфигурация не сформирована.", "Компиляция конфигурации", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                IoStream.Close();
            }
            else
            {
                WriteToDevice(Map);
                b_Connect_Click(sender, e);
                IoStream.Close();
            }
        }

        /// <summary>
        /// Sends Map to EEPROM from address 0 in chunks of BufferSize. Maps shorter than 131 bytes
        /// (meter) or 286 bytes (DCC) are ignored without any message.
        /// </summary>
        private void WriteToDevice(byte[] Map)
        {
            int minLen;
            if (c_TypeDev.SelectedIndex == 0) minLen = 131;
            else minLen = 286;
            if (Map.Length < minLen) return;

            // здесь мы уже ОТКРЫТЫ
            if (!OpenCon()) return;
            // Далее логика будет различной для мапа и нд
            bool Reserved;
            // Reservation applies only to the meter type. It needs IsReservConfig and the user's
            // agreement.
            if (c_TypeDev.SelectedIndex == 0) // мап
                Reserved = !IsReservConfig ? false : (MessageBox.Show("Скопировать конфигурацию в резервную область памяти?",
                "Резервирование конфигурации", MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes);
            else // НД
                Reserved = false;

            Bin2 ans = null;
            // The reserve area is cleared before any data is written. If clearing fails, nothing
            // is written.
            if (Reserved)
            {
                ans = GetAnswer(CreateNewCom(Commands.ClearReserv));
                if (!AnalAnswer(ans, "Очистка области резервной конфигурации"))
                {
                    PrintStatus("Очистка области резервной конфигурации - ошибка!!!", true);
                    return;
                }
                PrintStatus("Очистка области резервной конфигурации - Ok");
            }
            uint _Adr = 0;
            byte[] Adr, Data, Package;
            int counter = 0;
            PrBar.Minimum = 0;
            PrBar.Maximum = Map.Length;
            PrBar.Visible = true;
            PrBar.Value = 0;
            int ss = 0;
            // Each packet is the 4-byte start address followed by the chunk. For example, a
            // 450-byte map with BufferSize 200 goes as 200 bytes at 0, 200 at 200 and 50 at 400.
            do
            {
                counter++;
                Adr = BitConverter.GetBytes(_Adr);

                if (Map.Length < BufferSize * counter)
                    Data = new byte[Map.Length - BufferSize * (counter - 1)];
                else
                {
                    Data = new byte[BufferSize];
                }

                // _Adr is both the device address and the offset into Map, so each chunk continues
                // exactly where the last one ended.
                Array.Copy(Map, _Adr, Data, 0, Data.Length);
                ss += Data.Length;
                Package = Adr.Concat(Data).ToArray();

                try
                {
                    ans = GetAnswer(CreateNewCom(Commands.WriteEEPROM, Package), true);
                    // A rejected chunk or an exception stops the transfer at once. Chunks already
                    // written stay on the device.
                    if (!AnalAnswer(ans, "Запись конфигурации в устройство"))
                    {
                        PrintStatus("Запись конфигурации в устройство - ошибка!!!", true);
                        PrBar.Visible = false;
                        return;
                    }
                    PrintStatus("Записано " + ss.ToString() + " байт из " + Map.Length.ToString());
                    PrBar.Value = ss;
                }
                catch
                {
                    PrintStatus("Запись конфигурации в устройство - ошибка!!!", true);
                    PrBar.Visible = false;
                    return;
                }

                _Adr = _Adr + (uint)Data.Length;
            }
            while (Map.Length > BufferSize * counter);
            PrintStatus("Запись конфигурации в устройство - Ok!");

            // Cloning into the reserve area happens only after every chunk has been written.
            if (Reserved)
            {
                ans = GetAnswer(CreateNewCom(Commands.CloneReserv));
                if (AnalAnswer(ans, "Клонирование конфигурации")) PrintStatus("Клонирование конфигурации ОК");
                else PrintStatus("Клонирование конфигурации - Ошибка", true);
            }
            // For the meter, ReReadConfig asks the device to reload the new configuration, and
            // b_Connect_Click is called afterwards.
            if (c_TypeDev.SelectedIndex == 0)   // а это - для мапа
            {
                ans = GetAnswer(CreateNewCom(Commands.ReReadConfig));
                PrintStatus("Команда на перезагрузку конфигурации отправлена в устройство");
                b_Connect_Click(null, null);
            }
            PrBar.Visible = false;
            IoStream.Close();
        }
        private void cb_PLZ_CheckedChanged(object sender, EventArgs e)
        {
            // The two date editors and their two companion controls are enabled only while cb_PLZ
            // is checked.
            be_Zima.Enabled = Pzv_h.Enabled = cb_PLZ.Checked;
            be_Leto.Enabled = Plv_h.Enabled = cb_PLZ.Checked;
        }
        /// <summary>
        /// Fills the connection controls from the stored defaults: COM port, speed, format, IP
        /// address, port and connection type.
        /// </summary>
        private void F_Params_Load()
        {
            tc_Connect.BackColor = P_IP.BackColor = P_COM.BackColor = panelControl1.BackColor;
            sr3.BackColor = sr2.BackColor = sr1.BackColor = ip1.BackColor;

            if (c_COM.Properties.Items.Count > 0)
            {
                // The first port is selected as a fallback. DefaultCom replaces it only if that
                // port is in the list.
                c_COM.SelectedIndex = 0;

                int i = c_COM.Properties.Items.IndexOf(DefaultCom);
                if (i > -1) c_COM.SelectedIndex = i;
            }
            c_Speed.SelectedIndex = DefaultBaudRateID;
            c_FormCom.SelectedIndex = FormatCOM;
            // The IP is split into four parts only after CheckIP accepts it. The first three parts
            // are cut at each dot, and whatever is left becomes the fourth.
            if (CheckIP(IP))
            {
                string s = IP;
                int p;
                int[] IPArr = { 0, 0, 0, 0 };
                for (int i = 0; i < 4; i++)
                {
                    p = s.IndexOf('.');
                    if (i < 3)
                    {
                        IPArr[i] = int.Parse(s.Substring(0, p));
                        s = s.Substring(p + 1);
                    }
                    else IPArr[i] = int.Parse(s);
                }
                ip1.Value = IPArr[0];
                ip2.Value = IPArr[1];
                ip3.Value = IPArr[2];
                ip4.Value = IPArr[3];
            }
            s_IPPort.Value = IPPort;
            // The tab shown is the one matching the stored connection type, with the IP tab for
            // anything other than COM.
            if (TypeConnect == ConnectionType.COMPort)
                tc_Connect.SelectedTabPage = P_COM;
            else tc_Connect.SelectedTabPage = P_IP;
        }

        private void PassView_CheckedChanged(object sender, EventArgs e)
        {
            // While PassView is checked, the password is shown as plain text.
            Pass.Properties.UseSystemPasswordChar = !PassView.Checked;
        }

        
    }
}
