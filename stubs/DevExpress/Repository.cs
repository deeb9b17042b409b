// Stand-in for the DevExpress WinForms controls: repository items, the settings behind an editor's
// Properties (DevExpress.XtraEditors.Repository).
using System;
using System.Collections;
using System.ComponentModel;
using DevExpress.XtraEditors.Controls;
using DevExpress.XtraEditors.Mask;

namespace DevExpress.XtraEditors.Repository
{
    /// <summary>
    /// Base of the editors' settings. Between BeginInit and EndInit changes are collected; the editor
    /// applies them at EndInit.
    /// </summary>
    public class RepositoryItem : Component, ISupportInitialize
    {
        int initCount;
        internal event Action Changed;

        internal void OnChanged()
        {
            if (initCount == 0) Changed?.Invoke();
        }

        public void BeginInit() => initCount++;

        public void EndInit()
        {
            if (initCount > 0 && --initCount == 0) OnChanged();
        }
    }

    public class RepositoryItemTextEdit : RepositoryItem
    {
        bool useSystemPasswordChar;

        public bool UseSystemPasswordChar
        {
            get => useSystemPasswordChar;
            set { useSystemPasswordChar = value; OnChanged(); }
        }

        /// <summary>
        /// No editor in this stub reads Mask, so typed text is not restricted by it; DevExpress
        /// limits input to the mask that is set.
        /// </summary>
        public MaskProperties Mask { get; } = new MaskProperties();
    }

    public class RepositoryItemButtonEdit : RepositoryItemTextEdit
    {
        public RepositoryItemButtonEdit() : this(ButtonPredefines.Ellipsis) { }
        internal RepositoryItemButtonEdit(ButtonPredefines defaultKind) { Buttons = new EditorButtonCollection(this, defaultKind); }

        public EditorButtonCollection Buttons { get; }
    }

    /// <summary>MinValue = MaxValue = 0 means no limit.</summary>
    public class RepositoryItemSpinEdit : RepositoryItemButtonEdit
    {
        decimal minValue, maxValue, increment = 1;

        public RepositoryItemSpinEdit() : base(ButtonPredefines.Combo) { }

        /// <summary>A minimum above the maximum moves the maximum up to it.</summary>
        public decimal MinValue
        {
            get => minValue;
            set { minValue = value; if (maxValue < value) maxValue = value; OnChanged(); }
        }

        /// <summary>A maximum below the minimum moves the minimum down to it.</summary>
        public decimal MaxValue
        {
            get => maxValue;
            set { maxValue = value; if (minValue > value) minValue = value; OnChanged(); }
        }

        public decimal Increment { get => increment; set { increment = value; OnChanged(); } }
        /// <summary>
        /// IsFloatValue is stored but never read here, so a spin editor still accepts fractions; in
        /// DevExpress, false makes the editor accept integers only.
        /// </summary>
        public bool IsFloatValue { get; set; } = true;
    }

    public class RepositoryItemComboBox : RepositoryItemButtonEdit
    {
        public RepositoryItemComboBox() : base(ButtonPredefines.Combo) { }
        public ComboBoxItemCollection Items { get; } = new ComboBoxItemCollection();
    }

    public class RepositoryItemCheckedComboBoxEdit : RepositoryItemButtonEdit
    {
        public RepositoryItemCheckedComboBoxEdit() : base(ButtonPredefines.Combo) { }
        public CheckedListBoxItemCollection Items { get; } = new CheckedListBoxItemCollection();
    }

    public class RepositoryItemDateEdit : RepositoryItemButtonEdit
    {
        public RepositoryItemDateEdit() : base(ButtonPredefines.Combo) { }
    }

    public class RepositoryItemTimeEdit : RepositoryItemButtonEdit
    {
        public RepositoryItemTimeEdit() : base(ButtonPredefines.Combo) { }
    }

    public class RepositoryItemCheckEdit : RepositoryItem { }

    public class RepositoryItemRadioGroup : RepositoryItem
    {
        public RepositoryItemRadioGroup() { Items = new RadioGroupItemCollection(this); }
        public RadioGroupItemCollection Items { get; }
    }

    /// <summary>In-place editors a grid keeps (GridControl.RepositoryItems).</summary>
    public class RepositoryItemCollection : CollectionBase
    {
        public int Add(RepositoryItem item) => List.Add(item);
    }
}
