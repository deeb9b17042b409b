/*
 * Drives a device over a COM port or TCP socket from a WinForms form, with every exchange going
 * through GetAnswer and AnalAnswer. Most handlers follow one order: OpenCon opens the port and, if
 * needed, access; one or more commands are sent; the form is updated; then IoStream is closed. For
 * firmware, ControlFW parses a file starting with "FW" into _dump, blockSize, LEN, crc16 and VER.
 * bStartFirmware later reuses those fields to move the device into its loader, erase memory, send
 * blocks and finish with a length and CRC check. Other handlers read and write RTC calibration and
 * calibration flags, decode status values clicked in grids, and keep dependent controls
 * consistent.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Data;
using System.Linq;
using System.Windows.Forms;
using System.IO;
using Argo;
using Argo.Protocols;

namespace LanvoBex
{
    public partial class FMain : Form
    {
        // Определение типа процессора по байтам кода MCU по сигнатуре.
        private void GetDeviceTypeDev()
        {
            // Both codes start at 0, so when the answer is rejected the switch falls to the
            // default branch and shows "XXX". The family is the ushort at offset 0 of the answer
            // data and the model the ushort at offset 2. A known family with an unlisted model
            // shows a family-specific fallback such as "103 XXX".
            ushort typeFamily = 0;
            ushort typeModel = 0;
            Bin2 ack = GetAnswer(CreateNewCom(Commands.ReadMicroInfo));
            if (AnalAnswer(ack, "Опрос типа процессора", 7))
            {
                typeFamily = BitConverter.ToUInt16(ack.Data, 0);
                typeModel = BitConverter.ToUInt16(ack.Data, 2);
            }
            switch (typeFamily)
            {
                case 1040: // 0x410
                    if (typeModel == 128) t_TypeDev.Text = "STM32F103RB"; else t_TypeDev.Text = "103 XXX";
                    break;
                case 1045: // 0x415
                    if (typeModel == 128) t_TypeDev.Text = "STM32L476RG"; else t_TypeDev.Text = "476 XXX";
                    break;
                case 1044: // 0x414
                    switch (typeModel)
                    {
                        case 256:
                            t_TypeDev.Text = "STM32F103RC";
                            break;
                        case 384:
                            t_TypeDev.Text = "STM32F103RD";
                            break;
                        case 512:
                            t_TypeDev.Text = "STM32F103RE";
                            break;
                        default:
                            t_TypeDev.Text = "103 XXX";
                            break;
                    }
                    break;
                case 1059: // 0x423
                    if (typeModel == 256) t_TypeDev.Text = "STM32F401RC"; else t_TypeDev.Text = "401 XXX";
                    break;
                case 1072: // 0x430
                    if (typeModel == 768) t_TypeDev.Text = "STM32F103RF";
                    else if (typeModel == 1024) t_TypeDev.Text = "STM32F103RG"; else t_TypeDev.Text = "103 XXX";
                    break;
                case 1075: // 0x433
                    if (typeModel == 384) t_TypeDev.Text = "STM32F401RD";
                    else if (typeModel == 512) t_TypeDev.Text = "STM32F401RE"; else t_TypeDev.Text = "401 XXX";
                    break;
                default:
                    t_TypeDev.Text = "XXX";
                    break;
            }
        }

        #region Чтение часов


        /// <summary>
        /// Reads RTC calibration with sub-command 0x04 of CalibrInOut and shows it on one of two
        /// tab pages chosen by TypeDevice. The tab header is hidden, so only the page picked here
        /// is reachable. TypeDevice 0 means the type was not found at connect, and nothing is sent.
        /// </summary>
        private void b_ReadRTC_Click(object sender, EventArgs e)
        {
            if (!OpenCon()) return; // Порт не открылся
            if (TypeDevice != 0) //Известен тип устройства
            {
                // Управляем закладками в зависимости от версии
                tc_RTC.ShowTabHeader = DevExpress.Utils.DefaultBoolean.False;

                // Опрос часов и записанной калибровочной информации                
                Bin2 ack = GetAnswer(CreateNewCom(Commands.CalibrInOut, new byte[] { 0x04})); // Чтение калибровочных параметров
                switch (TypeDevice)
                {
                    case 1:
                        // The type 1 layout has 3 bytes: a ushort RTC value at offsets 0-1 and the
                        // BKT_RTCCR byte at offset 2, shown on tab page 0. ReadCalibrAll records
                        // whether this read succeeded.
                        if (AnalAnswer(ack, "Чтение параметров RTC", 3))
                        {
                            RTC.Value = BitConverter.ToUInt16(ack.Data, 0);
                            BKT_RTCCR.Value = ack.Data[2];
                            PrintStatus("Параметры RTC прочитаны");
                            ReadCalibrAll = true;
                            tc_RTC.SelectedTabPageIndex = 0;
                            tc_RTC.Visible = true;
                        }
                        else
                        {
                            ReadCalibrAll = false;
                            tc_RTC.Visible = false;
                        }
                        break;
                    case 2:
                    case 3:
                        // Types 2 and 3 share a 5-byte layout: the RTC_Ass byte at 0, an unsigned
                        // RTC_Sin at 1-2 and a signed calibration value at 3-4, shown on tab page
                        // 1. Any other nonzero TypeDevice matches no case, so the answer is
                        // ignored and ReadCalibrAll keeps its earlier value.
                        if (AnalAnswer(ack, "Чтение параметров RTC", 5))
                        {
                            RTC_Ass.Value = ack.Data[0];
                            RTC_Sin.Value = BitConverter.ToUInt16(ack.Data, 1);
                            RTC_CalibrValue.Value = BitConverter.ToInt16(ack.Data, 3);
                            PrintStatus("Параметры RTC прочитаны");
                            ReadCalibrAll = true;
                            tc_RTC.SelectedTabPageIndex = 1;
                            tc_RTC.Visible = true;
                        }
                        else
                        {
                            ReadCalibrAll = false;
                            tc_RTC.Visible = false;
                        }
                        break;
                }
            }
            else PrintStatus("Не получилось прочитать версию устройства", true);
            // Reached on every path that got past OpenCon, including an unknown device type.
            IoStream.Close();
        }

        /// <summary>
        /// Writes the RTC values back with sub-command 0x05, using the same field layout as the
        /// read. For TypeDevice 1 the payload is 0x05, the two RTC bytes and BKT_RTCCR (4 bytes).
        /// For any type above 1 it is 0x05, RTC_Ass, RTC_Sin as two bytes and the signed
        /// calibration as two bytes (6 bytes). On a little-endian machine, RTC_Ass 3, RTC_Sin 300
        /// and calibration -2 give 05 03 2C 01 FE FF.
        /// </summary>
        private void b_WriteRTC_Click(object sender, EventArgs e)
        {
            if (!OpenCon()) return; // Порт не открылся
            byte[] b = new byte[] { 0x05 }; // CMD

            if (TypeDevice == 1) // 02xx
            {
                b = b.Concat(BitConverter.GetBytes((UInt16)RTC.Value)).ToArray();
                b = b.Concat(new byte[] { (byte)BKT_RTCCR.Value }).ToArray();                
            }
            else if (TypeDevice > 1)  // 0305
            {
                b = b.Concat(new byte[] { (byte)RTC_Ass.Value }).ToArray();
                b = b.Concat(BitConverter.GetBytes((UInt16)RTC_Sin.Value)).ToArray();
                b = b.Concat(BitConverter.GetBytes((Int16)RTC_CalibrValue.Value)).ToArray();
            }
            // With TypeDevice 0 the payload holds only the command byte and is not sent.
            if (TypeDevice != 0) //Известен тип устройства
            {
                Bin2 ack = GetAnswer(CreateNewCom(Commands.CalibrInOut, b));
                if (AnalAnswer(ack, "Запись параметров RTC")) 
                {
                    PrintStatus("Параметры RTC записаны");
                }
            }
            else PrintStatus("Не известна версия устройства. Данные не записаны", true);
            IoStream.Close();
        }
        #endregion Чтение часов

        #region декодирование статусов
        /// <summary>
        /// Only clicks in the value column react, and the row's Name text picks how the value is
        /// decoded.
        /// </summary>
        private void V_CurVal_RowCellClick(object sender, DevExpress.XtraGrid.Views.Grid.RowCellClickEventArgs e)
        {
            if (e.Column.Name != "colVal") return;
            DataRow dr = this.V_CurVal.GetDataRow(e.RowHandle);
            if (dr == null) return;
            if (dr["Name"].ToString() == "Статус счетчика (полный)")
            {
                // The full status is shown as hex, possibly with spaces. After parsing, the bytes
                // are reversed so the last hex pair becomes the first byte passed to the decoder:
                // "01 02 04" becomes 04 02 01, decoded as status type 1.
                string s = dr["Val"].ToString().Replace(" ", "");
                byte[] b = Utils.HexStringToBytes(s);
                Array.Reverse(b);
                Display_Decoding_Status(b, 1);
            }
            if (dr["Name"].ToString() == "Регистр флагов")
            {
                string s = dr["Val"].ToString().Replace(" ", "");
                // The flag register text goes through Bin2Byte and is decoded as a single byte
                // with status type 3.
                byte b = Bin2Byte(s);
                Display_Decoding_Status(new byte[] { b }, 3);
            }
        }


        /// <summary>
        /// Utils.GetDecodingStatus turns the bytes into text lines for the given status type. An
        /// empty list opens no dialog; otherwise the lines are shown in a modal F_DispDec window.
        /// </summary>
        private void Display_Decoding_Status(byte[] status, int Type_Status)
        {
            List<string> The_Status_Process = Utils.GetDecodingStatus(status, Type_Status);
            if (The_Status_Process.Count == 0) return;
            F_DispDec fDispDec = new F_DispDec();
            fDispDec.DecList.DataSource = The_Status_Process;
            fDispDec.ShowDialog();
        }
        
        /// <summary>
        /// Works like the current-values grid but for the stored-data grid and its colVal1 column.
        /// Here the short status is decoded as type 2 in the byte order shown, without reversing,
        /// while the full status is reversed as before.
        /// </summary>
        private void V_BDView_RowCellClick(object sender, DevExpress.XtraGrid.Views.Grid.RowCellClickEventArgs e)
        {
            if (e.Column.Name != "colVal1") return;
            DataRow dr = this.V_BDView.GetDataRow(e.RowHandle);
            if (dr == null) return;
            if (dr["Name"].ToString() == "Статус счетчика (полный)")
            {
                string s = dr["Val"].ToString().Replace(" ", "");
                byte[] b = Utils.HexStringToBytes(s);
                Array.Reverse(b);
                Display_Decoding_Status(b, 1);
            }
            if (dr["Name"].ToString() == "Статус счетчика (краткий)")
            {
                string s = dr["Val"].ToString().Replace(" ", "");
                byte[] b = Utils.HexStringToBytes(s);
                Display_Decoding_Status(b, 2);
            }
        }
        #endregion декодирование статусов 

        #region запись варианта исполнения
        /// <summary>
        /// GetManufacturing receives the selected device type index, and its result is kept in
        /// ManufVariant. The status line is printed whatever that result is.
        /// </summary>
        private void b_ReadVarIsp_Click(object sender, EventArgs e)
        {
            ManufVariant = GetManufacturing(c_TypeDev.SelectedIndex);
            PrintStatus("Данные по варианту исполнения прочитаны");
            IoStream.Close();
        }
       

        #endregion запись варианта исполнения

        #region Установка лимитов телеметрирования

        /// <summary>
        /// A nonzero energy limit enables the choice in rg_LimEnergi. A zero limit disables it and
        /// resets it to the first option, so a disabled group always holds index 0.
        /// </summary>
        private void Lim_Energi_ValueChanged(object sender, EventArgs e)
        {
            rg_LimEnergi.Enabled = Lim_Energi.Value > 0;
            if (!rg_LimEnergi.Enabled) rg_LimEnergi.SelectedIndex = 0;
        }

        /// <summary>
        /// The same rule applies to the power limit and rg_LimPower.
        /// </summary>
        private void Lim_Power_ValueChanged(object sender, EventArgs e)
        {
            rg_LimPower.Enabled = Lim_Power.Value > 0;
            if (!rg_LimPower.Enabled) rg_LimPower.SelectedIndex = 0;
        }


        #endregion Установка лимитов телеметрирования

        #region обновление ПО

        /// <summary>
        /// Only switches the main tab control to the firmware update page.
        /// </summary>
        private void m_UpdatePO_Click(object sender, EventArgs e)
        {
            tc_Main.SelectedTabPage = Page_UpdatePO;
        }

        /// <summary>
        /// The dialog opens at the current path, and cancelling changes nothing. Choosing a file
        /// resets the resume index to 0 and hides it, so the next start runs the full sequence;
        /// ControlFW then parses the file.
        /// </summary>
        private void bOpenFW_Click(object sender, EventArgs e)
        {
            openFileFW.FileName = tbFileFW.Text;
            if (openFileFW.ShowDialog() != DialogResult.OK) return;
            tbFileFW.Text = openFileFW.FileName;
            lnumIndFW.Visible = numIndFW.Visible = false;
            numIndFW.Value = 0;
            ControlFW();
        }
        /// <summary>
        /// Loads the whole file into _dump and parses a 24-byte header. Bytes 0-1 hold "FW", byte 2
        /// a block size exponent, bytes 3-6 the total length LEN, bytes 7-8 a 16-bit sum, bytes
        /// 9-10 crc16, and bytes 11-23 a zero-terminated ASCII version. bStartFirmware relies on
        /// these fields, so this must run before a start.
        /// </summary>
        private void ControlFW()
        {
            listResult.Items.Clear();
            if (!File.Exists(tbFileFW.Text))
            {
                listResult.Items.Add("Файл не существует.");
                return;
            }
            using (BinaryReader file = new BinaryReader(File.OpenRead(tbFileFW.Text)))
            {
                _dump = file.ReadBytes((int)file.BaseStream.Length);
                tbFileSize.Text = file.BaseStream.Length.ToString();
            }
            string sign = System.Text.Encoding.ASCII.GetString(_dump, 0, 2);
            // _dump is already replaced when this check fails, while blockSize, LEN, crc16 and VER
            // keep their earlier values.
            if (sign != "FW")
            {
                listResult.Items.Add("Файл '" + tbFileFW.Text + "' не может быть загружен.");
                return;
            }
            blockSize = (ushort)(1 << _dump[2]);
            LEN = BitConverter.ToUInt32(_dump, 3);  // Total len of firmware part
            cs16 = BitConverter.ToUInt16(_dump, 7); // Some 16 bit sum of map
            crc16 = BitConverter.ToUInt16(_dump, 9); // CRC16 of map
            List<byte> rStr = new List<byte>();
            int i = 11;  // Версия ПО
            while (i < 24 && _dump[i] > 0) rStr.Add(_dump[i++]);
            VER = rStr.ToArray();
            tbVersion.Text = System.Text.Encoding.ASCII.GetString(VER);
            tbBlockSize.Text = blockSize.ToString();
            // Each block in the file is the data part plus 25 extra bytes, and blockSize keeps
            // this enlarged value for the send loop. For example, exponent 8 gives 256 + 25 = 281,
            // and a 1148-byte file holds (1148 - 24) / 281 = 4 blocks. Trailing bytes short of a
            // full block are dropped by the integer division.
            blockSize += 25;
            tbBlocksCount.Text = ((_dump.Length - 24) / blockSize).ToString();
            listResult.Items.Add("Файл '" + tbFileFW.Text + "' загружен успешно.");

        }
        /// <summary>
        /// Runs the whole update. With numIndFW at 0 it opens access, moves the device into the
        /// loader unless it already reports a BTLDR version, checks the file version and erases
        /// code memory. With a nonzero numIndFW those steps are skipped and sending resumes at that
        /// block. Each failure adds a line to listResult and returns, leaving numIndFW at the
        /// failed block so the next press resumes there.
        /// </summary>
        private void bStartFirmware_Click(object sender, EventArgs e)
        {
            #region начальные установки
            // Dropping Smart makes b_CurVersPO_Click below build a new SmartOn and read the
            // version afresh on every start.
            if (Smart != null) Smart = null;
            listResult.Items.Clear();
            if (string.IsNullOrEmpty(tbFileFW.Text))
            {
                listResult.Items.Add("Файл с прошивкой не выбран.");
                return;
            }
            Bin2 ack;
            byte[] b;
            string ErrorString = null;
            progressFW.Value = 0;
            lnumIndFW.Visible = numIndFW.Visible = true;
            int Time_Out = (int)se_TO.Value;

            if (Smart == null || string.IsNullOrEmpty(Smart.Version)) b_CurVersPO_Click(null, null);  // прочитать версию
            // b_CurVersPO_Click leaves AccType null, so the access level selected in TAcc is
            // applied here.
            if (!Smart.AccType.HasValue) Smart.AccType = (Argo.Devices.SmartOn.SmartOn.AccessType)(byte)TAcc.SelectedIndex; // какой доступ прочитается
            byte old_adr, def_adr;
            // old_adr starts as the address field value and is replaced by the address
            // OpenConnect2 reports. It is put back into Smart after a block error.
            def_adr =old_adr = (byte)se_DefAdr.Value;
            int SpeedPort = IoStream.SpeedPort;     // Скорость порта запомнить
            #endregion начальные установки

            if (numIndFW.Value == 0)
            {
                if (string.IsNullOrEmpty(Smart.Version))
                {
                    listResult.Items.Add("Не получилось прочитать версию устройства.");
                    return;
                }
                listResult.Items.Add("Прочитана версия: " + Smart.Version);
                // A version string starting with "BTLDR" means the loader is already running, so
                // no access or StartLoader command is sent.
                if (Smart.Version.StartsWith("BTLDR"))
                {
                    listResult.Items.Add("Устройство в загрузчике. Продолжаем...");
                }
                else
                {
                    bool OpenConnect2_Result;
                    // With the developer module present, the connection goes through OpenConnect2,
                    // and the address it reports becomes the device address. Otherwise SmartOn
                    // password access is used.
                    if (DMethods != null)
                    {
                        string rez_version = null;
                        OpenConnect2_Result = DMethods.OpenConnect2(IoStream, def_adr, out ErrorString, out old_adr, out rez_version);
                        Smart.NetAdress = old_adr;
                    }
                    else OpenConnect2_Result = Smart.OpenConnect(IoStream, out ErrorString);

                    if (!OpenConnect2_Result)
                    {
                        listResult.Items.Add("Не получилось подключиться к устройству.");
                        return;
                    }
                    else
                    {
                        listResult.Items.Add("Доступ к устройству есть.");
                        // Команда запуска обновления
                        ack = GetAnswer(CreateNewCom(Commands.StartLoader));  // Установка режима обновления
                        if (!AnalAnswer(ack, "Перевод в лоадер"))
                        {
                            listResult.Items.Add("Ошибка при установке режима обновления ПО.");
                            return;
                        }
                        // The 2 s pause separates StartLoader from the version check that follows.
                        System.Threading.Thread.Sleep(2000);
                    }

                }

                listResult.Items.Add("Установлен режим обновления.");
                // Контроль версии программы                    
                listResult.Items.Add("Контроль версии");
                // VER from the file header is sent for the device to compare. On rejection the
                // version text is appended to the last log line.
                ack = GetAnswer(CreateNewCom(Commands.CheckVersPO, VER));   // Контроль версии
                if (!AnalAnswer(ack, "Проверка версии"))
                {
                    listResult.Items[this.listResult.Items.Count - 1] += System.Text.Encoding.ASCII.GetString(VER);
                    return;
                }
                listResult.Items[this.listResult.Items.Count - 1] += " - Ok";
                System.Threading.Thread.Sleep(500);
                // стирание памяти
                listResult.Items.Add("Очистка кодовой памяти");
                // Timeouts are restored before the answer is analysed, so they are back to the
                // se_TO value even when erasing fails.
                IoStream.WriteTimeout = IoStream.ReadTimeout = 25000; // Поставить Time_Out время на запись так как работ много по записи большого количества байт  
                ack = GetAnswer(CreateNewCom(Commands.ClearMemory));// Стирание памяти команда 
                IoStream.WriteTimeout = IoStream.ReadTimeout = Time_Out; //  вернуть обратно
                if (!AnalAnswer(ack, "Очистка кодовой памяти"))
                {
                    listResult.Items[this.listResult.Items.Count - 1] += " Что-то пошло не так...";
                    return;
                }
                listResult.Items[this.listResult.Items.Count - 1] += " - Ok";
            }
            System.Threading.Thread.Sleep(1000);

            #region прошивка
            // Вычисление количества блоков
            int AmountBlocks = (_dump.Length - 24) / blockSize;
            // AmountBlocks uses the enlarged blockSize from ControlFW. Each block is copied from
            // offset 24 + i * blockSize, so with 281-byte blocks block 2 starts at byte 586.
            progressFW.Maximum = AmountBlocks;
            byte[][] Arrays = new byte[AmountBlocks][];
            // On a resume the progress bar starts at the block index already reached.
            progressFW.Value = (int)numIndFW.Value;  // Корректируем стартовый номер записанного блока
            for (int i = 0; i < AmountBlocks; i++)
            {
                Arrays[i] = new byte[blockSize];
                Array.Copy(_dump, i * blockSize + 24, Arrays[i], 0, blockSize);
            }
            // With the speed option checked, the device is asked to change its UART speed. Only on
            // an accepted answer is the local port closed, switched to 57600 and reopened; a
            // rejected answer leaves the local port at its old speed.
            if (ch_SpeedPlus.Checked)
            {
                ack = GetAnswer(CreateNewCom(Commands.TempSpeedUART, new byte[] { 0x09, 0xFF, 0x09 })); // Установка скорости Uart
                if (AnalAnswer(ack, "Увеличение скорости обмена до 57600"))
                {
                    IoStream.Close();
                    IoStream.SpeedPort = 57600;
                    System.Threading.Thread.Sleep(500);
                    IoStream.Open();
                }
                System.Threading.Thread.Sleep(1500);
            }
            // Цикл записи
            for (int i = (int)numIndFW.Value; i < AmountBlocks; i++)
            {
                // numIndFW tracks the block being sent, which is the resume point if the run
                // stops.
                numIndFW.Value = i;
                listResult.Items.Add("Передача блока: " + (i + 1));
                listResult.SelectedIndex = listResult.Items.Count - 1;
                ack = GetAnswer(CreateNewCom(Commands.WriteBlock, Arrays[i]));
                
                // A failed block triggers these steps: restore the address, probe the link with up
                // to ten version checks 50 ms apart, then resend the block once. A second failure
                // ends the run with numIndFW still on this block.
                if (!AnalAnswer(ack, "Запись блока"))
                {
                    // Действия при ошибках передачи блока
                    // 1. Восстановить параметры обмена на компьютере
                      Smart.NetAdress = old_adr;
                    // A single successful version check sets j to 100 and ends the loop. A failed
                    // check is repeated; the tenth failure ends the run.
                    for (int j = 0; j < 10; j++) // Цикл завершить безуспешно
                    {
                        System.Threading.Thread.Sleep(50);
                        ack = GetAnswer(CreateNewCom(Commands.CheckVersPO, VER));   // Контроль версии  
                        if (!AnalAnswer(ack, "Попытка восстановления связи"))
                        {
                            listResult.Items[listResult.Items.Count - 1] += (j+1) + " Попытка восстановления связи";
                            // Returning on the tenth failed probe skips the resend.
                            if (j == 9) return;
                        }
                        else j = 100;// Есть связь можно передавать относительно удачно
                    }
                    listResult.Items[this.listResult.Items.Count - 1] += " - Ошибка при передаче блока";
                    listResult.Items.Add("Повторная передача блока: " + (i + 1));
                    listResult.SelectedIndex = listResult.Items.Count - 1;
                    System.Threading.Thread.Sleep(500);
                    // DoEvents keeps the form responsive and the log visible during the long loop,
                    // and handlers of other controls can also run here.
                    Application.DoEvents();
                    ack = GetAnswer(CreateNewCom(Commands.WriteBlock, Arrays[i]));
                    if (!AnalAnswer(ack, "Запись блока"))
                    {
                        listResult.Items[this.listResult.Items.Count - 1] += " - Ошибка при повторной передаче блока. Прекращение прошивки.";
                        return;
                    }
                }
                listResult.Items[this.listResult.Items.Count - 1] = listResult.Items[this.listResult.Items.Count - 1] + " - Ok";
                
                progressFW.Increment(1);
                System.Threading.Thread.Sleep(50);
                Application.DoEvents();
            }
            #endregion прошивка

            #region выход из лоадера
            listResult.Items.Add("Блоки переданы - Ok");
            System.Threading.Thread.Sleep(300);
            // The final command carries LEN as 4 bytes followed by crc16 as 2 bytes, both taken
            // from the file header.
            b = BitConverter.GetBytes(LEN).Concat(BitConverter.GetBytes(crc16)).ToArray();
            ack = GetAnswer(CreateNewCom(Commands.EndOfUpdate, b));  // End
            listResult.Items.Add("Контроль блоков на устройстве");
            listResult.SelectedIndex = listResult.Items.Count - 1;
            if (!AnalAnswer(ack, "Контроль блоков на устройстве"))
            {
                // ack is null when no answer came, so the code is read with ?. and the line then
                // ends with an empty code.
                listResult.Items[listResult.Items.Count - 1] += "Ошибка. Код:"+ ack?.Code;
                listResult.SelectedIndex = listResult.Items.Count - 1;
            }
            else
            {
                listResult.Items[this.listResult.Items.Count - 1] = listResult.Items[this.listResult.Items.Count - 1] + " Ok";
                listResult.Items.Add("Обновление успешно завершено.");
                listResult.SelectedIndex = listResult.Items.Count - 1;
                // Only a successful check resets the resume index, puts back the saved port speed
                // and closes the port. After a failed check numIndFW stays on the last block and
                // the port stays open.
                numIndFW.Value = 0;
                
                lnumIndFW.Visible = numIndFW.Visible = false;
                if (ch_SpeedPlus.Checked)
                {
                    IoStream.SpeedPort = SpeedPort;
                }
                IoStream.Close();
            }
            #endregion выход из лоадера
        }
        /// <summary>
        /// Sends ExitFromLoader and ignores the answer.
        /// </summary>
        private void b_EndLoader_Click(object sender, EventArgs e)
        {
            GetAnswer(CreateNewCom(Commands.ExitFromLoader));
        }
        // взятие версии и типа доступа
        private void b_CurVersPO_Click(object sender, EventArgs e)
        {
            // Builds a fresh SmartOn from the password and address fields with AccType null, then
            // reads the software version without opening access. The version is decoded with enc8.
            // Firmware start is enabled only when the answer is accepted; otherwise Smart.Version
            // stays unset, which bStartFirmware treats as failure.
            if (IoStream == null)
            {
                CreateIOS();
            }

            Smart = new Argo.Devices.SmartOn.SmartOn();
            Smart.DefPass = Pass.Text;
            Smart.NetAdress = (byte)se_DefAdr.Value;
            Smart.AccType = null; 
            Bin2 ack = GetAnswer(CreateNewCom(Commands.GetVersionSoftware));
            if (AnalAnswer(ack, "Определение версии прибора", 0))
            {
                CurrentVersPO = enc8.GetString(ack.Data);
                tbCurVersion.Text = CurrentVersPO;
                Smart.Version = CurrentVersPO;
                bStartFirmware.Enabled = true;
            }
            else
            {
                tbCurVersion.Text = "Неопр.";
                bStartFirmware.Enabled = false;
            }

        }
        private void CreateIOS()
        {
            // The selected connection tab chooses COM port or socket. For COM, port, speed and
            // format must all be selected; otherwise a message is shown and the method returns
            // before closing or replacing IoStream, so callers check IoStream for null afterwards.
            if (tc_Connect.SelectedTabPage == P_COM)
            {
                ch_SpeedPlus.Visible = true;
                TypeConnect = ConnectionType.COMPort;
                if (c_COM.SelectedIndex == -1 || c_Speed.SelectedIndex == -1 || c_FormCom.SelectedIndex == -1) { MessageBox.Show("Не все параметры связи указаны.", "Контроль прараметров связи"); return; }
                if (IoStream != null) IoStream.Close();
                IoStream = new Argo.IOStream(Argo.ConnectionType.COM,
                 c_COM.Properties.Items[c_COM.SelectedIndex].ToString() // NamePort
                    , int.Parse(c_Speed.Properties.Items[c_Speed.SelectedIndex].ToString()), (int)se_TO.Value, (int)se_TO.Value,  // SpeedPort
                    c_FormCom.Properties.Items[c_FormCom.SelectedIndex].ToString());
            }
            else
            {
                ch_SpeedPlus.Visible = false;
                TypeConnect = ConnectionType.Socket;
                IP = ip1.Value.ToString() + "." + ip2.Value.ToString() + "." + ip3.Value.ToString() + "." + ip4.Value.ToString();
                IPPort = (int)s_IPPort.Value;
                if (IoStream != null) IoStream.Close();
                // The socket does not use the port format, so none need be selected.
                IoStream = new Argo.IOStream(Argo.ConnectionType.Socket, IP, IPPort, (int)se_TO.Value, (int)se_TO.Value,
                        c_FormCom.SelectedItem?.ToString());
            }
            // Every new stream is created with ConstantlyListen off.
            IoStream.ConstantlyListen = false;

        }

        /// <summary>
        /// Строка в лог StatusList и в строку состояния; ошибки помечаются.
        /// </summary>
        public void PrintStatus(string message, bool isError = false)
        {
            // The log line gets a time stamp and, for errors, a prefix, while the status bar shows
            // the bare message. Both controls are refreshed at once, so the text appears even
            // while a long handler keeps the UI thread busy.
            StatusList.Items.Add(DateTime.Now.ToString("HH:mm:ss ") + (isError ? "Ошибка: " : "") + message);
            StatusList.SelectedIndex = StatusList.Items.Count - 1;
            StatusList.Refresh();
            l_Status.Text = message;
            statusStrip1.Refresh();
        }

        /// <summary>
        /// Один обмен с устройством. Канал открывается сам; null - ответа нет.
        /// </summary>
        public Bin2 GetAnswer(Bin2 com, bool waitAnswer = true)
        {
            // Any exception, including one from a null Smart or a failed exchange, is reported
            // through PrintStatus and turned into a null answer. Callers pass that null on to
            // AnalAnswer.
            try
            {
                if (IoStream == null) CreateIOS();
                return Smart.Query_Execution(IoStream, com, waitAnswer) as Bin2;
            }
            catch (Exception ex)
            {
                PrintStatus(ex.Message, true);
                return null;
            }
        }

        // Открытие доступа: для разработчика через модуль расширения, иначе паролем.
        private bool OpenAccess(out string msg)
        {
            // Developer access (TAcc index 2 with DMethods present) goes through OpenConnect2,
            // which also returns the address the device answered on. That address replaces
            // Smart.NetAdress. All other cases use SmartOn password access.
            if (DMethods != null && TAcc.SelectedIndex == 2)
            {
                byte adr;
                string info;
                bool ok = DMethods.OpenConnect2(IoStream, (byte)se_DefAdr.Value, out msg, out adr, out info);
                Smart.NetAdress = adr;
                return ok;
            }
            return Smart.OpenConnect(IoStream, out msg);
        }

        /// <summary>
        /// Готовит канал к обмену: открывает порт и, если доступ истек, открывает его снова.
        /// </summary>
        public bool OpenCon()
        {
            // Tag "1" is set only by a successful b_Connect_Click. When Smart.OpenExchange is
            // already true, access is not reopened; otherwise OpenAccess runs, and on failure its
            // message is logged as an error with the port left open.
            if (b_Connect.Tag.ToString() != "1")
            {
                PrintStatus("Устройство не подключено", true);
                return false;
            }
            if (IoStream == null) CreateIOS();
            if (IoStream == null || !IoStream.Open())
            {
                PrintStatus("Порт не открылся", true);
                return false;
            }
            string msg;
            if (Smart.OpenExchange || OpenAccess(out msg)) return true;
            PrintStatus(msg, true);
            return false;
        }

        /// <summary>
        /// Подключение и отключение. Вызов из кода (не кнопкой) всегда означает отключение.
        /// </summary>
        private void b_Connect_Click(object sender, EventArgs e)
        {
            // A call from code passes a sender other than the button, so it takes the disconnect
            // branch, as does a press while connected with Tag "1".
            if (b_Connect.Tag.ToString() == "1" || sender != b_Connect)
            {
                if (IoStream != null) IoStream.Close();
                Smart.OpenExchange = false;
                Connected = false;
                b_Connect.Tag = "0";
                b_Connect.Text = "Подключить";
                ConStatus.Text = "Нет подключения";
                SetAccess2Control();
                return;
            }
            // Connecting builds a new stream and SmartOn from the form settings and opens access.
            // On failure the port is closed and Tag stays "0", so OpenCon keeps refusing.
            CreateIOS();
            if (IoStream == null) return;
            Smart = new Argo.Devices.SmartOn.SmartOn();
            Smart.DefPass = Pass.Text;
            Smart.NetAdress = (byte)se_DefAdr.Value;
            Smart.AlwaysFF = ch_AlwaysFF.Checked;
            Smart.AccType = (Argo.Devices.SmartOn.SmartOn.AccessType)(byte)TAcc.SelectedIndex;
            string msg;
            if (!OpenAccess(out msg))
            {
                PrintStatus(msg, true);
                IoStream.Close();
                return;
            }
            PrintStatus(msg);
            if (!string.IsNullOrEmpty(Smart.Version)) CurrentVersPO = Smart.Version;
            Connected = true;
            b_Connect.Tag = "1";
            b_Connect.Text = "Отключить";
            // After access, three values are read in order over the same open port: the device
            // type, the default UART byte, and, for device type index 0 with access level above 0,
            // the reserve configuration flag. The port is closed afterwards.
            TypeDevice = GetDeviceType();
            Bin2 ans = GetAnswer(CreateNewCom(Commands.ReadDefUART));
            if (AnalAnswer(ans, "Опрос канала связи", 1)) DefUART = ans.Data[0];
            if (c_TypeDev.SelectedIndex == 0 && TAcc.SelectedIndex > 0)
            {
                // Бит 16 состояния конфигурации: предусмотрена резервная конфигурация.
                ans = GetAnswer(CreateNewCom(Commands.ReadStatusMap));
                // For example, Data[2] = 0x03 has bit 0 set, so IsReservConfig becomes true. A
                // rejected answer gives false without reading Data.
                IsReservConfig = AnalAnswer(ans, "Опрос состояния конфигурации", 3) && (ans.Data[2] & 1) != 0;
            }
            ConStatus.Text = "Подключено: " + TAcc.Text + ", адрес " + Smart.NetAdress + ", ПО " + CurrentVersPO;
            IoStream.Close();
            SetAccess2Control();
        }

        /// <summary>
        /// Passes the bytes 01 02 03 04 through coder twice with the same key bytes taken from the
        /// constant. It then shows the input, the first result and the second result side by side.
        /// </summary>
        private void testToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // шифрование и дешифрование
            string tx = "01020304";
            byte[] _kk = Argo.Utils.HexStringToBytes(tx);
            byte[] code = coder(_kk, BitConverter.GetBytes(855417092));
            string txt = BytesToHexString(code);
            _kk = Argo.Utils.HexStringToBytes(txt);
            code = coder(_kk, BitConverter.GetBytes(855417092));
            string ccc = BytesToHexString(code);
            MessageBox.Show(tx + " " + txt + " " + ccc);
        }



        #endregion обновление ПО

        #region Установка флагов калибровки
        /// <summary>
        /// Sub-command 0x07 reads the calibration flags. Bits 0, 1 and 2 of the first byte map to
        /// Flag_A, Flag_B and Flag_RTC, since BitArray numbers bits from the low bit of byte 0.
        /// </summary>
        private void b_ReadFlagsCalibr_Click(object sender, EventArgs e)
        {
            if (!OpenCon()) return; // Порт не открылся
            Bin2 ack = GetAnswer(CreateNewCom(Commands.CalibrInOut, new byte[] { 0x07 }));
            if (AnalAnswer(ack, "Чтение флагов калибровки", 1))  // Не больше одного байта
            {
                BitArray b = new BitArray(ack.Data);
                Flag_A.Checked = b[0];
                Flag_B.Checked = b[1];
                Flag_RTC.Checked = b[2];

                PrintStatus("Флаги калибровки прочитаны");
                ReadCalibrAll = true;
            }
            else ReadCalibrAll = false;
            IoStream.Close();

        }

        /// <summary>
        /// Packs the three flags into the low bits of one byte, with the other five bits zero, and
        /// sends it after sub-command 0x08. With Flag_A and Flag_RTC checked the byte is 0x05, so
        /// the payload is 08 05.
        /// </summary>
        private void b_WriteFlagsCalibr_Click(object sender, EventArgs e)
        {
            if (!OpenCon()) return; // Порт не открылся
            byte[] bb = new byte[1];
            BitArray b = new BitArray(bb);
            b[0] = Flag_A.Checked;
            b[1] = Flag_B.Checked;
            b[2] = Flag_RTC.Checked;
            b.CopyTo(bb, 0);
            Bin2 ack = GetAnswer(CreateNewCom(Commands.CalibrInOut, new byte[] { 0x08, bb[0] }));
            if (AnalAnswer(ack, "Запись флагов калибровки")) 
            {
                PrintStatus("Флаги калибровки записаны");
            }

            IoStream.Close();
        }
        #endregion

        /// <summary>
        /// When ch_AlwaysFF is checked, the address field is set to 255 and locked. Unchecking
        /// unlocks it but keeps 255.
        /// </summary>
        private void ch_AlwaysFF_CheckedChanged(object sender, EventArgs e)
        {
            se_DefAdr.Enabled = !ch_AlwaysFF.Checked;
            if (ch_AlwaysFF.Checked) se_DefAdr.Value = 255;
        }


        /// <summary>
        /// The selected item text is parsed as the buffer size, and with no selection BufferSize
        /// falls back to 1000. Int32.Parse throws on text that is not a number.
        /// </summary>
        private void MaxBufferSize_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (MaxBufferSize.SelectedIndex > -1)
                BufferSize = Int32.Parse(MaxBufferSize.Properties.Items[MaxBufferSize.SelectedIndex] as string);
            else BufferSize = 1000;
        }
    }
}
