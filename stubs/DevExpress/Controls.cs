// Stand-in for the DevExpress WinForms controls: buttons, labels, panels and list boxes of
// DevExpress.XtraEditors, each on the nearest System.Windows.Forms control.
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using DevExpress.Utils;
using DevExpress.XtraEditors.Controls;
using DevExpressStandIn;

namespace DevExpress.XtraEditors
{
    /// <summary>Button; Appearance colours its text, ToolTip sets its tool tip.</summary>
    public class SimpleButton : Button
    {
        System.Windows.Forms.ToolTip tip;
        string toolTip;

        public SimpleButton()
        {
            Appearance = new AppearanceObject();
            Appearance.Changed += () =>
            {
                ForeColor = Appearance.ForeColor;
                if (!Appearance.BackColor.IsEmpty) BackColor = Appearance.BackColor;
            };
        }

        public AppearanceObject Appearance { get; }

        public string ToolTip
        {
            get => toolTip;
            set
            {
                toolTip = value;
                if (tip == null) tip = new System.Windows.Forms.ToolTip();
                tip.SetToolTip(this, value);
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing) tip?.Dispose();
            base.Dispose(disposing);
        }
    }

    public class LabelControl : Label
    {
        public LabelControl() { AutoSize = true; }
    }

    public class PanelControl : Panel, ISupportInitialize
    {
        public PanelControl() { BorderStyle = BorderStyle.FixedSingle; }

        void ISupportInitialize.BeginInit() { }
        void ISupportInitialize.EndInit() { }
    }

    /// <summary>Panel with its Text as a caption bar; child controls lay out below the caption.</summary>
    public class GroupControl : PanelControl
    {
        /// <summary>
        /// The caption bar is a fixed 19 pixels here, whatever the font; DevExpress sizes the
        /// caption from its skin and caption font.
        /// </summary>
        const int CaptionHeight = 19;

        public GroupControl() { SetStyle(ControlStyles.ResizeRedraw, true); }

        public override Rectangle DisplayRectangle
        {
            get
            {
                Rectangle r = base.DisplayRectangle;
                return new Rectangle(r.X, r.Y + CaptionHeight, r.Width, Math.Max(0, r.Height - CaptionHeight));
            }
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            var bar = new Rectangle(0, 0, ClientSize.Width, CaptionHeight);
            e.Graphics.FillRectangle(SystemBrushes.ControlLight, bar);
            e.Graphics.DrawLine(SystemPens.ControlDark, 0, CaptionHeight - 1, bar.Width, CaptionHeight - 1);
            TextRenderer.DrawText(e.Graphics, Text, Font, new Rectangle(4, 0, bar.Width - 4, CaptionHeight), ForeColor,
                TextFormatFlags.Left | TextFormatFlags.VerticalCenter | TextFormatFlags.EndEllipsis);
        }

        protected override void OnTextChanged(EventArgs e)
        {
            base.OnTextChanged(e);
            Invalidate();
        }
    }

    /// <summary>List box; while it has items one of them is selected, the first after a fill, as in DevExpress.</summary>
    public class ListBoxControl : ListBox, ISupportInitialize
    {
        public new ListBoxItemCollection Items => (ListBoxItemCollection)base.Items;

        protected override ObjectCollection CreateItemCollection() => new ListBoxItemCollection(this);

        void ISupportInitialize.BeginInit() { }
        void ISupportInitialize.EndInit() { }
    }

    /// <summary>
    /// List of check boxes. Items[i].CheckState reads and writes the check mark shown. ItemChecking
    /// (cancelable) is raised before a change by the user; ItemCheck after every change, by the user or in code.
    /// </summary>
    public class CheckedListBoxControl : CheckedListBox, ISupportInitialize, ICheckedItemsOwner
    {
        bool inCode, silent, committing;

        public CheckedListBoxControl()
        {
            CheckOnClick = true;
            Items = new CheckedListBoxItemCollection { Owner = this };
        }

        public new CheckedListBoxItemCollection Items { get; }

        public int ItemCount => Items.Count;

        public event ItemCheckingEventHandler ItemChecking;
        public new event DevExpress.XtraEditors.Controls.ItemCheckEventHandler ItemCheck;

        public new void SetItemChecked(int index, bool value) => Items[index].CheckState = value ? CheckState.Checked : CheckState.Unchecked;
        public new void SetItemCheckState(int index, CheckState value) => Items[index].CheckState = value;

        void ICheckedItemsOwner.ItemsChanged()
        {
            silent = true;
            try
            {
                BeginUpdate();
                base.Items.Clear();
                foreach (CheckedListBoxItem item in Items) base.Items.Add(item, item.CheckState);
                EndUpdate();
            }
            finally { silent = false; }
        }

        void ICheckedItemsOwner.SetItemState(CheckedListBoxItem item, CheckState state)
        {
            inCode = true;
            try { base.SetItemCheckState(Items.IndexOf(item), state); }
            finally { inCode = false; }
        }

        protected override void OnItemCheck(System.Windows.Forms.ItemCheckEventArgs ice)
        {
            if (committing) return;
            var item = (CheckedListBoxItem)base.Items[ice.Index];
            if (silent)
            {
                item.SetStateField(ice.NewValue);
                return;
            }
            if (!inCode)
            {
                var a = new ItemCheckingEventArgs(ice.Index, ice.NewValue, ice.CurrentValue);
                ItemChecking?.Invoke(this, a);
                ice.NewValue = a.Cancel ? ice.CurrentValue : a.NewValue;
            }
            if (ice.NewValue == ice.CurrentValue) return;
            // The state is written now, so that ItemCheck handlers read the new state.
            committing = true;
            try { base.SetItemCheckState(ice.Index, ice.NewValue); }
            finally { committing = false; }
            item.SetStateField(ice.NewValue);
            ItemCheck?.Invoke(this, new DevExpress.XtraEditors.Controls.ItemCheckEventArgs(ice.Index, ice.NewValue));
        }

        void ISupportInitialize.BeginInit() { }
        void ISupportInitialize.EndInit() { }
    }
}
