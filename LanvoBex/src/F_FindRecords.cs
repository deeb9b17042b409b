using System;
using System.Windows.Forms;
using Argo;
using Argo.Devices.SmartOn;
using Argo.Protocols;

namespace LanvoBex
{
    /// <summary>
    /// Поиск записей объекта архива (база, журнал или журнал DLMS) по интервалу даты/времени.
    /// Устройство находит записи (FindDBRecords), найденные читаются как в FMain.b_ReadBD_Click (ReadDBRecords)
    /// и показываются индексом и датой/временем записи.
    /// </summary>
    public partial class F_FindRecords : Form
    {
        private FMain FM;
        private int Src;
        private byte Obj;
        private int LenRec, LenHead = 6, RingSize;

        // Records per ReadDBRecords request are limited as in FMain (BufferSize / record length), with FMain's default buffer.
        private const int BufSize = 300;

        /// <param name="src">0 база, 1 журнал, 2 журнал DLMS (rg_ReadSelector).</param>
        /// <param name="obj">Индекс объекта (Ind).</param>
        public F_FindRecords(FMain fm, Map map, int src, byte obj)
        {
            InitializeComponent();
            FM = fm;
            Src = src;
            Obj = obj;
            string name;
            switch (src)
            {
                case 1:
                    name = "Журнал №";
                    Map.Jurnal j = map.Bl_E.LJurnals.Find(x => x.Ind == obj);
                    // 9-byte records, 13 with the run-time counter (JurType 1), as in FMain.list_objects_SelectedIndexChanged.
                    if (j != null) { LenRec = map.Bl_E.JurType == 0 ? 9 : 13; RingSize = j.RecCount; }
                    break;
                case 2:
                    name = "Журнал DLMS №";
                    Map.Jurnal2 j2 = map.Bl_E.LJurnals2.Find(x => x.Ind == obj);
                    if (j2 != null) { LenRec = j2.LenRec; RingSize = j2.RecCount; }
                    break;
                default:
                    name = "База №";
                    Map.BD b = map.Bl_E.LBD.Find(x => x.Ind == obj);
                    if (b != null) { LenRec = b.LenRec; LenHead = b.LenHead; RingSize = b.CountAll; }
                    break;
            }
            Text = "Поиск записей: " + name + (obj + 1);
            b_Find.Enabled = LenRec > LenHead && RingSize > 0;
            dt_From.Value = DateTime.Today;
            dt_To.Value = DateTime.Today.AddDays(1).AddSeconds(-1);
        }

        private static byte[] BCDTime(DateTime t)
        {
            return FMain.BytesToBCD(new byte[] { (byte)(t.Year % 100), (byte)t.Month, (byte)t.Day, (byte)t.Hour, (byte)t.Minute, (byte)t.Second });
        }

        // FindDBRecords: [src][obj][from: yy mm dd hh mi ss, BCD][to: the same] -> [u16 index of the first record][u16 count];
        // code 4 when no record falls in the interval. The records in the ring are in time order, so the found ones follow
        // each other from the first index. They are then read with ReadDBRecords [src][obj][start u16][count i16]
        // -> [u16 first index][count records], each record ending in its CRC8.
        private void b_Find_Click(object sender, EventArgs e)
        {
            G_Found.Rows.Clear();
            if (!FM.OpenCon()) return;
            try
            {
                byte[] par = new byte[14];
                par[0] = (byte)Src;
                par[1] = Obj;
                BCDTime(dt_From.Value).CopyTo(par, 2);
                BCDTime(dt_To.Value).CopyTo(par, 8);
                Bin2 ans = FM.GetAnswer(FM.CreateNewCom(FMain.Commands.FindDBRecords, par));
                if (!FM.AnalAnswer(ans, "Поиск записей", 4)) return;
                int first = BitConverter.ToUInt16(ans.Data, 0), count = BitConverter.ToUInt16(ans.Data, 2);
                int perRequest = Math.Max(1, (BufSize - 2) / LenRec);
                for (int done = 0; done < count; )
                {
                    int n = Math.Min(perRequest, count - done);
                    ushort start = (ushort)((first + done) % RingSize);
                    par = new byte[] { (byte)Src, Obj, (byte)start, (byte)(start >> 8), (byte)n, (byte)(n >> 8) };
                    ans = FM.GetAnswer(FM.CreateNewCom(FMain.Commands.ReadDBRecords, par));
                    if (!FM.AnalAnswer(ans, "Чтение найденных записей", 2 + n * LenRec)) return;
                    int ind = BitConverter.ToUInt16(ans.Data, 0);
                    for (int k = 0; k < n; k++)
                        AddRecord((ind + k) % RingSize, ans.Data, 2 + k * LenRec);
                    done += n;
                }
                FM.PrintStatus("Поиск записей: найдено " + count);
            }
            finally
            {
                FM.IoStream.Close();
            }
        }

        private void AddRecord(int ind, byte[] data, int pos)
        {
            byte[] rec = new byte[LenRec - 1];
            Array.Copy(data, pos, rec, 0, rec.Length);
            byte[] head = new byte[LenHead];
            Array.Copy(rec, head, LenHead);
            G_Found.Rows.Add(ind, data[pos + LenRec - 1] == FMain.CRC8_dallas(rec) ? Utils.Get_StrBDDateTimeRecord(head) : "Данные в записи не достоверны");
        }
    }
}
