using System;
using System.Data;
using System.Windows.Forms;
using DevExpress.XtraEditors.Controls;
using DevExpress.XtraGrid;
using DevExpress.XtraGrid.Views.Base;

namespace LanvoBex
{
    /// <summary>
    /// Списки начал сезонов, праздников и особых дней. FMain привязывает таблицы Data.Sesons, Data.Holiday
    /// и Data.SpecialDay к гридам и после закрытия берет dS обратно: правка идет прямо в таблицах.
    /// </summary>
    public partial class F_ListChange : Form
    {
        public ScheduleDataSet dS;

        public F_ListChange()
        {
            InitializeComponent();
        }

        // Each Add/Delete button has its grid in Tag. A new row is 1 January (type of day 1 for a special day).
        private void b_Add_Click(object sender, EventArgs e)
        {
            DataTable t = (DataTable)((GridControl)((Control)sender).Tag).DataSource;
            DataRow r = t.NewRow();
            r["M"] = 1;
            r["D"] = 1;
            if (t.Columns.Contains("TypeDay")) r["TypeDay"] = 1;
            t.Rows.Add(r);
        }

        private void b_Del_Click(object sender, EventArgs e)
        {
            ColumnView v = (ColumnView)((GridControl)((Control)sender).Tag).MainView;
            DataRow r = v.GetDataRow(v.FocusedRowHandle);
            // Removed, not only marked deleted: FMain counts Rows.Count afterwards.
            if (r != null) r.Table.Rows.Remove(r);
        }

        // Month 1..12, day 1..31.
        private void V_ValidatingEditor(object sender, BaseContainerValidateEditorEventArgs e)
        {
            string f = ((ColumnView)sender).FocusedColumn.FieldName;
            int v;
            if (f == "M" || f == "D")
                e.Valid = int.TryParse(Convert.ToString(e.Value), out v) && v >= 1 && v <= (f == "M" ? 12 : 31);
        }
    }
}
