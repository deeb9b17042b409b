/*
 * Event handlers for a device-service form. They read a device event journal into G_DCCJur, read
 * and stage channel calibration, switch a channel between the BIN2 and Modbus protocols, read
 * memory sizes, check whether the firmware supports a reserve configuration, and save or restore
 * 16 current values through a text file. The BIN2 handlers share one pattern: OpenCon, then
 * CreateNewCom and GetAnswer, then AnalAnswer with the expected data length, and finally
 * IoStream.Close. The Modbus handlers instead open their own SerialPort from CreateSPforMB and
 * close it on both the success and the error path. Selecting a journal row decodes its hex status
 * and event columns into chl_DCCStatus and t_DCCCodeEvent.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.Threading;
using System.IO.Ports;
using Argo;
using Argo.Devices;
using Argo.Devices.SmartOn;
using Argo.Protocols;
using System.Net.NetworkInformation;
using System.IO;
using System.Xml.Serialization;
using DevExpress.XtraGrid.Views.Grid;
using DevExpress.Data;
using DevExpress.XtraEditors.Controls;
using System.Collections;
using System.Runtime;
using Modbus.Device;
using System.Data;
using DevExpress.XtraGrid;
using DevExpress.XtraEditors;

namespace LanvoBex
{
    public partial class FMain : Form
    {

        #region Живой отчет
        /// <summary>
        /// Chooses the transport by r_ProtocolRead: index 0 reads records with BIN2 commands, and
        /// any other index reads them through Modbus RTU. ind starts at 65535 and indAll at 0 until
        /// the device reports its own values.
        /// </summary>
        private void b_DCCReadJur_Click(object sender, EventArgs e)
        {
            G_DCCJur.Rows.Clear();
            UInt16 ind = 65535;

            UInt16 indAll = 0;

            if (r_ProtocolRead.SelectedIndex == 0)
            {
                if (!OpenCon()) return;

                // The 4-byte reply holds the current record index in bytes 0–1 and the total
                // record count in bytes 2–3, both read by BitConverter in host byte order.
                Bin2 x = GetAnswer(CreateNewCom(Commands.GetCurDBRecInd), true);
                if (AnalAnswer(x, "Чтение текущего индекса и количества записей журнала", 4, true))
                {
                    ind = BitConverter.ToUInt16(x.Data, 0);
                    indAll = BitConverter.ToUInt16(x.Data, 2);
                }
                else { IoStream.Close(); return; }


                t_IndAll.Text = indAll.ToString();
                // The record count is sent as a signed 16-bit value whose sign carries the ch_VN
                // choice. For example, 5 records with ch_VN unchecked are sent as -5, which is
                // bytes FB FF.
                short count = (short)n_ReadRecCount.Value;
                if (!ch_VN.Checked) count = (short)(-1 * count);

                byte[] dca = BitConverter.GetBytes(count);

                byte[] ibt = BitConverter.GetBytes(ind);
                // The user's n_BeginInd replaces the device's current index only when ch_DefInd is
                // unchecked.
                if (!ch_DefInd.Checked) ibt = BitConverter.GetBytes((UInt16)n_BeginInd.Value);
                // Parameter layout is the 2-byte start index followed by the 2-byte signed count.
                byte[] Param = new byte[4] { ibt[0], ibt[1], dca[0], dca[1] };
                x = GetAnswer(CreateNewCom(Commands.ReadDBRecords, Param), true);
                // Each record is 17 bytes and follows a 2-byte leading index. Reading 5 records
                // therefore expects 5*17+2 = 87 data bytes.
                if (AnalAnswer(x, "Чтение записей", count * 17 + 2, true))
                {
                    // ind1 is the index of the first returned record, and each row's number is
                    // derived from it.
                    UInt16 ind1 = BitConverter.ToUInt16(x.Data, 0);

                    byte[] rec = new byte[17];

                    UInt16 indOut = ind1;
                    for (int i = 0; i < n_ReadRecCount.Value; i++)
                    {
                        Array.Copy(x.Data, 2 + i * 17, rec, 0, rec.Length);
                        int j = G_DCCJur.Rows.Add();
                        indOut = (UInt16)(ind1 + i);
                        // Indexes wrap once at indAll. With indAll=100 and ind1=98, the rows are
                        // numbered 98, 99, 0 and 1.
                        if (indOut > indAll - 1) indOut -= indAll;

                        G_DCCJur.Rows[j].Cells[0].Value = indOut.ToString();


                        // Record layout: bytes 0–5 are year, month, day, hour, minute and second;
                        // 6–9 are a 32-bit decimal value; 10–13 are a 32-bit status word; 14–15
                        // are an event code; byte 16 is a single byte.
                        byte[] d = new byte[6];
                        Array.Copy(rec, 0, d, 0, 6);
                        // The high bit of the year byte is cleared here, and GetMBDate masks it
                        // with 127 again.
                        d[0] = (byte)(d[0] & 0x7f);
                        G_DCCJur.Rows[j].Cells[1].Value = GetMBDate(d);

                        G_DCCJur.Rows[j].Cells[2].Value = (BitConverter.ToUInt32(rec, 6)).ToString();
                        // Columns 3 and 4 are stored as hex text because G_DCCJur_SelectionChanged
                        // parses them back with AllowHexSpecifier.
                        G_DCCJur.Rows[j].Cells[3].Value = (BitConverter.ToUInt32(rec, 10)).ToString("X");
                        G_DCCJur.Rows[j].Cells[4].Value = (BitConverter.ToUInt16(rec, 14)).ToString("X");
                        G_DCCJur.Rows[j].Cells[5].Value = rec[16].ToString();
                    }
                    PrintStatus("Чтение записей закончилось без ошибок", false);
                }
                // Null arguments are enough here; the call only refreshes the checklist and event
                // text for whichever row is now current.
                G_DCCJur_SelectionChanged(null, null);
                IoStream.Close();
            }
            else
            {
                //////////Modbus//////////////
                SerialPort port = CreateSPforMB();
                // Modbus branch. Every request goes to slave address 247, and reads time out after
                // 500 ms.
                port.Open();
                ModbusSerialMaster master = ModbusSerialMaster.CreateRtu(port);
                master.Transport.ReadTimeout = 500;
                ushort[] ss;
                int ssi;
                string s = "";
                try
                {


                    // Holding register 5 supplies the record count that is used for index
                    // wrapping.
                    ss = master.ReadHoldingRegisters(247, 5, 1);
                    indAll = ss[0];
                    t_IndAll.Text = indAll.ToString();

                    ind = 65535;
                    if (!ch_DefInd.Checked) ind = (ushort)n_BeginInd.Value;

                    // Each pass writes the wanted index to holding register 9, waits 500 ms, and
                    // then reads 10 input registers starting at 0x400. Register 0 of that reply is
                    // the record's own index.
                    for (int i = 0; i < n_ReadRecCount.Value; i++)
                    {
                        master.WriteSingleRegister(247, 9, ind);
                        Thread.Sleep(500);
                        ss = master.ReadInputRegisters(247, 0x400, 10);
                        ssi = ss[0];
                        // The next index steps up when ch_VN is checked and down otherwise,
                        // wrapping at the ends. With indAll=100, index 0 stepping down gives 99,
                        // and 99 stepping up gives 0.
                        if (ch_VN.Checked) ssi++; else ssi--;
                        if (ssi < 0) ssi = indAll - 1; else if (ssi > indAll - 1) ssi = 0;
                        ind = (UInt16)ssi;
                        int j = G_DCCJur.Rows.Add();


                        s = ss[0].ToString();
                        // Only the first row is labelled as the current record, and only when the
                        // default index was requested.
                        if (i == 0 && ch_DefInd.Checked) s += " (тек.запись)";
                        G_DCCJur.Rows[j].Cells[0].Value = s;
                        // Registers 2–4 each carry two date bytes, with the first byte in the high
                        // half. Each word is split high byte first to rebuild the 6-byte layout
                        // used by the BIN2 path, so register 3 = 0x0F0A gives day 15 and hour 10.
                        byte[] d = new byte[6];
                        byte[] b = BitConverter.GetBytes(ss[2]);
                        d[0] = b[1];
                        d[1] = b[0];
                        b = BitConverter.GetBytes(ss[3]);
                        d[2] = b[1];
                        d[3] = b[0];
                        b = BitConverter.GetBytes(ss[4]);
                        d[4] = b[1];
                        d[5] = b[0];
                        G_DCCJur.Rows[j].Cells[1].Value = GetMBDate(d);
                        // 32-bit values span two registers with the high word first. Putting the
                        // low word ss[6] first in the little-endian array means ss[5]=0x0001 and
                        // ss[6]=0x0002 give 0x00010002, which is 65538.
                        b = Enumerable.ToArray(Enumerable.Concat(BitConverter.GetBytes(ss[6]), BitConverter.GetBytes(ss[5])));
                        G_DCCJur.Rows[j].Cells[2].Value = BitConverter.ToUInt32(b, 0).ToString();
                        b = Enumerable.ToArray(Enumerable.Concat(BitConverter.GetBytes(ss[8]), BitConverter.GetBytes(ss[7])));
                        G_DCCJur.Rows[j].Cells[3].Value = BitConverter.ToUInt32(b, 0).ToString("X");
                        b = BitConverter.GetBytes(ss[9]);
                        // Swapping the two bytes of register 9 reverses its byte order, so 0x1234
                        // is shown as 3412.
                        G_DCCJur.Rows[j].Cells[4].Value = (BitConverter.ToUInt16(new byte[] { b[1], b[0] }, 0)).ToString("X");
                        b = BitConverter.GetBytes(ss[9]);
                        G_DCCJur.Rows[j].Cells[5].Value = (BitConverter.ToUInt16(new byte[] { b[1], b[0] }, 0)).ToString("X");
                    }
                    port.Close();

                }
                catch
                {
                    // Any Modbus error, including a read timeout, ends the loop. Rows already
                    // added stay in the grid.
                    PrintStatus("При чтении журнала возникла ошибка", true);
                    port.Close();
                }
            }
        }

        /// <summary>
        /// Turns a 6-byte year/month/day/hour/minute/second array into culture-formatted text. The
        /// year is 2000 plus the low 7 bits of byte 0, which gives a range of 2000–2127.
        /// </summary>
        private string GetMBDate(byte[] adate)
        {
            // A zero month or day returns the fallback text straight away. Other out-of-range
            // values, such as month 13 or hour 25, make the DateTime constructor throw, and the
            // catch returns the same text.
            if (adate[1] == 0 || adate[2] == 0) return "Дата не распознана";

            try
            {
                DateTime dt = new DateTime(2000 + (adate[0] & 127), adate[1], adate[2], adate[3], adate[4], adate[5]);
                return dt.ToShortDateString() + " " + dt.ToLongTimeString();
            }
            catch
            {
                return "Дата не распознана";
            }
        }

        #endregion

        private void G_DCCJur_CellContentClick(object sender, DataGridViewCellEventArgs e)
        {

        }

        /// <summary>
        /// Sends CalibrInOut with a leading 0 and the channel index, and expects 28 bytes back as
        /// seven 32-bit words. The first three are read as unsigned and the last four as signed.
        /// Channels are shown to the user as index+1.
        /// </summary>
        private void b_DCCReadCalibr_Click(object sender, EventArgs e)
        {
            if (!OpenCon()) return;
            Bin2 x = GetAnswer(CreateNewCom(Commands.CalibrInOut, new byte[] { 0, (byte)(r_DCCCalibrChanel.SelectedIndex) }), true);
            if (AnalAnswer(x, "Чтение параметров калибровки канала " + (r_DCCCalibrChanel.SelectedIndex + 1).ToString(), 7 * 4, true))
            {
                DCC_Calibr1.Value = BitConverter.ToUInt32(x.Data, 0);
                DCC_Calibr2.Value = BitConverter.ToUInt32(x.Data, 4);
                DCC_Calibr3.Value = BitConverter.ToUInt32(x.Data, 8);
                DCC_Calibr4.Value = BitConverter.ToInt32(x.Data, 12);
                DCC_Calibr5.Value = BitConverter.ToInt32(x.Data, 16);
                DCC_Calibr6.Value = BitConverter.ToInt32(x.Data, 20);
                DCC_Calibr7.Value = BitConverter.ToInt32(x.Data, 24);
                PrintStatus("Параметры калибровки канала " + (r_DCCCalibrChanel.SelectedIndex + 1).ToString() + " прочитаны", false);
            }
            IoStream.Close();
        }

        private void b_DCCWriteCalibr_Click(object sender, EventArgs e)
        {
            // Stage 1 of the dialog uses a nominal of 75. Cancelling it returns before any
            // connection is opened.
            F_CalibrDCC fc = new F_CalibrDCC();
            fc.DCC_CalibrNominal.Value = 75;
            fc.Text = "Калибровка канала №" + (r_DCCCalibrChanel.SelectedIndex + 1).ToString() + ". Этап 1";
            fc.ShowDialog();
            if (fc.DialogResult != System.Windows.Forms.DialogResult.OK) return;
            if (!OpenCon()) return;

            // The calibration values and then the raw values are read before measuring. Both
            // answers are only checked for length.
            Bin2 x = GetAnswer(CreateNewCom(Commands.CalibrInOut, new byte[] { 0, (byte)(r_DCCCalibrChanel.SelectedIndex) }), true);
            if (!AnalAnswer(x, "Чтение параметров калибровки канала " + (r_DCCCalibrChanel.SelectedIndex + 1).ToString(), 28, true))
            {
                IoStream.Close();
                return;
            }

            x = GetAnswer(CreateNewCom(Commands.ReadRawCurVal, new byte[] { (byte)(r_DCCCalibrChanel.SelectedIndex) }), true);
            if (!AnalAnswer(x, "Опрос устройства", 25, true))
            {
                IoStream.Close();
                return;
            }
            // Stage 2 reuses the same dialog with a nominal of 10. The connection is closed before
            // the result is checked, so a cancel leaves nothing open.
            fc.DCC_CalibrNominal.Value = 10;
            fc.Text = "Калибровка канала №" + (r_DCCCalibrChanel.SelectedIndex + 1).ToString() + ". Этап 2";
            fc.ShowDialog();
            IoStream.Close();
            if (fc.DialogResult != System.Windows.Forms.DialogResult.OK) return;

        }

        /// <summary>
        /// Sets bit 6 (mask 0x40) of the one-byte EEPROM setting at address DefUART. For example, a
        /// stored 0x03 becomes 0x43.
        /// </summary>
        private void b_Bin2_2_MB_Click(object sender, EventArgs e)
        {
            if (System.Windows.Forms.MessageBox.Show("Перевести <Канал" + DefUART.ToString() + "> с проокола BIN2 на ModBus?",
               "Смена протокола.", System.Windows.Forms.MessageBoxButtons.YesNo, System.Windows.Forms.MessageBoxIcon.Warning) !=
               System.Windows.Forms.DialogResult.Yes) return;
            if (!this.OpenCon()) return;


            // The read parameter is a 4-byte address followed by a 2-byte length of 1. DefUART=2
            // gives 02 00 00 00 01 00.
            byte[] tem1 = BitConverter.GetBytes((uint)DefUART);
            byte[] tem2 = BitConverter.GetBytes((ushort)1);
            tem1 = Enumerable.ToArray(Enumerable.Concat(tem1, tem2));

            Bin2 x = GetAnswer(CreateNewCom(Commands.ReadEEPROM, tem1), true);

            if (AnalAnswer(x, "Чтение текущей настройки канала " + DefUART.ToString(), 1, true))
            {
                byte[] xByte = new byte[] { x.Data[0] };
                // BitArray index 6 of a one-byte array addresses mask 0x40 of that byte.
                BitArray ba = new BitArray(xByte);
                ba[6] = true;
                ba.CopyTo(xByte, 0);

                // The write parameter uses a 2-byte address followed by the new byte, for example
                // 02 00 43.
                tem1 = BitConverter.GetBytes((ushort)DefUART);
                tem1 = Enumerable.ToArray(Enumerable.Concat(tem1, new byte[] { xByte[0] }));

                x = GetAnswer(CreateNewCom(Commands.WorkWithEEPROM, tem1), true);
                if (AnalAnswer(x, "Установка протокола ModBus в канале " + DefUART.ToString(), -1, true))
                    PrintStatus("Протокол в канале " + DefUART.ToString() + " установлен в ModBus", false);
                else PrintStatus("При установке протокола ModBus в канале " + DefUART.ToString() + " произошл сбой", true);
            }
            IoStream.Close();
        }

        /// <summary>
        /// Modbus counterpart of the switch above. It reads the holding register at address DefUART
        /// from slave 247, clears bit 6 of its low byte, and writes the register back. For example,
        /// 0x0043 becomes 0x0003.
        /// </summary>
        private void b_MB_2_Bin2_Click(object sender, EventArgs e)
        {
            if (System.Windows.Forms.MessageBox.Show("Перевести ТЕКУЩИЙ канал с проокола ModBus на BIN2?",
               "Смена протокола.", System.Windows.Forms.MessageBoxButtons.YesNo, System.Windows.Forms.MessageBoxIcon.Warning) !=
               System.Windows.Forms.DialogResult.Yes) return;
            SerialPort s = CreateSPforMB();
            s.Open();
            ModbusSerialMaster master = ModbusSerialMaster.CreateRtu(s);
            master.Transport.ReadTimeout = 500;

            try
            {
                ushort[] ss = master.ReadHoldingRegisters(247, (ushort)DefUART, 1);

                byte[] tem1 = BitConverter.GetBytes(ss[0]);
                // Because BitConverter produces a little-endian byte array, BitArray index 6 falls
                // in the register's low byte.
                BitArray ba = new BitArray(tem1);
                ba[6] = false;
                ba.CopyTo(tem1, 0);

                master.WriteSingleRegister(247, (ushort)DefUART, BitConverter.ToUInt16(tem1, 0));

                PrintStatus("Протокол в ТЕКУЩЕМ канале установлен в BIN2", false);
                s.Close();
            }
            catch
            {
                PrintStatus("При установке протокола BIN2 в ТЕКУЩЕМ канале возникла ошибка", true);
                s.Close();
            }
        }

        /// <summary>
        /// The reply must be 20 bytes. Bytes 0–1 are not displayed, and nine 16-bit sizes are read
        /// from offsets 2 to 18. The finally block closes IoStream even when a read or an
        /// assignment throws.
        /// </summary>
        private void b_DCReadMemSize_Click(object sender, EventArgs e)
        {
            try
            {
                Bin2 x = GetAnswer(CreateNewCom(Commands.GetMemSize), true);
                if (AnalAnswer(x, "Опрос объема памяти устройства", 20, true))
                {
                    dcFRAM.Value = BitConverter.ToUInt16(x.Data, 2);
                    dca0a1.Value = BitConverter.ToUInt16(x.Data, 4);
                    dca2a3.Value = BitConverter.ToUInt16(x.Data, 6);
                    dca4a5.Value = BitConverter.ToUInt16(x.Data, 8);
                    dca6a7.Value = BitConverter.ToUInt16(x.Data, 10);
                    dca8a9.Value = BitConverter.ToUInt16(x.Data, 12);
                    dcaaab.Value = BitConverter.ToUInt16(x.Data, 14);
                    dcacad.Value = BitConverter.ToUInt16(x.Data, 16);
                    dcaeaf.Value = BitConverter.ToUInt16(x.Data, 18);
                    PrintStatus("Опрос объема памяти устройства закончился удачно.", false);
                }
            }
            finally
            {
                IoStream.Close();
            }
        }
        /// <summary>
        /// Decodes the current journal row. The hex status in column 3 sets checklist item i from
        /// bit i of its little-endian bytes, so status "5" ticks items 0 and 2. An empty status
        /// leaves v at 0, which clears every item.
        /// </summary>
        private void G_DCCJur_SelectionChanged(object sender, EventArgs e)
        {
            DataGridViewRow dc = G_DCCJur.CurrentRow;
            if (dc == null || dc.Cells[3].Value == null) return;
            string str = dc.Cells[3].Value.ToString();
            UInt32 v = 0;
            System.Globalization.NumberStyles hx = System.Globalization.NumberStyles.AllowHexSpecifier;
            if (!DevExpress.XtraPrinting.Native.Helper.IsEmpty(str)) v = UInt32.Parse(str, hx);
            byte[] sb = BitConverter.GetBytes(v);
            BitArray sba = new BitArray(sb);
            for (int i = 0; i < chl_DCCStatus.Items.Count; i++)
            {
                chl_DCCStatus.SetItemChecked(i, sba[i]);
            }
            if (dc.Cells[4].Value == null)
            {
                t_DCCCodeEvent.Text = "Код события отсутствует";
            }

            else
            {
                // The event code is parsed as hex, and its low byte and then its high byte are
                // passed to Utils.InterpretationDCCJurnalRow. For example, "1A2B" passes 0x2B and
                // then 0x1A.
                str = dc.Cells[4].Value.ToString();
                v = UInt16.Parse(str, hx);
                sb = BitConverter.GetBytes(v);
                t_DCCCodeEvent.Text = "Событие: " + Utils.InterpretationDCCJurnalRow(sb[0], sb[1]);
            }

        }

        private void ch_DefInd_CheckedChanged(object sender, EventArgs e)
        {
            // n_BeginInd is only read when ch_DefInd is unchecked, so it is enabled only in that
            // case.
            n_BeginInd.Enabled = !ch_DefInd.Checked;
        }

        private void m_DevTypeShow_Click(object sender, EventArgs e)
        {
            l_TypeDev.Visible = c_TypeDev.Visible = true;
        }


        private void tc_CV_TabIndexChanged(object sender, EventArgs e)
        {

        }

        private void b_FindRec_Click(object sender, EventArgs e)
        {
            if (list_objects.SelectedItem == null)
            {
                System.Windows.Forms.MessageBox.Show("Не выбран объект для поиска", "Поиск данных");
                return;
            }

            string ob = list_objects.SelectedItem.ToString();
            // The object number is taken from the text after '№' and made zero-based, so for
            // example "№3" becomes 2. If there is no number, this throws.
            byte nom = (byte)(byte.Parse(ob.Substring((ob.IndexOf('№')) + 1)) - 1);

            // Passes this form, SmartMap, the read-selector index and the zero-based object number
            // to the search dialog, which is shown modally.
            F_FindRecords FR = new F_FindRecords(this, SmartMap, rg_ReadSelector.SelectedIndex, nom);
            FR.ShowDialog();

            return;

        }

        private void m_Copy2Clip_Click(object sender, EventArgs e)
        {
            // Copies the focused row's HexVal text to the clipboard. A missing row or an empty
            // value does nothing.
            DataRow drow = V_BDView.GetDataRow(V_BDView.FocusedRowHandle);
            if (drow == null) return;
            if (drow["HexVal"].ToString() != "")
            {
                Clipboard.SetText(drow["HexVal"].ToString());
                System.Windows.Forms.MessageBox.Show("Значение " + drow["HexVal"].ToString() + " скопировано в буфер обмена", "Копирование Hex значения");
            }
        }


        /// <summary>
        /// Puts the device into the loader, either as found when its version starts with "BTLDR" or
        /// by connecting and sending StartLoader. It then reads the reserve-configuration flag and
        /// leaves the loader. Progress lines are added to listResult, and the result is shown in a
        /// message box.
        /// </summary>
        private void b_CheckReserv_Click(object sender, EventArgs e)
        {
            listResult.Items.Clear();
            if (Smart != null) Smart = null;
            Bin2 x;
            if ((Smart == null) || String.IsNullOrEmpty(Smart.Version)) b_CurVersPO_Click(null, null); //на лоадере не работает - тогда явно выполняем подключение
            // When AccType is unset, it is taken from the TAcc selection.
            if (Smart.AccType == null) Smart.AccType = (SmartOn.AccessType)(Byte)TAcc.SelectedIndex;
            byte NetAdress = (byte)se_DefAdr.Value;
            byte actNetAdress = NetAdress;
            int baudRate = IoStream.SpeedPort;

            if (String.IsNullOrEmpty(Smart.Version))
            {
                listResult.Items.Add("Не получилось прочитать версию устройства.");
                IoStream.Close();
                return;
            }

            listResult.Items.Add("Прочитана версия: " + Smart.Version);
            if (Smart.Version.StartsWith("BTLDR"))
            {
                listResult.Items.Add("Устройство в загрузчике. Продолжаем...");
            }
            else
            {
                String sErr = null;
                //////устройство не в лоадере - надо проверить и подключиться в обычном режиме
                bool connected;
                if (DMethods != null)
                {
                    string sInfo = null;
                    // OpenConnect2 may report a different network address through its out
                    // parameter, and that address is stored on Smart.
                    connected = DMethods.OpenConnect2(IoStream, actNetAdress, out sErr, out NetAdress, out sInfo);
                    Smart.NetAdress = NetAdress;
                }
                else connected = Smart.OpenConnect(IoStream, out sErr);

                if (!connected)
                {
                    listResult.Items.Add("Не получилось подключиться к устройству.");
                    IoStream.Close();
                    return;
                }


                listResult.Items.Add("Доступ к устройству есть.");

                x = GetAnswer(CreateNewCom(Commands.StartLoader), true);
                if (!AnalAnswer(x, "Перевод в лоадер", -1, true))
                {
                    listResult.Items.Add("Ошибка при установке режима обновления ПО.");
                    IoStream.Close();
                    return;
                }
            }

            //в лоадере
            listResult.Items.Add("Устройство в загрузчике.");
            bool ModeReserv = false;

            listResult.Items.Add("Проверка флага резервной конфигурации");
            Thread.Sleep(3000);
            // The flag is byte 1 of a 2-byte reply, and only the value 1 counts as supported. A
            // failed reply leaves ModeReserv false.
            x = GetAnswer(CreateNewCom(Commands.ChekStartAdrAndReservFlag), true);
            if (AnalAnswer(x, "Проверка флага резервной конфигурации", 2, true))
            {
                ModeReserv = (x.Data[1] == 1);
            }
            // ExitFromLoader is sent whether or not the flag read succeeded, including when the
            // device was already in the loader at the start.
            x = GetAnswer(CreateNewCom(Commands.ExitFromLoader), true);
            if (AnalAnswer(x, "Выход из загрузчика", -1, true))
                listResult.Items.Add("Устройство выведено из загрузчика");
            else listResult.Items.Add("Устройство НЕ выведено из загрузчика");

            IoStream.Close();

            String S = ModeReserv ? "В ПО поддерживается резервная конфигурация" : "В ПО резервная конфигурация НЕ поддерживается";
            MessageBox.Show(S, "Проверка...");
        }



        #region PowerRW
        /// <summary>
        /// The F_PowerRW result chooses the action: OK reads 16 values into ~temp_prw.txt, Yes
        /// writes them back from that file, and any other result does nothing. The file path is
        /// relative, so it resolves against the current working directory.
        /// </summary>
        private void m_PowerRW_Click(object sender, EventArgs e)
        {
            F_PowerRW PowRW = new F_PowerRW();
            PowRW.ShowDialog();
            if (PowRW.DialogResult == System.Windows.Forms.DialogResult.OK)
            {
                if (!OpenCon()) return;
                byte[] bt = new byte[] { 0xbc, 0xf7, 0x1e, 0x00, 0x00 };
                Bin2 answ = GetAnswer(CreateNewCom(Commands.ReadCurVal, bt), true);
                // The expected reply is 16*4+12 = 76 bytes. The first 12 bytes are skipped, and
                // the unsigned 32-bit values at offsets 12, 16 and so on up to 72 are written one
                // per line.
                if (AnalAnswer(answ, "Чтение текущих значений", 16 * 4 + 1 * 12, true))
                {
                    System.IO.StreamWriter str = new System.IO.StreamWriter("~temp_prw.txt");
                    int si = 12;
                    double Value;
                    for (int i = 0; i < 16; i++)
                    {
                        Value = (double)BitConverter.ToUInt32(answ.Data, si);
                        str.WriteLine(Value.ToString());
                        si += 4;
                    }
                    str.Close();
                    MessageBox.Show("Данные прочитаны и записаны в файл ~temp_prw.txt", "Чтение данных");
                }
                IoStream.Close();
            }
            if (PowRW.DialogResult == System.Windows.Forms.DialogResult.Yes)
            {
                if (!OpenCon()) return;
                if (!File.Exists("~temp_prw.txt"))
                {
                    MessageBox.Show("Не обнаружен файл с данными <~temp_prw.txt>", "Чтение данных");
                    IoStream.Close();
                    return;
                }
                System.IO.StreamReader str = new System.IO.StreamReader("~temp_prw.txt");
                try
                {
                    string s;
                    byte[] data;
                    Bin2 answ;
                    uint Val;
                    // File lines are consumed in order as type i from 0 to 3 and tariff j from 1
                    // to 4, so the sixth line goes to type 1, tariff 2. Each parameter is the type
                    // byte, the tariff byte and 4 value bytes; the line "1000" there gives 01 02
                    // E8 03 00 00.
                    for (int i = 0; i < 4; i++)
                    {
                        for (int j = 0; j < 4; j++)
                        {
                            s = str.ReadLine();
                            // A missing line is skipped. Text that is not a number throws and
                            // reaches the catch, which closes both streams.
                            if (s != null)
                            {
                                data = new byte[2] { (byte)i, (byte)(j + 1) };
                                Val = UInt32.Parse(s);
                                data = Enumerable.ToArray(Enumerable.Concat(data, BitConverter.GetBytes(Val)));

                                answ = GetAnswer(CreateNewCom(Commands.WriteCurVal, data), true);
                                if (!AnalAnswer(answ, "Запись текущих значений", -1, true))
                                {
                                    MessageBox.Show("При записи значения (тип=" + i.ToString() + " тариф=" + (j + 1).ToString() + ") возникла ошибка", "Запись параметров");
                                    str.Close();
                                    IoStream.Close();
                                    return;
                                }
                                // Writes are spaced 100 ms apart, and the first write AnalAnswer
                                // rejects stops the whole sequence.
                                Thread.Sleep(100);
                            }
                        }
                    }
                    MessageBox.Show("Данные записаны", "Запись параметров");
                    str.Close();
                    IoStream.Close();
                }
                catch (Exception ex)
                {
                    str.Close();
                    IoStream.Close();
                    MessageBox.Show("При записи возникла ошибка " + ex.Message, "Запись параметров");
                }
            }
        }
        #endregion

        private void dlms_address_EditValueChanged(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// Item 3 excludes items 0–2. If item 3 is checked together with any of them, items 0–2 are
        /// unchecked.
        /// </summary>
        private void AlgoritmCheck()
        {
            bool optionChecked = false;
            for (int i = 0; i < 3; i++) if (chbl_AlgoritmRecoredCreate.Properties.Items[i].CheckState == CheckState.Checked) optionChecked = true;

            if (chbl_AlgoritmRecoredCreate.Properties.Items[3].CheckState == CheckState.Checked & optionChecked)
            {
                for (int i = 0; i < 3; i++) chbl_AlgoritmRecoredCreate.Properties.Items[i].CheckState = CheckState.Unchecked;
                MessageBox.Show("Нельзя одновременно выбрать <формирование по ГОСТ> и любую другую опцию. Исправлено. Выбрана опция <формирование по ГОСТ.>", "Внимание!");
            }

            // ch_GenRecordsInOutPower follows whether any of the four items is checked or
            // indeterminate, whereas the first loop above counts only items that are fully
            // checked.
            ch_GenRecordsInOutPower.Checked = chbl_AlgoritmRecoredCreate.Properties.Items[0].CheckState != CheckState.Unchecked ||
                chbl_AlgoritmRecoredCreate.Properties.Items[1].CheckState != CheckState.Unchecked ||
                chbl_AlgoritmRecoredCreate.Properties.Items[2].CheckState != CheckState.Unchecked ||
                chbl_AlgoritmRecoredCreate.Properties.Items[3].CheckState != CheckState.Unchecked;
        }
    }
}
