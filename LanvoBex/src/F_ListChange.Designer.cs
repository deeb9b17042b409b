using System.Windows.Forms;
using DevExpress.XtraGrid;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Views.Grid;

namespace LanvoBex
{
    partial class F_ListChange
    {
        private void InitializeComponent()
        {
            tl_Main = new TableLayoutPanel();
            G_Ses = new GridControl();
            G_Hol = new GridControl();
            G_Spec = new GridControl();
            V_Ses = new GridView();
            V_Hol = new GridView();
            V_Spec = new GridView();
            colTypeDay = new GridColumn();
            b_Close = new Button();
            SuspendLayout();

            tl_Main.ColumnCount = 3;
            tl_Main.RowCount = 3;
            for (int i = 0; i < 3; i++) tl_Main.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 33.3F));
            tl_Main.RowStyles.Add(new RowStyle(SizeType.AutoSize));
            tl_Main.RowStyles.Add(new RowStyle(SizeType.Percent, 100F));
            tl_Main.RowStyles.Add(new RowStyle(SizeType.AutoSize));
            tl_Main.Dock = DockStyle.Fill;
            AddList(0, "Начала сезонов", G_Ses, V_Ses, null);
            AddList(1, "Праздничные дни", G_Hol, V_Hol, null);
            colTypeDay.FieldName = "TypeDay";
            colTypeDay.Caption = "Тип дня";
            colTypeDay.VisibleIndex = 2;
            colTypeDay.Width = 55;
            AddList(2, "Особые дни", G_Spec, V_Spec, colTypeDay);

            b_Close.Dock = DockStyle.Bottom;
            b_Close.DialogResult = DialogResult.OK;
            b_Close.Text = "Закрыть";

            CancelButton = b_Close;
            ClientSize = new System.Drawing.Size(640, 360);
            Controls.Add(tl_Main);
            Controls.Add(b_Close);
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            Text = "Сезоны, праздники и особые дни";
            ResumeLayout(false);
        }

        // One column of the form: caption, grid (M, D and the extra column, if any), Add/Delete buttons.
        private void AddList(int col, string caption, GridControl grid, GridView view, GridColumn extra)
        {
            var add = new Button { Text = "Добавить", Tag = grid, AutoSize = true };
            var del = new Button { Text = "Удалить", Tag = grid, AutoSize = true };
            add.Click += b_Add_Click;
            del.Click += b_Del_Click;
            var buttons = new FlowLayoutPanel { AutoSize = true, Dock = DockStyle.Fill };
            buttons.Controls.AddRange(new Control[] { add, del });
            view.Columns.AddRange(new[] {
                new GridColumn { FieldName = "M", Caption = "Месяц", VisibleIndex = 0, Width = 55 },
                new GridColumn { FieldName = "D", Caption = "День", VisibleIndex = 1, Width = 55 } });
            if (extra != null) view.Columns.AddRange(new[] { extra });
            view.ValidatingEditor += V_ValidatingEditor;
            grid.MainView = view;
            grid.Dock = DockStyle.Fill;
            tl_Main.Controls.Add(new Label { Text = caption, AutoSize = true }, col, 0);
            tl_Main.Controls.Add(grid, col, 1);
            tl_Main.Controls.Add(buttons, col, 2);
        }

        private TableLayoutPanel tl_Main;
        public GridControl G_Ses, G_Hol, G_Spec;
        private GridView V_Ses, V_Hol, V_Spec;
        public GridColumn colTypeDay;
        private Button b_Close;
    }
}
