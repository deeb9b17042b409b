/*
 * FMain_Load prepares the main form in a fixed order: it reads settings, fills the lists, sets the
 * editor ranges and loads the maps, then sets access from the chosen TAcc level. The day-schedule
 * handlers show one button per day and colour each one by whether the DOUT table has rows for that
 * day. The write-to-file handler builds a configuration byte array with CompilMap or
 * DCC_CompilMap, depending on c_TypeDev. DCC_CompilMap lays out a 25-byte header, then the
 * passwords, a 0xFF filler, the point name and a CRC8 byte, and also saves the result to a file.
 */
using DevExpress.Data;
using DevExpress.Utils;
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Repository;
using DevExpress.XtraGrid.Columns;
using System;
using System.Drawing;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Text;
using System.Windows.Forms;

namespace LanvoBex
{
	public partial class FMain : Form
	{
		private void FMain_Load(object sender, EventArgs e)
		{
            c_Protocol.SelectedIndex = 0;
            Random r = new Random();
            // Each tariff sum is a random value in [1000, 2000): Next(1000, 2000) gives 1000 to
            // 1999, and NextDouble adds a fraction below 1.
            TariffSums[0] = (decimal)(r.Next(1000, 2000) + r.NextDouble());
            TariffSums[1] = (decimal)(r.Next(1000, 2000) + r.NextDouble());
            TariffSums[2] = (decimal)(r.Next(1000, 2000) + r.NextDouble());
            c_COM.Properties.Items.Clear();
            foreach (string port in SerialPort.GetPortNames()) c_COM.Properties.Items.Add(port);

            statusStrip1.LayoutStyle = ToolStripLayoutStyle.HorizontalStackWithOverflow;
            ConStatus.Alignment = ToolStripItemAlignment.Right;
            //это типа чтение инишника
            ReadIni();
            //а это в форме параметров
            F_Params_Load();

            rb_RPov.SelectedIndex = -1;
            v_eeprom.BackColor = z_eeprom.BackColor = this.P_Mem.BackColor;
            JournalBits1List.BackColor = JournalBits2List.BackColor = rb_RPov.BackColor = CL_BDParams.BackColor =
                CL_Indicator.BackColor = CL_Registr.BackColor = CL_CV.BackColor=rg_ReadSelector.BackColor = r_BDLocation.BackColor = p_Indicator.BackColor;
            rg_ASCII_Hex.BackColor = Fr_Panel.BackColor;
            c_month.SelectedIndex = 0;
            // The handler is called with null arguments so its logic runs once for the starting
            // value, without a real edit.
            tarif_Count_EditValueChanged(null, null);
            CL_Indicator.Items.Clear();
            CL_Indicator.Items.AddRange(Smart.IndicatorItems);
            CL_CV.Items.Clear();
            for (int i = 0; i < SmartMap.CurValues.Count; i++)
                CL_CV.Items.Add(SmartMap.CurValues[i].Name);
            // Select-all runs only after CL_CV has been refilled, so it acts on the current
            // SmartMap.CurValues names.
            b_SelAllCV_Click(sender, e);
            GridColumnSortInfo[] g = new GridColumnSortInfo[] { 
                new GridColumnSortInfo(V_DOUT.Columns["HH"], ColumnSortOrder.Ascending), 
                new GridColumnSortInfo(V_DOUT.Columns["MM"], ColumnSortOrder.Ascending) };
            // Sorting on HH and then MM keeps the DOUT rows in time-of-day order.
            V_DOUT.SortInfo.ClearAndAddRange(g);
            c_Type_Schedule_SelectedIndexChanged(sender, e);
            Count_switch_EditValueChanged(sender, e);
            // The array holds the 31 day buttons in order, and SetButtonsVisible shows them by
            // this index.
            b_DOUT = new Control[]{b_Day1,b_Day2,b_Day3,b_Day4,b_Day5,b_Day6,b_Day7,b_Day8,b_Day9,b_Day10,b_Day11,b_Day12,b_Day13,
                b_Day14,b_Day15,b_Day16,b_Day17,b_Day18,b_Day19,b_Day20,b_Day21,b_Day22,b_Day23,b_Day24,b_Day25,b_Day26,b_Day27,b_Day28,b_Day29,b_Day30,b_Day31};
            rg_79_0.SelectedIndex = rg_79_1.SelectedIndex = rg_79_2.SelectedIndex = rg_79_3.SelectedIndex = 0;
            ch_79_5.Checked = ch_79_6.Checked = ch_79_7.Checked = false;
            ch_79_5_CheckedChanged(null, null);

            LoadListPar();
            //назначаем максимумы и минимумы
            #region SetMinMax
            cA1.Properties.MinValue =
            cA2.Properties.MinValue =
            cA3.Properties.MinValue =
            cA4.Properties.MinValue =
            cA5.Properties.MinValue = 0;

            cA6.Properties.MinValue =
            cA7.Properties.MinValue =
            cA8.Properties.MinValue =
            cA9.Properties.MinValue =
            cA10.Properties.MinValue =
            cA11.Properties.MinValue =
            cA12.Properties.MinValue = int.MinValue;

            // cA1 to cA5 take the full unsigned 32-bit range, and cA6 to cA12 take the signed
            // 32-bit range.
            cA1.Properties.MaxValue =
            cA2.Properties.MaxValue =
            cA3.Properties.MaxValue =
            cA4.Properties.MaxValue =
            cA5.Properties.MaxValue = uint.MaxValue;

            cA6.Properties.MaxValue =
            cA7.Properties.MaxValue =
            cA8.Properties.MaxValue =
            cA9.Properties.MaxValue =
            cA10.Properties.MaxValue =
            cA11.Properties.MaxValue =
            cA12.Properties.MaxValue = int.MaxValue;

            cB1.Properties.MinValue =
            cB2.Properties.MinValue =
            cB3.Properties.MinValue =
            cB4.Properties.MinValue = 0;

            cB5.Properties.MinValue =
            cB6.Properties.MinValue =
            cB7.Properties.MinValue =
            cB8.Properties.MinValue =
            cB9.Properties.MinValue = int.MinValue;

            cB1.Properties.MaxValue =
            cB2.Properties.MaxValue =
            cB3.Properties.MaxValue =
            cB4.Properties.MaxValue = UInt32.MaxValue;

            cB5.Properties.MaxValue =
            cB6.Properties.MaxValue =
            cB7.Properties.MaxValue =
            cB8.Properties.MaxValue =
            cB9.Properties.MaxValue = Int32.MaxValue;

            CalibValue1.Properties.MinValue =
            CalibValue2.Properties.MinValue =
            CalibValue3.Properties.MinValue =
            CalibValue4.Properties.MinValue =
            CalibValue5.Properties.MinValue =
            CalibValue6.Properties.MinValue =
            CalibValue7.Properties.MinValue =
            CalibValue8.Properties.MinValue = 0;

            CalibValue9.Properties.MinValue =
            CalibValue10.Properties.MinValue =
            CalibValue11.Properties.MinValue =
            CalibValue12.Properties.MinValue =
            CalibValue13.Properties.MinValue =
            CalibValue14.Properties.MinValue = 0;

            // CalibValue1 to CalibValue8 are limited to 0 to 65535, and CalibValue9 to
            // CalibValue14 to 0 to 4294967295.
            CalibValue1.Properties.MaxValue =
            CalibValue2.Properties.MaxValue =
            CalibValue3.Properties.MaxValue =
            CalibValue4.Properties.MaxValue =
            CalibValue5.Properties.MaxValue =
            CalibValue6.Properties.MaxValue =
            CalibValue7.Properties.MaxValue =
            CalibValue8.Properties.MaxValue = UInt16.MaxValue;

            CalibValue9.Properties.MaxValue =
            CalibValue10.Properties.MaxValue =
            CalibValue11.Properties.MaxValue =
            CalibValue12.Properties.MaxValue =
            CalibValue13.Properties.MaxValue =
            CalibValue14.Properties.MaxValue = UInt32.MaxValue;


            cR1.Properties.MinValue =
            cR2.Properties.MinValue =
            cR3.Properties.MinValue =
            cR4.Properties.MinValue =
            cR5.Properties.MinValue = 0;

            cR6.Properties.MinValue =
            cR7.Properties.MinValue =
            cR8.Properties.MinValue =
            cR9.Properties.MinValue =
            cR10.Properties.MinValue =
            cR11.Properties.MinValue = Int32.MinValue;

            cR1.Properties.MaxValue =
            cR2.Properties.MaxValue =
            cR3.Properties.MaxValue =
            cR4.Properties.MaxValue =
            cR5.Properties.MaxValue = UInt32.MaxValue;

            cR6.Properties.MaxValue =
            cR7.Properties.MaxValue =
            cR8.Properties.MaxValue =
            cR9.Properties.MaxValue =
            cR10.Properties.MaxValue =
            cR11.Properties.MaxValue = Int32.MaxValue;

            #endregion

            LoadMap();
            LoadDCCMap();
            Pass.Select();
            FR_Tree.SelectedNode = FR_Tree.Nodes[0];
            F0_1.SelectedIndex = EndTypeCombo.SelectedIndex = 0;
            rg_ASCII_Hex.SelectedIndex= 1;
            cb_TypeMem.SelectedIndex = 2;
            t_FileName.Text = Application.StartupPath + "\\dump.bin";
            // When DMethods is present, access level index 2 is chosen; otherwise index 0. DefAcc
            // keeps this starting level as a byte.
            if (DMethods != null)
                TAcc.SelectedIndex = 2;
            else
                TAcc.SelectedIndex = 0;

            DefAcc = (byte)TAcc.SelectedIndex;
            DefaultJurnalTable = Data.Jurnals;
            r_ProtocolRead.SelectedIndex = 0;
            r_ProtocolRead.Tag = "0";
            // This comes last because it depends on the TAcc selection made just above.
            SetAccess2Control();
        }

		/// <summary>
		/// Each list is cleared before it is filled, so calling this again rebuilds the lists
		/// instead of adding duplicate items.
		/// </summary>
		private void LoadListPar()
		{
            CL_BDParams.Items.Clear();
            for (int i = 0; i < SmartMap.BDPar.Count; i++)
            {
                CL_BDParams.Items.Add(SmartMap.BDPar[i].Name);
            }
            JournalBits1List.Items.Clear();
            for (int i = 0; i < SmartMap.JurEventList.Count; i++)
            {
                JournalBits1List.Items.Add(SmartMap.JurEventList[i]);
            }
            JournalBits2List.Items.Clear();
            for (int i = 0; i < SmartMap.JurPKEList.Count; i++)
            {
                JournalBits2List.Items.Add(SmartMap.JurPKEList[i]);
            }
        }

        /// <summary>
        /// When b_DOUT is still null, nothing changes; this covers handler calls that run before
        /// FMain_Load builds the array. Example: Days=7 shows the first seven buttons and hides
        /// p_week2. Days=8 shows p_week2 but hides weeks 3 to 5. Days=31 shows every button and
        /// panel.
        /// </summary>
        private void SetButtonsVisible(int Days)
        {

            if (b_DOUT == null) return;
            for (int i = 0; i < b_DOUT.Length; i++)
            {
                b_DOUT[i].Visible = i < Days;
            }
            p_week2.Visible = Days > 7;
            p_week3.Visible = p_week4.Visible = p_week5.Visible = Days > 8;
        }


		private void c_Type_Schedule_SelectedIndexChanged(object sender, EventArgs e)
		{
			// Index 0 shows a single day, and index 1 shows e_maxtypeday days. Any other index
			// resets c_month and runs its handler, and the month selector stays visible only for
			// index 3.
			switch (c_Type_Schedule.SelectedIndex)
			{
                case 0:
                    SetButtonsVisible(1);
                    c_month.Visible = false; c_month.SelectedIndex = 0;
                    break;
                case 1:
                    SetButtonsVisible((int)e_maxtypeday.Value);
                    c_month.Visible = false; c_month.SelectedIndex = 0;
                    break;
				default:
					c_month.SelectedIndex = 0;
					c_month_SelectedIndexChanged(sender,e); c_month.Visible = c_Type_Schedule.SelectedIndex == 3;
					break;
			}
				
			// Only buttons that are visible, inside visible panels, are coloured. A day with no
			// DOUT rows for its IndDay index turns red, and a day with at least one row turns
			// green.
			foreach ( Control c in DOUT_Period.Controls)
				if (c is PanelControl && c.Visible )
                    foreach (Control b in c.Controls)
                        if (b is SimpleButton && b.Visible)
                        {
                            int indx = DayOfYear(b);
                            // DataTable.Select filters with the expression "IndDay=<n>", where n
                            // is the value from DayOfYear for that button.
                            if (Data.Tables["DOUT"].Select("IndDay=" + indx.ToString()).Count() == 0)
                                (b as SimpleButton).Appearance.ForeColor = Color.Red; else
                                (b as SimpleButton).Appearance.ForeColor = Color.Green;
                            b.Refresh();
                        }
		}



        private void mm_WriteToFile_Click(object sender, EventArgs e)
        {
            byte[] data;
            // c_TypeDev index 0 compiles with CompilMap; any other index uses DCC_CompilMap. ToDev
            // is false here, so the network address comes from dcNetAdr.
            if (c_TypeDev.SelectedIndex == 0) data = CompilMap(false); else data = DCC_CompilMap(false);
            // A zero-length result means no configuration was built, so the warning is shown and
            // nothing is written.
            if (data.Length == 0)
            {
                MessageBox.Show("Конфигурация не сформирована.", "Компиляция конфигурации", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }
            WriteToFile(data);
        }

        /// <summary>
        /// Casting a decimal editor Value to byte or ushort throws OverflowException if the value
        /// is out of range. When ToDev is true and dc_NotChangeNetAdr is checked, the address in
        /// byte 0 comes from se_DefAdr instead of dcNetAdr.
        /// </summary>
        private byte[] DCC_CompilMap(bool ToDev = false)
        {
            byte[] result = new byte[25];
            if (ToDev && dc_NotChangeNetAdr.Checked) result[0] = (byte)se_DefAdr.Value; else result[0] = (byte)dcNetAdr.Value;
            // GetUARTParams turns three combo-box indexes into one byte, one such byte per port,
            // in bytes 1 to 3.
            result[1] = GetUARTParams(dcP1.SelectedIndex, dcF1.SelectedIndex, dcS1.SelectedIndex);
            result[2] = GetUARTParams(dcP2.SelectedIndex, dcF2.SelectedIndex, dcS2.SelectedIndex);
            result[3] = GetUARTParams(dcP3.SelectedIndex, dcF3.SelectedIndex, dcS3.SelectedIndex);
            result[4] = (byte)dca0a1.Value;
            result[5] = (byte)dca2a3.Value;
            result[6] = (byte)dca4a5.Value;
            result[7] = (byte)dca6a7.Value;
            result[8] = (byte)dca8a9.Value;
            result[9] = (byte)dcaaab.Value;
            result[10] = (byte)dcacad.Value;
            result[11] = (byte)dcaeaf.Value;
            // FillArray is given offset 12 and width 2, so byte 14 is the next free position.
            // Bytes 15–16 and 23–24 are filled the same way.
            FillArray(ref result, 12, 2, (ushort)dcFRAM.Value);
            result[14] = (byte)dcADE7953.Value;
            FillArray(ref result, 15, 2, (ushort)dc_RecCount.Value);
            // When dc_PLZ is not checked, the six bytes 17 to 22 are written as zero instead of
            // the hour, day and month values.
            if (dc_PLZ.Checked)
            {
                result[17] = (byte)dcPlv_h.Value;
                result[18] = (byte)Plv_d.Value;
                result[19] = (byte)Plv_m.Value;
                result[20] = (byte)dcPzv_h.Value;
                result[21] = (byte)Pzv_d.Value;
                result[22] = (byte)Pzv_m.Value;
            }
            else result[17] = result[18] = result[19] = result[20] = result[21] = result[22] = 0;
            FillArray(ref result, 23, 2, (ushort)dcAMax.Value);
            // Both hex passwords are reversed before use. The second one is also passed through
            // coder, with the four BitConverter bytes of a fixed integer as its key.
            var pass = Argo.Utils.HexStringToBytes(dcPass1.Text);
            pass = pass.Reverse().ToArray();
            var spass = Argo.Utils.HexStringToBytes(dcPass2.Text);
            spass = spass.Reverse().ToArray();
            spass = coder(spass, BitConverter.GetBytes(855417092));
            // The password bytes follow the 25-byte header directly, so every later offset moves
            // if the password lengths change.
            byte[] ArrP = pass.Concat(spass).ToArray();
            result = result.Concat(ArrP).ToArray();
            // Fifteen bytes set to 0xFF come after the passwords.
            byte[] Srav = new byte[15];
            for (int i = 0; i < Srav.Length; i++) Srav[i] = 0xFF;
            result = result.Concat(Srav).ToArray();
            // PadRight only lengthens the name, so a trimmed name of 407 characters or fewer
            // becomes exactly 407. It is then encoded with the system default code page.
            string Sr1 = dc_PointName.Text.Trim().PadRight(407, ' ');
            var arr = Encoding.Default.GetBytes(Sr1);
            result = result.Concat(arr).ToArray();
            // The CRC8 covers every byte that comes before it and is added as the last byte.
            byte crc8 = CRC8_dallas(result);
            result = result.Concat(new byte[] { crc8 }).ToArray();
            // Every call also writes the result to "DCCMap" in the current working directory,
            // including the call from the write-to-file handler.
            Save2File("DCCMap", result);
            return result;
        }

        private void Save2File(string FileName, byte[] SavedArray)
        {
            // FileMode.Create replaces any existing file of the same name with the new bytes.
            var binWriter = new BinaryWriter(File.Open(FileName, FileMode.Create));
            binWriter.Write(SavedArray);
            binWriter.Close();
            binWriter.Dispose();
        }
    }
}
