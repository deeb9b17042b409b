// Stand-in for the DevExpress WinForms controls: the tab control (DevExpress.XtraTab) on a TabControl.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using DevExpress.Utils;

namespace DevExpress.XtraTab
{
    /// <summary>
    /// Tab control. TabPages holds every page, hidden ones too; a page with PageVisible = false is only
    /// taken out of the underlying TabControl. SelectedPageChanged is raised on every change of the
    /// selected page, in code or by the user.
    /// </summary>
    public class XtraTabControl : TabControl, ISupportInitialize
    {
        int initCount;
        bool updating;
        XtraTabPage current, pending;
        DefaultBoolean showTabHeader = DefaultBoolean.Default;
        Size headerSize;

        public XtraTabControl() { TabPages = new XtraTabPageCollection(this); }

        public new XtraTabPageCollection TabPages { get; }

        public event TabPageChangedEventHandler SelectedPageChanged;

        /// <summary>A hidden page is not selected; a page not added yet is selected when it is added.</summary>
        public XtraTabPage SelectedTabPage
        {
            get => SelectedTab as XtraTabPage;
            set
            {
                if (value != null && base.TabPages.Contains(value)) SelectedTab = value;
                else if (value != null && !TabPages.List.Contains(value)) pending = value;
                CheckSelection();
            }
        }

        /// <summary>Index in TabPages (hidden pages counted).</summary>
        public int SelectedTabPageIndex
        {
            get => TabPages.IndexOf(SelectedTabPage);
            set { if (value >= 0 && value < TabPages.Count) SelectedTabPage = TabPages[value]; }
        }

        public DefaultBoolean ShowTabHeader
        {
            get => showTabHeader;
            set
            {
                if (showTabHeader != DefaultBoolean.False && value == DefaultBoolean.False) headerSize = ItemSize;
                else if (showTabHeader == DefaultBoolean.False && value != DefaultBoolean.False) ItemSize = headerSize;
                showTabHeader = value;
                bool hide = value == DefaultBoolean.False;
                Appearance = hide ? TabAppearance.FlatButtons : TabAppearance.Normal;
                SizeMode = hide ? TabSizeMode.Fixed : TabSizeMode.Normal;
                if (hide) ItemSize = new Size(0, 1);
            }
        }

        internal void AddPage(XtraTabPage page)
        {
            if (TabPages.List.Contains(page)) return;
            page.Owner = this;
            TabPages.List.Add(page);
            UpdatePage(page);
            if (page != pending) return;
            pending = null;
            SelectedTabPage = page;
        }

        /// <summary>Shows or hides the page in the underlying TabControl, at its place among the shown pages.</summary>
        internal void UpdatePage(XtraTabPage page)
        {
            XtraTabPage keep = current;
            updating = true;
            try
            {
                bool shown = base.TabPages.Contains(page);
                if (page.PageVisible && !shown)
                {
                    int at = 0;
                    foreach (XtraTabPage p in TabPages.List)
                    {
                        if (p == page) break;
                        if (base.TabPages.Contains(p)) at++;
                    }
                    base.TabPages.Insert(at, page);
                }
                else if (!page.PageVisible && shown)
                {
                    // The focus leaves the page first: Mono's TabControl fails removing a page with the active control.
                    if (page.Contains(GetContainerControl()?.ActiveControl)) Focus();
                    base.TabPages.Remove(page);
                }

                if (keep != null && base.TabPages.Contains(keep)) { if (SelectedTab != keep) SelectedTab = keep; }
                else if (SelectedTab == null && base.TabPages.Count > 0) SelectedIndex = 0;
            }
            finally { updating = false; }
            CheckSelection();
        }

        void CheckSelection()
        {
            XtraTabPage page = SelectedTabPage;
            if (page == current) return;
            XtraTabPage prev = current;
            current = page;
            if (initCount == 0) SelectedPageChanged?.Invoke(this, new TabPageChangedEventArgs(prev, page));
        }

        protected override void OnSelectedIndexChanged(EventArgs e)
        {
            base.OnSelectedIndexChanged(e);
            if (!updating) CheckSelection();
        }

        /// <summary>A page added WinForms-style (Controls.Add) joins TabPages too.</summary>
        protected override void OnControlAdded(ControlEventArgs e)
        {
            base.OnControlAdded(e);
            if (!(e.Control is XtraTabPage page) || TabPages.List.Contains(page)) return;
            page.Owner = this;
            TabPages.List.Add(page);
            if (!updating) CheckSelection();
        }

        void ISupportInitialize.BeginInit() => initCount++;
        void ISupportInitialize.EndInit() { if (initCount > 0) initCount--; }
    }

    public class XtraTabPage : TabPage
    {
        bool pageVisible = true;
        internal XtraTabControl Owner;

        public bool PageVisible
        {
            get => pageVisible;
            set
            {
                if (pageVisible == value) return;
                pageVisible = value;
                Owner?.UpdatePage(this);
            }
        }
    }

    /// <summary>
    /// Offers only Count, the indexer, IndexOf, Add, AddRange and enumeration, unlike the
    /// DevExpress XtraTabPageCollection, which also has Insert, Remove and Clear. Nothing here
    /// takes a page out of TabPages once it is added, so setting PageVisible to false is the only
    /// way to drop it from the shown tabs.
    /// </summary>
    public class XtraTabPageCollection : IEnumerable
    {
        readonly XtraTabControl owner;
        internal readonly List<XtraTabPage> List = new List<XtraTabPage>();

        internal XtraTabPageCollection(XtraTabControl owner) { this.owner = owner; }

        public int Count => List.Count;
        public XtraTabPage this[int index] => List[index];
        public int IndexOf(XtraTabPage page) => List.IndexOf(page);
        public void Add(XtraTabPage page) => owner.AddPage(page);

        public void AddRange(XtraTabPage[] pages)
        {
            foreach (XtraTabPage p in pages) owner.AddPage(p);
        }

        public IEnumerator GetEnumerator() => List.GetEnumerator();
    }

    public class TabPageChangedEventArgs : EventArgs
    {
        public TabPageChangedEventArgs(XtraTabPage prevPage, XtraTabPage page)
        {
            PrevPage = prevPage;
            Page = page;
        }

        public XtraTabPage PrevPage { get; }
        public XtraTabPage Page { get; }
    }

    public delegate void TabPageChangedEventHandler(object sender, TabPageChangedEventArgs e);
}
