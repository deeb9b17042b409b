/*
 * Lets the main window move data between the form and a connected device, and decode stored file
 * bodies for display. Device handlers follow one pattern: OpenCon, send a command built by
 * CreateNewCom through GetAnswer, check the reply with AnalAnswer, then close IoStream before
 * returning. Memory reads and reserve-configuration writes are split into packets of at most
 * BufferSize bytes, each carrying a 4-byte address or offset. Database and journal edits keep the
 * SmartMap.Bl_E lists, their counters, the spin editors and the Data tables in step. OutBody and
 * GetStrVal turn the binary bodies in SmartMap.Bl_G.Files into grid rows, and the GetBytesFrom*
 * helpers turn typed text back into byte arrays.
 */
using System;
using System.Data;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using Argo.Protocols;
using Argo.Devices.SmartOn;
using static Argo.Utils;
using Argo.Checksums;

namespace LanvoBex
{
    public partial class FMain : Form
    {
        #region Search&replace в шаблонном текст.документе

        // замена шаблонов в выбранном документе: изменяет набор вводимых данных
        private string FindReplaceShablon(string _SX, DataGridView DGV)
        {
            // A null or empty document gives an empty string without going through the hex
            // conversion.
            if (string.IsNullOrEmpty(_SX)) return string.Empty;

            // The hex text is turned into characters first, because placeholders can only be
            // matched in the readable text.
            string StrRezult = Hex_ASCII_Encoding.HEX2ASCII(_SX);   // content

            foreach (DataGridViewRow DGVR in DGV.Rows)
            {
                // Each grid row is one substitution: column 2 holds the placeholder name, which is
                // wrapped in percent signs, and column 1 holds the value. For example, a row with
                // "Num" and "A1" turns every "%Num%" into "A1". An empty column 1 deletes the
                // placeholder. Rows run in grid order, so an earlier value that contains another
                // placeholder can be replaced by a later row.
                StrRezult = StrRezult.Replace("%" + DGVR.Cells[2].Value.ToString() + "%",
                    DGVR.Cells[1].Value != null ? DGVR.Cells[1].Value.ToString() : "");
            }

            // вернуть заменённ.документ обратно в виде hex-набора

            StrRezult = Hex_ASCII_Encoding.ASCII2HEX(StrRezult);
            // The result is hex again, in the same form the caller passed in.
            return StrRezult;
        }
        #endregion

        #region Работа с дампом памяти

        /// <summary>
        /// Only picks the target path. b_ReadSaveMem_Click later writes the dump to whatever
        /// t_FileName.Text holds.
        /// </summary>
        private void t_FileName_ButtonClick(object sender, DevExpress.XtraEditors.Controls.ButtonPressedEventArgs e)
        {
            SaveFileDialog sfd = new SaveFileDialog();
            sfd.FileName = t_FileName.Text;
            sfd.Filter = "bin|*.bin";
            if (sfd.ShowDialog() == DialogResult.OK)
            {
                try
                {
                    t_FileName.Text = sfd.FileName;
                }
                catch
                {
                    PrintStatus("Ошибка при выборе файла.", true);
                }
            }
        }

        /// <summary>
        /// Reads n_ByteCount bytes from n_AdrBegin in the chosen memory type, chunk by chunk. It
        /// joins the chunks and saves them to the file named in t_FileName only when every chunk
        /// succeeded.
        /// </summary>
        private void b_ReadSaveMem_Click(object sender, EventArgs e)
        {
            if (!OpenCon()) return;

            b_ReadLinesIOState.Tag = "1";

            // организовать цикл до конца транзакции.
            ushort count = (ushort)BufferSize;

            // The first request asks for the smaller of BufferSize and the total byte count.
            if (n_ByteCount.Value < BufferSize) count = (ushort)n_ByteCount.Value;

            uint adr = (uint)n_AdrBegin.Value;
            byte[] buf_adr = BitConverter.GetBytes(adr);
            byte[] buf_count = BitConverter.GetBytes(count);
            byte[] buffer = buf_adr.Concat(buf_count).ToArray();

            Commands ReadCMD; string Tip = "";

            // Index 0 selects internal SRAM, index 1 selects the ReadSRAM command labelled FRAM,
            // and any other index, including -1, falls back to EEPROM.
            switch (cb_TypeMem.SelectedIndex)
            {
                case 0:
                    ReadCMD = Commands.ReadIntSRAM;
                    Tip = "IRAM";
                    break;
                case 1:
                    ReadCMD = Commands.ReadSRAM;
                    Tip = "FRAM";
                    break;
                default:
                    ReadCMD = Commands.ReadEEPROM;
                    Tip = "EEPROM";
                    break;
            }

            Bin2 ANS; byte[] Result = new byte[0];
            // c holds the bytes not yet requested. With a total of 300 and a BufferSize of 256:
            // the first pass reads 256 at adr and leaves c at 44; the second reads 44 at adr+256
            // and leaves c at 0, which ends the loop. A total of 0 still sends one request with a
            // count of 0.
            uint c = (uint)n_ByteCount.Value;
            do
            {
                // Each request payload is the 4-byte address followed by the 2-byte count, both in
                // BitConverter's byte order.
                buf_adr = BitConverter.GetBytes(adr);
                buf_count = BitConverter.GetBytes(count);
                buffer = buf_adr.Concat(buf_count).ToArray();

                // c is reduced before the status line, so the message shows what remains after
                // this chunk.
                c -= count;
                PrintStatus("Читаем " + count.ToString() + " байт из " + Tip + ". Осталось прочитать " + c.ToString());

                ANS = GetAnswer(CreateNewCom(ReadCMD, buffer));

                // The chunk size is passed to AnalAnswer along with the reply. A failed chunk
                // aborts the whole read, and the bytes gathered so far are not saved.
                if (AnalAnswer(ANS, "Чтение данных из " + Tip, count))
                {
                    Result = Result.Concat(ANS.Data).ToArray();
                }
                else
                {
                    PrintStatus("Ошибка чтения из " + Tip, true);
                    IoStream.Close();
                    return;
                }
                adr += count;
                // The next chunk is a full buffer while at least BufferSize bytes remain;
                // otherwise it is the remainder.
                if (c >= BufferSize) count = (ushort)BufferSize;
                else count = (ushort)c;
            } while (c != 0);

            // An empty result leaves the file untouched and is reported as an error.
            if (Result.Length != 0)
            {
                Save2File(t_FileName.Text, Result);
                PrintStatus("Файл сохранен");
            }
            else PrintStatus("Прочитано 0 байт из " + Tip, true);
            IoStream.Close();
        }

        /// <summary>
        /// Asks for confirmation, then sends CloneReserv with no payload. The device itself copies
        /// its current configuration into the reserve area.
        /// </summary>
        private void m_ClonMapToReserv_Click(object sender, EventArgs e)
        {
            if (MessageBox.Show("Запустить процесс копирования текущей конфигурации устройства в резервную область?",
                "Клонирование конфигурации", MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes) return;
            if (!OpenCon()) { MessageBox.Show("Устройство не подключено"); return; }

            Bin2 ANS = GetAnswer(CreateNewCom(Commands.CloneReserv));
            if (AnalAnswer(ANS, "Клонирование конфигурации"))
            {
                PrintStatus("Клонирование конфигурации ОК");
            }
            else
            {
                PrintStatus("Клонирование конфигурации - Ошибка", true);
            }
            IoStream.Close();
        }

        /// <summary>
        /// AnalAnswer is called with 0 here. After it succeeds, the first data byte is the verdict:
        /// 0 means the reserve copy is valid, and any other value means it is not.
        /// </summary>
        private void m_CheckReserv_Click(object sender, EventArgs e)
        {
            if (!OpenCon()) { MessageBox.Show("Устройство не подключено"); return; }

            Bin2 ANS = GetAnswer(CreateNewCom(Commands.CheckReserv));
            if (AnalAnswer(ANS, "Проверка резервной конфигурации", 0))
            {
                if (ANS.Data[0] == 0) PrintStatus("Проверка резервной конфигурации ОК");
                else PrintStatus("Проверка резервной конфигурации - резервная копия не корректна", true);
            }
            else
            {
                PrintStatus("Проверка резервной конфигурации - Ошибка", true);
            }
            IoStream.Close();
        }

        /// <summary>
        /// Builds the map with CompilMap(true) and hands it to WriteReservMap. Only success is
        /// reported here, because WriteReservMap prints its own errors.
        /// </summary>
        private void m_WriteMapToReserv_Click(object sender, EventArgs e)
        {
            if (MessageBox.Show("Записать конфигурацию в резервную область памяти?",
                "Резервирование конфигурации", MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes) return;

            byte[] map = CompilMap(true);
            if (WriteReservMap(map)) PrintStatus("Запись резервной конфигурации ОК");
        }

        /// <summary>
        /// Sends the map to the reserve area as one image: a 2-byte length, the map bytes, and a
        /// Modbus CRC-16. The reserve area is cleared first. Returns true only if the clear and
        /// every packet were accepted.
        /// </summary>
        private bool WriteReservMap(byte[] map)
        {
            if (!OpenCon()) { MessageBox.Show("Устройство не подключено"); return false; }
            // Maps shorter than 131 bytes are refused after closing the connection, and no message
            // is shown.
            if (map.Length < 131) { IoStream.Close(); return false; }

            byte[] data = BitConverter.GetBytes((ushort)map.Length).Concat(map).ToArray();
            // The CRC covers the length prefix as well as the map, and its bytes are appended
            // after both.
            ModbusCRC16 cs = new ModbusCRC16(data);
            var csbytes = cs.getResultBytes();
            data = data.Concat(csbytes).ToArray();
            uint adress = 0;
            byte[] bufadr, buf;
            int k = 0;

            // Clearing must succeed before any packet is written. If it fails, nothing is sent.
            Bin2 ANS = GetAnswer(CreateNewCom(Commands.ClearReserv));
            if (!AnalAnswer(ANS, "Очистка области резервной конфигурации"))
            {
                PrintStatus("Очистка области резервной конфигурации - ошибка!!!", true);
                IoStream.Close();
                return false;
            }
            PrintStatus("Очистка области резервной конфигурации - Ok");

            // k counts packets, and adress is the byte offset of the packet in data. For 600 bytes
            // and a BufferSize of 256: packet 1 holds 256 bytes at offset 0, packet 2 holds 256 at
            // 256, and packet 3 holds 600-512=88 at 512. Then 600 > 768 is false, so the loop
            // stops.
            do
            {
                k++;
                bufadr = BitConverter.GetBytes(adress);
                if (data.Length < BufferSize * k) buf = new byte[data.Length - BufferSize * (k - 1)];
                else buf = new byte[BufferSize];
                Array.Copy(data, adress, buf, 0, buf.Length);
                adress += (uint)buf.Length;

                // Each packet starts with its 4-byte offset, so the device can place it in the
                // reserve area.
                buf = bufadr.Concat(buf).ToArray();
                // An exception while sending is handled the same way as a rejected answer: close
                // the connection and return false.
                try
                {
                    ANS = GetAnswer(CreateNewCom(Commands.WriteReserv, buf));
                    if (!AnalAnswer(ANS, "Запись резервной конфигурации в устройство"))
                    {
                        PrintStatus("Запись резервной конфигурации в устройство - ошибка!!!", true);
                        IoStream.Close();
                        return false;
                    }
                }
                catch
                {
                    PrintStatus("Запись резервной конфигурации в устройство - ошибка!!!", true);
                    IoStream.Close();
                    return false;
                }
            } while (data.Length > BufferSize * k);
            IoStream.Close();
            return true;
        }

        /// <summary>
        /// Asks for confirmation, then sends RecoveryMap. The device reloads its working
        /// configuration from the reserve copy.
        /// </summary>
        private void m_RecoveryFromRezerv_Click(object sender, EventArgs e)
        {
            if (MessageBox.Show("Восстановить текущую конфигурацию устройства из резервной копии?",
                "Восстановление конфигурации", MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes)
                return;

            if (!OpenCon()) { MessageBox.Show("Устройство не подключено"); return; }

            Bin2 ANS = GetAnswer(CreateNewCom(Commands.RecoveryMap));
            if (AnalAnswer(ANS, "Восстановление конфигурации"))
            {
                PrintStatus("Восстановление конфигурации ОК");
            }
            else
            {
                PrintStatus("Восстановление конфигурации - Ошибка", true);
            }
            IoStream.Close();
        }

        private void m_CompareMapWorkReserv_Click(object sender, EventArgs e)
        {
            if (!OpenCon()) { MessageBox.Show("Устройство не подключено"); return; }

            // No data bytes are read. An accepted answer alone is reported as the two
            // configurations matching.
            Bin2 ANS = GetAnswer(CreateNewCom(Commands.CompareMap));
            if (AnalAnswer(ANS, "Сравнение конфигурации"))
            {
                PrintStatus("Основная и резервная конфигурации совпадают");
            }
            else
            {
                PrintStatus("Сравнение конфигурации - Ошибка", true);
            }
            IoStream.Close();
        }

        /// <summary>
        /// Reads three status bytes and shows their bits as yes/no lines. Bits 0–15 describe the
        /// last configuration load, and bits 16–18 describe the reserve state.
        /// </summary>
        private void m_StatusMap_Click(object sender, EventArgs e)
        {
            if (!OpenCon()) { MessageBox.Show("Устройство не подключено"); return; }

            Bin2 ANS = GetAnswer(CreateNewCom(Commands.ReadStatusMap));
            if (AnalAnswer(ANS, "Чтение статуса конфигурации", 3))
            {
                // String i describes bit i of the reply, so the order of this array must follow
                // the device's bit numbering.
                string[] ar = new string[19]{
                "ошибка загрузки основного конфигурационного блока",
                "ошибка загрузки конфигурационного блока тарификации (A)",
                "ошибка загрузки конфигурационного блока управления дискретными выходами (B)",
                "ошибка загрузки конфигурационного блока измерителя ПКЭ (C)",
                "ошибка загрузки конфигурационного блока индикации (D)",
                "ошибка загрузки конфигурационного блока архивов (E)",
                "ошибка загрузки конфигурационного блока рассылки (F)",
                "ошибка загрузки конфигурационного блока DLMS/COSEM (G)",
                "изменения основного конфигурационного блока",
                "изменения конфигурационного блока тарификации (A)",
                "изменения конфигурационного блока управления дискретными выходами (B)",
                "изменения конфигурационного блока измерителя ПКЭ (C)",
                "изменения конфигурационного блока индикации (D)",
                "изменения конфигурационного блока архивов (E)",
                "изменения конфигурационного блока рассылки (F)",
                "изменения конфигурационного блока DLMS/COSEM (G)",
                "предусмотрено использование резервного блока конфигурации",
                "резервный блок конфигурации корректен, конфигурационные параметры загружаются из резервного блока конфигурации",
                "конфигурации основного и резервного блоков совпадают"};

                string str = "РЕЗУЛЬТАТ ПОСЛЕДНЕЙ ЗАГРУЗКИ КОНФИГУРАЦИИ:\r\n";
                // BitArray numbers bits from the lowest bit of byte 0 upward: bit i is bit i%8 of
                // byte i/8. For example, data {0x01,0x00,0x04} sets bit 0, the first load error,
                // and bit 18, the main and reserve blocks matching.
                System.Collections.BitArray arrBits = new System.Collections.BitArray(ANS.Data);
                for (int i = 0; i < 16; i++)
                {
                    str += "\r\n        " + ar[i];
                    str += (arrBits[i] == true) ? " - Да\r\n" : " - Нет\r\n";
                }

                str += "\r\nСТАТУС КОНФИГУРАЦИИ:\r\n";
                // Bits 16–18 are the three lowest bits of the third byte.
                for (int i = 16; i < 19; i++)
                {
                    str += "\r\n       " + ar[i];
                    str += (arrBits[i] == true) ? " - Да\r\n" : " - Нет\r\n";
                }
                MessageBox.Show(str, "Статус конфигурации");
            }
            else
            {
                PrintStatus("Чтение статуса конфигурации - Ошибка", true);
                IoStream.Close();
                return;
            }
            IoStream.Close();
        }

        /// <summary>
        /// Sends the same ClearReserv command that WriteReservMap sends before writing, here on its
        /// own.
        /// </summary>
        private void m_CleanReserv_Click(object sender, EventArgs e)
        {
            if (!OpenCon()) { MessageBox.Show("Устройство не подключено"); return; }

            Bin2 ANS = GetAnswer(CreateNewCom(Commands.ClearReserv));
            if (!AnalAnswer(ANS, "Очистка области резервной конфигурации"))
            {
                PrintStatus("Очистка области резервной конфигурации - ошибка!!!", true);
            }
            else PrintStatus("Очистка области резервной конфигурации - Ok");
            IoStream.Close();
        }

        #endregion

        private void m_Bin2MB_Click(object sender, EventArgs e)
        {
            // The dialog receives this form and is shown modally, so the main window waits until
            // it closes.
            F_Bin2MB F = new F_Bin2MB(this);
            F.ShowDialog();
        }

        private void isDLMS_CheckedChanged(object sender, EventArgs e)
        {
            // The two DLMS fields follow the checkbox. The parameter set is reloaded for the new
            // mode before LoadListPar refreshes the list from it.
            DLMS_Tg_Fi.Enabled = DLMS_Gister.Enabled = isDLMS.Checked;
            SmartMap.LoadBDParameters(isDLMS.Checked);
            LoadListPar();
        }

        private void CL_BDParams_ItemChecking(object sender, DevExpress.XtraEditors.Controls.ItemCheckingEventArgs e)
        {
            // Items can be checked or unchecked only while TAcc has its tab index 2 selected.
            if (TAcc.SelectedIndex != 2) e.Cancel = true;
        }

        /// <summary>
        /// Removes the selected database from the map and from Data.BD. Remaining rows are then
        /// renumbered so each row's Ind again matches the position in LBD.
        /// </summary>
        private void b_BD_Del_Click(object sender, EventArgs e)
        {
            if (c_BD_Selector.SelectedIndex == -1)
            {
                MessageBox.Show("База данных не выбрана");
                return;
            }

            int ind = c_BD_Selector.SelectedIndex;
            if (MessageBox.Show("Удалить базу №" + (ind + 1).ToString() + "?", "Удаление БД",
                MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes) return;

            // The list entry, the counter and the spin editor are changed together, keeping C_BD
            // equal to BD_Count.
            SmartMap.Bl_E.LBD.RemoveAt(ind);
            SmartMap.Bl_E.BD_Count--;
            C_BD.Value = SmartMap.Bl_E.BD_Count;
            c_BD_Selector.SelectedIndex = -1;

            // Rows of the deleted database are removed first, and AcceptChanges commits the
            // removal before renumbering.
            foreach (DataRow r in Data.BD.Select("Ind=" + ind)) Data.BD.Rows.Remove(r);
            Data.AcceptChanges();

            int x;
            // Every Ind above the deleted one moves down by one. Deleting index 1 out of 0, 1, 2
            // turns the rows with Ind 2 into Ind 1.
            foreach (DataRow r in Data.BD.Rows)
            {
                x = int.Parse(r["Ind"].ToString());
                if (x > ind) r["Ind"] = x - 1;
            }

            Data.AcceptChanges();
        }

        private void b_BD_Add_Click(object sender, EventArgs e)
        {
            // The device configuration allows at most 32 databases. The counter and the map's list
            // are raised here (b_BD_Del removes from both); the table row is made when the new
            // database is selected.
            if (C_BD.Value + 1 > 32)
            {
                MessageBox.Show("Нельзя создавать больше 32 баз");
                return;
            }
            if (MessageBox.Show("Добавить базу №" + (C_BD.Value + 1).ToString() + "?", "Добавление БД",
                MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes) return;
            // The new entry takes the current count as its Ind, and the post-increment then raises
            // the count. A count of 3 gives Ind 3 and a new count of 4.
            SmartMap.Bl_E.LBD.Add(new Map.BD { Ind = SmartMap.Bl_E.BD_Count++ });
            C_BD.Value++;
        }

        private void b_Jur_Add_Click(object sender, EventArgs e)
        {
            // At most 32 journals are allowed, the same limit as for databases. As for databases,
            // the map's list grows with the counter.
            if (C_Jurnal.Value + 1 > 32)
            {
                MessageBox.Show("Нельзя создавать больше 32 журналов");
                return;
            }
            if (MessageBox.Show("Добавить журнал №" + (C_Jurnal.Value + 1).ToString() + "?", "Добавление БД",
                MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes) return;
            // The new journal takes the current J_Count as its Ind before the counter is raised,
            // so with 5 journals it gets Ind 5.
            SmartMap.Bl_E.LJurnals.Add(new Map.Jurnal { Ind = SmartMap.Bl_E.J_Count++ });
            C_Jurnal.Value++;
        }

        /// <summary>
        /// Works like b_BD_Del_Click, but on LJurnals, J_Count, C_Jurnal and Data.Jurnals. The
        /// table's Ind values are shifted down so they stay aligned with list positions.
        /// </summary>
        private void b_Jur_Del_Click(object sender, EventArgs e)
        {
            if (c_Jur_Selector.SelectedIndex == -1)
            {
                MessageBox.Show("Журнал не выбран");
                return;
            }

            int ind = c_Jur_Selector.SelectedIndex;
            if (MessageBox.Show("Удалить журнал №" + (ind + 1).ToString() + "?", "Удаление БД",
                MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes) return;

            SmartMap.Bl_E.LJurnals.RemoveAt(ind);
            SmartMap.Bl_E.J_Count--;
            C_Jurnal.Value = SmartMap.Bl_E.J_Count;
            c_Jur_Selector.SelectedIndex = -1;

            // Rows of the deleted journal go first, and the commit happens before the remaining
            // indices are lowered.
            foreach (DataRow r in Data.Jurnals.Select("Ind=" + ind)) Data.Jurnals.Rows.Remove(r);
            Data.AcceptChanges();

            int x;
            foreach (DataRow r in Data.Jurnals.Rows)
            {
                x = int.Parse(r["Ind"].ToString());
                if (x > ind) r["Ind"] = x - 1;
            }

            Data.AcceptChanges();
        }

        #region Копирование лога в буфер обмена
        /// <summary>
        /// Copies every status line, each ending in CR LF, as one text block. A clipboard failure
        /// is caught and shown instead of propagating.
        /// </summary>
        private void m_Log2Buf_Click(object sender, EventArgs e)
        {
            if (StatusList.Items.Count == 0)
            {
                MessageBox.Show("Лог пустой. Копировать нечего", "Копирование лога");
                return;
            }
            try
            {
                Clipboard.Clear();

                StringBuilder sb = new StringBuilder();
                for (int i = 0; i < StatusList.Items.Count; i++) sb.Append(StatusList.Items[i].ToString() + "\r\n");

                Clipboard.SetText(sb.ToString());

                MessageBox.Show("Содержимое лога скопировано в буфер обмена", "Копирование лога");
            }
            catch
            {
                MessageBox.Show("При копировании лога в буфер обмена произошла ошибка", "Копирование лога");
            }
        }
        #endregion

        #region Печатные шаблоны

        // выгрузка шаблона
        private void cb_FileName_SelectedIndexChanged(object sender, EventArgs e)
        {
            // SelectedIndex is -1 when the selection is cleared, and nothing is shown then.
            if (cb_FileName.SelectedIndex < 0) return;
            // A list entry without a matching element in Bl_G.Files is reported instead of being
            // indexed.
            if (SmartMap.Bl_G.Files.Count < cb_FileName.SelectedIndex + 1)
            {
                MessageBox.Show("Не обнаружено тело указанного файла", "Ошибка");
                return;
            }
            // The body is decoded by the file's own F_Index, not by its position in the combo box.
            // The spin editors are then filled from the same entry.
            OutBody(SmartMap.Bl_G.Files[cb_FileName.SelectedIndex].F_Body, SmartMap.Bl_G.Files[cb_FileName.SelectedIndex].F_Index);
            F_ind.Value = SmartMap.Bl_G.Files[cb_FileName.SelectedIndex].F_Index;
            F_Size.Value = SmartMap.Bl_G.Files[cb_FileName.SelectedIndex].F_Size;
            F_Format.Value = SmartMap.Bl_G.Files[cb_FileName.SelectedIndex].F_Format;
            fileCrcSpin.Value = SmartMap.Bl_G.Files[cb_FileName.SelectedIndex].F_CRC;
        }

        // вывод тела шаблона в дизайнер или в таблицу
        private void OutBody(byte[] _body, byte _ind)
        {
            byte TEl, len;
            byte N, M, byteLen;
            int adr;

            string TBody;

            DataGridView dgv;    // выбираем таблицу которую будем заполнять
            string s_data;

            // The file index chooses the decoder. Indices 0–3 fill the "Act" controls and 4–7 the
            // "Pass" controls; the pairs 0/4, 1/5, 2/6 and 3/7 share a layout. Index 8 fills
            // G_SpDays and 9 fills dlmsTableGrid. Other indices do nothing.
            switch (_ind)
            {
                case 0:
                case 4:
                    // Byte 1 holds the text length, the text starts at byte 2, and it is read in
                    // the system's default ANSI code page.
                    s_data = Encoding.Default.GetString(_body, 2, _body[1]);
                    ObjOut.Items.Add(s_data);
                    if (_ind == 0) CalActName.Text = s_data;
                    else CalPassName.Text = s_data;
                    break;

                case 1:
                case 5:
                    if (_ind == 1) dgv = g_ActSeason;
                    else dgv = g_PassSeason;

                    dgv.Rows.Clear();
                    // Byte 1 gives the number of rows and byte 3 the number of fields per row.
                    // Decoding starts at offset 4.
                    N = _body[1];
                    M = _body[3];
                    adr = 4;
                    for (int i = 0; i < N; i++)
                    {
                        // One byte is skipped before each row's fields, and another one after
                        // them.
                        adr++;
                        dgv.Rows.Add();
                        for (int j = 0; j < M; j++)
                        {
                            // Each field is a length byte followed by that many bytes. adr then
                            // moves past the value plus one more byte, so the byte after each
                            // value is never read.
                            byteLen = _body[adr++];
                            TBody = Encoding.UTF8.GetString(_body, adr, byteLen);

                            // Column 1 holds a 12-byte structure that GetData12 formats. Any other
                            // length shows a fixed text saying it could not be decoded.
                            if (j == 1)
                            {
                                if (byteLen == 12)
                                {
                                    byte[] _data = new byte[byteLen];
                                    Array.Copy(_body, adr, _data, 0, _data.Length);
                                    TBody = GetData12(_data);
                                }
                                else TBody = "Не удалось расшифровать структуру";
                            }
                            else
                                TBody = Encoding.UTF8.GetString(_body, adr, byteLen);

                            dgv.Rows[i].Cells[j].Value = TBody;
                            adr += byteLen + 1;
                        }
                        adr++;
                    }
                    break;

                case 2:
                case 6:
                    if (_ind == 2) dgv = g_ActWeek;
                    else dgv = g_PassWeek;

                    // Byte 1 gives the row count. Each row must start with the byte 2. Otherwise a
                    // message is logged and row decoding stops, keeping the rows already shown.
                    N = _body[1];
                    adr = 2;
                    dgv.Rows.Clear();
                    for (int i = 0; i < N; i++)
                    {
                        if (_body[adr++] != 2)
                        {
                            ObjOut.Items.Add("Расшифровка имени календаря невозможна. Структура данных не верна");
                            break;
                        }

                        M = _body[adr++];
                        dgv.Rows.Add();
                        for (int j = 0; j < M; j++)
                        {
                            TEl = _body[adr];
                            // The element's tag byte is looked up by Id in ListTE. A listed length
                            // of 0 means the real length is in the next byte.
                            Map.Block_G.TypeElement B_TEl = SmartMap.Bl_G.ListTE.Find(x => x.Id == TEl);
                            if (B_TEl.Len == 0) B_TEl.Len = _body[++adr];
                            // The value starts just after the tag, or after the length byte when
                            // there is one.
                            TBody = GetStrVal(_body, ++adr, B_TEl);
                            dgv.Rows[i].Cells[j].Value = TBody;
                            adr += B_TEl.Len;
                        }
                    }
                    break;

                case 3:
                case 7:
                    if (_ind == 3) dgv = g_ActDayId;
                    else dgv = g_PassDayId;

                    N = _body[1];
                    adr = 2;
                    dgv.Rows.Clear();
                    // Days rows whose TypeCal equals this file index are deleted before decoding,
                    // so loading the same body twice does not duplicate them.
                    foreach (DataRow r in Data.Days)
                        if (r["TypeCal"].ToString() == _ind.ToString()) r.Delete();
                    Data.Days.AcceptChanges();

                    // ind holds the day id from the latest Id-17 element. It is stamped into
                    // column 3 of every schedule row that follows it.
                    byte ind = 0;
                    for (int i = 0; i < N; i++)
                    {
                        if (_body[adr++] != 2)
                        {
                            ObjOut.Items.Add("Расшифровка имени календаря невозможна. Структура данных не верна");
                            break;
                        }

                        M = _body[adr++];
                        for (int j = 0; j < M; j++)
                        {
                            TEl = _body[adr];
                            Map.Block_G.TypeElement B_TEl = SmartMap.Bl_G.ListTE.Find(x => x.Id == TEl);
                            if (B_TEl.Len == 0) B_TEl.Len = _body[++adr];

                            // An Id-17 element is the day id: it opens a new grid row and sets
                            // ind. byte.Parse works here because GetStrVal returns a single byte's
                            // decimal text for Id 17.
                            if (B_TEl.Id == 17)
                            {
                                TBody = GetStrVal(_body, ++adr, B_TEl);

                                dgv.Rows.Add();
                                dgv.Rows[i].Cells[0].Value = TBody;
                                ind = byte.Parse(TBody);

                                adr += B_TEl.Len;
                            }
                            else if (B_TEl.Id == 1)
                            {
                                // For an Id-1 element, the byte at adr is the number of structures
                                // that follow. Each structure is a tag byte, an item count, then
                                // typed items.
                                byte ts = _body[adr];
                                adr++;
                                for (int k = 0; k < ts; k++)
                                {
                                    adr++;  // тег структуры
                                    byte ss = _body[adr++];  // количество итемов в структуре
                                    DataRow r = Data.Days.NewRow();

                                    // Column 3 gets the current day id and column 4 the file
                                    // index, which is later matched against TypeCal.
                                    r[3] = ind;
                                    r[4] = _ind;

                                    for (int h = 0; h < ss; h++)
                                    {
                                        TEl = _body[adr];
                                        B_TEl = SmartMap.Bl_G.ListTE.Find(x => x.Id == TEl);
                                        if (B_TEl.Len == 0) B_TEl.Len = _body[++adr];

                                        // Item 0 is decoded as a time, subtype 27, and item 1 as a
                                        // date, subtype 28. GetStrVal honours these subtypes only
                                        // for Id-9 elements of length 4 and 6.
                                        byte SType = 0;
                                        if (h == 0) SType = 27;
                                        else if (h == 1) SType = 28;
                                        else SType = 0;

                                        TBody = GetStrVal(_body, ++adr, B_TEl, SType);
                                        // Item h goes into column h, so items after column 2 would
                                        // overwrite the id and type columns.
                                        r[h] = TBody;
                                        adr += B_TEl.Len;
                                    }
                                    Data.Days.Rows.Add(r);
                                    // Each row is added and committed at once, before the next
                                    // structure is read.
                                    Data.AcceptChanges();
                                }
                            }
                        }
                    }
                    break;

                case 8:
                    // An empty body leaves the special-days grid as it was.
                    if (_body.Length == 0) return;
                    G_SpDays.Rows.Clear();

                    // Records are 8 bytes long, and trailing bytes short of a full record are
                    // ignored.
                    int Count = _body.Length / 8;

                    adr = 0;
                    for (int i = 0; i < Count; i++)
                    {
                        G_SpDays.Rows.Add();
                        // A 255 in byte 0 shows "*" for both cells 1 and 2. Otherwise cell 1 is
                        // byte 5 and cell 2 is byte 4, each padded to two digits. On a
                        // little-endian machine, the record {1,0,5,0,3,12,0,7} gives cell 1 "12",
                        // cell 2 "03", cell 3 "5" and cell 0 "7".
                        G_SpDays.Rows[i].Cells[1].Value = (_body[adr] == 255 ? "*" : _body[adr + 5].ToString().PadLeft(2, '0'));
                        G_SpDays.Rows[i].Cells[2].Value = (_body[adr] == 255 ? "*" : _body[adr + 4].ToString().PadLeft(2, '0'));
                        ushort days = BitConverter.ToUInt16(_body, adr + 2);
                        // Bytes 2–3 are read as a ushort, and 65535 is shown as "*".
                        G_SpDays.Rows[i].Cells[3].Value = (days == 65535 ? "*" : days.ToString());
                        G_SpDays.Rows[i].Cells[0].Value = _body[adr + 7].ToString();
                        adr += 8;
                    }
                    break;
                case 9:
                    #region Вывод настроек dlms в таблицу
                    if (_body.Length == 0) return;
                    dlmsTableGrid.Rows.Clear();
                    // Byte 0 is the row count, and each row is two uint32 values, 8 bytes. Two
                    // rows need 1 + 16 = 17 bytes.
                    byte M1 = _body[0];
                    adr = 1;
                    for (int i = 0; i < M1; i++)
                    {
                        dlmsTableGrid.Rows.Add();
                        dlmsTableGrid.Rows[i].Cells[0].Value = BitConverter.ToUInt32(_body, adr);
                        adr += 4;
                        dlmsTableGrid.Rows[i].Cells[1].Value = BitConverter.ToUInt32(_body, adr);
                        adr += 4;
                    }
                    break;
                    #endregion
            }
        }

        // переводит данные в строку для вывода в дизайнер
        private string GetStrVal(byte[] _body, int adr, Map.Block_G.TypeElement tel, byte subtype = 0)
        {
            // Exactly tel.Len bytes are copied from adr, so for variable-length elements the
            // caller must have already set Len.
            byte[] _data = new byte[tel.Len];

            Array.Copy(_body, adr, _data, 0, _data.Length);
            switch (tel.Id)
            {
                // A string element with subtype 0 is UTF-8 text. With subtype 27 and a length of
                // 4, the first three bytes are joined by colons, so {10,5,0,x} gives "10:5:0"
                // without padding. With subtype 28 and a length of 6, all six bytes are joined by
                // dots. Any other combination returns a fixed placeholder.
                case 9: // string
                    if (subtype == 0)
                        return Encoding.UTF8.GetString(_data, 0, _data.Length);

                    else if (subtype == 27 && tel.Len == 4)  // время
                    {
                        string res3 = "";
                        for (int i = 0; i < 3; i++)
                        {
                            res3 += _data[i].ToString() + (i != 2 ? ":" : "");
                        }
                        return res3;
                    }
                    else if (subtype == 28 && tel.Len == 6)  // дата
                    {
                        string res4 = "";
                        for (int i = 0; i < 6; i++)
                        {
                            res4 += _data[i].ToString() + (i != 5 ? "." : "");
                        }
                        return res4;
                    }
                    else return "что то";

                case 17: // byte
                    // The single byte at adr, in decimal.
                    return _body[adr].ToString();

                case 18: // ushort
                    // The two bytes are stored high byte first, so they are reversed before
                    // BitConverter reads them. On a little-endian host, {0x01,0x02} gives 258.
                    _data = _data.Reverse().ToArray();
                    return BitConverter.ToUInt16(_data, 0).ToString();
            }
            // Any Id other than 9, 17 or 18 returns a message that includes the Id.
            return "неизвестный тип данных " + tel.Id.ToString();
        }

        // сборка массива из скрипта
        private byte[] GetBytesFromScript(string _str)
        {
            // Splits the text at '.', ':' or ' ' into up to six fields. "*" becomes 255, and a
            // field never reached also stays 255. A token is stored only when a separator follows
            // it, so "12.05.* " gives {12,5,255,255,255,255}. More than six separators, an empty
            // token or a value outside 0–255 makes it return an empty array.
            byte[] resb = new byte[6];

            string[] res = new string[6] { "*", "*", "*", "*", "*", "*" };
            string resstr = "";
            string s;
            int a = 0;
            int b = 0;
            try
            {
                while (a < _str.Length)
                {
                    s = _str.Substring(a, 1);

                    if (s == "." || s == ":" || s == " ")
                    {
                        res[b] = resstr;
                        resstr = "";
                        b++;
                        a++;
                    }
                    else
                    {
                        resstr += s;
                        a++;
                    }
                }

                for (int i = 0; i < 6; i++)
                    resb[i] = (byte)(res[i] != "*" ? byte.Parse(res[i]) : 255);

                return resb;
            }
            catch
            {
                return new byte[0];
            }
        }

        // сборка массива из скрипта
        private byte[] GetBytesFromTime4(string _str)
        {
            // Uses the same splitting as GetBytesFromScript, with four slots. Only the first three
            // tokens become bytes, and byte 3 stays 0, so "10:30:00 " gives {10,30,0,0}. A fifth
            // separator or a bad number gives an empty array.
            byte[] resb = new byte[4];

            string[] res = new string[4] { "*", "*", "*", "*" };
            string resstr = "";
            string s;
            int a = 0;
            int b = 0;
            try
            {
                while (a < _str.Length)
                {
                    s = _str.Substring(a, 1);

                    if (s == "." || s == ":" || s == " ")
                    {
                        res[b] = resstr;
                        resstr = "";
                        b++;
                        a++;
                    }
                    else
                    {
                        resstr += s;
                        a++;
                    }
                }

                for (int i = 0; i < 3; i++)
                    resb[i] = (byte)(res[i] != "*" ? byte.Parse(res[i]) : 255);

                return resb;
            }
            catch
            {
                return new byte[0];
            }
        }

        // сборка массива из скрипта
        private byte[] GetBytesFromData12(string _str)
        {
            // Uses the same splitting with eleven slots, then reorders the tokens. Bytes 0–1 are
            // token 2 as a ushort in BitConverter order, or 255,255 for "*". Byte 2 is token 1,
            // byte 3 token 0, bytes 4–5 tokens 3–4, and bytes 7–11 tokens 6–10. For example,
            // "1.2.300" followed by a separator starts with 0x2C,0x01,2,1 on a little-endian host.
            byte[] resb = new byte[12];

            string[] res = new string[11] { "*", "*", "*", "*", "*", "*", "*", "*", "*", "*", "*" };
            string resstr = "";
            string s;
            int a = 0;
            int b = 0;
            try
            {
                while (a < _str.Length)
                {
                    s = _str.Substring(a, 1);

                    if (s == "." || s == ":" || s == " ")
                    {
                        res[b] = resstr;
                        resstr = "";
                        b++;
                        a++;
                    }
                    else
                    {
                        resstr += s;
                        a++;
                    }
                }

                if (res[2] == "*") { resb[0] = resb[1] = 255; }
                else
                {
                    // A value above 65535 throws here and, like any parse error, ends in an empty
                    // array.
                    byte[] b2 = BitConverter.GetBytes(ushort.Parse(res[2]));
                    resb[0] = b2[0];
                    resb[1] = b2[1];
                }
                resb[2] = (byte)(res[1] != "*" ? byte.Parse(res[1]) : 255);
                resb[3] = (byte)(res[0] != "*" ? byte.Parse(res[0]) : 255);
                resb[4] = (byte)(res[3] != "*" ? byte.Parse(res[3]) : 255);
                resb[5] = (byte)(res[4] != "*" ? byte.Parse(res[4]) : 255);
                resb[6] = 0; //dayweekendres
                resb[7] = (byte)(res[6] != "*" ? byte.Parse(res[6]) : 255);
                resb[8] = (byte)(res[7] != "*" ? byte.Parse(res[7]) : 255);
                resb[9] = (byte)(res[8] != "*" ? byte.Parse(res[8]) : 255);
                resb[10] = (byte)(res[9] != "*" ? byte.Parse(res[9]) : 255);
                resb[11] = (byte)(res[10] != "*" ? byte.Parse(res[10]) : 255);

                return resb;
            }
            catch
            {
                return new byte[0];
            }
        }
        #endregion
    }
}
