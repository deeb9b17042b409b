/*
 * Builds the configuration image written to the meter's memory and fills in the other handlers of
 * the main form. Compil_G lays out a 128-byte parameter header from form controls and
 * SmartMap.Bl_G.StatPar, and a checksum covers the start of that header. It then calls CompilFiles
 * for indices 0 to 9, which rebuilds SmartMap.Bl_G.Files from the grids in that order. Compil_G
 * then places each file record after an 80-byte address table, at offset 208. The image is padded
 * with 0xFF up to DLMS_Volum minus one, or DLMS_Volum is raised to fit it, and a final checksum
 * byte ends it. GetArr turns the special-day grid cells into one- or two-byte values, and the two
 * small event handlers only switch controls.
 */
using System;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using Argo.Devices.SmartOn;

using DevExpress.XtraEditors;
using DevExpress.Utils;
using DevExpress.XtraEditors.Repository;

namespace LanvoBex
{
    /// <summary>
    /// Основное окно программы
    /// </summary>
    public partial class FMain : Form
    {
        /// <summary>
        /// Компиляция конфигурации
        /// </summary>
        /// <returns></returns>
        private byte[] Compil_G()
        {
            // A volume of zero means no image: the caller gets an empty array and nothing else,
            // including SmartMap.Bl_G.Files and memoryGrid, is touched.
            if (DLMS_Volum.Value == 0) return new byte[0];
            byte crc;

            // Multi-byte values from BitConverter keep host byte order, which is low byte first on
            // a little-endian machine.
            byte[] res = BitConverter.GetBytes((ushort)dlms_address.Value);//0..1
            res = res.Concat(new byte[] { (byte)dlms_disconnect_timeout.Value }).ToArray();//2..2
            res = res.Concat(BitConverter.GetBytes((ushort)dlms_byte_ictmo.Value)).ToArray();//3..4
            #region пароли
            int ind = dlms_hex2ascii.SelectedIndex;
            // The selector is forced from index 1 to 0 only around the two SetPasworg calls and is
            // put back at the next step, so the user's choice survives compilation.
            if (ind == 1) dlms_hex2ascii.SelectedIndex = 0;
            res = res.Concat(SetPasworg(pasword_low.Text)).ToArray();
            res = res.Concat(SetPasworg(pasword_high.Text)).ToArray();
            dlms_hex2ascii.SelectedIndex = ind;
            #endregion
            res = res.Concat(BitConverter.GetBytes((Int16)dlms_flags.Value)).ToArray();
            res = res.Concat(new byte[] { (byte)time_daylight_deviation.Value }).ToArray();
            res = res.Concat(BitConverter.GetBytes((Int16)time_zone.Value)).ToArray();
            res = res.Concat(BitConverter.GetBytes(SmartMap.Bl_G.StatPar.save_last_readed_time)).ToArray();
            res = res.Concat(BitConverter.GetBytes(SmartMap.Bl_G.StatPar.calendar_activated_last_timedate)).ToArray();
            res = res.Concat(BitConverter.GetBytes(SmartMap.Bl_G.StatPar.config_wr_last_timedate)).ToArray();
            res = res.Concat(BitConverter.GetBytes(SmartMap.Bl_G.StatPar.config_wr_count)).ToArray();
            res = res.Concat(BitConverter.GetBytes(SmartMap.Bl_G.StatPar.Reserved_1)).ToArray();
            res = res.Concat(BitConverter.GetBytes(SmartMap.Bl_G.StatPar.Reserved_2)).ToArray();
            res = res.Concat(BitConverter.GetBytes(SmartMap.Bl_G.StatPar.Reserved_3)).ToArray();
            res = res.Concat(BitConverter.GetBytes(SmartMap.Bl_G.StatPar.Reserved_4)).ToArray();
            res = res.Concat(BitConverter.GetBytes(SmartMap.Bl_G.StatPar.Reserved_5)).ToArray();
            res = res.Concat(BitConverter.GetBytes(SmartMap.Bl_G.StatPar.Reserved_6)).ToArray();
            res = res.Concat(BitConverter.GetBytes(SmartMap.Bl_G.StatPar.Reserved_7)).ToArray();
            res = res.Concat(BitConverter.GetBytes(SmartMap.Bl_G.StatPar.Reserved_8)).ToArray();
            // A six-byte date and time field follows the StatPar fields. When the box is
            // unchecked, all six bytes are 0xFF.
            if (!dlms_IsPass.Checked)
                res = res.Concat(new byte[] { 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF }).ToArray();
            else
            {
                try
                {
                    // The year is stored as an offset from 2000, and the top bit flags summer
                    // time. For example, 2024 with the summer box checked gives 24 + 0x80 = 0x98.
                    byte BUF_YEAR_R = (byte)(dlms_PassDate.DateTime.Year - 2000);
                    if (dlms_IsSummer.Checked) BUF_YEAR_R += 0x80;

                    res = res.Concat(new byte[] { BUF_YEAR_R, (byte)dlms_PassDate.DateTime.Month, (byte)dlms_PassDate.DateTime.Day, (byte)dlms_PassTime.Time.Hour, (byte)dlms_PassTime.Time.Minute, (byte)dlms_PassTime.Time.Second }).ToArray();
                }
                catch
                {
                    // If reading the date or time throws, the same six 0xFF bytes are written as
                    // when the box is unchecked.
                    res = res.Concat(new byte[] { 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF }).ToArray();
                }
            }
            res = res.Concat(BitConverter.GetBytes(SmartMap.Bl_G.StatPar.msg_addr_lo)).ToArray();
            res = res.Concat(BitConverter.GetBytes(SmartMap.Bl_G.StatPar.msg_addr_hi)).ToArray();
            res = res.Concat(SmartMap.Bl_G.StatPar.msg_mask).ToArray();
            res = res.Concat(new byte[] { SmartMap.Bl_G.StatPar.cosem_relay1_mode }).ToArray();
            res = res.Concat(new byte[] { SmartMap.Bl_G.StatPar.cosem_relay1_connection_state }).ToArray();
            // The checksum covers every header byte written so far. P10_reserv_params is appended
            // after it and is not covered.
            crc = CRC8_dallas(res);
            res = res.Concat(new byte[] { crc }).ToArray();
            res = res.Concat(SmartMap.Bl_G.StatPar.P10_reserv_params).ToArray();
            // The header is padded with 0xFF to exactly 128 bytes, so the address table always
            // starts at offset 128.
            byte[] Buf = new byte[128 - res.Length];
            for (int i = 0; i < Buf.Length; i++)
            {
                Buf[i] = 0xff;
            }
            res = res.Concat(Buf).ToArray();//вычиление и заполнение резервных байтов

            // Files is rebuilt from scratch in index order 0 to 9. MemArea then gets one
            // placeholder entry per file, so list position i matches file i and memoryGrid row i.
            SmartMap.Bl_G.Files.Clear();
            for (int i = 0; i < 10; i++)
                CompilFiles((byte)i);

            SmartMap.Bl_G.MemArea.Clear();
            for (int i = 0; i < SmartMap.Bl_G.Files.Count; i++)
                SmartMap.Bl_G.MemArea.Add(new Map.Block_G.MemFiles(0, 0));

            // File data starts right after the 128-byte header and the 80-byte address table.
            ushort addr_file = (ushort)(128 + 80);

            byte[] datafiles = new byte[0];

            byte[] info = new byte[0];

            for (int i = 0; i < SmartMap.Bl_G.Files.Count; i++)
            {
                // Each stored record is the format byte, the CRC byte, F_Size in two bytes and
                // then the body, so it is four bytes longer than the body.
                info = new byte[] { SmartMap.Bl_G.Files[i].F_Format, SmartMap.Bl_G.Files[i].F_CRC };
                info = info.Concat(BitConverter.GetBytes(SmartMap.Bl_G.Files[i].F_Size)).ToArray();
                info = info.Concat(SmartMap.Bl_G.Files[i].F_Body).ToArray();

                ushort sizefile;
                try
                {
                    // Column 2 of memoryGrid row i holds the space reserved for file i. The larger
                    // of that value and the real record length is used and written back to the
                    // grid. For example, a 40-byte record with 64 in the grid takes 64 bytes, the
                    // last 24 of them 0xFF.
                    ushort readext = ushort.Parse(memoryGrid.Rows[i].Cells[2].Value.ToString());

                    ushort sizeData = (ushort)info.Length;

                    sizefile = (readext >= sizeData) ? readext : sizeData;

                    memoryGrid.Rows[i].Cells[2].Value = sizefile.ToString();
                }
                catch
                {
                    // A missing row, an empty cell or text that is not a number falls back to the
                    // exact record length.
                    sizefile = (ushort)info.Length;
                }

                int zagr = info.Length;

                Array.Resize(ref info, sizefile);

                for (int i2 = zagr; i2 < info.Length; i2++)
                    info[i2] = 0xff;

                Map.Block_G.MemFiles C2 = SmartMap.Bl_G.MemArea[i];
                // MemFiles is copied out, changed and stored back, which updates the list entry
                // even if MemFiles is a struct. Addresses accumulate, so with 64 bytes reserved
                // for the first file it sits at 208 and the second at 272.
                C2.Area_Addr = addr_file;
                C2.Area_Size = (ushort)(info.Length);
                SmartMap.Bl_G.MemArea[i] = C2;

                addr_file += (ushort)(info.Length);

                datafiles = datafiles.Concat(info).ToArray();
            }

            byte[] datastruct = new byte[0];

            for (int i = 0; i < SmartMap.Bl_G.MemArea.Count; i++)
            {
                // The table holds one address and one size per file, two bytes each, in the order
                // of the files.
                datastruct = datastruct.Concat(BitConverter.GetBytes(SmartMap.Bl_G.MemArea[i].Area_Addr)).ToArray();
                datastruct = datastruct.Concat(BitConverter.GetBytes(SmartMap.Bl_G.MemArea[i].Area_Size)).ToArray();
            }

            crc = CRC8_dallas(datastruct);
            datastruct = datastruct.Concat(new byte[] { crc }).ToArray();
            // The file count goes in front of the table after the checksum is taken, so the count
            // itself is not covered. With 10 files, the table is 1 + 40 + 1 = 42 bytes before 0xFF
            // padding to 80.
            datastruct = (new byte[1] { (byte)SmartMap.Bl_G.MemArea.Count }).Concat(datastruct).ToArray();

            int sizepatt = datastruct.Length;

            Array.Resize(ref datastruct, 80);

            for (int i = sizepatt; i < datastruct.Length; i++)
                datastruct[i] = 0xff;

            byte[] newdata = new byte[0];

            newdata = newdata.Concat(res).ToArray();//0..127
            newdata = newdata.Concat(datastruct).ToArray();//128..207
            newdata = newdata.Concat(datafiles).ToArray();//208..N

            // The image is filled with 0xFF to DLMS_Volum minus one byte, which leaves room for
            // the final checksum. For example, a volume of 1024 and 600 data bytes adds 423 bytes
            // of 0xFF. A larger image instead raises DLMS_Volum to its length plus one.
            if (newdata.Length < DLMS_Volum.Value - 1)
            {
                byte[] NullData = new byte[(int)(DLMS_Volum.Value - newdata.Length - 1)];
                for (int i = 0; i < NullData.Count(); i++) NullData[i] = 0xff;
                newdata = newdata.Concat(NullData).ToArray();
            }
            else
            {
                DLMS_Volum.Value = newdata.Length + 1;
            }

            // The last byte is a checksum over the whole image, so the returned array is exactly
            // DLMS_Volum bytes long.
            crc = CRC8_dallas(newdata);
            newdata = newdata.Concat(new byte[] { crc }).ToArray();
            return newdata;
        }
        /// <summary>
        /// Кодирование данных в буфер
        /// </summary>
        /// <param name="_ind"></param>
        private void CompilFiles(byte _ind)
        {
            // Indices 0 to 3 read the first set of name, season, week and day grids, and 4 to 7
            // read the matching second set. Index 8 reads the special days and 9 the password
            // table. Each case sets body, size, format, CRC and index before the file is appended.
            byte count;
            DataGridView gr = null;

            Map.Block_G.StructFiles NewFile = new Map.Block_G.StructFiles();

            switch (_ind)
            {
                case 0:
                case 4:
                    byte[] text;
                    if (_ind == 0)
                        text = Encoding.Default.GetBytes(CalActName.Text.Trim());
                    else text = Encoding.Default.GetBytes(CalPassName.Text.Trim());
                    // The name body is the byte 9, a length byte and the text in Encoding.Default
                    // bytes. For example, "AB" gives 9, 2, 0x41, 0x42.
                    NewFile.F_Body = (new byte[] { 9, (byte)text.Length }).Concat(text).ToArray();
                    NewFile.F_Size = (ushort)NewFile.F_Body.Length;
                    NewFile.F_Format = 0xF1;
                    NewFile.F_CRC = CRC8_dallas(NewFile.F_Body);
                    NewFile.F_Index = _ind;
                    break;
                case 1:
                case 5:
                    if (_ind == 1) gr = g_ActSeason;
                    else gr = g_PassSeason;
                    count = (byte)gr.Rows.Count;
                    // The body starts with 1 and the row count. Each row then opens with 2, 3 and
                    // carries three fields.
                    byte[] bodyseasons = new byte[] { 1, count };
                    for (int i = 0; i < count; i++)
                    {
                        byte[] tmp1 = new byte[] { 2, 3 };

                        for (int fld = 0; fld < 3; fld++)
                        {
                            string tmpseason = gr.Rows[i].Cells[fld].Value.ToString().Trim();
                            if (fld == 1)
                            {
                                // The middle column is written as 9, 12 followed by what
                                // GetBytesFromData12 returns for the cell text.
                                tmp1 = tmp1.Concat(new byte[] { 9, 12 }).ToArray();
                                tmp1 = tmp1.Concat(GetBytesFromData12(tmpseason)).ToArray();
                            }
                            else
                            {
                                // The length prefix counts the UTF-8 bytes of the name, as the
                                // payload is written, also for non-ASCII names.
                                tmp1 = tmp1.Concat(new byte[] { 9, (byte)Encoding.UTF8.GetByteCount(tmpseason) }).ToArray();
                                tmp1 = tmp1.Concat(Encoding.UTF8.GetBytes(tmpseason)).ToArray();
                            }
                        }
                        bodyseasons = bodyseasons.Concat(tmp1).ToArray();
                    }
                    NewFile.F_Body = bodyseasons;
                    NewFile.F_Size = (ushort)bodyseasons.Length;
                    NewFile.F_Format = 0xF1;
                    NewFile.F_CRC = CRC8_dallas(NewFile.F_Body);
                    NewFile.F_Index = _ind;
                    break;
                case 2:
                case 6:
                    if (_ind == 2) gr = g_ActWeek;
                    else gr = g_PassWeek;
                    count = (byte)gr.Rows.Count;
                    // Week rows open with 2, 8: a name field and seven numeric fields.
                    byte[] bodyweek = new byte[] { 1, count };
                    for (int i = 0; i < count; i++)
                    {
                        byte[] tmp2 = new byte[] { 2, 8 };

                        for (int fld = 0; fld < 8; fld++)
                        {
                            string tmpseason = gr.Rows[i].Cells[fld].Value.ToString().Trim();
                            if (fld != 0)
                            {
                                tmp2 = tmp2.Concat(new byte[] { 18 }).ToArray();
                                // Numeric fields are the byte 18 and a ushort with its bytes
                                // reversed, so on a little-endian machine the high byte comes
                                // first. For example, "5" gives 18, 0x00, 0x05.
                                tmp2 = tmp2.Concat(BitConverter.GetBytes(ushort.Parse(tmpseason)).Reverse()).ToArray();
                            }
                            else
                            {
                                tmp2 = tmp2.Concat(new byte[] { 9, (byte)Encoding.UTF8.GetByteCount(tmpseason) }).ToArray();
                                tmp2 = tmp2.Concat(Encoding.UTF8.GetBytes(tmpseason)).ToArray();
                            }

                        }
                        bodyweek = bodyweek.Concat(tmp2).ToArray();
                    }
                    NewFile.F_Body = bodyweek;
                    NewFile.F_Size = (ushort)bodyweek.Length;
                    NewFile.F_Format = 0xF1;
                    NewFile.F_CRC = CRC8_dallas(NewFile.F_Body);
                    NewFile.F_Index = _ind;
                    break;
                case 3:
                case 7:
                    if (_ind == 3)
                    {
                        gr = g_ActDayId;
                    }
                    else
                    {
                        gr = g_PassDayId;
                    }

                    count = (byte)gr.Rows.Count;
                    byte[] bodyday = new byte[] { 1, count };
                    byte[] bodyday1 = new byte[0];
                    // Each day row takes its id from column 0 and looks up its entries in
                    // Data.Days.
                    byte idd = 0;
                    byte c_day = 0;
                    for (int i = 0; i < count; i++)
                    {
                        idd = byte.Parse(gr.Rows[i].Cells[0].Value.ToString().Trim());
                        // The filter matches both the day id and this file index, 3 or 7. It stays
                        // set on Data.Days.DefaultView after this method returns.
                        Data.Days.DefaultView.RowFilter = String.Format("DayId = '{0}' and TypeCal = '{1}'", idd.ToString(), _ind.ToString());
                        c_day = (byte)Data.Days.DefaultView.Count;
                        // Each day is 2, 2, 0x11, the day id, then 1 and the number of entries.
                        // Each entry is 2, 3 with a time, a script and a number.
                        bodyday1 = new byte[] { 2, 2, 0x11, idd, 1, c_day };
                        for (int id2 = 0; id2 < c_day; id2++)
                        {
                            bodyday1 = bodyday1.Concat(new byte[] { 2, 3 }).ToArray();
                            for (int fld = 0; fld < 3; fld++)
                            {
                                string tmpseason = Data.Days.DefaultView[id2][fld].ToString().Trim();

                                switch (fld)
                                {
                                    case 0:
                                        bodyday1 = bodyday1.Concat(new byte[] { 9, 4 }).ToArray();
                                        // The time is prefixed 9, 4 and filled by
                                        // GetBytesFromTime4. The script in the next case is
                                        // prefixed 9, 6 and filled by GetBytesFromScript.
                                        bodyday1 = bodyday1.Concat(GetBytesFromTime4(tmpseason)).ToArray();
                                        break;
                                    case 1:
                                        bodyday1 = bodyday1.Concat(new byte[] { 9, 6 }).ToArray();
                                        bodyday1 = bodyday1.Concat(GetBytesFromScript(tmpseason)).ToArray();
                                        break;
                                    case 2:
                                        bodyday1 = bodyday1.Concat(new byte[] { 18 }).ToArray();
                                        bodyday1 = bodyday1.Concat(BitConverter.GetBytes(ushort.Parse(tmpseason)).Reverse()).ToArray();
                                        break;
                                }



                            }
                        }
                        bodyday = bodyday.Concat(bodyday1).ToArray();
                    }
                    NewFile.F_Body = bodyday;
                    NewFile.F_Size = (ushort)bodyday.Length;
                    NewFile.F_Format = 0xF1;
                    NewFile.F_CRC = CRC8_dallas(NewFile.F_Body);
                    NewFile.F_Index = _ind;
                    break;
                case 8:
                    ushort c_row = 0;
                    string text1 = "";
                    byte[] special = new byte[0];
                    byte[] buftemp = new byte[0];
                    bool iscutspets = false;
                    // The grid's new-row placeholder is skipped. Empty cells are written back into
                    // the grid as "0" before the row text is joined.
                    for (int i = 0; i < G_SpDays.Rows.Count; i++)
                    {
                        if (!G_SpDays.Rows[i].IsNewRow)
                        {
                            text1 = "";

                            for (int id1 = 0; id1 < 4; id1++)
                            {
                                if (G_SpDays.Rows[i].Cells[id1].Value == null) G_SpDays.Rows[i].Cells[id1].Value = "0";
                                text1 += G_SpDays.Rows[i].Cells[id1].Value.ToString().Trim();
                            }

                            if (text1 != "")
                            {
                                // c_row counts stored rows and stops at 127. Rows beyond that set
                                // iscutspets so a message is shown once the loop ends.
                                if (c_row < 127)
                                {
                                    // Each special-day record is 8 bytes: a two-byte row number
                                    // and two bytes from cell 3, then one byte each from cells 2
                                    // and 1, a 0xFF byte and one byte from cell 0. The body has no
                                    // count byte.
                                    buftemp = BitConverter.GetBytes(c_row++);
                                    buftemp = buftemp.Concat(GetArr(G_SpDays.Rows[i].Cells[3].Value.ToString().Trim(), 2)).ToArray();
                                    buftemp = buftemp.Concat(GetArr(G_SpDays.Rows[i].Cells[2].Value.ToString().Trim())).ToArray();
                                    buftemp = buftemp.Concat(GetArr(G_SpDays.Rows[i].Cells[1].Value.ToString().Trim())).ToArray();
                                    buftemp = buftemp.Concat(new byte[] { 0xFF }).ToArray();
                                    buftemp = buftemp.Concat(GetArr(G_SpDays.Rows[i].Cells[0].Value.ToString().Trim())).ToArray();

                                    special = special.Concat(buftemp).ToArray();
                                }
                                else iscutspets = true;
                            }
                        }
                    }
                    NewFile.F_Body = special;
                    NewFile.F_Size = (ushort)special.Length;
                    // Special days use format 0xF0 with 0xFF in place of a computed CRC.
                    NewFile.F_Format = 0xF0;
                    NewFile.F_CRC = 0xFF;
                    NewFile.F_Index = _ind;
                    if (iscutspets) MessageBox.Show("Обнаружено количество спецдней больше 128. Сохранено только 128. Остальные отброшены", "Вноимание!");
                    break;
                case 9:
                    byte count11 = 0;
                    string text11 = "";
                    byte[] passwords = new byte[0];
                    for (int i = 0; i < dlmsTableGrid.Rows.Count; i++)
                    {
                        if (!dlmsTableGrid.Rows[i].IsNewRow)
                        {
                            text11 = "";

                            for (int id1 = 0; id1 < 2; id1++)
                            {
                                // Empty cells are written back into the grid as "", and rows whose
                                // two cells are blank after trimming are skipped.
                                if (dlmsTableGrid.Rows[i].Cells[id1].Value == null) dlmsTableGrid.Rows[i].Cells[id1].Value = "";
                                text11 += dlmsTableGrid.Rows[i].Cells[id1].Value.ToString().Trim();
                            }

                            if (text11 != "")
                            {
                                count11++;
                                // A blank first cell is stored as 0. The second cell is always
                                // parsed, so a blank second cell next to a filled first cell
                                // throws out of this method.
                                uint sk = (dlmsTableGrid.Rows[i].Cells[0].Value == null || dlmsTableGrid.Rows[i].Cells[0].Value.ToString().Trim() == "") ? 0 : uint.Parse(dlmsTableGrid.Rows[i].Cells[0].Value.ToString().Trim());
                                passwords = passwords.Concat(BitConverter.GetBytes(sk)).ToArray();
                                passwords = passwords.Concat(BitConverter.GetBytes(uint.Parse(dlmsTableGrid.Rows[i].Cells[1].Value.ToString().Trim()))).ToArray();
                            }
                        }
                    }
                    // The number of stored rows goes in front of the 8-byte records, each made of
                    // two four-byte values in host byte order.
                    passwords = (new byte[] { count11 }).Concat(passwords).ToArray();
                    NewFile.F_Body = passwords;
                    NewFile.F_Size = (ushort)passwords.Length;
                    NewFile.F_Format = 0xF1;
                    NewFile.F_CRC = CRC8_dallas(NewFile.F_Body);
                    NewFile.F_Index = _ind;
                    break;
            }

            // An index outside 0 to 9 matches no case and appends a file left at its default
            // values.
            SmartMap.Bl_G.Files.Add(NewFile);
        }
        /// <summary>
        /// Конвертация строки цифр в массив двоичных данных
        /// </summary>
        /// <param name="_str">входная строка</param>
        /// <param name="_type">Тип формируемых данных</param>
        /// <returns></returns>
        private byte[] GetArr(string _str, int _type = 1)
        {
            byte[] res;
            // Type 1 gives one byte, and any other type gives two. "" and "*" become all-0xFF
            // bytes, and other text must parse as byte or ushort or an exception is thrown.
            if (_type == 1)
            {
                if (_str == "" || _str == "*")
                    res = new byte[] { 0xFF };
                else res = new byte[] { byte.Parse(_str) };
            }
            else
            {
                if (_str == "" || _str == "*")
                    res = new byte[] { 0xFF, 0xFF };
                else res = BitConverter.GetBytes(ushort.Parse(_str));
            }
            return res;
        }

        private void groupControl16_Leave(object sender, EventArgs e)
        {
            // Leaving the group reuses the c_Jur_Selector_Enter handler, passing null for both
            // sender and arguments.
            c_Jur_Selector_Enter(null, null);
        }

        private void tarif_Count_EditValueChanged(object sender, EventArgs e)
        {
            // The five template, day, tariff and list controls are enabled only when the tariff
            // count is not 1.
            b_Save_Template.Enabled = m_SaveTemplate.Enabled = gb_DayArray.Enabled = b_Tarif.Enabled = gb_Spiski.Enabled = tarif_Count.Value != 1;
        }
    }
}
