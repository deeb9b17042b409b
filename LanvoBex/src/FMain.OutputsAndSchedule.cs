/*
 * WinForms handlers for viewing and changing a device's outputs, electronic seals and switching
 * schedules over a request/reply link. Each device action runs the same sequence: OpenCon, one or
 * more CreateNewCom/GetAnswer exchanges, an AnalAnswer check, and IoStream.Close on each normal
 * exit path. Replies are split into bits with BitArray and copied into checkboxes, radio groups
 * and the DOUTToday and DOUT tables; DOUT is also exported to CSV and sent back to the device in
 * paged writes. The Tag strings "0"/"1" on the two read buttons record whether a read has happened
 * since the last tab click, and the change handlers enable write buttons only when that Tag is not
 * "0". The remaining handlers keep settings controls consistent by recomputing ranges, column
 * order and a retention estimate.
 */
using System;
using System.Data;
using System.Linq;
using System.Windows.Forms;
using System.IO;
using System.Collections;

using Argo.Protocols;
using System.Threading;

namespace LanvoBex
{
    public partial class FMain : Form
    {
        #region Установки

        /// <summary>
        /// When ch_79_5 is checked, both rg_79_0 and rg_79_1 are locked. Otherwise rg_79_0 is
        /// unlocked and rg_79_1 follows it, enabled only while rg_79_0 is on index 1. The handler
        /// also rebuilds the schedule grid's column order on every call.
        /// </summary>
        private void ch_79_5_CheckedChanged(object sender, EventArgs e)
        {
            if (ch_79_5.Checked)
                rg_79_1.Enabled = rg_79_0.Enabled = false;
            else {rg_79_0.Enabled = true;rg_79_1.Enabled = rg_79_0.SelectedIndex == 1;}
            rg_79_2.Enabled = !ch_79_6.Checked;
            // Next free visible position. HH and MM always take 0 and 1, and each checked on/off
            // column takes the next slot in turn. For example, with ch_79_5 off and ch_79_6 and
            // ch_79_7 on, OnOff2 gets 2 and OnOffR gets 3.
            int m = 0;
            colHH.VisibleIndex = m++;
            colMM.VisibleIndex = m++;
            colOnOff1.Visible = ch_79_5.Checked;
            if (ch_79_5.Checked) colOnOff1.VisibleIndex = m++;
            colOnOff2.Visible = ch_79_6.Checked;
            if (ch_79_6.Checked) colOnOff2.VisibleIndex = m++;
            colOnOffR.Visible = ch_79_7.Checked;
            if (ch_79_7.Checked) colOnOffR.VisibleIndex = m++;
        }
        #endregion       

        #region Оперативное управление выходами устройства

        /// <summary>
        /// Reads the АСУНО configuration and current state, optionally the external inputs, and
        /// then today's schedule. Together these fill the АСУНО controls and the DOUTToday table.
        /// </summary>
        private void b_ReadAUNOSate_Click(object sender, EventArgs e)
        {
            if (!OpenCon()) return;
            // The table is emptied before any request, so a failed or aborted read leaves it empty
            // rather than holding stale rows.
            Data.DOUTToday.Clear();
 
            DataRow newRow;
            byte[] entry;
            // The request payload is a 4-byte register address followed by a 2-byte register
            // count, giving 6 bytes: 79 00 00 00 01 00 on a little-endian host.
            byte[] tmpb = BitConverter.GetBytes((uint)121);//адрес_РФ
            byte[] tmpb2 = BitConverter.GetBytes((ushort)1);//количество регистров
            byte[] outb = tmpb.Concat(tmpb2).ToArray();
            Bin2 answer = GetAnswer(CreateNewCom(Commands.ReadEEPROM, outb));
            // The numeric argument to AnalAnswer matches the number of reply bytes the following
            // code reads: 1 here, 4 for the revision, 13 for the current values. If this first
            // check fails, the method still goes on to query the state.
            if (AnalAnswer(answer, "Опрос состояния АСУНО", 1))
            {
                // BitArray numbers bits from the least significant bit of byte 0, so ba[5] is bit
                // 5 of the register's first byte.
                BitArray ba = new BitArray(answer.Data);
                // EEPROM register 121 bits 5..7 mark which outputs the lighting control system
                // drives; if none are set the dialog is shown and the method returns.
                if (!(ba[5] | ba[6] | ba[7]))
                {
                    // The connection opened by this handler is closed before the early return.
                    MessageBox.Show("В устройстве нет дискретных выходов, управляемых АСУНО.", "Внимание.");
                    IoStream.Close();
                    return;
                }
            }


            // With no payload, ReadASUNOState returns one state byte. The write handler below
            // sends the same command with a one-byte payload.
            answer = GetAnswer(CreateNewCom(Commands.ReadASUNOState));
            if (AnalAnswer(answer, "Опрос состояния АСУНО", 1))
            {
                //            U12_EEPROM[121:0] -Режим работы АСУНО
                //   Bit (4) - IO_1(lam), 
                //   Bit (5) - IO_2(calibr), 
                //   Bit (6) - IO_3(Rel), 
                //   Bit (7)  -IO_4(in-out)
                BitArray ba = new BitArray(answer.Data);               
                // Each chained assignment copies one bit into three controls, right to left. Bits
                // 4..6 decide which lines are АСУНО-controlled, and bits 0..2 give their on/off
                // states.
                ch_Control_L1.Checked = ch_State_L1.Enabled = CT_IO1.Visible = ba[4];
                ch_Control_L2.Checked = ch_State_L2.Enabled = CT_IO2.Visible = ba[5];
                if (ba[3])
                {
                    ch_State_L3.Checked = false;
                    ch_Control_L3.Checked = ch_State_L3.Enabled = CT_IO3.Visible = false;
                }
                else
                {
                    ch_Control_L3.Checked = ch_State_L3.Enabled = CT_IO3.Visible = ba[6];
                    ch_State_L3.Checked = ba[2];
                }
                ch_State_L1.Checked = ba[0];
                ch_State_L2.Checked = ba[1];
                r_RegASUNO.SelectedIndex = ba[7] ? 1 : 0;
                ch_IsSwitchRelInDownBox.Checked = Ch_F1.Visible = Ch_F2.Visible = ba[3];

                if (ba[3])
                {
                    // The payload byte 1 selects which revision is returned. The 4-byte reply is
                    // read as a uint.
                    answer = GetAnswer(CreateNewCom(Commands.GetVersionSoftware, new byte[]{1}));
                    if (AnalAnswer(answer, "Опрос номера ревизии ПО", 4))
                    {
                        uint retv = BitConverter.ToUInt32(answer.Data,0);
                        // Inputs are read only above revision 520. Revisions 521..599 report F1/F2
                        // in bits 2 and 3 and have no F3. From 600 on, F1..F3 are bits 4..6. For
                        // example, revision 550 takes Ch_F1 from bit 2.
                        if (retv > 520)//внешний вход DORROLIA1001_3_GZ
                        {
                            answer = GetAnswer(CreateNewCom(Commands.ReadInSwitchRel));
                            if (AnalAnswer(answer, "Опрос входов SwitchRel", 1))
                            {
                                BitArray ba1 = new BitArray(answer.Data);
                                if (retv < 600)
                                {
                                    Ch_F1.Checked = ba1[2];
                                    Ch_F2.Checked = ba1[3];
                                    Ch_F3.Visible = false;
                                    Ch_F3.Checked = false;
                                }
                                else
                                {
                                    Ch_F1.Checked = ba1[4];
                                    Ch_F2.Checked = ba1[5];
                                    Ch_F3.Checked = ba1[6];
                                    Ch_F3.Visible = true;
                                }
                            }
                        }
                    }
                }

                answer = GetAnswer(CreateNewCom(Commands.ReadTodaySchedule));
                if (AnalAnswer(answer, "Чтение расписания на сегодня", 0))
                {
                    // Each schedule entry is a 16-bit word, so an odd byte count means a truncated
                    // table; the today grid is then left empty.
                    if (answer.Data.Length % 2 != 0)
                    {
                        PrintStatus("Ошибка в длине таблицы расписания", true);
                        IoStream.Close();
                        return;
                    }

                    // Each word's low byte holds the hour in bits 0..4 and the IO1/IO2/Rel flags
                    // in bits 5..7; the high byte is the minute. Words equal to 0xFFFF and entries
                    // with minute ≥ 60 or hour ≥ 24 are skipped. For example, bytes 0x2D,0x1E give
                    // 45 & 31 = 13 h, bit 5 set (IO1 on) and minute 30, i.e. 13:30.
                    for (int i = 0; i < answer.Data.Length; i += 2)
                    {
                        ushort tmps = BitConverter.ToUInt16(answer.Data, i);
                        if (tmps == 65535)
                            continue;
                        entry = BitConverter.GetBytes(tmps);
                        if (entry[1] >= 60 || (entry[0] & 31) >= 24)
                            continue;
                        ba = new BitArray(entry);
                        newRow = Data.DOUTToday.NewRow();
                        newRow["MM"] = entry[1];
                        newRow["HH"] = entry[0] & 31;
                        newRow["OnOff_IO1"] = ba[5];
                        newRow["OnOff_IO2"] = ba[6];
                        newRow["OnOff_Rel"] = ba[7];
                        Data.DOUTToday.Rows.Add(newRow);
                    }
                    // AcceptChanges marks the loaded rows as unchanged, so they count as the
                    // device's state and not as user edits.
                    Data.DOUTToday.AcceptChanges();
                }

                // Tag "1" lets later user changes to r_RegASUNO enable the write button. Disabling
                // the button afterwards cancels any enabling caused by the values set above.
                b_ReadASUNOSate.Tag = "1";
                b_WriteAUNOSate.Enabled = false;
            }
            IoStream.Close();
            PrintStatus("Данные прочитаны");
        }

        /// <summary>
        /// Packs the form into one state byte. Bits 0..2 are the requested line states, bits 4..6
        /// are the Enabled flags that the read set from the control bits, and bit 7 is the mode.
        /// Bit 3 is always written as 0.
        /// </summary>
        private void b_WriteAUNOSate_Click(object sender, EventArgs e)
        {
            if (!OpenCon()) return;
            byte[] state = new byte[1];
            BitArray ba = new BitArray(state);

            ba[0] = ch_State_L1.Checked;
            ba[1] = ch_State_L2.Checked;
            ba[2] = ch_State_L3.Checked;

            ba[4] = ch_State_L1.Enabled;
            ba[5] = ch_State_L2.Enabled;
            ba[6] = ch_State_L3.Enabled;

            ba[7] = r_RegASUNO.SelectedIndex == 1;

            // BitArray holds its own copy of the bits, so without CopyTo the byte sent would stay
            // 0.
            ba.CopyTo(state, 0);

            Bin2 answer = GetAnswer(CreateNewCom(Commands.ReadASUNOState, state));
            if (AnalAnswer(answer, "Запись состояния АСУНО", -1))
                PrintStatus("Данные записаны в устройство");
            IoStream.Close();
        }

        /// <summary>
        /// Resets both read markers on any tab click, so checkbox and radio changes made before a
        /// new read cannot enable the write or change buttons.
        /// </summary>
        private void tc_Main_Click(object sender, EventArgs e)
        {
            b_ReadLinesIOState.Tag = b_ReadASUNOSate.Tag = "0";
        }

        private void r_RegASUNO_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (b_ReadASUNOSate.Tag.ToString() != "0")
                b_WriteAUNOSate.Enabled = true;
        }
        #endregion

        #region Управление линиями IO на устройстве
        private void b_ReadLinesIOState_Click(object sender, EventArgs e)
        {
            if (!OpenCon()) return;
            b_ReadLinesIOState.Tag = "1";

            byte[] tmpb = BitConverter.GetBytes((uint)121);//адрес_РФ
            byte[] tmpb2 = BitConverter.GetBytes((ushort)1);//количество регистров
            byte[] outb = tmpb.Concat(tmpb2).ToArray();
            Bin2 answer = GetAnswer(CreateNewCom(Commands.ReadEEPROM, outb));
            if (AnalAnswer(answer, "Опрос состояния АСУНО", 1))
            {
                BitArray ba = new BitArray(answer.Data);
                // Requests current values with payload {0,0,0,0,1}. Byte 12 of the reply is the
                // flag register used below.
                answer = GetAnswer(CreateNewCom(Commands.ReadCurVal, new byte[]{0,0,0,0,1}));
                if (AnalAnswer(answer, "Чтение регистра флагов", 13))
                {
                    // Flag bits used here: 4 is the InOut direction (set = index 1), 3 means the
                    // relay is installed, and 6, 0, 5 and 1 give the CALIBR, IO3, InOut and Out
                    // states.
                    BitArray ba2 = new BitArray(new byte[]{answer.Data[12]});
                    // Register bits 5, 6 and 7 each lock one group (InOut, CALIBR, relay) and
                    // relabel it as АСУНО-controlled.
                    if (!ba[5])
                    {
                        Gr_InOut.Enabled = true;
                        Gr_InOut.Text = "Линия InOut";
                        rg_LineIO_InOut.SelectedIndex = ba2[4] ? 1 : 0;
                        // Called directly with null sender and args, so that handler must not
                        // dereference them.
                        rg_LineIO_InOut_SelectedIndexChanged(null, null);
                    }
                    else
                    {
                        Gr_InOut.Enabled = false;
                        Gr_InOut.Text = "Линия InOut управляется АСУНО";
                    }
                    if (!ba[6])
                    {
                        Gr_CALIBR.Enabled = true;
                        Gr_CALIBR.Text = "Линия CALIBR";
                    }
                    else
                    {
                        Gr_CALIBR.Enabled = false;
                        Gr_CALIBR.Text = "Линия CALIBR управляется АСУНО";
                    }
                    // The relay group can be enabled only when flag bit 3 reports the relay as
                    // installed; otherwise it is labelled as not installed whatever register bit 7
                    // says.
                    if (ba2[3])
                    {
                        if (!ba[7])
                        {
                            Gr_Rele.Enabled = true;
                            Gr_Rele.Text = "Реле /Линия IO3";
                        }
                        else
                        {
                            Gr_Rele.Enabled = false;
                            Gr_Rele.Text = "Реле /Линия IO3 управляется АСУНО";
                        }
                    }
                    else
                    {
                        Gr_Rele.Enabled = false;
                        Gr_Rele.Text = "Реле /Линия IO3 не установлено";
                    }
                    Gr_Out.Enabled = true;
                    ch_LIO2.Checked = ba2[6];
                    ch_LIO3.Checked = ba2[0];
                    ch_LIO4.Checked = ba2[5];
                    ch_LOut.Checked = ba2[1];

                    PrintStatus("Данные считаны");                  
                }
            }
            IoStream.Close();
            b_Change_IO1.Enabled = b_Change_IO2.Enabled = b_Change_IO3.Enabled = b_Change_IO4.Enabled = b_Change_LOut.Enabled = false;
        }

        /// <summary>
        /// Enables the matching change button only after a read; Tag "0" means no read since the
        /// last tab click.
        /// </summary>
        private void ch_LIO2_CheckedChanged(object sender, EventArgs e)
        {
            if (b_ReadLinesIOState.Tag.ToString() != "0")
                b_Change_IO2.Enabled = true;
        }

        private void ch_LIO3_CheckedChanged(object sender, EventArgs e)
        {
            if (b_ReadLinesIOState.Tag.ToString() != "0")
                b_Change_IO3.Enabled = true;
        }


        private void ch_LIO4_CheckedChanged(object sender, EventArgs e)
        {
            if (b_ReadLinesIOState.Tag.ToString() != "0")
                b_Change_IO4.Enabled = true;
        }

        /// <summary>
        /// Passes only the checkbox state to ReleOn and opens no connection here.
        /// </summary>
        private void b_Change_IO3_Click(object sender, EventArgs e)
        {
            ReleOn(ch_LIO3.Checked);
        }

        /// <summary>
        /// Sends the InOut direction. Index 1 (output) sends {1, level}, with the level taken from
        /// ch_LIO4; input sends the single byte {0}. b_Change_IO4 uses the same command with the
        /// two-byte form.
        /// </summary>
        private void b_Change_IO1_Click(object sender, EventArgs e)
        {
            if (!OpenCon()) return;
            byte[] outb;
            string Prnt;
            if (rg_LineIO_InOut.SelectedIndex == 1)
            {
                outb = new byte[]{1,(ch_LIO4.Checked ? (byte)1 : (byte)0)};
                Prnt = "Направление линии InOut - ВЫВОД";
                if (ch_LIO4.Checked) Prnt += ". Состояние ВКЛЮЧЕНО."; else Prnt += ". Состояние ВЫКЛЮЧЕНО.";
            }
            else
            {
                // A new one-byte array is zero, which requests input direction.
                outb = new byte[1];
                Prnt = "Направление линии InOut - ВВОД";
            }

            Bin2 answer = GetAnswer(CreateNewCom(Commands.ControlInOut, outb));
            if (AnalAnswer(answer, "Управление линией InOut", -1))
                PrintStatus(Prnt);

            b_Change_IO1.Enabled = false;
            IoStream.Close();
        }

        /// <summary>
        /// Sends {1} to switch CALIBR on and {0} to switch it off. The status text is printed only
        /// if AnalAnswer accepts the reply.
        /// </summary>
        private void b_Change_IO2_Click(object sender, EventArgs e)
        {
            if (!OpenCon()) return;
            byte[] outb;
            string Prnt;
            if (ch_LIO2.Checked)
            {
                outb = new byte[]{1};
                Prnt = "Линия CALIBR включена";
            }
            else
            {
                outb = new byte[1];
                Prnt = "Линия CALIBR ВЫключена";
            }

            Bin2 answer = GetAnswer(CreateNewCom(Commands.ControlCALIBR, outb));
            if (AnalAnswer(answer, "Управление линией CALIBR", -1))
                PrintStatus(Prnt);
            IoStream.Close();
        }

        private void b_Change_IO4_Click(object sender, EventArgs e)
        {
            // The direction is checked before OpenCon, so refusing the change opens no connection.
            if (rg_LineIO_InOut.SelectedIndex == 0)
            {
                MessageBox.Show("Управлять состоянием линии InOut можно только при включении ее на ВЫХОД", "Внимание!!!");
                return;
            }
            if (!OpenCon()) return;
            byte[] outb;
            string Prnt;
            if (ch_LIO4.Checked)
            {
                // The first byte 1 keeps the line as output, and the second byte is the level.
                outb = new byte[]{1,1};
                Prnt = "Линия InOut включена";
            }
            else
            {
                outb = new byte[]{1,0};
                Prnt = "Линия InOut ВЫключена";
            }
            Bin2 answer = GetAnswer(CreateNewCom(Commands.ControlInOut, outb));
            if (AnalAnswer(answer, "Управление линией InOut", -1))
                PrintStatus(Prnt);
            IoStream.Close();            
        }
        #endregion            

        /// <summary>
        /// Only copies the checkbox into NeedCrypto; nothing is sent to the device here.
        /// </summary>
        private void ch_Crypto_CheckedChanged(object sender, EventArgs e)
        {
            NeedCrypto = ch_Crypto.Checked;
        }

        #region  Работа с ЭП

        /// <summary>
        /// Bits 0..2 of the one-byte reply set each seal's radio group to index 1 when set and
        /// index 0 when clear.
        /// </summary>
        private void b_ReadStamps_Click(object sender, EventArgs e)
        {
            if (!OpenCon()) return;
            Bin2 answer = GetAnswer(CreateNewCom(Commands.ReadStamps));
            if (AnalAnswer(answer, "Опрос состояния пломб", 1))
            {
                BitArray ba = new BitArray(answer.Data);

                rg_Stamp0.SelectedIndex = ba[0] ? 1 : 0;
                rg_Stamp1.SelectedIndex = ba[1] ? 1 : 0;
                rg_Stamp2.SelectedIndex = ba[2] ? 1 : 0;
            }
            IoStream.Close();
        }

        /// <summary>
        /// Builds an init mask with bit 0 from St0_ini and bit 1 from St1_ini and sends it as a
        /// one-byte payload with the ReadStamps command. The other bits are 0.
        /// </summary>
        private void b_WriteStamps_Click(object sender, EventArgs e)
        {
            if (!OpenCon()) return;
            byte[] tmp = new byte[1];
            BitArray ba = new BitArray(tmp);
            ba[0] = St0_ini.Checked;
            ba[1] = St1_ini.Checked;

            ba.CopyTo(tmp, 0);

            Bin2 answer = GetAnswer(CreateNewCom(Commands.ReadStamps, tmp));
            if (AnalAnswer(answer, "Инициализация электронных пломб", -1))
                PrintStatus("Электронные пломбы инициализированы");
            IoStream.Close();
        }

        private void St0_ini_CheckedChanged(object sender, EventArgs e)
        {
            // The write button is enabled only while at least one init checkbox is checked.
            b_WriteStamps.Enabled = St0_ini.Checked | St1_ini.Checked;
        }
        #endregion              

        #region Универсальное расписание тарифов
        /// <summary>
        /// Sets the label and the allowed range of se_CountRecBP from the period type and c_BPer.
        /// Type 0 counts records per base period (1..12, 1..30, 1..24, 1..60). Other types pick a
        /// change moment (month 1..12, day 1..28, hour 0..23, minute 0..59). If c_BPer is outside
        /// 0..3, the previous limits stay.
        /// </summary>
        private void c_TypeReriod_SelectedIndexChanged(object sender, EventArgs e)
        {
            Lab_reccount_per1.Text = c_TypeReriod.SelectedIndex == 0 ? "Количество записей за базовый период" : "Месяц (день, час, минута) смены отчетного периода";
            se_CountRecBP.Value = 1;
            if (c_TypeReriod.SelectedIndex == 0)
            {
                switch (c_BPer.SelectedIndex)
                {
                    case 0:
                        se_CountRecBP.Properties.MaxValue = 12;
                        se_CountRecBP.Properties.MinValue = 1;
                        break;
                    case 1:
                        se_CountRecBP.Properties.MaxValue = 30;
                        se_CountRecBP.Properties.MinValue = 1;
                        break;
                    case 2:
                        se_CountRecBP.Properties.MaxValue = 24;
                        se_CountRecBP.Properties.MinValue = 1;
                        break;
                    case 3:
                        se_CountRecBP.Properties.MaxValue = 60;
                        se_CountRecBP.Properties.MinValue = 1;
                        break;
                }
            }
            else
            {
                switch (c_BPer.SelectedIndex)
                {
                    case 0:
                        se_CountRecBP.Properties.MaxValue = 12;
                        se_CountRecBP.Properties.MinValue = 1;
                        break;
                    case 1:
                        se_CountRecBP.Properties.MaxValue = 28;
                        se_CountRecBP.Properties.MinValue = 1;
                        break;
                    case 2:
                        se_CountRecBP.Properties.MaxValue = 23;
                        se_CountRecBP.Properties.MinValue = 0;
                        break;
                    case 3:
                        se_CountRecBP.Properties.MaxValue = 59;
                        se_CountRecBP.Properties.MinValue = 0;
                        break;
                }
            }
            // The value is reset to the new minimum, and the retention estimate is recomputed for
            // the new range.
            se_CountRecBP.Value = se_CountRecBP.Properties.MinValue;
            se_CountRecAll_EditValueChanged(sender, e);
        }

        /// <summary>
        /// Estimates how long the archive lasts: total records divided by records per base period
        /// (type 0) or by 1 (other types), then expressed in a larger unit by dividing by 12, 31 or
        /// 24 while the value exceeds that unit.
        /// </summary>
        private void se_CountRecAll_EditValueChanged(object sender, EventArgs e)
        {
            string ssd = "Не определено";
            if (c_BDType.SelectedIndex == 0)
            {
                // A value of 0, which the change-moment type allows for hour and minute, leaves
                // the text as "Не определено".
                if (se_CountRecBP.Value != 0)
                {
                    decimal sd = se_CountRecAll.Value / (c_TypeReriod.SelectedIndex == 0 ? se_CountRecBP.Value : 1);
                    ssd = Math.Round(sd, 2).ToString();
                    switch (c_BPer.SelectedIndex)
                    {
                        case 0:
                            ssd = "~" + Math.Round(sd, 2) + " г.";
                            break;
                        case 1:
                            ssd = "~" + Math.Round(sd, 2) + " мес.";
                            if (sd > 12)
                            {
                                sd = sd / 12;
                                ssd = "~" + Math.Round(sd, 2) + " г.";
                            }
                            break;
                        case 2:
                            ssd = "~" + Math.Round(sd, 2) + " дн.";
                            if (sd > 31)
                            {
                                sd = sd / 31;
                                ssd = "~" + Math.Round(sd, 2) + " мес.";
                                if (sd > 12)
                                {
                                    sd = sd / 12;
                                    ssd = "~" + Math.Round(sd, 2) + " г.";
                                }
                            }
                            break;
                        // Every other c_BPer index starts in hours. For example, 8760 records with
                        // 1 per period gives 8760 h, then 365 days, then 365/31 = 11.77 months,
                        // which is not above 12, so the text is "~11.77 мес.".
                        default:
                            ssd = "~" + Math.Round(sd, 2) + " ч.";
                            if (sd > 24)
                            {
                                sd = sd / 24;
                                ssd = "~" + Math.Round(sd, 2) + " дн.";
                                if (sd > 31)
                                {
                                    sd = sd / 31;
                                    ssd = "~" + Math.Round(sd, 2) + " мес.";
                                    if (sd > 12)
                                    {
                                        sd = sd / 12;
                                        ssd = "~" + Math.Round(sd, 2) + " г.";
                                    }
                                }
                            }
                            break;
                    }
                }
            }
            t_Retro.Text = ssd;
            ReCalcLehRec();
        }


        /// <summary>
        /// Free memory is the ReCalcMemSize result times 1024, minus the bytes already used by the
        /// objects. It becomes the address maximum, and also the value when location index 2
        /// enables the field.
        /// </summary>
        private void r_BDLocation_SelectedIndexChanged(object sender, EventArgs e)
        {
            int memBytes = ReCalcMemSize() * 1024;
            int usedBytes = GetAllBDSize(); 
  
            BD1_Adres.Enabled = r_BDLocation.SelectedIndex == 2;
            int freeBytes = memBytes - usedBytes;
            BD1_Adres.Maximum = freeBytes;
            if (BD1_Adres.Enabled) BD1_Adres.Value = freeBytes;
        }

        /// <summary>
        /// Sums ObjVol over rows with objtype &gt; 0. An empty or non-numeric ObjVol makes
        /// int.Parse throw.
        /// </summary>
        private int GetAllBDSize()
        {
            int iRes = 0;
            DataRow[] sr1 = Data.Obj_In_Mem.Select("objtype > 0");
            foreach (DataRow sr in sr1)
                iRes += int.Parse(sr["ObjVol"].ToString());
            return iRes;

        }

        private void b_SaveSchedule_Click(object sender, EventArgs e)
        {
            SaveFileDialog ConfigFileDialog = new SaveFileDialog();
            try
            {
                string ls;
                DateTime dt11;
                // Base date for the CSV export. IndDay is added as days, so day 1 falls on the
                // next day, and the following year is a leap year, so days 1..366 stay inside it.
                DateTime dt1 = new DateTime(2015, 12, 31);
                ConfigFileDialog.FileName = "Тарифное расписание " + DateTime.Now.ToShortDateString();
                ConfigFileDialog.DefaultExt = ".csv";
                ConfigFileDialog.Filter = "Csv files (.csv)|*.csv";
                if (ConfigFileDialog.ShowDialog() == DialogResult.OK)
                {
                    StreamWriter file = new StreamWriter(ConfigFileDialog.FileName);

                    foreach (DataRow source1 in Data.DOUT.Rows)
                    {
                        dt11 = dt1.AddDays(int.Parse(source1["IndDay"].ToString()));
                        // Each line reads: date;H:MM;IO1;IO2;Rel. The minutes are padded to two
                        // digits and the flags written as 1 or 0, for example "…;7:05;1;0;0".
                        ls = dt11.Date.ToShortDateString() + ";" + source1["HH"] + ":" + source1["MM"].ToString().PadLeft(2, '0') + ";";
                        ls += (bool.Parse(source1["OnOff_IO1"].ToString()) ? "1" : "0") + ";";
                        ls += (bool.Parse(source1["OnOff_IO2"].ToString()) ? "1" : "0") + ";";
                        ls += (bool.Parse(source1["OnOff_Rel"].ToString()) ? "1" : "0");
                        file.WriteLine(ls);
                    }

                    file.Close();
                    PrintStatus("Экспорт тарифного расписания в файл " + Path.GetFileName(ConfigFileDialog.FileName) + " успешно завершен.");
                }
                else
                {
                    PrintStatus("Экспорт тарифного расписания в файл - отмена");
                }
            }
            catch
            {
                PrintStatus("Экспорт тарифного расписания в файл - ошибка!!!", true);
            }
        }

        private void b_LoadScheduleFromDevice_Click(object sender, EventArgs e)
        {
            m_1DaySch.ShowDropDown(); //Для наполнения списка смен графика
            if (MessageBox.Show("Чтение расписания из устройства заменит текущие данные. Продолжить?", "Внимание!!!",
                           MessageBoxButtons.YesNo, MessageBoxIcon.Warning) != DialogResult.Yes) return;

            // Reads the device schedule in pages. First comes a one-day header request giving the
            // type and switch count, then repeated requests of cou days starting at day ord, until
            // every day of the type has been read into DOUT.
            if (!OpenCon()) return;
            DataRow newRow;
            ushort tmpui;
            BitArray ba;            
            byte[] tmpImp;
            UInt16 ord = 0;
            UInt16 cou = 1; //Сначало читаем заголовок - ord=0,cou=1
            // The request payload is a 2-byte start day ord followed by a 2-byte day count cou.
            byte[] outb = BitConverter.GetBytes(ord);
            outb = outb.Concat(BitConverter.GetBytes(cou)).ToArray();
            Bin2 inp = GetAnswer(CreateNewCom(Commands.ReadWriteSchedule, outb));
            if (AnalAnswer(inp, "Чтение расписания"))
            {
                // Есть ответ, получили заголовочную информацию:
                // первые 2 бита - тип расписания,
                // остальные - количество смен в периоде
                string s = Byte2Bin(inp.Data[0]);
                byte schedType = Bin2Byte(s.Substring(0,2));
                byte switchCount = Bin2Byte(s.Substring(2));
                Count_switch.Value = switchCount;
                c_Type_Schedule.SelectedIndex = schedType;
                int iCount = 0;
                // Schedule type gives the number of days: 0 → 1, 1 → 8, 2 → 31, 3 → 366. The two
                // header bits cannot give any other type.
                switch (schedType)
                {
                    case 0: iCount = 1;
                        break;
                    case 1: iCount = 8;
                        break;
                    case 2: iCount = 31;
                        break;
                    case 3: iCount = 366;
                        break;
                }
                // определяем, сколько пакетов данных понадобится на передачу
                int iDataCount = iCount * switchCount * 2;
                int iPackCount = iDataCount / BufferSize + 1;

                cou = (ushort)(iCount / iPackCount);
                Data.DOUT.Clear(); // очистка таблицы в программе
                int iDayPos = 0;
                do
                {
                    outb = BitConverter.GetBytes(ord).Concat(BitConverter.GetBytes(cou)).ToArray();

                    inp = GetAnswer(CreateNewCom(Commands.ReadWriteSchedule, outb));

                    if (AnalAnswer(inp, "Чтение расписания"))
                    {
                        // A valid reply is one header byte plus whole 2-byte words, so its length
                        // must be odd; an even length stops the read.
                        if (inp.Data.Length%2 == 0)
                        {
                            MessageBox.Show("Устройство вернуло ответ с ошибкой по размеру", "Ошибка");
                            IoStream.Close();
                            return;                            
                        }

                        //Смещение на следующий день
                        iDayPos = ord;
                        int iPos = 1; // байт 0 - заголовок, поэтому читаем с 1
                        
                        for (int i = 0; i < cou; i++)
                        {
                            //Читаем switchCount регистров
                            for (int j = 1; j < switchCount + 1; j++)
                            {
                                tmpui = BitConverter.ToUInt16(inp.Data, iPos); //Записываем в переменную -байты с позиции iPos
                                if (tmpui == 65535) //Пустая запись
                                {
                                    iPos += 2; //Увеличиваем позицию для чтения 
                                    continue; //Переходим к следующему циклу
                                }
                                tmpImp = BitConverter.GetBytes(tmpui); //Преобразуем в массив байт
                                ba = new BitArray(tmpImp); //и в массив битов
                                //Для того, чтобы записать в таблицу Data,
                                newRow = Data.DOUT.NewRow();
                                //Определяем
                                newRow["IndDay"] = (iDayPos + 1); //Номер дня (смены)
                                newRow["MM"] = tmpImp[1];  //минуты
                                newRow["HH"] = tmpImp[0] & 31; //Часы: 5 младших бит
                                newRow["OnOff_IO1"] = ba[5];
                                newRow["OnOff_IO2"] = ba[6];
                                newRow["OnOff_Rel"] = ba[7];
                                Data.DOUT.Rows.Add(newRow); //добавялем строку в таблицу
                                Data.DOUT.AcceptChanges(); //Подтверждаем
                                iPos += 2; //Увеличиваем позицию для чтения 
                            }
                            iDayPos++;
                        }
                    }
                    else { IoStream.Close(); return; }
                    // Continuing the example, the pages start at day 0, 10, 20 and then 30. At ord
                    // 30, 30+10 exceeds 31, so the last request asks for 1 day and the loop ends
                    // at ord 31.
                    ord += cou;
                    if (iCount < ord + cou) cou = (ushort)(iCount - ord);
                } while (iCount - ord > 0);
            }
            else { IoStream.Close(); return; }
            IoStream.Close();
            PrintStatus("Чтение расписания - успешно");
        }

        private void b_SaveSchedule2Device_Click(object sender, EventArgs e)
        {
            if (MessageBox.Show("Записать расписание в устройство?", "Внимание!!!",
                MessageBoxButtons.YesNo, MessageBoxIcon.Warning) != DialogResult.Yes) return;
            if (!OpenCon()) return;

            // Compil_B builds the schedule bytes. A 2-byte result with a non-zero switch count
            // ends the write.
            byte[] bytes2 = Compil_B();
            if (bytes2.Length == 2 && Count_switch.Value != 0) { IoStream.Close(); return; }

            // The first byte is kept as the header sent with every page. The Resize/Reverse pair
            // then removes the last byte and then the first, e.g. [H,a,b,c,T] becomes [a,b,c].
            byte bImp = bytes2[0];
            Array.Resize(ref bytes2, bytes2.Length - 1);
            Array.Reverse(bytes2);
            Array.Resize(ref bytes2, bytes2.Length - 1);
            Array.Reverse(bytes2);

            int iCount = (int)Count_switch.Value;
            int iBp = c_Type_Schedule.SelectedIndex;
            int iCount2 = 0;
            // The day count follows the type as when reading, except type 1, which takes its day
            // count from e_maxtypeday.
            switch (iBp)
            {
                case 0: iCount2 = 1;
                    break;
                case 1: iCount2 = (int)e_maxtypeday.Value;
                    break;
                case 2: iCount2 = 31;
                    break;
                case 3: iCount2 = 366;
                    break;
            }

            // определяем, сколько пакетов данных понадобится на передачу
            int iPackCount = bytes2.Length / BufferSize + 1;

            // Days per page are total days divided by the packet count. Each page sends the header
            // byte, the start day, the day count, and then days × switches × 2 bytes of body.
            UInt16 iJind = (ushort)(iCount2 / iPackCount);
            UInt16 iJind2 = 0;
            int iOffset = 0;

            do
            {
                byte[] outb = (new[] { bImp }).Concat(((BitConverter.GetBytes(iJind2)).Concat(BitConverter.GetBytes(iJind)).ToArray())).ToArray();
                int len1 = (iJind * 2) * iCount;
                var bytes3 = new byte[len1];
                // Array.Copy throws if bytes2 holds fewer bytes than days × switches × 2, so
                // Compil_B's body must match Count_switch and the schedule type.
                Array.Copy(bytes2, iOffset, bytes3, 0, bytes3.Length);
                outb = outb.Concat(bytes3).ToArray();

                Bin2 inp = GetAnswer(CreateNewCom(Commands.ReadWriteSchedule, outb));
                if (!AnalAnswer(inp, "Запись расписания", -1))
                {
                    IoStream.Close();
                    return;
                }
                iOffset += len1;
                iJind2 += iJind;
                // As when reading, the last page is cut down to the days still left, so the start
                // day ends exactly at iCount2.
                if (iJind2 + iJind > iCount2) iJind = (UInt16)(iCount2 - iJind2);
            } while (iJind2 < iCount2);

            PrintStatus("Запись расписания - успешно");

            // After a full write the configuration is copied to the backup area; a non-zero code
            // or no answer only skips the status message.
            Bin2 inp2 = GetAnswer(CreateNewCom(Commands.CloneReserv));
            if (inp2 != null && inp2.Code == 0)
                PrintStatus("Конфигурация скопирована в резервную область памяти");
            IoStream.Close();
            // Blocks the UI thread for three seconds after the stream is closed.
            Thread.Sleep(3000);
        }


        #endregion

        #region Выдача архидных записей по шаблону

        /// <summary>
        /// The mode and mask groups follow ch_EnableDistrib. The frames panel stays enabled while
        /// either distribution or ch_EnableIniCom is checked.
        /// </summary>
        private void ch_EnableDistrib_CheckedChanged(object sender, EventArgs e)
        {
            g_DistMode.Enabled = g_BJMask.Enabled = ch_EnableDistrib.Checked;
            pan_Frames.Enabled = ch_EnableDistrib.Checked || ch_EnableIniCom.Checked;
        }
        #endregion

        /// <summary>
        /// Any timeout change shows the save button; nothing here hides it again.
        /// </summary>
        private void Fr_TimeOut_ValueChanged(object sender, EventArgs e)
        {
            b_SaveFrame.Visible = true;
        }
    }
}
