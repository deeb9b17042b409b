namespace LanvoBex
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Data;
    using System.Linq;
    using System.Windows.Forms;
    using Argo;

    public partial class FMain : Form
    {
        #region обработчики событий

        private void c_Jur_Selector_Enter(object sender, EventArgs e)
        {
            if (this.c_Jur_Selector.SelectedIndex == -1) return;
            DataRow[] _dr = DefaultJurnalTable.Select("Ind=" + c_Jur_Selector.SelectedIndex.ToString());
            if (_dr.Count() != 1)
            {
                MessageBox.Show("Обнаружено недопустимое количество (" + _dr.Count().ToString() + ") журналов с указанным номером", "Внимание!");
            }
            else
            {
                DataRow dr = _dr.First();
                dr["RecCount"] = this.se_RecCount_Jur.Value;
                char[] mask = new char[16];
                for (int i = 0; i < 16; i++) mask[i] = '0';

                for (int i = 0; i < this.JournalBits1List.Items.Count; i++)
                {
                    if (this.JournalBits1List.Items[i].CheckState == CheckState.Checked) mask[i] = '1'; else mask[i] = '0';
                }
                dr["BS1"] = new string(mask);
                dr["Adr"] = this.JournalAddressSpin.Value;
                for (int i = 0; i < 16; i++) mask[i] = '0';
                for (int i = 0; i < this.JournalBits2List.Items.Count; i++)
                {
                    if (this.JournalBits2List.Items[i].CheckState == CheckState.Checked) mask[i] = '1'; else mask[i] = '0';
                }
                dr["BS2"] = new string(mask);
                Data.AcceptChanges();
            }
        }

        private void c_Jur_Selector_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (this.c_Jur_Selector.SelectedIndex == -1) return;
            DataRow[] _dr = DefaultJurnalTable.Select("Ind=" + c_Jur_Selector.SelectedIndex.ToString());
            if (_dr.Count() > 1)
            {
                MessageBox.Show("Найдено записей по журналам более 1", "Поиск информации по журналам");
            }
            else
            {
                DataRow dr;
                if (_dr.Count() == 0)
                {
                    dr = DefaultJurnalTable.NewRow();
                    dr["Ind"] = this.c_Jur_Selector.SelectedIndex;
                    DefaultJurnalTable.Rows.Add(dr);
                    Data.AcceptChanges();
                }
                else
                {
                    dr = _dr.First();
                }
                if (!string.IsNullOrEmpty(dr["RecCount"].ToString())) this.se_RecCount_Jur.Value = int.Parse(dr["RecCount"].ToString()); else this.se_RecCount_Jur.Value = 1;
                if (!string.IsNullOrEmpty(dr["Adr"].ToString())) this.JournalAddressSpin.Value = int.Parse(dr["Adr"].ToString()); else this.JournalAddressSpin.Value = 0;
                int LenRec = 9;
                if (this.SmartMap.Bl_E.JurType == 1) LenRec = 13;
                this.se_LenJur.Value = this.se_RecCount_Jur.Value * LenRec;

                if (!string.IsNullOrEmpty(dr["BS1"].ToString()))
                {
                    char[] mask = dr["BS1"].ToString().ToCharArray();
                    if (mask.Count() < this.JournalBits1List.Items.Count)
                    {
                        Array.Resize(ref mask, this.JournalBits1List.Items.Count);
                    }
                    for (int i = 0; i < this.JournalBits1List.Items.Count; i++)
                    {
                        if (mask[i] == '1') this.JournalBits1List.Items[i].CheckState = CheckState.Checked; else this.JournalBits1List.Items[i].CheckState = CheckState.Unchecked;
                    }
                }
                else
                {
                    for (int i = 0; i < this.JournalBits1List.Items.Count; i++) this.JournalBits1List.Items[i].CheckState = CheckState.Unchecked;
                }

                if (!string.IsNullOrEmpty(dr["BS2"].ToString()))
                {
                    char[] mask = dr["BS2"].ToString().ToCharArray();
                    if (mask.Count() < this.JournalBits2List.Items.Count)
                    {
                        Array.Resize(ref mask, this.JournalBits2List.Items.Count);
                    }
                    for (int i = 0; i < this.JournalBits2List.Items.Count; i++)
                    {
                        if (mask[i] == '1') this.JournalBits2List.Items[i].CheckState = CheckState.Checked; else this.JournalBits2List.Items[i].CheckState = CheckState.Unchecked;
                    }
                }
                else
                {
                    for (int i = 0; i < this.JournalBits2List.Items.Count; i++) this.JournalBits2List.Items[i].CheckState = CheckState.Unchecked;
                }

            }
        }
        #endregion

        private byte[] Compil_E()
        {
            byte[] arr = new byte[2];
            //1-й байт emm
            arr[0] = (byte)this.C_BD.Value;
            //2-й байт emm
            arr[1] = (byte)this.C_Jurnal.Value;
            if(this.C_Jurnal2.Value>0)
            {
                byte hn = (byte)(((byte)this.C_Jurnal2.Value & 0x7) << 5);
                byte ln = (byte)(((byte)this.C_Jurnal2.Value & 0x38) << 5);
                arr[0] = (byte)(arr[0] | hn);
                arr[1] = (byte)(arr[1] | ln);
            }
            //признак события при запитывании от хвоста
            if (this.rb_TypeJurnals.SelectedIndex == 1) arr[1] += 0x80;

            DataRow[] _dr = Data.Tables["BD"].Select("Ind<" + this.C_BD.Value.ToString());
            //Произошли изменения
            if (_dr.Count() != this.C_BD.Value)
            {
                MessageBox.Show("Найдено несоответствие количества записей по базам");
                return new byte[0];
            }

            int RecordHeadLen = 10;

            if (this.isDLMS.Checked) RecordHeadLen = 14;

            Data.BD.DefaultView.Sort = "Ind ASC";

            foreach (DataRowView r in Data.BD.DefaultView)
            {
                int ind = arr.Length;
                Array.Resize(ref arr, arr.Length + RecordHeadLen + 10);

                DataRow dr = r.Row;

                if (dr["Type_BD"].ToString() == "0" || dr["Type_BD"].ToString() == "") arr[ind] = byte.Parse(dr["Type_Per"].ToString()); else arr[ind] = 0xFF;
                arr[ind + 1] = byte.Parse(dr["CountByPer"].ToString());
                FillArray(ref arr, ind + 2, 2, uint.Parse(dr["CountAll"].ToString()));
                arr[ind + 4] = byte.Parse(dr["LenRec"].ToString());
                byte[] HeadByte = new byte[] { byte.Parse(dr["LenHead"].ToString()) };
                BitArray ba = new BitArray(HeadByte);
                ba[3] = bool.Parse(dr["A3"].ToString());
                ba[4] = bool.Parse(dr["A4"].ToString());
                ba[5] = bool.Parse(dr["A5"].ToString());
                ba[6] = bool.Parse(dr["A6"].ToString());
                ba.CopyTo(HeadByte, 0);
                arr[ind + 5] = HeadByte[0];
                FillArray(ref arr, ind + 6, 4, uint.Parse(dr["Adr"].ToString()));

                string BitString = dr["BString"].ToString().PadRight(RecordHeadLen * 8, '0');
                #region Формирование секции модификаторов
                for (byte i = 0; i < RecordHeadLen; i++)
                {
                    char[] bit_arr = BitString.Substring(8 * i, 8).ToCharArray();
                    Array.Reverse(bit_arr);
                    string current_byte = new string(bit_arr);
                    arr[ind + 10 + i] = Bin2Byte(current_byte);
                }
                #endregion
            }

            #region Формирование секции журналов
            /*секция журналов
             */
            Data.Jurnals.DefaultView.Sort = "Ind ASC";
            foreach (DataRowView r in Data.Jurnals.DefaultView)
            {
                int ind = arr.Length;
                Array.Resize(ref arr, arr.Length + 10);

                DataRow dr = r.Row;

                FillArray(ref arr, ind, 2, uint.Parse(dr["RecCount"].ToString()));
                FillArray(ref arr, ind + 2, 4, uint.Parse(dr["Adr"].ToString()));
                char[] bit_arr = dr["BS1"].ToString().PadRight(16, '0').ToCharArray();
                Array.Reverse(bit_arr);
                string st = new string(bit_arr);
                arr[ind + 6] = Bin2Byte(st.Substring(8, 8));
                arr[ind + 7] = Bin2Byte(st.Substring(0, 8));
                bit_arr = dr["BS2"].ToString().PadRight(16, '0').ToCharArray();
                Array.Reverse(bit_arr);
                st = new string(bit_arr);
                arr[ind + 8] = Bin2Byte(st.Substring(8, 8));
                arr[ind + 9] = Bin2Byte(st.Substring(0, 8));
            }
            #endregion

            #region Формирование секции журналов событий
            /*секция журналов событий
             */
            Data.Jurnals2.DefaultView.Sort = "Ind ASC";
            foreach (DataRowView r in Data.Jurnals2.DefaultView)
            {
                int ind = arr.Length;
                Array.Resize(ref arr, arr.Length + 8);

                DataRow dr = r.Row;
                arr[ind] = byte.Parse(dr["TypeEvent"].ToString());

                FillArray(ref arr, ind + 1, 2, uint.Parse(dr["RecCount"].ToString()));
                FillArray(ref arr, ind + 3, 4, uint.Parse(dr["Adr"].ToString()));
                arr[ind + 7] = byte.Parse(dr["LenRec"].ToString());
            }
            #endregion

            //Контрольная сумма
            byte crc8 = CRC8_dallas(arr);
            return arr.Concat(new byte[] { crc8 }).ToArray();
        }

        private byte[] Compil_F()
        {
            int i;
            DataRow dr;
            if (!this.ch_EnableDistrib.Checked) return new byte[0];
            //Принудительное обновление массива с фреймами для корректной нумерации индексов
            if (Data.Frames.Count() > 0) b_Ref_Click(null, null);
            
            //Информация по функциям счетчика SEND 2B
            byte[] arr = new byte[2] { (byte)this.F0_1.SelectedIndex, byte.Parse(this.CycleValueBox.Items[this.CycleValueBox.SelectedIndex].ToString()) };
            string b = this.Flag0Check.Checked ? "1" : "0";
            b = (this.Flag1Check.Checked ? "1" : "0") + b;
            b = (this.Flag2Check.Checked ? "1" : "0") + b;
            b = (this.Flag3Check.Checked ? "1" : "0") + b;
            b = (this.Flag4Check.Checked ? "1" : "0") + b;
            //numROEV
            b = Byte2Bin((byte)(this.TypeCombo.SelectedIndex < 0 ? 0 : this.TypeCombo.SelectedIndex)).Substring(5, 3) + b;

            //numAlarmJournal
            string c = Byte2Bin((byte)(this.ModeRadioGroup.SelectedIndex < 0 ? 0 : this.ModeRadioGroup.SelectedIndex)).Substring(6, 2);
            c = ((this.Flag10Check.Checked ? "1" : "0") + c).PadLeft(8,'0');


            arr = arr.Concat(new byte[] { Bin2Byte(b), Bin2Byte(c) }).ToArray();

            arr = arr.Concat(BitConverter.GetBytes((UInt16)this.FirstTimeSpin.Value)).ToArray();
            arr = arr.Concat(BitConverter.GetBytes((UInt16)this.SecondTimeSpin.Value)).ToArray();

            #region Маски циклических фреймов
            BitArray ba;
            /*секция переменных statusCPL1 
             */
            byte[] interrim = new byte[1];
            ba = new BitArray(interrim);
            for (i = 0; i < this.SendFlags1List.ItemCount; i++) ba[i] = this.SendFlags1List.Items[i].CheckState == CheckState.Checked;
            ba.CopyTo(interrim, 0);
            arr = arr.Concat(interrim).ToArray();

            /*секция переменных statusCPL2 */
            interrim = new byte[1];
            ba = new BitArray(interrim);
            for (i = 0; i < this.SendFlags2List.ItemCount; i++) ba[i] = this.SendFlags2List.Items[i].CheckState == CheckState.Checked;
            ba.CopyTo(interrim, 0);
            arr = arr.Concat(interrim).ToArray();
            #endregion

            /*секция переменных Speed GET и SendAlgoritm 4B
             */
            interrim = BitConverter.GetBytes((uint)this.IdentifierSpin.Value);
            interrim[3] = (byte)this.SendAlgoritm.Value;
            arr = arr.Concat(interrim).ToArray();
            #region Формирование секции фреймов
            /*секция фреймов
             */

            Dictionary<int,int> fr = new Dictionary<int, int>();
            int _ind = 0; //Вычисление индекса фрейма. Для массива архитектура одна, индексация со смешением.
            DataRow[] _dr = Data.Frames.Select("Sect<>''", "Ind");
            foreach(DataRow _r in _dr)
            {
                fr.Add(_ind++, int.Parse(_r["Ind"].ToString()));
            }

            #region Установка циклического фрейма
            _dr = Data.Frames.Select("B_On= true");
            if (_dr.Length == 1)
            {
                dr = _dr[0];
                int n_ind = fr.Where(e => e.Value == int.Parse(dr["Ind"].ToString())).First().Key;
                arr = arr.Concat(new byte[] { (byte)n_ind }).ToArray();
            }
            else
            {
                MessageBox.Show("Внимание! Не указан фрейм (или их указано больше одного), который включает блок записи.", "Ошибка");
                return new byte[0];
            }
            #endregion
            #region Установка первого фрейма секции Send, участвующего в циклической передачи
            _dr = Data.Frames.Select("B_1= true");
            if (_dr.Length == 1)
            {
                dr = _dr[0];
                int n_ind = fr.Where(e => e.Value == int.Parse(dr["Ind"].ToString())).First().Key;
                arr = arr.Concat(new byte[] { (byte)n_ind }).ToArray();
            }
            else
            {
                MessageBox.Show("Внимание! Не указан первый фрейм секции Send, участвующего в циклической передаче блоков.", "Ошибка");
                return new byte[0];
            }
            #endregion
            #region Установка последнего фрейма секции Send, участвующего в циклической передачи
            _dr = Data.Frames.Select("B_Last= true");
            if (_dr.Length == 1)
            {
                dr = _dr[0];
                int n_ind = fr.Where(e => e.Value == int.Parse(dr["Ind"].ToString())).First().Key;
                arr = arr.Concat(new byte[] { (byte)n_ind }).ToArray();
            }
            else
            {
                MessageBox.Show("Внимание! Не указан последний фрейм секции Send, участвующего в циклической передаче блоков.", "Ошибка");
                return new byte[0];
            }
            #endregion

            byte _c = (byte)Data.Frames.Select("Sect= 'Connect'").Count();
            byte _m = (byte)(_c == 0 ? 0xFF : _c - 1);
            arr = arr.Concat(new byte[] { _m }).ToArray();

            _c = (byte)Data.Frames.Select("Sect= 'Send'").Count();
            _m += _c;
            arr = arr.Concat(new byte[] { (byte)(_c == 0 ? 0xFF : _m) }).ToArray();

            _c = (byte)Data.Frames.Select("Sect= 'Disconnect'").Count();
            _m += _c;
            arr = arr.Concat(new byte[] { (byte)(_c == 0 ? 0xFF : _m) }).ToArray();

            _c = (byte)(Data.Frames.Select("Sect= 'Break'").Count());
            _m += _c;
            arr = arr.Concat(new byte[] { (byte)(_c == 0 ? 0xFF : _m) }).ToArray();
            #endregion
            #region Формирование секции вариантов
            arr = arr.Concat(new byte[] { (byte)this.EndTypeCombo.SelectedIndex, byte.Parse(this.EndCountCombo.Items[this.EndCountCombo.SelectedIndex].ToString()) }).ToArray();
            //Установка маркеров завершающих фреймов
            DataRow[] ar = Data.Frames.Select("Sect= 'IniCom' and ICO_LastFrameVar=true", "Ind");
            if (ar.Count() > 8)
            {
                MessageBox.Show("Обнаружено конечных фреймов для вариантов больше 8. Блок F не сформирован", "Ошибка.");
                return new byte[0];
            }
            byte[] mod_arr = new byte[8] { 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF };
            if (ar.Count() > 0)
            {
                for (int j = 0; j < ar.Count(); j++) mod_arr[j] = (byte)(byte.Parse(ar[j]["Ind"].ToString()) - 1);
                byte m_ind = Data.Frames.Where(p => p.Sect == "IniCom").Max(p => p.Ind);
                int lastPos = Array.IndexOf(mod_arr, (byte)(m_ind - 1));
                //Если есть нормальный элемент, 
                //то не надо думать о последнем, т.к. программист не слабак
                if (lastPos == -1 && ar.Count() < 8) mod_arr[ar.Count()] = (byte)(m_ind - 1);
            }
            else
            {
                //Установка маркера окончания операции сбора ответов в нулевом варианте
                if (Data.Frames.Select("Sect= 'IniCom'").Count() > 0)
                {
                    byte m_ind = Data.Frames.Where(p => p.Sect == "IniCom").Max(p => p.Ind);
                    if (m_ind > 0) mod_arr[0] = (byte)(m_ind - 1);
                }
            }
            arr = arr.Concat(mod_arr).ToArray();
            #endregion

            List<byte[]> ListFrameSections = new List<byte[]>();

            for (i = 0; i < fr.Count; i++)
            {
                dr = Data.Frames.Select("Ind=" + fr[i].ToString())[0];
                byte[] interarr = BitConverter.GetBytes(UInt16.Parse(dr["PowerKey1"].ToString()));
                interarr = interarr.Concat(BitConverter.GetBytes(UInt16.Parse(dr["PowerKey2"].ToString()))).ToArray();
                interarr = interarr.Concat(BitConverter.GetBytes(UInt16.Parse(dr["Timeout"].ToString()))).ToArray();
                interarr = interarr.Concat(BitConverter.GetBytes(UInt16.Parse(dr["Pause"].ToString()))).ToArray();
                interarr = interarr.Concat(new byte[] { byte.Parse(dr["Trycount"].ToString()) }).ToArray();
                interarr = interarr.Concat(new byte[] { byte.Parse(dr["Endlim"].ToString()) }).ToArray();
                interarr = interarr.Concat(new byte[] { byte.Parse(dr["Nframe"].ToString()) }).ToArray();
                interarr = interarr.Concat(new byte[] { (byte)(dr["TX"].ToString().Length / 2) }).ToArray();
                interarr = interarr.Concat(new byte[] { (byte)(dr["RX"].ToString().Length / 2) }).ToArray();
                interarr = interarr.Concat(Utils.HexStringToBytes(dr["TX"].ToString())).ToArray();
                interarr = interarr.Concat(Utils.HexStringToBytes(dr["RX"].ToString())).ToArray();
                ListFrameSections.Add(interarr);
            }
            arr = arr.Concat(new byte[] { (byte)ListFrameSections.Count }).ToArray();

            UInt16 ui16st = (UInt16)(arr.Length + ListFrameSections.Count * 2);

            //Адреса начала каждой выделенной секции. Вычислениям не подлежит. еще раз - не подлежит вычислениям.
            for (i = 0; i < ListFrameSections.Count; i++)
            {
                arr = arr.Concat(BitConverter.GetBytes(ui16st)).ToArray();
                ui16st += (UInt16)(ListFrameSections[i].Length);                
            }

            for (i = 0; i < ListFrameSections.Count; i++) arr = arr.Concat(ListFrameSections[i]).ToArray();

            byte crc8 = CRC8_dallas(arr);
            return arr.Concat(new byte[] { crc8 }).ToArray();
        }

        /// <summary>
        /// Формирование поля пароля DLMS: байт длины и до 16 байт пароля, дополненные нулями
        /// </summary>
        private byte[] SetPasworg(string _str)
        {
            byte[] tmp = HexStringToBytes(_str);

            byte[] arr = new byte[1] { (byte)tmp.Length };
            arr = arr.Concat(tmp).ToArray();

            //Пароль 16 байт + 1 байт длины
            if (arr.Length > 17)
            {
                MessageBox.Show("В статических параметрах DLMS задан пароль длиннее 16 байт", "Внимание!!!", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return new byte[0];
            }
            byte[] add_arr = new byte[17 - arr.Length];
            for (int i = 0; i < add_arr.Length; i++)
            {
                add_arr[i] = 0;
            }
            arr = arr.Concat(add_arr).ToArray();
            return arr;
        }
    }
}

namespace LanvoBex
{
    using System;
    using System.Drawing;
    using System.Windows.Forms;
    using DevExpress.XtraEditors;
    using DevExpress.XtraEditors.Controls;
    using DevExpress.XtraGrid;
    using DevExpress.XtraGrid.Columns;
    using DevExpress.XtraGrid.Views.Grid;
    using DevExpress.XtraTab;

    partial class FMain
    {
        /// <summary>
        /// Требуемая переменная конструктора.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Освободить все используемые ресурсы.
        /// </summary>
        /// <param name="disposing">истинно, если управляемый ресурс должен быть удален; иначе ложно.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Код, автоматически созданный конструктором форм Windows

        /// <summary>
        /// Требуемый метод для поддержки конструктора. Элементы раскладываются по группам методом Place,
        /// группы - по страницам панелями FlowLayoutPanel; обработчики подключаются в конце.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.Data = new ScheduleDataSet();
            // Шаблон фреймов: устройства и их фреймы. Схема задана заранее, чтобы ReadXml дал Ind типа UInt16.
            this.dsFr = new System.Data.DataSet("dsFr");
            System.Data.DataTable tDevices = this.dsFr.Tables.Add("TDevices");
            tDevices.Columns.Add("Id", typeof(int));
            tDevices.Columns.Add("Name", typeof(string));
            System.Data.DataTable tFrames = this.dsFr.Tables.Add("Frames");
            tFrames.Columns.Add("Id_Dev", typeof(int));
            tFrames.Columns.Add("Ind", typeof(ushort));
            tFrames.Columns.Add("Sect", typeof(string));
            foreach (string c in new[] { "PowerKey1", "PowerKey2", "Timeout", "Pause" }) tFrames.Columns.Add(c, typeof(ushort));
            foreach (string c in new[] { "ICO_LastFrameVar", "B_On", "B_1", "B_Last" }) tFrames.Columns.Add(c, typeof(bool));
            foreach (string c in new[] { "Trycount", "Endlim", "NFrame" }) tFrames.Columns.Add(c, typeof(byte));
            tFrames.Columns.Add("TX", typeof(string));
            tFrames.Columns.Add("RX", typeof(string));
            this.openFileFW = new OpenFileDialog { Filter = "Файлы ПО (*.bin)|*.bin|Все файлы (*.*)|*.*" };

            #region Главное меню, контекстные меню, строка состояния
            this.mm_ReadFromFile = new ToolStripMenuItem { Name = "mm_ReadFromFile", Text = "Прочитать конфигурацию из файла..." };
            this.mm_WriteToFile = new ToolStripMenuItem { Name = "mm_WriteToFile", Text = "Записать конфигурацию в файл..." };
            this.m_SaveTemplate = new ToolStripMenuItem { Name = "m_SaveTemplate", Text = "Сохранить тарифное расписание..." };
            this.m_SaveDS = new ToolStripMenuItem { Name = "m_SaveDS", Text = "Сохранить таблицы в ~temp_ds.xml" };
            this.mm_ReadFromDevice = new ToolStripMenuItem { Name = "mm_ReadFromDevice", Text = "Прочитать конфигурацию из устройства" };
            this.mm_WriteToDevice = new ToolStripMenuItem { Name = "mm_WriteToDevice", Text = "Записать конфигурацию в устройство" };
            this.mm_ProParams = new ToolStripMenuItem { Name = "mm_ProParams", Text = "Закрыть порт" };
            this.m_ChangeNetAdr = new ToolStripMenuItem { Name = "m_ChangeNetAdr", Text = "Сменить сетевой адрес..." };
            this.m_DoubleAdress = new ToolStripMenuItem { Name = "m_DoubleAdress", Text = "Временная адресация..." };
            this.m_ClonMapToReserv = new ToolStripMenuItem { Name = "m_ClonMapToReserv", Text = "Копировать рабочую конфигурацию в резерв" };
            this.m_WriteMapToReserv = new ToolStripMenuItem { Name = "m_WriteMapToReserv", Text = "Записать текущую конфигурацию в резерв" };
            this.m_CheckReserv = new ToolStripMenuItem { Name = "m_CheckReserv", Text = "Проверить резервную конфигурацию" };
            this.m_CompareMapWorkReserv = new ToolStripMenuItem { Name = "m_CompareMapWorkReserv", Text = "Сравнить рабочую и резервную" };
            this.m_RecoveryFromRezerv = new ToolStripMenuItem { Name = "m_RecoveryFromRezerv", Text = "Восстановить из резерва" };
            this.m_StatusMap = new ToolStripMenuItem { Name = "m_StatusMap", Text = "Состояние конфигурации" };
            this.m_CleanReserv = new ToolStripMenuItem { Name = "m_CleanReserv", Text = "Очистить резерв" };
            this.m_Reserv = new ToolStripMenuItem("Резервная конфигурация", null, this.m_ClonMapToReserv, this.m_WriteMapToReserv, this.m_CheckReserv,
                this.m_CompareMapWorkReserv, this.m_RecoveryFromRezerv, this.m_StatusMap, this.m_CleanReserv) { Name = "m_Reserv" };
            this.m_Bin2MB = new ToolStripMenuItem { Name = "m_Bin2MB", Text = "Протокол канала BIN2 -> ModBus..." };
            this.m_PowerRW = new ToolStripMenuItem { Name = "m_PowerRW", Text = "Регистры энергии..." };
            this.m_TestDevice = new ToolStripMenuItem { Name = "m_TestDevice", Text = "Тестирование устройства..." };
            this.m_UpdatePO = new ToolStripMenuItem { Name = "m_UpdatePO", Text = "Обновление ПО" };
            this.m_DevTypeShow = new ToolStripMenuItem { Name = "m_DevTypeShow", Text = "Показать выбор типа устройства" };
            this.testToolStripMenuItem = new ToolStripMenuItem { Name = "testToolStripMenuItem", Text = "Тест шифрования" };
            this.m_Service = new ToolStripMenuItem("Сервис", null, this.m_ChangeNetAdr, this.m_DoubleAdress, this.m_Reserv, this.m_Bin2MB,
                this.m_PowerRW, this.m_TestDevice, this.m_UpdatePO, this.m_DevTypeShow, this.testToolStripMenuItem) { Name = "m_Service" };
            MenuStrip menu = new MenuStrip();
            menu.Items.AddRange(new ToolStripItem[] {
                new ToolStripMenuItem("Файл", null, this.mm_ReadFromFile, this.mm_WriteToFile, this.m_SaveTemplate, this.m_SaveDS),
                new ToolStripMenuItem("Устройство", null, this.mm_ReadFromDevice, this.mm_WriteToDevice, this.mm_ProParams),
                this.m_Service });

            this.m_ClearLog = new ToolStripMenuItem { Name = "m_ClearLog", Text = "Очистить" };
            this.m_Log2Buf = new ToolStripMenuItem { Name = "m_Log2Buf", Text = "Копировать в буфер обмена" };
            this.m_Copy2Clip = new ToolStripMenuItem { Name = "m_Copy2Clip", Text = "Копировать значение (HEX)" };
            this.menu_SelectAll = new ToolStripMenuItem { Name = "menu_SelectAll", Text = "Выбрать все" };
            this.menu_InvertSelect = new ToolStripMenuItem { Name = "menu_InvertSelect", Text = "Инвертировать выбор" };
            this.m_bodyfile2clipboard = new ToolStripMenuItem { Name = "m_bodyfile2clipboard", Text = "Копировать в буфер обмена" };
            this.m_DefVal = new ToolStripMenuItem { Name = "m_DefVal", Text = "Размеры по умолчанию" };
            ContextMenuStrip cms_Log = new ContextMenuStrip(this.components);
            cms_Log.Items.AddRange(new ToolStripItem[] { this.m_ClearLog, this.m_Log2Buf });
            ContextMenuStrip cms_BDView = new ContextMenuStrip(this.components);
            cms_BDView.Items.Add(this.m_Copy2Clip);
            ContextMenuStrip cms_BDParams = new ContextMenuStrip(this.components);
            cms_BDParams.Items.AddRange(new ToolStripItem[] { this.menu_SelectAll, this.menu_InvertSelect });
            ContextMenuStrip cms_ObjOut = new ContextMenuStrip(this.components);
            cms_ObjOut.Items.Add(this.m_bodyfile2clipboard);
            ContextMenuStrip cms_Memory = new ContextMenuStrip(this.components);
            cms_Memory.Items.Add(this.m_DefVal);

            this.l_Status = new ToolStripStatusLabel { Name = "l_Status", Spring = true, TextAlign = ContentAlignment.MiddleLeft };
            this.PrBar = new ToolStripProgressBar { Name = "PrBar", Visible = false };
            this.ConStatus = new ToolStripStatusLabel { Name = "ConStatus", Text = "Нет подключения" };
            this.statusStrip1 = new StatusStrip { Name = "statusStrip1" };
            this.statusStrip1.Items.AddRange(new ToolStripItem[] { this.l_Status, this.PrBar, this.ConStatus });
            this.StatusList = new ListBoxControl { Name = "StatusList", Dock = DockStyle.Bottom, Height = 90, ContextMenuStrip = cms_Log };
            #endregion

            #region Параметры связи и доступ (верхняя панель)
            this.c_COM = new ComboBoxEdit { Name = "c_COM", Width = 90 };
            this.b_RefreshCOMs = new SimpleButton { Name = "b_RefreshCOMs", Text = "Обновить" };
            this.c_Speed = new ComboBoxEdit { Name = "c_Speed", Width = 90,
                Properties = { Items = { "115200", "57600", "38400", "28800", "19200", "9600", "4800", "2400", "1200", "600", "300" } } };
            this.c_FormCom = new ComboBoxEdit { Name = "c_FormCom", Width = 90, Properties = { Items = { "8N1", "8O1", "8E1" } }, SelectedIndex = 0 };
            this.P_COM = new XtraTabPage { Name = "P_COM", Text = "COM-порт" };
            Place(this.P_COM, "Порт", new Control[] { this.c_COM, this.b_RefreshCOMs }, "Скорость", this.c_Speed, "Формат", this.c_FormCom);
            this.ip1 = new SpinEdit { Name = "ip1", Width = 45, Properties = { MaxValue = 255 } };
            this.ip2 = new SpinEdit { Name = "ip2", Width = 45, Properties = { MaxValue = 255 } };
            this.ip3 = new SpinEdit { Name = "ip3", Width = 45, Properties = { MaxValue = 255 } };
            this.ip4 = new SpinEdit { Name = "ip4", Width = 45, Properties = { MaxValue = 255 } };
            this.sr1 = new LabelControl { Name = "sr1", Text = "." };
            this.sr2 = new LabelControl { Name = "sr2", Text = "." };
            this.sr3 = new LabelControl { Name = "sr3", Text = "." };
            this.s_IPPort = new SpinEdit { Name = "s_IPPort", Width = 70, Properties = { MaxValue = 65535 } };
            this.P_IP = new XtraTabPage { Name = "P_IP", Text = "TCP/IP" };
            Place(this.P_IP, "IP-адрес", new Control[] { this.ip1, this.sr1, this.ip2, this.sr2, this.ip3, this.sr3, this.ip4 }, "Порт", this.s_IPPort);
            this.tc_Connect = new XtraTabControl { Name = "tc_Connect", Size = new Size(290, 112) };
            this.tc_Connect.TabPages.AddRange(new XtraTabPage[] { this.P_COM, this.P_IP });
            this.se_TO = new SpinEdit { Name = "se_TO", Width = 80, Properties = { MinValue = 100, MaxValue = 60000, Increment = 100 }, Value = 2000 };
            this.MaxBufferSize = new ComboBoxEdit { Name = "MaxBufferSize", Width = 80, Properties = { Items = { "300", "500", "1000", "2000" } }, SelectedIndex = 0 };
            this.c_Protocol = new ComboBoxEdit { Name = "c_Protocol", Width = 80, Properties = { Items = { "BIN2" } }, SelectedIndex = 0 };
            this.gr_ParCon = new GroupControl { Name = "gr_ParCon", Text = "Параметры связи" };
            Place(this.gr_ParCon, (object)new Control[] { this.tc_Connect,
                Place(new Panel(), "Тайм-аут, мс", this.se_TO, "Буфер, байт", this.MaxBufferSize, "Протокол", this.c_Protocol) });

            this.TAcc = new ComboBoxEdit { Name = "TAcc", Width = 130 };
            this.Pass = new TextEdit { Name = "Pass", Width = 130, Properties = { UseSystemPasswordChar = true } };
            this.PassView = new CheckEdit { Name = "PassView", Text = "Показать" };
            this.se_DefAdr = new SpinEdit { Name = "se_DefAdr", Width = 60, Properties = { MaxValue = 255 }, Value = 1 };
            this.ch_AlwaysFF = new CheckEdit { Name = "ch_AlwaysFF", Text = "Всегда 255" };
            this.ch_Crypto = new CheckEdit { Name = "ch_Crypto", Text = "Шифрование обмена" };
            this.l_TypeDev = new LabelControl { Name = "l_TypeDev", Text = "Тип устройства" };
            this.c_TypeDev = new ComboBoxEdit { Name = "c_TypeDev", Width = 130, Properties = { Items = { "Счетчик", "ССЧ" } }, SelectedIndex = 0 };
            GroupControl gr_Access = new GroupControl { Text = "Доступ" };
            Place(gr_Access, "Уровень доступа", this.TAcc, "Пароль", new Control[] { this.Pass, this.PassView },
                "Сетевой адрес", new Control[] { this.se_DefAdr, this.ch_AlwaysFF }, new Control[] { this.l_TypeDev, this.c_TypeDev, this.ch_Crypto });
            this.b_Connect = new SimpleButton { Name = "b_Connect", Text = "Подключить", Tag = "0", Width = 170 };
            this.b_ReadFromDevice = new SimpleButton { Name = "b_ReadFromDevice", Text = "Прочитать из устройства", Width = 170 };
            this.b_Write2Device = new SimpleButton { Name = "b_Write2Device", Text = "Записать в устройство", Width = 170 };
            GroupControl gr_Commands = new GroupControl { Text = "Конфигурация" };
            Place(gr_Commands, this.b_Connect, this.b_ReadFromDevice, this.b_Write2Device);
            this.panelControl1 = new PanelControl { Name = "panelControl1", Dock = DockStyle.Top, Height = this.gr_ParCon.Height + 8 };
            this.panelControl1.Controls.Add(Flow(this.gr_ParCon, gr_Access, gr_Commands));
            #endregion

            #region Страница "Данные прибора"
            this.b_ReadDeviceInfo = new SimpleButton { Name = "b_ReadDeviceInfo", Text = "Прочитать" };
            this.t_SN = new TextEdit { Name = "t_SN", ReadOnly = true, Width = 160 };
            this.t_PO = new TextEdit { Name = "t_PO", ReadOnly = true, Width = 160 };
            this.t_TypeDev = new TextEdit { Name = "t_TypeDev", ReadOnly = true, Width = 160 };
            this.d_Date = new DateEdit { Name = "d_Date", Width = 160 };
            this.d_Time = new TimeEdit { Name = "d_Time", Width = 160 };
            this.d_Time.Properties.Buttons.AddRange(new EditorButton[] { new EditorButton(ButtonPredefines.Combo), new EditorButton(ButtonPredefines.Close) });
            this.ch_SysDT = new CheckEdit { Name = "ch_SysDT", Text = "Время компьютера" };
            this.b_SetDateTime = new SimpleButton { Name = "b_SetDateTime", Text = "Установить время", ToolTip = "Установить указанные дату и время в устройство" };
            this.ch_LetoTime = new CheckEdit { Name = "ch_LetoTime", Text = "Летнее время", ReadOnly = true };
            this.gr_AnyData = new GroupControl { Name = "gr_AnyData", Text = "Информация об устройстве" };
            Place(this.gr_AnyData, this.b_ReadDeviceInfo, "Заводской номер", this.t_SN, "Версия ПО", this.t_PO, "Тип устройства", this.t_TypeDev,
                "Дата", this.d_Date, "Время", this.d_Time, this.ch_LetoTime, new Control[] { this.ch_SysDT, this.b_SetDateTime });
            this.VarIsp = new ComboBoxEdit { Name = "VarIsp", Properties = { Items = { "0", "1" } } };
            this.VarIsp_Act = new ComboBoxEdit { Name = "VarIsp_Act", Properties = { Items = { "0", "1" } } };
            this.VarIsp_React = new ComboBoxEdit { Name = "VarIsp_React", Properties = { Items = { "0", "1" } } };
            this.VarIsp_Trans = new CheckEdit { Name = "VarIsp_Trans", Text = "Трансформаторное включение" };
            this.VarIsp_Split = new CheckEdit { Name = "VarIsp_Split", Text = "Сплит-исполнение", ReadOnly = true };
            this.VarIsp_distribution = new CheckEdit { Name = "VarIsp_distribution", Text = "Распределенное исполнение", ReadOnly = true };
            this.CheckSumPO = new TextEdit { Name = "CheckSumPO", ReadOnly = true };
            this.b_ReadVarIsp = new SimpleButton { Name = "b_ReadVarIsp", Text = "Прочитать" };
            this.b_WriteVarIsp = new SimpleButton { Name = "b_WriteVarIsp", Text = "Записать" };
            this.gr_Isp = new GroupControl { Name = "gr_Isp", Text = "Вариант исполнения" };
            Place(this.gr_Isp, "Вариант (бит 3)", this.VarIsp, "Активная энергия (бит 0)", this.VarIsp_Act, "Реактивная энергия (бит 1)", this.VarIsp_React,
                this.VarIsp_Trans, this.VarIsp_Split, this.VarIsp_distribution, "Контрольная сумма ПО", this.CheckSumPO,
                new Control[] { this.b_ReadVarIsp, this.b_WriteVarIsp });
            this.L_DCCVarIsp = new LabelControl { Name = "L_DCCVarIsp", Text = "Для ССЧ вариант исполнения не читается", Visible = false };
            this.b_Restar = new SimpleButton { Name = "b_Restar", Text = "Перезапуск устройства" };
            this.b_ReReadConfig = new SimpleButton { Name = "b_ReReadConfig", Text = "Перечитать конфигурацию" };
            GroupControl gr_DevCommands = new GroupControl { Text = "Команды" };
            Place(gr_DevCommands, this.b_Restar, this.b_ReReadConfig);
            this.Page_Data = new XtraTabPage { Name = "Page_Data", Text = "Данные прибора" };
            this.Page_Data.Controls.Add(Flow(this.gr_AnyData, this.gr_Isp, this.L_DCCVarIsp, gr_DevCommands));
            #endregion

            #region Страница "Параметры счетчика" (блок 0)
            this.NetAdr = new SpinEdit { Name = "NetAdr", Width = 70, Properties = { MaxValue = 255 } };
            this.ch_NotChangeNetAdr = new CheckEdit { Name = "ch_NotChangeNetAdr", Text = "Не менять адрес при записи" };
            GroupControl gr_NetAdr = new GroupControl { Text = "Сетевой адрес" };
            Place(gr_NetAdr, "Адрес", this.NetAdr, this.ch_NotChangeNetAdr);
            // Протокол (2 бита, 1 - ModBus), формат как FCOM, скорость как ArraySpeed, уровень доступа (2 бита).
            string[] protocols = { "BIN2", "ModBus", "Протокол 2", "Протокол 3" };
            string[] formats = { "8N1", "8O1", "8E1" };
            string[] speeds = { "115200", "57600", "38400", "28800", "19200", "9600", "4800", "2400", "1200", "600", "300" };
            string[] levels = { "Уровень 0", "Уровень 1", "Уровень 2", "Уровень 3" };
            this.P1 = new ComboBoxEdit { Name = "P1", Width = 90 };
            this.P2 = new ComboBoxEdit { Name = "P2", Width = 90 };
            this.P3 = new ComboBoxEdit { Name = "P3", Width = 90 };
            this.F1 = new ComboBoxEdit { Name = "F1", Width = 60 };
            this.F2 = new ComboBoxEdit { Name = "F2", Width = 60 };
            this.F3 = new ComboBoxEdit { Name = "F3", Width = 60 };
            this.S1 = new ComboBoxEdit { Name = "S1", Width = 75 };
            this.S2 = new ComboBoxEdit { Name = "S2", Width = 75 };
            this.S3 = new ComboBoxEdit { Name = "S3", Width = 75 };
            this.Access1 = new ComboBoxEdit { Name = "Access1", Width = 90 };
            this.Access2 = new ComboBoxEdit { Name = "Access2", Width = 90 };
            this.Access3 = new ComboBoxEdit { Name = "Access3", Width = 90 };
            this.b_WriteUART1 = new SimpleButton { Name = "b_WriteUART1", Text = "Записать" };
            this.b_WriteUART2 = new SimpleButton { Name = "b_WriteUART2", Text = "Записать" };
            this.b_WriteUART3 = new SimpleButton { Name = "b_WriteUART3", Text = "Записать" };
            foreach (ComboBoxEdit c in new[] { this.P1, this.P2, this.P3 }) c.Properties.Items.AddRange(protocols);
            foreach (ComboBoxEdit c in new[] { this.F1, this.F2, this.F3 }) c.Properties.Items.AddRange(formats);
            foreach (ComboBoxEdit c in new[] { this.S1, this.S2, this.S3 }) c.Properties.Items.AddRange(speeds);
            foreach (ComboBoxEdit c in new[] { this.Access1, this.Access2, this.Access3 }) c.Properties.Items.AddRange(levels);
            GroupControl gr_UART = new GroupControl { Text = "Интерфейсы: протокол, формат, скорость, доступ" };
            Place(gr_UART, "UART1", new Control[] { this.P1, this.F1, this.S1, this.Access1, this.b_WriteUART1 },
                "UART2", new Control[] { this.P2, this.F2, this.S2, this.Access2, this.b_WriteUART2 },
                "UART3", new Control[] { this.P3, this.F3, this.S3, this.Access3, this.b_WriteUART3 });
            this.cb_PLZ = new CheckEdit { Name = "cb_PLZ", Text = "Переход на летнее/зимнее время" };
            this.Plv_h = new SpinEdit { Name = "Plv_h", Width = 50, Properties = { MaxValue = 23 } };
            this.Pzv_h = new SpinEdit { Name = "Pzv_h", Width = 50, Properties = { MaxValue = 23 } };
            this.be_Leto = new ButtonEdit { Name = "be_Leto", Width = 170, ReadOnly = true };
            this.be_Zima = new ButtonEdit { Name = "be_Zima", Width = 170, ReadOnly = true };
            // День и месяц перехода: хранятся здесь, показываются в be_Leto/be_Zima (и dcbe_Leto/dcbe_Zima).
            this.Plv_d = new SpinEdit { Name = "Plv_d", Visible = false };
            this.Plv_m = new SpinEdit { Name = "Plv_m", Visible = false };
            this.Pzv_d = new SpinEdit { Name = "Pzv_d", Visible = false };
            this.Pzv_m = new SpinEdit { Name = "Pzv_m", Visible = false };
            GroupControl gr_DST = new GroupControl { Text = "Сезонное время" };
            Place(gr_DST, this.cb_PLZ, "На летнее: час, дата", new Control[] { this.Plv_h, this.be_Leto }, "На зимнее: час, дата", new Control[] { this.Pzv_h, this.be_Zima });
            gr_DST.Controls.AddRange(new Control[] { this.Plv_d, this.Plv_m, this.Pzv_d, this.Pzv_m });
            this.PointName = new TextEdit { Name = "PointName", Width = 300 };
            this.ch_ASCII_FF = new CheckEdit { Name = "ch_ASCII_FF", Text = "Дополнять до 255 символов" };
            GroupControl gr_PointName = new GroupControl { Text = "Наименование точки учета" };
            Place(gr_PointName, this.PointName, this.ch_ASCII_FF);
            this.Lim_Energi = new SpinEdit { Name = "Lim_Energi", Width = 80, Properties = { MaxValue = 32767 } };
            this.Lim_Power = new SpinEdit { Name = "Lim_Power", Width = 80, Properties = { MaxValue = 32767 } };
            this.rg_LimEnergi = new RadioGroup { Name = "rg_LimEnergi", Size = new Size(160, 24), Properties = { Items = { new RadioGroupItem(0, "Режим 0"), new RadioGroupItem(1, "Режим 1") } } };
            this.rg_LimPower = new RadioGroup { Name = "rg_LimPower", Size = new Size(160, 24), Properties = { Items = { new RadioGroupItem(0, "Режим 0"), new RadioGroupItem(1, "Режим 1") } } };
            GroupControl gr_Limits = new GroupControl { Text = "Лимиты" };
            Place(gr_Limits, "Лимит энергии", new Control[] { this.Lim_Energi, this.rg_LimEnergi }, "Лимит мощности", new Control[] { this.Lim_Power, this.rg_LimPower });
            this.CL_Registr = new CheckedListBoxControl { Name = "CL_Registr", Size = new Size(230, 80), Items = { "A+", "A-", "R+", "R-" } };
            this.CL_TrigerMask = new CheckedListBoxControl { Name = "CL_TrigerMask", Size = new Size(230, 130) };
            for (int i = 0; i < 8; i++) this.CL_TrigerMask.Items.Add("Триггер " + (i + 1));
            GroupControl gr_Masks = new GroupControl { Text = "Маски" };
            Place(gr_Masks, "Ячейки профилей нагрузки", this.CL_Registr, "Маска триггеров", this.CL_TrigerMask);
            this.isDLMS = new CheckEdit { Name = "isDLMS", Text = "Режим DLMS" };
            this.DLMS_Tg_Fi = new SpinEdit { Name = "DLMS_Tg_Fi", Width = 80, Properties = { MaxValue = 65535 } };
            this.DLMS_Gister = new SpinEdit { Name = "DLMS_Gister", Width = 80, Properties = { MaxValue = 255 } };
            this.ch_RelayByCosem = new CheckEdit { Name = "ch_RelayByCosem", Text = "Реле управляется по COSEM" };
            GroupControl gr_DLMSMode = new GroupControl { Text = "Режим счетчика" };
            Place(gr_DLMSMode, this.isDLMS, "Порог tg φ", this.DLMS_Tg_Fi, "Гистерезис", this.DLMS_Gister, this.ch_RelayByCosem);
            XtraTabPage page_Params = new XtraTabPage { Text = "Параметры счетчика" };
            page_Params.Controls.Add(Flow(gr_NetAdr, gr_UART, gr_DST, gr_PointName, gr_Limits, gr_DLMSMode, gr_Masks));
            #endregion

            #region Страница "Тарификация" (блок A)
            this.tarif_Count = new SpinEdit { Name = "tarif_Count", Width = 60, Properties = { MinValue = 1, MaxValue = 8 } };
            this.e_maxtypeday = new SpinEdit { Name = "e_maxtypeday", Width = 60, Properties = { MinValue = 1, MaxValue = 8 } };
            this.Switch_Tarif_Count = new SpinEdit { Name = "Switch_Tarif_Count", Width = 60, Properties = { MaxValue = 255 } };
            this.SCHED_Volum = new SpinEdit { Name = "SCHED_Volum", Width = 80, Properties = { MaxValue = 65535 } };
            this.b_Tarif = new SimpleButton { Name = "b_Tarif", Text = "Тарифное расписание..." };
            this.b_Save_Template = new SimpleButton { Name = "b_Save_Template", Text = "Сохранить шаблон..." };
            this.b_Load_Template = new SimpleButton { Name = "b_Load_Template", Text = "Загрузить шаблон..." };
            GroupControl gr_TariffSet = new GroupControl { Text = "Тарифы" };
            Place(gr_TariffSet, "Количество тарифов", this.tarif_Count, "Типов дней", this.e_maxtypeday, "Переключений в сутки", this.Switch_Tarif_Count,
                "Объем таблицы, байт", this.SCHED_Volum, this.b_Tarif, new Control[] { this.b_Save_Template, this.b_Load_Template });
            this.md1 = new SpinEdit { Name = "md1", Width = 60, Properties = { MinValue = 1, MaxValue = 8 } };
            this.md2 = new SpinEdit { Name = "md2", Width = 60, Properties = { MinValue = 1, MaxValue = 8 } };
            this.md3 = new SpinEdit { Name = "md3", Width = 60, Properties = { MinValue = 1, MaxValue = 8 } };
            this.md4 = new SpinEdit { Name = "md4", Width = 60, Properties = { MinValue = 1, MaxValue = 8 } };
            this.md5 = new SpinEdit { Name = "md5", Width = 60, Properties = { MinValue = 1, MaxValue = 8 } };
            this.md6 = new SpinEdit { Name = "md6", Width = 60, Properties = { MinValue = 1, MaxValue = 8 } };
            this.md7 = new SpinEdit { Name = "md7", Width = 60, Properties = { MinValue = 1, MaxValue = 8 } };
            this.md8 = new SpinEdit { Name = "md8", Width = 60, Properties = { MinValue = 1, MaxValue = 8 } };
            this.gb_DayArray = new GroupControl { Name = "gb_DayArray", Text = "Типы дней" };
            Place(this.gb_DayArray, "Воскресенье", this.md1, "Понедельник", this.md2, "Вторник", this.md3, "Среда", this.md4,
                "Четверг", this.md5, "Пятница", this.md6, "Суббота", this.md7, "Праздник", this.md8);
            this.dl_Sesons = new SpinEdit { Name = "dl_Sesons", Width = 60, ReadOnly = true };
            this.dl_Holiday = new SpinEdit { Name = "dl_Holiday", Width = 60, ReadOnly = true };
            this.dl_Special = new SpinEdit { Name = "dl_Special", Width = 60, ReadOnly = true };
            this.b_ListChang = new SimpleButton { Name = "b_ListChang", Text = "Изменить списки..." };
            this.gb_Spiski = new GroupControl { Name = "gb_Spiski", Text = "Списки" };
            Place(this.gb_Spiski, "Сезонов", this.dl_Sesons, "Праздников", this.dl_Holiday, "Особых дней", this.dl_Special, this.b_ListChang);
            XtraTabPage page_Tariff = new XtraTabPage { Text = "Тарификация" };
            page_Tariff.Controls.Add(Flow(gr_TariffSet, this.gb_DayArray, this.gb_Spiski));
            #endregion

            #region Страница "Дискретный выход" (блок B)
            this.rg_79_0 = new RadioGroup { Name = "rg_79_0", Size = new Size(120, 24), Properties = { Items = { new RadioGroupItem(0, "0"), new RadioGroupItem(1, "1") } } };
            this.rg_79_1 = new RadioGroup { Name = "rg_79_1", Size = new Size(120, 24), Properties = { Items = { new RadioGroupItem(0, "0"), new RadioGroupItem(1, "1") } } };
            this.rg_79_2 = new RadioGroup { Name = "rg_79_2", Size = new Size(120, 24), Properties = { Items = { new RadioGroupItem(0, "0"), new RadioGroupItem(1, "1") } } };
            this.rg_79_3 = new RadioGroup { Name = "rg_79_3", Size = new Size(120, 24), Properties = { Items = { new RadioGroupItem(0, "0"), new RadioGroupItem(1, "1") } } };
            this.ch_79_5 = new CheckEdit { Name = "ch_79_5", Text = "IO1 по расписанию" };
            this.ch_79_6 = new CheckEdit { Name = "ch_79_6", Text = "IO2 по расписанию" };
            this.ch_79_7 = new CheckEdit { Name = "ch_79_7", Text = "Реле по расписанию" };
            GroupControl gr_79 = new GroupControl { Text = "Управление линиями (байт 79h)" };
            Place(gr_79, "Режим IO1 (бит 0)", this.rg_79_0, "Вариант режима (бит 1)", this.rg_79_1, "Режим IO2 (бит 2)", this.rg_79_2,
                "Бит 3", this.rg_79_3, this.ch_79_5, this.ch_79_6, this.ch_79_7);
            this.Count_switch = new SpinEdit { Name = "Count_switch", Width = 60, Properties = { MaxValue = 255 } };
            this.c_Type_Schedule = new ComboBoxEdit { Name = "c_Type_Schedule", Width = 140,
                Properties = { Items = { "Без сезонов", "По типам дней", "По дням месяца", "По дням года" } }, SelectedIndex = 0 };
            this.c_Type_DOut = new ComboBoxEdit { Name = "c_Type_DOut", Width = 140, Properties = { Items = { "Выход выключен", "Выход включен" } } };
            this.b_ChangeDOUT = new SimpleButton { Name = "b_ChangeDOUT", Text = "Изменить..." };
            this.c_month = new ComboBoxEdit { Name = "c_month", Width = 140, Visible = false, Properties = { Items = { "Январь", "Февраль", "Март", "Апрель",
                "Май", "Июнь", "Июль", "Август", "Сентябрь", "Октябрь", "Ноябрь", "Декабрь" } } };
            GroupControl gr_DOUTParams = new GroupControl { Text = "Параметры расписания" };
            Place(gr_DOUTParams, "Переключений в сутки", this.Count_switch, "Тип расписания", this.c_Type_Schedule, "Тип выхода", this.c_Type_DOut,
                this.b_ChangeDOUT, "Месяц", this.c_month);
            // Кнопки дней: имя b_DayN дает номер дня; строки недель p_week1..p_week5 - панели (код ищет PanelControl).
            this.DOUT_Period = new GroupControl { Name = "DOUT_Period", Text = "Дни расписания" };
            PanelControl p_week1 = new PanelControl();
            this.p_week2 = new PanelControl { Name = "p_week2" };
            this.p_week3 = new PanelControl { Name = "p_week3" };
            this.p_week4 = new PanelControl { Name = "p_week4" };
            this.p_week5 = new PanelControl { Name = "p_week5" };
            this.b_Day1 = new SimpleButton { Name = "b_Day1", Text = "1", Width = 42 };
            this.b_Day2 = new SimpleButton { Name = "b_Day2", Text = "2", Width = 42 };
            this.b_Day3 = new SimpleButton { Name = "b_Day3", Text = "3", Width = 42 };
            this.b_Day4 = new SimpleButton { Name = "b_Day4", Text = "4", Width = 42 };
            this.b_Day5 = new SimpleButton { Name = "b_Day5", Text = "5", Width = 42 };
            this.b_Day6 = new SimpleButton { Name = "b_Day6", Text = "6", Width = 42 };
            this.b_Day7 = new SimpleButton { Name = "b_Day7", Text = "7", Width = 42 };
            this.b_Day8 = new SimpleButton { Name = "b_Day8", Text = "8", Width = 42 };
            this.b_Day9 = new SimpleButton { Name = "b_Day9", Text = "9", Width = 42 };
            this.b_Day10 = new SimpleButton { Name = "b_Day10", Text = "10", Width = 42 };
            this.b_Day11 = new SimpleButton { Name = "b_Day11", Text = "11", Width = 42 };
            this.b_Day12 = new SimpleButton { Name = "b_Day12", Text = "12", Width = 42 };
            this.b_Day13 = new SimpleButton { Name = "b_Day13", Text = "13", Width = 42 };
            this.b_Day14 = new SimpleButton { Name = "b_Day14", Text = "14", Width = 42 };
            this.b_Day15 = new SimpleButton { Name = "b_Day15", Text = "15", Width = 42 };
            this.b_Day16 = new SimpleButton { Name = "b_Day16", Text = "16", Width = 42 };
            this.b_Day17 = new SimpleButton { Name = "b_Day17", Text = "17", Width = 42 };
            this.b_Day18 = new SimpleButton { Name = "b_Day18", Text = "18", Width = 42 };
            this.b_Day19 = new SimpleButton { Name = "b_Day19", Text = "19", Width = 42 };
            this.b_Day20 = new SimpleButton { Name = "b_Day20", Text = "20", Width = 42 };
            this.b_Day21 = new SimpleButton { Name = "b_Day21", Text = "21", Width = 42 };
            this.b_Day22 = new SimpleButton { Name = "b_Day22", Text = "22", Width = 42 };
            this.b_Day23 = new SimpleButton { Name = "b_Day23", Text = "23", Width = 42 };
            this.b_Day24 = new SimpleButton { Name = "b_Day24", Text = "24", Width = 42 };
            this.b_Day25 = new SimpleButton { Name = "b_Day25", Text = "25", Width = 42 };
            this.b_Day26 = new SimpleButton { Name = "b_Day26", Text = "26", Width = 42 };
            this.b_Day27 = new SimpleButton { Name = "b_Day27", Text = "27", Width = 42 };
            this.b_Day28 = new SimpleButton { Name = "b_Day28", Text = "28", Width = 42 };
            this.b_Day29 = new SimpleButton { Name = "b_Day29", Text = "29", Width = 42 };
            this.b_Day30 = new SimpleButton { Name = "b_Day30", Text = "30", Width = 42 };
            this.b_Day31 = new SimpleButton { Name = "b_Day31", Text = "31", Width = 42 };
            Place(p_week1, (object)new Control[] { this.b_Day1, this.b_Day2, this.b_Day3, this.b_Day4, this.b_Day5, this.b_Day6, this.b_Day7 });
            Place(this.p_week2, (object)new Control[] { this.b_Day8, this.b_Day9, this.b_Day10, this.b_Day11, this.b_Day12, this.b_Day13, this.b_Day14 });
            Place(this.p_week3, (object)new Control[] { this.b_Day15, this.b_Day16, this.b_Day17, this.b_Day18, this.b_Day19, this.b_Day20, this.b_Day21 });
            Place(this.p_week4, (object)new Control[] { this.b_Day22, this.b_Day23, this.b_Day24, this.b_Day25, this.b_Day26, this.b_Day27, this.b_Day28 });
            Place(this.p_week5, (object)new Control[] { this.b_Day29, this.b_Day30, this.b_Day31 });
            this.p_week5.Width = this.p_week4.Width;
            Place(this.DOUT_Period, p_week1, this.p_week2, this.p_week3, this.p_week4, this.p_week5);
            this.colHH = new GridColumn { Name = "colHH", FieldName = "HH", Caption = "Час", VisibleIndex = 0 };
            this.colMM = new GridColumn { Name = "colMM", FieldName = "MM", Caption = "Минута", VisibleIndex = 1 };
            this.colOnOff1 = new GridColumn { Name = "colOnOff1", FieldName = "OnOff_IO1", Caption = "IO1", VisibleIndex = 2 };
            this.colOnOff2 = new GridColumn { Name = "colOnOff2", FieldName = "OnOff_IO2", Caption = "IO2", VisibleIndex = 3 };
            this.colOnOffR = new GridColumn { Name = "colOnOffR", FieldName = "OnOff_Rel", Caption = "Реле", VisibleIndex = 4 };
            this.V_DOUT = new GridView { Name = "V_DOUT" };
            this.V_DOUT.Columns.AddRange(new GridColumn[] { this.colHH, this.colMM, this.colOnOff1, this.colOnOff2, this.colOnOffR });
            this.G_DOUT = new GridControl { Name = "G_DOUT", Size = new Size(400, 260), MainView = this.V_DOUT, DataMember = "DOUT", DataSource = this.Data };
            this.b_AddRecShedulDay = new SimpleButton { Name = "b_AddRecShedulDay", Text = "Добавить переключение" };
            this.b_Copy = new SimpleButton { Name = "b_Copy", Text = "Копировать на все дни" };
            this.gb_ScheduleForDay = new GroupControl { Name = "gb_ScheduleForDay", Text = "Расписание на день" };
            Place(this.gb_ScheduleForDay, new Control[] { this.b_AddRecShedulDay, this.b_Copy }, this.G_DOUT);
            this.b_Load_CSV = new SimpleButton { Name = "b_Load_CSV", Text = "Загрузить из CSV..." };
            this.b_SaveSchedule = new SimpleButton { Name = "b_SaveSchedule", Text = "Сохранить в CSV..." };
            this.b_LoadScheduleFromDevice = new SimpleButton { Name = "b_LoadScheduleFromDevice", Text = "Прочитать из устройства" };
            this.b_SaveSchedule2Device = new SimpleButton { Name = "b_SaveSchedule2Device", Text = "Записать в устройство" };
            this.m_1DaySch = new ToolStripMenuItem { Name = "m_1DaySch", Text = "Смены графика" };
            MenuStrip ms_1DaySch = new MenuStrip { Dock = DockStyle.None };
            ms_1DaySch.Items.Add(this.m_1DaySch);
            GroupControl gr_ScheduleFile = new GroupControl { Text = "Расписание: файл и устройство" };
            Place(gr_ScheduleFile, this.b_Load_CSV, this.b_SaveSchedule, this.b_LoadScheduleFromDevice, this.b_SaveSchedule2Device, ms_1DaySch);
            XtraTabPage page_DOUT = new XtraTabPage { Text = "Дискретный выход" };
            page_DOUT.Controls.Add(Flow(gr_DOUTParams, this.DOUT_Period, this.gb_ScheduleForDay, gr_79, gr_ScheduleFile));
            #endregion

            #region Страница "Измеритель ПКЭ" (блок C)
            this.ValueSpin00 = new SpinEdit { Name = "ValueSpin00", Width = 90, DecimalPlaces = 2 };
            this.ValueSpin02 = new SpinEdit { Name = "ValueSpin02", Width = 90, DecimalPlaces = 2 };
            this.ValueSpin04 = new SpinEdit { Name = "ValueSpin04", Width = 90, DecimalPlaces = 2 };
            this.ValueSpin06 = new SpinEdit { Name = "ValueSpin06", Width = 90, DecimalPlaces = 2 };
            this.ValueSpin08 = new SpinEdit { Name = "ValueSpin08", Width = 90 };
            this.ValueSpin0A = new SpinEdit { Name = "ValueSpin0A", Width = 90, DecimalPlaces = 2 };
            this.ValueSpin0C = new SpinEdit { Name = "ValueSpin0C", Width = 90, DecimalPlaces = 2 };
            this.ValueSpin0E = new SpinEdit { Name = "ValueSpin0E", Width = 90, DecimalPlaces = 2 };
            this.ValueSpin10 = new SpinEdit { Name = "ValueSpin10", Width = 90, DecimalPlaces = 2 };
            this.ValueSpin12 = new SpinEdit { Name = "ValueSpin12", Width = 90, DecimalPlaces = 2 };
            this.ValueSpin14 = new SpinEdit { Name = "ValueSpin14", Width = 90, DecimalPlaces = 2 };
            this.ValueSpin16 = new SpinEdit { Name = "ValueSpin16", Width = 90 };
            this.ValueSpin18 = new SpinEdit { Name = "ValueSpin18", Width = 90, DecimalPlaces = 2 };
            this.ValueSpin1A = new SpinEdit { Name = "ValueSpin1A", Width = 90, DecimalPlaces = 2 };
            this.ValueSpin1C = new SpinEdit { Name = "ValueSpin1C", Width = 90, DecimalPlaces = 2 };
            this.ValueSpin1E = new SpinEdit { Name = "ValueSpin1E", Width = 90, DecimalPlaces = 2 };
            this.ValueSpin20 = new SpinEdit { Name = "ValueSpin20", Width = 90, DecimalPlaces = 2 };
            GroupControl gr_PKE1 = new GroupControl { Text = "Уставки ПКЭ (00h..10h)" };
            Place(gr_PKE1, "Уставка 00h", this.ValueSpin00, "Уставка 02h", this.ValueSpin02, "Уставка 04h", this.ValueSpin04, "Уставка 06h", this.ValueSpin06,
                "Уставка 08h", this.ValueSpin08, "Уставка 0Ah", this.ValueSpin0A, "Уставка 0Ch", this.ValueSpin0C, "Уставка 0Eh", this.ValueSpin0E,
                "Уставка 10h", this.ValueSpin10);
            GroupControl gr_PKE2 = new GroupControl { Text = "Уставки ПКЭ (12h..20h)" };
            Place(gr_PKE2, "Уставка 12h", this.ValueSpin12, "Уставка 14h", this.ValueSpin14, "Уставка 16h", this.ValueSpin16, "Уставка 18h", this.ValueSpin18,
                "Уставка 1Ah", this.ValueSpin1A, "Уставка 1Ch", this.ValueSpin1C, "Уставка 1Eh", this.ValueSpin1E, "Уставка 20h", this.ValueSpin20);
            XtraTabPage page_PKE = new XtraTabPage { Text = "Измеритель ПКЭ" };
            page_PKE.Controls.Add(Flow(gr_PKE1, gr_PKE2));
            #endregion

            #region Страница "Индикатор" (блок D)
            this.CL_Indicator = new CheckedListBoxControl { Name = "CL_Indicator", Size = new Size(360, 420) };
            this.b_SelAll = new SimpleButton { Name = "b_SelAll", Text = "Выбрать все" };
            this.b_Invert = new SimpleButton { Name = "b_Invert", Text = "Инвертировать" };
            this.p_Indicator = new PanelControl { Name = "p_Indicator" };
            Place(this.p_Indicator, "Показываемые параметры", new Control[] { this.b_SelAll, this.b_Invert }, this.CL_Indicator);
            this.Dx04 = new SpinEdit { Name = "Dx04", Width = 60, Properties = { MaxValue = 255 } };
            this.ch_NeedBDOnIndikator = new CheckEdit { Name = "ch_NeedBDOnIndikator", Text = "Показывать базу на индикаторе" };
            this.cb_BD_On_Indikator = new ComboBoxEdit { Name = "cb_BD_On_Indikator", Width = 60 };
            GroupControl gr_Indicator = new GroupControl { Text = "Индикация" };
            Place(gr_Indicator, "Время показа, с", this.Dx04, this.ch_NeedBDOnIndikator, "База", this.cb_BD_On_Indikator);
            this.Page_Indikator = new XtraTabPage { Name = "Page_Indikator", Text = "Индикатор" };
            this.Page_Indikator.Controls.Add(Flow(this.p_Indicator, gr_Indicator));
            #endregion

            #region Страница "Архивы" (блок E)
            this.rb_TypeJurnals = new RadioGroup { Name = "rb_TypeJurnals", Size = new Size(200, 24),
                Properties = { Items = { new RadioGroupItem(0, "9 байт"), new RadioGroupItem(1, "13 байт") } } };
            GroupControl gr_JurType = new GroupControl { Text = "Длина записи журналов" };
            Place(gr_JurType, this.rb_TypeJurnals);
            this.C_BD = new SpinEdit { Name = "C_BD", Width = 60, Properties = { MaxValue = 31 } };
            this.b_BD_Add = new SimpleButton { Name = "b_BD_Add", Text = "Добавить" };
            this.c_BD_Selector = new ComboBoxEdit { Name = "c_BD_Selector", Width = 60 };
            this.b_BD_Del = new SimpleButton { Name = "b_BD_Del", Text = "Удалить", Visible = false };
            this.c_BDType = new ComboBoxEdit { Name = "c_BDType", Width = 160, Properties = { Items = { "Периодическая", "Непериодическая" } } };
            this.c_BPer = new ComboBoxEdit { Name = "c_BPer", Width = 160, Properties = { Items = { "Год", "Месяц", "День", "Час" } } };
            this.c_TypeReriod = new ComboBoxEdit { Name = "c_TypeReriod", Width = 160, Properties = { Items = { "Записей за период", "Момент смены периода" } } };
            this.Lab_reccount_per1 = new LabelControl { Name = "Lab_reccount_per1", Text = "Количество записей за базовый период" };
            this.se_CountRecBP = new SpinEdit { Name = "se_CountRecBP", Width = 70, Properties = { MinValue = 1, MaxValue = 60 } };
            this.se_CountRecAll = new SpinEdit { Name = "se_CountRecAll", Width = 80, Properties = { MaxValue = 65535 } };
            this.t_Retro = new TextEdit { Name = "t_Retro", Width = 160, ReadOnly = true };
            this.c_LenHead = new ComboBoxEdit { Name = "c_LenHead", Width = 60, Properties = { Items = { "1", "2", "3", "4", "5", "6", "7", "8" } } };
            this.ch_GenRecordsInOutPower = new CheckEdit { Name = "ch_GenRecordsInOutPower", Text = "Записи при включении/отключении питания" };
            this.chbl_AlgoritmRecoredCreate = new CheckedComboBoxEdit { Name = "chbl_AlgoritmRecoredCreate", Width = 200,
                Properties = { Items = { "A3", "A4", "A5", "A6 (ГОСТ)" } } };
            this.CL_BDParams = new CheckedListBoxControl { Name = "CL_BDParams", Size = new Size(330, 200), ContextMenuStrip = cms_BDParams };
            this.se_LenRec = new SpinEdit { Name = "se_LenRec", Width = 80 };
            this.se_LenBD = new SpinEdit { Name = "se_LenBD", Width = 80 };
            this.se_AdrBD = new SpinEdit { Name = "se_AdrBD", Width = 100, Properties = { MaxValue = uint.MaxValue } };
            this.b_ProParams = new SimpleButton { Name = "b_ProParams", Text = "Параметры...", Visible = false };
            this.panel_BD = new PanelControl { Name = "panel_BD" };
            Place(this.panel_BD, "Количество баз", new Control[] { this.C_BD, this.b_BD_Add }, "База", new Control[] { this.c_BD_Selector, this.b_BD_Del },
                "Тип базы", this.c_BDType, "Базовый период", this.c_BPer, "Вид периода", this.c_TypeReriod,
                new Control[] { this.Lab_reccount_per1, this.se_CountRecBP }, "Всего записей", this.se_CountRecAll, "Глубина архива", this.t_Retro,
                "Длина заголовка", this.c_LenHead, this.ch_GenRecordsInOutPower, "Алгоритм создания записей", this.chbl_AlgoritmRecoredCreate,
                "Параметры записи", this.CL_BDParams, "Длина записи", this.se_LenRec, "Длина базы", this.se_LenBD, "Адрес базы", this.se_AdrBD, this.b_ProParams);
            this.C_Jurnal = new SpinEdit { Name = "C_Jurnal", Width = 60, Properties = { MaxValue = 31 } };
            this.b_Jur_Add = new SimpleButton { Name = "b_Jur_Add", Text = "Добавить" };
            this.c_Jur_Selector = new ComboBoxEdit { Name = "c_Jur_Selector", Width = 60 };
            this.b_Jur_Del = new SimpleButton { Name = "b_Jur_Del", Text = "Удалить" };
            this.se_RecCount_Jur = new SpinEdit { Name = "se_RecCount_Jur", Width = 80, Properties = { MaxValue = 65535 } };
            this.se_LenJur = new SpinEdit { Name = "se_LenJur", Width = 80 };
            this.JournalAddressSpin = new SpinEdit { Name = "JournalAddressSpin", Width = 100, Properties = { MaxValue = uint.MaxValue } };
            this.JournalBits1List = new CheckedListBoxControl { Name = "JournalBits1List", Size = new Size(300, 170) };
            this.JournalBits2List = new CheckedListBoxControl { Name = "JournalBits2List", Size = new Size(300, 170) };
            this.groupControl16 = new GroupControl { Name = "groupControl16", Text = "Журналы событий" };
            Place(this.groupControl16, "Количество журналов", new Control[] { this.C_Jurnal, this.b_Jur_Add }, "Журнал", new Control[] { this.c_Jur_Selector, this.b_Jur_Del },
                "Записей", this.se_RecCount_Jur, "Длина журнала", this.se_LenJur, "Адрес журнала", this.JournalAddressSpin,
                "События", this.JournalBits1List, "События ПКЭ", this.JournalBits2List);
            this.page_GSGPKE = new XtraTabPage { Name = "page_GSGPKE", Text = "Базы и журналы" };
            this.page_GSGPKE.Controls.Add(Flow(this.panel_BD, this.groupControl16));
            this.C_Jurnal2 = new SpinEdit { Name = "C_Jurnal2", Width = 60, Properties = { MaxValue = 63 } };
            this.b_Jur2_Add = new SimpleButton { Name = "b_Jur2_Add", Text = "Добавить" };
            this.c_Jur2_Selector = new ComboBoxEdit { Name = "c_Jur2_Selector", Width = 60 };
            this.b_Jur2_Del = new SimpleButton { Name = "b_Jur2_Del", Text = "Удалить" };
            this.se_RecCount_Jur2 = new SpinEdit { Name = "se_RecCount_Jur2", Width = 80, Properties = { MaxValue = 65535 } };
            this.se_LenRec_Jur2 = new SpinEdit { Name = "se_LenRec_Jur2", Width = 80, Properties = { MaxValue = 255 } };
            this.se_TypeEvent_Jur2 = new SpinEdit { Name = "se_TypeEvent_Jur2", Width = 80, Properties = { MaxValue = 255 } };
            this.se_AdrJur2 = new SpinEdit { Name = "se_AdrJur2", Width = 100, Properties = { MaxValue = uint.MaxValue } };
            this.se_LenJur2 = new SpinEdit { Name = "se_LenJur2", Width = 100 };
            this.groupControl39 = new GroupControl { Name = "groupControl39", Text = "Журналы DLMS" };
            Place(this.groupControl39, "Количество журналов", new Control[] { this.C_Jurnal2, this.b_Jur2_Add }, "Журнал", new Control[] { this.c_Jur2_Selector, this.b_Jur2_Del },
                "Записей", this.se_RecCount_Jur2, "Длина записи", this.se_LenRec_Jur2, "Тип события", this.se_TypeEvent_Jur2, "Адрес журнала", this.se_AdrJur2,
                "Длина журнала", this.se_LenJur2);
            this.Page_DLMS_Jur = new XtraTabPage { Name = "Page_DLMS_Jur", Text = "Журналы DLMS" };
            this.Page_DLMS_Jur.Controls.Add(Flow(this.groupControl39));
            this.Page_BDExt = new XtraTabPage { Name = "Page_BDExt", Text = "Дополнительно" };
            this.Tab_Arc = new XtraTabControl { Name = "Tab_Arc", Dock = DockStyle.Fill };
            this.Tab_Arc.TabPages.AddRange(new XtraTabPage[] { this.page_GSGPKE, this.Page_DLMS_Jur, this.Page_BDExt });
            XtraTabPage page_Archives = new XtraTabPage { Text = "Архивы" };
            page_Archives.Controls.Add(this.Tab_Arc);
            page_Archives.Controls.Add(new Panel { Dock = DockStyle.Top, Height = gr_JurType.Height + 6, Controls = { gr_JurType } });
            #endregion

            #region Страница "Рассылка" (блок F)
            this.ch_EnableDistrib = new CheckEdit { Name = "ch_EnableDistrib", Text = "Рассылка включена" };
            this.ch_EnableIniCom = new CheckEdit { Name = "ch_EnableIniCom", Text = "Инициализация оборудования связи" };
            GroupControl gr_DistOn = new GroupControl { Text = "Рассылка" };
            Place(gr_DistOn, this.ch_EnableDistrib, this.ch_EnableIniCom);
            this.F0_1 = new ComboBox { Name = "F0_1", Width = 90, DropDownStyle = ComboBoxStyle.DropDownList, Items = { "Год", "Час", "Сутки", "Минута" } };
            this.CycleValueBox = new ComboBox { Name = "CycleValueBox", Width = 60, DropDownStyle = ComboBoxStyle.DropDownList };
            this.Flag0Check = new CheckEdit { Name = "Flag0Check", Text = "Флаг 0" };
            this.Flag1Check = new CheckEdit { Name = "Flag1Check", Text = "Флаг 1" };
            this.Flag2Check = new CheckEdit { Name = "Flag2Check", Text = "Флаг 2" };
            this.Flag3Check = new CheckEdit { Name = "Flag3Check", Text = "Флаг 3" };
            this.Flag4Check = new CheckEdit { Name = "Flag4Check", Text = "Флаг 4" };
            this.TypeCombo = new ComboBoxEdit { Name = "TypeCombo", Width = 90 };
            for (int i = 0; i < 8; i++) this.TypeCombo.Properties.Items.Add("Тип " + i);
            this.ModeRadioGroup = new RadioGroup { Name = "ModeRadioGroup", Size = new Size(380, 24), Properties = { Items = {
                new RadioGroupItem(0, "Режим 0"), new RadioGroupItem(1, "Режим 1"), new RadioGroupItem(2, "Режим 2"), new RadioGroupItem(3, "Режим 3") } } };
            this.Flag10Check = new CheckEdit { Name = "Flag10Check", Text = "Флаг 10" };
            this.FirstTimeSpin = new SpinEdit { Name = "FirstTimeSpin", Width = 80, Properties = { MaxValue = 65535 } };
            this.SecondTimeSpin = new SpinEdit { Name = "SecondTimeSpin", Width = 80, Properties = { MaxValue = 65535 } };
            this.IdentifierSpin = new SpinEdit { Name = "IdentifierSpin", Width = 100, Properties = { MaxValue = 0xFFFFFF } };
            this.SendAlgoritm = new SpinEdit { Name = "SendAlgoritm", Width = 60, Properties = { MaxValue = 255 } };
            this.g_DistMode = new GroupControl { Name = "g_DistMode", Text = "Режим рассылки", Enabled = false };
            Place(this.g_DistMode, "Базовый период", this.F0_1, "Активаций за период", this.CycleValueBox,
                new Control[] { this.Flag0Check, this.Flag1Check, this.Flag2Check, this.Flag3Check, this.Flag4Check }, "Тип данных", this.TypeCombo,
                "Режим", this.ModeRadioGroup, this.Flag10Check, "Мин. записей", this.FirstTimeSpin, "Макс. записей", this.SecondTimeSpin,
                "Идентификатор", this.IdentifierSpin, "Алгоритм отправки", this.SendAlgoritm);
            this.SendFlags1List = new CheckedListBoxControl { Name = "SendFlags1List", Size = new Size(150, 130) };
            this.SendFlags2List = new CheckedListBoxControl { Name = "SendFlags2List", Size = new Size(150, 130) };
            this.g_BJMask = new GroupControl { Name = "g_BJMask", Text = "Отправляемые базы и журналы", Enabled = false };
            Place(this.g_BJMask, (object)new Control[] { this.SendFlags1List, this.SendFlags2List });
            this.EndTypeCombo = new ComboBox { Name = "EndTypeCombo", Width = 90, DropDownStyle = ComboBoxStyle.DropDownList, Items = { "Год", "Час", "Сутки", "Минута" } };
            this.EndCountCombo = new ComboBox { Name = "EndCountCombo", Width = 60, DropDownStyle = ComboBoxStyle.DropDownList };
            this.g_IniComMode = new GroupControl { Name = "g_IniComMode", Text = "Режим инициализации", Enabled = false };
            Place(this.g_IniComMode, "Базовый период", this.EndTypeCombo, "Активаций за период", this.EndCountCombo);

            // Дерево фреймов: корневые узлы - разделы (ключ = имя раздела), у фреймов в Tag - Id строки Frames.
            this.FR_Tree = new TreeView { Name = "FR_Tree", Size = new Size(220, 420), HideSelection = false };
            foreach (string sect in new[] { "Connect", "Send", "Disconnect", "Break", "IniCom" }) this.FR_Tree.Nodes.Add(sect, sect);
            this.b_FUp = new SimpleButton { Name = "b_FUp", Text = "Вверх" };
            this.b_FDown = new SimpleButton { Name = "b_FDown", Text = "Вниз" };
            this.b_Ref = new SimpleButton { Name = "b_Ref", Text = "Перенумеровать" };
            this.b_AddFrame = new SimpleButton { Name = "b_AddFrame", Text = "Добавить" };
            this.b_DelFrame = new SimpleButton { Name = "b_DelFrame", Text = "Удалить" };
            this.Fr_DefSect = new TextBox { Name = "Fr_DefSect", ReadOnly = true };
            this.Fr_PowerKey1 = new NumericUpDown { Name = "Fr_PowerKey1", Width = 80, Maximum = 409500, Increment = 100 };
            this.Fr_PowerKey2 = new NumericUpDown { Name = "Fr_PowerKey2", Width = 80, Maximum = 409500, Increment = 100 };
            this.Fr_Status1 = new CheckedComboBoxEdit { Name = "Fr_Status1", Width = 200, Properties = { Items = { "Статус 1", "Статус 2", "Статус 3", "Статус 4" } } };
            this.Fr_Status2 = new CheckedComboBoxEdit { Name = "Fr_Status2", Width = 200, Properties = { Items = { "Статус 1", "Статус 2", "Статус 3", "Статус 4" } } };
            this.Fr_TimeOut = new NumericUpDown { Name = "Fr_TimeOut", Width = 80, Maximum = 6553500, Increment = 100 };
            this.Fr_Pause = new NumericUpDown { Name = "Fr_Pause", Width = 80, Maximum = 6553500, Increment = 100 };
            this.TryCountBox = new NumericUpDown { Name = "TryCountBox", Width = 80, Maximum = 31 };
            this.Fr_EndLim = new CheckBox { Name = "Fr_EndLim", Text = "Ограничитель конца" };
            this.Fr_EndLimContent = new NumericUpDown { Name = "Fr_EndLimContent", Width = 60, Maximum = 255 };
            this.Fr_ControlMBI = new ComboBox { Name = "Fr_ControlMBI", Width = 100, DropDownStyle = ComboBoxStyle.DropDownList,
                Items = { "Режим 0", "Режим 1", "Режим 2", "Режим 3" } };
            this.Fr_NFrame = new NumericUpDown { Name = "Fr_NFrame", Width = 60, Maximum = 255, Value = 255 };
            this.Fr_LastFrameVar = new CheckBox { Name = "Fr_LastFrameVar", Text = "Последний фрейм варианта" };
            this.Fr_SendOnWrite = new CheckBox { Name = "Fr_SendOnWrite", Text = "При записи" };
            this.Fr_SendFirstCicle = new CheckBox { Name = "Fr_SendFirstCicle", Text = "В первом цикле" };
            this.Fr_SendLastCicle = new CheckBox { Name = "Fr_SendLastCicle", Text = "В последнем цикле" };
            this.rg_ASCII_Hex = new RadioGroup { Name = "rg_ASCII_Hex", Size = new Size(140, 24),
                Properties = { Items = { new RadioGroupItem(0, "ASCII"), new RadioGroupItem(1, "HEX") } } };
            this.TxTextBox = new TextBox { Name = "TxTextBox", Width = 330 };
            this.RxTextBox = new TextBox { Name = "RxTextBox", Width = 330 };
            this.b_SaveFrame = new Button { Name = "b_SaveFrame", Text = "Сохранить фрейм", Tag = "Old", Visible = false };
            this.Fr_Panel = new PanelControl { Name = "Fr_Panel", Visible = false };
            Place(this.Fr_Panel, "Ключ питания 1", new Control[] { this.Fr_PowerKey1, this.Fr_Status1 }, "Ключ питания 2", new Control[] { this.Fr_PowerKey2, this.Fr_Status2 },
                "Тайм-аут, мс", this.Fr_TimeOut, "Пауза, мс", this.Fr_Pause, "Повторов", this.TryCountBox, new Control[] { this.Fr_EndLim, this.Fr_EndLimContent },
                "Контроль", this.Fr_ControlMBI, "Связанный фрейм (255 - нет)", this.Fr_NFrame, this.Fr_LastFrameVar,
                "Отправлять", new Control[] { this.Fr_SendOnWrite, this.Fr_SendFirstCicle, this.Fr_SendLastCicle }, "Вид", this.rg_ASCII_Hex,
                "Запрос", this.TxTextBox, "Ответ", this.RxTextBox, this.b_SaveFrame);
            this.pan_Frames = new PanelControl { Name = "pan_Frames", Enabled = false };
            Place(this.pan_Frames, (object)new Control[] { this.FR_Tree, Place(new Panel(), this.b_FUp, this.b_FDown, this.b_Ref, this.b_AddFrame, this.b_DelFrame),
                Place(new Panel(), "Раздел", this.Fr_DefSect, this.Fr_Panel) });
            this.b_SaveDistr = new SimpleButton { Name = "b_SaveDistr", Text = "Сохранить в файл..." };
            this.b_LoadDistr = new SimpleButton { Name = "b_LoadDistr", Text = "Загрузить из файла..." };
            this.b_ImportShablon = new SimpleButton { Name = "b_ImportShablon", Text = "Импорт из шаблона..." };
            GroupControl gr_FramesFile = new GroupControl { Text = "Фреймы: файл" };
            Place(gr_FramesFile, this.b_SaveDistr, this.b_LoadDistr, this.b_ImportShablon);
            this.Simcom800 = new CheckEdit { Name = "Simcom800", Text = "Генератор фреймов модема" };
            this.s800_Name = new TextEdit { Name = "s800_Name", Width = 150 };
            this.s800_Login = new TextEdit { Name = "s800_Login", Width = 150 };
            this.s800_Pass = new TextEdit { Name = "s800_Pass", Width = 150 };
            this.s800_IP = new TextEdit { Name = "s800_IP", Width = 150 };
            this.s800_Port = new SpinEdit { Name = "s800_Port", Width = 80, Properties = { MaxValue = 65535 } };
            this.s800_DevId = new SpinEdit { Name = "s800_DevId", Width = 80, Properties = { MaxValue = int.MaxValue } };
            this.s800_GenFrames = new SimpleButton { Name = "s800_GenFrames", Text = "Сформировать фреймы" };
            this.gr_s800 = new GroupControl { Name = "gr_s800", Text = "Параметры модема", Enabled = false };
            Place(this.gr_s800, "Точка доступа (APN)", this.s800_Name, "Логин", this.s800_Login, "Пароль", this.s800_Pass, "IP сервера", this.s800_IP,
                "Порт сервера", this.s800_Port, "Идентификатор", this.s800_DevId, this.s800_GenFrames);
            GroupControl gr_Modem = new GroupControl { Text = "Модем" };
            Place(gr_Modem, this.Simcom800, this.gr_s800);
            this.Page_Distributions = new XtraTabPage { Name = "Page_Distributions", Text = "Рассылка" };
            this.Page_Distributions.Controls.Add(Flow(gr_DistOn, this.g_DistMode, this.g_BJMask, this.g_IniComMode, this.pan_Frames, gr_FramesFile, gr_Modem));
            #endregion

            #region Страница "DLMS/COSEM" (блок G)
            this.DLMS_Volum = new SpinEdit { Name = "DLMS_Volum", Width = 80, Properties = { MaxValue = 65535 } };
            this.dlms_address = new SpinEdit { Name = "dlms_address", Width = 80, Properties = { MaxValue = 65535 } };
            this.dlms_disconnect_timeout = new SpinEdit { Name = "dlms_disconnect_timeout", Width = 80, Properties = { MaxValue = 255 } };
            this.dlms_byte_ictmo = new SpinEdit { Name = "dlms_byte_ictmo", Width = 80, Properties = { MaxValue = 65535 } };
            this.dlms_hex2ascii = new ComboBoxEdit { Name = "dlms_hex2ascii", Width = 80, Properties = { Items = { "HEX", "ASCII" } } };
            this.pasword_low = new TextEdit { Name = "pasword_low", Width = 200 };
            this.pasword_high = new TextEdit { Name = "pasword_high", Width = 200 };
            this.dlms_flags = new SpinEdit { Name = "dlms_flags", Width = 80, Properties = { MinValue = short.MinValue, MaxValue = short.MaxValue } };
            this.time_daylight_deviation = new SpinEdit { Name = "time_daylight_deviation", Width = 80, Properties = { MaxValue = 255 } };
            this.time_zone = new SpinEdit { Name = "time_zone", Width = 80, Properties = { MinValue = short.MinValue, MaxValue = short.MaxValue } };
            this.dlms_IsPass = new CheckEdit { Name = "dlms_IsPass", Text = "Задана дата активации пассивного календаря" };
            this.dlms_PassDate = new DateEdit { Name = "dlms_PassDate", Width = 110, Enabled = false };
            this.dlms_PassTime = new TimeEdit { Name = "dlms_PassTime", Width = 90, Enabled = false };
            this.dlms_IsSummer = new CheckEdit { Name = "dlms_IsSummer", Text = "Летнее время", Enabled = false };
            this.s_RelayMode = new SpinEdit { Name = "s_RelayMode", Width = 80, Properties = { MaxValue = 255 } };
            this.s_RelayConState = new SpinEdit { Name = "s_RelayConState", Width = 80, Properties = { MaxValue = 255 } };
            XtraTabPage page_DLMSStat = new XtraTabPage { Text = "Параметры", AutoScroll = true };
            Place(page_DLMSStat, "Объем блока G, байт", this.DLMS_Volum, "Адрес", this.dlms_address, "Тайм-аут отключения", this.dlms_disconnect_timeout,
                "Межбайтовый тайм-аут", this.dlms_byte_ictmo, "Вид паролей", this.dlms_hex2ascii, "Пароль низкого уровня", this.pasword_low,
                "Пароль высокого уровня", this.pasword_high, "Флаги", this.dlms_flags, "Отклонение летнего времени", this.time_daylight_deviation,
                "Часовой пояс", this.time_zone, this.dlms_IsPass, "Дата и время активации", new Control[] { this.dlms_PassDate, this.dlms_PassTime, this.dlms_IsSummer },
                "Режим реле", this.s_RelayMode, "Состояние подключения реле", this.s_RelayConState);
            this.CalActName = new TextEdit { Name = "CalActName", Width = 200 };
            this.g_ActSeason = new DataGridView { Name = "g_ActSeason", Size = new Size(360, 150), AllowUserToAddRows = false };
            this.g_ActWeek = new DataGridView { Name = "g_ActWeek", Size = new Size(560, 150), AllowUserToAddRows = false };
            this.g_ActDayId = new DataGridView { Name = "g_ActDayId", Size = new Size(160, 220), AllowUserToAddRows = false };
            this.g_ActDays = new DataGridView { Name = "g_ActDays", Size = new Size(560, 220), AllowUserToAddRows = false };
            this.b_CopyFromEEToDLMS_Act = new SimpleButton { Name = "b_CopyFromEEToDLMS_Act", Text = "Заполнить из тарифного расписания" };
            this.b_ActExp = new SimpleButton { Name = "b_ActExp", Text = "Экспорт..." };
            this.bActImp = new SimpleButton { Name = "bActImp", Text = "Импорт..." };
            XtraTabPage page_CalAct = new XtraTabPage { Text = "Действующий календарь", AutoScroll = true };
            Place(page_CalAct, "Имя календаря", this.CalActName, new Control[] { this.b_CopyFromEEToDLMS_Act, this.b_ActExp, this.bActImp },
                new Control[] { this.g_ActSeason, this.g_ActWeek }, new Control[] { this.g_ActDayId, this.g_ActDays });
            this.CalPassName = new TextEdit { Name = "CalPassName", Width = 200 };
            this.g_PassSeason = new DataGridView { Name = "g_PassSeason", Size = new Size(360, 150), AllowUserToAddRows = false };
            this.g_PassWeek = new DataGridView { Name = "g_PassWeek", Size = new Size(560, 150), AllowUserToAddRows = false };
            this.g_PassDayId = new DataGridView { Name = "g_PassDayId", Size = new Size(160, 220), AllowUserToAddRows = false };
            this.g_PassDays = new DataGridView { Name = "g_PassDays", Size = new Size(560, 220), AllowUserToAddRows = false };
            this.b_CopyFromEEToDLMS_Pass = new SimpleButton { Name = "b_CopyFromEEToDLMS_Pass", Text = "Заполнить из тарифного расписания" };
            this.b_PasExp = new SimpleButton { Name = "b_PasExp", Text = "Экспорт..." };
            this.bPasImp = new SimpleButton { Name = "bPasImp", Text = "Импорт..." };
            XtraTabPage page_CalPass = new XtraTabPage { Text = "Пассивный календарь", AutoScroll = true };
            Place(page_CalPass, "Имя календаря", this.CalPassName, new Control[] { this.b_CopyFromEEToDLMS_Pass, this.b_PasExp, this.bPasImp },
                new Control[] { this.g_PassSeason, this.g_PassWeek }, new Control[] { this.g_PassDayId, this.g_PassDays });
            foreach (DataGridView g in new[] { this.g_ActSeason, this.g_PassSeason })
                foreach (string h in new[] { "Сезон", "Начало", "Неделя" }) g.Columns.Add(h, h);
            foreach (DataGridView g in new[] { this.g_ActWeek, this.g_PassWeek })
                foreach (string h in new[] { "Неделя", "Пн", "Вт", "Ср", "Чт", "Пт", "Сб", "Вс" }) g.Columns.Add(h, h);
            this.g_ActDayId.Columns.Add("DayId", "Профиль дня");
            this.g_PassDayId.Columns.Add("DayId", "Профиль дня");
            this.G_SpDays = new DataGridView { Name = "G_SpDays", Size = new Size(460, 300) };
            foreach (string h in new[] { "№", "День", "Месяц", "Год" }) this.G_SpDays.Columns.Add(h, h);
            this.b_CopyFromEEToDLMS_SDays = new SimpleButton { Name = "b_CopyFromEEToDLMS_SDays", Text = "Заполнить из праздников и особых дней" };
            this.b_SDaysExp = new SimpleButton { Name = "b_SDaysExp", Text = "Экспорт..." };
            this.b_SDaysImp = new SimpleButton { Name = "b_SDaysImp", Text = "Импорт..." };
            XtraTabPage page_SpDays = new XtraTabPage { Text = "Особые дни", AutoScroll = true };
            Place(page_SpDays, new Control[] { this.b_CopyFromEEToDLMS_SDays, this.b_SDaysExp, this.b_SDaysImp }, this.G_SpDays);
            this.cb_FileName = new ComboBoxEdit { Name = "cb_FileName", Width = 200 };
            this.F_ind = new SpinEdit { Name = "F_ind", Width = 80 };
            this.F_Size = new SpinEdit { Name = "F_Size", Width = 80 };
            this.F_Format = new SpinEdit { Name = "F_Format", Width = 80 };
            this.fileCrcSpin = new SpinEdit { Name = "fileCrcSpin", Width = 80 };
            this.ObjOut = new ListBoxControl { Name = "ObjOut", Size = new Size(560, 300), ContextMenuStrip = cms_ObjOut };
            this.xtraTabPage1 = new XtraTabPage { Name = "xtraTabPage1", Text = "Файлы", AutoScroll = true };
            Place(this.xtraTabPage1, "Файл", this.cb_FileName, "Индекс", this.F_ind, "Размер", this.F_Size, "Формат", this.F_Format, "CRC", this.fileCrcSpin, this.ObjOut);
            this.memoryGrid = new DataGridView { Name = "memoryGrid", Size = new Size(460, 300), AllowUserToAddRows = false, ContextMenuStrip = cms_Memory };
            foreach (string h in new[] { "Область", "Адрес", "Размер" }) this.memoryGrid.Columns.Add(h, h);
            this.xtraTabPage3 = new XtraTabPage { Name = "xtraTabPage3", Text = "Области памяти" };
            Place(this.xtraTabPage3, this.memoryGrid);
            this.dlmsTableGrid = new DataGridView { Name = "dlmsTableGrid", Size = new Size(360, 300) };
            foreach (string h in new[] { "Адрес", "Размер" }) this.dlmsTableGrid.Columns.Add(h, h);
            this.xtraTabPage4 = new XtraTabPage { Name = "xtraTabPage4", Text = "Таблица DLMS" };
            Place(this.xtraTabPage4, this.dlmsTableGrid);
            XtraTabControl tc_DLMS = new XtraTabControl { Dock = DockStyle.Fill };
            tc_DLMS.TabPages.AddRange(new XtraTabPage[] { page_DLMSStat, page_CalAct, page_CalPass, page_SpDays, this.xtraTabPage1, this.xtraTabPage3, this.xtraTabPage4 });
            this.Page_DLMS = new XtraTabPage { Name = "Page_DLMS", Text = "DLMS/COSEM" };
            this.Page_DLMS.Controls.Add(tc_DLMS);
            #endregion

            #region Страница "Защита"
            this.Pass1 = new TextEdit { Name = "Pass1", Width = 100, MaxLength = 8 };
            this.Pass2 = new TextEdit { Name = "Pass2", Width = 100, MaxLength = 8 };
            GroupControl gr_Passwords = new GroupControl { Text = "Пароли (8 hex-символов)" };
            Place(gr_Passwords, "Пароль администратора", this.Pass1, "Пароль пользователя", this.Pass2);
            this.rg_Stamp0 = new RadioGroup { Name = "rg_Stamp0", Size = new Size(130, 24), Properties = { Items = { new RadioGroupItem(0, "Нет"), new RadioGroupItem(1, "Да") } } };
            this.rg_Stamp1 = new RadioGroup { Name = "rg_Stamp1", Size = new Size(130, 24), Properties = { Items = { new RadioGroupItem(0, "Нет"), new RadioGroupItem(1, "Да") } } };
            this.rg_Stamp2 = new RadioGroup { Name = "rg_Stamp2", Size = new Size(130, 24), Properties = { Items = { new RadioGroupItem(0, "Нет"), new RadioGroupItem(1, "Да") } } };
            this.b_ReadStamps = new SimpleButton { Name = "b_ReadStamps", Text = "Прочитать" };
            this.St0_ini = new CheckEdit { Name = "St0_ini", Text = "Пломба 1" };
            this.St1_ini = new CheckEdit { Name = "St1_ini", Text = "Пломба 2" };
            this.b_WriteStamps = new SimpleButton { Name = "b_WriteStamps", Text = "Инициализировать", Enabled = false };
            GroupControl gr_Stamps = new GroupControl { Text = "Электронные пломбы" };
            Place(gr_Stamps, "Пломба 1", this.rg_Stamp0, "Пломба 2", this.rg_Stamp1, "Пломба 3", this.rg_Stamp2, this.b_ReadStamps,
                "Инициализировать", new Control[] { this.St0_ini, this.St1_ini }, this.b_WriteStamps);
            this.Page_Security = new XtraTabPage { Name = "Page_Security", Text = "Защита" };
            this.Page_Security.Controls.Add(Flow(gr_Passwords, gr_Stamps));
            #endregion

            #region Страница "Память"
            this.v_eeprom = new TextEdit { Name = "v_eeprom", Width = 120, ReadOnly = true, Text = "0/0h" };
            this.z_eeprom = new TextEdit { Name = "z_eeprom", Width = 120, ReadOnly = true, Text = "0/0h" };
            this.ramfram = new SpinEdit { Name = "ramfram", Width = 80, Properties = { MaxValue = 65535 } };
            this.a0a1 = new SpinEdit { Name = "a0a1", Width = 60, Properties = { MaxValue = 255 } };
            this.a2a3 = new SpinEdit { Name = "a2a3", Width = 60, Properties = { MaxValue = 255 } };
            this.a4a5 = new SpinEdit { Name = "a4a5", Width = 60, Properties = { MaxValue = 255 } };
            this.a6a7 = new SpinEdit { Name = "a6a7", Width = 60, Properties = { MaxValue = 255 } };
            this.a8a9 = new SpinEdit { Name = "a8a9", Width = 60, Properties = { MaxValue = 255 } };
            this.aaab = new SpinEdit { Name = "aaab", Width = 60, Properties = { MaxValue = 255 } };
            this.acad = new SpinEdit { Name = "acad", Width = 60, Properties = { MaxValue = 255 } };
            this.aeaf = new SpinEdit { Name = "aeaf", Width = 60, Properties = { MaxValue = 255 } };
            this.ADE7953 = new SpinEdit { Name = "ADE7953", Width = 60, Properties = { MaxValue = 255 } };
            this.b_ReadMemSize = new SimpleButton { Name = "b_ReadMemSize", Text = "Прочитать из устройства" };
            this.P_Mem = new PanelControl { Name = "P_Mem" };
            Place(this.P_Mem, "Объем памяти, байт", this.v_eeprom, "Занято, байт", this.z_eeprom, "FRAM", this.ramfram,
                "Банки A0A1, A2A3, КБ", new Control[] { this.a0a1, this.a2a3 }, "Банки A4A5, A6A7, КБ", new Control[] { this.a4a5, this.a6a7 },
                "Банки A8A9, AAAB, КБ", new Control[] { this.a8a9, this.aaab }, "Банки ACAD, AEAF, КБ", new Control[] { this.acad, this.aeaf },
                "ADE7953", this.ADE7953, this.b_ReadMemSize);
            this.a_a = new SpinEdit { Name = "a_a", Width = 90, ReadOnly = true };
            this.a_b = new SpinEdit { Name = "a_b", Width = 90, ReadOnly = true };
            this.a_c = new SpinEdit { Name = "a_c", Width = 90, ReadOnly = true };
            this.a_d = new SpinEdit { Name = "a_d", Width = 90, ReadOnly = true };
            this.a_e = new SpinEdit { Name = "a_e", Width = 90, ReadOnly = true };
            this.a_f = new SpinEdit { Name = "a_f", Width = 90, ReadOnly = true };
            this.d_a = new SpinEdit { Name = "d_a", Width = 90, ReadOnly = true };
            this.d_b = new SpinEdit { Name = "d_b", Width = 90, ReadOnly = true };
            this.d_c = new SpinEdit { Name = "d_c", Width = 90, ReadOnly = true };
            this.d_d = new SpinEdit { Name = "d_d", Width = 90, ReadOnly = true };
            this.d_e = new SpinEdit { Name = "d_e", Width = 90, ReadOnly = true };
            this.d_f = new SpinEdit { Name = "d_f", Width = 90, ReadOnly = true };
            GroupControl gr_BlockAdr = new GroupControl { Text = "Блоки: адрес, длина" };
            Place(gr_BlockAdr, "A", new Control[] { this.a_a, this.d_a }, "B", new Control[] { this.a_b, this.d_b }, "C", new Control[] { this.a_c, this.d_c },
                "D", new Control[] { this.a_d, this.d_d }, "E", new Control[] { this.a_e, this.d_e }, "F", new Control[] { this.a_f, this.d_f });
            this.ch_NeedBufferInEEPROM = new CheckEdit { Name = "ch_NeedBufferInEEPROM", Text = "Буфер энергии в EEPROM" };
            this.r_BDLocation = new RadioGroup { Name = "r_BDLocation", Size = new Size(200, 72), Properties = { Items = {
                new RadioGroupItem(0, "Как есть"), new RadioGroupItem(1, "В конце памяти"), new RadioGroupItem(2, "С адреса") } } };
            this.BD1_Adres = new NumericUpDown { Name = "BD1_Adres", Width = 100, Maximum = uint.MaxValue, Enabled = false };
            this.b_ReCalc = new SimpleButton { Name = "b_ReCalc", Text = "Пересчитать адреса" };
            this.b_MemRefredh = new SimpleButton { Name = "b_MemRefredh", Text = "Обновить таблицу" };
            GroupControl gr_BDLocation = new GroupControl { Text = "Размещение баз" };
            Place(gr_BDLocation, this.ch_NeedBufferInEEPROM, this.r_BDLocation, "Адрес первой базы", this.BD1_Adres, new Control[] { this.b_ReCalc, this.b_MemRefredh });
            this.View_Obj = new GridView { Name = "View_Obj" };
            this.View_Obj.Columns.AddRange(new GridColumn[] {
                new GridColumn { Name = "colName_Obj", FieldName = "Name_Obj", Caption = "Объект", Width = 220, VisibleIndex = 0 },
                new GridColumn { Name = "colAdr_Beg", FieldName = "Adr_Beg", Caption = "Начало", VisibleIndex = 1 },
                new GridColumn { Name = "colObjVol", FieldName = "ObjVol", Caption = "Размер", VisibleIndex = 2 },
                new GridColumn { Name = "colEnd", FieldName = "Adr_Beg", Caption = "Конец (hex)", VisibleIndex = 3 },
                new GridColumn { Name = "colCRC", FieldName = "CRC", Caption = "CRC", VisibleIndex = 4 },
                new GridColumn { Name = "colAdr_F", FieldName = "Adr_F", Caption = "Адрес в карте", VisibleIndex = 5 },
                new GridColumn { Name = "colVol_F", FieldName = "Vol_F", Caption = "Размер в карте", VisibleIndex = 6 } });
            this.Grid_Obj = new GridControl { Name = "Grid_Obj", Dock = DockStyle.Fill, MainView = this.View_Obj };
            this.Page_Memory = new XtraTabPage { Name = "Page_Memory", Text = "Память" };
            FlowLayoutPanel flow_Memory = Flow(this.P_Mem, gr_BlockAdr, gr_BDLocation);
            flow_Memory.Dock = DockStyle.Left;
            flow_Memory.Width = 340;
            this.Page_Memory.Controls.AddRange(new Control[] { this.Grid_Obj, flow_Memory });
            #endregion

            #region Страница "Текущие значения"
            this.b_ReadCurVal = new SimpleButton { Name = "b_ReadCurVal", Text = "Прочитать", Tag = "0" };
            this.b_ReadFix = new SimpleButton { Name = "b_ReadFix", Text = "Прочитать зафиксированные" };
            this.b_FixCurVal = new SimpleButton { Name = "b_FixCurVal", Text = "Зафиксировать" };
            this.ch_Period = new CheckEdit { Name = "ch_Period", Text = "Периодически" };
            PanelControl p_CurValButtons = new PanelControl { Dock = DockStyle.Top };
            Place(p_CurValButtons, (object)new Control[] { this.b_ReadCurVal, this.b_ReadFix, this.b_FixCurVal, this.ch_Period });
            // Страницы tc_CV различаются по имени (RunCurSelector), поэтому у Page_CurVal и Page_CurPKE задано только имя.
            this.CL_CV = new CheckedListBoxControl { Name = "CL_CV", Dock = DockStyle.Fill };
            this.b_SelAllCV = new SimpleButton { Name = "b_SelAllCV", Text = "Выбрать все" };
            this.b_InvertCV = new SimpleButton { Name = "b_InvertCV", Text = "Инвертировать" };
            PanelControl p_CVButtons = new PanelControl { Dock = DockStyle.Top };
            Place(p_CVButtons, (object)new Control[] { this.b_SelAllCV, this.b_InvertCV });
            XtraTabPage Page_CurVal = new XtraTabPage { Name = "Page_CurVal", Text = "Значения" };
            Page_CurVal.Controls.AddRange(new Control[] { this.CL_CV, p_CVButtons });
            this.cR1 = new SpinEdit { Name = "cR1", ReadOnly = true };
            this.cR2 = new SpinEdit { Name = "cR2", ReadOnly = true };
            this.cR3 = new SpinEdit { Name = "cR3", ReadOnly = true };
            this.cR4 = new SpinEdit { Name = "cR4", ReadOnly = true };
            this.cR5 = new SpinEdit { Name = "cR5", ReadOnly = true };
            this.cR6 = new SpinEdit { Name = "cR6", ReadOnly = true };
            this.cR7 = new SpinEdit { Name = "cR7", ReadOnly = true };
            this.cR8 = new SpinEdit { Name = "cR8", ReadOnly = true };
            this.cR9 = new SpinEdit { Name = "cR9", ReadOnly = true };
            this.cR10 = new SpinEdit { Name = "cR10", ReadOnly = true };
            this.cR11 = new SpinEdit { Name = "cR11", ReadOnly = true };
            this.b_ReadRaw = new SimpleButton { Name = "b_ReadRaw", Text = "Прочитать" };
            this.Page_RawVal = new XtraTabPage { Name = "Page_RawVal", Text = "Сырые значения", AutoScroll = true };
            Place(this.Page_RawVal, "Значение 1", this.cR1, "Значение 2", this.cR2, "Значение 3", this.cR3, "Значение 4", this.cR4, "Значение 5", this.cR5,
                "Значение 6", this.cR6, "Значение 7", this.cR7, "Значение 8", this.cR8, "Значение 9", this.cR9, "Значение 10", this.cR10,
                "Значение 11", this.cR11, this.b_ReadRaw);
            this.s_PKE1 = new SpinEdit { Name = "s_PKE1", ReadOnly = true, DecimalPlaces = 2 };
            this.s_PKE2 = new SpinEdit { Name = "s_PKE2", ReadOnly = true, DecimalPlaces = 2 };
            this.ch_PKE1 = new CheckEdit { Name = "ch_PKE1", Text = "Признак 1", ReadOnly = true };
            this.ch_PKE2 = new CheckEdit { Name = "ch_PKE2", Text = "Признак 2", ReadOnly = true };
            this.ch_PKE3 = new CheckEdit { Name = "ch_PKE3", Text = "Признак 3", ReadOnly = true };
            this.ch_PKE4 = new CheckEdit { Name = "ch_PKE4", Text = "Признак 4", ReadOnly = true };
            this.ch_PKE5 = new CheckEdit { Name = "ch_PKE5", Text = "Признак 5", ReadOnly = true };
            this.ch_PKE6 = new CheckEdit { Name = "ch_PKE6", Text = "Признак 6", ReadOnly = true };
            this.ch_PKE7 = new CheckEdit { Name = "ch_PKE7", Text = "Признак 7", ReadOnly = true };
            this.ch_PKE8 = new CheckEdit { Name = "ch_PKE8", Text = "Признак 8", ReadOnly = true };
            this.ch_PKE9 = new CheckEdit { Name = "ch_PKE9", Text = "Признак 9", ReadOnly = true };
            XtraTabPage Page_CurPKE = new XtraTabPage { Name = "Page_CurPKE", Text = "ПКЭ", AutoScroll = true };
            Place(Page_CurPKE, "Значение 1", this.s_PKE1, "Значение 2", this.s_PKE2, this.ch_PKE1, this.ch_PKE2, this.ch_PKE3, this.ch_PKE4, this.ch_PKE5,
                this.ch_PKE6, this.ch_PKE7, this.ch_PKE8, this.ch_PKE9);
            this.t_Status_10 = new TextEdit { Name = "t_Status_10", Width = 200, ReadOnly = true };
            this.t_Status_16 = new TextEdit { Name = "t_Status_16", Width = 200, ReadOnly = true };
            this.DecodeList = new ListBoxControl { Name = "DecodeList", Size = new Size(330, 160) };
            this.t_ADE_Count = new TextEdit { Name = "t_ADE_Count", Width = 200, ReadOnly = true };
            this.t_ADE_Last = new TextEdit { Name = "t_ADE_Last", Width = 200, ReadOnly = true };
            this.t_DTRestart = new TextEdit { Name = "t_DTRestart", Width = 200, ReadOnly = true };
            this.Page_Status = new XtraTabPage { Name = "Page_Status", Text = "Статус", AutoScroll = true };
            Place(this.Page_Status, "Статус (дес.)", this.t_Status_10, "Статус (hex)", this.t_Status_16, this.DecodeList, "Прерываний ADE", this.t_ADE_Count,
                "Состояние ADE", this.t_ADE_Last, "Последний перезапуск", this.t_DTRestart);
            this.COMModBus = new ComboBoxEdit { Name = "COMModBus", Width = 90 };
            this.b_ReadModBus = new SimpleButton { Name = "b_ReadModBus", Text = "Прочитать по ModBus" };
            this.Page_ModBus = new XtraTabPage { Name = "Page_ModBus", Text = "ModBus" };
            Place(this.Page_ModBus, "Порт", this.COMModBus, this.b_ReadModBus);
            this.tc_CV = new XtraTabControl { Name = "tc_CV", Dock = DockStyle.Left, Width = 420 };
            this.tc_CV.TabPages.AddRange(new XtraTabPage[] { Page_CurVal, this.Page_RawVal, Page_CurPKE, this.Page_Status, this.Page_ModBus });
            this.V_CurVal = new GridView { Name = "V_CurVal" };
            this.V_CurVal.Columns.AddRange(new GridColumn[] {
                new GridColumn { Name = "colName", FieldName = "Name", Caption = "Параметр", Width = 300, VisibleIndex = 0 },
                new GridColumn { Name = "colVal", FieldName = "Val", Caption = "Значение", Width = 150, VisibleIndex = 1 },
                new GridColumn { Name = "colEI", FieldName = "EI", Caption = "Ед. изм.", Width = 70, VisibleIndex = 2 } });
            GridControl grid_CurVal = new GridControl { Dock = DockStyle.Fill, MainView = this.V_CurVal, DataMember = "CurVal", DataSource = this.Data };
            this.Page_CurrentValues = new XtraTabPage { Name = "Page_CurrentValues", Text = "Текущие значения" };
            this.Page_CurrentValues.Controls.AddRange(new Control[] { grid_CurVal, this.tc_CV, p_CurValButtons });
            #endregion

            #region Страница "Чтение архивов"
            this.rg_ReadSelector = new RadioGroup { Name = "rg_ReadSelector", Size = new Size(200, 72), Properties = { Items = {
                new RadioGroupItem(0, "Базы"), new RadioGroupItem(1, "Журналы"), new RadioGroupItem(2, "Журналы DLMS") } }, SelectedIndex = 0 };
            this.list_objects = new ListBoxControl { Name = "list_objects", Size = new Size(200, 120) };
            this.bd_RecCount = new SpinEdit { Name = "bd_RecCount", Width = 80, ReadOnly = true };
            this.bd_LenRec = new SpinEdit { Name = "bd_LenRec", Width = 80, ReadOnly = true };
            this.RecCountForRead = new SpinEdit { Name = "RecCountForRead", Width = 80, Properties = { MinValue = 1, MaxValue = 1 } };
            this.ch_DefIndex = new CheckEdit { Name = "ch_DefIndex", Text = "С текущего индекса" };
            this.se_SpecInd = new SpinEdit { Name = "se_SpecInd", Width = 80, Properties = { MaxValue = 65535 } };
            this.ForwardRead = new CheckEdit { Name = "ForwardRead", Text = "Читать вперед" };
            this.b_ReadBD = new SimpleButton { Name = "b_ReadBD", Text = "Прочитать" };
            this.b_ClearBD = new SimpleButton { Name = "b_ClearBD", Text = "Очистить объект" };
            this.b_FindRec = new SimpleButton { Name = "b_FindRec", Text = "Поиск записей..." };
            this.b_2First = new SimpleButton { Name = "b_2First", Text = "<<", Width = 40 };
            this.IndRec_Navigator = new SpinEdit { Name = "IndRec_Navigator", Width = 60, Properties = { MinValue = 1, MaxValue = 65535 } };
            this.b_2Last = new SimpleButton { Name = "b_2Last", Text = ">>", Width = 60 };
            PanelControl p_BDRead = new PanelControl { Dock = DockStyle.Left };
            Place(p_BDRead, this.rg_ReadSelector, this.list_objects, "Записей в объекте", this.bd_RecCount, "Длина записи", this.bd_LenRec,
                "Читать записей", this.RecCountForRead, this.ch_DefIndex, "Начальный индекс", this.se_SpecInd, this.ForwardRead,
                new Control[] { this.b_ReadBD, this.b_ClearBD }, this.b_FindRec, "Запись", new Control[] { this.b_2First, this.IndRec_Navigator, this.b_2Last });
            this.V_BDView = new GridView { Name = "V_BDView" };
            this.V_BDView.Columns.AddRange(new GridColumn[] {
                new GridColumn { Name = "colInd_Rec", FieldName = "Ind_Rec", Caption = "Запись", Width = 60, VisibleIndex = 0 },
                new GridColumn { Name = "colInd_Par", FieldName = "Ind_Par", Caption = "№", Width = 40, VisibleIndex = 1 },
                new GridColumn { Name = "colName1", FieldName = "Name", Caption = "Параметр", Width = 300, VisibleIndex = 2 },
                new GridColumn { Name = "colVal1", FieldName = "Val", Caption = "Значение", Width = 100, VisibleIndex = 3 },
                new GridColumn { Name = "colEI1", FieldName = "EI", Caption = "Ед. изм.", Width = 60, VisibleIndex = 4 },
                new GridColumn { Name = "colHexVal", FieldName = "HexVal", Caption = "HEX", Width = 150, VisibleIndex = 5 } });
            GridControl grid_BDView = new GridControl { Dock = DockStyle.Fill, MainView = this.V_BDView, DataMember = "BDView", DataSource = this.Data, ContextMenuStrip = cms_BDView };
            this.Page_BDReader = new XtraTabPage { Name = "Page_BDReader", Text = "Чтение архивов" };
            this.Page_BDReader.Controls.AddRange(new Control[] { grid_BDView, p_BDRead });
            #endregion

            #region Страница "Управление" (АСУНО и линии ввода-вывода)
            this.b_ReadASUNOSate = new SimpleButton { Name = "b_ReadASUNOSate", Text = "Прочитать", Tag = "0" };
            this.b_WriteAUNOSate = new SimpleButton { Name = "b_WriteAUNOSate", Text = "Записать", Enabled = false };
            this.r_RegASUNO = new RadioGroup { Name = "r_RegASUNO", Size = new Size(200, 24), Properties = { Items = { new RadioGroupItem(0, "Режим 0"), new RadioGroupItem(1, "Режим 1") } } };
            this.CT_IO1 = new LabelControl { Name = "CT_IO1", Text = "Линия 1" };
            this.CT_IO2 = new LabelControl { Name = "CT_IO2", Text = "Линия 2" };
            this.CT_IO3 = new LabelControl { Name = "CT_IO3", Text = "Линия 3" };
            this.ch_Control_L1 = new CheckEdit { Name = "ch_Control_L1", Text = "Управляется АСУНО" };
            this.ch_Control_L2 = new CheckEdit { Name = "ch_Control_L2", Text = "Управляется АСУНО" };
            this.ch_Control_L3 = new CheckEdit { Name = "ch_Control_L3", Text = "Управляется АСУНО" };
            this.ch_State_L1 = new CheckEdit { Name = "ch_State_L1", Text = "Включена" };
            this.ch_State_L2 = new CheckEdit { Name = "ch_State_L2", Text = "Включена" };
            this.ch_State_L3 = new CheckEdit { Name = "ch_State_L3", Text = "Включена" };
            this.ch_IsSwitchRelInDownBox = new CheckEdit { Name = "ch_IsSwitchRelInDownBox", Text = "Реле в нижнем отсеке", ReadOnly = true };
            this.Ch_F1 = new CheckEdit { Name = "Ch_F1", Text = "Вход F1", ReadOnly = true };
            this.Ch_F2 = new CheckEdit { Name = "Ch_F2", Text = "Вход F2", ReadOnly = true };
            this.Ch_F3 = new CheckEdit { Name = "Ch_F3", Text = "Вход F3", ReadOnly = true };
            GridControl grid_DOUTToday = new GridControl { Size = new Size(440, 150), DataMember = "DOUTToday", DataSource = this.Data };
            this.pan_ASUNO = new PanelControl { Name = "pan_ASUNO", Enabled = false };
            Place(this.pan_ASUNO, "Состояние АСУНО", new Control[] { this.b_ReadASUNOSate, this.b_WriteAUNOSate }, "Режим", this.r_RegASUNO,
                new Control[] { this.CT_IO1, this.ch_Control_L1, this.ch_State_L1 }, new Control[] { this.CT_IO2, this.ch_Control_L2, this.ch_State_L2 },
                new Control[] { this.CT_IO3, this.ch_Control_L3, this.ch_State_L3 }, this.ch_IsSwitchRelInDownBox,
                new Control[] { this.Ch_F1, this.Ch_F2, this.Ch_F3 }, "Расписание на сегодня", grid_DOUTToday);
            this.b_ReadLinesIOState = new SimpleButton { Name = "b_ReadLinesIOState", Text = "Прочитать состояние линий", Tag = "0" };
            this.rg_LineIO_InOut = new RadioGroup { Name = "rg_LineIO_InOut", Size = new Size(160, 24), Properties = { Items = { new RadioGroupItem(0, "Вход"), new RadioGroupItem(1, "Выход") } } };
            this.ch_LIO4 = new CheckEdit { Name = "ch_LIO4", Text = "Уровень" };
            this.b_Change_IO1 = new SimpleButton { Name = "b_Change_IO1", Text = "Применить направление", Enabled = false };
            this.b_Change_IO4 = new SimpleButton { Name = "b_Change_IO4", Text = "Применить уровень", Enabled = false };
            this.Gr_InOut = new GroupControl { Name = "Gr_InOut", Text = "Линия InOut" };
            Place(this.Gr_InOut, this.rg_LineIO_InOut, this.ch_LIO4, new Control[] { this.b_Change_IO1, this.b_Change_IO4 });
            this.ch_LIO2 = new CheckEdit { Name = "ch_LIO2", Text = "Включена" };
            this.b_Change_IO2 = new SimpleButton { Name = "b_Change_IO2", Text = "Применить", Enabled = false };
            this.Gr_CALIBR = new GroupControl { Name = "Gr_CALIBR", Text = "Линия CALIBR" };
            Place(this.Gr_CALIBR, this.ch_LIO2, this.b_Change_IO2);
            this.ch_LIO3 = new CheckEdit { Name = "ch_LIO3", Text = "Включена" };
            this.b_Change_IO3 = new SimpleButton { Name = "b_Change_IO3", Text = "Применить", Enabled = false };
            this.b_ReleOn = new SimpleButton { Name = "b_ReleOn", Text = "Включить реле" };
            this.b_ReleOff = new SimpleButton { Name = "b_ReleOff", Text = "Отключить реле" };
            this.Gr_Rele = new GroupControl { Name = "Gr_Rele", Text = "Реле /Линия IO3" };
            Place(this.Gr_Rele, this.ch_LIO3, this.b_Change_IO3, new Control[] { this.b_ReleOn, this.b_ReleOff });
            this.ch_LOut = new CheckEdit { Name = "ch_LOut", Text = "Включена" };
            this.b_Change_LOut = new SimpleButton { Name = "b_Change_LOut", Text = "Применить", Enabled = false };
            this.Gr_Out = new GroupControl { Name = "Gr_Out", Text = "Линия Out" };
            Place(this.Gr_Out, this.ch_LOut, this.b_Change_LOut);
            this.Pan_LinesIO = new PanelControl { Name = "Pan_LinesIO", Enabled = false };
            Place(this.Pan_LinesIO, this.b_ReadLinesIOState, new Control[] { this.Gr_InOut, this.Gr_CALIBR }, new Control[] { this.Gr_Rele, this.Gr_Out });
            XtraTabPage page_Control = new XtraTabPage { Text = "Управление" };
            page_Control.Controls.Add(Flow(this.pan_ASUNO, this.Pan_LinesIO));
            #endregion

            #region Страница "Калибровка"
            this.cA1 = new SpinEdit { Name = "cA1", Width = 100 };
            this.cA2 = new SpinEdit { Name = "cA2", Width = 100 };
            this.cA3 = new SpinEdit { Name = "cA3", Width = 100 };
            this.cA4 = new SpinEdit { Name = "cA4", Width = 100 };
            this.cA5 = new SpinEdit { Name = "cA5", Width = 100 };
            this.cA6 = new SpinEdit { Name = "cA6", Width = 100 };
            this.cA7 = new SpinEdit { Name = "cA7", Width = 100 };
            this.cA8 = new SpinEdit { Name = "cA8", Width = 100 };
            this.cA9 = new SpinEdit { Name = "cA9", Width = 100 };
            this.cA10 = new SpinEdit { Name = "cA10", Width = 100 };
            this.cA11 = new SpinEdit { Name = "cA11", Width = 100 };
            this.cA12 = new SpinEdit { Name = "cA12", Width = 100 };
            this.HEX_A = new TextEdit { Name = "HEX_A", Width = 200 };
            this.b_HEX_A = new SimpleButton { Name = "b_HEX_A", Text = "Разобрать" };
            this.b_ReadA = new SimpleButton { Name = "b_ReadA", Text = "Прочитать канал A" };
            GroupControl gr_CalA = new GroupControl { Text = "Канал A" };
            Place(gr_CalA, "Константа 1", this.cA1, "Константа 2", this.cA2, "Константа 3", this.cA3, "Константа 4", this.cA4, "Константа 5", this.cA5,
                "Константа 6", this.cA6, "Константа 7", this.cA7, "Константа 8", this.cA8, "Константа 9", this.cA9, "Константа 10", this.cA10,
                "Константа 11", this.cA11, "Константа 12", this.cA12, "HEX", new Control[] { this.HEX_A, this.b_HEX_A }, this.b_ReadA);
            this.cB1 = new SpinEdit { Name = "cB1", Width = 100 };
            this.cB2 = new SpinEdit { Name = "cB2", Width = 100 };
            this.cB3 = new SpinEdit { Name = "cB3", Width = 100 };
            this.cB4 = new SpinEdit { Name = "cB4", Width = 100 };
            this.cB5 = new SpinEdit { Name = "cB5", Width = 100 };
            this.cB6 = new SpinEdit { Name = "cB6", Width = 100 };
            this.cB7 = new SpinEdit { Name = "cB7", Width = 100 };
            this.cB8 = new SpinEdit { Name = "cB8", Width = 100 };
            this.cB9 = new SpinEdit { Name = "cB9", Width = 100 };
            this.HEX_B = new TextEdit { Name = "HEX_B", Width = 200 };
            this.b_HEX_B = new SimpleButton { Name = "b_HEX_B", Text = "Разобрать" };
            this.b_ReadB = new SimpleButton { Name = "b_ReadB", Text = "Прочитать канал B" };
            GroupControl gr_CalB = new GroupControl { Text = "Канал B" };
            Place(gr_CalB, "Константа 1", this.cB1, "Константа 2", this.cB2, "Константа 3", this.cB3, "Константа 4", this.cB4, "Константа 5", this.cB5,
                "Константа 6", this.cB6, "Константа 7", this.cB7, "Константа 8", this.cB8, "Константа 9", this.cB9,
                "HEX", new Control[] { this.HEX_B, this.b_HEX_B }, this.b_ReadB);
            this.RTC = new SpinEdit { Name = "RTC", Width = 90, Properties = { MaxValue = 65535 } };
            this.BKT_RTCCR = new SpinEdit { Name = "BKT_RTCCR", Width = 90, Properties = { MaxValue = 255 } };
            this.RTC_Ass = new SpinEdit { Name = "RTC_Ass", Width = 90, Properties = { MaxValue = 255 } };
            this.RTC_Sin = new SpinEdit { Name = "RTC_Sin", Width = 90, Properties = { MaxValue = 65535 } };
            this.RTC_CalibrValue = new SpinEdit { Name = "RTC_CalibrValue", Width = 90, Properties = { MinValue = short.MinValue, MaxValue = short.MaxValue } };
            XtraTabPage page_RTC1 = new XtraTabPage { Text = "Тип 1" };
            Place(page_RTC1, "RTC", this.RTC, "BKP_RTCCR", this.BKT_RTCCR);
            XtraTabPage page_RTC2 = new XtraTabPage { Text = "Типы 2, 3" };
            Place(page_RTC2, "PREDIV_A", this.RTC_Ass, "PREDIV_S", this.RTC_Sin, "CAL", this.RTC_CalibrValue);
            this.tc_RTC = new XtraTabControl { Name = "tc_RTC", Size = new Size(250, 110) };
            this.tc_RTC.TabPages.AddRange(new XtraTabPage[] { page_RTC1, page_RTC2 });
            this.HEX_RTC = new TextEdit { Name = "HEX_RTC", Width = 100 };
            this.b_HEX_RTC = new SimpleButton { Name = "b_HEX_RTC", Text = "Разобрать" };
            this.b_ReadRTC = new SimpleButton { Name = "b_ReadRTC", Text = "Прочитать" };
            this.b_WriteRTC = new SimpleButton { Name = "b_WriteRTC", Text = "Записать" };
            GroupControl gr_CalRTC = new GroupControl { Text = "Часы (RTC)" };
            Place(gr_CalRTC, this.tc_RTC, "HEX", new Control[] { this.HEX_RTC, this.b_HEX_RTC }, new Control[] { this.b_ReadRTC, this.b_WriteRTC });
            this.Flag_A = new CheckEdit { Name = "Flag_A", Text = "Канал A" };
            this.Flag_B = new CheckEdit { Name = "Flag_B", Text = "Канал B" };
            this.Flag_RTC = new CheckEdit { Name = "Flag_RTC", Text = "RTC" };
            this.b_ReadFlagsCalibr = new SimpleButton { Name = "b_ReadFlagsCalibr", Text = "Прочитать" };
            this.b_WriteFlagsCalibr = new SimpleButton { Name = "b_WriteFlagsCalibr", Text = "Записать" };
            GroupControl gr_CalFlags = new GroupControl { Text = "Флаги калибровки" };
            Place(gr_CalFlags, new Control[] { this.Flag_A, this.Flag_B, this.Flag_RTC }, new Control[] { this.b_ReadFlagsCalibr, this.b_WriteFlagsCalibr });
            this.CalibValue1 = new SpinEdit { Name = "CalibValue1", Width = 100 };
            this.CalibValue2 = new SpinEdit { Name = "CalibValue2", Width = 100 };
            this.CalibValue3 = new SpinEdit { Name = "CalibValue3", Width = 100 };
            this.CalibValue4 = new SpinEdit { Name = "CalibValue4", Width = 100 };
            this.CalibValue5 = new SpinEdit { Name = "CalibValue5", Width = 100 };
            this.CalibValue6 = new SpinEdit { Name = "CalibValue6", Width = 100 };
            this.CalibValue7 = new SpinEdit { Name = "CalibValue7", Width = 100 };
            this.CalibValue8 = new SpinEdit { Name = "CalibValue8", Width = 100 };
            this.CalibValue9 = new SpinEdit { Name = "CalibValue9", Width = 100 };
            this.CalibValue10 = new SpinEdit { Name = "CalibValue10", Width = 100 };
            this.CalibValue11 = new SpinEdit { Name = "CalibValue11", Width = 100 };
            this.CalibValue12 = new SpinEdit { Name = "CalibValue12", Width = 100 };
            this.CalibValue13 = new SpinEdit { Name = "CalibValue13", Width = 100 };
            this.CalibValue14 = new SpinEdit { Name = "CalibValue14", Width = 100 };
            this.b_ReadPro = new SimpleButton { Name = "b_ReadPro", Text = "Прочитать" };
            this.b_WritePro = new SimpleButton { Name = "b_WritePro", Text = "Записать" };
            GroupControl gr_CalPro = new GroupControl { Text = "Программные калибровки" };
            Place(gr_CalPro, "Значение 1", this.CalibValue1, "Значение 2", this.CalibValue2, "Значение 3", this.CalibValue3, "Значение 4", this.CalibValue4,
                "Значение 5", this.CalibValue5, "Значение 6", this.CalibValue6, "Значение 7", this.CalibValue7, "Значение 8", this.CalibValue8,
                "Значение 9", this.CalibValue9, "Значение 10", this.CalibValue10, "Значение 11", this.CalibValue11, "Значение 12", this.CalibValue12,
                "Значение 13", this.CalibValue13, "Значение 14", this.CalibValue14, new Control[] { this.b_ReadPro, this.b_WritePro });
            this.b_SaveCalibr = new SimpleButton { Name = "b_SaveCalibr", Text = "Сохранить в файл..." };
            this.b_LoadCalibr = new SimpleButton { Name = "b_LoadCalibr", Text = "Загрузить из файла..." };
            this.b_CalibrOff = new SimpleButton { Name = "b_CalibrOff", Text = "Выключить режим калибровки", Visible = false };
            this.rb_RPov = new RadioGroup { Name = "rb_RPov", Size = new Size(160, 24), Properties = { Items = { new RadioGroupItem(0, "Выкл."), new RadioGroupItem(1, "Вкл.") } } };
            GroupControl gr_CalFile = new GroupControl { Text = "Калибровки: файл" };
            Place(gr_CalFile, this.b_SaveCalibr, this.b_LoadCalibr, "Поверка", this.rb_RPov, this.b_CalibrOff);
            this.Page_Calibr = new XtraTabPage { Name = "Page_Calibr", Text = "Калибровка" };
            this.Page_Calibr.Controls.Add(Flow(gr_CalA, gr_CalB, gr_CalPro, gr_CalRTC, gr_CalFlags, gr_CalFile));
            #endregion

            #region Страница "Дамп памяти"
            this.cb_TypeMem = new ComboBoxEdit { Name = "cb_TypeMem", Width = 100, Properties = { Items = { "IRAM", "FRAM", "EEPROM" } } };
            this.n_AdrBegin = new NumericUpDown { Name = "n_AdrBegin", Width = 100, Maximum = uint.MaxValue };
            this.n_ByteCount = new NumericUpDown { Name = "n_ByteCount", Width = 100, Maximum = uint.MaxValue };
            this.t_FileName = new ButtonEdit { Name = "t_FileName", Width = 400 };
            this.b_ReadSaveMem = new SimpleButton { Name = "b_ReadSaveMem", Text = "Прочитать и сохранить" };
            GroupControl gr_Dump = new GroupControl { Text = "Чтение памяти в файл" };
            Place(gr_Dump, "Память", this.cb_TypeMem, "Начальный адрес", this.n_AdrBegin, "Количество байт", this.n_ByteCount, "Файл", this.t_FileName, this.b_ReadSaveMem);
            this.Page_ReadMemory = new XtraTabPage { Name = "Page_ReadMemory", Text = "Дамп памяти" };
            this.Page_ReadMemory.Controls.Add(Flow(gr_Dump));
            #endregion

            #region Страница "ССЧ"
            this.r_ProtocolRead = new RadioGroup { Name = "r_ProtocolRead", Size = new Size(160, 24), Tag = "0",
                Properties = { Items = { new RadioGroupItem(0, "BIN2"), new RadioGroupItem(1, "ModBus") } }, SelectedIndex = 0 };
            this.b_Bin2_2_MB = new SimpleButton { Name = "b_Bin2_2_MB", Text = "Канал: BIN2 -> ModBus" };
            this.b_MB_2_Bin2 = new SimpleButton { Name = "b_MB_2_Bin2", Text = "Канал: ModBus -> BIN2" };
            PanelControl p_DCCTop = new PanelControl { Dock = DockStyle.Top };
            Place(p_DCCTop, "Протокол чтения", new Control[] { this.r_ProtocolRead, this.b_Bin2_2_MB, this.b_MB_2_Bin2 });
            this.dcNetAdr = new SpinEdit { Name = "dcNetAdr", Width = 70, Properties = { MaxValue = 255 } };
            this.dc_NotChangeNetAdr = new CheckEdit { Name = "dc_NotChangeNetAdr", Text = "Не менять адрес при записи" };
            GroupControl gr_dcNetAdr = new GroupControl { Text = "Сетевой адрес" };
            Place(gr_dcNetAdr, "Адрес", this.dcNetAdr, this.dc_NotChangeNetAdr);
            this.dcP1 = new ComboBoxEdit { Name = "dcP1", Width = 90 };
            this.dcP2 = new ComboBoxEdit { Name = "dcP2", Width = 90 };
            this.dcP3 = new ComboBoxEdit { Name = "dcP3", Width = 90 };
            this.dcF1 = new ComboBoxEdit { Name = "dcF1", Width = 60 };
            this.dcF2 = new ComboBoxEdit { Name = "dcF2", Width = 60 };
            this.dcF3 = new ComboBoxEdit { Name = "dcF3", Width = 60 };
            this.dcS1 = new ComboBoxEdit { Name = "dcS1", Width = 75 };
            this.dcS2 = new ComboBoxEdit { Name = "dcS2", Width = 75 };
            this.dcS3 = new ComboBoxEdit { Name = "dcS3", Width = 75 };
            foreach (ComboBoxEdit c in new[] { this.dcP1, this.dcP2, this.dcP3 }) c.Properties.Items.AddRange(protocols);
            foreach (ComboBoxEdit c in new[] { this.dcF1, this.dcF2, this.dcF3 }) c.Properties.Items.AddRange(formats);
            foreach (ComboBoxEdit c in new[] { this.dcS1, this.dcS2, this.dcS3 }) c.Properties.Items.AddRange(speeds);
            GroupControl gr_dcUART = new GroupControl { Text = "Интерфейсы: протокол, формат, скорость" };
            Place(gr_dcUART, "UART1", new Control[] { this.dcP1, this.dcF1, this.dcS1 }, "UART2", new Control[] { this.dcP2, this.dcF2, this.dcS2 },
                "UART3", new Control[] { this.dcP3, this.dcF3, this.dcS3 });
            this.dcFRAM = new SpinEdit { Name = "dcFRAM", Width = 80, Properties = { MaxValue = 65535 } };
            this.dca0a1 = new SpinEdit { Name = "dca0a1", Width = 60, Properties = { MaxValue = 255 } };
            this.dca2a3 = new SpinEdit { Name = "dca2a3", Width = 60, Properties = { MaxValue = 255 } };
            this.dca4a5 = new SpinEdit { Name = "dca4a5", Width = 60, Properties = { MaxValue = 255 } };
            this.dca6a7 = new SpinEdit { Name = "dca6a7", Width = 60, Properties = { MaxValue = 255 } };
            this.dca8a9 = new SpinEdit { Name = "dca8a9", Width = 60, Properties = { MaxValue = 255 } };
            this.dcaaab = new SpinEdit { Name = "dcaaab", Width = 60, Properties = { MaxValue = 255 } };
            this.dcacad = new SpinEdit { Name = "dcacad", Width = 60, Properties = { MaxValue = 255 } };
            this.dcaeaf = new SpinEdit { Name = "dcaeaf", Width = 60, Properties = { MaxValue = 255 } };
            this.dcADE7953 = new SpinEdit { Name = "dcADE7953", Width = 60, Properties = { MaxValue = 255 } };
            this.b_DCReadMemSize = new SimpleButton { Name = "b_DCReadMemSize", Text = "Прочитать из устройства" };
            GroupControl gr_dcMem = new GroupControl { Text = "Память" };
            Place(gr_dcMem, "FRAM", this.dcFRAM, "Банки A0A1, A2A3, КБ", new Control[] { this.dca0a1, this.dca2a3 }, "Банки A4A5, A6A7, КБ", new Control[] { this.dca4a5, this.dca6a7 },
                "Банки A8A9, AAAB, КБ", new Control[] { this.dca8a9, this.dcaaab }, "Банки ACAD, AEAF, КБ", new Control[] { this.dcacad, this.dcaeaf },
                "ADE7953", this.dcADE7953, this.b_DCReadMemSize);
            this.dc_PLZ = new CheckEdit { Name = "dc_PLZ", Text = "Переход на летнее/зимнее время" };
            this.dcPlv_h = new SpinEdit { Name = "dcPlv_h", Width = 50, Properties = { MaxValue = 23 }, Enabled = false };
            this.dcPzv_h = new SpinEdit { Name = "dcPzv_h", Width = 50, Properties = { MaxValue = 23 }, Enabled = false };
            this.dcbe_Leto = new ButtonEdit { Name = "dcbe_Leto", Width = 170, ReadOnly = true, Enabled = false };
            this.dcbe_Zima = new ButtonEdit { Name = "dcbe_Zima", Width = 170, ReadOnly = true, Enabled = false };
            GroupControl gr_dcDST = new GroupControl { Text = "Сезонное время" };
            Place(gr_dcDST, this.dc_PLZ, "На летнее: час, дата", new Control[] { this.dcPlv_h, this.dcbe_Leto }, "На зимнее: час, дата", new Control[] { this.dcPzv_h, this.dcbe_Zima });
            this.dc_RecCount = new SpinEdit { Name = "dc_RecCount", Width = 80, Properties = { MaxValue = 65535 } };
            this.dcAMax = new SpinEdit { Name = "dcAMax", Width = 80, Properties = { MaxValue = 65535 } };
            this.dc_PointName = new TextEdit { Name = "dc_PointName", Width = 300, MaxLength = 407 };
            GroupControl gr_dcOther = new GroupControl { Text = "Прочее" };
            Place(gr_dcOther, "Записей журнала", this.dc_RecCount, "Максимальный ток", this.dcAMax, "Наименование точки учета", this.dc_PointName);
            this.Page_DCSet = new XtraTabPage { Name = "Page_DCSet", Text = "Настройки" };
            this.Page_DCSet.Controls.Add(Flow(gr_dcNetAdr, gr_dcUART, gr_dcMem, gr_dcDST, gr_dcOther));
            this.dcPass1 = new TextEdit { Name = "dcPass1", Width = 100 };
            this.dcPass2 = new TextEdit { Name = "dcPass2", Width = 100 };
            this.Page_DCSecur = new XtraTabPage { Name = "Page_DCSecur", Text = "Пароли" };
            Place(this.Page_DCSecur, "Пароль администратора", this.dcPass1, "Пароль пользователя", this.dcPass2);
            this.r_DCC_Chanel = new RadioGroup { Name = "r_DCC_Chanel", Size = new Size(200, 24),
                Properties = { Items = { new RadioGroupItem(0, "Канал 1"), new RadioGroupItem(1, "Канал 2") } }, SelectedIndex = 0 };
            this.r_DCC_TypeRead = new RadioGroup { Name = "r_DCC_TypeRead", Size = new Size(300, 24),
                Properties = { Items = { new RadioGroupItem(0, "Значения"), new RadioGroupItem(1, "Сырые"), new RadioGroupItem(2, "ПКЭ") } }, SelectedIndex = 0 };
            this.b_DCC_Read_CurVal = new SimpleButton { Name = "b_DCC_Read_CurVal", Text = "Прочитать" };
            PanelControl p_DCCCurVal = new PanelControl { Dock = DockStyle.Top };
            Place(p_DCCCurVal, "Канал", this.r_DCC_Chanel, "Данные", this.r_DCC_TypeRead, this.b_DCC_Read_CurVal);
            GridControl grid_DCCCurVal = new GridControl { Dock = DockStyle.Fill, DataMember = "CurVal", DataSource = this.Data };
            XtraTabPage page_DCCCurVal = new XtraTabPage { Text = "Текущие значения" };
            page_DCCCurVal.Controls.AddRange(new Control[] { grid_DCCCurVal, p_DCCCurVal });
            this.n_ReadRecCount = new NumericUpDown { Name = "n_ReadRecCount", Width = 80, Minimum = 1, Maximum = 32767, Value = 10 };
            this.ch_DefInd = new CheckEdit { Name = "ch_DefInd", Text = "С текущего индекса" };
            this.n_BeginInd = new NumericUpDown { Name = "n_BeginInd", Width = 80, Maximum = 65535 };
            this.ch_VN = new CheckEdit { Name = "ch_VN", Text = "Читать вперед" };
            this.t_IndAll = new TextEdit { Name = "t_IndAll", Width = 80, ReadOnly = true };
            this.b_DCCReadJur = new SimpleButton { Name = "b_DCCReadJur", Text = "Прочитать журнал" };
            this.G_DCCJur = new DataGridView { Name = "G_DCCJur", Size = new Size(620, 300), AllowUserToAddRows = false, ReadOnly = true,
                SelectionMode = DataGridViewSelectionMode.FullRowSelect };
            foreach (string h in new[] { "Индекс", "Дата", "Значение", "Статус", "Событие", "Байт" }) this.G_DCCJur.Columns.Add(h, h);
            this.chl_DCCStatus = new CheckedListBox { Name = "chl_DCCStatus", Size = new Size(150, 300) };
            for (int i = 0; i < 32; i++) this.chl_DCCStatus.Items.Add("Бит " + i);
            this.t_DCCCodeEvent = new TextEdit { Name = "t_DCCCodeEvent", Width = 620, ReadOnly = true };
            XtraTabPage page_DCCJur = new XtraTabPage { Text = "Журнал", AutoScroll = true };
            Place(page_DCCJur, "Читать записей", this.n_ReadRecCount, new Control[] { this.ch_DefInd, this.n_BeginInd, this.ch_VN },
                "Записей в журнале", new Control[] { this.t_IndAll, this.b_DCCReadJur }, new Control[] { this.G_DCCJur, this.chl_DCCStatus }, this.t_DCCCodeEvent);
            this.r_DCCCalibrChanel = new RadioGroup { Name = "r_DCCCalibrChanel", Size = new Size(200, 24),
                Properties = { Items = { new RadioGroupItem(0, "Канал 1"), new RadioGroupItem(1, "Канал 2") } }, SelectedIndex = 0 };
            this.DCC_Calibr1 = new SpinEdit { Name = "DCC_Calibr1", Width = 100 };
            this.DCC_Calibr2 = new SpinEdit { Name = "DCC_Calibr2", Width = 100 };
            this.DCC_Calibr3 = new SpinEdit { Name = "DCC_Calibr3", Width = 100 };
            this.DCC_Calibr4 = new SpinEdit { Name = "DCC_Calibr4", Width = 100 };
            this.DCC_Calibr5 = new SpinEdit { Name = "DCC_Calibr5", Width = 100 };
            this.DCC_Calibr6 = new SpinEdit { Name = "DCC_Calibr6", Width = 100 };
            this.DCC_Calibr7 = new SpinEdit { Name = "DCC_Calibr7", Width = 100 };
            this.b_DCCReadCalibr = new SimpleButton { Name = "b_DCCReadCalibr", Text = "Прочитать" };
            this.b_DCCWriteCalibr = new SimpleButton { Name = "b_DCCWriteCalibr", Text = "Калибровать..." };
            XtraTabPage page_DCCCalibr = new XtraTabPage { Text = "Калибровка", AutoScroll = true };
            Place(page_DCCCalibr, "Канал", this.r_DCCCalibrChanel, "Константа 1", this.DCC_Calibr1, "Константа 2", this.DCC_Calibr2, "Константа 3", this.DCC_Calibr3,
                "Константа 4", this.DCC_Calibr4, "Константа 5", this.DCC_Calibr5, "Константа 6", this.DCC_Calibr6, "Константа 7", this.DCC_Calibr7,
                new Control[] { this.b_DCCReadCalibr, this.b_DCCWriteCalibr });
            this.Tab_DC = new XtraTabControl { Name = "Tab_DC", Dock = DockStyle.Fill };
            this.Tab_DC.TabPages.AddRange(new XtraTabPage[] { this.Page_DCSet, this.Page_DCSecur, page_DCCCurVal, page_DCCJur, page_DCCCalibr });
            this.Page_DCC = new XtraTabPage { Name = "Page_DCC", Text = "ССЧ" };
            this.Page_DCC.Controls.AddRange(new Control[] { this.Tab_DC, p_DCCTop });
            #endregion

            #region Страница "Обновление ПО"
            this.tbFileFW = new TextBox { Name = "tbFileFW", Width = 350 };
            this.bOpenFW = new Button { Name = "bOpenFW", Text = "...", Width = 30 };
            this.tbFileSize = new TextBox { Name = "tbFileSize", ReadOnly = true };
            this.tbVersion = new TextBox { Name = "tbVersion", ReadOnly = true };
            this.tbBlockSize = new TextBox { Name = "tbBlockSize", ReadOnly = true };
            this.tbBlocksCount = new TextBox { Name = "tbBlocksCount", ReadOnly = true };
            this.b_CurVersPO = new SimpleButton { Name = "b_CurVersPO", Text = "Прочитать" };
            this.tbCurVersion = new TextBox { Name = "tbCurVersion", ReadOnly = true };
            this.ch_SpeedPlus = new CheckEdit { Name = "ch_SpeedPlus", Text = "Повысить скорость до 57600" };
            this.lnumIndFW = new Label { Name = "lnumIndFW", Text = "Продолжить с блока", AutoSize = true, Visible = false };
            this.numIndFW = new NumericUpDown { Name = "numIndFW", Width = 80, Maximum = 65535, Visible = false };
            this.bStartFirmware = new Button { Name = "bStartFirmware", Text = "Начать обновление", Enabled = false };
            this.b_EndLoader = new SimpleButton { Name = "b_EndLoader", Text = "Выйти из загрузчика" };
            this.b_CheckReserv = new SimpleButton { Name = "b_CheckReserv", Text = "Проверить поддержку резервной конфигурации" };
            this.progressFW = new ProgressBar { Name = "progressFW", Width = 500 };
            this.listResult = new ListBox { Name = "listResult", Size = new Size(500, 200) };
            GroupControl gr_Firmware = new GroupControl { Text = "Обновление внутреннего ПО" };
            Place(gr_Firmware, "Файл ПО", new Control[] { this.tbFileFW, this.bOpenFW }, "Размер файла", this.tbFileSize, "Версия в файле", this.tbVersion,
                "Размер блока", this.tbBlockSize, "Количество блоков", this.tbBlocksCount, "Текущая версия", new Control[] { this.tbCurVersion, this.b_CurVersPO },
                this.ch_SpeedPlus, new Control[] { this.lnumIndFW, this.numIndFW }, new Control[] { this.bStartFirmware, this.b_EndLoader },
                this.b_CheckReserv, this.progressFW, this.listResult);
            this.Page_UpdatePO = new XtraTabPage { Name = "Page_UpdatePO", Text = "Обновление ПО" };
            this.Page_UpdatePO.Controls.Add(Flow(gr_Firmware));
            #endregion

            // Порядок страниц: первая (Page_Data) и последняя (Page_UpdatePO) остаются видимыми для ССЧ (SetAccess2Control).
            this.tc_Main = new XtraTabControl { Name = "tc_Main", Dock = DockStyle.Fill };
            this.tc_Main.TabPages.AddRange(new XtraTabPage[] { this.Page_Data, page_Params, page_Tariff, page_DOUT, page_PKE, this.Page_Indikator,
                page_Archives, this.Page_Distributions, this.Page_DLMS, this.Page_Security, this.Page_Memory, this.Page_CurrentValues, this.Page_BDReader,
                page_Control, this.Page_Calibr, this.Page_ReadMemory, this.Page_DCC, this.Page_UpdatePO });

            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.Size = new Size(1190, 860);
            this.Controls.AddRange(new Control[] { this.tc_Main, this.panelControl1, this.StatusList, menu, this.statusStrip1 });
            this.MainMenuStrip = menu;
            this.Name = "FMain";
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "Конфигуратор электросчетчика";

            #region Обработчики событий
            this.Load += new EventHandler(this.FMain_Load);
            this.FormClosing += new FormClosingEventHandler(this.FMain_FormClosing);
            this.FormClosed += new FormClosedEventHandler(this.FMain_FormClosed);
            // меню
            this.mm_ReadFromFile.Click += new EventHandler(this.mm_ReadFromFile_Click);
            this.mm_WriteToFile.Click += new EventHandler(this.mm_WriteToFile_Click);
            this.m_SaveTemplate.Click += new EventHandler(this.b_Save_Template_Click);
            this.m_SaveDS.Click += new EventHandler(this.m_SaveDS_Click);
            this.mm_ReadFromDevice.Click += new EventHandler(this.b_ReadFromDevice_Click);
            this.mm_WriteToDevice.Click += new EventHandler(this.b_Write2Device_Click);
            this.mm_ProParams.Click += new EventHandler(this.mm_ProParams_Click);
            this.m_ChangeNetAdr.Click += new EventHandler(this.m_ChangeNetAdr_Click);
            this.m_DoubleAdress.Click += new EventHandler(this.m_DoubleAdress_Click);
            this.m_ClonMapToReserv.Click += new EventHandler(this.m_ClonMapToReserv_Click);
            this.m_WriteMapToReserv.Click += new EventHandler(this.m_WriteMapToReserv_Click);
            this.m_CheckReserv.Click += new EventHandler(this.m_CheckReserv_Click);
            this.m_CompareMapWorkReserv.Click += new EventHandler(this.m_CompareMapWorkReserv_Click);
            this.m_RecoveryFromRezerv.Click += new EventHandler(this.m_RecoveryFromRezerv_Click);
            this.m_StatusMap.Click += new EventHandler(this.m_StatusMap_Click);
            this.m_CleanReserv.Click += new EventHandler(this.m_CleanReserv_Click);
            this.m_Bin2MB.Click += new EventHandler(this.m_Bin2MB_Click);
            this.m_PowerRW.Click += new EventHandler(this.m_PowerRW_Click);
            this.m_TestDevice.Click += new EventHandler(this.m_TestDevice_Click);
            this.m_UpdatePO.Click += new EventHandler(this.m_UpdatePO_Click);
            this.m_DevTypeShow.Click += new EventHandler(this.m_DevTypeShow_Click);
            this.testToolStripMenuItem.Click += new EventHandler(this.testToolStripMenuItem_Click);
            this.m_ClearLog.Click += new EventHandler(this.m_ClearLog_Click);
            this.m_Log2Buf.Click += new EventHandler(this.m_Log2Buf_Click);
            this.m_Copy2Clip.Click += new EventHandler(this.m_Copy2Clip_Click);
            this.menu_SelectAll.Click += new EventHandler(this.menu_SelectAll_Click);
            this.menu_InvertSelect.Click += new EventHandler(this.menu_InvertSelect_Click);
            this.m_bodyfile2clipboard.Click += new EventHandler(this.m_bodyfile2clipboard_Click);
            this.m_DefVal.Click += new EventHandler(this.m_DefVal_Click);
            // связь и доступ
            this.b_RefreshCOMs.Click += new EventHandler(this.b_RefreshCOMs_Click);
            this.MaxBufferSize.SelectedIndexChanged += new EventHandler(this.MaxBufferSize_SelectedIndexChanged);
            this.c_Protocol.SelectedIndexChanged += new EventHandler(this.c_Protocol_SelectedIndexChanged);
            this.TAcc.SelectedIndexChanged += new EventHandler(this.TAcc_SelectedIndexChanged);
            this.PassView.CheckedChanged += new EventHandler(this.PassView_CheckedChanged);
            this.ch_AlwaysFF.CheckedChanged += new EventHandler(this.ch_AlwaysFF_CheckedChanged);
            this.ch_Crypto.CheckedChanged += new EventHandler(this.ch_Crypto_CheckedChanged);
            this.c_TypeDev.SelectedIndexChanged += new EventHandler(this.c_TypeDev_SelectedIndexChanged);
            this.b_Connect.Click += new EventHandler(this.b_Connect_Click);
            this.b_ReadFromDevice.Click += new EventHandler(this.b_ReadFromDevice_Click);
            this.b_Write2Device.Click += new EventHandler(this.b_Write2Device_Click);
            this.tc_Main.SelectedPageChanged += new TabPageChangedEventHandler(this.tc_Main_SelectedPageChanged);
            this.tc_Main.Click += new EventHandler(this.tc_Main_Click);
            // данные прибора
            this.b_ReadDeviceInfo.Click += new EventHandler(this.b_ReadDeviceInfo_Click);
            this.d_Time.ButtonClick += new ButtonPressedEventHandler(this.d_Time_ButtonClick);
            this.ch_SysDT.CheckedChanged += new EventHandler(this.ch_SysDT_CheckedChanged);
            this.b_SetDateTime.Click += new EventHandler(this.b_SetDateTime_Click);
            this.VarIsp.SelectedIndexChanged += new EventHandler(this.VarIsp_SelectedIndexChanged);
            this.b_ReadVarIsp.Click += new EventHandler(this.b_ReadVarIsp_Click);
            this.b_WriteVarIsp.Click += new EventHandler(this.b_WriteVarIsp_Click);
            this.b_Restar.Click += new EventHandler(this.b_Restar_Click);
            this.b_ReReadConfig.Click += new EventHandler(this.b_ReReadConfig_Click);
            // параметры счетчика
            this.b_WriteUART1.Click += new EventHandler(this.b_WriteUART1_Click);
            this.b_WriteUART2.Click += new EventHandler(this.b_WriteUART2_Click);
            this.b_WriteUART3.Click += new EventHandler(this.b_WriteUART3_Click);
            this.cb_PLZ.CheckedChanged += new EventHandler(this.cb_PLZ_CheckedChanged);
            this.be_Leto.ButtonClick += new ButtonPressedEventHandler(this.be_Leto_ButtonClick);
            this.be_Zima.ButtonClick += new ButtonPressedEventHandler(this.be_Leto_ButtonClick);
            this.Lim_Energi.ValueChanged += new EventHandler(this.Lim_Energi_ValueChanged);
            this.Lim_Power.ValueChanged += new EventHandler(this.Lim_Power_ValueChanged);
            this.isDLMS.CheckedChanged += new EventHandler(this.isDLMS_CheckedChanged);
            // тарификация
            this.tarif_Count.EditValueChanged += new EventHandler(this.tarif_Count_EditValueChanged);
            this.b_Tarif.Click += new EventHandler(this.b_Tarif_Click);
            this.b_Save_Template.Click += new EventHandler(this.b_Save_Template_Click);
            this.b_Load_Template.Click += new EventHandler(this.b_Load_Template_Click);
            foreach (SpinEdit md in new[] { this.md1, this.md2, this.md3, this.md4, this.md5, this.md6, this.md7, this.md8 })
                md.Leave += new EventHandler(this.md1_Leave);
            this.gb_DayArray.Leave += new EventHandler(this.gb_DayArray_Leave);
            this.b_ListChang.Click += new EventHandler(this.b_ListChang_Click);
            // дискретный выход
            this.rg_79_0.SelectedIndexChanged += new EventHandler(this.rg_79_0_SelectedIndexChanged);
            this.ch_79_5.CheckedChanged += new EventHandler(this.ch_79_5_CheckedChanged);
            this.ch_79_6.CheckedChanged += new EventHandler(this.ch_79_5_CheckedChanged);
            this.ch_79_7.CheckedChanged += new EventHandler(this.ch_79_5_CheckedChanged);
            this.Count_switch.EditValueChanged += new EventHandler(this.Count_switch_EditValueChanged);
            this.c_Type_Schedule.SelectedIndexChanged += new EventHandler(this.c_Type_Schedule_SelectedIndexChanged);
            this.b_ChangeDOUT.Click += new EventHandler(this.b_ChangeDOUT_Click);
            this.c_month.SelectedIndexChanged += new EventHandler(this.c_month_SelectedIndexChanged);
            foreach (SimpleButton day in new[] { this.b_Day1, this.b_Day2, this.b_Day3, this.b_Day4, this.b_Day5, this.b_Day6, this.b_Day7, this.b_Day8,
                this.b_Day9, this.b_Day10, this.b_Day11, this.b_Day12, this.b_Day13, this.b_Day14, this.b_Day15, this.b_Day16, this.b_Day17, this.b_Day18,
                this.b_Day19, this.b_Day20, this.b_Day21, this.b_Day22, this.b_Day23, this.b_Day24, this.b_Day25, this.b_Day26, this.b_Day27, this.b_Day28,
                this.b_Day29, this.b_Day30, this.b_Day31 })
                day.Click += new EventHandler(this.b_Day1_Click);
            this.V_DOUT.ValidatingEditor += new BaseContainerValidateEditorEventHandler(this.V_DOUT_ValidatingEditor);
            this.b_AddRecShedulDay.Click += new EventHandler(this.b_AddRecShedulDay_Click);
            this.b_Copy.Click += new EventHandler(this.b_Copy_Click);
            this.b_Load_CSV.Click += new EventHandler(this.b_Load_CSV_Click);
            this.b_SaveSchedule.Click += new EventHandler(this.b_SaveSchedule_Click);
            this.b_LoadScheduleFromDevice.Click += new EventHandler(this.b_LoadScheduleFromDevice_Click);
            this.b_SaveSchedule2Device.Click += new EventHandler(this.b_SaveSchedule2Device_Click);
            // индикатор
            this.b_SelAll.Click += new EventHandler(this.b_SelAll_Click);
            this.b_Invert.Click += new EventHandler(this.b_Invert_Click);
            this.ch_NeedBDOnIndikator.CheckedChanged += new EventHandler(this.ch_NeedBDOnIndikator_CheckedChanged);
            this.cb_BD_On_Indikator.SelectedIndexChanged += new EventHandler(this.cb_BD_On_Indikator_SelectedIndexChanged);
            // архивы
            this.rb_TypeJurnals.SelectedIndexChanged += new EventHandler(this.rb_TypeJurnals_SelectedIndexChanged);
            this.Tab_Arc.SelectedPageChanged += new TabPageChangedEventHandler(this.Tab_Arc_SelectedPageChanged);
            this.panel_BD.Leave += new EventHandler(this.panel_BD_Leave);
            this.C_BD.EditValueChanged += new EventHandler(this.C_BD_EditValueChanged);
            this.b_BD_Add.Click += new EventHandler(this.b_BD_Add_Click);
            this.b_BD_Del.Click += new EventHandler(this.b_BD_Del_Click);
            this.c_BD_Selector.SelectedIndexChanged += new EventHandler(this.c_BD_Selector_SelectedIndexChanged);
            this.c_BD_Selector.Enter += new EventHandler(this.c_BD_Selector_Enter);
            this.c_BDType.SelectedIndexChanged += new EventHandler(this.c_BDType_SelectedIndexChanged);
            this.c_TypeReriod.SelectedIndexChanged += new EventHandler(this.c_TypeReriod_SelectedIndexChanged);
            this.se_CountRecAll.EditValueChanged += new EventHandler(this.se_CountRecAll_EditValueChanged);
            this.se_CountRecBP.EditValueChanged += new EventHandler(this.se_CountRecAll_EditValueChanged);
            this.c_LenHead.SelectedIndexChanged += new EventHandler(this.c_LenHead_SelectedIndexChanged);
            this.ch_GenRecordsInOutPower.CheckedChanged += new EventHandler(this.ch_GenRecordsInOutPower_CheckedChanged);
            this.chbl_AlgoritmRecoredCreate.Leave += new EventHandler(this.chbl_AlgoritmRecoredCreate_Leave);
            this.chbl_AlgoritmRecoredCreate.Closed += new ClosedEventHandler(this.chbl_AlgoritmRecoredCreate_Closed);
            this.CL_BDParams.ItemCheck += new DevExpress.XtraEditors.Controls.ItemCheckEventHandler(this.CL_BDParams_ItemCheck);
            this.CL_BDParams.ItemChecking += new ItemCheckingEventHandler(this.CL_BDParams_ItemChecking);
            this.groupControl16.Leave += new EventHandler(this.groupControl16_Leave);
            this.C_Jurnal.EditValueChanged += new EventHandler(this.C_Jurnal_EditValueChanged);
            this.b_Jur_Add.Click += new EventHandler(this.b_Jur_Add_Click);
            this.b_Jur_Del.Click += new EventHandler(this.b_Jur_Del_Click);
            this.c_Jur_Selector.SelectedIndexChanged += new EventHandler(this.c_Jur_Selector_SelectedIndexChanged);
            this.c_Jur_Selector.Enter += new EventHandler(this.c_Jur_Selector_Enter);
            this.se_RecCount_Jur.EditValueChanged += new EventHandler(this.se_RecCount_Jur_EditValueChanged);
            this.groupControl39.Leave += new EventHandler(this.groupControl39_Leave);
            this.C_Jurnal2.EditValueChanged += new EventHandler(this.C_Jurnal2_EditValueChanged);
            this.b_Jur2_Add.Click += new EventHandler(this.b_Jur2_Add_Click);
            this.b_Jur2_Del.Click += new EventHandler(this.b_Jur2_Del_Click);
            this.c_Jur2_Selector.SelectedIndexChanged += new EventHandler(this.c_Jur2_Selector_SelectedIndexChanged);
            this.c_Jur2_Selector.Enter += new EventHandler(this.c_Jur2_Selector_Enter);
            this.se_RecCount_Jur2.EditValueChanged += new EventHandler(this.se_RecCount_Jur2_EditValueChanged);
            this.se_LenRec_Jur2.EditValueChanged += new EventHandler(this.se_RecCount_Jur2_EditValueChanged);
            // рассылка
            this.ch_EnableDistrib.CheckedChanged += new EventHandler(this.ch_EnableDistrib_CheckedChanged);
            this.ch_EnableIniCom.CheckedChanged += new EventHandler(this.ch_EnableIniCom_CheckedChanged);
            this.F0_1.SelectedIndexChanged += new EventHandler(this.F0_1_SelectedIndexChanged);
            this.EndTypeCombo.SelectedIndexChanged += new EventHandler(this.F0_1_SelectedIndexChanged);
            this.FR_Tree.AfterSelect += new TreeViewEventHandler(this.FR_Tree_AfterSelect);
            this.b_FUp.Click += new EventHandler(this.b_FUp_Click);
            this.b_FDown.Click += new EventHandler(this.b_FDown_Click);
            this.b_Ref.Click += new EventHandler(this.b_Ref_Click);
            this.b_AddFrame.Click += new EventHandler(this.b_AddFrame_Click);
            this.b_DelFrame.Click += new EventHandler(this.b_DelFrame_Click);
            this.b_SaveFrame.Click += new EventHandler(this.b_SaveFrame_Click);
            // любая правка фрейма показывает кнопку "Сохранить фрейм"
            foreach (NumericUpDown n in new[] { this.Fr_PowerKey1, this.Fr_PowerKey2, this.Fr_TimeOut, this.Fr_Pause, this.TryCountBox, this.Fr_EndLimContent, this.Fr_NFrame })
                n.ValueChanged += new EventHandler(this.Fr_TimeOut_ValueChanged);
            foreach (CheckBox c in new[] { this.Fr_EndLim, this.Fr_LastFrameVar, this.Fr_SendOnWrite, this.Fr_SendFirstCicle, this.Fr_SendLastCicle })
                c.CheckedChanged += new EventHandler(this.Fr_TimeOut_ValueChanged);
            this.Fr_ControlMBI.SelectedIndexChanged += new EventHandler(this.Fr_TimeOut_ValueChanged);
            this.Fr_Status1.TextChanged += new EventHandler(this.Fr_TimeOut_ValueChanged);
            this.Fr_Status2.TextChanged += new EventHandler(this.Fr_TimeOut_ValueChanged);
            this.TxTextBox.TextChanged += new EventHandler(this.Fr_TimeOut_ValueChanged);
            this.RxTextBox.TextChanged += new EventHandler(this.Fr_TimeOut_ValueChanged);
            this.rg_ASCII_Hex.SelectedIndexChanged += new EventHandler(this.rg_ASCII_Hex_SelectedIndexChanged);
            this.b_SaveDistr.Click += new EventHandler(this.b_SaveDistr_Click);
            this.b_LoadDistr.Click += new EventHandler(this.b_LoadDistr_Click);
            this.b_ImportShablon.Click += new EventHandler(this.b_ImportShablon_Click);
            this.Simcom800.CheckedChanged += new EventHandler(this.Simcom800_CheckedChanged);
            this.s800_GenFrames.Click += new EventHandler(this.s800_GenFrames_Click);
            // DLMS
            this.dlms_address.EditValueChanged += new EventHandler(this.dlms_address_EditValueChanged);
            this.dlms_hex2ascii.SelectedIndexChanged += new EventHandler(this.dlms_hex2ascii_SelectedIndexChanged);
            this.dlms_IsPass.CheckedChanged += new EventHandler(this.dlms_IsPass_CheckedChanged);
            this.s_RelayMode.EditValueChanged += new EventHandler(this.s_RelayMode_EditValueChanged);
            this.s_RelayConState.EditValueChanged += new EventHandler(this.s_RelayConState_EditValueChanged);
            this.b_CopyFromEEToDLMS_Act.Click += new EventHandler(this.b_CopyFromEEToDLMS_Act_Click);
            this.b_ActExp.Click += new EventHandler(this.b_ActExp_Click);
            this.bActImp.Click += new EventHandler(this.bActImp_Click);
            this.g_ActDayId.SelectionChanged += new EventHandler(this.g_ActDayId_SelectionChanged);
            this.b_CopyFromEEToDLMS_Pass.Click += new EventHandler(this.b_CopyFromEEToDLMS_Pass_Click);
            this.b_PasExp.Click += new EventHandler(this.b_PasExp_Click);
            this.bPasImp.Click += new EventHandler(this.bPasImp_Click);
            this.g_PassDayId.SelectionChanged += new EventHandler(this.g_PassDayId_SelectionChanged);
            this.b_CopyFromEEToDLMS_SDays.Click += new EventHandler(this.b_CopyFromEEToDLMS_SDays_Click);
            this.b_SDaysExp.Click += new EventHandler(this.b_SDaysExp_Click);
            this.b_SDaysImp.Click += new EventHandler(this.b_SDaysImp_Click);
            this.cb_FileName.SelectedIndexChanged += new EventHandler(this.cb_FileName_SelectedIndexChanged);
            // защита
            this.Pass1.KeyPress += new KeyPressEventHandler(this.Pass1_KeyPress);
            this.Pass2.KeyPress += new KeyPressEventHandler(this.Pass1_KeyPress);
            this.Pass1.Validating += new System.ComponentModel.CancelEventHandler(this.Pass1_Validating);
            this.Pass2.Validating += new System.ComponentModel.CancelEventHandler(this.Pass1_Validating);
            this.b_ReadStamps.Click += new EventHandler(this.b_ReadStamps_Click);
            this.St0_ini.CheckedChanged += new EventHandler(this.St0_ini_CheckedChanged);
            this.St1_ini.CheckedChanged += new EventHandler(this.St0_ini_CheckedChanged);
            this.b_WriteStamps.Click += new EventHandler(this.b_WriteStamps_Click);
            // память
            this.Page_Memory.Leave += new EventHandler(this.Page_Memory_Leave);
            foreach (SpinEdit bank in new[] { this.a0a1, this.a2a3, this.a4a5, this.a6a7, this.a8a9, this.aaab, this.acad, this.aeaf })
                bank.ValueChanged += new EventHandler(this.a0a1_ValueChanged);
            this.b_ReadMemSize.Click += new EventHandler(this.b_ReadMemSize_Click);
            this.r_BDLocation.SelectedIndexChanged += new EventHandler(this.r_BDLocation_SelectedIndexChanged);
            this.b_ReCalc.Click += new EventHandler(this.b_ReCalc_Click);
            this.b_MemRefredh.Click += new EventHandler(this.b_MemRefredh_Click);
            this.View_Obj.RowStyle += new RowStyleEventHandler(this.View_Obj_RowStyle);
            this.View_Obj.CustomColumnDisplayText += new DevExpress.XtraGrid.Views.Base.CustomColumnDisplayTextEventHandler(this.View_Obj_CustomColumnDisplayText);
            this.View_Obj.RowCellClick += new RowCellClickEventHandler(this.View_Obj_RowCellClick);
            // текущие значения
            this.Page_CurrentValues.Leave += new EventHandler(this.Page_CurrentValues_Leave);
            this.b_ReadCurVal.Click += new EventHandler(this.b_ReadCurVal_Click);
            this.b_ReadFix.Click += new EventHandler(this.b_ReadCurVal_Click);
            this.b_FixCurVal.Click += new EventHandler(this.b_FixCurVal_Click);
            this.ch_Period.CheckedChanged += new EventHandler(this.ch_Period_CheckedChanged);
            this.tc_CV.SelectedPageChanged += new TabPageChangedEventHandler(this.tc_CV_SelectedPageChanged);
            this.tc_CV.TabIndexChanged += new EventHandler(this.tc_CV_TabIndexChanged);
            this.b_SelAllCV.Click += new EventHandler(this.b_SelAllCV_Click);
            this.b_InvertCV.Click += new EventHandler(this.b_InvertCV_Click);
            this.b_ReadRaw.Click += new EventHandler(this.b_ReadRaw_Click);
            this.b_ReadModBus.Click += new EventHandler(this.b_ReadModBus_Click);
            this.V_CurVal.RowCellClick += new RowCellClickEventHandler(this.V_CurVal_RowCellClick);
            // чтение архивов
            this.Page_BDReader.VisibleChanged += new EventHandler(this.Page_BDReader_VisibleChanged);
            this.rg_ReadSelector.SelectedIndexChanged += new EventHandler(this.rg_ReadSelector_SelectedIndexChanged);
            this.list_objects.SelectedIndexChanged += new EventHandler(this.list_objects_SelectedIndexChanged);
            this.ch_DefIndex.CheckedChanged += new EventHandler(this.ch_DefIndex_CheckedChanged);
            this.b_ReadBD.Click += new EventHandler(this.b_ReadBD_Click);
            this.b_ClearBD.Click += new EventHandler(this.b_ClearBD_Click);
            this.b_FindRec.Click += new EventHandler(this.b_FindRec_Click);
            this.b_2First.Click += new EventHandler(this.b_2First_Click);
            this.b_2Last.Click += new EventHandler(this.b_2Last_Click);
            this.IndRec_Navigator.EditValueChanged += new EventHandler(this.Ind_Nav_EditValueChanged);
            this.V_BDView.RowCellClick += new RowCellClickEventHandler(this.V_BDView_RowCellClick);
            // управление
            this.b_ReadASUNOSate.Click += new EventHandler(this.b_ReadAUNOSate_Click);
            this.b_WriteAUNOSate.Click += new EventHandler(this.b_WriteAUNOSate_Click);
            this.r_RegASUNO.SelectedIndexChanged += new EventHandler(this.r_RegASUNO_SelectedIndexChanged);
            this.b_ReadLinesIOState.Click += new EventHandler(this.b_ReadLinesIOState_Click);
            this.rg_LineIO_InOut.SelectedIndexChanged += new EventHandler(this.rg_LineIO_InOut_SelectedIndexChanged);
            this.ch_LIO4.CheckedChanged += new EventHandler(this.ch_LIO4_CheckedChanged);
            this.b_Change_IO1.Click += new EventHandler(this.b_Change_IO1_Click);
            this.b_Change_IO4.Click += new EventHandler(this.b_Change_IO4_Click);
            this.ch_LIO2.CheckedChanged += new EventHandler(this.ch_LIO2_CheckedChanged);
            this.b_Change_IO2.Click += new EventHandler(this.b_Change_IO2_Click);
            this.ch_LIO3.CheckedChanged += new EventHandler(this.ch_LIO3_CheckedChanged);
            this.b_Change_IO3.Click += new EventHandler(this.b_Change_IO3_Click);
            this.b_ReleOn.Click += new EventHandler(this.b_ReleOn_Click);
            this.b_ReleOff.Click += new EventHandler(this.b_ReleOff_Click);
            this.ch_LOut.CheckedChanged += new EventHandler(this.ch_LOut_CheckedChanged);
            this.b_Change_LOut.Click += new EventHandler(this.b_Change_LOut_Click);
            // калибровка
            this.b_HEX_A.Click += new EventHandler(this.b_HEX_A_Click);
            this.b_ReadA.Click += new EventHandler(this.b_ReadA_Click);
            this.b_HEX_B.Click += new EventHandler(this.b_HEX_B_Click);
            this.b_ReadB.Click += new EventHandler(this.b_ReadB_Click);
            this.b_HEX_RTC.Click += new EventHandler(this.b_HEX_RTC_Click);
            this.b_ReadRTC.Click += new EventHandler(this.b_ReadRTC_Click);
            this.b_WriteRTC.Click += new EventHandler(this.b_WriteRTC_Click);
            this.b_ReadFlagsCalibr.Click += new EventHandler(this.b_ReadFlagsCalibr_Click);
            this.b_WriteFlagsCalibr.Click += new EventHandler(this.b_WriteFlagsCalibr_Click);
            this.b_ReadPro.Click += new EventHandler(this.b_ReadPro_Click);
            this.b_WritePro.Click += new EventHandler(this.b_WritePro_Click);
            this.b_SaveCalibr.Click += new EventHandler(this.b_SaveCalibr_Click);
            this.b_LoadCalibr.Click += new EventHandler(this.b_LoadCalibr_Click);
            this.b_CalibrOff.Click += new EventHandler(this.b_CalibrOff_Click);
            // дамп памяти
            this.t_FileName.ButtonClick += new ButtonPressedEventHandler(this.t_FileName_ButtonClick);
            this.b_ReadSaveMem.Click += new EventHandler(this.b_ReadSaveMem_Click);
            // ССЧ
            this.r_ProtocolRead.SelectedIndexChanged += new EventHandler(this.r_ProtocolRead_SelectedIndexChanged);
            this.b_Bin2_2_MB.Click += new EventHandler(this.b_Bin2_2_MB_Click);
            this.b_MB_2_Bin2.Click += new EventHandler(this.b_MB_2_Bin2_Click);
            this.Tab_DC.SelectedPageChanged += new TabPageChangedEventHandler(this.Tab_DC_SelectedPageChanged);
            this.b_DCReadMemSize.Click += new EventHandler(this.b_DCReadMemSize_Click);
            this.dc_PLZ.CheckedChanged += new EventHandler(this.dc_PLZ_CheckedChanged);
            this.dcbe_Leto.ButtonClick += new ButtonPressedEventHandler(this.be_Leto_ButtonClick);
            this.dcbe_Zima.ButtonClick += new ButtonPressedEventHandler(this.be_Leto_ButtonClick);
            this.b_DCC_Read_CurVal.Click += new EventHandler(this.b_DCC_Read_CurVal_Click);
            this.ch_DefInd.CheckedChanged += new EventHandler(this.ch_DefInd_CheckedChanged);
            this.b_DCCReadJur.Click += new EventHandler(this.b_DCCReadJur_Click);
            this.G_DCCJur.SelectionChanged += new EventHandler(this.G_DCCJur_SelectionChanged);
            this.G_DCCJur.CellContentClick += new DataGridViewCellEventHandler(this.G_DCCJur_CellContentClick);
            this.b_DCCReadCalibr.Click += new EventHandler(this.b_DCCReadCalibr_Click);
            this.b_DCCWriteCalibr.Click += new EventHandler(this.b_DCCWriteCalibr_Click);
            // обновление ПО
            this.bOpenFW.Click += new EventHandler(this.bOpenFW_Click);
            this.b_CurVersPO.Click += new EventHandler(this.b_CurVersPO_Click);
            this.bStartFirmware.Click += new EventHandler(this.bStartFirmware_Click);
            this.b_EndLoader.Click += new EventHandler(this.b_EndLoader_Click);
            this.b_CheckReserv.Click += new EventHandler(this.b_CheckReserv_Click);
            #endregion
        }

        #endregion

        #region UIInit

        /// <summary>
        /// Раскладывает элементы в строки внутри box (под заголовком группы) и задает размер box (у страницы вкладок - нет).
        /// Элементы: "подпись", элемент - подпись слева, элемент в колонке полей; элемент без подписи - с левого края;
        /// массив элементов - в одну строку (единственную строку передавать как (object)new Control[] {...}).
        /// Подписи создаются здесь (с именем "l_" + имя первого элемента строки).
        /// Кнопки и флажки получают ширину по тексту.
        /// </summary>
        private static Control Place(Control box, params object[] items)
        {
            const int x0 = 6, gap = 6;
            int top = box is GroupControl ? 24 : 6, col = x0, y = top, right = 0;
            foreach (object o in items)
                if (o is string s) col = Math.Max(col, x0 + TextRenderer.MeasureText(s, box.Font).Width + gap);
            for (int i = 0; i < items.Length; i++)
            {
                int x = x0, h = 0;
                Control[] row;
                if (items[i] is string caption)
                {
                    row = items[++i] as Control[] ?? new[] { (Control)items[i] };
                    box.Controls.Add(new Label { Name = "l_" + row[0].Name, Text = caption, AutoSize = true, Location = new Point(x0, y + 3) });
                    x = col;
                }
                else row = items[i] as Control[] ?? new[] { (Control)items[i] };
                foreach (Control c in row)
                {
                    if (c is CheckBox) c.Width = TextRenderer.MeasureText(c.Text, c.Font).Width + 24;
                    else if (c is ButtonBase) c.Width = Math.Max(c.Width, TextRenderer.MeasureText(c.Text, c.Font).Width + 16);
                    c.Location = new Point(x, y);
                    box.Controls.Add(c);
                    x += c.Width + gap;
                    h = Math.Max(h, c.Height);
                }
                right = Math.Max(right, x);
                y += h + 4;
            }
            if (box is GroupControl) right = Math.Max(right, TextRenderer.MeasureText(box.Text, box.Font).Width + 2 * gap);
            if (!(box is TabPage)) box.Size = new Size(right + 2, y + 4);
            return box;
        }

        /// <summary>Панель на всю страницу: группы одна за другой с переносом, с прокруткой.</summary>
        private static FlowLayoutPanel Flow(params Control[] controls)
        {
            FlowLayoutPanel f = new FlowLayoutPanel { Dock = DockStyle.Fill, AutoScroll = true };
            f.Controls.AddRange(controls);
            return f;
        }

        #endregion UIInit

        private System.Data.DataSet dsFr;
        private OpenFileDialog openFileFW;
        private Button bOpenFW, bStartFirmware;
        private ButtonEdit be_Leto, be_Zima, t_FileName, dcbe_Leto, dcbe_Zima;
        private CheckEdit PassView, ch_AlwaysFF, ch_Crypto, ch_SysDT, ch_LetoTime, VarIsp_Trans, VarIsp_Split, VarIsp_distribution,
            ch_NotChangeNetAdr, cb_PLZ, ch_ASCII_FF, isDLMS, ch_RelayByCosem, ch_79_5, ch_79_6, ch_79_7, ch_NeedBDOnIndikator,
            ch_GenRecordsInOutPower, Flag0Check, Flag1Check, Flag2Check, Flag3Check, Flag4Check, Flag10Check, Simcom800, dlms_IsPass, dlms_IsSummer,
            St0_ini, St1_ini, ch_NeedBufferInEEPROM, ch_Period, ch_PKE1, ch_PKE2, ch_PKE3, ch_PKE4, ch_PKE5, ch_PKE6, ch_PKE7, ch_PKE8, ch_PKE9,
            ch_DefIndex, ForwardRead, ch_Control_L1, ch_Control_L2, ch_Control_L3, ch_State_L1, ch_State_L2, ch_State_L3, ch_IsSwitchRelInDownBox,
            Ch_F1, Ch_F2, Ch_F3, ch_LIO2, ch_LIO3, Flag_A, Flag_B, Flag_RTC, dc_NotChangeNetAdr, dc_PLZ, ch_DefInd, ch_VN, ch_SpeedPlus;
        private CheckedComboBoxEdit chbl_AlgoritmRecoredCreate;
        private CheckedListBox chl_DCCStatus;
        private CheckedListBoxControl CL_Registr, CL_TrigerMask, CL_Indicator, CL_BDParams, JournalBits1List, JournalBits2List, SendFlags1List,
            SendFlags2List, CL_CV;
        private ComboBox EndTypeCombo;
        private ComboBoxEdit c_COM, c_Speed, c_FormCom, MaxBufferSize, c_Protocol, TAcc, c_TypeDev, VarIsp, VarIsp_Act, VarIsp_React,
            P1, P2, P3, F1, F2, F3, S1, S2, S3, Access1, Access2, Access3, c_Type_Schedule,
            c_Type_DOut, c_month, cb_BD_On_Indikator, c_BD_Selector, c_BDType, c_BPer, c_TypeReriod, c_LenHead, c_Jur_Selector, c_Jur2_Selector,
            TypeCombo, dlms_hex2ascii, cb_FileName, COMModBus, cb_TypeMem, dcP1, dcP2, dcP3, dcF1, dcF2, dcF3, dcS1, dcS2, dcS3;
        private DataGridView g_ActSeason, g_ActWeek, g_ActDayId, g_ActDays, g_PassSeason, g_PassWeek, g_PassDayId, g_PassDays, G_SpDays, memoryGrid,
            dlmsTableGrid, G_DCCJur;
        private DateEdit d_Date, dlms_PassDate;
        private GridColumn colHH, colMM, colOnOff1, colOnOff2, colOnOffR;
        private GridControl G_DOUT, Grid_Obj;
        private GridView V_DOUT, View_Obj, V_CurVal, V_BDView;
        private GroupControl gr_ParCon, gr_AnyData, gr_Isp, gb_DayArray, gb_Spiski, DOUT_Period, gb_ScheduleForDay, groupControl16, groupControl39,
            g_DistMode, g_BJMask, gr_s800, Gr_InOut, Gr_CALIBR, Gr_Rele, Gr_Out;
        private Label lnumIndFW;
        private LabelControl sr1, sr2, sr3, l_TypeDev, L_DCCVarIsp, Lab_reccount_per1, CT_IO1, CT_IO2, CT_IO3;
        private ListBox listResult;
        private ListBoxControl ObjOut, DecodeList, list_objects;
        private NumericUpDown BD1_Adres, n_AdrBegin, n_ByteCount, n_ReadRecCount, n_BeginInd, numIndFW;
        private PanelControl panelControl1, p_week2, p_week3, p_week4, p_week5, p_Indicator, panel_BD, P_Mem, pan_ASUNO, Pan_LinesIO;
        private ProgressBar progressFW;
        private RadioGroup rg_LimEnergi, rg_LimPower, rg_79_0, rg_79_1, rg_79_2, rg_79_3, rb_TypeJurnals, ModeRadioGroup, rg_Stamp0,
            rg_Stamp1, rg_Stamp2, r_BDLocation, rg_ReadSelector, r_RegASUNO, rb_RPov, r_ProtocolRead, r_DCC_Chanel, r_DCC_TypeRead, r_DCCCalibrChanel;
        private SimpleButton b_RefreshCOMs, b_Connect, b_ReadFromDevice, b_Write2Device, b_ReadDeviceInfo, b_SetDateTime, b_ReadVarIsp,
            b_WriteVarIsp, b_Restar, b_ReReadConfig, b_WriteUART1, b_WriteUART2, b_WriteUART3, b_Tarif, b_Save_Template, b_Load_Template,
            b_ListChang, b_ChangeDOUT, b_Day1, b_Day2, b_Day3, b_Day4, b_Day5, b_Day6, b_Day7, b_Day8, b_Day9, b_Day10, b_Day11, b_Day12, b_Day13,
            b_Day14, b_Day15, b_Day16, b_Day17, b_Day18, b_Day19, b_Day20, b_Day21, b_Day22, b_Day23, b_Day24, b_Day25, b_Day26, b_Day27, b_Day28,
            b_Day29, b_Day30, b_Day31, b_AddRecShedulDay, b_Copy, b_Load_CSV, b_SaveSchedule, b_LoadScheduleFromDevice, b_SaveSchedule2Device,
            b_SelAll, b_Invert, b_BD_Add, b_BD_Del, b_ProParams, b_Jur_Add, b_Jur_Del, b_Jur2_Add, b_Jur2_Del, b_AddFrame, b_SaveDistr, b_LoadDistr,
            b_ImportShablon, s800_GenFrames, b_CopyFromEEToDLMS_Act, b_ActExp, bActImp, b_CopyFromEEToDLMS_Pass, b_PasExp, bPasImp,
            b_CopyFromEEToDLMS_SDays, b_SDaysExp, b_SDaysImp, b_ReadStamps, b_WriteStamps, b_ReadMemSize, b_ReCalc, b_MemRefredh, b_ReadCurVal,
            b_ReadFix, b_FixCurVal, b_SelAllCV, b_InvertCV, b_ReadRaw, b_ReadModBus, b_ReadBD, b_ClearBD, b_FindRec, b_2First, b_2Last,
            b_ReadASUNOSate, b_WriteAUNOSate, b_Change_IO4, b_Change_IO2, b_Change_IO3, b_ReleOn, b_ReleOff, b_HEX_A, b_ReadA, b_HEX_B, b_ReadB,
            b_HEX_RTC, b_ReadRTC, b_WriteRTC, b_ReadFlagsCalibr, b_WriteFlagsCalibr, b_ReadPro, b_WritePro, b_SaveCalibr, b_LoadCalibr, b_CalibrOff,
            b_ReadSaveMem, b_Bin2_2_MB, b_MB_2_Bin2, b_DCReadMemSize, b_DCC_Read_CurVal, b_DCCReadJur, b_DCCReadCalibr, b_DCCWriteCalibr,
            b_CurVersPO, b_EndLoader, b_CheckReserv;
        private SizeF AutoScaleDimensions;
        private SpinEdit ip1, ip2, ip3, ip4, s_IPPort, se_TO, se_DefAdr, NetAdr, Plv_h, Pzv_h, Plv_d, Plv_m, Pzv_d, Pzv_m, Lim_Energi, Lim_Power,
            DLMS_Tg_Fi, DLMS_Gister, tarif_Count, e_maxtypeday, Switch_Tarif_Count, SCHED_Volum, md1, md2, md3, md4, md5, md6, md7, md8, dl_Sesons,
            dl_Holiday, dl_Special, Count_switch, ValueSpin00, ValueSpin02, ValueSpin04, ValueSpin06, ValueSpin08, ValueSpin0A, ValueSpin0C,
            ValueSpin0E, ValueSpin10, ValueSpin12, ValueSpin14, ValueSpin16, ValueSpin18, ValueSpin1A, ValueSpin1C, ValueSpin1E, ValueSpin20, Dx04,
            C_BD, se_CountRecBP, se_CountRecAll, se_LenRec, se_LenBD, se_AdrBD, C_Jurnal, se_RecCount_Jur, se_LenJur,
            JournalAddressSpin, C_Jurnal2, se_RecCount_Jur2, se_LenRec_Jur2, se_TypeEvent_Jur2, se_AdrJur2, se_LenJur2, FirstTimeSpin,
            SecondTimeSpin, IdentifierSpin, SendAlgoritm, s800_Port, s800_DevId, DLMS_Volum, dlms_address, dlms_disconnect_timeout, dlms_byte_ictmo,
            dlms_flags, time_daylight_deviation, time_zone, s_RelayMode, s_RelayConState, F_ind, F_Size, F_Format, fileCrcSpin, ramfram, a0a1, a2a3,
            a4a5, a6a7, a8a9, aaab, acad, aeaf, ADE7953, a_a, a_b, a_c, a_d, a_e, a_f, d_a, d_b, d_c, d_d, d_e, d_f, cR1, cR2, cR3, cR4, cR5, cR6,
            cR7, cR8, cR9, cR10, cR11, s_PKE1, s_PKE2, bd_RecCount, bd_LenRec, RecCountForRead, se_SpecInd, IndRec_Navigator, cA1, cA2, cA3, cA4,
            cA5, cA6, cA7, cA8, cA9, cA10, cA11, cA12, cB1, cB2, cB3, cB4, cB5, cB6, cB7, cB8, cB9, RTC, BKT_RTCCR, RTC_Ass, RTC_Sin,
            RTC_CalibrValue, CalibValue1, CalibValue2, CalibValue3, CalibValue4, CalibValue5, CalibValue6, CalibValue7, CalibValue8, CalibValue9,
            CalibValue10, CalibValue11, CalibValue12, CalibValue13, CalibValue14, dcNetAdr, dcFRAM, dca0a1, dca2a3, dca4a5, dca6a7, dca8a9, dcaaab,
            dcacad, dcaeaf, dcADE7953, dcPlv_h, dcPzv_h, dc_RecCount, dcAMax, DCC_Calibr1, DCC_Calibr2, DCC_Calibr3, DCC_Calibr4, DCC_Calibr5,
            DCC_Calibr6, DCC_Calibr7;
        private StatusStrip statusStrip1;
        private TextBox tbFileFW, tbFileSize, tbVersion, tbBlockSize, tbBlocksCount, tbCurVersion;
        private TextEdit Pass, t_SN, t_PO, t_TypeDev, CheckSumPO, PointName, t_Retro, s800_Name, s800_Login, s800_Pass, s800_IP, pasword_low,
            pasword_high, CalActName, CalPassName, Pass1, Pass2, v_eeprom, z_eeprom, t_Status_10, t_Status_16, t_ADE_Count, t_ADE_Last, t_DTRestart,
            HEX_A, HEX_B, HEX_RTC, dc_PointName, dcPass1, dcPass2, t_IndAll, t_DCCCodeEvent;
        private TimeEdit d_Time, dlms_PassTime;
        private ToolStripMenuItem mm_ReadFromFile, mm_WriteToFile, m_SaveTemplate, m_SaveDS, mm_ReadFromDevice, mm_WriteToDevice, mm_ProParams,
            m_ChangeNetAdr, m_DoubleAdress, m_ClonMapToReserv, m_WriteMapToReserv, m_CheckReserv, m_CompareMapWorkReserv, m_RecoveryFromRezerv,
            m_StatusMap, m_CleanReserv, m_Reserv, m_Bin2MB, m_PowerRW, m_TestDevice, m_UpdatePO, m_DevTypeShow, testToolStripMenuItem, m_Service,
            m_ClearLog, m_Log2Buf, m_Copy2Clip, menu_SelectAll, menu_InvertSelect, m_bodyfile2clipboard, m_DefVal, m_1DaySch;
        private ToolStripProgressBar PrBar;
        private ToolStripStatusLabel l_Status, ConStatus;
        private XtraTabControl tc_Connect, Tab_Arc, tc_CV, tc_RTC, Tab_DC, tc_Main;
        private XtraTabPage P_COM, P_IP, Page_Data, Page_Indikator, page_GSGPKE, Page_DLMS_Jur, Page_BDExt, Page_Distributions, xtraTabPage1,
            xtraTabPage3, xtraTabPage4, Page_DLMS, Page_Security, Page_Memory, Page_RawVal, Page_Status, Page_ModBus, Page_CurrentValues,
            Page_BDReader, Page_Calibr, Page_ReadMemory, Page_DCSet, Page_DCSecur, Page_DCC, Page_UpdatePO;
    }
}
