// Stand-in for the DevExpress WinForms controls: the grid (DevExpress.XtraGrid). A GridControl shows its
// MainView in a DataGridView; the view filters and sorts its own DataView of the bound table.
using System;
using System.Collections;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Windows.Forms;
using DevExpress.Data;
using DevExpress.Utils;
using DevExpress.XtraEditors.Controls;
using DevExpress.XtraEditors.Repository;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Views.Base;
using DevExpress.XtraGrid.Views.Grid;
using DevExpressStandIn;

namespace DevExpress.XtraGrid
{
    /// <summary>
    /// Grid bound to a DataTable, a DataView or a DataSet (with DataMember). Row handles are the row
    /// positions in the view as shown (sorted and filtered).
    /// </summary>
    public class GridControl : Control, ISupportInitialize
    {
        internal readonly DataGridView Grid = new DataGridView();
        object dataSource;
        string dataMember = "";
        BaseView mainView;

        public GridControl()
        {
            Grid.Dock = DockStyle.Fill;
            Grid.AutoGenerateColumns = false;
            Grid.AllowUserToAddRows = false;
            Grid.AllowUserToDeleteRows = false;
            Grid.MultiSelect = false;
            // A value the table cannot take is dropped without the DataGridView's message box.
            Grid.DataError += (s, e) => e.ThrowException = false;
            Grid.CellMouseClick += (s, e) => (mainView as GridView)?.OnCellClick(e);
            Grid.CellFormatting += (s, e) => (mainView as ColumnView)?.OnCellFormatting(e);
            Grid.CellValidating += (s, e) => (mainView as ColumnView)?.OnCellValidating(e);
            Controls.Add(Grid);
            ViewCollection = new ViewRepositoryCollection(this);
            MainView = new GridView();
        }

        protected override System.Drawing.Size DefaultSize => new System.Drawing.Size(400, 200);

        public object DataSource { get => dataSource; set { dataSource = value; Bind(); } }
        public string DataMember { get => dataMember; set { dataMember = value ?? ""; Bind(); } }

        public BaseView MainView
        {
            get => mainView;
            set
            {
                mainView = value;
                if (value != null) value.GridControl = this;
                Bind();
            }
        }

        public ViewRepositoryCollection ViewCollection { get; }
        public RepositoryItemCollection RepositoryItems { get; } = new RepositoryItemCollection();

        /// <summary>The bound table or list, the DataSet resolved through DataMember (or its first table).</summary>
        internal object ResolvedSource
        {
            get
            {
                if (!(dataSource is DataSet ds)) return dataSource;
                if (dataMember != "" && ds.Tables.Contains(dataMember)) return ds.Tables[dataMember];
                return ds.Tables.Count > 0 ? ds.Tables[0] : null;
            }
        }

        void Bind()
        {
            if (mainView is ColumnView view) view.Bind();
            else Grid.DataSource = ResolvedSource;
        }

        /// <summary>
        /// Empty in this stub, so each designer-time property set rebinds the grid or rebuilds its
        /// columns at once; DevExpress holds such updates until EndInit.
        /// </summary>
        void ISupportInitialize.BeginInit() { }
        void ISupportInitialize.EndInit() { }
    }

    public class ViewRepositoryCollection : CollectionBase
    {
        readonly GridControl owner;

        internal ViewRepositoryCollection(GridControl owner) { this.owner = owner; }

        public BaseView this[int index] => (BaseView)List[index];

        public void Add(BaseView view)
        {
            if (!List.Contains(view)) List.Add(view);
            view.GridControl = owner;
        }

        public void AddRange(BaseView[] views)
        {
            foreach (BaseView v in views) Add(v);
        }
    }
}

namespace DevExpress.XtraGrid.Columns
{
    /// <summary>
    /// Column of a view. A column is shown while VisibleIndex >= 0 (Visible); a new column is hidden until
    /// Visible = true or VisibleIndex is set. Visible indexes stay 0..n-1 in display order.
    /// </summary>
    public class GridColumn : Component
    {
        internal ColumnView View;
        internal int visibleIndex = -1;
        internal DataGridViewColumn Shown;
        string name = "", fieldName = "", caption = "";
        int width = 75;
        RepositoryItem columnEdit;

        public string Name { get => name; set { name = value ?? ""; View?.UpdateLayout(); } }
        public string FieldName { get => fieldName; set { fieldName = value ?? ""; View?.BuildColumns(); } }
        public string Caption { get => caption; set { caption = value ?? ""; View?.UpdateLayout(); } }
        public int Width { get => width; set { width = value; View?.UpdateLayout(); } }

        /// <summary>A RepositoryItemComboBox makes the cells drop-down lists of its items.</summary>
        public RepositoryItem ColumnEdit { get => columnEdit; set { columnEdit = value; View?.BuildColumns(); } }

        public bool Visible
        {
            get => visibleIndex >= 0;
            set { if (value != Visible) VisibleIndex = value ? int.MaxValue : -1; }
        }

        /// <summary>Position among the shown columns; a negative value hides the column.</summary>
        public int VisibleIndex
        {
            get => visibleIndex;
            set
            {
                if (View == null) visibleIndex = value < 0 ? -1 : value;
                else
                {
                    View.Columns.MoveVisible(this, value);
                    View.BuildColumns();
                }
            }
        }
    }

    public class GridColumnCollection : CollectionBase
    {
        readonly ColumnView view;

        internal GridColumnCollection(ColumnView view) { this.view = view; }

        public GridColumn this[int index] => (GridColumn)InnerList[index];

        /// <summary>The column of that field name (or, failing that, of that Name); null if none.</summary>
        public GridColumn this[string fieldName] =>
            InnerList.Cast<GridColumn>().FirstOrDefault(c => c.FieldName == fieldName)
            ?? InnerList.Cast<GridColumn>().FirstOrDefault(c => c.Name == fieldName);

        public void AddRange(GridColumn[] columns)
        {
            foreach (GridColumn c in columns)
            {
                c.View = view;
                InnerList.Add(c);
            }
            Renumber();
            view.BuildColumns();
        }

        /// <summary>Takes the column out of the shown ones and, for index >= 0, puts it back at that position.</summary>
        internal void MoveVisible(GridColumn column, int index)
        {
            var shown = InnerList.Cast<GridColumn>().Where(c => c != column && c.visibleIndex >= 0)
                .OrderBy(c => c.visibleIndex).ToList();
            column.visibleIndex = -1;
            if (index >= 0) shown.Insert(Math.Min(index, shown.Count), column);
            for (int i = 0; i < shown.Count; i++) shown[i].visibleIndex = i;
        }

        void Renumber()
        {
            var shown = InnerList.Cast<GridColumn>().Where(c => c.visibleIndex >= 0).OrderBy(c => c.visibleIndex).ToList();
            for (int i = 0; i < shown.Count; i++) shown[i].visibleIndex = i;
        }

        protected override void OnRemoveComplete(int index, object value)
        {
            ((GridColumn)value).View = null;
            Renumber();
            view.BuildColumns();
        }

        protected override void OnClear()
        {
            foreach (GridColumn c in InnerList) c.View = null;
        }

        protected override void OnClearComplete() => view.BuildColumns();
    }

    public class GridColumnSortInfo
    {
        internal readonly GridColumn Column;
        internal readonly ColumnSortOrder SortOrder;

        public GridColumnSortInfo(GridColumn column, ColumnSortOrder sortOrder)
        {
            Column = column;
            SortOrder = sortOrder;
        }
    }

    public class GridColumnSortInfoCollection : CollectionBase
    {
        readonly ColumnView view;

        internal GridColumnSortInfoCollection(ColumnView view) { this.view = view; }

        public void ClearAndAddRange(GridColumnSortInfo[] sortInfos)
        {
            InnerList.Clear();
            InnerList.AddRange(sortInfos);
            view.ApplySort();
        }

        protected override void OnClearComplete() => view.ApplySort();
    }

    /// <summary>Filter of one column: a filter expression ("[Field] = 5") and its display text.</summary>
    public class ColumnFilterInfo
    {
        internal readonly string FilterString;

        /// <summary>
        /// The display text is dropped in this stub and only the expression is kept; DevExpress
        /// keeps it as the filter's DisplayText.
        /// </summary>
        public ColumnFilterInfo(string filterString, string displayText) { FilterString = filterString ?? ""; }
    }
}

namespace DevExpress.XtraGrid.Views.Base
{
    public class BaseView : Component, ISupportInitialize
    {
        public GridControl GridControl { get; set; }
        public string Name { get; set; } = "";

        /// <summary>Raised when the user has changed a cell and leaves it; Valid = false keeps the user in the cell.</summary>
        public event BaseContainerValidateEditorEventHandler ValidatingEditor;

        internal void RaiseValidatingEditor(BaseContainerValidateEditorEventArgs e) => ValidatingEditor?.Invoke(this, e);

        void ISupportInitialize.BeginInit() { }
        void ISupportInitialize.EndInit() { }
    }

    /// <summary>
    /// A view of a table: columns, sort order, filter and row handles. With no columns of its own when
    /// bound, it takes one column per table column.
    /// </summary>
    public class ColumnView : BaseView
    {
        const int InvalidRowHandle = int.MinValue;
        DataView data;
        object bound;
        string sourceFilter = "", sourceSort = "";

        public ColumnView()
        {
            Columns = new GridColumnCollection(this);
            SortInfo = new GridColumnSortInfoCollection(this);
            ActiveFilter = new ViewFilter(this);
        }

        public GridColumnCollection Columns { get; }
        public GridColumnSortInfoCollection SortInfo { get; }
        public ViewFilter ActiveFilter { get; }

        /// <summary>The filter as an expression; setting it replaces ActiveFilter.</summary>
        public string ActiveFilterString
        {
            get => ActiveFilter.Expression;
            set
            {
                ActiveFilter.InnerClear();
                // The expression goes to DataView.RowFilter unchanged, so only text that
                // DataView's filter syntax accepts works here; DevExpress parses its own criteria
                // language, whose functions DataView does not know.
                if (!string.IsNullOrEmpty(value)) ActiveFilter.Add(new ViewColumnFilterInfo(null, new ColumnFilterInfo(value, "")));
                else ApplyFilter();
            }
        }

        public event CustomColumnDisplayTextEventHandler CustomColumnDisplayText;

        DataGridView Grid => GridControl != null && GridControl.MainView == this ? GridControl.Grid : null;

        public int RowCount => data?.Count ?? Grid?.RowCount ?? 0;

        public DataRow GetDataRow(int rowHandle) =>
            data != null && rowHandle >= 0 && rowHandle < data.Count ? data[rowHandle].Row : null;

        public object GetRowCellValue(int rowHandle, string fieldName)
        {
            DataRow row = GetDataRow(rowHandle);
            return row != null && row.Table.Columns.Contains(fieldName) ? row[fieldName] : null;
        }

        /// <summary>The row of the current cell; the first row while no cell is current.</summary>
        public int FocusedRowHandle
        {
            get
            {
                int row = Grid?.CurrentCellAddress.Y ?? -1;
                if (row >= 0 && row < RowCount) return row;
                return RowCount > 0 ? 0 : InvalidRowHandle;
            }
        }

        public GridColumn FocusedColumn => Grid?.CurrentCell?.OwningColumn?.Tag as GridColumn;

        internal void Bind()
        {
            DataGridView grid = Grid;
            if (grid == null) return;
            object source = GridControl.ResolvedSource;
            data = null;
            sourceFilter = sourceSort = "";
            if (source is DataView v)
            {
                data = new GridDataView(GridControl, v.Table, v.RowFilter, v.Sort, v.RowStateFilter);
                sourceFilter = v.RowFilter ?? "";
                sourceSort = v.Sort ?? "";
            }
            else if (source is DataTable t) data = new GridDataView(GridControl, t, "", "", DataViewRowState.CurrentRows);
            bound = (object)data ?? source;
            ApplySort();
            ApplyFilter();
            if (data != null && Columns.Count == 0)
                Columns.AddRange(data.Table.Columns.Cast<DataColumn>().Select((c, i) =>
                    new GridColumn { FieldName = c.ColumnName, Caption = c.Caption, Name = "col" + c.ColumnName, VisibleIndex = i }).ToArray());
            else BuildColumns();
        }

        /// <summary>
        /// Makes the DataGridView's columns from Columns, in display order (shown ones by VisibleIndex, then
        /// the hidden ones): Mono's DataGridView does not reorder columns by DisplayIndex reliably.
        /// </summary>
        internal void BuildColumns()
        {
            DataGridView grid = Grid;
            if (grid == null) return;
            grid.DataSource = null;
            grid.Columns.Clear();
            foreach (GridColumn c in Columns.Cast<GridColumn>().OrderBy(c => c.visibleIndex < 0 ? int.MaxValue : c.visibleIndex))
            {
                Type type = data != null && data.Table.Columns.Contains(c.FieldName) ? data.Table.Columns[c.FieldName].DataType : null;
                DataGridViewColumn dc;
                // Only a RepositoryItemComboBox changes the cell editor here. Any other ColumnEdit
                // is ignored, and the cell stays a text box (a check box for a bool field).
                // DevExpress edits the cell with whatever repository item is assigned.
                if (c.ColumnEdit is RepositoryItemComboBox combo)
                {
                    var cc = new DataGridViewComboBoxColumn();
                    foreach (object item in combo.Items) cc.Items.Add(ToType(item, type));
                    dc = cc;
                }
                else if (type == typeof(bool)) dc = new DataGridViewCheckBoxColumn();
                else dc = new DataGridViewTextBoxColumn();
                dc.Tag = c;
                dc.DataPropertyName = c.FieldName;
                c.Shown = dc;
                grid.Columns.Add(dc);
            }
            // Mono's DataGridView fails to paint when it has no columns and little room.
            grid.Visible = grid.Columns.Count > 0;
            UpdateLayout();
            grid.DataSource = bound;
        }

        static object ToType(object value, Type type)
        {
            try { return type == null ? value : Convert.ChangeType(value, type); }
            catch (Exception) { return value; }
        }

        /// <summary>Applies the columns' names, captions, widths and visibility.</summary>
        internal void UpdateLayout()
        {
            if (Grid == null) return;
            foreach (GridColumn c in Columns)
            {
                DataGridViewColumn dc = c.Shown;
                if (dc == null || dc.DataGridView != Grid) continue;
                dc.Name = c.Name;
                dc.HeaderText = c.Caption != "" ? c.Caption : c.FieldName;
                dc.Width = c.Width;
                dc.Visible = c.Visible;
            }
        }

        /// <summary>Sorts by SortInfo; with no SortInfo, as the bound DataView was sorted.</summary>
        internal void ApplySort()
        {
            if (data == null) return;
            data.Sort = SortInfo.Count == 0 ? sourceSort : string.Join(", ", SortInfo.Cast<GridColumnSortInfo>()
                .Where(s => s.Column != null && s.SortOrder != ColumnSortOrder.None && data.Table.Columns.Contains(s.Column.FieldName))
                .Select(s => "[" + s.Column.FieldName + "]" + (s.SortOrder == ColumnSortOrder.Descending ? " DESC" : " ASC")));
        }

        internal void ApplyFilter()
        {
            if (data == null) return;
            string f = ActiveFilter.Expression;
            data.RowFilter = sourceFilter == "" ? f : f == "" ? sourceFilter : "(" + sourceFilter + ") AND (" + f + ")";
        }

        GridColumn ColumnAt(int index) => index >= 0 && index < Grid.Columns.Count ? Grid.Columns[index].Tag as GridColumn : null;

        internal virtual void OnCellFormatting(DataGridViewCellFormattingEventArgs e)
        {
            GridColumn column = ColumnAt(e.ColumnIndex);
            if (CustomColumnDisplayText == null || column == null || data == null || e.RowIndex < 0 || e.RowIndex >= data.Count
                || !(column.Shown is DataGridViewTextBoxColumn)) return;
            string text = Convert.ToString(e.Value);
            var a = new CustomColumnDisplayTextEventArgs(column, data.Table.Rows.IndexOf(data[e.RowIndex].Row), e.Value, text);
            CustomColumnDisplayText(this, a);
            if (a.DisplayText == text) return;
            e.Value = a.DisplayText;
            e.FormattingApplied = true;
        }

        /// <summary>Raises ValidatingEditor when the user leaves a cell whose text was changed.</summary>
        internal void OnCellValidating(DataGridViewCellValidatingEventArgs e)
        {
            DataGridView grid = Grid;
            if (grid == null || !grid.IsCurrentCellInEditMode
                || Convert.ToString(e.FormattedValue) == Convert.ToString(grid.Rows[e.RowIndex].Cells[e.ColumnIndex].FormattedValue)) return;
            var a = new BaseContainerValidateEditorEventArgs(e.FormattedValue);
            RaiseValidatingEditor(a);
            grid.Rows[e.RowIndex].Cells[e.ColumnIndex].ErrorText = a.Valid ? "" : a.ErrorText != "" ? a.ErrorText : "Invalid Value";
            e.Cancel = !a.Valid;
        }
    }

    /// <summary>The view's filter: the column filters, all of which a row must pass.</summary>
    public class ViewFilter : CollectionBase
    {
        readonly ColumnView view;

        internal ViewFilter(ColumnView view) { this.view = view; }

        public void Add(ViewColumnFilterInfo filter) => List.Add(filter);

        internal string Expression => string.Join(" AND ", InnerList.Cast<ViewColumnFilterInfo>()
            .Select(f => f.Filter.FilterString).Where(s => s != "").Select(s => InnerList.Count > 1 ? "(" + s + ")" : s));

        internal void InnerClear() => InnerList.Clear();

        protected override void OnInsertComplete(int index, object value) => view.ApplyFilter();
        protected override void OnRemoveComplete(int index, object value) => view.ApplyFilter();
        protected override void OnClearComplete() => view.ApplyFilter();
    }

    public class ViewColumnFilterInfo
    {
        internal readonly ColumnFilterInfo Filter;

        /// <summary>
        /// The column argument is ignored in this stub and only the filter expression is kept;
        /// DevExpress records which column the filter belongs to.
        /// </summary>
        public ViewColumnFilterInfo(GridColumn column, ColumnFilterInfo filter) { Filter = filter; }
    }

    public class CustomColumnDisplayTextEventArgs : EventArgs
    {
        public CustomColumnDisplayTextEventArgs(GridColumn column, int listSourceRowIndex, object value, string displayText)
        {
            Column = column;
            ListSourceRowIndex = listSourceRowIndex;
            Value = value;
            DisplayText = displayText;
        }

        public GridColumn Column { get; }
        /// <summary>Index of the row in the bound table.</summary>
        public int ListSourceRowIndex { get; }
        public object Value { get; }
        public string DisplayText { get; set; }
    }

    public delegate void CustomColumnDisplayTextEventHandler(object sender, CustomColumnDisplayTextEventArgs e);
}

namespace DevExpress.XtraGrid.Views.Grid
{
    public class GridView : ColumnView
    {
        public event RowCellClickEventHandler RowCellClick;
        /// <summary>Raised for each row painted; colours set on e.Appearance paint the row.</summary>
        public event RowStyleEventHandler RowStyle;

        internal void OnCellClick(DataGridViewCellMouseEventArgs e)
        {
            if (e.RowIndex < 0 || e.ColumnIndex < 0 || e.RowIndex >= RowCount) return;
            RowCellClick?.Invoke(this, new RowCellClickEventArgs(e, e.RowIndex, GridControl.Grid.Columns[e.ColumnIndex].Tag as GridColumn));
        }

        internal override void OnCellFormatting(DataGridViewCellFormattingEventArgs e)
        {
            base.OnCellFormatting(e);
            // Here RowStyle is raised from cell formatting, so once for every cell of a row and
            // again on each repaint; DevExpress raises it once per row.
            if (RowStyle == null || e.RowIndex < 0 || e.RowIndex >= RowCount) return;
            var a = new RowStyleEventArgs(e.RowIndex);
            RowStyle(this, a);
            // Only BackColor and ForeColor are applied, so BackColor2 and a gradient have no
            // effect in this stub, unlike DevExpress, which paints the gradient.
            if (!a.Appearance.BackColor.IsEmpty) e.CellStyle.BackColor = a.Appearance.BackColor;
            if (!a.Appearance.ForeColor.IsEmpty) e.CellStyle.ForeColor = a.Appearance.ForeColor;
        }
    }

    public class RowCellClickEventArgs : MouseEventArgs
    {
        public RowCellClickEventArgs(MouseEventArgs e, int rowHandle, GridColumn column)
            : base(e.Button, e.Clicks, e.X, e.Y, e.Delta)
        {
            RowHandle = rowHandle;
            Column = column;
        }

        public int RowHandle { get; }
        public GridColumn Column { get; }
    }

    public delegate void RowCellClickEventHandler(object sender, RowCellClickEventArgs e);

    public class RowStyleEventArgs : EventArgs
    {
        public RowStyleEventArgs(int rowHandle) { RowHandle = rowHandle; }

        public int RowHandle { get; }
        public AppearanceObject Appearance { get; } = new AppearanceObject();
    }

    public delegate void RowStyleEventHandler(object sender, RowStyleEventArgs e);
}

namespace DevExpressStandIn
{
    /// <summary>
    /// The view's rows. A row that an edit moves to another sorted position is reported to the
    /// DataGridView as a reset after the current UI step: Mono's DataGridView fails when a row moves
    /// while it changes the current cell.
    /// </summary>
    internal class GridDataView : DataView
    {
        readonly Control owner;
        bool resetPosted;

        public GridDataView(Control owner, DataTable table, string rowFilter, string sort, DataViewRowState rowState)
            : base(table, rowFilter, sort, rowState)
        {
            this.owner = owner;
        }

        protected override void OnListChanged(ListChangedEventArgs e)
        {
            if (e.ListChangedType != ListChangedType.ItemMoved || !owner.IsHandleCreated)
            {
                base.OnListChanged(e);
                return;
            }
            if (resetPosted) return;
            resetPosted = true;
            owner.BeginInvoke(new Action(() =>
            {
                resetPosted = false;
                base.OnListChanged(new ListChangedEventArgs(ListChangedType.Reset, -1));
            }));
        }
    }
}
