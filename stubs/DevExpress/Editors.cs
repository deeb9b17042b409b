// Stand-in for the DevExpress WinForms controls: the editors of DevExpress.XtraEditors, each on the
// nearest System.Windows.Forms control.
using System;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using DevExpress.XtraEditors.Controls;
using DevExpress.XtraEditors.Repository;
using DevExpressStandIn;

namespace DevExpress.XtraEditors
{
    /// <summary>Text editor on a TextBox; EditValue is the text.</summary>
    public class TextEdit : TextBox
    {
        public TextEdit() : this(new RepositoryItemTextEdit()) { }

        internal TextEdit(RepositoryItemTextEdit properties)
        {
            Properties = properties;
            properties.Changed += ApplyProperties;
        }

        public RepositoryItemTextEdit Properties { get; }

        /// <summary>
        /// A value set here is turned into its string, with null becoming empty, and EditValue
        /// always reads back that text. DevExpress keeps the object that was assigned as EditValue
        /// and only shows it as text.
        /// </summary>
        public virtual object EditValue { get => Text; set => Text = Convert.ToString(value); }

        internal virtual void ApplyProperties() => UseSystemPasswordChar = Properties.UseSystemPasswordChar;
    }

    /// <summary>Text editor with buttons (Properties.Buttons) inside its right edge; a click raises ButtonClick.</summary>
    public class ButtonEdit : TextEdit
    {
        public ButtonEdit() : this(new RepositoryItemButtonEdit()) { }
        internal ButtonEdit(RepositoryItemButtonEdit properties) : base(properties) { ApplyProperties(); }

        public new RepositoryItemButtonEdit Properties => (RepositoryItemButtonEdit)base.Properties;

        public event ButtonPressedEventHandler ButtonClick;

        internal override void ApplyProperties()
        {
            base.ApplyProperties();
            for (int i = Controls.Count - 1; i >= 0; i--)
            {
                Control c = Controls[i];
                if (!(c.Tag is EditorButton)) continue;
                Controls.RemoveAt(i);
                c.Dispose();
            }
            foreach (EditorButton eb in Properties.Buttons)
            {
                var b = new Button { Tag = eb, Text = Glyph(eb.Kind), Dock = DockStyle.Right, Width = 18, TabStop = false,
                    Visible = eb.Visible, Cursor = Cursors.Default };
                b.Click += (s, e) => OnButtonClick(eb);
                Controls.Add(b);
            }
        }

        static string Glyph(ButtonPredefines kind)
        {
            switch (kind)
            {
                case ButtonPredefines.Close: return "×";
                case ButtonPredefines.Ellipsis: return "…";
                case ButtonPredefines.SpinUp: return "▲";
                case ButtonPredefines.Combo:
                case ButtonPredefines.DropDown:
                case ButtonPredefines.SpinDown: return "▼";
                default: return "";
            }
        }

        internal virtual void OnButtonClick(EditorButton button) => ButtonClick?.Invoke(this, new ButtonPressedEventArgs(button));
    }

    /// <summary>Time editor: Time (a DateTime, date part kept as given) shown and typed as HH:mm:ss.</summary>
    public class TimeEdit : ButtonEdit
    {
        DateTime time;

        public TimeEdit() : base(new RepositoryItemTimeEdit()) { Time = DateTime.Today; }

        public new RepositoryItemTimeEdit Properties => (RepositoryItemTimeEdit)base.Properties;

        public DateTime Time
        {
            get => time;
            set { time = value; base.Text = value.ToString("HH:mm:ss"); }
        }

        public override object EditValue { get => time; set => Time = value is DateTime d ? d : DateTime.MinValue; }

        /// <summary>Text that parses as a time sets the time of day; other text is put back to the time held.</summary>
        public override string Text
        {
            get => base.Text;
            set
            {
                if (DateTime.TryParse(value, out DateTime d)) Time = time.Date + d.TimeOfDay;
                else Time = time;
            }
        }

        protected override void OnValidating(CancelEventArgs e)
        {
            Text = base.Text;
            base.OnValidating(e);
        }
    }

    /// <summary>
    /// Drop-down list of check boxes (Properties.Items). The text shows the checked items, separated by
    /// ", "; setting the text checks the items it names. The popup raises Closed when it closes.
    /// </summary>
    public class CheckedComboBoxEdit : ButtonEdit, ICheckedItemsOwner
    {
        public CheckedComboBoxEdit() : base(new RepositoryItemCheckedComboBoxEdit())
        {
            base.ReadOnly = true;
            BackColor = SystemColors.Window;
            Properties.Items.Owner = this;
        }

        public new RepositoryItemCheckedComboBoxEdit Properties => (RepositoryItemCheckedComboBoxEdit)base.Properties;

        /// <summary>A read-only editor does not open its popup.</summary>
        public new bool ReadOnly { get; set; }

        public event ClosedEventHandler Closed;

        public override string Text
        {
            get => base.Text;
            set
            {
                string[] names = (value ?? "").Split(',').Select(s => s.Trim()).ToArray();
                foreach (CheckedListBoxItem item in Properties.Items)
                    item.SetStateField(names.Contains(item.ToString()) ? CheckState.Checked : CheckState.Unchecked);
                UpdateText();
            }
        }

        void UpdateText()
        {
            base.Text = string.Join(", ", Properties.Items.Cast<CheckedListBoxItem>()
                .Where(i => i.CheckState == CheckState.Checked).Select(i => i.ToString()));
        }

        void ICheckedItemsOwner.ItemsChanged() => UpdateText();

        void ICheckedItemsOwner.SetItemState(CheckedListBoxItem item, CheckState state)
        {
            item.SetStateField(state);
            UpdateText();
        }

        internal override void OnButtonClick(EditorButton button)
        {
            if (button.Kind == ButtonPredefines.Combo || button.Kind == ButtonPredefines.DropDown) ShowPopup();
            else base.OnButtonClick(button);
        }

        void ShowPopup()
        {
            if (ReadOnly || Properties.Items.Count == 0) return;
            var list = new CheckedListBox { CheckOnClick = true, BorderStyle = BorderStyle.None, IntegralHeight = false };
            foreach (CheckedListBoxItem item in Properties.Items) list.Items.Add(item.ToString(), item.CheckState);
            list.ItemCheck += (s, e) => Properties.Items[e.Index].CheckState = e.NewValue;
            list.Size = new Size(Width, Math.Min(300, Properties.Items.Count * list.ItemHeight + 4));
            var host = new ToolStripControlHost(list) { AutoSize = false, Size = list.Size, Margin = Padding.Empty, Padding = Padding.Empty };
            var popup = new ToolStripDropDown { Padding = Padding.Empty };
            popup.Items.Add(host);
            popup.Closed += (s, e) =>
            {
                Closed?.Invoke(this, new ClosedEventArgs());
                BeginInvoke(new Action(popup.Dispose));
            };
            popup.Show(this, new Point(0, Height));
        }
    }

    /// <summary>
    /// Spin editor on a NumericUpDown. Value is any decimal and a value set in code is kept as set;
    /// Properties.MinValue..MaxValue (0..0 means no limit) limit what the user types or spins. ReadOnly, or a
    /// hidden Properties.Buttons[0], stops the spin.
    /// </summary>
    public class SpinEdit : NumericUpDown
    {
        public SpinEdit()
        {
            Minimum = decimal.MinValue;
            Maximum = decimal.MaxValue;
            Properties.Changed += ApplyProperties;
        }

        /// <summary>Made before the NumericUpDown, whose constructor already validates its text.</summary>
        public RepositoryItemSpinEdit Properties { get; } = new RepositoryItemSpinEdit();

        /// <summary>
        /// A null EditValue becomes 0 and reads back as 0 in this stub; DevExpress keeps null as
        /// the EditValue and shows the editor empty.
        /// </summary>
        public object EditValue { get => Value; set => Value = value == null ? 0 : Convert.ToDecimal(value); }

        public event EventHandler EditValueChanged;

        bool SpinVisible => Properties.Buttons.Count > 0 && Properties.Buttons[0].Visible;

        decimal Clamp(decimal v)
        {
            RepositoryItemSpinEdit p = Properties;
            if (p.MinValue == 0 && p.MaxValue == 0) return v;
            return Math.Max(p.MinValue, Math.Min(p.MaxValue, v));
        }

        void ApplyProperties()
        {
            Increment = Properties.Increment;
            foreach (Control c in Controls)
                if (!(c is TextBoxBase)) c.Visible = SpinVisible;
        }

        public override void UpButton() => Spin(Increment);
        public override void DownButton() => Spin(-Increment);

        void Spin(decimal step)
        {
            if (ReadOnly || !SpinVisible) return;
            if (UserEdit) ValidateEditText();
            decimal v;
            try { v = base.Value + step; }
            catch (OverflowException) { v = step > 0 ? decimal.MaxValue : decimal.MinValue; }
            Value = Clamp(v);
        }

        /// <summary>Text the user typed becomes the value, limited as a spin is.</summary>
        protected override void ValidateEditText()
        {
            decimal v = 0;
            bool typed = UserEdit && decimal.TryParse(Text, out v);
            UserEdit = false;
            if (typed) Value = Clamp(v);
            UpdateEditText();
        }

        protected override void OnValueChanged(EventArgs e)
        {
            base.OnValueChanged(e);
            EditValueChanged?.Invoke(this, e);
        }
    }

    /// <summary>
    /// Drop-down list on a ComboBox; the items are Properties.Items. An index out of range selects nothing.
    /// SelectedIndexChanged is raised once per change, in code or by the user; ReadOnly undoes user changes.
    /// </summary>
    public class ComboBoxEdit : ComboBox
    {
        int lastIndex = -1;
        bool inCode;

        public ComboBoxEdit()
        {
            // The DropDownList style lets the user pick only listed items. DevExpress
            // ComboBoxEdit, in its default text style, also accepts typed text that is not in
            // Items.
            DropDownStyle = ComboBoxStyle.DropDownList;
            Properties = new RepositoryItemComboBox();
            Properties.Items.Owner = this;
        }

        public RepositoryItemComboBox Properties { get; }

        public bool ReadOnly { get; set; }

        public override int SelectedIndex
        {
            get => base.SelectedIndex;
            set
            {
                inCode = true;
                try { base.SelectedIndex = value >= -1 && value < Items.Count ? value : -1; }
                finally { inCode = false; }
            }
        }

        /// <summary>
        /// A value that is not in Properties.Items selects nothing, so EditValue reads back null;
        /// DevExpress keeps such a value as the EditValue and shows it as the text.
        /// </summary>
        public object EditValue { get => SelectedItem; set => SelectedIndex = value == null ? -1 : Properties.Items.IndexOf(value); }

        /// <summary>Applies a change of Properties.Items to the list shown; raises SelectedIndexChanged if it moved the selection.</summary>
        internal void ChangeItems(Action<ObjectCollection> change)
        {
            inCode = true;
            try
            {
                change(Items);
                OnSelectedIndexChanged(EventArgs.Empty);
            }
            finally { inCode = false; }
        }

        protected override void OnSelectedIndexChanged(EventArgs e)
        {
            int i = base.SelectedIndex;
            if (i == lastIndex) return;
            if (ReadOnly && !inCode && lastIndex < Items.Count)
            {
                SelectedIndex = lastIndex;
                return;
            }
            lastIndex = i;
            base.OnSelectedIndexChanged(e);
        }
    }

    /// <summary>Date editor on a DateTimePicker. DateTime.MinValue (DevExpress's "no date") shows an empty box.</summary>
    public class DateEdit : DateTimePicker
    {
        System.DateTime value;
        bool inCode;

        public DateEdit()
        {
            Properties = new RepositoryItemDateEdit();
            DateTime = System.DateTime.MinValue;
        }

        public RepositoryItemDateEdit Properties { get; }

        public System.DateTime DateTime
        {
            get => value;
            set
            {
                this.value = value;
                inCode = true;
                try
                {
                    bool empty = value < MinimumDateTime || value > MaximumDateTime;
                    Format = empty ? DateTimePickerFormat.Custom : DateTimePickerFormat.Short;
                    CustomFormat = " ";
                    if (!empty) base.Value = value;
                }
                finally { inCode = false; }
            }
        }

        public object EditValue
        {
            get => value == System.DateTime.MinValue ? null : (object)value;
            set => DateTime = value is System.DateTime d ? d : System.DateTime.MinValue;
        }

        protected override void OnValueChanged(EventArgs e)
        {
            if (!inCode)
            {
                value = base.Value;
                Format = DateTimePickerFormat.Short;
            }
            base.OnValueChanged(e);
        }
    }

    /// <summary>Check box; ReadOnly stops the user from changing it.</summary>
    public class CheckEdit : CheckBox
    {
        public CheckEdit() { Properties = new RepositoryItemCheckEdit(); }

        public RepositoryItemCheckEdit Properties { get; }

        public bool ReadOnly { get => !AutoCheck; set => AutoCheck = !value; }

        public object EditValue { get => Checked; set => Checked = value is bool b && b; }
    }

    /// <summary>
    /// Radio buttons built from Properties.Items inside a bordered panel. SelectedIndex -1 (or an index out
    /// of range) selects nothing; SelectedIndexChanged is raised on every change, in code or by the user.
    /// </summary>
    public class RadioGroup : Panel
    {
        int selectedIndex = -1;
        bool building;

        public RadioGroup()
        {
            BorderStyle = BorderStyle.FixedSingle;
            Properties = new RepositoryItemRadioGroup();
            Properties.Changed += BuildButtons;
        }

        public RepositoryItemRadioGroup Properties { get; }

        public event EventHandler SelectedIndexChanged;

        public int SelectedIndex
        {
            get => selectedIndex;
            set
            {
                if (value < -1 || value >= Properties.Items.Count) value = -1;
                if (value == selectedIndex) return;
                selectedIndex = value;
                ShowSelection();
                SelectedIndexChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public object EditValue
        {
            get => selectedIndex < 0 ? null : Properties.Items[selectedIndex].Value;
            set
            {
                int found = -1;
                for (int i = 0; i < Properties.Items.Count && found < 0; i++)
                    if (Equals(Properties.Items[i].Value, value)) found = i;
                SelectedIndex = found;
            }
        }

        void BuildButtons()
        {
            SuspendLayout();
            for (int i = Controls.Count - 1; i >= 0; i--)
            {
                Control c = Controls[i];
                if (!(c is RadioButton)) continue;
                Controls.RemoveAt(i);
                c.Dispose();
            }
            for (int i = 0; i < Properties.Items.Count; i++)
            {
                var rb = new RadioButton { Text = Properties.Items[i].Description, Tag = i };
                rb.CheckedChanged += (s, e) =>
                {
                    var b = (RadioButton)s;
                    if (!building && b.Checked) SelectedIndex = (int)b.Tag;
                };
                Controls.Add(rb);
            }
            ResumeLayout();
            if (selectedIndex >= Properties.Items.Count) SelectedIndex = -1;
            ShowSelection();
        }

        void ShowSelection()
        {
            building = true;
            foreach (Control c in Controls)
                if (c is RadioButton rb) rb.Checked = (int)rb.Tag == selectedIndex;
            building = false;
        }

        /// <summary>As many rows as fit the height, filled column by column.</summary>
        protected override void OnLayout(LayoutEventArgs e)
        {
            base.OnLayout(e);
            RadioButton[] buttons = Controls.OfType<RadioButton>().ToArray();
            if (buttons.Length == 0) return;
            Rectangle r = ClientRectangle;
            int rows = Math.Max(1, Math.Min(buttons.Length, r.Height / 22));
            int cols = (buttons.Length + rows - 1) / rows;
            int w = r.Width / cols, h = r.Height / rows;
            for (int i = 0; i < buttons.Length; i++)
                buttons[i].SetBounds(r.X + i / rows * w + 4, r.Y + i % rows * h, Math.Max(0, w - 4), h);
        }
    }
}
