namespace LanvoBex
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Data;
    using System.Linq;
    using System.Text;
    using System.Windows.Forms;
    using Argo;
    using DevExpress.XtraEditors;

    public partial class FMain : Form
    {
        #region обработчики событий

        private void c_Jur_Selector_Enter(object sender, EventArgs e)
        {
            if (this.c_Jur_Selector.SelectedIndex == -1) return;
            System.Data.DataRow[] _dr = DefaultJurnalTable.Select("Ind=" + c_Jur_Selector.SelectedIndex.ToString());
            if (_dr.Count() != 1)
            {
                MessageBox.Show("Обнаружено недопустимое количество (" + _dr.Count().ToString() + ") журналов с указанным номером", "Внимание!");
            }
            else
            {
                System.Data.DataRow dr = _dr.First();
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
            System.Data.DataRow[] _dr = DefaultJurnalTable.Select("Ind=" + c_Jur_Selector.SelectedIndex.ToString());
            if (_dr.Count() > 1)
            {
                MessageBox.Show("Найдено записей по журналам более 1", "Поиск информации по журналам");
            }
            else
            {
                System.Data.DataRow dr;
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
            arr[0] = (byte)this.DatabaseCountSpin.Value;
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

            System.Data.DataRow[] _dr = Data.Tables["BD"].Select("Ind<" + this.DatabaseCountSpin.Value.ToString());
            //Произошли изменения
            if (_dr.Count() != this.DatabaseCountSpin.Value)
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

                System.Data.DataRow dr = r.Row;

                if (dr["Type_BD"].ToString().ToString() == "0" || dr["Type_BD"].ToString().ToString() == "") arr[ind] = byte.Parse(dr["Type_Per"].ToString()); else arr[ind] = 0xFF;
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

                System.Data.DataRow dr = r.Row;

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

                System.Data.DataRow dr = r.Row;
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
            System.Data.DataRow dr;
            if (!this.ch_EnableDistrib.Checked) return new byte[0];
            //Принудительное обновление массива с фреймами для корректной нумерации индексов
            if (Data.Frames.Count() > 0) b_Ref_Click(null, null);
            
            //Информация по функциям счетчика SEND 2B
            byte[] arr = new byte[2] { (byte)this.CycleUnitBox.SelectedIndex, byte.Parse(this.CycleValueBox.Items[this.CycleValueBox.SelectedIndex].ToString()) };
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
            BitArray ba = new BitArray(new byte[1]);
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

            System.Collections.Generic.Dictionary<int,int> fr = new System.Collections.Generic.Dictionary<int, int>();
            int _ind = 0; //Вычисление индекса фрейма. Для массива архитектура одна, индексация со смешением.
            System.Data.DataRow[] _dr = Data.Frames.Select("Sect<>''", "Ind");
            foreach(System.Data.DataRow _r in _dr)
            {
                fr.Add(_ind++, int.Parse(_r["Ind"].ToString()));
            }

            #region Установка циклического фрейма
            _dr = Data.Frames.Select("B_On= true");
            dr = null;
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
            dr = null;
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
            dr = null;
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
            dr = null;
            System.Data.DataRow[] ar = Data.Frames.Select("Sect= 'IniCom' and ICO_LastFrameVar=true", "Ind");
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
                int wer = Array.IndexOf(mod_arr, (byte)(m_ind - 1));
                //Если есть нормальный элемент, 
                //то не надо думать о последнем, т.к. программист не слабак
                if (wer == -1 && ar.Count() < 9) mod_arr[ar.Count()] = (byte)(m_ind - 1);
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
                interarr = interarr.Concat(Argo.Utils.HexStringToBytes(dr["TX"].ToString())).ToArray();
                interarr = interarr.Concat(Argo.Utils.HexStringToBytes(dr["RX"].ToString())).ToArray();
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
