using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using Argo;

namespace LanvoBex
{
    /// <summary>
    /// Импорт фреймов из шаблона: выбор устройства (таблица TDevices) и значения подстановок %имя%
    /// из его фреймов (таблица Frames). FMain по OK берет устройство по cb_Devices.SelectedIndex и
    /// заменяет в TX/RX каждое %[2]% значением [1] строки Gr_Params (FMain.FindReplaceShablon).
    /// </summary>
    public partial class F_FramesImport : Form
    {
        private DataSet DS;

        public F_FramesImport(DataSet dsFr)
        {
            InitializeComponent();
            DS = dsFr;
            DataTable dev = DS.Tables["TDevices"];
            if (dev == null) return;
            // A device is shown by its first column other than Id (its name), or by Id if it has none.
            DataColumn name = dev.Columns.Cast<DataColumn>().FirstOrDefault(c => c.ColumnName != "Id") ?? dev.Columns["Id"];
            foreach (DataRow r in dev.Rows)
                cb_Devices.Items.Add(r[name].ToString());
            if (cb_Devices.Items.Count > 0) cb_Devices.SelectedIndex = 0;
        }

        // One row per placeholder of the device's frames, in order of appearance: [0] "%name%", [1] value, [2] name.
        private void cb_Devices_SelectedIndexChanged(object sender, EventArgs e)
        {
            Gr_Params.Rows.Clear();
            if (cb_Devices.SelectedIndex < 0 || DS.Tables["Frames"] == null) return;
            DataRow dev = DS.Tables["TDevices"].Rows[cb_Devices.SelectedIndex];
            List<string> names = new List<string>();
            foreach (DataRow f in DS.Tables["Frames"].Select("Id_Dev=" + dev["Id"]))
                foreach (string col in new[] { "TX", "RX" })
                    foreach (Match m in Regex.Matches(Utils.Hex_ASCII_Encoding.HEX2ASCII(f[col].ToString()), @"%(\w+)%"))
                        if (!names.Contains(m.Groups[1].Value)) names.Add(m.Groups[1].Value);
            foreach (string n in names)
                Gr_Params.Rows.Add("%" + n + "%", null, n);
        }
    }
}
