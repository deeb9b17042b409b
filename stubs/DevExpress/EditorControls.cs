// Stand-in for the DevExpress WinForms controls: editor buttons, item collections, event arguments and
// delegates (DevExpress.XtraEditors.Controls) and the mask settings (DevExpress.XtraEditors.Mask).
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;
using DevExpress.XtraEditors.Repository;
using DevExpressStandIn;

namespace DevExpress.XtraEditors.Controls
{
    public enum ButtonPredefines { Glyph, Close, Ellipsis, Combo, DropDown, SpinUp, SpinDown }

    public class EditorButton
    {
        ButtonPredefines kind;
        bool visible = true;
        internal EditorButtonCollection Collection;

        public EditorButton() : this(ButtonPredefines.Ellipsis) { }
        public EditorButton(ButtonPredefines kind) { this.kind = kind; }

        public ButtonPredefines Kind { get => kind; set { kind = value; Collection?.Owner.OnChanged(); } }
        public bool Visible { get => visible; set { visible = value; Collection?.Owner.OnChanged(); } }
    }

    /// <summary>
    /// The buttons of a button edit. It starts with the editor's default button; the first button added
    /// replaces that default (designer code lists every button, the default one included).
    /// </summary>
    public class EditorButtonCollection : CollectionBase
    {
        internal readonly RepositoryItem Owner;
        bool onlyDefault;

        internal EditorButtonCollection(RepositoryItem owner, ButtonPredefines defaultKind)
        {
            Owner = owner;
            List.Add(new EditorButton(defaultKind));
            onlyDefault = true;
        }

        public EditorButton this[int index] => (EditorButton)List[index];

        public int Add(EditorButton button)
        {
            if (onlyDefault) Clear();
            return List.Add(button);
        }

        public void AddRange(EditorButton[] buttons)
        {
            foreach (EditorButton b in buttons) Add(b);
        }

        protected override void OnInsertComplete(int index, object value)
        {
            ((EditorButton)value).Collection = this;
            Owner.OnChanged();
        }

        protected override void OnRemoveComplete(int index, object value) => Owner.OnChanged();

        protected override void OnClearComplete()
        {
            onlyDefault = false;
            Owner.OnChanged();
        }
    }

    /// <summary>Items of a combo box; kept in step with the ComboBoxEdit that shows them, if any.</summary>
    public class ComboBoxItemCollection : CollectionBase
    {
        internal ComboBoxEdit Owner;

        public object this[int index] { get => List[index]; set => List[index] = value; }
        public int Add(object item) => List.Add(item);

        public void AddRange(ICollection items)
        {
            foreach (object o in items) List.Add(o);
        }

        public void Remove(object item)
        {
            int i = List.IndexOf(item);
            if (i >= 0) RemoveAt(i);
        }

        public int IndexOf(object item) => List.IndexOf(item);

        protected override void OnInsertComplete(int index, object value) => Owner?.ChangeItems(l => l.Insert(index, value));
        protected override void OnRemoveComplete(int index, object value) => Owner?.ChangeItems(l => l.RemoveAt(index));
        protected override void OnClearComplete() => Owner?.ChangeItems(l => l.Clear());

        protected override void OnSetComplete(int index, object oldValue, object newValue) =>
            Owner?.ChangeItems(l => l[index] = newValue);
    }

    /// <summary>Items of a ListBoxControl, the list box's own; an item added to a list with none selected is selected.</summary>
    public class ListBoxItemCollection : ListBox.ObjectCollection
    {
        readonly ListBox owner;

        internal ListBoxItemCollection(ListBox owner) : base(owner) { this.owner = owner; }

        public new int Add(object item)
        {
            int i = base.Add(item);
            if (owner.SelectedIndex < 0) owner.SelectedIndex = 0;
            return i;
        }
    }

    public class CheckedListBoxItem
    {
        CheckState checkState;
        internal CheckedListBoxItemCollection Collection;

        public CheckedListBoxItem(object value) { Value = value; }
        public CheckedListBoxItem(object value, string description) { Value = value; Description = description; }

        public object Value { get; set; }
        public string Description { get; set; }

        /// <summary>Writing it changes the list that shows the item (and its check mark).</summary>
        public CheckState CheckState
        {
            get => checkState;
            set
            {
                ICheckedItemsOwner owner = Collection?.Owner;
                if (owner != null) owner.SetItemState(this, value); else checkState = value;
            }
        }

        /// <summary>Sets the state without telling the owner (the owner calls it).</summary>
        internal void SetStateField(CheckState state) => checkState = state;

        public override string ToString() => Description ?? Value?.ToString() ?? "";
    }

    public class CheckedListBoxItemCollection : CollectionBase
    {
        internal ICheckedItemsOwner Owner;

        public CheckedListBoxItem this[int index] => (CheckedListBoxItem)List[index];

        /// <summary>Adds a CheckedListBoxItem as it is, any other value wrapped in a new unchecked item.</summary>
        public int Add(object item) => List.Add(item as CheckedListBoxItem ?? new CheckedListBoxItem(item));

        public void AddRange(ICollection items)
        {
            foreach (object o in items) Add(o);
        }

        /// <summary>Removes the item itself, or the first item holding that value.</summary>
        public void Remove(object item)
        {
            for (int i = 0; i < Count; i++)
                if (this[i] == item || (!(item is CheckedListBoxItem) && Equals(this[i].Value, item)))
                {
                    RemoveAt(i);
                    return;
                }
        }

        public int IndexOf(CheckedListBoxItem item) => List.IndexOf(item);

        protected override void OnInsertComplete(int index, object value)
        {
            ((CheckedListBoxItem)value).Collection = this;
            Owner?.ItemsChanged();
        }

        protected override void OnRemoveComplete(int index, object value)
        {
            ((CheckedListBoxItem)value).Collection = null;
            Owner?.ItemsChanged();
        }

        protected override void OnClear()
        {
            foreach (CheckedListBoxItem item in InnerList) item.Collection = null;
        }

        protected override void OnClearComplete() => Owner?.ItemsChanged();
    }

    public class RadioGroupItem
    {
        public RadioGroupItem(object value, string description)
        {
            Value = value;
            Description = description;
        }

        public object Value { get; set; }
        public string Description { get; set; }
    }

    public class RadioGroupItemCollection : CollectionBase
    {
        readonly RepositoryItem owner;

        internal RadioGroupItemCollection(RepositoryItem owner) { this.owner = owner; }

        public RadioGroupItem this[int index] => (RadioGroupItem)List[index];
        public int Add(RadioGroupItem item) => List.Add(item);

        public void AddRange(RadioGroupItem[] items)
        {
            foreach (RadioGroupItem i in items) List.Add(i);
        }

        protected override void OnInsertComplete(int index, object value) => owner.OnChanged();
        protected override void OnRemoveComplete(int index, object value) => owner.OnChanged();
        protected override void OnClearComplete() => owner.OnChanged();
    }

    public class ButtonPressedEventArgs : System.EventArgs
    {
        public ButtonPressedEventArgs(EditorButton button) { Button = button; }
        public EditorButton Button { get; }
    }

    public delegate void ButtonPressedEventHandler(object sender, ButtonPressedEventArgs e);

    /// <summary>Arguments of a popup editor's Closed event.</summary>
    public class ClosedEventArgs : System.EventArgs { }

    public delegate void ClosedEventHandler(object sender, ClosedEventArgs e);

    /// <summary>Raised after an item's check state has changed (by the user or in code).</summary>
    public class ItemCheckEventArgs : System.EventArgs
    {
        public ItemCheckEventArgs(int index, CheckState state)
        {
            Index = index;
            State = state;
        }

        public int Index { get; }
        public CheckState State { get; }
    }

    public delegate void ItemCheckEventHandler(object sender, ItemCheckEventArgs e);

    /// <summary>Raised before the user changes an item's check state; Cancel keeps the old state.</summary>
    public class ItemCheckingEventArgs : CancelEventArgs
    {
        public ItemCheckingEventArgs(int index, CheckState newValue, CheckState oldValue)
        {
            Index = index;
            NewValue = newValue;
            OldValue = oldValue;
        }

        public int Index { get; }
        public CheckState NewValue { get; set; }
        public CheckState OldValue { get; }
    }

    public delegate void ItemCheckingEventHandler(object sender, ItemCheckingEventArgs e);

    /// <summary>A grid cell editor's value about to be posted; Valid = false rejects it.</summary>
    public class BaseContainerValidateEditorEventArgs : System.EventArgs
    {
        public BaseContainerValidateEditorEventArgs(object value) { Value = value; }

        public object Value { get; set; }
        public bool Valid { get; set; } = true;
        public string ErrorText { get; set; } = "";
    }

    public delegate void BaseContainerValidateEditorEventHandler(object sender, BaseContainerValidateEditorEventArgs e);
}

namespace DevExpress.XtraEditors.Mask
{
    /// <summary>Edit mask of a text editor; the stand-in keeps it but does not enforce it.</summary>
    public class MaskProperties
    {
        public string EditMask { get; set; } = "";
    }
}
