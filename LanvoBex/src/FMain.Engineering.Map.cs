/*
 * Copies a device configuration, already parsed into SmartMap, into the form's editor controls and
 * into the Data tables behind the grids. LoadMap reads block 0 and then blocks A to G, each in its
 * own try/catch: a failure prints a status message for that block and the later blocks still load.
 * Blocks F and G are handled by Load_Block_F and Load_Block_G. Packed fields are unpacked along
 * the way, including bit masks into check lists, the top bit of a limit into a mode choice, month
 * and day type from one byte, and hundredths into decimals. LoadDCCMap does the same for the DCC
 * map inside a single try.
 */
using System;
using System.Data;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.Collections;
using Argo;

namespace LanvoBex
{
    public partial class FMain
    {
        /// <summary>
        /// Метод заполнения таблиц XtraGrid блок Конфигурация входов-дискетных
        /// </summary>
        /// <returns></returns>
        private bool LoadDCCMap() // заполнение конфигурации 
        {
            // The map is taken outside the try, but it is first used inside it. If mapDCC is null,
            // the first field read throws and only the status message reports it.
            DCCMap = SmartMap.mapDCC;

            // One exception ends every assignment after it. Controls set before the failure show
            // the new map, and later controls keep their previous values.
            try
            {
                dcNetAdr.Value = DCCMap.NetAdr;

                // Each stored code is used directly as the list position, so the item order in
                // every P/F/S list must match the device's numeric coding.
                dcP1.SelectedIndex = DCCMap.UART1_P;
                dcF1.SelectedIndex = DCCMap.UART1_F;
                dcS1.SelectedIndex = DCCMap.UART1_S;

                dcP2.SelectedIndex = DCCMap.UART2_P;
                dcF2.SelectedIndex = DCCMap.UART2_F;
                dcS2.SelectedIndex = DCCMap.UART2_S;

                dcP3.SelectedIndex = DCCMap.UART3_P;
                dcF3.SelectedIndex = DCCMap.UART3_F;
                dcS3.SelectedIndex = DCCMap.UART3_S;

                dca0a1.Value = DCCMap.bank_a0a1;
                dca2a3.Value = DCCMap.bank_a2a3;
                dca4a5.Value = DCCMap.bank_a4a5;
                dca6a7.Value = DCCMap.bank_a6a7;
                dca8a9.Value = DCCMap.bank_a8a9;
                dcaaab.Value = DCCMap.bank_aaab;
                dcacad.Value = DCCMap.bank_acad;
                dcaeaf.Value = DCCMap.bank_aeaf;
                dcFRAM.Value = DCCMap.FRAMSize;
                dcADE7953.Value = DCCMap.ADE7953;
                dcPlv_h.Value = DCCMap.Plv_h;
                Plv_d.Value = DCCMap.Plv_d;
                Plv_m.Value = DCCMap.Plv_m;
                dcPzv_h.Value = DCCMap.Pzv_h;
                Pzv_d.Value = DCCMap.Pzv_d;
                Pzv_m.Value = DCCMap.Pzv_m;
                dc_PLZ.Checked = DCCMap.SummerWinter;
                dc_RecCount.Value = DCCMap.JurRecCount;
                dcAMax.Value = DCCMap.AmperMax;

                dc_PointName.Text = DCCMap.PointName.Trim();

                // Pass1 is kept as a hex string and shown with its bytes reversed. Stored bytes 01
                // 02 03 04 appear as the hex of 04 03 02 01.
                byte[] bte = Utils.HexStringToBytes(DCCMap.Pass1);
                bte = bte.Reverse<byte>().ToArray();
                dcPass1.Text = BytesToHexString(bte);

                bte = Utils.HexStringToBytes(DCCMap.Pass2);
                // Pass2 first goes through coder with the four bytes of a fixed 32-bit constant,
                // then it is reversed. BitConverter gives those bytes in machine byte order.
                byte[] bte2 = coder(bte, BitConverter.GetBytes(0x32FCA104));
                bte2 = bte2.Reverse<byte>().ToArray();
                dcPass2.Text = BytesToHexString(bte2);
            }
            catch
            {
                PrintStatus("При разборе конфигурации (основной блок) обнаружена ошибка.", true);
            }




            // The result is true even after the catch, so a caller learns of a parse error only
            // from the status line.
            return true;
        }
        /// <summary>
        /// Метод заполнения таблиц XtraGrid блок Конфигурация прибора
        /// </summary>
        /// <returns></returns>
        private bool LoadMap()
        {
            // Clearing every table first means a second load replaces the grid rows instead of
            // adding to them.
            Data.Clear();
            #region  BLOK 0
            try
            {
                NetAdr.Value = SmartMap.Bl_0.NetAdr;

                P1.SelectedIndex = SmartMap.Bl_0.UART1_P;
                F1.SelectedIndex = SmartMap.Bl_0.UART1_F;
                S1.SelectedIndex = SmartMap.Bl_0.UART1_S;

                P2.SelectedIndex = SmartMap.Bl_0.UART2_P;
                F2.SelectedIndex = SmartMap.Bl_0.UART2_F;
                S2.SelectedIndex = SmartMap.Bl_0.UART2_S;

                P3.SelectedIndex = SmartMap.Bl_0.UART3_P;
                F3.SelectedIndex = SmartMap.Bl_0.UART3_F;
                S3.SelectedIndex = SmartMap.Bl_0.UART3_S;

                a0a1.Value = SmartMap.Bl_0.bank_a0a1;
                a2a3.Value = SmartMap.Bl_0.bank_a2a3;
                a4a5.Value = SmartMap.Bl_0.bank_a4a5;
                a6a7.Value = SmartMap.Bl_0.bank_a6a7;

                a8a9.Value = SmartMap.Bl_0.bank_a8a9;
                aaab.Value = SmartMap.Bl_0.bank_aaab;
                acad.Value = SmartMap.Bl_0.bank_acad;
                aeaf.Value = SmartMap.Bl_0.bank_aeaf;
                ramfram.Value = SmartMap.Bl_0.ramfram;
                ADE7953.Value = SmartMap.Bl_0.ADE7953;

                Plv_h.Value = SmartMap.Bl_0.Plv_h;
                Plv_d.Value = SmartMap.Bl_0.Plv_d;
                Plv_m.Value = SmartMap.Bl_0.Plv_m;
                Pzv_h.Value = SmartMap.Bl_0.Pzv_h;
                Pzv_d.Value = SmartMap.Bl_0.Pzv_d;
                Pzv_m.Value = SmartMap.Bl_0.Pzv_m;
                cb_PLZ.Checked = SmartMap.Bl_0.SummerWinter;
                // The encoding only round-trips a string of '0' and '1' characters, which take one
                // byte each.
                Encoding MyEncoding = Encoding.Default;

                PointName.Text = SmartMap.Bl_0.PointName.Trim();

                // An address of 0xFFFFFFFF leaves the box unchecked, and any other value checks
                // it.
                ch_NeedBufferInEEPROM.Checked = !(SmartMap.Bl_0.AdrBufPower == 0xFFFFFFFF);

                // Reversing the MSB-first text puts bit 0 at index 0, so item i mirrors bit i of
                // PowerOut. For 0x05, "00000101" becomes "10100000" and items 0 and 2 are checked.
                // A list with more than eight items would index past the string and end the block.
                byte[] dd = MyEncoding.GetBytes(Byte2Bin(SmartMap.Bl_0.PowerOut));
                Array.Reverse(dd);
                string st = MyEncoding.GetString(dd);

                for (int i = 0; i < CL_Registr.Items.Count; i++)
                {
                    if (st[i] == '1')
                        CL_Registr.Items[i].CheckState = CheckState.Checked;
                    else
                        CL_Registr.Items[i].CheckState = CheckState.Unchecked;
                }


                // Bit 15 of the stored word picks the mode, and the spin shows the word with that
                // bit cleared. For 0x8064, mode index 1 is chosen and the value shown is 100.
                ushort limit = SmartMap.Bl_0.Lim_Energi;
                bool modeFlag;
                modeFlag = (bool)limit.GetBitFromObject(15);
                if (modeFlag == false)
                    rg_LimEnergi.SelectedIndex = 0;
                else
                    rg_LimEnergi.SelectedIndex = 1;
                Lim_Energi.Value = (ushort)limit.SetBitInObject(15, false);

                // The power limit uses the same layout: bit 15 is the mode and the low 15 bits are
                // the value.
                limit = SmartMap.Bl_0.Lim_Power;
                modeFlag = (bool)limit.GetBitFromObject(15);
                if (modeFlag == false)
                    rg_LimPower.SelectedIndex = 0;
                else
                    rg_LimPower.SelectedIndex = 1;
                Lim_Power.Value = (ushort)limit.SetBitInObject(15, false);

                // The passwords are decoded exactly as in LoadDCCMap: Pass1 is reversed, and Pass2
                // goes through coder with the same constant and is then reversed.
                byte[] bte = Utils.HexStringToBytes(SmartMap.Bl_0.Pass1);
                bte = bte.Reverse<byte>().ToArray();
                Pass1.Text = BytesToHexString(bte);

                bte = Utils.HexStringToBytes(SmartMap.Bl_0.Pass2);
                byte[] bte2 = coder(bte, BitConverter.GetBytes(0x32FCA104));
                bte2 = bte2.Reverse<byte>().ToArray();
                Pass2.Text = BytesToHexString(bte2);

                // These are six address/length pairs, a to f, copied without conversion.
                a_a.Value = SmartMap.Bl_0.adr_a;
                d_a.Value = SmartMap.Bl_0.len_a;
                a_b.Value = SmartMap.Bl_0.adr_b;
                d_b.Value = SmartMap.Bl_0.len_b;
                a_c.Value = SmartMap.Bl_0.adr_c;
                d_c.Value = SmartMap.Bl_0.len_c;

                a_d.Value = SmartMap.Bl_0.adr_d;
                d_d.Value = SmartMap.Bl_0.len_d;
                a_e.Value = SmartMap.Bl_0.adr_e;
                d_e.Value = SmartMap.Bl_0.len_e;
                a_f.Value = SmartMap.Bl_0.adr_f;
                d_f.Value = SmartMap.Bl_0.len_f;

                string st2 = Byte2Bin(SmartMap.Bl_0.ControlIO);
                // Byte2Bin is MSB-first, so Substring(7,1) is bit 0 and Substring(4,1) is bit 3.
                // BitArray indexes from the LSB, so controlBits[5..7] are bits 5–7.
                rg_79_0.SelectedIndex = int.Parse(st2.Substring(7, 1));
                rg_79_1.SelectedIndex = int.Parse(st2.Substring(6, 1));
                rg_79_2.SelectedIndex = int.Parse(st2.Substring(5, 1));
                rg_79_3.SelectedIndex = int.Parse(st2.Substring(4, 1));
                BitArray controlBits = new BitArray(new byte[] { SmartMap.Bl_0.ControlIO });
                ch_79_5.Checked = controlBits[5];
                ch_79_6.Checked = controlBits[6];
                ch_79_7.Checked = controlBits[7];

                // ASCII_Always255 is kept in a field, and when it is set the checkbox is hidden.
                // The checkbox is still checked from the same test, so its state matches the
                // stored byte.
                ASCII_Always255 = SmartMap.Bl_0.Len_ASCII == 255;
                ch_ASCII_FF.Visible = !ASCII_Always255;
                ch_ASCII_FF.Checked = SmartMap.Bl_0.Len_ASCII == 255;

                // Three 2-bit fields are packed into the byte: bits 0–1 for UART1, 2–3 for UART2
                // and 4–5 for UART3. Bits 6–7 are not read. For 0x24 the text is "00100100",
                // giving Access1 0, Access2 1 and Access3 2.
                string str = Byte2Bin(SmartMap.Bl_0.UART_Access);
                Access1.SelectedIndex = Bin2Byte(str.Substring(6, 2));
                Access2.SelectedIndex = Bin2Byte(str.Substring(4, 2));
                Access3.SelectedIndex = Bin2Byte(str.Substring(2, 2));

                // DLMS mode has no flag of its own. It is inferred only from LenBDParameters being
                // exactly 14.
                isDLMS.Checked = SmartMap.Bl_0.LenBDParameters == 14;
                DLMS_Tg_Fi.Value = SmartMap.Bl_0.TgMax;
                DLMS_Gister.Value = SmartMap.Bl_0.TgGist;

                // The same len_a value also shown in d_a fills this spin.
                SCHED_Volum.Value = SmartMap.Bl_0.len_a;
                ch_RelayByCosem.Checked = SmartMap.Bl_0.P22_1_RelayByCosem == 1;
                // BitArray indexes from the least significant bit, so item i mirrors bit i of
                // TrigerMask. More than eight items would throw and end block 0.
                BitArray b = new BitArray(new byte[] { SmartMap.Bl_0.TrigerMask });
                for (int i = 0; i < CL_TrigerMask.Items.Count; i++)
                {
                    if (b[i])
                        CL_TrigerMask.Items[i].CheckState = CheckState.Checked;
                    else
                        CL_TrigerMask.Items[i].CheckState = CheckState.Unchecked;
                }
            }
            catch
            {
                PrintStatus("При разборе конфигурации (основной блок) обнаружена ошибка.", true);
            }
            #endregion
            #region BLOK A

            try
            {
                tarif_Count.Value = SmartMap.Bl_A.Tarif_Count;
                dl_Sesons.Value = SmartMap.Bl_A.Sesons_Count;
                md1.Value = SmartMap.Bl_A.md1;
                md2.Value = SmartMap.Bl_A.md2;
                md3.Value = SmartMap.Bl_A.md3;
                md4.Value = SmartMap.Bl_A.md4;
                md5.Value = SmartMap.Bl_A.md5;
                md6.Value = SmartMap.Bl_A.md6;
                md7.Value = SmartMap.Bl_A.md7;
                md8.Value = SmartMap.Bl_A.md8;
                e_maxtypeday.Value = SmartMap.Bl_A.Typeday_Count;
                Switch_Tarif_Count.Value = SmartMap.Bl_A.Switch_Tarif_Max;
                dl_Holiday.Value = SmartMap.Bl_A.Holiday_Count;
                dl_Special.Value = SmartMap.Bl_A.SpecialDay_Count;

                DataRow dr;
                // Seasons and holidays become plain month/day rows, in stored order.
                for (int i = 0; i < SmartMap.Bl_A.LSesons.Count; i++)
                {
                    dr = Data.Sesons.NewRow();
                    dr["M"] = SmartMap.Bl_A.LSesons[i].M;
                    dr["D"] = SmartMap.Bl_A.LSesons[i].D;
                    Data.Sesons.Rows.Add(dr);
                }

                for (int i = 0; i < SmartMap.Bl_A.LHoliday.Count; i++)
                {
                    dr = Data.Holiday.NewRow();
                    dr["M"] = SmartMap.Bl_A.LHoliday[i].M;
                    dr["D"] = SmartMap.Bl_A.LHoliday[i].D;
                    Data.Holiday.Rows.Add(dr);
                }

                byte month, dayType;
                string s;
                for (int i = 0; i < SmartMap.Bl_A.LSpecialDay.Count; i++)
                {
                    dr = Data.SpecialDay.NewRow();

                    // The high three bits of M hold the day type and the low five hold the month.
                    // For 0x43 ("01000011") the month is 3 and the type is 2, which is shown as 3
                    // because the grid is 1-based.
                    s = Byte2Bin(SmartMap.Bl_A.LSpecialDay[i].M);
                    month = Bin2Byte(s.Substring(3, 5).PadLeft(8, '0'));
                    dayType = Bin2Byte(s.Substring(0, 3).PadLeft(8, '0'));

                    dr["M"] = month;
                    dr["D"] = SmartMap.Bl_A.LSpecialDay[i].D;
                    dr["TypeDay"] = dayType + 1;
                    Data.SpecialDay.Rows.Add(dr);
                }

                // The sort is set on the view before any rows are added, so the grid orders by
                // season, day type, hour and minute whatever the stored order.
                Data.Tariffing.DefaultView.Sort = "Seson ASC,TypeDay ASC,HH ASC,MM ASC";
                for (int i = 0; i < SmartMap.Bl_A.LTariffing.Count; i++)
                {
                    dr = Data.Tariffing.NewRow();
                    dr["Seson"] = SmartMap.Bl_A.LTariffing[i].Seson;
                    dr["TypeDay"] = SmartMap.Bl_A.LTariffing[i].TypeDay;
                    dr["HH"] = SmartMap.Bl_A.LTariffing[i].HH;
                    dr["MM"] = SmartMap.Bl_A.LTariffing[i].MM;
                    dr["Tarif"] = SmartMap.Bl_A.LTariffing[i].Tarif;
                    Data.Tariffing.Rows.Add(dr);
                }
                // Loaded rows are marked Unchanged, so later edits show up as changes. If the loop
                // throws first, this line is skipped and the rows already added stay in the Added
                // state.
                Data.AcceptChanges();
            }
            catch
            {
                PrintStatus("При разборе конфигурации (блок А-описание тарификации ) обнаружена ошибка.", true);
            }
            #endregion
            #region BLOK B

            try
            {
                Count_switch.Value = SmartMap.Bl_B.Count_switch;
                c_Type_Schedule.SelectedIndex = SmartMap.Bl_B.Type_Schedule;
                c_Type_DOut.SelectedIndex = SmartMap.Bl_B.Type_DOut;

                // The table is cleared here as well, so this block starts empty even apart from
                // the Data.Clear at the top.
                Data.DOUT.Clear();
                for (int i = 0; i < SmartMap.Bl_B.LDOUT.Count; i++)
                {
                    // A slot whose hour or minute is 0xFF does not become a row. Only entries with
                    // both set are shown.
                    if (SmartMap.Bl_B.LDOUT[i].HH != 0xff && SmartMap.Bl_B.LDOUT[i].MM != 0xff)
                    {
                        DataRow dr1 = Data.DOUT.NewRow();
                        dr1["IndDay"] = SmartMap.Bl_B.LDOUT[i].IndDay;
                        dr1["HH"] = SmartMap.Bl_B.LDOUT[i].HH;
                        dr1["MM"] = SmartMap.Bl_B.LDOUT[i].MM;
                        dr1["OnOff_IO1"] = SmartMap.Bl_B.LDOUT[i].OnOff_IO1;
                        dr1["OnOff_IO2"] = SmartMap.Bl_B.LDOUT[i].OnOff_IO2;
                        dr1["OnOff_Rel"] = SmartMap.Bl_B.LDOUT[i].OnOff_Rel;
                        Data.DOUT.Rows.Add(dr1);
                    }
                }

                Data.AcceptChanges();
                // At first the grid shows only the entries of day index 0.
                V_DOUT.ActiveFilterString = "IndDay=0";
                Data.DOUT.DefaultView.Sort = "HH ASC,MM ASC";
            }
            catch
            {
                PrintStatus("При разборе конфигурации (блок В-дискретные выходы) обнаружена ошибка.", true);
            }
            #endregion
            #region BLOK C

            try
            {
                // Most block C values are stored in hundredths, so 22000 is shown as 220.00. Cx08
                // and Cx16 are copied unscaled.
                ValueSpin00.Value = (decimal)SmartMap.Bl_C.Cx00 / 100;
                ValueSpin02.Value = (decimal)SmartMap.Bl_C.Cx02 / 100;
                ValueSpin04.Value = (decimal)SmartMap.Bl_C.Cx04 / 100;
                ValueSpin06.Value = (decimal)SmartMap.Bl_C.Cx06 / 100;
                ValueSpin08.Value = SmartMap.Bl_C.Cx08;
                ValueSpin0A.Value = (decimal)SmartMap.Bl_C.Cx0a / 100;
                ValueSpin0C.Value = (decimal)SmartMap.Bl_C.Cx0c / 100;
                ValueSpin0E.Value = (decimal)SmartMap.Bl_C.Cx0e / 100;
                ValueSpin10.Value = (decimal)SmartMap.Bl_C.Cx10 / 100;
                ValueSpin12.Value = (decimal)SmartMap.Bl_C.Cx12 / 100;
                ValueSpin14.Value = (decimal)SmartMap.Bl_C.Cx14 / 100;
                ValueSpin16.Value = (decimal)SmartMap.Bl_C.Cx16;
                ValueSpin18.Value = (decimal)SmartMap.Bl_C.Cx18 / 100;
                ValueSpin1A.Value = (decimal)SmartMap.Bl_C.Cx1a / 100;
                ValueSpin1C.Value = (decimal)SmartMap.Bl_C.Cx1c / 100;
                ValueSpin1E.Value = (decimal)SmartMap.Bl_C.Cx1e / 100;
                ValueSpin20.Value = (decimal)SmartMap.Bl_C.Cx20 / 100;
            }
            catch
            {
                PrintStatus("При разборе конфигурации (блок C-измеритель ПКЭ ) обнаружена ошибка.", true);
            }
            #endregion
            #region BLOK D

            try
            {
                // On a little-endian machine ar[0] is the low byte. Joining a4..a1 builds a
                // 32-character MSB-first string, and reversing it makes rr[i] equal to bit i. For
                // example, an Indicator of 1 checks only item 0.
                byte[] ar = BitConverter.GetBytes(SmartMap.Bl_D.Indicator);

                string a1 = Byte2Bin(ar[0]);
                string a2 = Byte2Bin(ar[1]);
                string a3 = Byte2Bin(ar[2]);
                string a4 = Byte2Bin(ar[3]);
                string res = a4 + a3 + a2 + a1;
                char[] rr = res.ToCharArray();
                Array.Reverse(rr);
                for (int i = 0; i < CL_Indicator.Items.Count; i++)
                {
                    if (rr[i] == '0')
                        CL_Indicator.Items[i].CheckState = CheckState.Unchecked;
                    else
                        CL_Indicator.Items[i].CheckState = CheckState.Checked;
                }

                // TimeShow passes through int before decimal, so the spin gets its whole-number
                // value.
                Dx04.Value = (decimal)(int)SmartMap.Bl_D.TimeShow;
                    
            }
            catch
            {
                PrintStatus("При разборе конфигурации (блок D-настройки индикации) обнаружена ошибка.", true);
            }
            #endregion
            #region BLOK E

            try
            {
                // The stored journal type is used directly as the radio group index.
                rb_TypeJurnals.SelectedIndex = SmartMap.Bl_E.JurType;
                C_BD.Value = SmartMap.Bl_E.BD_Count;
                C_Jurnal.Value = SmartMap.Bl_E.J_Count;
                C_Jurnal2.Value = SmartMap.Bl_E.J2_Count;

                DataRow dr;
                for (int i = 0; i < SmartMap.Bl_E.LBD.Count; i++)
                {
                    dr = Data.BD.NewRow();
                    dr["Ind"] = SmartMap.Bl_E.LBD[i].Ind; 
                    dr["Type_Per"] = SmartMap.Bl_E.LBD[i].Type_Per; 
                    dr["CountByPer"] = SmartMap.Bl_E.LBD[i].CountByPer; 
                    dr["CountAll"] = SmartMap.Bl_E.LBD[i].CountAll; 
                    dr["LenRec"] = SmartMap.Bl_E.LBD[i].LenRec; 
                    dr["LenHead"] = SmartMap.Bl_E.LBD[i].LenHead;
                    dr["A3"] = SmartMap.Bl_E.LBD[i].AlgRecCreate3b;
                    dr["A4"] = SmartMap.Bl_E.LBD[i].AlgRecCreate4b;
                    dr["A5"] = SmartMap.Bl_E.LBD[i].AlgRecCreate5b;
                    dr["A6"] = SmartMap.Bl_E.LBD[i].AlgRecCreate6b;
                    dr["Adr"] = SmartMap.Bl_E.LBD[i].Adr;
                    dr["BString"] = SmartMap.Bl_E.LBD[i].BString;
                    // Compil_E writes period 0xFF for a database of the second type.
                    dr["Type_BD"] = SmartMap.Bl_E.LBD[i].Type_Per == 0xFF ? 1 : 0;
                    Data.BD.Rows.Add(dr);
                }
                // This accepts the BD rows before the journal tables are filled. The later
                // AcceptChanges covers both journal tables.
                Data.AcceptChanges();

                for (int i = 0; i < SmartMap.Bl_E.LJurnals.Count; i++)
                {
                    dr = Data.Jurnals.NewRow();
                    dr["Ind"] = SmartMap.Bl_E.LJurnals[i].Ind;
                    dr["BS1"] = SmartMap.Bl_E.LJurnals[i].BS1;
                    dr["Adr"] = SmartMap.Bl_E.LJurnals[i].Adr;
                    dr["BS2"] = SmartMap.Bl_E.LJurnals[i].BS2;
                    dr["RecCount"] = SmartMap.Bl_E.LJurnals[i].RecCount;
                    Data.Jurnals.Rows.Add(dr);
                }

                for (int i = 0; i < SmartMap.Bl_E.LJurnals2.Count; i++)
                {
                    dr = Data.Jurnals2.NewRow();
                    dr["Ind"] = SmartMap.Bl_E.LJurnals2[i].Ind; 
                    dr["Adr"] = SmartMap.Bl_E.LJurnals2[i].Adr;
                    dr["LenRec"] = SmartMap.Bl_E.LJurnals2[i].LenRec;
                    dr["TypeEvent"] = SmartMap.Bl_E.LJurnals2[i].TypeEvent; 
                    dr["RecCount"] = SmartMap.Bl_E.LJurnals2[i].RecCount; 
                    Data.Jurnals2.Rows.Add(dr);
                }

                Data.AcceptChanges();
            }
            catch
            {
                PrintStatus("При разборе конфигурации (блок Е-описание архивов) обнаружена ошибка.", true);
            }
            #endregion
            #region BLOK F

            try
            {
                Load_Block_F();
            }
            catch
            {
                PrintStatus("При разборе конфигурации (блок F-описание рассылки) обнаружена ошибка.", true);
            }
            #endregion
            #region BLOK G

            try
            {
                // The activation date inside Load_Block_G has its own handler. Any other exception
                // there, such as a bad password length, lands in this catch.
                Load_Block_G();
            }
            catch
            {
                PrintStatus("При разборе конфигурации (блок G-описание DLMS) обнаружена ошибка.", true);
            }


            #endregion


            // The record search is enabled once every block has been tried, even if some of them
            // reported errors.
            b_FindRec.Enabled = true;
            return true;
        }

        /// <summary>
        /// Метод для преобразования массива bytto в строку
        /// </summary>
        /// <param name="_bs"></param>
        /// <returns></returns>
        private string GetPassword(byte[] _bs)
        {
            // The first byte is a length, and that many following bytes become the hex text. {3,
            // 0x31, 0x32, 0x33} gives the hex of 31 32 33. A length longer than the array, or an
            // empty array, throws to the caller.
            byte sl = _bs[0];
            byte[] bd = new byte[sl];
            for (int i2 = 0; i2 < sl; i2++) bd[i2] = _bs[i2 + 1];
            return BytesToHexString(bd);
        }
        /// <summary>
        /// Проверка ascii пароля на 255
        /// </summary>
        /// <param name="p1"></param>
        /// <param name="p2"></param>
        /// <returns></returns>
        private int CheckASCII(byte[] p1,byte[] p2)
        {
            // The result is 1 if any byte other than 0xFF is in 71–96 or above 102; otherwise it
            // is 0. The length prefix at index 0 is tested too. Any exception, such as a null
            // array, also gives 0. The result becomes the index of dlms_hex2ascii.
            try
            {
                for (int i = 0; i < p1.Length; i++)
                    if (p1[i] != 0xff)
                        if ((p1[i] > 70 && p1[i] < 97) || p1[i] > 102)
                            return 1;
                for (int i = 0; i < p2.Length; i++)
                    if (p2[i] != 0xff)
                        if ((p2[i] > 70 && p2[i] < 97) || p2[i] > 102)
                            return 1;

                return 0;
            }
            catch
            {
                return 0;
            }
        }

        private void Load_Block_G()
        {
            // The DLMS area size comes from block 0's len_g, not from block G.
            DLMS_Volum.Value = SmartMap.Bl_0.len_g;

            dlms_address.Value = SmartMap.Bl_G.StatPar.P1_Addres;
            dlms_disconnect_timeout.Value = SmartMap.Bl_G.StatPar.P2_Timeout;
            dlms_byte_ictmo.Value = SmartMap.Bl_G.StatPar.P3_Ictmo;
            // Index 0 shows the passwords as hex. Index 1 converts the same hex to ASCII text.
            dlms_hex2ascii.SelectedIndex = CheckASCII(SmartMap.Bl_G.StatPar.P4_PassLow, SmartMap.Bl_G.StatPar.P5_Pass_High);
           if(dlms_hex2ascii.SelectedIndex==0)
            {
                pasword_low.Text = GetPassword(SmartMap.Bl_G.StatPar.P4_PassLow);
                pasword_high.Text = GetPassword(SmartMap.Bl_G.StatPar.P5_Pass_High);
            }
            else
            {
                pasword_low.Text=Utils.Hex_ASCII_Encoding.HEX2ASCII( GetPassword(SmartMap.Bl_G.StatPar.P4_PassLow));
                pasword_high.Text = Utils.Hex_ASCII_Encoding.HEX2ASCII(GetPassword(SmartMap.Bl_G.StatPar.P5_Pass_High));
            }
            dlms_flags.Value = SmartMap.Bl_G.StatPar.P6_DLMS_Flag;
            time_daylight_deviation.Value = SmartMap.Bl_G.StatPar.P7_daylight_deviation;
            time_zone.Value = SmartMap.Bl_G.StatPar.P8_time_zone;

            // For a six-byte field, 1530 is 6 × 255, which is reached only when every byte is
            // 0xFF. That case is read as having no passive-calendar activation date.
            int dateByteSum=0;
            for (int i = 0; i < SmartMap.Bl_G.StatPar.P9_time_calendar_activale.Length; i++)
            {
                dateByteSum += SmartMap.Bl_G.StatPar.P9_time_calendar_activale[i];
            }

            dlms_IsPass.Checked = dateByteSum < 1530;
            if (dlms_IsPass.Checked==true)
            {
                try
                {
                    // Byte 0 carries the summer flag in bit 7 and the year offset from 2000 in its
                    // low seven bits. 0x98 gives summer and 2024. Bytes 1–5 are month, day, hour,
                    // minute and second. An impossible value, such as month 0, makes the DateTime
                    // constructor throw, and the catch below resets the date.
                    BitArray bbs = new BitArray(new byte[] { SmartMap.Bl_G.StatPar.P9_time_calendar_activale[0] });
                    dlms_IsSummer.Checked = bbs[7];
                    DateTime dt = new DateTime(
                        2000 + (SmartMap.Bl_G.StatPar.P9_time_calendar_activale[0] & 0X7F),
                        SmartMap.Bl_G.StatPar.P9_time_calendar_activale[1],
                        SmartMap.Bl_G.StatPar.P9_time_calendar_activale[2],
                        SmartMap.Bl_G.StatPar.P9_time_calendar_activale[3],
                        SmartMap.Bl_G.StatPar.P9_time_calendar_activale[4],
                        SmartMap.Bl_G.StatPar.P9_time_calendar_activale[5]);
                    dlms_PassDate.DateTime = dt;
                    dlms_PassTime.Time = dt;
                }
                catch
                {
                    dlms_IsPass.Checked = false;
                    dlms_IsSummer.Checked =false;
                    dlms_PassDate.DateTime = DateTime.Now;
                    dlms_PassTime.Time = DateTime.Now;
                   PrintStatus("При разборе конфигурации (блок G-описание DLMS) не получилось разобрать дату активации пассивного календаря.", true);
                }

            }
            else
            {
                dlms_IsSummer.Checked = false;
                dlms_PassDate.DateTime = DateTime.Now;
                dlms_PassTime.Time = DateTime.Now;
            }

            s_RelayMode.Value = SmartMap.Bl_G.StatPar.cosem_relay1_mode;
            s_RelayConState.Value = SmartMap.Bl_G.StatPar.cosem_relay1_connection_state;

            // There are 19 labels, indexed by position in MemArea. A MemArea with more entries
            // would throw and end this method.
            string[] nameFile = { "0. Календарь актив - имя календаря"
                                        ,"1. Календарь актив – список сезонов"
                                        ,"2. Календарь актив – список недель"
                                        ,"3. Календарь актив – список дней"
                                        ,"4. Календарь пассив - имя календаря"
                                        ,"5. Календарь пассив – список сезонов"
                                        ,"6. Календарь пассив – список недель"
                                        ,"7. Календарь пассив – список дней"
                                        ,"8. Список специальных дней"
                                        ,"9. File_9"
                                        ,"10. File_10"
                                        ,"11. File_11"
                                        ,"12. File_12"
                                        ,"13. File_13"
                                        ,"14. File_14"
                                        ,"15. File_15"
                                        ,"16. File_16"
                                        ,"17. File_17"
                                        ,"18. File_18"};
            // memoryGrid and the combo are filled directly rather than through Data, so Data.Clear
            // does not reach them and they are cleared here.
            memoryGrid.Rows.Clear();
            cb_FileName.Properties.Items.Clear();

            for (int i = 0; i < SmartMap.Bl_G.MemArea.Count; i++)
            {
                memoryGrid.Rows.Add(new object[] { nameFile[i], SmartMap.Bl_G.MemArea[i].Area_Addr, SmartMap.Bl_G.MemArea[i].Area_Size });
                cb_FileName.Properties.Items.Add(nameFile[i]);
            }

            // The Days table is emptied and accepted before the file bodies are handed to OutBody.
            Data.Tables["Days"].Clear();
            Data.AcceptChanges();

            // Each file body is passed with its own F_Index, in list order.
            for (int i = 0; i < SmartMap.Bl_G.Files.Count; i++)
                OutBody(SmartMap.Bl_G.Files[i].F_Body, SmartMap.Bl_G.Files[i].F_Index);
        }
    }
}
