/*
 * Reads data from the connected device and shows it on the main form: manufacturing options,
 * current status and restart time, software calibrations, and database or journal records. Most
 * device handlers follow one sequence: OpenCon, build a command with CreateNewCom, send it with
 * GetAnswer, check the reply with AnalAnswer, fill controls from the reply's Data bytes, then
 * close IoStream. Record reading runs in a set order: rg_ReadSelector picks a table and fills
 * list_objects, selecting an item sets the record length and count limits, and b_ReadBD_Click uses
 * those limits to parse records into the BDView table. Periodic reading loops while
 * b_ReadCurVal.Tag is "1".
 */
using System;
using System.Data;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Argo;
using Argo.Protocols;
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Controls;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Views.Base;

namespace LanvoBex
{
	public partial class FMain : Form
	{
		// Кнопка дня, номер дня в году которой записан в G_DOUT.Tag.
		private Control GetControl()
		{
			// G_DOUT.Tag must hold an integer string, or int.Parse throws; if no button in b_DOUT
			// has that day, null is returned.
			int day = int.Parse(G_DOUT.Tag.ToString());
			foreach (Control b in b_DOUT)
				if (DayOfYear(b) == day)
					return b;
			return null;
		}

		private void b_AddRecShedulDay_Click(object sender, EventArgs e)
		{
			// The limit is checked against the rows the V_DOUT view currently shows, not against
			// the whole DOUT table.
			if (V_DOUT.RowCount < Count_switch.Value)
			{
				// A new switch starts with all three outputs off at 00:00 for the day held in
				// G_DOUT.Tag.
				DataRow dr = Data.DOUT.NewRow();
				dr["IndDay"] = UInt16.Parse(G_DOUT.Tag.ToString());
				dr["OnOff_IO1"] = false;
				dr["OnOff_IO2"] = false;
				dr["OnOff_Rel"] = false;
				dr["HH"] = 0;
				dr["MM"] = 0;
				Data.DOUT.Rows.Add(dr);
				// Called on the whole Data set, so pending changes in every table are committed,
				// not only the new DOUT row.
				Data.AcceptChanges();
				Control c = GetControl();
				// Green text marks the day button as having at least one switch.
				if (c != null) (c as SimpleButton).Appearance.ForeColor = System.Drawing.Color.Green;
			}
			else
				MessageBox.Show("Нельзя задать больше переключений, чем указано (" + Count_switch.Value + ")",
					"Ввод нового переключения");
		}

		private void b_SelAllCV_Click(object sender, EventArgs e)
		{
			for (int i = 0; i < CL_CV.Items.Count; i++)
			{
				CL_CV.Items[i].CheckState = CheckState.Checked;
			}
		}

		/// <summary>
		/// Anything not Checked, including an indeterminate item, becomes Checked.
		/// </summary>
		private void b_InvertCV_Click(object sender, EventArgs e)
		{
			for (int i = 0; i < CL_CV.Items.Count; i++)
			{
				if (CL_CV.Items[i].CheckState == CheckState.Checked)
				{
					CL_CV.Items[i].CheckState = CheckState.Unchecked;
				}
				else
				{
					CL_CV.Items[i].CheckState = CheckState.Checked;
				}
			}
		}

		/// <summary>
		/// With TDev 0 the reply carries three bytes and also fills the variant controls; otherwise
		/// it carries four bytes, the checksum comes from bytes 2–3, and only CheckSumPO is
		/// updated. The return value is the digit at bins[3], or -1 when the reply is rejected.
		/// </summary>
		private int GetManufacturing(int TDev = 0)
		{
			Bin2 bans = GetAnswer(CreateNewCom(Commands.GetManufOptions));
			if (TDev == 0)
			{
				if (AnalAnswer(bans, "Чтение варианта исполнения", 3))
				{
					char[] bins = Byte2Bin(bans.Data[0]).ToCharArray();
					// After reversal, bins[k] is the k-th character from the end of Byte2Bin's
					// text; indexes up to 7 are read, so that text must have at least eight
					// characters.
					Array.Reverse(bins);
					int res = int.Parse(bins[3].ToString());

					// "X2" sets a minimum of two hex digits, so 0x01A3 is shown as "1A3".
					CheckSumPO.Text = BitConverter.ToUInt16(bans.Data, 1).ToString("X2");
					VarIsp.SelectedIndex = res;
					VarIsp_Act.SelectedIndex = int.Parse(bins[0].ToString());
					VarIsp_React.SelectedIndex = int.Parse(bins[1].ToString());
					VarIsp_Trans.Checked = bins[2] == '1';
					VarIsp_Split.Checked = bins[6] == '1';
					VarIsp_distribution.Checked = bins[7] == '1';
					return res;
				}
			}
			else
			{
				if (AnalAnswer(bans, "Чтение варианта исполнения", 4))
				{
					char[] bins = Byte2Bin(bans.Data[0]).ToCharArray();
					Array.Reverse(bins);
					int res = int.Parse(bins[3].ToString());

					CheckSumPO.Text = BitConverter.ToUInt16(bans.Data,2).ToString("X2");
					return res;
				}
			}
			return -1;
		}

		private void RunCurSelector()
		{
			// Tab names not listed here do nothing.
			switch (tc_CV.SelectedTabPage.Name)
			{
				case ("Page_CurVal"):
					ReadCurVal(true);
					break;
				case ("Page_RawVal"):
					b_ReadRaw_Click(null, null);
					break;
				case ("Page_CurPKE"):
					ReadCurPKE();
					break;
				case ("Page_Status"):
					ReadStatus();
					break;
			}
		}

		private void ReadStatus()
		{
			Bin2 bans = GetAnswer(CreateNewCom(Commands.ReadCurStatus));
			if (AnalAnswer(bans, "Чтение статуса", 9))

			{
				// The first four bytes are read little-endian: Data 01 02 00 00 is shown as 513
				// and as "00 00 02 01", highest byte first.
				t_Status_10.Text = BitConverter.ToUInt32(bans.Data, 0).ToString();
				t_Status_16.Text = bans.Data[3].ToString("X").PadLeft(2, '0') + " " +
								   bans.Data[2].ToString("X").PadLeft(2, '0') + " " +
								   bans.Data[1].ToString("X").PadLeft(2, '0') + " " +
								   bans.Data[0].ToString("X").PadLeft(2, '0');
				DecodeList.DataSource = Utils.GetDecodingStatus(new byte[]
				{
					bans.Data[0],
					bans.Data[1],
					bans.Data[2],
					bans.Data[3]
				}, 1);
				t_ADE_Count.Text = BitConverter.ToUInt32(bans.Data, 4).ToString();
				// Byte 8 gives the reason code for the last event; values above 5 fall to the
				// default text.
				switch (bans.Data[8])
				{
					case 0:
						t_ADE_Last.Text = "начальное состояние переменной";
						break;
					case 1:
						t_ADE_Last.Text = "инициализация ADE7953 не выполнена";
						break;
					case 2:
						t_ADE_Last.Text = "отсутствуют прерывания от ADE7953 более IRQ_DELAY(250) мс";
						break;
					case 3:
						t_ADE_Last.Text = "аппаратный сброс";
						break;
					case 4:
						t_ADE_Last.Text = "изменение CRC регистров";
						break;
					case 5:
						t_ADE_Last.Text = "изменение настроечных параметров";
						break;
					default:
						t_ADE_Last.Text = "неизвестное значение";
						break;
				}

				// The restart date is requested only after the status reply is accepted, and the
				// status message below is printed even if this second reply fails.
				bans = GetAnswer(CreateNewCom(Commands.ReadDateTimeRestert));
				if (AnalAnswer(bans, "Чтение даты рестарта", 6))
				{
					// A year byte above 50 is taken as 19xx and anything else as 20xx: 99 gives
					// 1999, 24 gives 2024. The DateTime constructor throws if the month, day or
					// time bytes are out of range.
					int y = bans.Data[0] > 50 ? 1900 : 2000;
					DateTime DT = new DateTime(
						year: bans.Data[0] + y,
						month: bans.Data[1],
						day: bans.Data[2],
						hour: bans.Data[3],
						minute: bans.Data[4],
						second: bans.Data[5]);
					t_DTRestart.Text = DT.ToShortDateString() + " " + DT.ToLongTimeString();
				}
				PrintStatus("Текущий статус прочитан");
			}
		}

		private void ReadCurSelector()
		{
			if (ch_Period.Checked)
			{
				// The loop runs on the UI thread. Application.DoEvents lets the Stop click run and
				// set Tag to "0", which ends the loop, and the 500 ms sleep sets the polling
				// period.
				while ((b_ReadCurVal.Tag).ToString() == "1")
				{
					if (ch_Period.Checked)
						RunCurSelector();
					else
					{
						break;
					}

					Application.DoEvents();
					Thread.Sleep(500);
				}
			}
			else
			{
				RunCurSelector();
			}
		}

		private void b_ReadCurVal_Click(object sender, EventArgs e)
		{
			if (!OpenCon()) return;

			// The same handler serves b_ReadFix, which makes a single ReadCurVal(false) call.
			if ((sender as SimpleButton).Name == "b_ReadFix")
			{
				ReadCurVal(false);
				IoStream.Close();
				return;
			}

			if (!ch_Period.Checked)
			{
				ReadCurSelector();
				b_ReadCurVal.Tag = "0";
				IoStream.Close();
			}
			else
			{
				// Tag "0" means idle, so this click starts polling. Tag "1" means polling is
				// active, so this click stops it and closes the stream.
				if (b_ReadCurVal.Tag.ToString() == "0")
				{
					b_ReadCurVal.Tag = "1";
					b_ReadCurVal.Text = "Остановить";
					ReadCurSelector();
					// The loop also ends when ch_Period is unchecked. In that case this call
					// resets the button, because no Stop click ran to do it.
					if (!ch_Period.Checked)
					{
						b_ReadCurVal.Tag = "0";
						b_ReadCurVal.Text = "Прочитать";
						IoStream.Close();
					}
				}
				else
				{
					b_ReadCurVal.Tag = "0";
					b_ReadCurVal.Text = "Прочитать";
					IoStream.Close();
				}
			}
		}

		private void b_FixCurVal_Click(object sender, EventArgs e)
		{
			if (!OpenCon()) return;
			// The reply is not checked; the message is shown whatever the device answered.
			GetAnswer(CreateNewCom(Commands.FixCurVal));
			PrintStatus("Команда фиксации данных отправлена в устройство");
			IoStream.Close();
		}

		private void rg_79_0_SelectedIndexChanged(object sender, EventArgs e)
		{
			// rg_79_1 is used only in mode 1. Other modes reset it to 0.
			if (rg_79_0.SelectedIndex == 1)
			{
				rg_79_1.Enabled = true;
			}
			else
			{
				rg_79_1.Enabled = false;
				rg_79_1.SelectedIndex = 0;
			}
		}

		private void rg_ReadSelector_SelectedIndexChanged(object sender, EventArgs e)
		{
			// Any index other than 1 or 2 falls to the default branch and uses the BD table.
			Data.Tables["BDView"].Clear();
			DataTable dtn;
			string name_t;
			switch (rg_ReadSelector.SelectedIndex)
			{
				default:
					dtn = Data.Tables["BD"];
					name_t = "База №";
					this.V_BDView.Columns[2].Width = 300;
					this.V_BDView.Columns[3].Width = 100;
					this.V_BDView.Columns[4].Visible = true;
					break;

				case 1:
					dtn = Data.Tables["Jurnals"];
					name_t = "Журнал №";
					this.V_BDView.Columns[2].Width = 150;
					this.V_BDView.Columns[3].Width = 250;
					this.V_BDView.Columns[4].Visible = false;
					break;

				case 2:
					dtn = Data.Tables["Jurnals2"];
					name_t = "Журнал DLMS №";
					this.V_BDView.Columns[2].Width = 150;
					this.V_BDView.Columns[3].Width = 250;
					this.V_BDView.Columns[4].Visible = false;
					break;
			}
			list_objects.Items.Clear();
			foreach (DataRow dr in dtn.Rows)
				list_objects.Items.Add(name_t + (int.Parse(dr["Ind"].ToString()) + 1));
		}

		private void Page_BDReader_VisibleChanged(object sender, EventArgs e)
		{
			// Fills the list the first time the page is shown while it is still empty.
			if (list_objects.Items.Count == 0)
				rg_ReadSelector_SelectedIndexChanged(sender, e);
		}

		private void menu_SelectAll_Click(object sender, EventArgs e)
		{
			for (int i = 0; i < CL_BDParams.Items.Count; i++)
				CL_BDParams.Items[i].CheckState = CheckState.Checked;
		}

		private void menu_InvertSelect_Click(object sender, EventArgs e)
		{
			for (int i = 0; i < CL_BDParams.Items.Count; i++)
			{
				if (CL_BDParams.Items[i].CheckState == CheckState.Checked)
				{
					CL_BDParams.Items[i].CheckState = CheckState.Unchecked;
				}
				else
				{
					CL_BDParams.Items[i].CheckState = CheckState.Checked;
				}
			}
		}

		private void list_objects_SelectedIndexChanged(object sender, EventArgs e)
		{
			if (list_objects.Items.Count == 0) return;
			string sInd = list_objects.SelectedItem.ToString();
			// Recovers the zero-based Ind from the displayed number, as written by
			// rg_ReadSelector_SelectedIndexChanged.
			int ind = int.Parse(sInd.Substring(sInd.IndexOf('№') + 1));
			DataRow[] CountRecs;
			switch (rg_ReadSelector.SelectedIndex)
			{
				default:
					CountRecs = Data.Tables["BD"].Select("Ind=" + (ind - 1));
					// If no single row matches, bd_RecCount and bd_LenRec keep their previous
					// values.
					if (CountRecs.Count() == 1)
					{
						bd_RecCount.Value = int.Parse(CountRecs[0]["CountAll"].ToString());
						bd_LenRec.Value = int.Parse(CountRecs[0]["LenRec"].ToString());
					}
					break;

				case 1:
					CountRecs = Data.Tables["Jurnals"].Select("Ind=" + (ind - 1));
					if (CountRecs.Count() == 1)
					{
						bd_RecCount.Value = int.Parse(CountRecs[0]["RecCount"].ToString());
						// Journal records have a fixed length that depends only on JurType: 9
						// bytes for type 0, otherwise 13.
						if (SmartMap.Bl_E.JurType == 0)
							bd_LenRec.Value = 9;
						else
							bd_LenRec.Value = 13;
					}
					break;
				case 2:
				{
					CountRecs = Data.Tables["Jurnals2"].Select("Ind=" + (ind - 1));
					if (CountRecs.Count() == 1)
					{
						bd_RecCount.Value = int.Parse(CountRecs[0]["RecCount"].ToString());
						bd_LenRec.Value = int.Parse(CountRecs[0]["LenRec"].ToString());
					}
					break;
				}
			}

			// The number of records in one read is limited by what fits in BufferSize and by the
			// record count. With a 200-byte buffer and 9-byte records, the decimal quotient 22.2
			// is truncated to 22.
			int maxrecs = (int) (BufferSize/bd_LenRec.Value);
			RecCountForRead.Properties.MaxValue = maxrecs < bd_RecCount.Value
				? maxrecs
				: (int) bd_RecCount.Value;
			se_SpecInd.Properties.MaxValue = bd_RecCount.Value - 1;
		}

		private void b_2First_Click(object sender, EventArgs e)
		{
			IndRec_Navigator.Value = 1;
		}

		private void b_2Last_Click(object sender, EventArgs e)
		{
			// Jumps to the last record of the current read, not the last record stored in the
			// device.
			IndRec_Navigator.Value = (int) RecCountForRead.Value;
		}

		private void Ind_Nav_EditValueChanged(object sender, EventArgs e)
		{
			// Filters the grid on the Ind_Rec column so that only the rows of one record are
			// shown.
			ViewColumnFilterInfo filterInfo = new ViewColumnFilterInfo(V_BDView.Columns[0],
				new ColumnFilterInfo("[Ind_Rec] = " + IndRec_Navigator.Value, ""));
			V_BDView.ActiveFilter.Clear();
			V_BDView.ActiveFilter.Add(filterInfo);
		}

		private void b_ReadBD_Click(object sender, EventArgs e)
		{
			if (list_objects.Items.Count == 0)
			{
				MessageBox.Show("Не выбраны объекты для чтения", "Чтение данных");
				return;
			}

			Data.Tables["BDView"].Clear();
			if (!OpenCon()) return;

			string sBD = list_objects.SelectedItem.ToString();
			// byte.Parse limits object numbers to 1–255; the device receives the zero-based index.
			byte iBD = (byte) (byte.Parse(sBD.Substring(sBD.IndexOf('№') + 1)) - 1);

			Int16 KolRec = (Int16) RecCountForRead.Value;
			// A backward read is sent as a negative count: reading 5 records backward gives -5,
			// sent as bytes FB FF.
			if (!ForwardRead.Checked)
				KolRec = (Int16) (-1*KolRec);
			byte[] btbrc = BitConverter.GetBytes(KolRec);

			// FF FF asks for the device's default starting index; otherwise the chosen index is
			// sent little-endian.
			byte[] defi = new byte[] {0xFF, 0xFF};
			if (!ch_DefIndex.Checked)
				defi = BitConverter.GetBytes((ushort) se_SpecInd.Value);

			// Request layout: table selector, object index, start index (2 bytes), signed count (2
			// bytes).
			byte[] RecBd = new byte[] {(byte) rg_ReadSelector.SelectedIndex, iBD, defi[0], defi[1], btbrc[0], btbrc[1]};
			Bin2 bRecs = GetAnswer(CreateNewCom(Commands.ReadDBRecords, RecBd));
			// The expected reply size is a 2-byte first-record index followed by count × record
			// length bytes.
			if (AnalAnswer(bRecs, "Чтение записей", (int) (bd_LenRec.Value*(decimal) RecCountForRead.Value + 2)))
			{
				char[] paramMask = new char[] {};
				DataRow[] objRows = new DataRow[] { };
				// Journal type 1 has no table lookup, so its header length stays at 6.
				int LenHead = 6; //длина заголовка базы
				switch (rg_ReadSelector.SelectedIndex)
				{
					case 0:

						 objRows = Data.Tables["BD"].Select("Ind=" + iBD);
						if (objRows.Count() == 1)
						{
							paramMask = objRows[0]["BString"].ToString().ToCharArray();
							LenHead = int.Parse(objRows[0]["LenHead"].ToString());
							break;
						}

						PrintStatus("Не найдены данные по БД с индексом " + iBD, true);
						IoStream.Close();
						return;

					case 2:
						objRows = Data.Tables["Jurnals2"].Select("Ind=" + iBD);
						if (objRows.Count() == 1)
						{
							// DLMS journals are only checked for existence here; their records are
							// later shown as raw hex.
							break;
						}

						PrintStatus("Не найдены данные по журналу DLMS с индексом " + iBD, true);
						IoStream.Close();
						return;
				}

				UInt16 CurIndBD = BitConverter.ToUInt16(bRecs.Data, 0); //первый индекс записи в блоке
				int FixIndCurBD = -1;
				// The "current" marker is shown only when the default index was requested. Reading
				// forward, it is the first returned record. Reading backward, it is the last one,
				// wrapped around the record count: with 100 records, a first index of 98 and 5
				// records, 98 + 5 − 1 = 102 wraps to 2.
				if (ch_DefIndex.Checked)
				{
					if (ForwardRead.Checked) FixIndCurBD = CurIndBD;
					else
					{
						FixIndCurBD = CurIndBD + (int) RecCountForRead.Value - 1;
						if (FixIndCurBD > bd_RecCount.Value - 1) FixIndCurBD -= (int) bd_RecCount.Value;
					}
				}

				IndRec_Navigator.Properties.MaxValue = (int) RecCountForRead.Value;
				b_2Last.Text = ">>(" + (int) RecCountForRead.Value + ")";
				byte[] BaseRecord = new byte[(int) bd_LenRec.Value];
				byte[] bRecordCRC = new byte[BaseRecord.Length - 1];
				int posData = 0;
				string HexVal = "";
				string sData = "";
				DataRow dr;
				UInt16 CurInd = CurIndBD;
				for (int j = 0; j < RecCountForRead.Value; j++)
				{
					// Record j starts at offset 2 + j × record length, after the 2-byte first
					// index.
					Array.Copy(bRecs.Data, (int) (2 + j*bd_LenRec.Value), BaseRecord, 0, BaseRecord.Length);
					// bRecordCRC holds every byte of the record except the last, which is the CRC8
					// of those bytes.
					Array.Copy(BaseRecord, bRecordCRC, bRecordCRC.Length);
					dr = Data.Tables["BDView"].NewRow();
					dr["Ind_Rec"] = j + 1;
					dr["Ind_Par"] = 0;
					dr["Name"] = "Индекс записи";
					if (FixIndCurBD == CurInd)
						dr["Val"] = (CurInd++) + "(текущая)";
					else
						dr["Val"] = (CurInd++).ToString();
					dr["EI"] = "";
					Data.Tables["BDView"].Rows.Add(dr);

					// Record indexes wrap to 0 after RecCount − 1, matching the circular storage
					// assumed above.
					if (CurInd > bd_RecCount.Value - 1) CurInd = 0;

					// A record whose CRC does not match gets only its index row and a warning row,
					// and its fields are skipped.
					if (BaseRecord[BaseRecord.Length - 1] != CRC8_dallas(bRecordCRC))
					{
						dr = Data.Tables["BDView"].NewRow();
						dr["Ind_Rec"] = j + 1;
						dr["Ind_Par"] = 1;
						dr["Name"] = "Данные в записи не достоверны";
						dr["Val"] = "";
						dr["EI"] = "";
						Data.Tables["BDView"].Rows.Add(dr);
						continue;
					}

					string nameStable = "Дата/время";
					byte[] btTime = new byte[LenHead];
					// The first LenHead bytes of each record hold its date and time.
					Array.Copy(bRecordCRC, 0, btTime, 0, LenHead);
					dr = Data.Tables["BDView"].NewRow();
					dr["Ind_Rec"] = j + 1;
					dr["Ind_Par"] = 0;
					dr["Name"] = nameStable;
					dr["Val"] = Utils.Get_StrBDDateTimeRecord(btTime);
					dr["HexVal"] = Utils.BytesToHexString(btTime, '\0', false);
					dr["EI"] = "";
					Data.Tables["BDView"].Rows.Add(dr);
					posData = LenHead;
					if (rg_ReadSelector.SelectedIndex == 0)
						for (int i = 0; i < paramMask.Length; i++)
						{
							// Only parameters marked '1' in the BString mask are present in the
							// record. posData advances only for those, so the mask must follow the
							// record's field order.
							if (paramMask[i] != '1') continue;

							if (SmartMap.BDPar[i].Len == 1)
							{
								sData = BaseRecord[posData].ToString("X2");
								HexVal = BaseRecord[posData].ToString("X2");
							}

							else if (SmartMap.BDPar[i].Len == 4)
							{
								if (i == 0)
								{
									sData = (BitConverter.ToUInt32(bRecordCRC, posData)*(uint) SmartMap.BDPar[i].K).ToString(
										"X8");
									HexVal = BitConverter.ToUInt32(bRecordCRC, posData).ToString("X8");
									// Spaces are inserted at 6, 4 and 2, so "0012ABCD" becomes "00
									// 12 AB CD".
									for (int k = 0; k < 3; k++)
										sData = sData.Insert(6 - k*2, " ");
								}
								else
								{
									// A value with every bit set is shown as "---".
									if (BitConverter.ToUInt32(bRecordCRC, posData) == UInt32.MaxValue)
										sData = "---";
									else
									{
										sData = (BitConverter.ToUInt32(bRecordCRC, posData)*SmartMap.BDPar[i].K).ToString();
										HexVal = BitConverter.ToUInt32(bRecordCRC, posData).ToString("X8");
									}
								}
							}
							else
							{
								double DK = SmartMap.BDPar[i].K;
								// Parameters flagged VarIsp have their scale doubled when
								// ManufVariant is 1.
								if (SmartMap.BDPar[i].VarIsp)
								{
									if (ManufVariant == 1)
										DK *= 2;
								}

								// Fields other than 1 or 4 bytes are read as 2 bytes, signed or
								// unsigned according to Znak. The type's MaxValue is shown as
								// "---".
								if (SmartMap.BDPar[i].Znak)
								{
									if (BitConverter.ToInt16(bRecordCRC, posData) == Int16.MaxValue)
										sData = "---";
									else
									{
										sData = (BitConverter.ToInt16(bRecordCRC, posData)*DK).ToString();
										HexVal = BitConverter.ToInt16(bRecordCRC, posData).ToString("X4");
									}
								}
								else
								{
									if (BitConverter.ToUInt16(bRecordCRC, posData) == UInt16.MaxValue)
										sData = "---";
									else
									{
										sData = (BitConverter.ToUInt16(bRecordCRC, posData)*DK).ToString();
										HexVal = BitConverter.ToUInt16(bRecordCRC, posData).ToString("X4");
									}
								}
							}

							dr = Data.Tables["BDView"].NewRow();
							dr["Ind_Rec"] = j + 1;
							dr["Ind_Par"] = i;
							dr["Name"] = SmartMap.BDPar[i].Name;
							dr["Val"] = sData;
							dr["EI"] = SmartMap.BDPar[i].EI;
							dr["HexVal"] = HexVal;
							Data.Tables["BDView"].Rows.Add(dr);
							posData += SmartMap.BDPar[i].Len;
						}
					else
					{
						if (rg_ReadSelector.SelectedIndex == 1) //из журнала
						{
							// The two event-code bytes after the header are shown both as bit text
							// and as hex, followed by a decoded description.
							char[] bits = (Byte2Bin(BaseRecord[posData]) + Byte2Bin(BaseRecord[posData + 1])).ToCharArray();
							dr = Data.Tables["BDView"].NewRow();
							dr["Ind_Rec"] = (j + 1).ToString();
							dr["Ind_Par"] = "1";
							dr["Name"] = "Код события";
							dr["Val"] = new string(bits) +
										" (0x" + BaseRecord[posData].ToString("X").PadLeft(2, '0') + " " + "0x" + BaseRecord[posData + 1].ToString("X").PadLeft(2, '0') + ")";
							Data.Tables["BDView"].Rows.Add(dr);
							dr = Data.Tables["BDView"].NewRow();
							dr["Ind_Rec"] = (j + 1).ToString();
							dr["Ind_Par"] = "2";
							dr["Name"] = "Расшифровка кода";
							dr["Val"] = (Utils.InterpretationJurnalRow(BaseRecord[posData], BaseRecord[posData + 1]));
							Data.Tables["BDView"].Rows.Add(dr);
							// Type 1 journals also carry a 4-byte operating-time value right after
							// the event code.
							if (SmartMap.Bl_E.JurType == 1)
							{
								dr = Data.Tables["BDView"].NewRow();
								dr["Ind_Rec"] = (j + 1).ToString();
								dr["Ind_Par"] = "3";
								dr["Name"] = "Наработка";
								dr["Val"] = BitConverter.ToUInt32(BaseRecord, posData + 2);
								Data.Tables["BDView"].Rows.Add(dr);
							}
						}
						else
						{
							dr = Data.Tables["BDView"].NewRow();
							dr["Ind_Rec"] = (j + 1).ToString();
							dr["Ind_Par"] = "1";
							dr["Name"] = "Код события";
							// DLMS journal records are shown as hex of the whole record, including
							// the CRC byte.
							dr["Val"] = Utils.BytesToHexString(BaseRecord, '\0', false);
							Data.Tables["BDView"].Rows.Add(dr);
						}
					}

					// After the first record, the navigator is set to record 1 and the filter is
					// applied, so the grid opens on that record.
					if (j == 0)
					{
						IndRec_Navigator.Value = 1;
						Ind_Nav_EditValueChanged(sender, e);
					}
				}

				Data.Tables["BDView"].AcceptChanges();
				PrintStatus("Чтение записей закончилось без ошибок");
			}

			// The stream is closed on both the accepted and rejected reply paths; the early
			// returns above close it themselves.
			IoStream.Close();
		}

		private void d_Time_ButtonClick(object sender, ButtonPressedEventArgs e)
		{
			// The Close-type button resets the editor to the current time.
			if (e.Button.Kind == ButtonPredefines.Close)
				d_Time.Time = DateTime.Now;
		}

		private void ch_DefIndex_CheckedChanged(object sender, EventArgs e)
		{
			se_SpecInd.Enabled = !ch_DefIndex.Checked;
		}
 
		private void b_ReadPro_Click(object sender, EventArgs e)
		{
			if (!OpenCon()) return;
			// The reply holds eight 2-byte values at offsets 0–14, followed by six 4-byte values
			// at 16–36, 40 bytes in total.
			Bin2 bans = GetAnswer(CreateNewCom(Commands.CalibrInOut, new byte[] { 4 }));
			if (AnalAnswer(bans, "Чтение программных калибровок", 40))
			{
				CalibValue1.Value = BitConverter.ToUInt16(bans.Data, 0);
				CalibValue2.Value = BitConverter.ToUInt16(bans.Data, 2);
				CalibValue3.Value = BitConverter.ToUInt16(bans.Data, 4);
				CalibValue4.Value = BitConverter.ToUInt16(bans.Data, 6);
				CalibValue5.Value = BitConverter.ToUInt16(bans.Data, 8);
				CalibValue6.Value = BitConverter.ToUInt16(bans.Data, 10);
				CalibValue7.Value = BitConverter.ToUInt16(bans.Data, 12);
				CalibValue8.Value = BitConverter.ToUInt16(bans.Data, 14);
				CalibValue9.Value = BitConverter.ToUInt32(bans.Data, 16);
				CalibValue10.Value = BitConverter.ToUInt32(bans.Data, 20);
				CalibValue11.Value = BitConverter.ToUInt32(bans.Data, 24);
				CalibValue12.Value = BitConverter.ToUInt32(bans.Data, 28);
				CalibValue13.Value = BitConverter.ToUInt32(bans.Data, 32);
				CalibValue14.Value = BitConverter.ToUInt32(bans.Data, 36);
				PrintStatus("Программные калибровки прочитаны");
				// ReadCalibrAll records whether the last calibration read succeeded.
				ReadCalibrAll = true;
			}
			else
				ReadCalibrAll = false;
			IoStream.Close();
		}
	}
}
