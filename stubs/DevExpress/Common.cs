// Stand-in for the DevExpress WinForms controls: small shared types (DevExpress.Utils, DevExpress.Data,
// DevExpress.XtraPrinting.Native) and the stand-in's own internal helper interface.
using System;
using System.Drawing;
using System.Windows.Forms;

namespace DevExpress.Utils
{
    public enum DefaultBoolean { True, False, Default }

    /// <summary>Colours a control or a grid row is painted with; Color.Empty means "not set".</summary>
    public class AppearanceObject
    {
        Color foreColor, backColor, backColor2;
        internal event Action Changed;

        public Color ForeColor { get => foreColor; set { foreColor = value; Changed?.Invoke(); } }
        public Color BackColor { get => backColor; set { backColor = value; Changed?.Invoke(); } }
        /// <summary>Second colour of a gradient; the stand-in paints solid, so it is only kept.</summary>
        public Color BackColor2 { get => backColor2; set { backColor2 = value; Changed?.Invoke(); } }
    }
}

namespace DevExpress.Data
{
    public enum ColumnSortOrder { None, Ascending, Descending }
}

namespace DevExpress.XtraPrinting.Native
{
    public static class Helper
    {
        public static bool IsEmpty(string s) => string.IsNullOrEmpty(s);
    }
}

namespace DevExpressStandIn
{
    /// <summary>Control that shows a CheckedListBoxItemCollection and keeps it in step.</summary>
    internal interface ICheckedItemsOwner
    {
        void ItemsChanged();
        void SetItemState(DevExpress.XtraEditors.Controls.CheckedListBoxItem item, CheckState state);
    }
}
