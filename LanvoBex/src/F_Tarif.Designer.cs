using System.Windows.Forms;
using DevExpress.XtraGrid;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Views.Grid;

namespace LanvoBex
{
    partial class F_Tarif
    {
        private void InitializeComponent()
        {
            g_SD = new GridControl();
            V_SD = new GridView();
            p_Tar = new Panel();
            l_Tar = new Label();
            g_Tar = new GridControl();
            V_Tar = new GridView();
            colTarif = new GridColumn();
            fl_Buttons = new FlowLayoutPanel();
            b_Close = new Button();
            b_Del = new Button();
            b_Add = new Button();
            SuspendLayout();

            V_SD.Columns.AddRange(new[] {
                new GridColumn { FieldName = "Seson", Caption = "Сезон", VisibleIndex = 0, Width = 50 },
                new GridColumn { FieldName = "TypeDay", Caption = "Тип дня", VisibleIndex = 1, Width = 55 },
                new GridColumn { FieldName = "Days", Caption = "Дни", VisibleIndex = 2, Width = 150 } });
            V_SD.RowCellClick += V_SD_RowCellClick;
            g_SD.MainView = V_SD;
            g_SD.Dock = DockStyle.Left;
            g_SD.Width = 300;

            colTarif.FieldName = "Tarif";
            colTarif.Caption = "Тариф";
            colTarif.VisibleIndex = 2;
            V_Tar.Columns.AddRange(new[] {
                new GridColumn { FieldName = "HH", Caption = "Час", VisibleIndex = 0 },
                new GridColumn { FieldName = "MM", Caption = "Минута", VisibleIndex = 1 },
                colTarif });
            V_Tar.ValidatingEditor += V_Tar_ValidatingEditor;
            g_Tar.MainView = V_Tar;
            g_Tar.Dock = DockStyle.Fill;
            l_Tar.Dock = DockStyle.Top;
            l_Tar.Text = "Переключения тарифов";
            p_Tar.Controls.Add(g_Tar);
            p_Tar.Controls.Add(l_Tar);
            p_Tar.Dock = DockStyle.Fill;

            fl_Buttons.AutoSize = true;
            fl_Buttons.Controls.AddRange(new Control[] { b_Close, b_Del, b_Add });
            fl_Buttons.Dock = DockStyle.Bottom;
            fl_Buttons.FlowDirection = FlowDirection.RightToLeft;
            b_Close.DialogResult = DialogResult.OK;
            b_Close.Text = "Закрыть";
            b_Del.Enabled = false;
            b_Del.Text = "Удалить";
            b_Del.Click += b_Del_Click;
            b_Add.Enabled = false;
            b_Add.Text = "Добавить";
            b_Add.Click += b_Add_Click;

            CancelButton = b_Close;
            ClientSize = new System.Drawing.Size(600, 360);
            Controls.Add(p_Tar);
            Controls.Add(g_SD);
            Controls.Add(fl_Buttons);
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            ResumeLayout(false);
        }

        public GridControl g_SD, g_Tar;
        private GridView V_SD, V_Tar;
        public GridColumn colTarif;
        private Panel p_Tar;
        private Label l_Tar;
        private FlowLayoutPanel fl_Buttons;
        private Button b_Close, b_Del, b_Add;
    }
}
