/*
 * Windows Forms handlers that send commands to a connected device and show the results in the
 * form. A typical handler opens the connection with OpenCon, builds a command and payload with
 * CreateNewCom, sends it through GetAnswer, and passes the answer to AnalAnswer, which reports any
 * failure in the status line. The handler then closes IoStream. Answers are decoded into controls
 * and into the "CurVal" table of Data, and the temporary network address is stored across calls in
 * se_DefAdr and oldNetAdr. A CSV import replaces the Data.DOUT switching schedule.
 */
using Argo;
using Argo.Protocols;
using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Windows.Forms;

namespace LanvoBex
{
    public partial class FMain : Form
    {
        /// <summary>
        /// Sends calibration sub-command 5 as 41 bytes: the sub-command byte, eight 2-byte values,
        /// then six 4-byte values. Each value is in BitConverter's machine byte order, which is
        /// little-endian on usual Windows hardware. The explicit decimal casts drop any fraction,
        /// and a value outside the ushort or uint range throws OverflowException before anything is
        /// sent.
        /// </summary>
        private void b_WritePro_Click(object sender, EventArgs e)
        {
            if (!OpenCon())
                return;

            byte[] arr = new byte[] { 5 };
            arr = arr.Concat(BitConverter.GetBytes((ushort)CalibValue1.Value)).ToArray();
            arr = arr.Concat(BitConverter.GetBytes((ushort)CalibValue2.Value)).ToArray();
            arr = arr.Concat(BitConverter.GetBytes((ushort)CalibValue3.Value)).ToArray();
            arr = arr.Concat(BitConverter.GetBytes((ushort)CalibValue4.Value)).ToArray();
            arr = arr.Concat(BitConverter.GetBytes((ushort)CalibValue5.Value)).ToArray();
            arr = arr.Concat(BitConverter.GetBytes((ushort)CalibValue6.Value)).ToArray();
            arr = arr.Concat(BitConverter.GetBytes((ushort)CalibValue7.Value)).ToArray();
            arr = arr.Concat(BitConverter.GetBytes((ushort)CalibValue8.Value)).ToArray();
            arr = arr.Concat(BitConverter.GetBytes((uint)CalibValue9.Value)).ToArray();
            arr = arr.Concat(BitConverter.GetBytes((uint)CalibValue10.Value)).ToArray();
            arr = arr.Concat(BitConverter.GetBytes((uint)CalibValue11.Value)).ToArray();
            arr = arr.Concat(BitConverter.GetBytes((uint)CalibValue12.Value)).ToArray();
            arr = arr.Concat(BitConverter.GetBytes((uint)CalibValue13.Value)).ToArray();
            arr = arr.Concat(BitConverter.GetBytes((uint)CalibValue14.Value)).ToArray();
            Bin2 res = GetAnswer(CreateNewCom(Commands.CalibrInOut, arr), true);

            // A length of -1 makes AnalAnswer check only the answer code, so an empty data part
            // still counts as success.
            if (AnalAnswer(res, "Запись программных калибровок", -1))
                PrintStatus("Программные калибровки записаны", false);

            // The stream is closed whatever the answer was; when OpenCon fails, the early return
            // above skips this.
            IoStream.Close();
        }

        /// <summary>
        /// Reads five unsigned 32-bit values and six signed values. Convert2Int32 sign-extends the
        /// signed values from 2 or 3 bytes inside 4-byte slots. The last slot ends exactly at the
        /// answer length in both layouts: 40 + 4 = 44 and 44 + 4 = 48.
        /// </summary>
        private void b_ReadRaw_Click(object sender, EventArgs e)
        {
            Bin2 res = GetAnswer(CreateNewCom(Commands.ReadRawCurVal), true);

            // A 44-byte answer lacks the second 4-byte field of the 48-byte layout, so every
            // offset after the first field shifts down by m = 4. The field at offset 4 of the long
            // form is never read. A missing answer goes on to AnalAnswer, which reports it.
            if (res == null || res.Len == 44 || res.Len == 48)
            {
                int m = 0;
                if (res != null && res.Len == 44)
                    m = 4;

                if (AnalAnswer(res, "Чтение <сырых> показаний", -1))
                {
                    cR1.Value = BitConverter.ToUInt32(res.Data, 0);
                    cR2.Value = BitConverter.ToUInt32(res.Data, 8 - m);
                    cR3.Value = BitConverter.ToUInt32(res.Data, 12 - m);
                    cR4.Value = BitConverter.ToUInt32(res.Data, 16 - m);
                    cR5.Value = BitConverter.ToUInt32(res.Data, 20 - m);
                    // The upper bytes of each 4-byte slot above the 2 or 3 bytes named here are
                    // ignored.
                    cR6.Value = (decimal)Convert2Int32(res.Data, 24 - m, 2);
                    cR7.Value = (decimal)Convert2Int32(res.Data, 28 - m, 3);
                    cR8.Value = (decimal)Convert2Int32(res.Data, 32 - m, 3);
                    cR9.Value = (decimal)Convert2Int32(res.Data, 36 - m, 3);
                    cR10.Value = (decimal)Convert2Int32(res.Data, 40 - m, 3);
                    cR11.Value = (decimal)Convert2Int32(res.Data, 44 - m, 3);
                    PrintStatus("Показания прочитаны", false);
                }
            }
            else
                PrintStatus("Длина ответа не совпадает с ожидаемой", true);
        }

        /// <summary>
        /// Copies the 4 bytes at off, keeps only the lowest razr of them, and fills the rest with
        /// the sign of the top kept byte, giving a signed 32-bit value on a little-endian machine.
        /// off + 4 must lie inside sours or Array.Copy throws. razr must be 1 to 4; with 0 the
        /// index d[-1] throws.
        /// </summary>
        private int Convert2Int32(byte[] sours, int off, int razr)
        {
            byte[] d = new byte[4];
            Array.Copy(sours, off, d, 0, 4);

            byte[] newd;
            // The sign test uses the top kept byte. For example, razr 3 with bytes 00 00 80 gives
            // d[2] = 0x80 > 127, so newd becomes 00 00 80 FF, which is -8388608. With 00 00 7F the
            // fill is zero and the result is 8323072.
            if (d[razr - 1] > 127)
                newd = new byte[] { 255, 255, 255, 255 };
            else
                newd = new byte[4];

            for (int i = 0; i < razr; i++)
                newd[i] = d[i];

            return BitConverter.ToInt32(newd, 0);
        }

        private void b_ReleOn_Click(object sender, EventArgs e)
        {
            ReleOn(true);
        }

        private void b_ReleOff_Click(object sender, EventArgs e)
        {
            ReleOn(false);
        }

        /// <summary>
        /// Sends RelayOn with a single payload byte: 1 to switch on and 0 to switch off. With no
        /// argument the relay is switched on.
        /// </summary>
        private void ReleOn(bool On = true)
        {
            if (!OpenCon())
                return;

            byte[] dat;
            String mes;

            if (On)
            {
                dat = new byte[] { 1 };
                mes = "Включение реле";
            }
            else
            {
                // A fresh byte array is zero-filled, so this payload is the single byte 0.
                dat = new byte[1];
                mes = "Отключение реле";
            }

            Bin2 res = GetAnswer(CreateNewCom(Commands.RelayOn, dat), true);

            if (AnalAnswer(res, mes, -1))
            {
                if (On)
                    PrintStatus("Реле включено", false);
                else
                    PrintStatus("Реле выключено", false);
            }

            IoStream.Close();
        }

        /// <summary>
        /// Both the selection check and the confirmation come before OpenCon, so cancelling at
        /// either point never touches the connection.
        /// </summary>
        private void b_ClearBD_Click(object sender, EventArgs e)
        {
            if (list_objects.SelectedItem == null)
            {
                MessageBox.Show("Не выбран объект", "Форматирование объекта");
                return;
            }

            if (MessageBox.Show("Вы хотите очистить текущую базу. Все данные в ней будут потеряны! Продолжить?", "Внимание!!!", MessageBoxButtons.YesNo, MessageBoxIcon.Warning) != DialogResult.Yes)
            {
                return;
            }

            if (!OpenCon())
                return;

            string str = list_objects.SelectedItem.ToString();
            // The object number is parsed from the text after '№' and sent 0-based, so "№1"
            // becomes 0. The value must be 1 to 256, or byte arithmetic fails or wraps.
            byte NumObj = (byte)(byte.Parse(str.Substring(str.IndexOf('№') + 1)) - 1);

            // The first payload byte is rg_ReadSelector's index. Under the default unchecked cast,
            // an index of -1 would go out as 255.
            byte[] dat = new byte[] { (byte)rg_ReadSelector.SelectedIndex, NumObj };
            // The answer is discarded without AnalAnswer, so the status line below reports only
            // that the command was sent.
            GetAnswer(CreateNewCom(Commands.RunDBClear, dat), true);

            PrintStatus("Команда форматирования базы отправлена в устройство", false);

            IoStream.Close();

        }

        /// <summary>
        /// Changes only the caption and tooltip of the set-time button to match the checkbox.
        /// </summary>
        private void ch_SysDT_CheckedChanged(object sender, EventArgs e)
        {
            if (ch_SysDT.Checked)
            {
                b_SetDateTime.Text = "Установить системное время";
                b_SetDateTime.ToolTip = "Установить дату и время компьютера в устройство";
            }
            else
            {
                b_SetDateTime.Text = "Установить время";
                b_SetDateTime.ToolTip = "Установить указанные дату и время в устройство";
            }
        }

        /// <summary>
        /// Toggles temporary addressing. A first call gives the device with the entered serial
        /// number address 253 and switches the form to 253. The next call, made while the address
        /// is 253, sends the cancel and restores the saved address.
        /// </summary>
        private void m_DoubleAdress_Click(object sender, EventArgs e)
        {
            F_DoubleAdres F = new F_DoubleAdres((uint)se_DefAdr.Value);
            F.ShowDialog();

            if (F.DialogResult == DialogResult.OK)
            {
                // Without a stream, a new stream and a new SmartOn instance are created; otherwise
                // the existing Smart object is reused, including its address.
                if (IoStream == null)
                {
                    CreateIOS();
                    Smart = new Argo.Devices.SmartOn.SmartOn();
                }

                byte[] dat;
                // The mode is taken from the address field alone, so a field manually set to 253
                // also leads to the cancel branch.
                if ((uint)se_DefAdr.Value != 253)
                {
                    // The request goes to address 255 with payload 253, 50 and then the 4-byte
                    // serial number, so the payload is 6 bytes.
                    Smart.NetAdress = 255;
                    dat = new byte[] { 253, 50 };
                    dat = dat.Concat(BitConverter.GetBytes((uint)F.SN.Value)).ToArray();
                    // The previous address is saved before the field is overwritten, so the cancel
                    // branch can restore it. The cast to byte throws if the field holds more than
                    // 255.
                    oldNetAdr = (byte)se_DefAdr.Value;
                    se_DefAdr.Value = 253;
                    PrintStatus("Устройству с серийным номером " + ((uint)F.SN.Value).ToString() + " будет приcвоен ВРЕМЕННЫЙ сетевой адрес 253(0xFD)", false);
                }
                else
                {
                    Smart.NetAdress = 253;
                    dat = new byte[] { };
                    // The address field is restored and oldNetAdr is cleared before the answer
                    // arrives, so they stay changed even if the cancel fails.
                    se_DefAdr.Value = oldNetAdr;
                    oldNetAdr = 0;
                    PrintStatus("В устройство отправлена команда отмены временной адресации", false);
                }
                // The cancel answer comes from the primary address, not from 253, so an answer
                // from another address is accepted.
                Bin2 res = Smart.Query_Execution(IoStream, CreateNewCom(Commands.SetNetAdr, dat), true, true) as Bin2;
                if (AnalAnswer(res, "Вторичная адресация", -1))
                    PrintStatus("Операция с вторичной адресацией выполнена", false);
                else
                    PrintStatus("Операция с вторичной адресацией НЕ выполнена", false);
                IoStream.Close();

            }
        }

        /// <summary>
        /// An address field still at 253 is taken to mean that temporary addressing is active.
        /// Answering No keeps the form open.
        /// </summary>
        private void FMain_FormClosing(object sender, FormClosingEventArgs e)
        {
            if (se_DefAdr.Value == 253)
                if (MessageBox.Show("Счетчик переведен в режим временной переадресации. Все равно выйти из программы?", "Внимание!", MessageBoxButtons.YesNo, MessageBoxIcon.Warning) == DialogResult.No)
                    e.Cancel = true;


        }

        /// <summary>
        /// Requests only the values checked in CL_CV. The value for item i is put in bit i % 8 of
        /// request byte i / 8. The answer returns a bitmask in the same order, followed by the
        /// chosen values packed one after another. With current set, the ReadCurVal command is
        /// sent; otherwise ReadFixCurVal is sent.
        /// </summary>
        private void ReadCurVal(bool current = true)
        {
            int checkedCount = 0;
            char[] arr = new char[CL_CV.Items.Count];
            for (int i = 0; i < arr.Length; i++)
            {
                if (CL_CV.Items[i].CheckState == CheckState.Checked)
                {
                    arr[i] = '1';
                    checkedCount++;
                }
                else
                    arr[i] = '0';
            }

            if (checkedCount == 0)
            {
                MessageBox.Show("Не выбраны параметры для чтения", "Чтение текущих значений");
                return;
            }

            Commands com;
            if (current)
                com = Commands.ReadCurVal;
            else
                com = Commands.ReadFixCurVal;

            // This rounds up to whole bytes: 10 items give 10 / 8 = 1 with remainder 2, so 2 bytes
            // are sent.
            int l = arr.Length / 8;
            if (arr.Length % 8 != 0)
                l++;

            byte[] bit = new byte[l];
            for (int i = 0; i < l; i++)
            {
                char[] c = new char[] { '0', '0', '0', '0', '0', '0', '0', '0' };
                for (int j = 0; j < 8; j++)
                {
                    if (i * 8 + j < arr.Length)
                    {
                        c[j] = arr[i * 8 + j];
                    }
                }
                // After reversal, item 8i+j sits at string position 7-j. For example, with 10
                // items and items 0 and 9 checked, the strings "00000001" and "00000010" go to
                // Bin2Byte.
                Array.Reverse(c);
                bit[i] = Bin2Byte(new string(c));
            }

            Bin2 res = GetAnswer(CreateNewCom(com, bit), true);
            // Here the default length 0 makes AnalAnswer reject an answer with an empty data part.
            if (AnalAnswer(res, "Опрос устройства"))
            {
                // These 6 bytes are passed to Get_FullDateTime as received.
                byte[] S_t = new byte[6];
                Array.Copy(res.Data, S_t, 6);

                // The table is emptied first, so the rows of the last read replace, not extend,
                // earlier ones. The timestamp row always comes first.
                Data.Tables["CurVal"].Clear();
                DataRow dr = Data.Tables["CurVal"].NewRow();
                dr["Name"] = "Дата/время показаний";
                dr["Val"] = Utils.Get_FullDateTime(S_t).ToString();
                Data.Tables["CurVal"].Rows.Add(dr);
                Data.Tables["CurVal"].AcceptChanges();

                // Byte 6 gives the mask length chosen by the device, not by the request. The mask
                // follows at byte 7, and the values start right after it, at 7 + n. Data shorter
                // than 7 + n makes Array.Copy throw.
                byte n = res.Data[6];
                byte[] val = new byte[n];
                Array.Copy(res.Data, 7, val, 0, n);

                char[] vid;
                char[] val_11 = new char[] { };
                // Each mask byte is expanded and reversed the same way the request was built, so
                // character k of val_11 is bit k % 8 of mask byte k / 8.
                for (int i = 0; i < val.Length; i++)
                {
                    vid = Byte2Bin(val[i]).ToCharArray();
                    Array.Reverse(vid);
                    val_11 = val_11.Concat(vid).ToArray();
                }

                int T;
                string unit;
                double K;
                int off = 7 + n;
                for (int i = 0; i < val_11.Length; i++)
                {
                    // Set bits at or past the item count are skipped without moving off.
                    if (val_11[i] == '1' && i < CL_CV.Items.Count)
                    {
                        // The map entry for item i gives the value's byte width, its scale factor
                        // and its unit. The widths must match what the device sent, or every later
                        // offset shifts.
                        T = SmartMap.CurValues[i].Len;
                        K = SmartMap.CurValues[i].K;
                        // Items 22 and 23 get a doubled scale factor when ManufVariant is 1.
                        if (i == 22 || i == 23)
                            if (ManufVariant == 1)
                                K *= 2;
                        unit = SmartMap.CurValues[i].EI;
                        // Item 32 is shown as the bit string of its first byte with no unit, but
                        // off still advances by its full map length.
                        if (i != 32)
                        {
                            dr = Data.Tables["CurVal"].NewRow();
                            dr["Name"] = CL_CV.Items[i];
                            switch (T)
                            {
                                // One-byte values are shown raw, without the scale factor.
                                case 1:
                                    dr["Val"] = res.Data[off].ToString();
                                    break;
                                case 2:
                                    // Items 25, 26 and 28 are read as signed 16-bit values; all
                                    // other 2-byte items are read as unsigned. For example, FF FF
                                    // gives -1 × K or 65535 × K.
                                    if (i == 25 || i == 26 || i == 28)
                                        dr["Val"] = (BitConverter.ToInt16(res.Data, off) * K).ToString();
                                    else
                                        dr["Val"] = (BitConverter.ToUInt16(res.Data, off) * K).ToString();
                                    break;
                                case 4:
                                    if (i != 0)
                                        dr["Val"] = (BitConverter.ToUInt32(res.Data, off) * K).ToString();
                                    else
                                    {
                                        // Item 0 is shown as 8 hex digits grouped in pairs.
                                        // Inserting spaces from the right keeps the earlier insert
                                        // positions valid: 0x1234ABCD becomes "1234ABCD", then
                                        // "1234AB CD", "1234 AB CD" and "12 34 AB CD".
                                        string Val = BitConverter.ToUInt32(res.Data, off).ToString("X8");
                                        for (int j = 0; j < 3; j++)
                                            Val = Val.Insert(6 - j * 2, " ");
                                        dr["Val"] = Val;
                                    }
                                    break;
                                // An unknown width is shown as a text placeholder, but off still
                                // advances by that width, so later values stay aligned.
                                default:
                                    dr["Val"] = "не определено";
                                    break;
                            }
                            dr["EI"] = unit;
                            Data.Tables["CurVal"].Rows.Add(dr);
                        }
                        else
                        {
                            dr = Data.Tables["CurVal"].NewRow();
                            dr["Name"] = CL_CV.Items[i];
                            string Val = Byte2Bin(res.Data[off]);
                            dr["Val"] = Val;
                            Data.Tables["CurVal"].Rows.Add(dr);
                        }
                        off += SmartMap.CurValues[i].Len;
                    }
                }

                Data.Tables["CurVal"].AcceptChanges();
                PrintStatus("Показания прочитаны", false);
            }
        }

        private void ch_Period_CheckedChanged(object sender, EventArgs e)
        {
            // Periodic mode disables both fixed-value buttons; clearing the check enables them
            // again.
            b_FixCurVal.Enabled = b_ReadFix.Enabled = !ch_Period.Checked;
        }

        private void Page_CurrentValues_Leave(object sender, EventArgs e)
        {
            b_ReadCurVal.Text = "Прочитать";
            b_ReadCurVal.Tag = "0";
        }

        /// <summary>
        /// Expects exactly 6 data bytes: two 16-bit values in hundredths, then two flag bytes.
        /// </summary>
        private void ReadCurPKE()
        {
            Bin2 res = GetAnswer(CreateNewCom(Commands.ReadPKECurVal), true);
            if (AnalAnswer(res, "Чтение показаний", 6))
            {
                // The raw value is scaled by 0.01, so 5000 is shown as 50.00.
                s_PKE1.Value = (decimal)(BitConverter.ToUInt16(res.Data, 0) * 0.01);
                s_PKE2.Value = (decimal)(BitConverter.ToUInt16(res.Data, 2) * 0.01);

                // Each flag byte is turned into a bit string and reversed, the same way ReadCurVal
                // decodes its mask. Flags 1 to 8 come from byte 4.
                char[] arr = Byte2Bin(res.Data[4]).ToCharArray();
                char[] arr_i = Byte2Bin(res.Data[5]).ToCharArray();

                Array.Reverse(arr);
                Array.Reverse(arr_i);

                ch_PKE1.Checked = arr[0] == '1';
                ch_PKE2.Checked = arr[1] == '1';
                ch_PKE3.Checked = arr[2] == '1';
                ch_PKE4.Checked = arr[3] == '1';
                ch_PKE5.Checked = arr[4] == '1';
                ch_PKE6.Checked = arr[5] == '1';
                ch_PKE7.Checked = arr[6] == '1';
                ch_PKE8.Checked = arr[7] == '1';
                // Flag 9 takes the last character after reversal, which is the first character
                // that Byte2Bin returned for byte 5.
                ch_PKE9.Checked = arr_i[7] == '1';

                PrintStatus("Показания прочитаны", false);
            }
        }

        private void VarIsp_SelectedIndexChanged(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// Builds the variant byte as a binary string: "0000", then the VarIsp index, the
        /// transformer flag, the reactive index and the active index. The string is 8 characters
        /// only when each index is 0 or 1. For example, indices 1, 0, 1 with the flag checked give
        /// "00001101".
        /// </summary>
        private void b_WriteVarIsp_Click(object sender, EventArgs e)
        {
            if (!OpenCon())
                return;
            string buf = "0000" + VarIsp.SelectedIndex.ToString();
            if (VarIsp_Trans.Checked)
                buf += "1";
            else
                buf += "0";
            buf += VarIsp_React.SelectedIndex.ToString() + VarIsp_Act.SelectedIndex.ToString();

            byte data = Bin2Byte(buf);

            // This is the same CalibrInOut command used for calibrations; the first payload byte
            // selects what is written, 6 here and 5 there.
            byte[] arr = new byte[] { 6, data };

            Bin2 res = GetAnswer(CreateNewCom(Commands.CalibrInOut, arr), true);

            if (AnalAnswer(res, "Запись варианта исполнения", -1))
                PrintStatus("Данные записаны", false);

            IoStream.Close();
        }

        /// <summary>
        /// Returns true only when an answer exists, its code passes, and its data length fits len.
        /// Every failure is printed as an error that starts with OperName.
        /// </summary>
        public bool AnalAnswer(Bin2 answer, string OperName, int len = 0, bool check_code = true)
        {
            if (answer == null)
            {
                PrintStatus(OperName + ". Нет ответа от устройства", true);
                return false;
            }

            // With check_code set, only code 0 passes. Codes 1 to 10 have their own messages, and
            // every other code gets a generic one.
            if (check_code)
            {
                switch (answer.Code)
                {
                    case 0:
                        break;
                    case 1:
                        PrintStatus(OperName + ". Неизвестная команда", true);
                        return false;
                    case 2:
                        PrintStatus(OperName + ". Некорректные данные", true);
                        return false;
                    case 3:
                        PrintStatus(OperName + ". Команда не может быть выполнена при данных условиях", true);
                        return false;
                    case 4:
                        PrintStatus(OperName + ". Данные отсутствуют", true);
                        return false;
                    case 5:
                        PrintStatus(OperName + ". Команда не может быть выполнена в данный момент времени", true);
                        return false;
                    case 6:
                        PrintStatus(OperName + ". Команда не может быть выполнена из-за неисправности устройства", true);
                        return false;
                    case 7:
                        PrintStatus(OperName + ". Неверный формат команды", true);
                        return false;
                    case 8:
                        PrintStatus(OperName + ". Недостаточный уровень доступа", true);
                        return false;
                    case 9:
                        PrintStatus(OperName + ". Запрошенный функционал не поддерживается", true);
                        return false;
                    case 10:
                        PrintStatus(OperName + ". Ошибка с резервной конфигурацией", true);
                        return false;
                    default:
                        PrintStatus(OperName + ". Неопознанная ошибка", true);
                        return false;
                }
            }

            // len selects the length rule: a positive value requires exactly that many data bytes,
            // 0 requires at least one, and a negative value skips both checks. Both checks read
            // answer.Data, so it must be non-null unless len is negative.
            if (len > 0)
            {
                if (answer.Data.Length != len)
                {
                    PrintStatus(OperName + ". Длина ответа не совпадает с ожидаемой", true);
                    return false;
                }
            }

            if (len == 0)
            {
                if (answer.Data.Length == 0)
                {
                    PrintStatus(OperName + ". Пришел ответ нулевой длины", true);
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// The restart answer is not checked; the status line only says that the command was sent.
        /// </summary>
        private void b_Restar_Click(object sender, EventArgs e)
        {
            if (MessageBox.Show("Перезагрузить устройство? После перезагруки произойдет отключение от устройства, поэтому потребуется переподключение.", "Внимание!!!", MessageBoxButtons.YesNo, MessageBoxIcon.Warning) != DialogResult.Yes)
            {
                return;
            }

            if (!OpenCon())
                return;

            GetAnswer(CreateNewCom(Commands.RestartDevice), true);

            PrintStatus("Команда на перезагрузку отправлена в устройство", false);

            // Called with a sender other than b_Connect, b_Connect_Click drops the connection; the
            // user reconnects after the restart.
            b_Connect_Click(sender, e);

            IoStream.Close();
        }

        private void b_ReReadConfig_Click(object sender, EventArgs e)
        {
            if (MessageBox.Show("Перечитать конфигурацию?", "Внимание!!!", MessageBoxButtons.YesNo, MessageBoxIcon.Warning) != DialogResult.Yes)
            {
                return;
            }

            if (!OpenCon())
                return;

            Bin2 res = GetAnswer(CreateNewCom(Commands.ReReadConfig), true);

            // The answer code must be 0, but any data length is accepted.
            if (AnalAnswer(res, "Перечитывание конфигурации", -1))
                PrintStatus("Конфигурация перечитана", false);
            IoStream.Close();
        }

        /// <summary>
        /// With DMethods set, levels 0 and 1 fill in fixed default passwords, and level 2 clears
        /// the password and turns encryption off. Other indices leave the password as it is.
        /// Without DMethods the password is always cleared. Control access is updated in every
        /// case.
        /// </summary>
        private void TAcc_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (DMethods != null)
                switch (TAcc.SelectedIndex)
                {
                    case 0:
                        Pass.Text = "01010101";
                        break;
                    case 1:
                        Pass.Text = "02020202";
                        break;
                    case 2:
                        Pass.Text = "";
                        ch_Crypto.Checked = false;
                        break;
                }
            else
                Pass.Text = "";

            SetAccess2Control();
        }

        /// <summary>
        /// Imports a schedule from lines of the form date;time;value;value;... The first pass
        /// checks every line. The user then maps file channels to the two outputs and the relay,
        /// and the second pass rebuilds Data.DOUT.
        /// </summary>
        private void b_Load_CSV_Click(object sender, EventArgs e)
        {
            if (MessageBox.Show("Импортирование удалит все ранее введенные данные по другим дням. Импортировать расписание из внешнего CSV файла?", "Внимание!", MessageBoxButtons.OKCancel, MessageBoxIcon.Question) != DialogResult.OK)
                return;

            var OFD = new OpenFileDialog();

            OFD.Filter = "csv files (*.csv)|*.csv";
            OFD.FilterIndex = 1;
            OFD.RestoreDirectory = true;

            if (OFD.ShowDialog() == DialogResult.OK)
            {
                string[] read;
                try
                {
                    // Any read failure, not only a locked file, shows the same message and leaves
                    // the schedule unchanged.
                    read = File.ReadAllLines(OFD.FileName);
                }
                catch
                {
                    MessageBox.Show("Ошибка чтения файла. Возможно он занят другим приложением.", "Чтение файла");
                    return;
                }

                int error = 0;
                char separator = ';';

                if (read.Length != 0)
                {
                    string s = read[0];
                    string[] fields = s.Split(separator);
                    // Only the first line needs at least 4 fields. A header line passes this test
                    // but is then reported as a bad date.
                    if (fields.Length > 3)
                    {
                        DateTime dt;
                        int parsfield;
                        int event_count = -1;

                        foreach (string str in read)
                        {
                            fields = str.Split(separator);
                            // A line with a bad date only shows a message, one per line, and
                            // checking goes on. A non-numeric value ends the import before
                            // anything is changed.
                            if (fields.Length > 1 && DateTime.TryParse(fields[0] + " " + fields[1], out dt))
                            {
                                // event_count is the smallest fields.Length - 2 seen so far, so a
                                // channel chosen below exists in every dated row. Every channel
                                // column of the row is checked, and a value that is not a number
                                // ends the import.
                                if (event_count < 0 || fields.Length - 2 < event_count)
                                    event_count = fields.Length - 2;

                                for (int i = 2; i < fields.Length; i++)
                                {
                                    if (!int.TryParse(fields[i], out parsfield))
                                    {
                                        MessageBox.Show("События для даты " + fields[0] + " " + fields[1] + " описаны НЕ числом", "Ошибка разбора файла");

                                        return;
                                    }
                                }
                            }
                            else
                            {
                                MessageBox.Show("В одной из записей файла обнаружена некорректная дата (" + str + ")", "Ошибка разбора файла");
                            }
                        }
                        // No dated row, or a dated row without channels, leaves nothing to import,
                        // and the schedule is kept.
                        if (event_count < 1)
                            return;

                        // The default channels are 1, 2 and 3, capped at the channel count. For
                        // example, with 2 channels they become 1, 2, 2.
                        int IO1, IO2, IOR;
                        IO1 = IO2 = IOR = 1;
                        if (event_count > 1)
                            IOR = IO2 = 2;
                        if (event_count > 2)
                            IOR = 3;

                        var F = new F_InputBox();
                        F.l_question.Text = "В указанном файле содержится описание управления\r\n" + event_count.ToString() + " каналами. Выберите, какой канал для какой\r\nлинии предназначен.";
                        F.ch_IO1.Checked = ch_79_5.Checked;
                        F.ch_IO2.Checked = ch_79_6.Checked;
                        F.ch_IO3.Checked = ch_79_7.Checked;

                        // Channel k of the dialog maps to file field 1 + k, so channel 1 is the
                        // first value after the time.
                        F.E_IO1.Properties.MaxValue = F.E_IO2.Properties.MaxValue = F.E_IO3.Properties.MaxValue = event_count;
                        F.E_IO1.Value = IO1;
                        F.E_IO2.Value = IO2;
                        F.E_IO3.Value = IOR;

                        F.ShowDialog();

                        // Cancelling the dialog returns before Data.DOUT is cleared, so the old
                        // schedule survives.
                        if (F.DialogResult == DialogResult.OK)
                        {
                            IO1 = (int)F.E_IO1.Value;
                            IO2 = (int)F.E_IO2.Value;
                            IOR = (int)F.E_IO3.Value;
                        }
                        else
                            return;


                        // Schedule types 0 to 3 keep dates up to day of year 1, the typed day
                        // count, 31 or 366. Any other index leaves 0, so every line is dropped by
                        // the day check below.
                        int daycount = 0;
                        switch (c_Type_Schedule.SelectedIndex)
                        {
                            case 0:
                                daycount = 1;
                                break;
                            case 1:
                                daycount = (int)e_maxtypeday.Value;
                                break;
                            case 2:
                                daycount = 31;
                                break;
                            case 3:
                                daycount = 366;
                                break;
                        }


                        // The old schedule is wiped only from this point on.
                        Data.DOUT.Clear();

                        DataRow dr;
                        int maxevent = 0;
                        int curevent = 0;
                        int curday = 0;

                        read.ToList().ForEach(delegate (string str)
                        {
                            fields = str.Split(separator);
                            // Rows without a valid date were reported above and are skipped, as
                            // are rows beyond the day limit.
                            if (fields.Length < 2 || !DateTime.TryParse(fields[0] + " " + fields[1], out dt))
                                return;

                            // The day limit is tested against the day of the year. With 31, only
                            // January dates are kept.
                            if (dt.DayOfYear > daycount)
                                return;
                            dr = Data.DOUT.NewRow();
                            dr["IndDay"] = dt.DayOfYear;
                            dr["HH"] = dt.Hour;
                            dr["MM"] = dt.Minute;
                            // The test is on text, so only exactly "0" means off. A value such as
                            // "00" passed the integer check and counts as on.
                            dr["OnOff_IO1"] = fields[1 + IO1] != "0";
                            dr["OnOff_IO2"] = fields[1 + IO2] != "0";
                            dr["OnOff_Rel"] = fields[1 + IOR] != "0";
                            Data.DOUT.Rows.Add(dr);

                            // curevent counts the rows of the current day; it is compared when the
                            // day changes and, for the last day, after the loop.
                            if (curday != dt.DayOfYear)
                            {
                                maxevent = maxevent > curevent ? maxevent : curevent;
                                curday = dt.DayOfYear;
                                curevent = 0;
                            }
                            curevent++;
                        });
                        // The final comparison covers the last day's run. For example, lines for
                        // days 1, 1, 2 give runs of 2 and 1, so Count_switch becomes 2. Lines of
                        // one day that are not adjacent are counted as separate runs.
                        maxevent = maxevent > curevent ? maxevent : curevent;
                        Data.DOUT.AcceptChanges();
                        Count_switch.Value = maxevent;
                        SetButtonsVisible(daycount);
                    }
                    else
                        error++;
                }
                else
                    error++;

                if (error != 0)
                {
                    MessageBox.Show("Файл или пуст или имеет неподходящую структуру", "Чтение файла расписания");
                }
            }
        }

        /// <summary>
        /// Reads the software version string and takes its fifth character as a digit that selects
        /// the device type shown in t_TypeDev. It returns 0 when there is no usable answer or the
        /// string is too short.
        /// </summary>
        private byte GetDeviceType()
        {
            byte res = 0;

            Bin2 answer = GetAnswer(CreateNewCom(Commands.GetVersionSoftware), true);
            if (AnalAnswer(answer, "Опрос версии ПО"))
            {
                string v = enc8.GetString(answer.Data);
                // byte.Parse throws FormatException when the fifth character is not a digit.
                if (v.Length > 4)
                    res = byte.Parse(v.Substring(4, 1));
            }

            // Only 1, 2 and 3 map to known type labels; 0 and every other value show the
            // placeholder.
            switch (res)
            {
                case 1:
                    t_TypeDev.Text = "103";
                    break;
                case 2:
                    t_TypeDev.Text = "401";
                    break;
                case 3:
                    t_TypeDev.Text = "476";
                    break;
                default:
                    t_TypeDev.Text = "XXX";
                    break;
                
            }

            return res;
        }
    }
}
