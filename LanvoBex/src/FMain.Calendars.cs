/*
 * Event handlers for one partial of the main form. They decode an 8-byte date/time block into
 * text, copy the log list to the clipboard, toggle configuration controls, and fill memory-grid
 * defaults. For the active (TypeCal "3") and passive (TypeCal "7") calendars they build season,
 * week and day-id grids plus Data.Days switch rows from Data.Sesons, Data.Tariffing and the
 * md1–md7 day types, or load them from XML and save them back. Selecting a day id shows the
 * matching Data.Days rows through a filtered view, so grids and Data.Days must be filled before
 * export. Special days and DLMS journal settings are handled the same way through G_SpDays and
 * DefaultJurnalTable.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO.Ports;
using System.Windows.Forms;
using System.Xml;

using static Argo.Utils;
using Argo.Devices;
using DevExpress.XtraEditors;
using Argo;
using DevExpress.XtraEditors.Controls;
using DevExpress.XtraEditors.Mask;

using System.Data;

namespace LanvoBex
{
    /// <summary>
    /// Представляет основную класс приложения
    /// </summary>
    public partial class FMain : Form
    {

	#region Специальные методы
        /// <summary>
    /// преобразование даты 
    /// </summary>
		private string GetData12(byte[] _body)
		{
			// The body must hold at least 8 bytes: year in bytes 0–1 (read in the machine's byte
			// order), month in byte 2, day in byte 3, and hour, minute and second in bytes 5–7.
			// Byte 4 is not read. For example, with year bytes 0xD0,0x07 (2000 on a little-endian
			// machine), month 3, day 15, and time bytes 10, 5, 0xFF, the result is "15.03.2000
			// 10:05:*".
			try
			{
				// Day comes first, then month, each padded to two digits.
				string ret = _body[3].ToString().PadLeft(2, '0') + ".";
				ret += _body[2].ToString().PadLeft(2, '0') + ".";
				// wild - подстановка символа "*" при получении значения года "0xFFFF"
				UInt16 uiYY = BitConverter.ToUInt16(_body, 0);
				// A year of 0xFFFF is shown as a single "*" instead of four digits.
				if (uiYY == 0xFFFF)
					ret += "*";
				else
					ret += uiYY.ToString().PadLeft(4, '0');
				ret += " ";
				// Each time byte other than 0xFF is written as two digits followed by ':'. A 0xFF
				// byte becomes "*", with a '.' after it for hour and minute and nothing after it
				// for seconds.
				ret += _body[5] != 0xFF ? _body[5].ToString().PadLeft(2, '0') + ":" : "*" + ".";			
				ret += _body[6] != 0xFF ? _body[6].ToString().PadLeft(2, '0') + ":" : "*" + ".";
				ret += _body[7] != 0xFF ? _body[7].ToString().PadLeft(2, '0') + ":" : "*";
				return ret;
			}
			catch
			{
				// Any exception here, such as a body shorter than 8 bytes or a null body, returns
				// this text instead of a date.
				return "Сбой при расшифровке даты";
			}
		}
	#endregion
		#region msg_TabPage1

		private void m_bodyfile2clipboard_Click(object sender, EventArgs e)
		{
			// With an empty list only a message is shown, and the clipboard is not touched.
			if (ObjOut.Items.Count == 0)
			{
				MessageBox.Show(@"Пусто тут. Копировать нечего", @"Копирование тела файла");
			}
			else
			{
				try
				{
					// The clipboard is cleared before the text is built, so if SetText then
					// throws, the clipboard stays empty and the error box below is shown.
					Clipboard.Clear();
					System.Text.StringBuilder dcb = new System.Text.StringBuilder();

					// Each item's ToString text gets its own line ending in CRLF, the last line
					// included.
					for (int i = 0; i < ObjOut.Items.Count; i++)
						dcb.Append(ObjOut.Items[i] + "\r\n");
					
					Clipboard.SetText(dcb.ToString());
					MessageBox.Show(@"Содержимое лога скопировано в буфер обмена", @"Копирование лога");
				}
				catch
				{
					MessageBox.Show(@"При копировании лога в буфер обмена произошла ошибка", @"Копирование лога");
				}
			}
		}
#endregion

	#region Вкладка "Конфигурация"
		#region Глобальные настройки

		private void c_BDType_SelectedIndexChanged(object sender, EventArgs e)
		{
			// The period type and period controls are usable only while the first database type
			// (index 0) is selected.
			c_TypeReriod.Enabled = c_BPer.Enabled = c_BDType.SelectedIndex == 0;
		}
		#region DLMS
		#region Реакция на смену параметров пользователя пользователя и типа пароля
		private void dlms_hex2ascii_SelectedIndexChanged(object sender, EventArgs e)
		{
			// Index 1 runs both password texts through HEX2ASCII, and any other index runs them
			// through ASCII2HEX. Every selection change rewrites both fields in place.
			if (dlms_hex2ascii.SelectedIndex == 1)
			{
				pasword_low.Text = Hex_ASCII_Encoding.HEX2ASCII(pasword_low.Text);
				pasword_high.Text = Hex_ASCII_Encoding.HEX2ASCII(pasword_high.Text);
			}
			else
			{
				pasword_low.Text = Hex_ASCII_Encoding.ASCII2HEX(pasword_low.Text);
				pasword_high.Text = Hex_ASCII_Encoding.ASCII2HEX(pasword_high.Text);
			}
		}
		#endregion
	#endregion

		#endregion
		#region Выходные устройства

		private void dlms_IsPass_CheckedChanged(object sender, EventArgs e)
		{
			// The date, time and summer-time controls are enabled only while dlms_IsPass is
			// checked.
			dlms_PassDate.Enabled = dlms_PassTime.Enabled = dlms_IsSummer.Enabled = dlms_IsPass.Checked;
		}
#endregion
		#region Настройка индикатора

		private void cb_BD_On_Indikator_SelectedIndexChanged(object sender, EventArgs e)
		{
			// 0xFF is stored when nothing is selected or when the index is past the last database.
			// For example, with BD_Count 4, index 2 stores 2 and index 5 stores 0xFF.
			SmartMap.Bl_0.BD_On_Indikator = ((cb_BD_On_Indikator.SelectedIndex == -1) ||
																	(cb_BD_On_Indikator.SelectedIndex > (SmartMap.Bl_E.BD_Count - 1)))
																	? (byte)0xFF : (byte)cb_BD_On_Indikator.SelectedIndex;
		}

		private void ch_NeedBDOnIndikator_CheckedChanged(object sender, EventArgs e)
		{
			// The database selector can be used only while the checkbox is checked.
			cb_BD_On_Indikator.Enabled = ch_NeedBDOnIndikator.Checked;
		}

		#endregion
		#region Настройки профиля (GSGPKE)
		private void panel_BD_Leave(object sender, EventArgs e)
		{
			// Leaving the panel re-runs the selector's Enter handler with null sender and args, so
			// that handler must not rely on them.
			c_BD_Selector_Enter(null, null);
		}
		#endregion
		#region Управление памятью
		private void m_DefVal_Click(object sender, EventArgs e)
		{
			ushort ushTemp = 0;
			// Column 2 gets a default chosen by row index. Rows 0–3 and rows 4–7 repeat the same
			// 34, 400, 300, 3600 pattern, row 8 gets 0x100 (256), and any later row gets 0. A grid
			// with fewer rows is filled only as far as it goes.
			for (int i = 0; i < memoryGrid.Rows.Count; i++)
			{
				switch (i)
				{
					case 0: ushTemp = 34; break;
					case 4: ushTemp = 34; break;
					case 1: ushTemp = 400; break;
					case 5: ushTemp = 400; break;
					case 2: ushTemp = 300; break;
					case 6: ushTemp = 300; break;
					case 3: ushTemp = 3600; break;
					case 7: ushTemp = 3600; break;
					case 8: ushTemp = 0x100; break;
					default: ushTemp = 0; break;
				}
				memoryGrid.Rows[i].Cells[2].Value = ushTemp;
			}
		}
		#endregion

	#endregion
		#region Вкладка "Календарь"

		#region Общие методы (копирование из ЭЕПРОМ в ДЛМС, импорт/экспорт календарей)

		/// <summary>
		/// Копирует данные из ЭЕПРОМ в DataSet'ы для  ДЛМС
		/// </summary>
		/// <param name="TypeCal">Тип календря: Активный (1) или Пассивный (2)</param>
		private void CopyFromEEToDLMS(int TypeCal = 1)
		{
			// TypeCal 1 selects the active grids and any other
			// value selects the passive ones. s is the TypeCal tag ("3" or "7") stored on
			// Data.Days rows.
			DataGridView a, b, c;
			string s;
			// The three target grids and the TypeCal tag are chosen once, and every later step
			// uses only these locals.
			if (TypeCal == 1)
			{
				a = g_ActSeason; b = g_ActWeek; c = g_ActDayId; s = "3";
			}
			else
			{
				a = g_PassSeason; b = g_PassWeek; c = g_PassDayId; s = "7";
			}
			// Очищаем показываемые таблицы
			a.Rows.Clear(); b.Rows.Clear(); c.Rows.Clear();
			// Удаляем записи из основного датафрейма
			foreach (DataRow t in Data.Days)
				if (t["TypeCal"].ToString() == s) t.Delete();
			// AcceptChanges drops the rows just marked deleted, so the rows added below sit next
			// to the other calendar's rows only.
			Data.Days.AcceptChanges();
			// Переносим данные
			// Бежим по весам - для сезонов
			int ActDayType; // Тип дня активного (рассчитывается)
			// Holds each distinct day type from md1–md7 once, in first-seen order, so day types
			// shared by several weekdays get one set of switch rows per season.
			int[] UsedDayTypes; // Используемые типы дней - не указываются повторные с одинаковыми расписаниями
			#region Формирование списка используемых в плане типов дней
			UsedDayTypes = new int[] { }; // По умолчанию ничего нет - будем заполнять
			ActDayType = 1;
			// Reads md1 to md7 in order. For example, values 1,1,1,1,1,2,3 give UsedDayTypes
			// {1,2,3}.
			for (int i = 1; i < 8; i++)
			{
				switch (i)
				{
					case 1: ActDayType = (int)md1.Value; break;
					case 2: ActDayType = (int)md2.Value; break;
					case 3: ActDayType = (int)md3.Value; break;
					case 4: ActDayType = (int)md4.Value; break;
					case 5: ActDayType = (int)md5.Value; break;
					case 6: ActDayType = (int)md6.Value; break;
					case 7: ActDayType = (int)md7.Value; break;
				}
				// Если не содержит - то тогда добавляем
				if (!UsedDayTypes.Contains(ActDayType))
				{
					// The array grows by one slot for each new type, so it ends with between one
					// and seven entries.
					Array.Resize(ref UsedDayTypes, UsedDayTypes.Length + 1);
					UsedDayTypes[UsedDayTypes.Length - 1] = ActDayType;
				}
			}
			#endregion
			#region Формирование календаря
			// One season, one week and a set of day ids are produced for each Data.Sesons row,
			// numbered from 1 in table order.
			for (int i = 1; i <= Data.Sesons.Rows.Count; i++)
			{
				var curRow = Data.Sesons[i - 1];
				// Сезоны
				a.Rows.Add();
				a.Rows[i - 1].Cells[0].Value = "Season" + i.ToString();
				// The start date uses the row's day and month with wildcard year and seconds. For
				// example, D=1 and M=4 give "01.04.* 00:00:*".
				a.Rows[i - 1].Cells[1].Value = curRow["D"].ToString().PadLeft(2, '0') + "." + curRow["M"].ToString().PadLeft(2, '0') + ".* 00:00:*";
				a.Rows[i - 1].Cells[2].Value = "WeekForS" + i.ToString();
				// Недели
				b.Rows.Add();
				b.Rows[i - 1].Cells[0].Value = "WeekForS" + i.ToString();
				// A week cell holds the day id i*10 + day type. md2 to md7 fill columns 1–6 and
				// md1 fills column 7, so md1 ends up in D7 on export. For example, season 2 with
				// md2 = 3 gives "23".
				b.Rows[i - 1].Cells[1].Value = ((decimal)(i * 10) + md2.Value).ToString();
				b.Rows[i - 1].Cells[2].Value = ((decimal)(i * 10) + md3.Value).ToString();
				b.Rows[i - 1].Cells[3].Value = ((decimal)(i * 10) + md4.Value).ToString();
				b.Rows[i - 1].Cells[4].Value = ((decimal)(i * 10) + md5.Value).ToString();
				b.Rows[i - 1].Cells[5].Value = ((decimal)(i * 10) + md6.Value).ToString();
				b.Rows[i - 1].Cells[6].Value = ((decimal)(i * 10) + md7.Value).ToString();
				b.Rows[i - 1].Cells[7].Value = ((decimal)(i * 10) + md1.Value).ToString();
				// Adds a day-id row for each used type, with the same i*10 + type code the week
				// cells use, so the week and day-id grids refer to the same ids.
				for (int j = 0; j < UsedDayTypes.Length; j++)
					c.Rows.Add(new object[] { (i * 10 + UsedDayTypes[j]).ToString() });
				// Вставка дней в dataset'ы
				// Тарифные расписания
				for (int j = 0; j < UsedDayTypes.Length; j++)
				{
					// Picks the Data.Tariffing rows for this season and day type. Each match
					// becomes one switch row in Data.Days.
					DataRow[] t = Data.Tariffing.Select("Seson=" + i.ToString() + "AND TypeDay=" + UsedDayTypes[j].ToString());
					for (int k = 0; k < t.Length; k++)
					{
						DataRow r = Data.Days.NewRow();
						// Start time is "HH.MM.*" without zero padding. For example, HH 7 and MM
						// 30 give "7.30.*".
						r["TimeStart"] = t[k]["HH"].ToString() + "." + t[k]["MM"].ToString() + ".*";
						r["DayId"] = (i * 10 + UsedDayTypes[j]).ToString();
						r["TypeCal"] = s;
						r["Selector"] = t[k]["Tarif"].ToString();
						// Every generated row gets the same fixed script string, and only the
						// selector varies, taken from the tariff column.
						r["Script"] = "0.0.10.0.100.255";
						Data.Days.Rows.Add(r);
					}
				}
			}
			// Commits the added rows, so they are Unchanged before any view or export reads them.
			Data.Days.AcceptChanges();
			#endregion
		}

		/// <summary>
		/// Экспорт тарифного расписания в XML файл
		/// </summary>
		private void ExportCalendar(int _TypeCal = 1)
		{
			PrintStatus("Экспорт " + (_TypeCal == 1 ? "активного" : "пассивного") + " календаря в файл...");
			DataGridView a, b, c;
			string s;
			// The same grid and tag choice as CopyFromEEToDLMS, so an export writes back exactly
			// what that method or an import produced.
			if (_TypeCal == 1)
			{
				a = g_ActSeason; b = g_ActWeek; c = g_ActDayId; s = "3";
			}
			else
			{
				a = g_PassSeason; b = g_PassWeek; c = g_PassDayId; s = "7";
			}
			var f = new SaveFileDialog();
			try
			{
				// The suggested name joins the calendar kind with the current short date in the
				// user's culture format.
				f.FileName = (_TypeCal == 1 ? "Активный" : "Пассивный") + " календарь" + DateTime.Now.ToShortDateString();
				f.DefaultExt = ".xml";
				f.Filter = "Xml files (.xml)|*.xml";
				// Cancelling writes nothing and only reports the cancel.
				if (f.ShowDialog() == DialogResult.OK)
				{
					string fileName = f.FileName;
					XmlDocument doc = new XmlDocument();
					// The root is built detached and appended only after all four sections are
					// filled, and the declaration is then inserted in front of it.
					XmlNode docNode = doc.CreateElement("Root");

					// Секция с сезонами
					XmlNode SNode = doc.CreateElement("Seasons");
					// Every season row must have all three cells filled. A null cell throws on
					// ToString, the catch below reports it, and no file is saved.
					for (int i = 0; i < a.Rows.Count; i++)
					{
						// Конкретный сезон
						XmlNode curSeason = doc.CreateElement("Season");
						// Атрибут "Имя сезона"
						XmlAttribute curNameAttribute = doc.CreateAttribute("Name");
						curNameAttribute.Value = a.Rows[i].Cells[0].Value.ToString();
						curSeason.Attributes.Append(curNameAttribute);
						// Атрибут "Начало сезона
						curNameAttribute = doc.CreateAttribute("DataStart");
						curNameAttribute.Value = a.Rows[i].Cells[1].Value.ToString();
						curSeason.Attributes.Append(curNameAttribute);
						// Атрибут "Номер наименования недели"
						curNameAttribute = doc.CreateAttribute("Code");
						curNameAttribute.Value = a.Rows[i].Cells[2].Value.ToString();
						curSeason.Attributes.Append(curNameAttribute);
						SNode.AppendChild(curSeason);
					}
					docNode.AppendChild(SNode);

					// Секция с неделями
					XmlNode WNode = doc.CreateElement("Weeks");
					// Week cells 1–7 are written as D1–D7. Import reads these attributes back into
					// the same columns.
					for (int i = 0; i < b.Rows.Count; i++)
					{
						// Конкретная неделя
						XmlNode curWeek = doc.CreateElement("Week");
						// Атрибут "Имя недели"
						XmlAttribute curNameAttribute = doc.CreateAttribute("Name");
						curNameAttribute.Value = b.Rows[i].Cells[0].Value.ToString();
						curWeek.Attributes.Append(curNameAttribute);
						// Атрибут "Код типа ППД для понедельника"
						curNameAttribute = doc.CreateAttribute("D1");
						curNameAttribute.Value = b.Rows[i].Cells[1].Value.ToString();
						curWeek.Attributes.Append(curNameAttribute);
						// Атрибут "Код типа ППД для вторника"
						curNameAttribute = doc.CreateAttribute("D2");
						curNameAttribute.Value = b.Rows[i].Cells[2].Value.ToString();
						curWeek.Attributes.Append(curNameAttribute);
						// Атрибут "Код типа ППД для среды"
						curNameAttribute = doc.CreateAttribute("D3");
						curNameAttribute.Value = b.Rows[i].Cells[3].Value.ToString();
						curWeek.Attributes.Append(curNameAttribute);
						// Атрибут "Код типа ППД для четверга"
						curNameAttribute = doc.CreateAttribute("D4");
						curNameAttribute.Value = b.Rows[i].Cells[4].Value.ToString();
						curWeek.Attributes.Append(curNameAttribute);
						// Атрибут "Код типа ППД для пятницы"
						curNameAttribute = doc.CreateAttribute("D5");
						curNameAttribute.Value = b.Rows[i].Cells[5].Value.ToString();
						curWeek.Attributes.Append(curNameAttribute);
						// Атрибут "Код типа ППД для субботы"
						curNameAttribute = doc.CreateAttribute("D6");
						curNameAttribute.Value = b.Rows[i].Cells[6].Value.ToString();
						curWeek.Attributes.Append(curNameAttribute);
						// Атрибут "Код типа ППД для воскресенья"
						curNameAttribute = doc.CreateAttribute("D7");
						curNameAttribute.Value = b.Rows[i].Cells[7].Value.ToString();
						curWeek.Attributes.Append(curNameAttribute);
						WNode.AppendChild(curWeek);
					}
					docNode.AppendChild(WNode);

					// Секция с номерами типов дня
					XmlNode NTDNode = doc.CreateElement("Days");
					// Only the id column of each day-id row is stored.
					for (int i = 0; i < c.Rows.Count; i++)
					{
						// Конкретный тип дня
						XmlNode curDay = doc.CreateElement("Day");
						// Атрибут "Номер типа дня"
						XmlAttribute curNameAttribute = doc.CreateAttribute("Id");
						curNameAttribute.Value = c.Rows[i].Cells[0].Value.ToString();
						curDay.Attributes.Append(curNameAttribute);
						NTDNode.AppendChild(curDay);
					}
					docNode.AppendChild(NTDNode);

					// Секция с тарифным расписанием
					DataRow[] dr = Data.Days.Select("TypeCal=" + s);
					// Only Data.Days rows whose TypeCal matches this calendar go into DayTimes, so
					// the other calendar's switches stay out of the file.
					XmlNode TChNode = doc.CreateElement("DayTimes");
					for (int i = 0; i < dr.Length; i++)
					{
						// Конкретный тариф для типа дня в определённое время
						XmlNode curTDayChange = doc.CreateElement("DTime");
						// Атрибут "Тип дня"
						XmlAttribute curNameAttribute = doc.CreateAttribute("DayId");
						curNameAttribute.Value = dr[i]["DayId"].ToString();
						curTDayChange.Attributes.Append(curNameAttribute);
						// Атрибут "Время начала действия переключения"
						curNameAttribute = doc.CreateAttribute("TimeStart");
						curNameAttribute.Value = dr[i]["TimeStart"].ToString();
						curTDayChange.Attributes.Append(curNameAttribute);
						// Скрипт выбора требуемого ППД
						curNameAttribute = doc.CreateAttribute("Script");
						curNameAttribute.Value = dr[i]["Script"].ToString();
						curTDayChange.Attributes.Append(curNameAttribute);
						// Селектор управляющего объекта
						curNameAttribute = doc.CreateAttribute("Selector");
						curNameAttribute.Value = dr[i]["Selector"].ToString();
						curTDayChange.Attributes.Append(curNameAttribute);
						// Тип календаря
						curNameAttribute = doc.CreateAttribute("TypeCal");
						// The attribute is written from the tag, not from the row, and import
						// ignores it and applies its own tag.
						curNameAttribute.Value = s;
						curTDayChange.Attributes.Append(curNameAttribute);
						TChNode.AppendChild(curTDayChange);
					}
					docNode.AppendChild(TChNode);
					doc.AppendChild(docNode);
					// The declaration gives version 1.0 and standalone "yes" with no encoding.
					XmlDeclaration xmlDeclaration = doc.CreateXmlDeclaration("1.0", null, "yes");
					doc.InsertBefore(xmlDeclaration, docNode);

					// Save overwrites an existing file of that name; the save dialog is what asks
					// about replacing it.
					doc.Save(fileName);
					PrintStatus("Запись тарифного расписания в файл успешно");
				}
				else
				{
					PrintStatus("Запись тарифного расписания в файл - отмена");
				}
			}
			catch (Exception ex)
			{
				// Any failure from building or saving is reported with the error flag, and nothing
				// else is undone.
				PrintStatus("Запись тарифного расписания в файл - ошибка!!!" + ex.Message, true);
			}
		}

		/// <summary>
		/// Импорт тарифного расписания из XML файла
		/// </summary>
		private void ImportCalendar(int _TypeCal = 1)
		{
			PrintStatus("Импорт " + (_TypeCal == 1 ? "активного" : "пассивного") + " календаря из файла...");
			DataGridView a, b, c;
			string s;
			if (_TypeCal == 1)
			{
				a = g_ActSeason; b = g_ActWeek; c = g_ActDayId; s = "3";
			}
			else
			{
				a = g_PassSeason; b = g_PassWeek; c = g_PassDayId; s = "7";
			}

			var f = new OpenFileDialog();
			try
			{
				f.DefaultExt = ".xml";
				f.Filter = "Xml files (.xml)|*.xml";
				if (f.ShowDialog() == DialogResult.OK)
				{
					string fileName = f.FileName;
					XmlDocument doc = new XmlDocument();
					// With no resolver, external DTDs or entities referenced by the file are not
					// fetched while it loads.
					doc.XmlResolver = null;
					// Loading comes before clearing, so an unreadable or malformed file leaves the
					// grids and Data.Days as they were.
					doc.Load(fileName);

					// Очищаем предыдущее, когда файл выбран и прочитан
					a.Rows.Clear(); b.Rows.Clear(); c.Rows.Clear();

					// Удаляем записи из основного датафрейма
					foreach (DataRow r in Data.Days)
						if (r["TypeCal"].ToString() == s) r.Delete();
					// Removes this calendar's rows as in CopyFromEEToDLMS, while the other
					// calendar's rows stay.
					Data.Days.AcceptChanges();

					XmlNode rootNode = doc.DocumentElement;
					XmlNode curNode;
					int curRow;
					#region Бежим по нодам 
					// Top-level sections are matched by name in any order, and unknown names are
					// skipped. A missing section leaves its grid empty.
					for (int i = 0; i < rootNode.ChildNodes.Count; i++)
					{
						var curChildNode = rootNode.ChildNodes[i];
						switch (curChildNode.Name)
						{
							case "Seasons":
								for (int j = 0; j < curChildNode.ChildNodes.Count; j++)
								{
									curNode = curChildNode.ChildNodes[j];
									a.Rows.Add();
									// curRow - 1 addresses the row just added only while these
									// grids have no trailing new-entry row, unlike G_SpDays below.
									curRow = a.Rows.Count;
									// Every child must be an element carrying all the attributes
									// read here. A missing one throws, and the catch leaves this
									// partly imported, already cleared state in place.
									a.Rows[curRow - 1].Cells[0].Value = curNode.Attributes["Name"].Value;
									a.Rows[curRow - 1].Cells[1].Value = curNode.Attributes["DataStart"].Value;
									a.Rows[curRow - 1].Cells[2].Value = curNode.Attributes["Code"].Value;
								}
								break;
							case "Weeks":
								for (int j = 0; j < curChildNode.ChildNodes.Count; j++)
								{
									curNode = curChildNode.ChildNodes[j];
									b.Rows.Add();
									curRow = b.Rows.Count;
									b.Rows[curRow - 1].Cells[0].Value = curNode.Attributes["Name"].Value;
									b.Rows[curRow - 1].Cells[1].Value = curNode.Attributes["D1"].Value;
									b.Rows[curRow - 1].Cells[2].Value = curNode.Attributes["D2"].Value;
									b.Rows[curRow - 1].Cells[3].Value = curNode.Attributes["D3"].Value;
									b.Rows[curRow - 1].Cells[4].Value = curNode.Attributes["D4"].Value;
									b.Rows[curRow - 1].Cells[5].Value = curNode.Attributes["D5"].Value;
									b.Rows[curRow - 1].Cells[6].Value = curNode.Attributes["D6"].Value;
									b.Rows[curRow - 1].Cells[7].Value = curNode.Attributes["D7"].Value;
								}
								break;
							case "Days":
								for (int j = 0; j < curChildNode.ChildNodes.Count; j++)
								{
									curNode = curChildNode.ChildNodes[j];
									c.Rows.Add();
									curRow = c.Rows.Count;
									c.Rows[curRow - 1].Cells[0].Value = curNode.Attributes["Id"].Value;
								}
								break;
							case "DayTimes":
								for (int j = 0; j < curChildNode.ChildNodes.Count; j++)
								{
									curNode = curChildNode.ChildNodes[j];
									var curNewRow = Data.Days.NewRow();
									curNewRow["TimeStart"] = curNode.Attributes["TimeStart"].Value;
									curNewRow["DayId"] = curNode.Attributes["DayId"].Value;
									// The tag of the calendar being imported always wins, so a
									// file saved from the active calendar can be loaded as the
									// passive one.
									curNewRow["TypeCal"] = s;
									curNewRow["Selector"] = curNode.Attributes["Selector"].Value;
									curNewRow["Script"] = curNode.Attributes["Script"].Value;
									Data.Days.Rows.Add(curNewRow);
								}
								// Commits the imported switch rows before the next section is
								// read.
								Data.Days.AcceptChanges();
								break;
						}
					}
					#endregion
					PrintStatus("Импорт тарифного расписания в файл успешно");
				}
				else
				{
					PrintStatus("Импорт тарифного расписания в файл - отмена");
				}
			}
			catch (Exception ex)
			{
				PrintStatus("Импорт тарифного расписания в файл - ошибка!!!" + ex.Message, true);
			}
		}

		#endregion

		#region Действующий календарь

		private void rb_TypeJurnals_SelectedIndexChanged(object sender, EventArgs e)
		{
			// The chosen journal type is stored in the map, and the total length becomes record
			// count × record size: 9 bytes for type 0 and 13 for any other. For example, 10
			// records of type 1 give 130.
			SmartMap.Bl_E.JurType = (byte)rb_TypeJurnals.SelectedIndex;
			int LenJur = 9;
			if (SmartMap.Bl_E.JurType == 0) LenJur = 9; else LenJur = 13;
			se_LenJur.Value = se_RecCount_Jur.Value * LenJur;
			// The journal counter is set to the number of rows in Data.Jurnals.
			C_Jurnal.Value = Data.Jurnals.Rows.Count;
		}

		/// <summary>
		/// Копирует данные из ЭЕПРОМ в DataSet'ы для  ДЛМС - Списки сезонов, недель и календаря
		/// </summary>
		private void b_CopyFromEEToDLMS_Act_Click(object sender, EventArgs e)
		{
			CopyFromEEToDLMS(1);
		}

		private void g_ActDayId_SelectionChanged(object sender, EventArgs e)
		{
			// Does nothing when the grid is empty or the current row's id cell is blank.
			if (g_ActDayId.RowCount == 0) return;
			if (g_ActDayId.CurrentRow.Cells[0].Value == null) return;
			// DayId and TypeCal are compared as strings. Each calendar grid gets its own view, so
			// selecting in one grid leaves the other as it is.
			DataView view = new DataView(Data.Days);
			// DayId and TypeCal are quoted, so they are compared as text. Rows edited through this
			// view are edits to Data.Days itself.
			view.RowFilter =
				string.Format("DayId = '{0}' and TypeCal = '{1}'",
					g_ActDayId.CurrentRow.Cells[0].Value.ToString(),
					@"3"
				);
			g_ActDays.DataSource = view;
		}

		/// <summary>
		/// Экспорт тарифного расписания в XML файл
		/// </summary>
		private void b_ActExp_Click(object sender, EventArgs e)
		{
			ExportCalendar(1);
		}

		/// <summary>
		/// Импорт тарифного расписания из XML файла
		/// </summary>
		private void bActImp_Click(object sender, EventArgs e)
		{
			ImportCalendar(1);
		}

		#endregion

		#region Пассивный календарь

		/// <summary>
		/// Копирует данные из ЭЕПРОМ в DataSet'ы для  ДЛМС - Списки сезонов, недель и календаря
		/// </summary>
		private void b_CopyFromEEToDLMS_Pass_Click(object sender, EventArgs e)
		{
			CopyFromEEToDLMS(2);
		}

		private void g_PassDayId_SelectionChanged(object sender, EventArgs e)
		{
			// Same as the active handler, but filters on tag "7" and feeds g_PassDays.
			if (g_PassDayId.RowCount == 0) return;
			if (g_PassDayId.CurrentRow.Cells[0].Value == null) return;
			DataView view = new DataView(Data.Days);
			view.RowFilter =
				string.Format("DayId = '{0}' and TypeCal = '{1}'",
					g_PassDayId.CurrentRow.Cells[0].Value.ToString(),
					@"7"
				);
			g_PassDays.DataSource = view;
		}

		/// <summary>
		/// Экспорт тарифного расписания в XML файл
		/// </summary>
		private void b_PasExp_Click(object sender, EventArgs e)
		{
			ExportCalendar(2);
		}

		/// <summary>
		/// Импорт тарифного расписания из XML файла
		/// </summary>
		private void bPasImp_Click(object sender, EventArgs e)
		{
			ImportCalendar(2);
		}

		#endregion

		#region Вкладка "Спецдни"

		private void b_CopyFromEEToDLMS_SDays_Click(object sender, EventArgs e)
		{
			// Rebuilds the list from Data.Holiday followed by Data.SpecialDay, numbering all rows
			// 1, 2, 3… across both tables with a wildcard year.
			G_SpDays.Rows.Clear();
			DataRow r;
			int n = 1, spday = Data.Holiday.Rows.Count;
			for (int i = 1; i <= spday; i++)
			{
				// Rows.Add places each new row before the grid's new-entry row, so index i - 1 is
				// the row just added.
				r = Data.Holiday[i - 1];
				G_SpDays.Rows.Add();
				G_SpDays.Rows[i - 1].Cells[0].Value = (n++).ToString();
				// Day and month are padded to two digits, for example 5 becomes "05".
				G_SpDays.Rows[i - 1].Cells[1].Value = r["D"].ToString().PadLeft(2, '0');
				G_SpDays.Rows[i - 1].Cells[2].Value = r["M"].ToString().PadLeft(2, '0');
				G_SpDays.Rows[i - 1].Cells[3].Value = "*";
			}
			for (int i = 1; i <= Data.SpecialDay.Rows.Count; i++)
			{
				r = Data.SpecialDay[i - 1];
				G_SpDays.Rows.Add();
				// Special days follow the holidays, offset by the holiday count. For example, with
				// 3 holidays and 2 special days, the special days land at indices 3 and 4 and are
				// numbered 4 and 5.
				G_SpDays.Rows[i - 1 + spday].Cells[0].Value = (n++).ToString();
				G_SpDays.Rows[i - 1 + spday].Cells[1].Value = r["D"].ToString().PadLeft(2, '0');
				G_SpDays.Rows[i - 1 + spday].Cells[2].Value = r["M"].ToString().PadLeft(2, '0');
				G_SpDays.Rows[i - 1 + spday].Cells[3].Value = "*";
			}
		}

		/// <summary>
		/// Экспорт списка специальных дней в XML файл
		/// </summary>
		private void b_SDaysExp_Click(object sender, EventArgs e)
		{
			var f = new SaveFileDialog();
			try
			{
				// Файл
				f.FileName = "Список спецдней" + DateTime.Now.ToShortDateString();
				f.DefaultExt = ".xml";
				f.Filter = "Xml files (.xml)|*.xml";
				if (f.ShowDialog() == DialogResult.OK)
				{
					// Имя файла
					string fileName = f.FileName;
					XmlDocument doc = new XmlDocument();
					XmlNode docNode = doc.CreateElement("Root");
					// Записи о специальных днях
					XmlNode TDNode = doc.CreateElement("SpecDays");
					// The grid's new-entry row is skipped. A row is written only if its four cells
					// are not all blank; an empty (null) cell counts as blank.
					for (int i = 0; i < G_SpDays.Rows.Count; i++)
					{
						if (!G_SpDays.Rows[i].IsNewRow)
						{
							string s = "";
							for (int j = 0; j < 4; j++)
								s += Convert.ToString(G_SpDays.Rows[i].Cells[j].Value).Trim();
							if (s != "")
							{
								XmlNode AT = doc.CreateElement("Day");
								XmlAttribute aXA;
								aXA = doc.CreateAttribute("Id");
								// Cell values are written as stored, with no padding or checks.
								// Convert.ToString writes an empty cell as an empty attribute.
								aXA.Value = Convert.ToString(G_SpDays.Rows[i].Cells[0].Value);
								AT.Attributes.Append(aXA);
								aXA = doc.CreateAttribute("DD");
								aXA.Value = Convert.ToString(G_SpDays.Rows[i].Cells[1].Value);
								AT.Attributes.Append(aXA);
								aXA = doc.CreateAttribute("MM");
								aXA.Value = Convert.ToString(G_SpDays.Rows[i].Cells[2].Value);
								AT.Attributes.Append(aXA);
								aXA = doc.CreateAttribute("YY");
								aXA.Value = Convert.ToString(G_SpDays.Rows[i].Cells[3].Value);
								AT.Attributes.Append(aXA);
								TDNode.AppendChild(AT);
							}
						}
					}
					docNode.AppendChild(TDNode);
					doc.AppendChild(docNode);
					// The same declaration and layout as the calendar export: a Root element
					// holding one SpecDays section.
					XmlDeclaration xmlDeclaration = doc.CreateXmlDeclaration("1.0", null, "yes");
					doc.InsertBefore(xmlDeclaration, docNode);
					doc.Save(fileName);
					PrintStatus("Запись списка специальных дней в файл успешно");
				}
				else
				{
					PrintStatus("Запись списка специальных дней в файл - отмена");
				}
			}
			catch (Exception ex)
			{
				PrintStatus("Запись списка специальных дней в файл - ошибка!!!" + ex.Message, true);
			}
		}

		/// <summary>
		/// Импорт списка специальных дней из XML файла
		/// </summary>
		private void b_SDaysImp_Click(object sender, EventArgs e)
		{
			var f = new OpenFileDialog();
			try
			{
				f.DefaultExt = ".xml";
				f.Filter = "Xml files (.xml)|*.xml";
				if (f.ShowDialog() == DialogResult.OK)
				{
					string fileName = f.FileName;
					XmlDocument doc = new XmlDocument();
					doc.XmlResolver = null;
					doc.Load(fileName);
					// The grid is cleared only once a file is chosen and read, so cancelling
					// keeps it.
					G_SpDays.Rows.Clear();
					XmlNode rootNode = doc.DocumentElement;
					XmlNode curNode;
					int curRow;
					for (int i = 0; i < rootNode.ChildNodes.Count; i++)
					{
						var curChildNode = rootNode.ChildNodes[i];
						// Only the first SpecDays section is read. The break leaves the outer loop
						// as soon as it is done.
						if (curChildNode.Name == "SpecDays")
						{
							for (int j = 0; j < curChildNode.ChildNodes.Count; j++)
							{
								curNode = curChildNode.ChildNodes[j];
								G_SpDays.Rows.Add();
								curRow = G_SpDays.Rows.Count;
								// Rows.Count includes the grid's trailing new-entry row, so the
								// row just added sits at Count - 2.
								G_SpDays.Rows[curRow - 2].Cells[0].Value = curNode.Attributes["Id"].Value;
								G_SpDays.Rows[curRow - 2].Cells[1].Value = curNode.Attributes["DD"].Value;
								G_SpDays.Rows[curRow - 2].Cells[2].Value = curNode.Attributes["MM"].Value;
								G_SpDays.Rows[curRow - 2].Cells[3].Value = curNode.Attributes["YY"].Value;
							}
							break;
						}
					}
					// A file with no SpecDays section still reports success and leaves the grid
					// empty.
					PrintStatus("Импорт списка специальных дней - успешно");
				}
				else
				{
					PrintStatus("Импорт списка специальных дней - отмена");
				}
			}
			catch (Exception ex)
			{
				PrintStatus("Импорт списка специальных дней - ошибка!!!" + ex.Message, true);
			}
		}

		#endregion

		#endregion
		#region Калибровка

		private void chbl_AlgoritmRecoredCreate_Leave(object sender, EventArgs e)
		{
			// The same check runs when the list loses focus and when its dropdown closes.
			AlgoritmCheck();
		}

		private void chbl_AlgoritmRecoredCreate_Closed(object sender, ClosedEventArgs e)
		{
			AlgoritmCheck();
		}
		#endregion
		#region Журналы событий
		private void Tab_Arc_SelectedPageChanged(object sender, DevExpress.XtraTab.TabPageChangedEventArgs e)
		{
			// Later journal handlers read DefaultJurnalTable, and any other page leaves the
			// current table as it is.
			if (Tab_Arc.SelectedTabPage == page_GSGPKE)
			{
				DefaultJurnalTable = Data.Jurnals;
			}
			else if (Tab_Arc.SelectedTabPage == Page_DLMS_Jur)
			{
				DefaultJurnalTable = Data.Jurnals2;
			}
		}
		private void C_Jurnal2_EditValueChanged(object sender, EventArgs e)
		{
			// Keeps the selector's items as "1".."N" for N = C_Jurnal2. Growing appends the
			// missing numbers; for example, 3 → 5 adds "4" and "5".
			if ((int)C_Jurnal2.Value > c_Jur2_Selector.Properties.Items.Count)
			{
				for (int i = c_Jur2_Selector.Properties.Items.Count; i < (int)C_Jurnal2.Value; i++)
					c_Jur2_Selector.Properties.Items.Add((i + 1).ToString());
			}
			else if ((int)C_Jurnal2.Value < c_Jur2_Selector.Properties.Items.Count)
			{
				// Shrinking removes items from the end until N remain.
				for (int i = c_Jur2_Selector.Properties.Items.Count; i > (int)C_Jurnal2.Value; i--)
					c_Jur2_Selector.Properties.Items.Remove(c_Jur2_Selector.Properties.Items[i - 1]);
			}
			// The selection is always reset, so no journal stays chosen after the count changes.
			c_Jur2_Selector.SelectedIndex = -1;
		}
		private void b_Jur2_Add_Click(object sender, EventArgs e)
		{
			// At most 32 journals are allowed, and the count (with the map's list) only increases
			// after confirmation.
			if (C_Jurnal2.Value + 1 > 32)
				MessageBox.Show("Нельзя создавать больше 32 журналов");
			else
			{
				// Nothing is added unless the user confirms.
				if (MessageBox.Show("Добавить журнал №" + (C_Jurnal2.Value + 1).ToString() + "?", "Добавление журнала", MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
				{
					// The new journal takes the current J2_Count as its index before the
					// post-increment raises the count. For example, J2_Count 4 gives Ind 4 and a
					// new count of 5.
					SmartMap.Bl_E.LJurnals2.Add(new Argo.Devices.SmartOn.Map.Jurnal2 { Ind = SmartMap.Bl_E.J2_Count++ });
					C_Jurnal2.Value++;
				}
			}
		}
		private void c_Jur2_Selector_Enter(object sender, EventArgs e)
		{
			// With nothing selected there is no journal row to update.
			if (c_Jur2_Selector.SelectedIndex == -1) return;
			// The zero-based selector index is matched against Ind, so item "1" maps to Ind 0.
			DataRow[] r = DefaultJurnalTable.Select("Ind=" + c_Jur2_Selector.SelectedIndex.ToString());
			// Exactly one row must match. Zero or several matches only show a warning with the
			// count, and nothing is written.
			if (r.Count() != 1)
			{
				MessageBox.Show(string.Format("Обнаружено недопустимое количество ({0}) журналов с указанным номером", r.Count().ToString()), "Внимание!");
				return;
			}
			DataRow curRow = r[0];
			// Copies the four editor values into the matching journal row.
			curRow["RecCount"] = se_RecCount_Jur2.Value;
			curRow["LenRec"] = se_LenRec_Jur2.Value;
			curRow["TypeEvent"] = se_TypeEvent_Jur2.Value;
			curRow["Adr"] = se_AdrJur2.Value;
			// Accepts changes across the whole Data set, not only this row.
			Data.AcceptChanges();
		}

		#endregion

	}
}
