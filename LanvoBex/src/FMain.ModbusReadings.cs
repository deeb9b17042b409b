/*
 * Event handlers of the main form edit the second journal list and its rows in the form's
 * DataTables, refresh and copy serial port lists, and switch controls on and off from check boxes.
 * The two read buttons fill the "CurVal" table with one Name/Val/EI row per value. The first
 * button reads a fixed set of Modbus RTU input registers one request at a time. The second button
 * reads over Modbus in two contiguous blocks, or sends an Argo binary command and decodes the
 * reply by byte offset. The Modbus decoders share one scheme: a register count of 1, 2 or 3
 * chooses a 16-bit value, a 32-bit value built from two words, or a six-byte date and time, with K
 * as the scale and Znak marking a signed value.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using Argo;
using System.IO.Ports;
using System.Data;
using Argo.Devices;
using Argo.Devices.SmartOn;
using System.Collections.Generic;
using System.Text;
using DevExpress.XtraEditors;
using Modbus.Device;

namespace LanvoBex
{
    public partial class FMain : System.Windows.Forms.Form
    {
        /// <summary>
        /// Finds the DefaultJurnalTable row whose Ind equals the selected position and loads its
        /// fields into the spin editors. If two or more rows match, it stops with a message and
        /// leaves the editors as they are. If none matches, it first creates and adds a row that
        /// holds only Ind.
        /// </summary>
        private void c_Jur2_Selector_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (c_Jur2_Selector.SelectedIndex == -1) return;
            // The filter is built as text, so selecting position 2 gives "Ind=2".
            DataRow[] rows = DefaultJurnalTable.Select("Ind=" + c_Jur2_Selector.SelectedIndex.ToString());
            DataRow row;
            if (rows.Count() > 1)
            {
                MessageBox.Show("Найдено записей по журналам более 1", "Поиск информации по журналам");
                return;
            }
            if (rows.Count() == 0)
            {
                row = DefaultJurnalTable.NewRow();
                row["Ind"] = c_Jur2_Selector.SelectedIndex;
                DefaultJurnalTable.Rows.Add(row);
                // Commits pending dataset changes, so the new row counts as unchanged rather than
                // added.
                Data.AcceptChanges();
            }
            else
                row = rows[0];

            // An unset column is DBNull, and its ToString gives an empty string, so empty columns
            // take the defaults 1, 0, 1 and 0. Text that is not a number makes Parse throw.
            if (!string.IsNullOrEmpty(row["RecCount"].ToString()))
                se_RecCount_Jur2.Value = int.Parse(row["RecCount"].ToString());
            else
                se_RecCount_Jur2.Value = 1;
            if (!string.IsNullOrEmpty(row["Adr"].ToString()))
                se_AdrJur2.Value = int.Parse(row["Adr"].ToString());
            else
                se_AdrJur2.Value = 0;
            if (!string.IsNullOrEmpty(row["LenRec"].ToString()))
                se_LenRec_Jur2.Value = int.Parse(row["LenRec"].ToString());
            else
                se_LenRec_Jur2.Value = 1;
            if (!string.IsNullOrEmpty(row["TypeEvent"].ToString()))
                se_TypeEvent_Jur2.Value = byte.Parse(row["TypeEvent"].ToString());
            else
                se_TypeEvent_Jur2.Value = 0;

            // The journal length is the record count times the record length, so 10 records of 16
            // give 160.
            se_LenJur2.Value = se_RecCount_Jur2.Value * se_LenRec_Jur2.Value;
        }

        /// <summary>
        /// Recomputes the same product as the selection handler, so the total stays current after
        /// the count changes.
        /// </summary>
        private void se_RecCount_Jur2_EditValueChanged(object sender, EventArgs e)
        {
            se_LenJur2.Value = se_RecCount_Jur2.Value * se_LenRec_Jur2.Value;
        }

        /// <summary>
        /// Removes the selected journal from SmartMap.Bl_E.LJurnals2, lowers J2_Count by one and
        /// shows the new count. It then deletes the matching Jurnals2 row and renumbers the rows
        /// after it. It does nothing unless a journal is selected and the user answers Yes.
        /// </summary>
        private void b_Jur2_Del_Click(object sender, EventArgs e)
        {
            if (c_Jur2_Selector.SelectedIndex == -1)
            {
                MessageBox.Show("Журнал не выбран");
                return;
            }
            int ind = c_Jur2_Selector.SelectedIndex;
            // The dialog shows a one-based number, so index 0 is asked about as №1.
            if (MessageBox.Show("Удалить журнал №" + (ind+1).ToString()+ "?", "Удаление журнала", MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes) return;

            // The list entry and the counter change together, so J2_Count stays equal to the
            // number of journals in the list.
            SmartMap.Bl_E.LJurnals2.RemoveAt(ind);
            SmartMap.Bl_E.J2_Count--;

            C_Jurnal2.Value = SmartMap.Bl_E.J2_Count;

            // The selection is cleared before the row is removed. The selection-changed handler
            // then returns at once instead of reading a row that is being deleted. Rows are made
            // in the order journals are first selected, so the row is found by its Ind.
            c_Jur2_Selector.SelectedIndex = -1;
            // Select returns an array of rows, not the live collection, so removing rows inside
            // this loop does not disturb the loop.
            foreach (DataRow r in Data.Jurnals2.Select("Ind=" + ind)) Data.Jurnals2.Rows.Remove(r);
            Data.AcceptChanges();
            int curind;
            // Rows after the deleted one move down by one, so Ind stays equal to the journal's
            // position again. With journals 0 to 3, deleting 1 turns Ind 2 and 3 into 1 and 2.
            foreach (DataRow item in Data.Jurnals2.Rows)
            {
                curind = int.Parse(item["Ind"].ToString());
                if (curind > ind)
                    item["Ind"] = curind - 1;
            }
            // Commits the deletion and the renumbering together.
            Data.AcceptChanges();
        }

        /// <summary>
        /// Calls the selector's Enter handler with null sender and null args, so that handler must
        /// not use either of them.
        /// </summary>
        private void groupControl39_Leave(object sender, EventArgs e)
        {
            c_Jur2_Selector_Enter(null, null);
        }

        /// <summary>
        /// Fills c_COM with the port names the system reports and clears the selection, so a port
        /// has to be picked again. The Modbus tab copies this list when it is opened.
        /// </summary>
        private void b_RefreshCOMs_Click(object sender, EventArgs e)
        {
            c_COM.Properties.Items.Clear();
            string[] ss = SerialPort.GetPortNames();
            for (int i = 0; i < ss.Length; i++)
                c_COM.Properties.Items.Add(ss[i]);
            c_COM.SelectedIndex = -1;
        }

        /// <summary>
        /// The algorithm list is visible only while the box is checked. Unchecking clears every
        /// item, and checking ticks the item at index 3, so the list needs at least four items.
        /// </summary>
        private void ch_GenRecordsInOutPower_CheckedChanged(object sender, EventArgs e)
        {
            chbl_AlgoritmRecoredCreate.Visible = ch_GenRecordsInOutPower.Checked;
            if (!ch_GenRecordsInOutPower.Checked)
            {
                for (int i = 0; i < chbl_AlgoritmRecoredCreate.Properties.Items.Count; i++)
                    chbl_AlgoritmRecoredCreate.Properties.Items[i].CheckState = CheckState.Unchecked;
            }
            else
                chbl_AlgoritmRecoredCreate.Properties.Items[3].CheckState = CheckState.Checked;
        }

        private void s_RelayMode_EditValueChanged(object sender, EventArgs e)
        {
            // The spin value is converted to a byte, which drops any fractional part.
            SmartMap.Bl_G.StatPar.cosem_relay1_mode = (byte)s_RelayMode.Value;
        }

        private void s_RelayConState_EditValueChanged(object sender, EventArgs e)
        {
            SmartMap.Bl_G.StatPar.cosem_relay1_connection_state = (byte)s_RelayConState.Value;
        }

        private void c_TypeDev_SelectedIndexChanged(object sender, EventArgs e)
        {
            SetAccess2Control();
        }

        private void c_Protocol_SelectedIndexChanged(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// The test form receives this form and runs modally, so the handler returns only after
        /// that form closes.
        /// </summary>
        private void m_TestDevice_Click(object sender, EventArgs e)
        {
            F_TestDev f = new F_TestDev(this);
            f.ShowDialog();
        }

        private void dc_PLZ_CheckedChanged(object sender, EventArgs e)
        {
            // The chained assignment enables both hour editors from the check box. The same flag
            // then enables the two season editors, so all four follow dc_PLZ.
            bool ens = dcPlv_h.Enabled = dcPzv_h.Enabled = dc_PLZ.Checked;
            dcbe_Zima.Enabled = dcbe_Leto.Enabled = ens;
        }

        /// <summary>
        /// Reads a fixed register map from the port chosen in COMModBus at 9600 baud, 8 data bits,
        /// no parity and one stop bit, then rebuilds "CurVal" in map order. A failure to set up or
        /// open the port, or a failure while filling the table, is reported through PrintStatus.
        /// </summary>
        private void b_ReadModBus_Click(object sender, EventArgs e)
        {
            SerialPort serialPort = new SerialPort();
            List<MapRegister> _listreg = new List<MapRegister>();
            
            //Последние считанные показания
            _listreg.Add(new MapRegister(256, 1, "Напряжение", 0.01, "В", false));
            _listreg.Add(new MapRegister(257, 1, "Ток фазы", 0.001, "А", false));
            _listreg.Add(new MapRegister(258, 1, "Ток нуля", 0.001, "А", false));
            _listreg.Add(new MapRegister(259, 1, "Частота", 0.01, "Гц", false));
            _listreg.Add(new MapRegister(260, 1, "Коэффициент мощности", 0.001, "", false));
            _listreg.Add(new MapRegister(261, 1, "Активная мощность", 0.001, "кВт", false));
            _listreg.Add(new MapRegister(262, 1, "Реактивная мощность", 0.001, "кВар", false));
            _listreg.Add(new MapRegister(263, 1, "Полная мощность", 0.001, "кВА", false));

            //Энергия
            _listreg.Add(new MapRegister(272, 2, " Суммарная активная(+) энергия", 0.01, "кВт*ч", false));
            _listreg.Add(new MapRegister(274, 2, " Активная(+) энергия Т1", 0.01, "кВт*ч", false));
            _listreg.Add(new MapRegister(276, 2, " Активная(+) энергия Т2", 0.01, "кВт*ч", false));
            _listreg.Add(new MapRegister(278, 2, " Активная(+) энергия Т3", 0.01, "кВт*ч", false));
            _listreg.Add(new MapRegister(280, 2, " Активная(+) энергия Т4", 0.01, "кВт*ч", false));
            _listreg.Add(new MapRegister(288, 2, " Суммарная активная(-) энергия", 0.01, "кВт*ч", false));
            _listreg.Add(new MapRegister(290, 2, " Активная(-) энергия Т1", 0.01, "кВт*ч", false));
            _listreg.Add(new MapRegister(292, 2, " Активная(-) энергия Т2", 0.01, "кВт*ч", false));
            _listreg.Add(new MapRegister(294, 2, " Активная(-) энергия Т3", 0.01, "кВт*ч", false));
            _listreg.Add(new MapRegister(296, 2, " Активная(-) энергия Т4", 0.01, "кВт*ч", false));
            _listreg.Add(new MapRegister(304, 2, " Суммарная реактивная(+) энергия", 0.01, "кВар*ч", false));
            _listreg.Add(new MapRegister(306, 2, " Реактивная(+) энергия Т1", 0.01, "кВар*ч", false));
            _listreg.Add(new MapRegister(308, 2, " Реактивная(+) энергия Т2", 0.01, "кВар*ч", false));
            _listreg.Add(new MapRegister(310, 2, " Реактивная(+) энергия Т3", 0.01, "кВар*ч", false));
            _listreg.Add(new MapRegister(312, 2, " Реактивная(+) энергия Т4", 0.01, "кВар*ч", false));
            _listreg.Add(new MapRegister(320, 2, " Суммарная реактивная(-) энергия", 0.01, "кВар*ч", false));
            _listreg.Add(new MapRegister(322, 2, " Реактивная(-) энергия Т1", 0.01, "кВар*ч", false));
            _listreg.Add(new MapRegister(324, 2, " Реактивная(-) энергия Т2", 0.01, "кВар*ч", false));
            _listreg.Add(new MapRegister(326, 2, " Реактивная(-) энергия Т3", 0.01, "кВар*ч", false));
            _listreg.Add(new MapRegister(328, 2, " Реактивная(-) энергия Т4", 0.01, "кВар*ч", false));

            // K is 0 here, so these values are shown unscaled.
            _listreg.Add(new MapRegister(336, 2, " Серийный номер счетчика", 0 , "", false));
            _listreg.Add(new MapRegister(338, 2, " Статус счетчика", 0, "", false));
            _listreg.Add(new MapRegister(340, 1, " Регистр флагов(младший байт)", 0, "", false));



            try
            {
                // With nothing selected, SelectedIndex is -1 and the item lookup throws, which
                // ends in the catch with the failure status.
                serialPort.PortName = COMModBus.Properties.Items[COMModBus.SelectedIndex].ToString();
                serialPort.BaudRate = 9600;
                serialPort.DataBits = 8;
                serialPort.Parity = Parity.None;
                serialPort.StopBits = StopBits.One;
                serialPort.Open();
                // The RTU master is bound to the port that was just opened. Each reply is awaited
                // for up to 1000 ms.
                ModbusSerialMaster Master = ModbusSerialMaster.CreateRtu(serialPort);
                Master.Transport.ReadTimeout = 1000;

                for (int i = 0; i < _listreg.Count; i++)
                {
                    MapRegister mr = _listreg[i];
                    // GetValueRegister turns its own errors into text, so one unreadable register
                    // gives a text value and the loop goes on to the next. Writing mr back into
                    // the list keeps the value whether MapRegister is a struct or a class.
                    mr.Value = GetValueRegister(Master, mr);
                    _listreg[i] = mr;

                }
                // The old rows are cleared, and one row per register is added in the order of the
                // map.
                Data.Tables["CurVal"].Clear();
                DataRow dt;
                for (int i = 0; i < _listreg.Count; i++)
                {
                    dt = Data.Tables["CurVal"].NewRow();
                    dt["Name"] = _listreg[i].Name;
                    dt["Val"] = _listreg[i].Value;
                    dt["EI"] = _listreg[i].EI;
                    Data.Tables["CurVal"].Rows.Add(dt);
                }
                Data.Tables["CurVal"].AcceptChanges();
                PrintStatus("Значения считаны", false);
            }
            catch
            {
                serialPort.Close();
                PrintStatus("Значения НЕ считаны. Возможно указанный порт не работает в протоколе ModBus", true);
            }
            serialPort.Close();
        }
        /// <summary>
        /// Reads all descriptors in one request that starts at reg1Adr and covers the sum of their
        /// lengths, then decodes each descriptor at a running offset. The Adr fields are not read
        /// here, so the list must describe back-to-back registers in address order. Lengths 2, 2
        /// and 2 give a count of 6 and offsets 0, 2 and 4.
        /// </summary>
        private void GetValueRegistersRegion(List<MapRegister> registers, ModbusSerialMaster master, UInt16 reg1Adr)
        {
            if (registers.Count == 0) return;

            try
            {
                ushort Count = 0;
                for (int i = 0; i < registers.Count; i++) Count += registers[i].Len;
                // 0xF7 is passed as the slave address argument of the NModbus read, and the reply
                // holds Count words.
                UInt16[] _reg = master.ReadInputRegisters(0xF7, reg1Adr, Count);

                int ind = 0;
                for (int i = 0; i<registers.Count; i++)
                {
                    MapRegister mr = registers[i];
                    // BitConverter gives host byte order, which is low byte first on a
                    // little-endian machine.
                    byte[] bt = BitConverter.GetBytes(_reg[ind]);
                    double dd;
                    switch (registers[i].Len)
                    {
                        case 2:
                            // The second word's bytes are placed in front, so the first word
                            // becomes the high half. Words 0x0001 and 0x86A0 give bytes A0 86 01
                            // 00, which read as 100000, and K 0.01 turns this into 1000.
                            bt = BitConverter.GetBytes(_reg[ind + 1]).Concat(bt).ToArray();
                            // Znak picks a signed Int32 over an unsigned UInt32 for the same four
                            // bytes.
                            if (registers[i].Znak)
                            {
                                Int32 dd2 = BitConverter.ToInt32(bt, 0);
                                if (registers[i].K != 0)
                                    dd = dd2 * registers[i].K;
                                else
                                    dd = dd2;
                            }
                            else
                            {
                                UInt32 dd2 = BitConverter.ToUInt32(bt, 0);
                                if (registers[i].K != 0)
                                    dd = dd2 * registers[i].K;
                                else
                                    dd = dd2;
                            }
                            // The result is rounded to three decimals and formatted with the
                            // current culture's separator.
                            mr.Value = Math.Round(dd, 3).ToString();
                            break;
                        case 1:
                            // K = 0 means raw here too.
                            if (registers[i].K == 0)
                                dd = _reg[ind];
                            else if (registers[i].Znak)
                                dd = (short)_reg[ind] * registers[i].K;
                            else
                                dd = _reg[ind] * registers[i].K;
                            mr.Value = Math.Round(dd, 3).ToString();
                            break;
                        case 3:
                            // The three words give six bytes, each word low byte first. They are
                            // read as years after 2000, then month, day, hour, minute and second.
                            // An impossible combination makes the DateTime constructor throw.
                            bt = bt.Concat(BitConverter.GetBytes(_reg[ind + 1])).ToArray();
                            bt = bt.Concat(BitConverter.GetBytes(_reg[ind + 2])).ToArray();
                            DateTime dvr = new DateTime(2000 + bt[0], bt[1], bt[2], bt[3], bt[4], bt[5]);
                            mr.Value = dvr.ToShortDateString() + " " + dvr.ToShortTimeString();
                            break;
                        default:
                            mr.Value = "Неизвестный размер регистра";
                            break;
                    }
                    // The offset moves on by this descriptor's length, so the next descriptor
                    // starts right after it.
                    ind += registers[i].Len;
                    registers[i] = mr;
                }
            }
            catch
            {
                // Any failure, such as a timeout, a short reply or an impossible date, stops the
                // loop and goes on to the caller, which reports the values as not read.
                MessageBox.Show("Нераспознанное значение");
                // A bare throw passes the original exception on after the message box.
                throw;
            }
        }
        /// <summary>
        /// Sends one request per descriptor, using its own Adr and Len, and decodes the reply with
        /// the same rules as the block reader. Any exception, such as a timeout or an impossible
        /// date, becomes a fixed text instead of reaching the caller.
        /// </summary>
        private string GetValueRegister(ModbusSerialMaster master, MapRegister MR)
        {
            try
            {
                UInt16[] _reg = master.ReadInputRegisters(0xF7, MR.Adr, MR.Len);

                byte[] bt = BitConverter.GetBytes(_reg[0]);
                double dd;
                switch (MR.Len)
                {
                    case 2:
                        // The same word order as the block reader applies: the first register is
                        // the high half.
                        bt = BitConverter.GetBytes(_reg[1]).Concat(bt).ToArray();
                        if (MR.Znak)
                        {
                            Int32 dd2 = BitConverter.ToInt32(bt, 0);
                            if (MR.K != 0)
                                dd = dd2 * MR.K;
                            else
                                dd = dd2;
                        }
                        else
                        {
                            UInt32 dd2 = BitConverter.ToUInt32(bt, 0);
                            if (MR.K != 0)
                                dd = dd2 * MR.K;
                            else
                                dd = dd2;
                        }
                        return Math.Round(dd, 3).ToString();
                    case 1:
                        // K = 0 means raw here too (the flags register).
                        if (MR.K == 0)
                            return _reg[0].ToString();
                        if (MR.Znak)
                            dd = (short)_reg[0] * MR.K;
                        else
                            dd = _reg[0] * MR.K;
                        return Math.Round(dd, 3).ToString();
                    // The date layout is the same as in the block reader: six bytes, each word low
                    // byte first, with the year counted from 2000.
                    case 3:
                        bt = bt.Concat(BitConverter.GetBytes(_reg[1])).ToArray();
                        bt = bt.Concat(BitConverter.GetBytes(_reg[2])).ToArray();
                        DateTime dvr = new DateTime(2000 + bt[0], bt[1], bt[2], bt[3], bt[4], bt[5]);
                        return dvr.ToShortDateString() + " " + dvr.ToShortTimeString();
                    default:
                        return "Неизвестный размер регистра";
                }
            }
            catch
            {
                return "Нераспознанное значение";
            }

        }

        /// <summary>
        /// When the Modbus page opens, the current c_COM item texts are copied into COMModBus and
        /// its selection is set to match. A port list refreshed on the main page is seen here only
        /// after the tab is opened again.
        /// </summary>
        private void tc_CV_SelectedPageChanged(object sender, DevExpress.XtraTab.TabPageChangedEventArgs e)
        {
            if (tc_CV.SelectedTabPage == Page_ModBus)
            {
                COMModBus.Properties.Items.Clear();
                for (int i = 0; i < c_COM.Properties.Items.Count; i++)
                    COMModBus.Properties.Items.Add(c_COM.Properties.Items[i].ToString());
                COMModBus.SelectedIndex = c_COM.SelectedIndex;
            }
        }
        /// <summary>
        /// Builds an unopened port from the main connection controls. The baud rate comes from
        /// ArraySpeed at the selected speed index, and the character format from FCOM at the
        /// selected format index. Any exception, such as no selection or a short format string,
        /// returns null.
        /// </summary>
        private SerialPort CreateSPforMB()
        {
            try
            {
                SerialPort serialPort = new SerialPort();
                serialPort.PortName = c_COM.Properties.Items[c_COM.SelectedIndex].ToString();
                serialPort.BaudRate = ArraySpeed[c_Speed.SelectedIndex];
                string SP = FCOM[c_FormCom.SelectedIndex];
                // The first character of the format gives the data bits, and the second gives the
                // parity. "O" gives odd, "E" gives even and anything else gives none, so a format
                // starting "7E" gives 7 data bits with even parity.
                serialPort.DataBits = int.Parse(SP.Substring(0, 1));
                serialPort.Parity = Parity.None;
                if (SP.Substring(1, 1).ToUpper() == "O")
                    serialPort.Parity = Parity.Odd;
                else if (SP.Substring(1, 1).ToUpper() == "E")
                    serialPort.Parity = Parity.Even;
                serialPort.StopBits = StopBits.One;
                return serialPort;
            }
            catch
            {
                return null;
            }

        }
        /// <summary>
        /// Protocol index 1 reads over Modbus into "CurVal". Any other index opens the Argo
        /// connection and decodes the reply to one of three read commands, chosen by
        /// r_DCC_TypeRead. Both paths report the outcome through PrintStatus.
        /// </summary>
        private void b_DCC_Read_CurVal_Click(object sender, EventArgs e)
        {
            if (r_ProtocolRead.SelectedIndex == 1) //ModBus
            {
                List<MapRegister> _listreg0 = new List<MapRegister>();
                // These three two-register values are read as one block of six registers starting
                // at address 0.
                _listreg0.Add(new MapRegister(0, 2, "Серийный номер", 0, "", false));
                _listreg0.Add(new MapRegister(2, 2, "Статус счетчика", 0, "", false));
                _listreg0.Add(new MapRegister(4, 2, "Наработка ", 0, "", false));

                List<MapRegister> _listreg = new List<MapRegister>();
                // The channel block's lengths 1, 2, 1, 2, 2 and 1 add up to 9 consecutive
                // registers starting at the block base.
                _listreg.Add(new MapRegister(256, 1, "Ток", 0.1, "A", true));
                _listreg.Add(new MapRegister(257, 2, "Напряжение", 0.1, "B", false));
                _listreg.Add(new MapRegister(259, 1, "Мощность", 0.1, "кВт", true));
                _listreg.Add(new MapRegister(260, 2, "Энергия+", 0.01, "кВт*ч", true));
                _listreg.Add(new MapRegister(262, 2, "Энергия-", 0.01, "кВт*ч", true));
                _listreg.Add(new MapRegister(264, 1, "Статус", 1, "", false));
                // A null port makes Open throw inside the try. The catch checks for null before
                // closing.
                SerialPort serialPort = CreateSPforMB();
                try
                {
                    serialPort.Open();
                    ModbusSerialMaster Master = ModbusSerialMaster.CreateRtu(serialPort);
                    // Replies are awaited for up to 500 ms.
                    Master.Transport.ReadTimeout = 500;

                    GetValueRegistersRegion(_listreg0, Master, 0);
                    // Only the first descriptor's Adr is used as the base, multiplied by the
                    // channel number plus one. Channel 0 starts at 256, and channel 2 starts at
                    // 768.
                    GetValueRegistersRegion(_listreg, Master, (ushort)((r_DCC_Chanel.SelectedIndex + 1) * _listreg[0].Adr));

                    serialPort.Close();

                    // The header rows go first and the channel rows after them. Both blocks have
                    // been read before any row is added.
                    Data.Tables["CurVal"].Clear();
                    DataRow dt;
                    for (int i = 0; i < _listreg0.Count; i++)
                    {
                        dt = Data.Tables["CurVal"].NewRow();
                        dt["Name"] = _listreg0[i].Name;
                        dt["Val"] = _listreg0[i].Value;
                        dt["EI"] = _listreg0[i].EI;
                        Data.Tables["CurVal"].Rows.Add(dt);
                    }

                    for (int i = 0; i < _listreg.Count; i++)
                    {
                        dt = Data.Tables["CurVal"].NewRow();
                        dt["Name"] = _listreg[i].Name;
                        dt["Val"] = _listreg[i].Value;
                        dt["EI"] = _listreg[i].EI;
                        Data.Tables["CurVal"].Rows.Add(dt);
                    }
                    Data.Tables["CurVal"].AcceptChanges();
                    PrintStatus("Значения считаны", false);
                }
                catch
                {
                    if (serialPort != null)
                        serialPort.Close();
                    PrintStatus("Значения НЕ считаны. Возможно указанный порт не работает в протоколе ModBus", true);
                }
            }
            else
            {
                // When OpenCon returns false, the table is left untouched and no status is
                // printed.
                if (!OpenCon()) return;
                Data.Tables["CurVal"].Clear();

                Argo.Protocols.Bin2 Ans;
                switch (r_DCC_TypeRead.SelectedIndex)
                {
                    case 0:
                        // The channel index is sent as the single parameter byte. A reply is
                        // decoded only when AnalAnswer accepts it with the given expected length.
                        Ans = GetAnswer(CreateNewCom(Commands.ReadCurVal, new byte[] { (byte)r_DCC_Chanel.SelectedIndex }), true);
                        if (AnalAnswer(Ans, "Опрос устройства", 7 + 36, true))
                        {
                            DataRow dt;
                            string[] _AddText = new string[] { "Норма", "Неисправность", "default-значения коэффициентов" };
                            dt = Data.Tables["CurVal"].NewRow();
                            dt["Name"] = "Статус канала";
                            // Status byte 0, 1 or 2 picks one of the three texts.
                            dt["Val"] = _AddText[Ans.Data[0]];
                            dt["EI"] = "";
                            Data.Tables["CurVal"].Rows.Add(dt);

                            // Bytes 1 to 6 hold the reading time, which GetMBDate formats.
                            byte[] readTime = new byte[6];
                            Array.Copy(Ans.Data, 1, readTime, 0, 6);
                            dt = Data.Tables["CurVal"].NewRow();
                            dt["Name"] = "Дата показаний";
                            dt["Val"] = GetMBDate(readTime);
                            dt["EI"] = "";
                            Data.Tables["CurVal"].Rows.Add(dt);

                            dt = Data.Tables["CurVal"].NewRow();
                            dt["Name"] = "Наработка счетчика";
                            // The remaining fields follow at fixed offsets: 7 and 11 hold 32-bit
                            // values, 15 and 23 hold 64-bit energies, and 31, 35 and 39 hold
                            // 32-bit values.
                            dt["Val"] = BitConverter.ToUInt32(Ans.Data, 7).ToString();
                            dt["EI"] = "c";
                            Data.Tables["CurVal"].Rows.Add(dt);

                            dt = Data.Tables["CurVal"].NewRow();
                            dt["Name"] = "Статус счетчика";
                            // The status is shown in hexadecimal, so 31 appears as 1F.
                            dt["Val"] = BitConverter.ToUInt32(Ans.Data, 11).ToString("X");
                            dt["EI"] = "";
                            Data.Tables["CurVal"].Rows.Add(dt);

                            dt = Data.Tables["CurVal"].NewRow();
                            dt["Name"] = "Энергия потребленная";
                            // The energy is stored in hundredths, so 123456 shows as 1234.56.
                            dt["Val"] = Math.Round((decimal)BitConverter.ToUInt64(Ans.Data, 15) / 100, 2).ToString();
                            dt["EI"] = "kВт*ч";
                            Data.Tables["CurVal"].Rows.Add(dt);

                            dt = Data.Tables["CurVal"].NewRow();
                            dt["Name"] = "Энергия возвращенная";
                            dt["Val"] = Math.Round((decimal)BitConverter.ToUInt64(Ans.Data, 23) / 100, 2).ToString();
                            dt["EI"] = "kВт*ч";
                            Data.Tables["CurVal"].Rows.Add(dt);

                            dt = Data.Tables["CurVal"].NewRow();
                            dt["Name"] = "Мощность";
                            // The power is signed and stored in tenths, so -25 shows as -2.5.
                            dt["Val"] = Math.Round((decimal)BitConverter.ToInt32(Ans.Data, 31) / 10, 3).ToString();
                            dt["EI"] = "kВт";
                            Data.Tables["CurVal"].Rows.Add(dt);

                            dt = Data.Tables["CurVal"].NewRow();
                            dt["Name"] = "Ток. Мгновенное значение";
                            dt["Val"] = Math.Round((decimal)BitConverter.ToInt32(Ans.Data, 35) / 10, 3).ToString();
                            dt["EI"] = "А";
                            Data.Tables["CurVal"].Rows.Add(dt);

                            dt = Data.Tables["CurVal"].NewRow();
                            dt["Name"] = "Напряжение. Мгновенное значение";
                            dt["Val"] = Math.Round((decimal)BitConverter.ToUInt32(Ans.Data, 39) / 10, 2).ToString();
                            dt["EI"] = "B";
                            Data.Tables["CurVal"].Rows.Add(dt);
                        }
                        break;

                    case 1:
                        // The raw read has a status byte followed by six 4-byte values at offsets
                        // 1 to 21. They are shown unscaled and without units.
                        Ans = GetAnswer(CreateNewCom(Commands.ReadRawCurVal, new byte[] { (byte)r_DCC_Chanel.SelectedIndex }), true);
                        if (AnalAnswer(Ans, "Опрос устройства", 5 + 20, true))
                        {
                            DataRow dt;
                            string[] _AddText = new string[] { "Норма", "Неисправность", "default-значения коэффициентов" };
                            dt = Data.Tables["CurVal"].NewRow();
                            dt["Name"] = "Статус канала";
                            dt["Val"] = _AddText[Ans.Data[0]];
                            dt["EI"] = "";
                            Data.Tables["CurVal"].Rows.Add(dt);

                            dt = Data.Tables["CurVal"].NewRow();
                            dt["Name"] = "Значение внутреннего счетчика";
                            dt["Val"] = BitConverter.ToUInt32(Ans.Data, 1).ToString();
                            dt["EI"] = "";
                            Data.Tables["CurVal"].Rows.Add(dt);

                            dt = Data.Tables["CurVal"].NewRow();
                            dt["Name"] = "Ток. Мгновенное значение";
                            dt["Val"] = BitConverter.ToInt32(Ans.Data, 5).ToString();
                            dt["EI"] = "";
                            Data.Tables["CurVal"].Rows.Add(dt);

                            dt = Data.Tables["CurVal"].NewRow();
                            dt["Name"] = "Напряжение. Мгновенное значение";
                            dt["Val"] = BitConverter.ToUInt32(Ans.Data, 9).ToString();
                            dt["EI"] = "";
                            Data.Tables["CurVal"].Rows.Add(dt);

                            dt = Data.Tables["CurVal"].NewRow();
                            dt["Name"] = "Мощность";
                            dt["Val"] = BitConverter.ToInt32(Ans.Data, 13).ToString();
                            dt["EI"] = "";
                            Data.Tables["CurVal"].Rows.Add(dt);

                            dt = Data.Tables["CurVal"].NewRow();
                            dt["Name"] = "Приращение потребленной энергии";
                            dt["Val"] = BitConverter.ToUInt32(Ans.Data, 17).ToString();
                            dt["EI"] = "";
                            Data.Tables["CurVal"].Rows.Add(dt);

                            dt = Data.Tables["CurVal"].NewRow();
                            dt["Name"] = "Приращение отпущенной энергии";
                            dt["Val"] = BitConverter.ToUInt32(Ans.Data, 21).ToString();
                            dt["EI"] = "";
                            Data.Tables["CurVal"].Rows.Add(dt);
                        }
                        break;
                    case 2:
                        // After the status byte and a 4-byte time mark, three 4-byte values sit at
                        // offsets 5 to 13 and two 8-byte energies at 17 and 25. All are shown
                        // unscaled.
                        Ans = GetAnswer(CreateNewCom(Commands.ReadPKECurVal, new byte[] { (byte)r_DCC_Chanel.SelectedIndex }), true);
                        if (AnalAnswer(Ans, "Опрос устройства", 5 + 28, true))
                        {
                            DataRow dt;
                            string[] _AddText = new string[] { "Норма", "Неисправность", "default-значения коэффициентов" };
                            dt = Data.Tables["CurVal"].NewRow();
                            dt["Name"] = "Статус канала";
                            dt["Val"] = _AddText[Ans.Data[0]];
                            dt["EI"] = "";
                            Data.Tables["CurVal"].Rows.Add(dt);

                            dt = Data.Tables["CurVal"].NewRow();
                            dt["Name"] = "Метка времени обновления данных";
                            dt["Val"] = BitConverter.ToUInt32(Ans.Data, 1).ToString();
                            dt["EI"] = "";
                            Data.Tables["CurVal"].Rows.Add(dt);

                            dt = Data.Tables["CurVal"].NewRow();
                            dt["Name"] = "Ток. Мгновенное значение";
                            dt["Val"] = BitConverter.ToInt32(Ans.Data, 5).ToString();
                            dt["EI"] = "";
                            Data.Tables["CurVal"].Rows.Add(dt);

                            dt = Data.Tables["CurVal"].NewRow();
                            dt["Name"] = "Напряжение. Мгновенное значение";
                            dt["Val"] = BitConverter.ToUInt32(Ans.Data, 9).ToString();
                            dt["EI"] = "";
                            Data.Tables["CurVal"].Rows.Add(dt);

                            dt = Data.Tables["CurVal"].NewRow();
                            dt["Name"] = "Мощность";
                            dt["Val"] = BitConverter.ToInt32(Ans.Data, 13).ToString();
                            dt["EI"] = "";
                            Data.Tables["CurVal"].Rows.Add(dt);

                            dt = Data.Tables["CurVal"].NewRow();
                            dt["Name"] = "Энергия потребленная";
                            dt["Val"] = BitConverter.ToUInt64(Ans.Data, 17).ToString();
                            dt["EI"] = "";
                            Data.Tables["CurVal"].Rows.Add(dt);


                            dt = Data.Tables["CurVal"].NewRow();
                            dt["Name"] = "Энергия возвращенная";
                            dt["Val"] = BitConverter.ToUInt64(Ans.Data, 25).ToString();
                            dt["EI"] = "";
                            Data.Tables["CurVal"].Rows.Add(dt);
                        }
                        break;
                }

                // Reached after every case, even when the reply was rejected or the read type
                // matched no case. "CurVal" then stays empty, but the success status is still
                // printed.
                Data.Tables["CurVal"].AcceptChanges();
                PrintStatus("Показания прочитаны", false);
                IoStream.Close();
            }
        }

        private void Tab_DC_SelectedPageChanged(object sender, DevExpress.XtraTab.TabPageChangedEventArgs e)
        {

        }

        /// <summary>
        /// Returns at once when Tag is "1". Otherwise the read type chooser is enabled only for
        /// index 0, the non-Modbus branch of the read handler, which is the only one that uses it,
        /// and the reminder is shown.
        /// </summary>
        private void r_ProtocolRead_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (r_ProtocolRead.Tag.ToString() == "1") return;
            //если изменение произошло не автоматически по опросу прибора (тег=1), то напоминаем, что нужно перевести конкретно устройство на нужный протокол
            r_DCC_TypeRead.Enabled = r_ProtocolRead.SelectedIndex == 0;
            MessageBox.Show("При смене протокола нужно самостоятельно перевести устройство в нужный протокол");
        }
    }
}
