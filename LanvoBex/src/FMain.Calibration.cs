/*
 * Form handlers for calibration, frame files and device settings. They talk to the device through
 * one pattern: OpenCon opens IoStream, a command from CreateNewCom goes out through GetAnswer, and
 * the handler closes IoStream itself. Calibration values pass from device answers into hex text
 * boxes, from there into numeric editors, and between those editors and a .cal XML file; the
 * ReadCalibrAll flag reports whether the last parse succeeded. Frame handlers edit the shared
 * Data.Frames table, whether by XML file, generated SIMCOM rows or an imported template. FR_Tree
 * is then brought into line, either node by node or by ReadCrateFramesTree.
 */
using Argo.Protocols;
using static Argo.Utils;
using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.Xml;

namespace LanvoBex
{
    public partial class FMain : Form
    {

        #region "КНОПКИ КАЛИБРОВКИ"

        #region "Сохранить в файл"

        /// <summary>
        /// Saving needs a full, fresh set of values, so the editors are filled from the device
        /// first and written to the file only after that.
        /// </summary>
        private void b_SaveCalibr_Click(object sender, EventArgs e)
        {
            // The connection is opened only to read the serial number, which becomes the default
            // file name. It is closed before the channel reads because ReadCalibrChannel opens its
            // own connection through OpenCon.
            if (!OpenCon()) return;
            string SNtext = "";
            Bin2 Answ = GetAnswer(CreateNewCom(Commands.GetSN), true);
            // The serial number is the first four answer bytes read as UInt32 in machine byte
            // order; on a little-endian machine, bytes 39 30 00 00 give 12345. If the check fails,
            // SNtext stays empty and the dialog offers no default name.
            if (AnalAnswer(Answ, "Опрос серийного номера устройства", 4, true)) { SNtext = (t_SN.Text = BitConverter.ToUInt32(Answ.Data, 0).ToString()); }
            IoStream.Close();

            bool OK = true;
            // Each read step clears ReadCalibrAll, and only a successful parse sets it true again.
            // Testing it after every call therefore stops the chain at the first step that fails.
            ReadCalibrAll = false;
            b_ReadA_Click(sender, e);
            if (ReadCalibrAll)
            {
                b_ReadB_Click(sender, e);
                if (ReadCalibrAll)
                {
                    b_ReadRTC_Click(sender, e);
                    if (ReadCalibrAll) { b_ReadFlagsCalibr_Click(sender, e); }
                    else OK = false;
                }
                else OK = false;
            }
            else OK = false;
            // Nothing is written unless channel A, channel B and RTC were all read in this
            // session.
            if (!OK) { MessageBox.Show("Не прошел полный опрос параметров калибровки. Сохранение прервано.", "Внимание"); return; }

            SaveFileDialog saveFileDialog1 = new SaveFileDialog();
            // The dialog appends the .cal extension to the serial-number name.
            saveFileDialog1.DefaultExt = ".cal";
            saveFileDialog1.Filter = "CAL files (.cal)|*.cal";
            saveFileDialog1.FileName = SNtext;
            if (saveFileDialog1.ShowDialog() != DialogResult.OK) { PrintStatus("Сохранение калибровок в файл - отмена", false); return; }

            string fileName = saveFileDialog1.FileName;
            // A stub document with an empty root "head" is written first and then reloaded, so
            // XmlDocument has a root element to append to.
            XmlTextWriter xml = new XmlTextWriter(fileName, Encoding.UTF8);
            xml.WriteStartDocument();
            xml.WriteStartElement("head");
            xml.WriteEndElement();
            xml.Close();

            XmlDocument doc = new XmlDocument();
            doc.Load(fileName);
            // All values go into one Calibr element as attributes. ReadCalibr looks them up by
            // exactly these names, so a rename here must be mirrored there.
            XmlNode node = doc.CreateElement("Calibr");
            doc.DocumentElement.AppendChild(node);
            XmlAttribute att;

            att = doc.CreateAttribute("cA1");
            att.Value = cA1.Value.ToString();
            node.Attributes.Append(att);
            att = doc.CreateAttribute("cA2");
            att.Value = cA2.Value.ToString();
            node.Attributes.Append(att);
            att = doc.CreateAttribute("cA3");
            att.Value = cA3.Value.ToString();
            node.Attributes.Append(att);
            att = doc.CreateAttribute("cA4");
            att.Value = cA4.Value.ToString();
            node.Attributes.Append(att);
            att = doc.CreateAttribute("cA5");
            att.Value = cA5.Value.ToString();
            node.Attributes.Append(att);
            att = doc.CreateAttribute("cA6");
            att.Value = cA6.Value.ToString();
            node.Attributes.Append(att);
            att = doc.CreateAttribute("cA7");
            att.Value = cA7.Value.ToString();
            node.Attributes.Append(att);
            att = doc.CreateAttribute("cA8");
            att.Value = cA8.Value.ToString();
            node.Attributes.Append(att);
            att = doc.CreateAttribute("cA9");
            att.Value = cA9.Value.ToString();
            node.Attributes.Append(att);
            att = doc.CreateAttribute("cA10");
            att.Value = cA10.Value.ToString();
            node.Attributes.Append(att);
            att = doc.CreateAttribute("cA11");
            att.Value = cA11.Value.ToString();
            node.Attributes.Append(att);
            att = doc.CreateAttribute("cA12");
            att.Value = cA12.Value.ToString();
            node.Attributes.Append(att);

            att = doc.CreateAttribute("cB1");
            att.Value = cB1.Value.ToString();
            node.Attributes.Append(att);
            att = doc.CreateAttribute("cB2");
            att.Value = cB2.Value.ToString();
            node.Attributes.Append(att);
            att = doc.CreateAttribute("cB3");
            att.Value = cB3.Value.ToString();
            node.Attributes.Append(att);
            att = doc.CreateAttribute("cB4");
            att.Value = cB4.Value.ToString();
            node.Attributes.Append(att);
            att = doc.CreateAttribute("cB5");
            att.Value = cB5.Value.ToString();
            node.Attributes.Append(att);
            att = doc.CreateAttribute("cB6");
            att.Value = cB6.Value.ToString();
            node.Attributes.Append(att);
            att = doc.CreateAttribute("cB7");
            att.Value = cB7.Value.ToString();
            node.Attributes.Append(att);
            att = doc.CreateAttribute("cB8");
            att.Value = cB8.Value.ToString();
            node.Attributes.Append(att);
            att = doc.CreateAttribute("cB9");
            att.Value = cB9.Value.ToString();
            node.Attributes.Append(att);

            att = doc.CreateAttribute("RTC");
            att.Value = RTC.Value.ToString();
            node.Attributes.Append(att);
            // The attribute is named BKP_RTCCR even though the control is BKT_RTCCR; ReadCalibr
            // uses the same attribute name.
            att = doc.CreateAttribute("BKP_RTCCR");
            att.Value = BKT_RTCCR.Value.ToString();
            node.Attributes.Append(att);
            att = doc.CreateAttribute("RTC_PREDIV_A");
            att.Value = RTC_Ass.Value.ToString();
            node.Attributes.Append(att);
            att = doc.CreateAttribute("RTC_PREDIV_S");
            att.Value = RTC_Sin.Value.ToString();
            node.Attributes.Append(att);
            att = doc.CreateAttribute("RTC_CAL");
            att.Value = RTC_CalibrValue.Value.ToString();
            node.Attributes.Append(att);

            // Flags are stored as "1" or "0", and the loader treats anything other than "1" as
            // unchecked.
            att = doc.CreateAttribute("Flag_A");
            att.Value = Flag_A.Checked ? "1" : "0";
            node.Attributes.Append(att);
            att = doc.CreateAttribute("Flag_B");
            att.Value = Flag_B.Checked ? "1" : "0";
            node.Attributes.Append(att);
            att = doc.CreateAttribute("Flag_RTC");
            att.Value = Flag_RTC.Checked ? "1" : "0";
            node.Attributes.Append(att);

            // Saving overwrites the stub file written above.
            doc.Save(fileName);

            PrintStatus("Сохранение калибровок в файл " + fileName + " - успешно", false);

        }

        #endregion

        #region "Загрузить из файла"

        /// <summary>
        /// Fills the editors from a .cal file without sending anything to the device. It returns
        /// false on cancel, on a missing file, or on any exception while parsing, and true
        /// otherwise.
        /// </summary>
        private bool ReadCalibr()
        {
            if (!OpenCon()) return false;
            string SNtext = "";
            Bin2 Answ = GetAnswer(CreateNewCom(Commands.GetSN), true);
            // As in b_SaveCalibr_Click, the serial number only supplies the default file name;
            // here ".cal" is added explicitly.
            if (AnalAnswer(Answ, "Опрос серийного номера устройства", 4, true)) { SNtext = (t_SN.Text = BitConverter.ToUInt32(Answ.Data, 0).ToString()); }
            IoStream.Close();

            OpenFileDialog openFileDialog1 = new OpenFileDialog();
            openFileDialog1.DefaultExt = ".cal";
            openFileDialog1.Filter = "CAL files (.cal)|*.cal";
            openFileDialog1.FileName = SNtext + ".cal";
            if (openFileDialog1.ShowDialog() != DialogResult.OK) { PrintStatus("Чтение калибровок из файла - отмена", false); return false; }

            string fileName = openFileDialog1.FileName;

            if (!File.Exists(fileName)) { PrintStatus("Указанный файл не найден", false); return false; }

            XmlTextReader reader = null;
            try
            {
                reader = new XmlTextReader(fileName);
                // Turning off the resolver keeps external resources named in the file from being
                // fetched while it is read.
                reader.XmlResolver = null;
                while (reader.Read())
                {
                    if (reader.NodeType == XmlNodeType.Element)
                    {
                        // Every Calibr element found is applied in turn, so in a file with several
                        // of them the last one wins.
                        if (reader.Name.Equals("Calibr"))
                        {
                            // int.Parse throws on a missing or non-numeric attribute, and the
                            // catch then returns false. Editors assigned before the failure keep
                            // their new values.
                            cA1.Value = int.Parse(reader.GetAttribute("cA1"));
                            cA2.Value = int.Parse(reader.GetAttribute("cA2"));
                            cA3.Value = int.Parse(reader.GetAttribute("cA3"));
                            cA4.Value = int.Parse(reader.GetAttribute("cA4"));
                            cA5.Value = int.Parse(reader.GetAttribute("cA5"));
                            cA6.Value = int.Parse(reader.GetAttribute("cA6"));
                            cA7.Value = int.Parse(reader.GetAttribute("cA7"));
                            cA8.Value = int.Parse(reader.GetAttribute("cA8"));
                            cA9.Value = int.Parse(reader.GetAttribute("cA9"));
                            cA10.Value = int.Parse(reader.GetAttribute("cA10"));
                            cA11.Value = int.Parse(reader.GetAttribute("cA11"));
                            cA12.Value = int.Parse(reader.GetAttribute("cA12"));

                            cB1.Value = int.Parse(reader.GetAttribute("cB1"));
                            cB2.Value = int.Parse(reader.GetAttribute("cB2"));
                            cB3.Value = int.Parse(reader.GetAttribute("cB3"));
                            cB4.Value = int.Parse(reader.GetAttribute("cB4"));
                            cB5.Value = int.Parse(reader.GetAttribute("cB5"));
                            cB6.Value = int.Parse(reader.GetAttribute("cB6"));
                            cB7.Value = int.Parse(reader.GetAttribute("cB7"));
                            cB8.Value = int.Parse(reader.GetAttribute("cB8"));
                            cB9.Value = int.Parse(reader.GetAttribute("cB9"));

                            // The RTC values go through GetAttributeMy, so older files without
                            // these attributes still load and those editors get 0.
                            RTC.Value = GetAttributeMy(reader.GetAttribute("RTC"));
                            BKT_RTCCR.Value = GetAttributeMy(reader.GetAttribute("BKP_RTCCR"));
                            RTC_Ass.Value = GetAttributeMy(reader.GetAttribute("RTC_PREDIV_A"));
                            RTC_Sin.Value = GetAttributeMy(reader.GetAttribute("RTC_PREDIV_S"));
                            RTC_CalibrValue.Value = GetAttributeMy(reader.GetAttribute("RTC_CAL"));

                            // A missing flag attribute compares unequal to "1" and leaves the box
                            // unchecked.
                            Flag_A.Checked = reader.GetAttribute("Flag_A") == "1";
                            Flag_B.Checked = reader.GetAttribute("Flag_B") == "1";
                            Flag_RTC.Checked = reader.GetAttribute("Flag_RTC") == "1";
                        }
                    }
                }
                reader.Close();
                return true;
            }
            catch { if (reader != null) reader.Close(); return false; }

        }

        /// <summary>
        /// Turns any input int.Parse cannot accept into 0: null, "abc" and an out-of-range
        /// "99999999999" all give 0, while "12" gives 12.
        /// </summary>
        private int GetAttributeMy(string _val)
        {
            try
            {
                if (_val == null) return 0;
                return int.Parse(_val);
            }
            catch { return 0; }
        }


        private void b_LoadCalibr_Click(object sender, EventArgs e)
        {
            // Success here only means the form was filled; the message tells the user to write the
            // values to the device by the usual means.
            if (ReadCalibr()) MessageBox.Show("Считывание параметров калибровки прошло успешно. Запись параметров в устройство производится штатными средствами.", "Чтение из файла");
            else MessageBox.Show("При чтении параметров калибровки из файла произошел сбой. Возможно файл имел неправильный формат.", "Чтение из файла");
        }

        #endregion

        #region "Выключить режим калибровки"

        // Режим калибровки (0x42) выключает библиотека: режим, отличный от нормального, сбрасывается в 0.
        private void b_CalibrOff_Click(object sender, EventArgs e)
        {
            if (!OpenCon()) return;
            // The connection is closed whatever the library returns.
            if (Smart.UnSetVerification(IoStream)) PrintStatus("Режим калибровки выключен");
            else PrintStatus("Режим калибровки не выключен", true);
            IoStream.Close();
        }

        #endregion

        #region "Чтение каналов A и B"

        // Калибровка канала читается запросом [0, канал], как у каналов ССЧ; ответ разбирается так
        // же, как строка HEX: 48 байт для канала A и 36 для B.
        private void b_ReadA_Click(object sender, EventArgs e)
        {
            ReadCalibrChannel(0, 48, HEX_A, b_HEX_A_Click, "Чтение калибровки канала A");
        }

        private void b_ReadB_Click(object sender, EventArgs e)
        {
            ReadCalibrChannel(1, 36, HEX_B, b_HEX_B_Click, "Чтение калибровки канала B");
        }

        /// <summary>
        /// Sends CalibrInOut with payload [0, channel] and checks the answer length. It shows the
        /// data as hex and then calls the parser for that box, which alone sets ReadCalibrAll. The
        /// byte counts match the parser checks: 48 bytes give 96 hex characters for A, and 36 give
        /// 72 for B.
        /// </summary>
        private void ReadCalibrChannel(byte channel, int len, DevExpress.XtraEditors.TextEdit hex, EventHandler parse, string operName)
        {
            // Cleared before OpenCon, so a failed connection also leaves the flag false for
            // b_SaveCalibr_Click.
            ReadCalibrAll = false;
            if (!OpenCon()) return;
            Bin2 ans = GetAnswer(CreateNewCom(Commands.CalibrInOut, new byte[] { 0, channel }));
            if (AnalAnswer(ans, operName, len))
            {
                hex.Text = BytesToHexString(ans.Data);
                // The parser is called directly with this form as sender, so it reads the text
                // just written into the box.
                parse(this, EventArgs.Empty);
            }
            IoStream.Close();
        }

        #endregion

        #region "Строка ->"

        /// <summary>
        /// 96 hex characters decode to 48 bytes, that is twelve 4-byte values. Offsets 0 to 16 are
        /// read unsigned into cA1 to cA5, and offsets 20 to 44 signed into cA6 to cA12.
        /// </summary>
        private void b_HEX_A_Click(object sender, EventArgs e)
        {
            if (HEX_A.Text.Length != 96)
            {
                MessageBox.Show("Длина строки не соответствует ожидаемой", "Разбор строки");
                return;
            }
            try
            {
                byte[] Hex = HexStringToBytes(HEX_A.Text);
                cA1.Value = BitConverter.ToUInt32(Hex, 0);
                cA2.Value = BitConverter.ToUInt32(Hex, 4);
                cA3.Value = BitConverter.ToUInt32(Hex, 8);
                cA4.Value = BitConverter.ToUInt32(Hex, 12);
                cA5.Value = BitConverter.ToUInt32(Hex, 16);

                // From here on the bytes are read as signed, so FF FF FF FF at offset 20 gives cA6
                // = -1 rather than 4294967295.
                cA6.Value = BitConverter.ToInt32(Hex, 20);
                cA7.Value = BitConverter.ToInt32(Hex, 24);
                cA8.Value = BitConverter.ToInt32(Hex, 28);
                cA9.Value = BitConverter.ToInt32(Hex, 32);
                cA10.Value = BitConverter.ToInt32(Hex, 36);
                cA11.Value = BitConverter.ToInt32(Hex, 40);
                cA12.Value = BitConverter.ToInt32(Hex, 44);
                PrintStatus("Параметры калибровки канала А прочитаны", false);
                // The flag is set only after all twelve assignments succeed; any exception above
                // skips it and leaves it false.
                ReadCalibrAll = true;
            }
            catch { MessageBox.Show("Ошибка разбора строки", "Разбор строки"); }
        }

        /// <summary>
        /// Six hex characters are three bytes. The first two form RTC as UInt16 in machine byte
        /// order, and the third goes to BKT_RTCCR; bytes 34 12 01 give RTC = 4660 and BKT_RTCCR = 1
        /// on a little-endian machine.
        /// </summary>
        private void b_HEX_RTC_Click(object sender, EventArgs e)
        {
            if (HEX_RTC.Text.Length != 6)
            {
                MessageBox.Show("Длина строки не соответствует ожидаемой", "Разбор строки");
                return;
            }
            try
            {
                byte[] Hex = HexStringToBytes(HEX_RTC.Text);
                RTC.Value = BitConverter.ToUInt16(Hex, 0);
                BKT_RTCCR.Value = Hex[2];
                PrintStatus("Параметры RTC прочитаны", false);
                ReadCalibrAll = true;
            }
            catch { MessageBox.Show("Ошибка разбора строки", "Разбор строки"); }
        }

        /// <summary>
        /// 72 hex characters decode to 36 bytes, nine 4-byte values. cB1 to cB4 are read unsigned
        /// at offsets 0 to 12, and cB5 to cB9 signed at offsets 16 to 32.
        /// </summary>
        private void b_HEX_B_Click(object sender, EventArgs e)
        {
            if (HEX_B.Text.Length != 72)
            {
                MessageBox.Show("Длина строки не соответствует ожидаемой", "Разбор строки");
                return;
            }
            try
            {
                byte[] Hex = HexStringToBytes(HEX_B.Text);
                cB1.Value = BitConverter.ToUInt32(Hex, 0);
                cB2.Value = BitConverter.ToUInt32(Hex, 4);
                cB3.Value = BitConverter.ToUInt32(Hex, 8);
                cB4.Value = BitConverter.ToUInt32(Hex, 12);

                cB5.Value = BitConverter.ToInt32(Hex, 16);
                cB6.Value = BitConverter.ToInt32(Hex, 20);
                cB7.Value = BitConverter.ToInt32(Hex, 24);
                cB8.Value = BitConverter.ToInt32(Hex, 28);
                cB9.Value = BitConverter.ToInt32(Hex, 32);
                PrintStatus("Параметры калибровки канала B прочитаны", false);
                ReadCalibrAll = true;
            }
            catch { MessageBox.Show("Ошибка разбора строки", "Разбор строки"); }
        }

        #endregion

        #endregion

        #region "Параметры - сохранение-чтение фреймов из файла"

        /// <summary>
        /// Writes the whole Frames table to XML, and only when it has rows.
        /// </summary>
        private void b_SaveDistr_Click(object sender, EventArgs e)
        {
            if (Data.Frames.Count() > 0)
            {
                SaveFileDialog sfd = new SaveFileDialog();
                try
                {
                    sfd.FileName = "Рассылка";
                    sfd.DefaultExt = ".xml";
                    sfd.Filter = "Xml files (.xml)|*.xml";
                    // On cancel it returns before the success message; a write exception reports
                    // its message instead.
                    if (sfd.ShowDialog() == DialogResult.OK) Data.Frames.WriteXml(sfd.FileName);
                    else { PrintStatus("Запись фреймов в файл - отмена", false); return; }
                }
                catch (Exception ex) { PrintStatus("Запись фреймов в файл - ошибка!!!" + ex.Message, true); return; }
                PrintStatus("Запись фреймов в файл успешно", false);
            }
            else
                PrintStatus("Фреймов в текущей конфигурации не найдено", true);
        }

        /// <summary>
        /// Replaces the Frames table with the contents of an XML file.
        /// </summary>
        private void b_LoadDistr_Click(object sender, EventArgs e)
        {
            OpenFileDialog ofd = new OpenFileDialog();
            ofd.FileName = "";
            ofd.Filter = "xml|*.xml";
            if (ofd.ShowDialog() == DialogResult.OK)
            {
                try
                {
                    // The table is cleared before the read, so a file that throws leaves it empty
                    // or partly filled. The tree is not rebuilt in that case.
                    Data.Frames.Clear();
                    Data.Frames.ReadXml(ofd.FileName);
                    if (Data.Frames.Count() > 0)
                    {
                        // The tree is rebuilt only when rows were read.
                        ReCreateFramesTree();
                        PrintStatus("Чтение рассылок из файла успешно", false);
                    }
                    else
                        PrintStatus("Чтение рассылок из файла - в файле нет информации", true);
                }
                catch { PrintStatus("Чтение рассылок из файла - ошибка!!!", true); }
            }
        }

        #endregion

        #region "ИЗМЕНИТЬ СЕТЕВОЙ АДРЕС"

        /// <summary>
        /// EEPROM cell 0 holds the network address. WorkWithEEPROM with payload [0] reads it, and a
        /// one-byte answer is expected; payload [0, value] writes it, and an empty answer means
        /// success.
        /// </summary>
        private void m_ChangeNetAdr_Click(object sender, EventArgs e)
        {
            if (!OpenCon()) return;
            try
            {
                Bin2 Com = CreateNewCom(Commands.WorkWithEEPROM, new byte[1] { 0 });
                Bin2 Answ = GetAnswer(Com, true);
                if (Answ.Len == 1 && Answ.Code == 0)
                {
                    byte[] Dat = Answ.Data;
                    // The stored address must equal the one the connection was made with,
                    // se_DefAdr, before a change is offered.
                    if (Dat[0] == (byte)se_DefAdr.Value)
                    {
                        F_InpAdr Access = new F_InpAdr();
                        Access.NetAdrNew.Value = Dat[0];
                        // The OK button starts disabled and the dialog opens on the current
                        // address.
                        Access.b_Ok.Enabled = false;
                        Access.ShowDialog();
                        // Nothing is written if the user keeps the same address.
                        if (Access.DialogResult == DialogResult.OK && Access.NetAdrNew.Value != Dat[0])
                        {
                            Com = CreateNewCom(Commands.WorkWithEEPROM, new byte[2] { 0x00, (byte)Access.NetAdrNew.Value });
                            Answ = GetAnswer(Com, true);
                            if (Answ.Len == 0 && Answ.Code == 0)
                            {
                                // b_Connect_Click is called after the write; the status then tells
                                // the user to reconnect at the new address.
                                b_Connect_Click(null, null);
                                PrintStatus("Сетевой адрес изменен. Подключение прервано. Нужно переподключиться к устройству.", false);
                            }
                            else PrintStatus("Изменение сетевого адреса - устройство вернуло код ошибки " + Answ.Code.ToString(), false);
                        }
                        else PrintStatus("Изменение сетевого адреса - отменено пользователем.", false);
                    }
                    else PrintStatus("Текущий сетевой адрес не совпадает с данными, полученными при подключении.", true);
                }
                else PrintStatus("Опрос сетевого адреса устройства закончился неудачно. Код возврата=" + Answ.Code.ToString(), true);
            }
            catch { PrintStatus("Произошел непредвиденный программный сбой.", true); }
            // Also reached after the catch, so IoStream is closed on every path that got past
            // OpenCon.
            IoStream.Close();
        }

        #endregion

        #region "UART"

        private void b_WriteUART1_Click(object sender, EventArgs e)
        {
            WriteUARTAccess(1);
        }


        private void b_WriteUART2_Click(object sender, EventArgs e)
        {
            WriteUARTAccess(2);
        }

        private void b_WriteUART3_Click(object sender, EventArgs e)
        {
            WriteUARTAccess(3);
        }

        /// <summary>
        /// Uses the same WorkWithEEPROM command as the address change, with the UART number 1 to 3
        /// as the cell index. Payload [n] reads the stored parameter byte, and [n, params] writes
        /// it.
        /// </summary>
        private void WriteUARTAccess(byte UART = 1)
        {
            // Cell 0 is the network address, so 0 and anything above 3 are refused before a
            // connection is opened.
            if (UART > 3 || UART == 0) return;
            if (!OpenCon()) return;
            byte Parameters;
            switch (UART)
            {
                // The parameter byte is built by GetUARTParams from the selected indices of that
                // channel's three lists.
                case 1: Parameters = GetUARTParams(P1.SelectedIndex, F1.SelectedIndex, S1.SelectedIndex); break;
                case 2: Parameters = GetUARTParams(P2.SelectedIndex, F2.SelectedIndex, S2.SelectedIndex); break;
                default: Parameters = GetUARTParams(P3.SelectedIndex, F3.SelectedIndex, S3.SelectedIndex); break;
            }
            try
            {
                Bin2 Com = CreateNewCom(Commands.WorkWithEEPROM, new byte[1] { UART });
                Bin2 Answ = GetAnswer(Com, true);
                if (Answ.Len == 1 && Answ.Code == 0)
                {
                    byte[] Dat = Answ.Data;
                    // The device is written only when the packed byte differs and the user
                    // confirms; an equal value is reported with the error-style status.
                    if (Dat[0] != Parameters)
                    {
                        if (MessageBox.Show("Переписать параметры Канала №" + UART.ToString() + "?", "Внимание", MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
                        {
                            Com = CreateNewCom(Commands.WorkWithEEPROM, new byte[2] { UART, Parameters });
                            Answ = GetAnswer(Com, true);
                            if (Answ.Len == 0 && Answ.Code == 0) PrintStatus("Параметры канала №" + UART.ToString() + " изменены. Если вы подключены по этому каналу, то вам потребуется переподключение.", false);
                            else PrintStatus("Изменение параметров канала - устройство вернуло код ошибки " + Answ.Code.ToString(), false);
                        }
                        else PrintStatus("Изменение параметров канала - отменено пользователем.", false);
                    }
                    else PrintStatus("Заданные параметры соответствуют текущим параметрам устройства.", true);
                }
                else PrintStatus("Опрос устройства закончился неудачно. Код возврата=" + Answ.Code.ToString(), true);
            }
            catch { PrintStatus("Произошел непредвиденный программный сбой.", true); }
            IoStream.Close();
        }
        #endregion

        #region "SIMCOM SERVER"

        private void Simcom800_CheckedChanged(object sender, EventArgs e)
        {
            gr_s800.Enabled = Simcom800.Checked;
        }

        /// <summary>
        /// Adds one frame to the IniCom section as a row in Data.Frames and as a node in FR_Tree.
        /// The two therefore stay in step without a full rebuild.
        /// </summary>
        private void AddFrame(byte _newInd, byte _newId, UInt16 _pk1, UInt16 _pk2, bool _lf, UInt16 _to, UInt16 _pause, byte _tc, byte _mbi, bool _iseo, byte _eo, string _tx, string _rx)
        {
            string b_tryCount, b_ISEO, s_mbi;
            DataRow row = Data.Frames.NewRow();

            row["Sect"] = "IniCom";
            row["Ind"] = _newInd;
            row["Id"] = _newId;
            // Generated frames get 0xFF in Nframe, whereas imported frames take theirs from the
            // template.
            row["Nframe"] = 0xFF;
            row["PowerKey1"] = _pk1;
            row["PowerKey2"] = _pk2;
            row["ICO_LastFrameVar"] = _lf;
            // Timeout and pause are stored divided by 100 with truncation: 10000 gives 100, 2500
            // gives 25, 65000 gives 650, and 150 gives 1.
            row["TimeOut"] = (ushort)(_to / 100);
            row["Pause"] = (ushort)(_pause / 100);


            // Trycount is rebuilt from binary text: the last two digits of Byte2Bin(_mbi), then
            // the ISEO digit, then the last five digits of Byte2Bin(_tc). If those strings are
            // eight digits long, mbi lands in the top two bits, ISEO in bit 5, and the try count
            // in the low five bits.
            b_tryCount = Byte2Bin(_tc).Substring(3, 5);
            b_ISEO = _iseo ? "1" : "0";
            s_mbi = Byte2Bin(_mbi).Substring(6, 2);
            row["Trycount"] = Bin2Byte(s_mbi + b_ISEO + b_tryCount);

            row["Endlim"] = _eo;

            // LenTX and LenRX hold the length in bytes, half the hex text, as AddFrames stores it.
            // Casting to byte wraps any length over 255.
            string tx = Hex_ASCII_Encoding.ASCII2HEX(_tx);
            string rx = Hex_ASCII_Encoding.ASCII2HEX(_rx);
            row["LenTX"] = (byte)(tx.Length / 2);
            row["LenRX"] = (byte)(rx.Length / 2);

            row["TX"] = tx;
            row["RX"] = rx;

            // The chained assignment sets all three B flags to false.
            row["B_On"] = row["B_1"] = row["B_Last"] = false;
            Data.Frames.Rows.Add(row);
            // Changes are accepted row by row, so each added row is at once in the unchanged
            // state.
            Data.Frames.AcceptChanges();
            FR_Tree.Nodes["IniCom"].Nodes.Add(CreateNode(row));
        }

        /// <summary>
        /// Builds the SIMCOM modem start-up script as IniCom frames from the server fields on the
        /// form. Any existing IniCom frames are replaced only after the user confirms.
        /// </summary>
        private void s800_GenFrames_Click(object sender, EventArgs e)
        {
            if (FR_Tree.Nodes["IniCom"].Nodes.Count > 0)
            {
                if (MessageBox.Show("В секции <Инициализация ком.оборудования> уже есть фреймы. " +
                    "Удалить их и продолжить генерацию новых фреймов?", "Внимание!!!",
                    MessageBoxButtons.YesNo, MessageBoxIcon.Warning) != DialogResult.Yes) return;
                // Only IniCom rows are removed from the table, and only their nodes are removed
                // from the tree. Frames in other sections stay.
                Data.Frames.Select("Sect= 'IniCom'").ToList().ForEach(x => Data.Frames.Rows.Remove(x));
                Data.Frames.AcceptChanges();
                FR_Tree.Nodes["IniCom"].Nodes.Clear();
            }

            int maxInd, maxId;
            maxInd = 0; maxId = 0;
            // Compute on an empty table gives DBNull, so the guard keeps both maxima at 0 and
            // numbering starts at 1.
            if (Data.Frames.Count > 0)
            {
                maxInd = Convert.ToInt32(Data.Frames.Compute("max([Ind])", String.Empty));
                maxId = Convert.ToInt32(Data.Frames.Compute("max([Id])", String.Empty));
            }

            byte Ind, Id;
            // Ind and Id are bytes, so a maximum of 300 becomes 44, and incrementing past 255
            // wraps to 0.
            Ind = (byte)maxInd; Id = (byte)maxId;
            // Fifteen frames are added: nine in the first group, from "TEST" through DEVID, then
            // six more. The first frame and the two DEVID frames are the only ones passed true for
            // ICO_LastFrameVar.
            AddFrame(Ind = (byte)(Ind + 1), Id = (byte)(Id + 1), 0, 0, true, 10000, 100, 1, 1, false, 0x00, "TEST$0D$0A", "OK$0D$0A");
            AddFrame(Ind = (byte)(Ind + 1), Id = (byte)(Id + 1), 00000, 00000, false, 00000, 2500, 1, 0, false, 0x00, "+++", "");
            AddFrame(Ind = (byte)(Ind + 1), Id = (byte)(Id + 1), 00000, 00000, false, 01000, 100, 1, 0, false, 0x00, "AT+CIPCLOSE=1$0D", "$0A");
            AddFrame(Ind = (byte)(Ind + 1), Id = (byte)(Id + 1), 00000, 00000, false, 01000, 100, 1, 0, false, 0x00, "AT+CIPMODE=1$0D", "$0A");
            // The placeholders are filled by plain Replace. Trim strips only leading and trailing
            // whitespace, which leaves the trailing $0D in place.
            string st = "AT+CSTT=\"{0}\",\"{1}\",\"{2}\"$0D".Replace("{0}", s800_Name.Text).Replace("{1}", s800_Login.Text).Replace("{2}", s800_Pass.Text).Trim();
            AddFrame(Ind = (byte)(Ind + 1), Id = (byte)(Id + 1), 00000, 00000, false, 01000, 100, 1, 0, false, 0x00, st, "$0A");
            AddFrame(Ind = (byte)(Ind + 1), Id = (byte)(Id + 1), 00000, 00000, false, 40000, 100, 1, 0, false, 0x00, "AT+CIICR$0D", "$0A");
            AddFrame(Ind = (byte)(Ind + 1), Id = (byte)(Id + 1), 00000, 00000, false, 03000, 100, 1, 0, false, 0x00, "AT+CIFSR$0D", ".");
            st = "AT+CIPSTART=\"TCP\",\"{0}\",{1}$0D".Replace("{0}", s800_IP.Text).Replace("{1}", s800_Port.Value.ToString());
            AddFrame(Ind = (byte)(Ind + 1), Id = (byte)(Id + 1), 00000, 00000, false, 65000, 100, 1, 0, false, 0x00, st, "CONNECT$0D");
            AddFrame(Ind = (byte)(Ind + 1), Id = (byte)(Id + 1), 00000, 00000, true, 1000, 1000, 1, 0, false, 0x00, "DEVID:" + ((int)s800_DevId.Value).ToString() + "$0D$0A", "");


            // The second group repeats the modem steps from CIPMODE onward, expecting "OK$0D$0A"
            // where the first group expects "$0A". It is the only frame with non-zero PowerKey
            // values, 10000 and 44832, and the pause of 12000 is stored as 120.
            AddFrame(Ind = (byte)(Ind + 1), Id = (byte)(Id + 1), 0x2710, 0xAF20, false, 01000, 12000, 1, 0, false, 0x00, "AT+CIPMODE=1$0D", "OK$0D$0A");
            st = "AT+CSTT=\"{0}\",\"{1}\",\"{2}\"$0D".Replace("{0}", s800_Name.Text).Replace("{1}", s800_Login.Text).Replace("{2}", s800_Pass.Text).Trim();
            AddFrame(Ind = (byte)(Ind + 1), Id = (byte)(Id + 1), 00000, 00000, false, 01000, 100, 1, 0, false, 0x00, st, "OK$0D$0A");
            AddFrame(Ind = (byte)(Ind + 1), Id = (byte)(Id + 1), 00000, 00000, false, 40000, 100, 1, 0, false, 0x00, "AT+CIICR$0D", "OK$0D$0A");
            AddFrame(Ind = (byte)(Ind + 1), Id = (byte)(Id + 1), 00000, 00000, false, 03000, 100, 1, 0, false, 0x00, "AT+CIFSR$0D", ".");
            st = "AT+CIPSTART=\"TCP\",\"{0}\",{1}$0D".Replace("{0}", s800_IP.Text).Replace("{1}", s800_Port.Value.ToString());
            AddFrame(Ind = (byte)(Ind + 1), Id = (byte)(Id + 1), 00000, 00000, false, 65000, 100, 1, 0, false, 0x00, st, "CONNECT$0D");
            AddFrame(Ind = (byte)(Ind + 1), Id = (byte)(Id + 1), 00000, 00000, true, 1000, 1000, 1, 0, false, 0x00, "DEVID:" + ((int)s800_DevId.Value).ToString() + "$0D$0A", "");

            MessageBox.Show("Генерация фреймов инициализации коммуникационного оборудования завершена.", "Внимание");
        }
        #endregion

        #region "ИМПОРТ ИМПОРТНЫХ ФРЕЙМОВ"

        /// <summary>
        /// Replaces every frame with the frames of one device from an external template file, after
        /// the user picks the device and fills in template parameters.
        /// </summary>
        private void b_ImportShablon_Click(object sender, EventArgs e)
        {
            // Confirmation is asked only when frames already exist.
            if (Data.Frames.Count > 0)
                if (MessageBox.Show("При импорте фреймов из внешнего файла все существующие фреймы удаляются безвозврано.\r\n\r\nПродолжить?", "Внимание!!!",
              MessageBoxButtons.OKCancel, MessageBoxIcon.Warning) != DialogResult.OK) return;
            OpenFileDialog ofd = new OpenFileDialog();
            ofd.FileName = "";
            ofd.Filter = "xml|*.xml";
            if (ofd.ShowDialog() == DialogResult.OK)
            {
                try
                {
                    dsFr.Clear();
                    dsFr.ReadXml(ofd.FileName);
                }
                catch
                {
                    MessageBox.Show("Открытие файла - ошибка.", "Открытие файла");
                    return;
                }
            }
            else return;

            F_FramesImport FI = new F_FramesImport(dsFr);
            FI.ShowDialog();
            // If the dialog is cancelled or no device is chosen, the method returns before
            // Data.Frames is cleared, and existing frames survive.
            if (FI.DialogResult != DialogResult.OK) return;
            if (FI.cb_Devices.SelectedIndex == -1) return;

            Data.Frames.Clear();
            DataRow Drow = dsFr.Tables["TDevices"].Rows[FI.cb_Devices.SelectedIndex];
            // The frames are matched to the chosen device by its Id, compared with Id_Dev.
            DataRow[] FRows = dsFr.Tables["Frames"].Select("Id_Dev=" + Drow["Id"].ToString());
            AddFrames(FRows, FI.Gr_Params);

            ReCreateFramesTree();
            // AddFrames does not touch FR_Tree, so the tree is rebuilt afterwards.
            b_Ref_Click(sender, e);

        }

        /// <summary>
        /// Copies template rows into Data.Frames in Ind order and renumbers Id from 1 in that
        /// order. Each field goes through ToString and Parse, so a value that does not parse as the
        /// target type throws out of the loop, leaving the rows added so far in place.
        /// </summary>
        private void AddFrames(DataRow[] FRRows, DataGridView dgv)
        {
            DataRow Row;
            UInt16 Id = 1;
            // Field<UInt16> requires the template's Ind column to be typed UInt16; any other type
            // makes the sort throw.
            foreach (DataRow R in FRRows.OrderBy(r => r.Field<UInt16>("Ind")))
            {
                Row = Data.Frames.NewRow();
                Row["Id"] = Id++;
                Row["Ind"] = UInt16.Parse(R["Ind"].ToString());
                Row["Sect"] = R["Sect"].ToString();
                Row["PowerKey1"] = UInt16.Parse(R["PowerKey1"].ToString());
                Row["PowerKey2"] = UInt16.Parse(R["PowerKey2"].ToString());
                Row["TimeOut"] = UInt16.Parse(R["Timeout"].ToString());
                Row["Pause"] = UInt16.Parse(R["Pause"].ToString());
                Row["ICO_LastFrameVar"] = bool.Parse(R["ICO_LastFrameVar"].ToString());
                Row["B_On"] = bool.Parse(R["B_On"].ToString());
                Row["B_1"] = bool.Parse(R["B_1"].ToString());
                Row["B_Last"] = bool.Parse(R["B_Last"].ToString());
                Row["TryCount"] = byte.Parse(R["Trycount"].ToString());
                Row["Endlim"] = byte.Parse(R["Endlim"].ToString());
                Row["NFrame"] = byte.Parse(R["NFrame"].ToString());
                // TX and RX text passes through FindReplaceShablon with the parameter grid from
                // the import dialog before being stored.
                Row["TX"] = FindReplaceShablon(R["TX"].ToString(), dgv);
                Row["RX"] = FindReplaceShablon(R["RX"].ToString(), dgv);
                // Lengths are taken from the substituted text as half its characters: "41542B"
                // gives 3. A byte cast wraps anything over 255.
                Row["LenTX"] = (byte)(Row["TX"].ToString().Length / 2);
                Row["LenRX"] = (byte)(Row["RX"].ToString().Length / 2);
                Data.Frames.Rows.Add(Row);
                Data.Frames.AcceptChanges();
            }
        }


        #endregion
    }
}
