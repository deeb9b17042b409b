using System;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using System.IO;
using System.Xml;
using DevExpress.XtraEditors.Controls;
using Argo.Protocols;
using DevExpress.XtraEditors;

namespace LanvoBex
{
	public partial class FMain : Form {

		#region CalendarEdit


		/// <summary>
		/// Opens F_DateEdit as a modal dialog 10 pixels below the mouse pointer. On OK, the chosen
		/// month and day go into the clicked ButtonEdit as text and into a pair of numeric fields:
		/// Plv_m/Plv_d for the summer buttons, Pzv_m/Pzv_d for the others.
		/// </summary>
		private void be_Leto_ButtonClick(object sender, ButtonPressedEventArgs e)
		{
			F_DateEdit _F_DateEdit;
			// The dialog opens with the summer date for be_Leto or dcbe_Leto and the winter date for
			// any other button; the result is stored back with the same test.
			if ((sender as ButtonEdit).Name == be_Leto.Name || (sender as ButtonEdit).Name == dcbe_Leto.Name)
				_F_DateEdit = new F_DateEdit(((byte)Plv_m.Value),((byte)Plv_d.Value));
			else _F_DateEdit = new F_DateEdit(((byte)Pzv_m.Value),((byte)Pzv_d.Value));
			Point _temp_point = Control.MousePosition;
			_temp_point.Y += 10;
			_F_DateEdit.Location = _temp_point;
			_F_DateEdit.ShowDialog();
			// On cancel the form is disposed at once; on OK it is disposed after its _month and
			// _day values are read.
			if (_F_DateEdit.DialogResult != DialogResult.OK)
				_F_DateEdit.Dispose();

			else
			{
				(sender as ButtonEdit).Text = GetMonthString(_F_DateEdit._month.Value)+", "+GetDaySrting(_F_DateEdit._day.Value);
				// The name is tested again to choose where the result is stored. This is the same
				// test used when opening, so the dialog shows and saves the same pair of fields.
				string name = (sender as ButtonEdit).Name;
					if (name == be_Leto.Name || name == dcbe_Leto.Name)
					{
						Plv_m.Value = _F_DateEdit._month.Value; Plv_d.Value = _F_DateEdit._day.Value;
					}
					else{Pzv_m.Value = _F_DateEdit._month.Value; Pzv_d.Value = _F_DateEdit._day.Value;}
				_F_DateEdit.Dispose();
			}
		}
		/// <summary>
		/// Maps 1..12 to the month name at index m-1, so 3 gives months[2]. Any other value,
		/// including 0, gives a fixed "undefined month" text.
		/// </summary>
		public static string GetMonthString(int m)
		{
			if (m>0 && m<13)
			{	string[] months=new string[] {"Январь","Февраль","Март","Апрель","Май","Июнь","Июль","Август","Сентябрь","Октябрь","Ноябрь","Декабрь"};
				return months[m-1];
			}
			else  return "Месяц не определен";
		}
		/// <summary>
		/// Values up to 127 are shown as the plain day number. With the top bit set, characters 1–3
		/// of the Byte2Bin string give the ordinal index, capped at 3 so larger values show the
		/// last entry. Characters 5–7 give the weekday index, counted from Sunday. The two words
		/// are joined with no separator.
		/// </summary>
		public static string GetDaySrting(byte day)
		{

			if (day>127) {
			string[] ordinals=new string[] {"перв.","втор.","тр.","посл."};
			string[] weekdays=new string[] {"воскресенье","понедельник","вторник","среда","четверг","пятница","суббота"};
			string bits=Byte2Bin(day);
			int i=Bin2Byte(bits.Substring(1,3));
			if (i>3) i=3;
			int j=Bin2Byte(bits.Substring(5,3));
			return ordinals[i]+weekdays[j];}
			else return  day.ToString();
		}
		#endregion

		/// <summary>
		/// Only closes the connection stream; nothing else happens on this menu click.
		/// </summary>
		private void mm_ProParams_Click(object sender, EventArgs e)
		{
			IoStream.Close();
		}

		/// <summary>
		/// Saves the whole Data DataSet as XML, not just the schedule tables, after rebuilding
		/// DayArray as one row of day types and tariff count. Single-tariff mode is refused before
		/// anything is written.
		/// </summary>
		private void b_Save_Template_Click(object sender, EventArgs e)
		{
			if (tarif_Count.Value == 1)
			{
				MessageBox.Show("При однотарифном режиме работы нет необходимости сохранять расписание.", "Внимание!");
				return;
			}
			PrintStatus("Запись тарифного расписания в файл...",false);
			#region Формирование расписаний
			// The day string is md1 followed by md1 through md8, nine digits; loading skips the
			// first one. Each md value must be a single digit or the positions shift.
			string s = md1.Value.ToString() + md1.Value.ToString() + md2.Value.ToString() + md3.Value.ToString() + md4.Value.ToString() + md5.Value.ToString() + md6.Value.ToString() + md7.Value.ToString() + md8.Value.ToString();
			// DayArray is cleared first so the file holds exactly one row, which
			// b_Load_Template_Click reads as Rows[0].
			Data.DayArray.Clear();
			DataRow t = Data.DayArray.NewRow();
			t["Days"] = s;
			t["Tar_count"] = (byte)tarif_Count.Value;
			Data.DayArray.Rows.Add(t);
			// AcceptChanges on the DataSet commits every table's pending edits before the write.
			Data.AcceptChanges();
			#endregion
			SaveFileDialog _sfd = new SaveFileDialog();
			try
			{
				_sfd.FileName = "Тарифное расписание " + DateTime.Now.ToShortDateString();
				_sfd.DefaultExt=".xml";
				_sfd.Filter="Xml files (.xml)|*.xml";
				// Cancelling returns with a cancel status. Any exception from the dialog or from
				// WriteXml is caught and reported as an error status. The success status appears
				// only after a completed write.
				if(_sfd.ShowDialog()==DialogResult.OK)
				{
					Data.WriteXml(_sfd.FileName);
				}
				else
				{
					PrintStatus("Запись тарифного расписания в файл - отмена",false);
					return;
				}
			}
			catch
			{
				PrintStatus("Запись тарифного расписания в файл - ошибка!!!",true);
				return;
			}
			PrintStatus("Запись тарифного расписания в файл успешно",false);
		}

		/// <summary>
		/// Reads the file into a separate DataSet first, so Data stays untouched until the file has
		/// parsed and is shown to hold multi-tariff content. Only then are the four schedule tables
		/// cleared and refilled.
		/// </summary>
		private void b_Load_Template_Click(object sender, EventArgs e)
		{
			PrintStatus("Чтение тарифного расписания из файла...",false);
			OpenFileDialog _OFD = new OpenFileDialog();
			_OFD.FileName = "";
			_OFD.Filter = "xml|*.xml";
			DataSet _DS = new DataSet();
			// Cancelling the dialog returns with no new status, so the "reading..." status stays
			// on screen.
			if (_OFD.ShowDialog() == DialogResult.OK)
			{
				try
				{
					_DS.ReadXml(_OFD.FileName);
				}
				catch
				{
					PrintStatus("Чтение тарифного расписания из файла - ошибка!!!", true);
					return;
				}

			}
			else return;

			// A file without a DayArray table holding a row is reported as an error.
			if (_DS.Tables["DayArray"] == null || _DS.Tables["DayArray"].Rows.Count == 0)
			{
				PrintStatus("Чтение тарифного расписания из файла - ошибка разбора файла!", true);
				return;
			}
			DataRow t = _DS.Tables["DayArray"].Rows[0];
			// A single-tariff file is rejected before any table is cleared, matching the refusal
			// on the save side.
			if (t["Tar_count"].ToString() == "1")
			{
				MessageBox.Show("В прочитанном файле содержалось расписание по однотарифному режиму работы.", "Внимание!");
				return;
			}

			// From here on, a failure leaves the cleared tables holding only the rows copied
			// before the exception.
			Data.Sesons.Clear(); Data.Holiday.Clear(); Data.SpecialDay.Clear();
			Data.Tariffing.Clear(); 
			try
			{
				tarif_Count.Value = int.Parse(t["Tar_count"].ToString());
				// The first digit repeats md1 (as saving writes it), so characters 1..8 of Days are
				// read one digit each; a shorter string throws and the whole load reports a parse
				// error after the tables have already been cleared.
				string s = t["Days"].ToString().Substring(1);
				md1.Value = int.Parse(s.Substring(0, 1));
				md2.Value = int.Parse(s.Substring(1, 1));
				md3.Value = int.Parse(s.Substring(2, 1));
				md4.Value = int.Parse(s.Substring(3, 1));
				md5.Value = int.Parse(s.Substring(4, 1));
				md6.Value = int.Parse(s.Substring(5, 1));
				md7.Value = int.Parse(s.Substring(6, 1));
				md8.Value = int.Parse(s.Substring(7, 1));

				// e_maxtypeday becomes the largest day type among md1..md8; for example, digits
				// 1,1,1,1,1,2,3,1 give 3.
				int max=0;
				max = max > (int)md1.Value ? max : (int)md1.Value; max = max > (int)md2.Value ? max : (int)md2.Value;
				max = max > (int)md3.Value ? max : (int)md3.Value; max = max > (int)md4.Value ? max : (int)md4.Value;
				max = max > (int)md5.Value ? max : (int)md5.Value; max = max > (int)md6.Value ? max : (int)md6.Value;
				max = max > (int)md7.Value ? max : (int)md7.Value; max = max > (int)md8.Value ? max : (int)md8.Value;
				e_maxtypeday.Value = max;
				
				
				// Each table is copied only if it is in the file; a table that is absent stays
				// empty. Columns are copied by name, so a table lacking a column throws and ends
				// in the parse-error status.
				if (_DS.Tables.IndexOf("Sesons") != -1)
				{
					foreach (DataRow _R in _DS.Tables["Sesons"].Rows)
					{
						t= Data.Sesons.NewRow();
						t[ "M"] = _R["M"]; t["D"] = _R["D"];
						Data.Sesons.Rows.Add(t);
					}
					Data.Sesons.AcceptChanges();
				}
				if (_DS.Tables["Holiday"] != null )
				{
					foreach (DataRow _R in _DS.Tables["Holiday"].Rows)
					{
						t = Data.Holiday.NewRow();
						t["M"] = _R["M"]; t["D"] = _R["D"];
						Data.Holiday.Rows.Add(t);
					}
					Data.Holiday.AcceptChanges();
				}
				if (_DS.Tables["SpecialDay"] != null)
				{
					foreach (DataRow _R in _DS.Tables["SpecialDay"].Rows)
					{
						t = Data.SpecialDay.NewRow();
						t["M"] = _R["M"]; t["D"] = _R["D"];
						t["TypeDay"] = _R["TypeDay"];
						Data.SpecialDay.Rows.Add(t);
					}
					Data.SpecialDay.AcceptChanges();
				}

				// Tariffing rows carry the season, tariff, day type and the switch time as hour
				// and minute.
				if (_DS.Tables.IndexOf("Tariffing") != -1)
				{
					foreach (DataRow _row in _DS.Tables["Tariffing"].Rows)
					{
						t = Data.Tariffing.NewRow();
						t["Seson"] = _row["Seson"];
						t["Tarif"] = _row["Tarif"];
						t["TypeDay"] = _row["TypeDay"];
						t["HH"] = _row["HH"];
						t["MM"] = _row["MM"];
						Data.Tariffing.Rows.Add(t);
					}
					Data.Tariffing.AcceptChanges();
				}
			}
			catch
			{
				PrintStatus("Чтение тарифного расписания из файла - ошибка разбора файла!", true);
				return;
			}
			// The form's row counters are refreshed from the refilled tables. Switch_Tarif_Count
			// is taken from GetMaxSwitch after Tariffing has been loaded.
			dl_Sesons.Value = Data.Sesons.Rows.Count;
			dl_Holiday.Value = Data.Holiday.Rows.Count;
			dl_Special.Value = Data.SpecialDay.Rows.Count;
			
			Switch_Tarif_Count.Value = GetMaxSwitch();
			
			PrintStatus("Чтение тарифного расписания из файла - OK", false);
		}

		/// <summary>
		/// After the user confirms, replaces everything in DOUT with copies of the focused day's
		/// switch points, repeated for each day of the chosen schedule type.
		/// </summary>
		private void b_Copy_Click(object sender, EventArgs e)
		{
			if (MessageBox.Show("Копирование удалит все ранее введенные данные по другим дням. Продолжить?", "Внимание!",
				MessageBoxButtons.YesNo, MessageBoxIcon.Warning) != DialogResult.Yes) return;
			string day = V_DOUT.GetRowCellValue(V_DOUT.FocusedRowHandle, "IndDay").ToString();
			// IndDay goes into the filter unquoted, so it is matched as a number.
			DataRow[] _all_rows = Data.DOUT.Select("IndDay=" + day);
			if (_all_rows.Length == 0)
			{
				MessageBox.Show("Не найдено записей для копирования.", "Внимание!");
				return;
			}

			// The rows are copied into plain arrays before DOUT.Clear, because clearing the table
			// would remove the rows being copied. Flags become 1 or 0, and HH and MM are parsed to
			// ints.
			int[][] discret = new int [_all_rows.Length][];
			int _temp_counter = 0;
			foreach (DataRow t in _all_rows)
			{
				discret[_temp_counter] = new int[5] ;
				discret[_temp_counter][0] = ((bool)t["OnOff_IO1"]) ? 1 : 0;
				discret[_temp_counter][1] = ((bool)t["OnOff_IO2"]) ? 1 : 0;
				discret[_temp_counter][2] = ((bool)t["OnOff_Rel"]) ? 1 : 0;
				discret[_temp_counter][3] = int.Parse(t["HH"].ToString());
				discret[_temp_counter][4] = int.Parse(t["MM"].ToString());
				_temp_counter++;
			}
			int count = 0;
			// Indexes 0..3 fill 1, 7, 31 or 366 days. Any other index leaves count at 0, so DOUT
			// ends up empty.
			switch (c_Type_Schedule.SelectedIndex)
			{
				case 0: count = 1; break;
				case 1: count = 7; break;
				case 2: count = 31; break;
				case 3: count = 366; break;
			}

			Data.DOUT.Clear();
			// Days are numbered from 1. For example, 3 switch points with index 1 give 21 rows:
			// IndDay 1..7, each with the same three.
			for (int i = 0; i < count; i++)
			{
				for (int j = 0; j < discret.Length; j++)
				{
					DataRow _t = Data.DOUT.NewRow();
					_t["IndDay"] = i+1;
					_t["OnOff_IO1"] = discret[j][0] == 1;
					_t["OnOff_IO2"] = discret[j][1] == 1;
					_t["OnOff_Rel"] = discret[j][2] == 1;
					_t["HH"] = discret[j][3];
					_t["MM"] = discret[j][4];
					Data.DOUT.Rows.Add(_t);
				}
			}
			Data.DOUT.AcceptChanges();
		}

		/// <summary>
		/// A zero switch count disables the period, day-schedule and schedule-type controls. A
		/// nonzero count enables them and reruns the schedule-type handler for the current
		/// selection.
		/// </summary>
		private void Count_switch_EditValueChanged(object sender, EventArgs e)
		{
			DOUT_Period.Enabled = gb_ScheduleForDay.Enabled = Count_switch.Value != 0;
			c_Type_Schedule.Enabled = Count_switch.Value != 0;
			if(Count_switch.Value != 0) c_Type_Schedule_SelectedIndexChanged(sender, e);
		}

		/// <summary>
		/// Returns false when pro.ini is missing or any step throws, and true after reading to the
		/// end. Each element named "element" is applied in turn, so if there are several the last
		/// one wins.
		/// </summary>
		public bool ReadIni()
		{
			string path = Application.StartupPath + @"\pro.ini";
			if (File.Exists(path))
			{
				XmlTextReader reader = null;
				try
				{
					reader = new XmlTextReader(path);
					// Clearing XmlResolver stops the reader from resolving external DTDs or
					// entities that the file references.
					reader.XmlResolver = null;
					while (reader.Read())
					{
						if (reader.NodeType == XmlNodeType.Element)
						{
							if (reader.Name.Equals("element"))
							{
							
								// Any TypeConnect value other than "COMPort", including a missing
								// one, selects Socket.
								string _str = reader.GetAttribute("TypeConnect");
								if (_str == "COMPort") TypeConnect = ConnectionType.COMPort;
								else TypeConnect = ConnectionType.Socket;
								// DefaultBaudRateID, TimeOut, FormatCOM and Port are required. If
								// one is missing, Parse throws and ReadIni returns false, and
								// fields set before it keep their new values.
								DefaultBaudRateID = byte.Parse(reader.GetAttribute("DefaultBaudRateID"));
								TimeOut = int.Parse(reader.GetAttribute("TimeOut"));
								DefaultCom = reader.GetAttribute("DefaultCom");
								FormatCOM = byte.Parse(reader.GetAttribute("FormatCOM"));
							    if (reader.GetAttribute("IP") != "") IP = reader.GetAttribute("IP");
                                IPPort = int.Parse(reader.GetAttribute("Port"));
								string _str1 = reader.GetAttribute("NetAdr");
								// NetAdr, AccLevel, TO and BufferSize are optional. When absent
								// they leave their controls unchanged, except BufferSize, which
								// falls back to the first item.
								if (_str1 != null) se_DefAdr.Value = int.Parse(_str1);

								_str1 = reader.GetAttribute("AccLevel");
								if (_str1 != null) TAcc.SelectedIndex = int.Parse(_str1);
								// The protocol selector is always reset to index 0; the Protocol
								// attribute that SaveIni writes is not read here.
								c_Protocol.SelectedIndex = 0;
								_str1 = reader.GetAttribute("TO");
								if (_str1 != null) se_TO.Value = int.Parse(_str1);
								_str1 = reader.GetAttribute("BufferSize");
								// BufferSize is matched against the combo's item texts, and text
								// that is not among them gives index -1. The handler is then
								// called directly, so it runs even when the index did not change
								// and the event would not fire.
								if (_str1 != null) MaxBufferSize.SelectedIndex = MaxBufferSize.Properties.Items.IndexOf(_str1);
								else MaxBufferSize.SelectedIndex = 0; 
								MaxBufferSize_SelectedIndexChanged(null, null);
							}
						}
					}
					reader.Close();
					return true;
				}
				catch { if (reader != null) reader.Close(); return false; }
			}
			else return false;
		}

		/// <summary>
		/// Writes an XML skeleton with an empty head root and reloads it as an XmlDocument. It then
		/// appends one "element" node whose attributes mirror what ReadIni reads and saves over the
		/// same file, replacing any existing pro.ini.
		/// </summary>
		public void SaveIni()
		{
			string path = Application.StartupPath + @"/pro.ini";
			XmlTextWriter writer = new XmlTextWriter(path, Encoding.UTF8);

			writer.WriteStartDocument();
			writer.WriteStartElement("head");
			writer.WriteEndElement();
			writer.Close();

			XmlDocument doc = new XmlDocument();
			doc.Load(path);

			XmlNode xn = doc.CreateElement("element");
			doc.DocumentElement.AppendChild(xn);
			XmlAttribute xa;

			xa = doc.CreateAttribute("DefaultCom");
			// DefaultCom stores the text of the selected port, or an empty string when the list
			// has no items.
			if (c_COM.Properties.Items.Count > 0) xa.Value = c_COM.Properties.Items[c_COM.SelectedIndex].ToString();
			else xa.Value = "";
			xn.Attributes.Append(xa);
			
			xa = doc.CreateAttribute("DefaultBaudRateID");
			xa.Value = c_Speed.SelectedIndex.ToString();
			xn.Attributes.Append(xa);

			xa = doc.CreateAttribute("TimeOut");
			xa.Value = ((int)se_TO.Value).ToString();
			xn.Attributes.Append(xa);

			// The enum name is written, so ConnectionType.COMPort is stored as "COMPort" and
			// ReadIni maps it back.
			xa = doc.CreateAttribute("TypeConnect");
			xa.Value = TypeConnect.ToString();
			xn.Attributes.Append(xa);

			xa = doc.CreateAttribute("IP");
			// IP is rebuilt from the four octet editors, separated by dots.
			xa.Value = ip1.Value.ToString() + "." + ip2.Value.ToString() + "." + ip3.Value.ToString() + "." + ip4.Value.ToString();
			xn.Attributes.Append(xa);

			xa = doc.CreateAttribute("Port");
			xa.Value = s_IPPort.Value.ToString();
			xn.Attributes.Append(xa);
            
			xa = doc.CreateAttribute("FormatCOM");
			xa.Value = c_FormCom.SelectedIndex.ToString();
			xn.Attributes.Append(xa);

			// TO and TimeOut both come from se_TO. TimeOut is written as an int and TO as the
			// editor value's own text; ReadIni uses TimeOut for the field and TO for the editor.
			xa = doc.CreateAttribute("TO");
			xa.Value = se_TO.Value.ToString();
			xn.Attributes.Append(xa);

			xa = doc.CreateAttribute("NetAdr");
			xa.Value = se_DefAdr.Value.ToString();
			xn.Attributes.Append(xa);

			xa = doc.CreateAttribute("AccLevel");
			xa.Value = TAcc.SelectedIndex.ToString();
			xn.Attributes.Append(xa);

			xa = doc.CreateAttribute("Protocol");
			xa.Value = c_Protocol.SelectedIndex.ToString();
			xn.Attributes.Append(xa);

			// BufferSize must convert to the same text as one of MaxBufferSize's items for ReadIni
			// to select it again.
			xa = doc.CreateAttribute("BufferSize");
			xa.Value = BufferSize.ToString();
			xn.Attributes.Append(xa);

            doc.Save(path);

		}

		/// <summary>
		/// The connection is closed and released before saving, so it is already closed if SaveIni
		/// then throws.
		/// </summary>
		private void FMain_FormClosed(object sender, FormClosedEventArgs e)
		{
			if (IoStream != null && IoStream.Open()) { IoStream.Close(); IoStream = null; }
			SaveIni();
		}

		public static bool CheckIP(string _IP)
		{
			string patternIP = "^[0-9]{1,3}\\.[0-9]{1,3}\\.[0-9]{1,3}\\.[0-9]{1,3}$";
			Regex checkIP = new Regex(patternIP);
			return checkIP.IsMatch(_IP);
		}

		private void c_LenHead_SelectedIndexChanged(object sender, EventArgs e)
		{
			//$$$ Расчет длины записи
			ReCalcLehRec();
		}

		/// <summary>
		/// Journal length is nine per record; for example, 100 records give 900.
		/// </summary>
		private void se_RecCount_Jur_EditValueChanged(object sender, EventArgs e)
		{
			se_LenJur.Value = se_RecCount_Jur.Value * 9;
		}

		/// <summary>
		/// Builds a command with an empty payload.
		/// </summary>
		public Bin2 CreateNewCom(Commands Command)
		{
			return CreateNewCom(Command, new byte[]{});
		}
		/// <summary>
		/// Fills a Bin2 packet for the current device. Access-level index 0 or 1 uses Smart.DefPass
		/// as the key and higher levels use CurrentVersPO. The destination is Smart.NetAdress, the
		/// command enum becomes the code byte, and NeedCrypto sets encryption.
		/// </summary>
		public Bin2 CreateNewCom(Commands Command, byte[] data)
		{
			Bin2 temp = new Bin2();
			if (TAcc.SelectedIndex < 2) temp.CryptoKey = Smart.DefPass;
			else temp.CryptoKey = CurrentVersPO;
			temp.DS = Smart.NetAdress;
			temp.Code = (byte)Command;
			temp.Encrypt = NeedCrypto;
			temp.Data = data;
			return temp;
		}


		/// <summary>
		/// Queries date/time, serial number and software version in that order. Failures add to
		/// _status: 1 for time, 10 for serial number, 100 for version. Any nonzero total reports an
		/// error status listing the failed parts from bad_info.
		/// </summary>
		private void b_ReadDeviceInfo_Click(object sender, EventArgs e)
		{
			if (!OpenCon()) return;

			ManufVariant = GetManufacturing(c_TypeDev.SelectedIndex);
			int _status=0;
			string bad_info=string.Empty;
			#region Опрос даты/времени
			Bin2 _Answer = GetAnswer(CreateNewCom(Commands.GetDateTime, new byte[] { 1 }), true);
			if (AnalAnswer(_Answer, "Опрос даты/времени устройства", 7, true))
			{
				// After BCD decoding, byte 0 is the summer-time flag and bytes 1..6 are the
				// two-digit year, month, day, hour, minute and second.
				byte[] dt = BCDToBytes(_Answer.Data);
				try
				{
					ch_LetoTime.Checked = dt[0] == 1;
					int century;
					// A two-digit year above 50 is placed in the 1900s, otherwise in the 2000s: 24
					// becomes 2024 and 51 becomes 1951.
					if (dt[1] > 50) century = 1900; else century = 2000;
					d_Date.DateTime = new DateTime(dt[1] + century, dt[2], dt[3]);
					d_Time.Time = new DateTime(dt[1] + century,dt[2],dt[3], dt[4], dt[5], dt[6]);
				}
				catch
				{ 
					// An impossible date such as month 13 makes DateTime throw, so both pickers
					// get MinValue and the time is listed as bad. A failed AnalAnswer above sets
					// _status to 1 without adding any text.
					d_Date.DateTime = DateTime.MinValue;
					d_Time.Time = DateTime.MinValue;
					_status = 1;
					bad_info = "время";
				}
			}
			else _status = 1;
			#endregion
			//$$$ опрос серийного номера
			_Answer = GetAnswer(CreateNewCom(Commands.GetSN), true);
			if (AnalAnswer(_Answer, "Опрос серийного номера устройства", 4, true))
				t_SN.Text = BitConverter.ToUInt32(_Answer.Data, 0).ToString();
			else { _status+=10; bad_info +=" с/номер"; }
			#region Опрос версии программного обеспечения
			_Answer = GetAnswer(CreateNewCom(Commands.GetVersionSoftware), true);
			if (AnalAnswer(_Answer, "Опрос версии ПО", 0, true))
			{
				// The version text is the answer decoded with enc8, followed by "-" and the
				// manufacturing variant.
				t_PO.Text = enc8.GetString(_Answer.Data)+ "-" + ManufVariant.ToString();
				// When DefAcc is 2, more queries follow. Parameter 0 adds the loader version and
				// parameter 1 adds a 32-bit revision number; only a revision above 442 triggers
				// parameter 2 for the hardware number.
				if (DefAcc == 2)
				{
					_Answer = GetAnswer(CreateNewCom(Commands.GetVersionSoftware, new byte[]{0}), true);
					if (AnalAnswer(_Answer, "Опрос версии ПО", 0, true))
					{
						t_PO.Text += "  загр." + enc8.GetString(_Answer.Data);
					}
					_Answer = GetAnswer(CreateNewCom(Commands.GetVersionSoftware, new byte[] { 1 }), true);
					if (AnalAnswer(_Answer, "Опрос номера ревизии ПО", 4, true))
					{
						t_PO.Text += "  рев." + BitConverter.ToUInt32(_Answer.Data, 0).ToString();
                        if (BitConverter.ToUInt32(_Answer.Data, 0) > 442)
                        {
                            _Answer = GetAnswer(CreateNewCom(Commands.GetVersionSoftware, new byte[] { 2 }), true);
                            if (AnalAnswer(_Answer, "Опрос HW", 4, true))
                            {
                                t_PO.Text += "  HW" + BitConverter.ToUInt32(_Answer.Data, 0).ToString();
                            }
                        }
					}
				}
			}
			else { _status += 100; bad_info += " верс.ПО"; }
			#endregion

			if (_status > 0) PrintStatus("Опрос устройства закончился с ошибками(" + bad_info + ")", true);
			else PrintStatus("Опрос устройства закончился без ошибок.", false);
			IoStream.Close();
		}

		/// <summary>
		/// The answer's bytes 2..19 hold nine 16-bit values; bytes 0..1 are skipped. ReCalcMemSize
		/// sums the eight region fields, not ramfram, as kilobytes. The finally block closes
		/// IoStream even when decoding throws.
		/// </summary>
		private void b_ReadMemSize_Click(object sender, EventArgs e)
		{
			try
			{
				Bin2 _Answer = GetAnswer(CreateNewCom(Commands.GetMemSize), true);
				if (AnalAnswer(_Answer, "Опрос объема памяти устройства", 20, true))
				{
					ramfram.Value = BitConverter.ToUInt16(_Answer.Data, 2);
					a0a1.Value = BitConverter.ToUInt16(_Answer.Data, 4);
					a2a3.Value = BitConverter.ToUInt16(_Answer.Data, 6);
					a4a5.Value = BitConverter.ToUInt16(_Answer.Data, 8);
					a6a7.Value = BitConverter.ToUInt16(_Answer.Data, 10);
					a8a9.Value = BitConverter.ToUInt16(_Answer.Data, 12);
					aaab.Value = BitConverter.ToUInt16(_Answer.Data, 14);
					acad.Value = BitConverter.ToUInt16(_Answer.Data, 16);
					aeaf.Value = BitConverter.ToUInt16(_Answer.Data, 18);
					PrintStatus("Опрос объема памяти устройства закончился удачно.",false);
					int _AVol = ReCalcMemSize();
					// v_eeprom shows the byte count in decimal and in hex, separated by "/", so 64
					// gives "65536/10000h"; CheckMem later parses the part before "/".
					v_eeprom.Text = ((uint)(_AVol * 1024)).ToString()+"/"+Convert.ToString((uint)(_AVol * 1024),16).ToUpper()+"h";
				}
			}
			finally
			{IoStream.Close();}
		}

		/// <summary>
		/// Writes the whole DataSet to ~temp_ds.xml in the current working directory, overwriting
		/// any earlier copy.
		/// </summary>
		private void m_SaveDS_Click(object sender, EventArgs e)
		{
			Data.WriteXml(@"~temp_ds.xml");
			PrintStatus("Файл ~temp_ds.xml сохранен",false);
		}

		private void b_ReCalc_Click(object sender, EventArgs e)
		{
			uint _next_addr=0;
			string _flag="";
			foreach (DataRow temp in Data.Obj_In_Mem.Rows)
			{
				// _flag holds the previous row's ObjType, and the address restarts at each step
				// from a type "0" row to a nonzero type. Location 1 puts the next block at the top
				// of memory (e.g. 64 KB minus 1000 gives 64536); location 2 uses BD1_Adres. The
				// first row never restarts, because _flag starts empty.
				if (temp["ObjType"].ToString() != "0" && _flag == "0")
				{
					if (r_BDLocation.SelectedIndex == 1) _next_addr = (uint)(ReCalcMemSize() * 1024 - GetAllBDSize());
					else if (r_BDLocation.SelectedIndex == 2) _next_addr = (uint)BD1_Adres.Value;
				}
				_flag = temp["ObjType"].ToString();
				// Type-0 rows and zero-volume rows keep their stored Adr_Beg but still move the
				// address on by their volume.
				if (temp["ObjType"].ToString() != "0" && temp["ObjVol"].ToString() != "0")
				{
					temp["Adr_Beg"] = (int)_next_addr;
				}
				_next_addr += uint.Parse(temp["ObjVol"].ToString());
			}
			Data.Obj_In_Mem.AcceptChanges();
			if (!CheckMem()) MessageBox.Show("Внимание, обнаружена ошибка в распределении памяти. Требуется вмешательство.","Ошибка");
			else FixMem();
		}

		/// <summary>
		/// Returns true when no object with nonzero volume overlaps an earlier one or reaches past
		/// the memory size. The result is stored per row in IsRight, and zero-volume rows are
		/// always marked correct.
		/// </summary>
		private bool CheckMem() 
		{
			uint[,] _mas = new uint[Data.Obj_In_Mem.Rows.Count, 3];
			string[] _name = new string [Data.Obj_In_Mem.Rows.Count];
			uint[] _bad;
			// Memory size in bytes is parsed from the part of v_eeprom before "/", so
			// b_ReadMemSize_Click must have filled it; text without "/" makes Substring throw.
			uint _ASize = uint.Parse(v_eeprom.Text.Substring(0, v_eeprom.Text.IndexOf('/')));
			#region Заполнение массива
			int counter=0;
			foreach (DataRow temp in Data.Obj_In_Mem.Rows)
			{
				// Zero-volume rows are skipped, so counter can end below the array sizes, and only
				// the first counter slots are used.
				if (temp["ObjVol"].ToString() != "0")
				{
					_mas[counter,0] = uint.Parse(temp["Id"].ToString());
					_mas[counter, 1] = uint.Parse(temp["Adr_Beg"].ToString());
					// End addresses are inclusive, so begin 0x100 with volume 16 ends at 0x10F.
					_mas[counter, 2] = _mas[counter, 1] + uint.Parse(temp["ObjVol"].ToString()) - 1;
					_name[counter] = temp["Name_Obj"].ToString();
					counter++;
				}
			}
			#endregion
			#region Поиск объектов выходящих за пределы
			_bad = new uint[0];
			uint _temp_beg;
			uint _temp_end;
			// Each object is compared only with those before it; an overlap marks the later one.
			// Every object, object 0 too, is range-checked against memory size.
			for (int i = counter - 1; i >= 0; i--)
			{
				_temp_beg = _mas[i, 1];
				_temp_end = _mas[i, 2];
				for (int j = i - 1; j >= 0; j--)
				{
					// The three tests catch the later object starting inside, ending inside or
					// fully covering the earlier one. For example, 0..99 and 50..149 overlap
					// because 50 lies within 0..99.
					if ((_temp_beg >= _mas[j, 1] && _temp_beg <= _mas[j, 2])
						|| (_temp_end >= _mas[j, 1] && _temp_end <= _mas[j, 2])
						|| (_temp_beg <= _mas[j, 1] && _temp_end >= _mas[j, 2]))
					{
						// An Id is added only once, even when it overlaps several objects.
						if (Array.IndexOf(_bad, _mas[i, 0]) == -1) _bad = _bad.Concat(new[] { _mas[i, 0] }).ToArray();
					}
				}
				// Valid addresses run from 0 to _ASize-1, so an address equal to _ASize is already
				// out of range.
				if ((_temp_beg >= _ASize) || (_temp_end >= _ASize))
				{
					if (Array.IndexOf(_bad, _mas[i, 0]) == -1) _bad = _bad.Concat(new[] { _mas[i, 0] }).ToArray();
				}
			}
			#endregion
			// Пометка кривых объектов
			foreach (DataRow temp in Data.Obj_In_Mem.Rows)
				temp["IsRight"] = Array.IndexOf(_bad, uint.Parse(temp["Id"].ToString())) == -1;
			Data.Obj_In_Mem.AcceptChanges();
			return _bad.Length == 0;
		}

		/// <summary>
		/// Rows whose IsRight is false get a salmon-to-seashell background. Negative handles, and
		/// rows not yet checked whose IsRight is empty, keep the default look.
		/// </summary>
		private void View_Obj_RowStyle(object sender, DevExpress.XtraGrid.Views.Grid.RowStyleEventArgs e)
		{
			if (e.RowHandle < 0) return;
			DataRow _DR = View_Obj.GetDataRow(e.RowHandle);
			if (_DR != null && _DR["IsRight"].ToString() != "")
			{
				if (!bool.Parse(_DR["IsRight"].ToString()))
				{
						e.Appearance.BackColor = Color.Salmon;
						e.Appearance.BackColor2 = Color.SeaShell;
				}
			}
		}

		/// <summary>
		/// Visible column 3 shows the inclusive end address in hex, so Adr_Beg 256 with ObjVol 16
		/// shows "10F"; zero-volume rows show "0". The row is read from Obj_In_Mem by list-source
		/// index, so the grid must be bound to that table.
		/// </summary>
		private void View_Obj_CustomColumnDisplayText(object sender, DevExpress.XtraGrid.Views.Base.CustomColumnDisplayTextEventArgs e)
		{
			if (e.Column.VisibleIndex == 3)
			{
				DataRow _DR = Data.Obj_In_Mem.Rows[e.ListSourceRowIndex];
				if (_DR["ObjVol"].ToString() != "0")
					e.DisplayText = (uint.Parse(_DR["Adr_Beg"].ToString()) + uint.Parse(_DR["ObjVol"].ToString()) - 1).ToString("X");
				else e.DisplayText = "0";
			}
		}

		private void View_Obj_RowCellClick(object sender, DevExpress.XtraGrid.Views.Grid.RowCellClickEventArgs e)
		{

		}

		//$$$ Испраление кривых адресов
		private void FixMem()
		{
			// Copies each computed Adr_Beg back to its source. Type 1 goes to the BD row with
			// matching Ind; type 2 goes to Jurnals2 when Cod starts with "JD", otherwise to
			// Jurnals; type 3 goes to cell 0 of dlmsTableGrid row ObjInd. Type-0 rows are left
			// alone.
			DataRow[] _f;
			foreach (DataRow _DR in Data.Obj_In_Mem.Rows)
			{
				if (_DR["ObjType"].ToString() != "0")
				{
					if (_DR["ObjType"].ToString() == "1")
					{
						// A row is updated only when the Ind filter finds exactly one match; zero
						// or several matches leave it unchanged.
						_f = Data.BD.Select("Ind=" + _DR["ObjInd"].ToString());
						// Если найдена одна запись, значит ее адрес можно менять
						if (_f.Count() == 1)
						{
							_f[0]["Adr"] = _DR["Adr_Beg"];
							Data.BD.AcceptChanges();
						}
					}
					else if (_DR["ObjType"].ToString() == "2")
					{
						DataTable _d;
						// Cod needs at least two characters, or Substring throws.
						if (_DR["Cod"].ToString().Substring(0, 2) == "JD") _d = Data.Jurnals2;
						else _d = Data.Jurnals;
						_f = _d.Select("Ind=" + _DR["ObjInd"].ToString());
						if (_f.Count() == 1)
						{
							_f[0]["Adr"] = _DR["Adr_Beg"];
							_d.AcceptChanges();
						}
					}
					else if (_DR["ObjType"].ToString() == "3")
					{
						// For type 3, ObjInd is used directly as the grid row index, with no
						// lookup.
						dlmsTableGrid.Rows[int.Parse(_DR["ObjInd"].ToString())].Cells[0].Value = _DR["Adr_Beg"];
					}

				}
			}
		}
		private void Page_Memory_Leave(object sender, EventArgs e)
		{
		}

		/// <summary>
		/// Sums the eight region sizes in kilobytes and compares their byte total with the number
		/// before "/" in z_eeprom. When the total is smaller, both boxes turn OrangeRed, b_ReCalc
		/// is disabled and a warning is shown; otherwise the panel colour returns and b_ReCalc is
		/// enabled. For example, 60 KB gives 61440, below 65536, so the warning appears.
		/// </summary>
		private int ReCalcMemSize()
		{
			int _AVol;	// Выделенный объем памяти
			_AVol = (int)(a0a1.Value + a2a3.Value + a4a5.Value + a6a7.Value + a8a9.Value +
				aaab.Value + aeaf.Value + acad.Value);
			int _mem = int.Parse(z_eeprom.Text.Substring(0, z_eeprom.Text.IndexOf('/')));
			if (_AVol * 1024 < _mem) { v_eeprom.BackColor = z_eeprom.BackColor = Color.OrangeRed; b_ReCalc.Enabled = false;
			MessageBox.Show("Суммарный расчетный объем объектов в памяти превышает общий размер памяти.", "Внимание!!!"); }
			else { v_eeprom.BackColor = z_eeprom.BackColor = P_Mem.BackColor;  b_ReCalc.Enabled = true; }
			return _AVol;
		}

	}
}
