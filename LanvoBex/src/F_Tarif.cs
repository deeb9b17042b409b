/*
 * Edits a tariff schedule held in DataTables: picking a season/day-type pair in g_SD filters g_Tar
 * to that pair's switch rows. Seson and TypeDay keep the chosen pair for the add handler. Add and
 * Delete stay disabled until a pair is chosen.
 */
using System;
using System.Data;
using System.Windows.Forms;
using DevExpress.XtraEditors.Controls;
using DevExpress.XtraGrid.Views.Base;
using DevExpress.XtraGrid.Views.Grid;

namespace LanvoBex
{
    /// <summary>
    /// Тарифное расписание. g_SD (Data.SesDays) перечисляет пары сезон/тип дня, g_Tar (Data.Tariffing)
    /// показывает переключения тарифов выбранной пары; правка идет прямо в таблице Data.Tariffing.
    /// </summary>
    public partial class F_Tarif : Form
    {
        /// <summary>
        /// The pair last picked in g_SD; new tariff rows are stamped with it.
        /// </summary>
        private int Seson, TypeDay;

        public F_Tarif(byte TarifCount, FMain fm)
        {
            InitializeComponent();
            Text = "Тарифное расписание (тарифов: " + TarifCount + ")";
        }

        // FMain fills SesDays after the constructor, so the first pair is chosen when the form is shown.
        protected override void OnShown(EventArgs e)
        {
            base.OnShown(e);
            SelectPair(0);
        }

        private void V_SD_RowCellClick(object sender, RowCellClickEventArgs e)
        {
            SelectPair(e.RowHandle);
        }

        private void SelectPair(int rowHandle)
        {
            DataRow r = V_SD.GetDataRow(rowHandle);
            // An invalid handle, such as 0 on an empty list, gives null, so the pair and the
            // buttons stay unchanged.
            if (r == null) return;
            Seson = Convert.ToInt32(r["Seson"]);
            TypeDay = Convert.ToInt32(r["TypeDay"]);
            l_Tar.Text = "Сезон " + Seson + ", тип дня " + TypeDay + " (" + r["Days"] + ")";
            // Seson 2, TypeDay 1 gives "Seson=2 AND TypeDay=1"; rows of other pairs stay in the
            // table, only hidden.
            V_Tar.ActiveFilterString = "Seson=" + Seson + " AND TypeDay=" + TypeDay;
            b_Add.Enabled = b_Del.Enabled = true;
        }

        private void b_Add_Click(object sender, EventArgs e)
        {
            // The row goes to the table, not the view, and stays visible only because it carries
            // the current pair.
            DataTable t = (DataTable)g_Tar.DataSource;
            DataRow r = t.NewRow();
            r["Seson"] = Seson;
            r["TypeDay"] = TypeDay;
            r["Tarif"] = 1;
            r["HH"] = 0;
            r["MM"] = 0;
            t.Rows.Add(r);
        }

        private void b_Del_Click(object sender, EventArgs e)
        {
            DataRow r = V_Tar.GetDataRow(V_Tar.FocusedRowHandle);
            // Rows.Remove drops the row from the table at once instead of marking it deleted.
            if (r != null) r.Table.Rows.Remove(r);
        }

        // Hour 0..23, minute 0..59.
        private void V_Tar_ValidatingEditor(object sender, BaseContainerValidateEditorEventArgs e)
        {
            string f = ((ColumnView)sender).FocusedColumn.FieldName;
            int v;
            // Other columns are not checked; "24" in HH or any non-number fails.
            if (f == "HH" || f == "MM")
                e.Valid = int.TryParse(Convert.ToString(e.Value), out v) && v >= 0 && v <= (f == "HH" ? 23 : 59);
        }
    }
}
