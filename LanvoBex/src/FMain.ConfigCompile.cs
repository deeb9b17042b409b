/*
 * Builds the binary configuration image for the meter from the form's controls and DataSet tables,
 * and reads such an image back from a file. CompilMap drives the build: it refreshes and checks
 * the memory allocation table, builds the fixed 121-byte table 0 with CompileDeviceConfig, and
 * patches block addresses into it from GetAdrFromTable. It then appends a flag byte, both
 * passwords, a CRC8, the point name, an optional zero-filled power buffer and the blocks from
 * Compil_A to Compil_G, in that order. The shown block builders A to D each end with their own
 * CRC8_dallas byte. Bit fields are assembled as '0'/'1' strings with Byte2Bin/Bin2Byte, and
 * multi-byte numbers are written little-endian by FillArray. mm_ReadFromFile_Click replaces
 * SmartMap and decodes a file according to the device type selector.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using Argo;
using Argo.Devices.SmartOn;
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Controls;
using DevExpress.XtraGrid.Views.Grid;

namespace LanvoBex
{
    public partial class FMain : Form
    {
        //Сохранение в файл
        private void WriteToFile(byte[] config)
        {
            // When config is null, only this status is printed; no dialog opens and no completion
            // message follows.
            PrintStatus("Запись конфигурации в файл...", false);
            if (config != null)
            {
                SaveFileDialog sdlgMain = new SaveFileDialog();
                try
                {
                    sdlgMain.FileName = "map";
                    sdlgMain.DefaultExt = ".bin";
                    sdlgMain.Filter = "Bin files (.bin)|*.bin";
                    // Cancelling prints its own status and returns before the success message. Any
                    // exception from the dialog or Save2File is reported as an error instead, so
                    // the success line is reached only after Save2File returned.
                    if (sdlgMain.ShowDialog() == DialogResult.OK)
                    {
                        Save2File(sdlgMain.FileName, config);
                    }
                    else { PrintStatus("Запись конфигурации в файл - отмена", false); return; }
                }
                catch (Exception except)
                {
                    PrintStatus("Запись конфигурации в файл - ошибка!!!" + except.Message, true);
                    return;
                }
                PrintStatus("Запись конфигурации в файл успешно", false);
            }
        }

        /// <summary>
        /// Finds the single Obj_In_Mem row whose Cod equals the code and returns {start address,
        /// volume}. If no row or several rows match, or either cell fails to parse as uint, it
        /// returns {0, 0}, and callers then write zero addresses into table 0.
        /// </summary>
        private uint[] GetAdrFromTable(string Cod)
        {
            DataRow[] dr = Data.Obj_In_Mem.Select("Cod='" + Cod + "'");
            if (dr.Length != 1) return new uint[2];
            try
            {
                // Index 0 is Adr_Beg and index 1 is ObjVol, both parsed from the cells' string
                // form.
                return new uint[] {uint.Parse(dr[0]["Adr_Beg"].ToString()), uint.Parse(dr[0]["ObjVol"].ToString())};
            }
            catch
            {
                return new uint[2];
            }
        }

        /// <summary>
        /// Компиляция карты памяти. Сведение воедино всех таблиц настроек.
        /// </summary>
        /// <returns>Блоб данных для записи на счетчик</returns>
        private byte[] CompilMap(bool ToDev = false)
        {
            if (ToDev)
            {
                // The device memory map is reread through the click handler with null arguments,
                // so the addresses used below reflect the device before writing.
                b_ReadMemSize_Click(null, null); //Перечитаем карту памяти устройства перед записью.
            }
            //Заполним на всякий случай таблицу распределения памяти еще раз
            LoadInTable_Obj_In_Mem(true);
            //Чекнем ее корректность
            if (!CheckMem())
            {
                // An empty array is the failure signal for the whole compile; callers must treat a
                // zero-length result as "nothing to write".
                MessageBox.Show("Внимание, обнаружена ошибка в распределении памяти. Требуется вмешательство. Компиляция прервана.", "Ошибка");
                return new byte[0];
            }
            // The DataSet snapshot goes to a relative path, which resolves against the current
            // working directory. It is written before the password check, so it exists even if
            // compilation stops there.
            Data.WriteXml(@"~temp_ds.xml");
            //Проверим корректность укзанных паролей
            if (Pass1.Text.Length != 8 || Pass2.Text.Length != 8)
            {
                MessageBox.Show("Неправильно указаны пароли", "Компиляция");
                return new byte[0];
            }
            //Записываем таблицу "0"
            byte[] mr = CompileDeviceConfig(ToDev);
            // An empty table 0 ends the compile with the same empty-array signal.
            if (mr.Length == 0) return mr;
            //Серийник вшиваем сразу, тк номер указан в таблице 0, не требует перезаписи
            uint[] adrs = GetAdrFromTable("ASCII");
            //Обрезаем необрезанное
            if (PointName.Text.Trim().Length > lASCIImax) PointName.Text = PointName.Text.Substring(0, lASCIImax);
            //Если указано дополнять до максимальной длинны
            string sn = PointName.Text.Trim();
            if (ch_ASCII_FF.Checked) sn = sn.PadRight(lASCIImax, ' ');
            // Encoding.Default depends on the runtime and the system code page, so the same name
            // can produce different bytes on different machines.
            Encoding CodeTable = Encoding.Default;
            byte[] Snmr = CodeTable.GetBytes(sn);
            //Перезаписываем кусочек таблицы 0
            FillArray(ref mr, 18, 4, adrs[0]);
            mr[22] = (byte) adrs[1];
            //Запись буфера мощности осуществляется только при наличии бита наличия буфера мощности
            if (ch_NeedBufferInEEPROM.Checked)
            {
                adrs = GetAdrFromTable("BufPower");
                FillArray(ref mr, 104, 4, adrs[0]);
            }
            else FillArray(ref mr, 104, 4, 0xFFFFFFFF);
            //Блоки данных для вывода на индикатор.
            adrs = GetAdrFromTable("Block_A");
            // Each display block gets a 4-byte start and a 4-byte volume. A uses 48/52, B 56/60,
            // and so on up to G at 96/100. These fill bytes 48–103, which CompileDeviceConfig
            // leaves zero.
            FillArray(ref mr, 48, 4, adrs[0]);
            FillArray(ref mr, 52, 4, adrs[1]);
            adrs = GetAdrFromTable("Block_B");
            FillArray(ref mr, 56, 4, adrs[0]);
            FillArray(ref mr, 60, 4, adrs[1]);
            adrs = GetAdrFromTable("Block_C");
            FillArray(ref mr, 64, 4, adrs[0]);
            FillArray(ref mr, 68, 4, adrs[1]);
            adrs = GetAdrFromTable("Block_D");
            FillArray(ref mr, 72, 4, adrs[0]);
            FillArray(ref mr, 76, 4, adrs[1]);
            adrs = GetAdrFromTable("Block_E");
            FillArray(ref mr, 80, 4, adrs[0]);
            FillArray(ref mr, 84, 4, adrs[1]);
            adrs = GetAdrFromTable("Block_F");
            FillArray(ref mr, 88, 4, adrs[0]);
            FillArray(ref mr, 92, 4, adrs[1]);
            adrs = GetAdrFromTable("Block_G");
            FillArray(ref mr, 96, 4, adrs[0]);
            FillArray(ref mr, 100, 4, adrs[1]);
            //Записываем таблицу "A"
            byte[] Type_dT_Season = Compil_A();
            //Записываем таблицу "B"
            byte[] schedule_sw = Compil_B();
            //Записываем таблицу "C"
            byte[] Alarms = Compil_C();
            //Записываем таблицу "D"
            byte[] Indicator = Compil_D();
            byte[] datarel = Compil_E();
            byte[] cosem = Compil_F();
            byte[] TimeouteSetting = Compil_G();
            byte[] Config = mr;
            //Запись 79-го байта
            byte b79 = Bin2Byte("0000" + rg_79_3.SelectedIndex.ToString() + rg_79_2.SelectedIndex.ToString() + rg_79_1.SelectedIndex.ToString() + rg_79_0.SelectedIndex.ToString());
            byte[] b79a = new byte[] { b79 };
            BitArray ba = new BitArray(b79a);
            // BitArray index 0 is the least significant bit of the byte, so these set bits 5–7.
            // With ch_79_7 checked, 0x0B becomes 0x8B.
            ba[5] = ch_79_5.Checked;
            ba[6] = ch_79_6.Checked;
            ba[7] = ch_79_7.Checked;
            ba.CopyTo(b79a, 0);
            // This byte lands at offset 121, right after the 121 bytes of table 0.
            Config = Config.Concat(b79a).ToArray();
            //Запись административного пароля
            byte[] ap = Utils.HexStringToBytes(Pass1.Text);
            ap = ap.Reverse().ToArray();
            byte[] pp = Utils.HexStringToBytes(Pass2.Text);
            pp = pp.Reverse().ToArray();
            pp = coder(pp, BitConverter.GetBytes(0x32FCA104));
            // The admin password comes first, then the encoded one.
            byte[] pass = ap.Concat(pp).ToArray();
            Config = Config.Concat(pass).ToArray();
            //Контрольная сумма
            byte CRC = CRC8_dallas(Config);
            Config = Config.Concat(new[] { CRC }).ToArray();
            Config = Config.Concat(Snmr).ToArray();
            //Склейка блоков данных
            if (ch_NeedBufferInEEPROM.Checked)
            {
                // The power buffer is a zero-filled placeholder of lBufPower bytes, placed between
                // the name and the tariff block.
                Config = Config.Concat(new byte[lBufPower]).ToArray();
            }
            Config = Config.Concat(Type_dT_Season).ToArray();
            Config = Config.Concat(schedule_sw).ToArray();
            Config = Config.Concat(Alarms).ToArray();
            Config = Config.Concat(Indicator).ToArray();
            Config = Config.Concat(datarel).ToArray();
            Config = Config.Concat(cosem).ToArray();
            Config = Config.Concat(TimeouteSetting).ToArray();
            return Config;
        }

        private byte[] Compil_A()
        {
            // Produces the tariff block. It has a 14-byte header of counts, followed by season end
            // dates, holidays, special days and the switch table, padded with 0xFF to SCHED_Volum
            // and ended with a CRC8.
            byte[] mr = new byte[14];
            //Кол во тарифов
            mr[0] = (byte) tarif_Count.Value;
            //Кол во сезонов
            mr[1] = (byte) dl_Sesons.Value;
            //Кол-во типов дня
            mr[2] = (byte) e_maxtypeday.Value;
            //Расписание
            mr[3] = (byte) (md1.Value - 1);
            // The day-type selectors are shown 1-based and stored 0-based.
            mr[4] = (byte) (md2.Value - 1);
            mr[5] = (byte) (md3.Value - 1);
            mr[6] = (byte) (md4.Value - 1);
            mr[7] = (byte) (md5.Value - 1);
            mr[8] = (byte) (md6.Value - 1);
            mr[9] = (byte) (md7.Value - 1);
            mr[10] = (byte) (md8.Value - 1);
            //Счетчик переключений
            mr[11] = (byte) Switch_Tarif_Count.Value;
            //Запись праздничных дней
            mr[12] = (byte) dl_Holiday.Value;
            //Запись особых дней
            mr[13] = (byte) dl_Special.Value;
            //Запись сезонов. Сначала дата окончания сезона
            DataRow dr;
            int lastIndex = 14;
            Data.Sesons.DefaultView.Sort = "M ASC,D ASC";
            // The array grows by two bytes per season as counted by the spinner, while the loop
            // writes one pair per table row. The row count must therefore match dl_Sesons.Value,
            // and sorting by month then day stores the dates in calendar order.
            Array.Resize(ref mr, mr.Length + (int) (dl_Sesons.Value*2));
            foreach (DataRowView drv in Data.Sesons.DefaultView)
            {
                dr = drv.Row;
                mr[lastIndex++] = (byte) dr["M"];
                mr[lastIndex++] = (byte) dr["D"];
            }
            //Запись праздников
            Data.Holiday.DefaultView.Sort = "M ASC,D ASC";
            Array.Resize(ref mr, mr.Length + (int) (dl_Holiday.Value*2));
            foreach (DataRowView drv in Data.Holiday.DefaultView)
            {
                dr = drv.Row;
                mr[lastIndex++] = (byte) dr["M"];
                mr[lastIndex++] = (byte) dr["D"];
            }
            //Запись особых дней
            Data.SpecialDay.DefaultView.Sort = "M ASC,D ASC";
            Array.Resize(ref mr, mr.Length + (int) (dl_Special.Value*2));
            foreach (DataRowView drv in Data.SpecialDay.DefaultView)
            {
                dr = drv.Row;
                // The first byte packs day type minus 1 into the top 3 bits and the month into the
                // low 5 bits. For example, month 12 with TypeDay 3 gives "010"+"01100" = 0x4C,
                // followed by the day byte.
                string m = Byte2Bin((byte) dr["M"]).Substring(3,5); string d = Byte2Bin((byte) ((byte) dr["TypeDay"]-1)).Substring(5,3);
                mr[lastIndex++] = Bin2Byte(d + m);
                mr[lastIndex++] = (byte) dr["D"];
            }
            //Запись тарификатора - задается (number of seasons non 0)*(number of type days non 0)*(number of switch)
            //То есть - если сезонов нет, то задается всего количество дней!!! для второй таблицы.
            int need_fee_bytes = (int) ((dl_Sesons.Value != 0 ? dl_Sesons.Value : 1)*Switch_Tarif_Count.Value*e_maxtypeday.Value*2);
            Array.Resize(ref mr, mr.Length + need_fee_bytes);
            Data.Tariffing.DefaultView.Sort = "Seson ASC,TypeDay ASC,HH ASC,MM ASC";
            string singleday = "", lasttypeday = "";
            int fillidx = 0;
            int needfillbyte = 0;
            DataRow[] arrfee = new DataRow[0];
            // The sorted view is copied into an array so the loop can recognise the last row by
            // its index.
            foreach (DataRowView drv in Data.Tariffing.DefaultView)
            {
                dr = drv.Row;
                arrfee = arrfee.Concat(new[] {dr}).ToArray();
            }
            // fillidx counts the rows in the current season/day-type group. On the first row of a
            // new group, the previous group's unused slots are filled with 0xFF pairs. For
            // example, with 4 switches and 2 rows in the previous group, fillidx becomes 3 and a
            // runs from 2 to 3, giving 2 padding pairs. fillidx then restarts at 1 for the new
            // row.
            for (int i = 0; i < arrfee.Length; i++)
            {
                fillidx++;
                dr = arrfee[i];
                //Если тарифов не достаточно для записи в таблицу, то указываем наличие лишь выборочного количества тарифов!!!
                if (singleday != "")
                {
                    if (dr["Seson"].ToString() != singleday || dr["TypeDay"].ToString() != lasttypeday)
                    {
                        needfillbyte = fillidx;
                        fillidx = 1;
                        for (int a = needfillbyte - 1; a < Switch_Tarif_Count.Value; a++)
                        {
                            mr[lastIndex++] = 0xFF;
                            mr[lastIndex++] = 0xFF;
                        }
                    }
                }
                //Собираем номер тарифа и время перключения
                var mind = Byte2Bin((byte) dr["MM"]).Substring(2, 6); var hourd = Byte2Bin((byte) dr["HH"]).Substring(3, 5);
                var numtaf = Byte2Bin((byte) ((byte) dr["Tarif"] - 1)).Substring(5, 3);
                string b3b2 = numtaf + "00" + hourd + mind;
                //и записываем эти 2 байта
                mr[lastIndex++] = Bin2Byte(b3b2.Substring(0, 8));
                mr[lastIndex++] = Bin2Byte(b3b2.Substring(8, 8));
                //В случае если расписание не заполнено полностью
                if (i == arrfee.Length - 1 && fillidx < Switch_Tarif_Count.Value)
                {
                    needfillbyte = fillidx;
                    for (int b = needfillbyte; b < Switch_Tarif_Count.Value; b++)
                    {
                        mr[lastIndex++] = 0xFF;
                        mr[lastIndex++] = 0xFF;
                    }
                }
                singleday = dr["Seson"].ToString();
                lasttypeday = dr["TypeDay"].ToString();
            }
            //Запись псевдопустот, заполняем до числа байт, указанных в поле объема таблицы расписания
            if (mr.Count() + 1 < SCHED_Volum.Value)
            {
                byte[] voids = new byte[(int) (SCHED_Volum.Value - (mr.Count() + 1))];
                for (int i = 0; i < voids.Count(); i++) voids[i] = 0xFF;
                mr = mr.Concat(voids).ToArray();
            }
            byte CRC = CRC8_dallas(mr);
            return mr.Concat(new[] {CRC}).ToArray();
        }

        private byte[] Compil_B()
        {
            string save_filter_row = Data.DOUT.DefaultView.RowFilter;
            Data.DOUT.DefaultView.RowFilter = "";
            byte[] mr;
            if (Count_switch.Value == 0) //Если число переключений = 0 , то DOUT выключен.
            {
                // With zero switches, the block is one byte, with only bit 7 set when the output
                // type index is nonzero, plus the CRC.
                mr = new byte[1] {c_Type_DOut.SelectedIndex == 0 ? (byte) 0x00 : (byte) 0x80};
            }
            else
            {
                //В зависимости от кол-ва записей в таблице программирования дискретного выхода определяем объем настроечной таблицы
                int rows = Data.DOUT.Rows.Count;
                int days = 0;
                // The number of day slots follows the schedule type: index 0 gives 1, index 1 the
                // number of day types, index 2 gives 31 and index 3 gives 366.
                switch (c_Type_Schedule.SelectedIndex)
                {
                    case 0: //Без сезонов
                        days = 1;
                        break;
                    case 1: //тип дня
                        days = (int)e_maxtypeday.Value;
                        break;
                    case 2: //день
                        days = 31;
                        break;
                    case 3://день года
                        days = 366;
                        break;
                }
                // The buffer holds a header byte plus two bytes per switch per day. For example, 3
                // day types and 4 switches give 25 bytes.
                mr = new byte[2*days*(int) Count_switch.Value + 1];
                // The header byte holds the schedule type in the top 2 bits and the switch count
                // in the low 6 bits. For example, type 1 with 4 switches gives "01"+"000100" =
                // 0x44.
                var s1 = Byte2Bin((byte) Count_switch.Value).Substring(2, 6);
                var s2 = Byte2Bin((byte) c_Type_Schedule.SelectedIndex).Substring(6, 2);
                mr[0] = Bin2Byte(s2 + s1);
                //Внимание! для заполнения таблицы индексов на отсутствующие дни (например 7 имеется, а 8 - нету)
                //Необходимо ввести доп. цикл, проверяющий заполнены ли дни индекса начиная с последнего.
                //Это нужно в случае если последним задан n-ый день, а отсутствует n-1й
                Data.DOUT.DefaultView.Sort = "IndDay ASC,HH ASC,MM ASC";
                DataRow dr;
                int tabidx = 0;
                bool checkstatus = true;
                // Every day index from days down to 1 must have at least one row. At the first
                // missing one the user is told, and the buffer becomes a single zero byte, which
                // means the output is off; the block is then that byte plus its CRC.
                for (int i = days; i > 0; i--)
                {
                    if (Data.DOUT.Select("IndDay=" + i.ToString()).Length == 0)
                    {
                        MessageBox.Show("Данные по управлению дискретным выходом заполнены не по всем дням (" + i.ToString() + "день). Управление дискретным выходом в конечной конфигурации выключено.", "Дискретный выход");
                        mr = new byte[1];
                        checkstatus = false;
                        break;
                    }
                }
                if (checkstatus)
                {
                    DataRow[] filtered = new DataRow[rows];
                    tabidx = 0;
                    foreach (DataRowView drv in Data.DOUT.DefaultView)
                    {
                        dr = drv.Row;
                        // Rows for day indices above the current day count stay in the table but
                        // are not compiled.
                        if (int.Parse(dr["IndDay"].ToString()) > days) continue; //Данные но не актуально
                        filtered[tabidx] = dr;
                        tabidx++;
                    }
                    Array.Resize(ref filtered, tabidx);
                    tabidx = 1;
                    int needfillbyte = 0;
                    for (int i = 0; i < filtered.Length; i++)
                    {
                        needfillbyte++;
                        dr = filtered[i];
                        byte b = byte.Parse(dr["HH"].ToString());
                        var ba = new byte[] {b};
                        var bw = new BitArray(ba);
                        // The hour byte's bits 5–7 are overwritten with the IO1, IO2 and relay
                        // states, so only hours that fit in the low 5 bits survive.
                        bw[5] = (bool) dr["OnOff_IO1"];
                        bw[6] = (bool) dr["OnOff_IO2"];
                        bw[7] = (bool) dr["OnOff_Rel"];
                        bw.CopyTo(ba, 0);
                        mr[tabidx++] = ba[0];
                        // The MM column is unboxed as ushort, so it must hold that type, and only
                        // its low byte is stored.
                        mr[tabidx++] = (byte) (ushort) dr["MM"];
                        if (i != filtered.Length - 1)
                            if (int.Parse(filtered[i]["IndDay"].ToString()) ==
                                int.Parse(filtered[i + 1]["IndDay"].ToString()))
                                continue;
                        for (int j = needfillbyte + 1; j <= Count_switch.Value; j++)
                        {
                            mr[tabidx++] = 0xFF;
                            mr[tabidx++] = 0xFF;
                        }
                        needfillbyte = 0;
                    }
                }
            }
            Data.DOUT.DefaultView.RowFilter = save_filter_row;
            byte CRC = CRC8_dallas(mr);
            return mr.Concat(new[] {CRC}).ToArray();
        }

        private byte[] Compil_D()
        {
            // The indicator list becomes a 32-bit mask. Each string is built by prepending, so
            // item j ends up as bit j, and the mask is stored little-endian in bytes 0–3. For
            // example, with items 0 and 2 checked, mr[0] = 0x05. Byte 4 holds Dx04, and a CRC
            // makes 6 bytes in total.
            byte[] mr = new byte[5];
            string indic = string.Empty;
            for (int j = 0; j < CL_Indicator.Items.Count; j++)
            {
                if (CL_Indicator.Items[j].CheckState == CheckState.Checked)
                    indic = "1" + indic;
                else indic = "0" + indic;
            }
            indic = indic.PadLeft(32, '0');
            mr[3] = Bin2Byte(indic.Substring(0, 8));
            mr[2] = Bin2Byte(indic.Substring(8, 8));
            mr[1] = Bin2Byte(indic.Substring(16, 8));
            mr[0] = Bin2Byte(indic.Substring(24, 8));
            mr[4] = (byte) Dx04.Value;
            byte CRC = CRC8_dallas(mr);
            return mr.Concat(new[] {CRC}).ToArray();
        }

        private byte[] Compil_C()
        {
            // Holds 17 little-endian 16-bit values. Most are scaled by 100, so 2.35 is stored as
            // 235, and the decimal-to-ushort cast drops any remaining fraction. The entries at
            // offsets 8 and 22 are stored unscaled. A CRC brings the block to 35 bytes.
            byte[] mr = new byte[34];
            // A value whose product falls outside the ushort range makes the explicit decimal
            // conversion throw OverflowException.
            FillArray(ref mr, 0, 2, (ushort) (ValueSpin00.Value*100));
            FillArray(ref mr, 2, 2, (ushort) (ValueSpin02.Value*100));
            FillArray(ref mr, 4, 2, (ushort) (ValueSpin04.Value*100));
            FillArray(ref mr, 6, 2, (ushort) (ValueSpin06.Value*100));
            FillArray(ref mr, 8, 2, (ushort) ValueSpin08.Value);
            FillArray(ref mr, 10, 2, (ushort) (ValueSpin0A.Value*100));
            FillArray(ref mr, 12, 2, (ushort) (ValueSpin0C.Value*100));
            FillArray(ref mr, 14, 2, (ushort) (ValueSpin0E.Value*100));
            FillArray(ref mr, 16, 2, (ushort) (ValueSpin10.Value*100));
            FillArray(ref mr, 18, 2, (ushort) (ValueSpin12.Value*100));
            FillArray(ref mr, 20, 2, (ushort) (ValueSpin14.Value*100));
            FillArray(ref mr, 22, 2, (ushort) ValueSpin16.Value);
            FillArray(ref mr, 24, 2, (ushort) (ValueSpin18.Value*100));
            FillArray(ref mr, 26, 2, (ushort) (ValueSpin1A.Value*100));
            FillArray(ref mr, 28, 2, (ushort) (ValueSpin1C.Value*100));
            FillArray(ref mr, 30, 2, (ushort) (ValueSpin1E.Value*100));
            FillArray(ref mr, 32, 2, (ushort) (ValueSpin20.Value*100));
            byte CRC = CRC8_dallas(mr);
            return mr.Concat(new[] {CRC}).ToArray();
        }

        private byte[] CompileDeviceConfig(bool ToDev = false)
        {
            // Table 0 is always 121 bytes. Bytes 18–22 and 48–107 stay zero here because CompilMap
            // patches the name, block and buffer addresses into them.
            byte[] mr = new byte[121];
            //Если обрабатывается запиь на устройство то если срабатывает флаг запрещения перезаписи адреса, то присваиваем адрес по умолчанию
            if (ToDev && ch_NotChangeNetAdr.Checked) mr[0] = (byte) se_DefAdr.Value;
            else mr[0] = (byte) NetAdr.Value;
            // Each serial port gets one packed byte. The same protocol indices are stored again,
            // unpacked, in bytes 35–37.
            mr[1] = GetUARTParams(P1.SelectedIndex, F1.SelectedIndex, S1.SelectedIndex);
            mr[2] = GetUARTParams(P2.SelectedIndex, F2.SelectedIndex, S2.SelectedIndex);
            mr[3] = GetUARTParams(P3.SelectedIndex, F3.SelectedIndex, S3.SelectedIndex);
            mr[4] = (byte) a0a1.Value;
            mr[5] = (byte) a2a3.Value;
            mr[6] = (byte) a4a5.Value;
            mr[7] = (byte) a6a7.Value;
            mr[8] = (byte) a8a9.Value;
            mr[9] = (byte) aaab.Value;
            mr[10] = (byte) acad.Value;
            mr[11] = (byte) aeaf.Value;
            FillArray(ref mr, 12, 2, (uint) ramfram.Value);
            mr[14] = (byte) ADE7953.Value;
            // Bytes 15–17 start as 0xFF; only 15 and 16 keep it, because 17 receives the trigger
            // mask.
            mr[15] = mr[16] = mr[17] = 0xFF;
            //Триггерные маски
            var bitarr = new BitArray(new byte[1]);
            // Item i becomes bit i of an 8-bit BitArray, so a list of more than 8 items would
            // throw here.
            for (int i = 0; i < CL_TrigerMask.Items.Count; i++)
            {
                bitarr[i] = CL_TrigerMask.Items[i].CheckState == CheckState.Checked;
            }
            var barr = new byte[1];
            bitarr.CopyTo(barr, 0);
            mr[17] = barr[0];
            // Bytes 23–28 hold two groups of three values when the option is on, and are zeroed
            // otherwise.
            if (cb_PLZ.Checked)
            {
                mr[23] = (byte) Plv_h.Value;
                mr[24] = (byte) Plv_d.Value;
                mr[25] = (byte) Plv_m.Value;
                mr[26] = (byte) Pzv_h.Value;
                mr[27] = (byte) Pzv_d.Value;
                mr[28] = (byte) Pzv_m.Value;
            }
            else mr[23] = mr[24] = mr[25] = mr[26] = mr[27] = mr[28] = 0;
            //Маска видимых ячеек таблицы нагрузочных профилей
            string sregcrl = string.Empty;
            // Item j of the register list becomes bit j of byte 29, built by prepending as with
            // the indicator mask.
            for (int j = 0; j < CL_Registr.Items.Count; j++)
            {
                if (CL_Registr.Items[j].CheckState == CheckState.Checked)
                    sregcrl = "1" + sregcrl;
                else sregcrl = "0" + sregcrl;
            }
            sregcrl = sregcrl.PadLeft(8, '0');
            mr[29] = Bin2Byte(sregcrl.Substring(0, 8));
            // A zero limit is stored as 0. A nonzero one is passed through Utils.SetBitInObject
            // with bit index 15 when option 1 is chosen, then written little-endian.
            if (Lim_Energi.Value == 0)
            {
                mr[30] = mr[31] = 0;
            }
            else
            {
                ushort val = (ushort)Lim_Energi.Value;
                if (rg_LimEnergi.SelectedIndex == 1) val = (ushort) Utils.SetBitInObject(val, 15, true);
                FillArray(ref mr, 30, 2, val);
            }
            if (Lim_Power.Value == 0)
            {
                mr[32] = mr[33] = 0;
            }
            else
            {
                ushort val = (ushort) Lim_Power.Value;
                if (rg_LimPower.SelectedIndex == 1) val = (ushort) Utils.SetBitInObject(val, 15, true);
                FillArray(ref mr, 32, 2, val);
            }
            mr[34] = (byte) (ch_RelayByCosem.Checked ? 1 : 0);
            mr[35] = (byte) P1.SelectedIndex;
            mr[36] = (byte) P2.SelectedIndex;
            mr[37] = (byte) P3.SelectedIndex;
            // Bytes 38–47 are filled with 0xFF.
            for (int i = 38; i < 38 + 10; i++) mr[i] = 0xFF;
            // Уровни доступа на управление вторым дискретным выходом
            mr[108] = Bin2Byte("00" + Byte2Bin((byte) Access3.SelectedIndex).Substring(6, 2) +
                               Byte2Bin((byte) Access2.SelectedIndex).Substring(6, 2) +
                               Byte2Bin((byte) Access1.SelectedIndex).Substring(6, 2));
            //Режим счетчика
            mr[109] = isDLMS.Checked ? (byte) 14 : (byte) 10;
            //Пороги компенсации угла
            FillArray(ref mr, 110, 2, (uint)DLMS_Tg_Fi.Value);
            // Bytes 110–111 take the angle threshold as 16 bits little-endian, and byte 112 the
            // hysteresis.
            mr[112] = (byte) DLMS_Gister.Value;
            //Индекс базового дисплея
            if (!ch_NeedBDOnIndikator.Checked) SmartMap.Bl_0.BD_On_Indikator = 0xFF;
            mr[113] = SmartMap.Bl_0.BD_On_Indikator;
            //Пусто для выравнивания длинны таблицы 0
            for (int i = 114; i < 121; i++) mr[i] = 0xFF;
            return mr;
        }

        /// <summary>
        /// Writes val into the array in BitConverter byte order, which is little-endian on the
        /// usual Windows hosts. A count of 2 writes the low 16 bits; any other count writes all 4
        /// bytes, so 0x12345678 gives 78 56 34 12. The array must have room at first_byte.
        /// </summary>
        private void FillArray(ref byte[] mr, int first_byte, int count_bytes, uint val)
        {
            byte[] bval;
            if (count_bytes == 2) bval = BitConverter.GetBytes((ushort) val);
            else bval = BitConverter.GetBytes(val);
            for (int i = 0; i < bval.Length; i++)
            {
                mr[first_byte + i] = bval[i];
            }
        }

        //Кодирование при передаче в байт - интерфейсов доступа МК
        private byte GetUARTParams(int type_prot, int format_prot, int speed_prot)
        {
            string bin_type = Byte2Bin((byte) type_prot);
            string bin_format = Byte2Bin((byte) format_prot);
            string bin_speed = Byte2Bin((byte) speed_prot);
            string str = bin_type.Substring(6) + bin_format.Substring(6) + bin_speed.Substring(4);
            return Bin2Byte(str);
        }

        #region Transcoders

        /// <summary>
        /// из 23	- Bin-coded Decimal (99) в 17 -Decimal (9*10+9)
        /// </summary>
        public static byte[] BCDToBytes(byte[] Data)
        {
            // Each byte's high and low nibbles are read as decimal digits, so 0x59 becomes 59. A
            // nibble above 9 turns the whole byte into 0; for example, 0x5A gives 0.
            byte[] temp = new byte[Data.Length];
            for (int i = 0; i < Data.Length; i++)
            {
                int h = (Data[i] & 0xF0)/0x10;
                int l = (Data[i] & 0x0F);
                if (h > 9 || l > 9) temp[i] = 0;
                else temp[i] = (byte) ((h*10) + l);
            }
            return temp;
        }

        /// <summary>
        /// из 17 в 23
        /// </summary>
        public static byte[] BytesToBCD(byte[] Data)
        {
            // Values above 99 become 0; otherwise tens go to the high nibble and units to the low,
            // so 45 becomes 0x45.
            byte[] temp = new byte[Data.Length];
            for (int i = 0; i < Data.Length; i++)
            {
                if (Data[i] > 99) temp[i] = 0;
                else temp[i] = (byte) (((byte) (Data[i]/10)*0x10) + (Data[i]%10));
            }
            return temp;
        }

        /// <summary>
        /// получение строки из 0/1 представляющую двоичное значение 1 байта
        /// </summary>
        public static string Byte2Bin(byte b)
        {
            // The result is always 8 characters, most significant bit first; 5 gives "00000101".
            // Callers take Substring tails of it to keep the low bits.
            return Convert.ToString(b, 2).PadLeft(8, '0');
        }

        /// <summary>
        /// получение числа из строки 0/1
        /// </summary>
        public static byte Bin2Byte(string s)
        {
            // Characters other than 0 and 1 raise FormatException, and values above 255 raise
            // OverflowException.
            return Convert.ToByte(s, 2);
        }

        #endregion

        #region CRC

        /// <summary>
        /// Uses the reflected form 0x8C of the Dallas/Maxim polynomial 0x31, processing bits LSB
        /// first with no final XOR, but starts from 0x55 rather than 0. An empty array therefore
        /// returns 0x55, and the device must use the same start value.
        /// </summary>
        public static byte CRC8_dallas(byte[] pcBlock)
        {
            byte crc = 0x55;
            int idx = 0;
            int len = pcBlock.Length;
            while (len-- > 0)
            {
                crc ^= pcBlock[idx++];
                for (int i = 8; i > 0; --i)
                    crc = ((crc & 0x01) > 0) ? (byte) ((crc >> 1) ^ 0x8C) : (byte) (crc >> 1);
            }
            return crc;
        }

        #endregion

        // Чтение конфигурации из файла
        private void mm_ReadFromFile_Click(object sender, EventArgs e)
        {
            // Only an explicit Yes continues. A cancelled dialog or a read error returns before
            // SmartMap is replaced, so the current configuration is kept.
            var dia = MessageBox.Show(
                "При чтении конфигурации имеющиеся в программе несохраненные данные будут потеряны! Продолжить?", "Внимание!!!",
                MessageBoxButtons.YesNo, MessageBoxIcon.Warning);
            if (dia != DialogResult.Yes) return;
            string fname = "";
            OpenFileDialog sdlgMain = new OpenFileDialog();
            sdlgMain.FileName = "";
            sdlgMain.Filter = "bin|*.bin";
            byte[] buf = new byte[0];
            List<string> m;
            if (sdlgMain.ShowDialog() == DialogResult.OK)
            {
                try
                {
                    fname = sdlgMain.FileName;
                    // The whole file is read into buf in one call, sized from the stream length.
                    FileStream fileStream = File.Open(fname, FileMode.Open, FileAccess.Read);
                    BinaryReader mr = new BinaryReader(fileStream, Encoding.Default);
                    buf = new byte[mr.BaseStream.Length];
                    mr.Read(buf, 0, (int)mr.BaseStream.Length);
                    mr.Close();
                    mr.Dispose();
                }
                catch
                {
                    PrintStatus("Чтение конфигурации из файла - ошибка!!!", true);
                    return;
                }
            }
            else return;
            // A fresh Map replaces the current one before decoding. Device type index 0 uses the
            // detailed decoder and LoadMap; any other index uses the DCC decoder and LoadDCCMap.
            SmartMap = new Map(false);
            if (c_TypeDev.SelectedIndex == 0)
            {
                m = SmartMap.DeCompilDetail(buf);
                // Decoding messages are only reported; loading into the form still goes ahead
                // afterwards.
                if (m.Count > 0)
                {
                    PrintStatus("При декомпиляции конфигурации возникли ошибки!", true);
                    for (int i = 0; i < m.Count; i++)
                    {
                        PrintStatus(m[i], true);
                    }
                }
                if (LoadMap())
                {
                    // On success the source is marked as a file, and the page handlers are re-run
                    // so the visible tab shows the new data.
                    RFrom = ReadFrom.File;
                    PrintStatus("Чтение конфигурации из файла - OK", false);
                    if (tc_Main.SelectedTabPage == Page_BDReader) rg_ReadSelector_SelectedIndexChanged(sender, e);
                    tc_Main_SelectedPageChanged(null, null);
                }
                else
                {
                    PrintStatus("Чтение конфигурации из файла - ошибка разбора файла!", true);
                }
            }
            else
            {
                m = SmartMap.DCC_Decompil(buf);
                if (m.Count > 0)
                {
                    PrintStatus("При декомпиляции конфигурации возникли ошибки!", true);
                    for (int i = 0; i < m.Count; i++)
                    {
                        PrintStatus(m[i], true);
                    }
                }
                // A fixed record count is set in the DCC map before it is loaded into the form.
                SmartMap.mapDCC.JurRecCount = 1897;
                if (LoadDCCMap())
                {
                    RFrom = ReadFrom.File;
                    PrintStatus("Чтение конфигурации из файла - OK", false);
                    if (tc_Main.SelectedTabPage == Page_BDReader) rg_ReadSelector_SelectedIndexChanged(sender, e);
                    tc_Main_SelectedPageChanged(null, null);
                }
                else
                {
                    PrintStatus("Чтение конфигурации из файла - ошибка разбора файла!", true);
                }
            }
        }
    }
}
