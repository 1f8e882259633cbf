/*
 * Shows a drop-down list of checkboxes, one per added object, with optional named shortcuts that
 * check or uncheck a group of those objects at once. Items and shortcuts are kept as struct
 * records in two lists, and every change to either list ends with PrepareDrawing, which rebuilds
 * the checkbox rows inside a scrolling panel and sizes the control between its minimal and maximal
 * bounds. The checkbox change handlers keep shortcut and item states consistent, and share one
 * flag so that the states they set themselves do not re-enter them. Focus handlers highlight the
 * focused row and raise HasLostFocus once focus has left the whole control. Objects are found by
 * reference comparison.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using System.Drawing;

namespace RalveBex.Controls
{
    // Internal control
    internal sealed class CheckDropDownMenu : UserControl
    {
        // Variables
        private IContainer components = null;
        // Private variables
        internal delegate void LostFocusEventHandler();
        /// <summary>
        /// Docked to fill the control with AutoScroll on, so it shows scrollbars whenever the inner
        /// control is sized larger than the visible area.
        /// </summary>
        private Panel _panel = new Panel();
        /// <summary>
        /// Pixel margins around the rows; interLine is added to each checkbox height to give the
        /// distance between rows.
        /// </summary>
        private int leftMargin = 5,
        rightMargin = 5,
        topMargin = 5,
        bottomMargin = 5,
        interLine = 2;
        /// <summary>
        /// Holds every checkbox and the separator, and is sized to the full content by
        /// PrepareDrawing so that the panel can scroll it.
        /// </summary>
        private UserControl _innerControl = new UserControl();
        private List<object> _SelectedItems = new List<object>();
        /// <summary>
        /// List order is display order, and each record's Index is kept equal to its position here.
        /// </summary>
        private List<InternalData> _items = new List<InternalData>();
        /// <summary>
        /// Both start at 10, and their setters raise values that are too small.
        /// </summary>
        private int _maximalHeight = 10, _maximalWidth = 10;
        private List<Shortcut> _shortcuts = new List<Shortcut>();
        /// <summary>
        /// Set while a handler is changing checkbox states, so the CheckedChanged events raised by
        /// those changes return at once instead of recursing.
        /// </summary>
        private bool _internalCheck = false;
        /// <summary>
        /// The selected color fills the focused row; the back color replaces the color that
        /// InitializeComponent sets.
        /// </summary>
        private Color _selectedColor = Color.AliceBlue, _backColor = Color.LightSteelBlue;

        // Constructors
        internal CheckDropDownMenu()
        {
            this._panel.Controls.Add(this._innerControl);
            this.Controls.Add(this._panel);
            this._panel.AutoScroll = true;
            this._panel.Dock = DockStyle.Fill;
            InitializeComponent();
            // Runs after InitializeComponent, which sets its own back color and would otherwise
            // win.
            this.BackColor = _backColor;
        }

        // Properties
        internal List<object> Items
        {
            get
            {
                // A new list each call, so changing it does not add or remove items in the
                // control.
                List<object> items = new List<object>();
                foreach (InternalData item in this._items)
                    items.Add(item.Obj);
                return items;
            }
        }
        /// <summary>
        /// No lower bound is enforced here; it is read by PrepareDrawing and by the MaximalWidth
        /// setter.
        /// </summary>
        internal int MinimalWidth
        {
            get;
            set;
        }
        internal int MaximalHeight
        {
            get
            {
                return this._maximalHeight;
            }
            set
            {
                // For example, setting 4 stores 10, and setting 150 stores 150.
                if (value >= 10)
                    this._maximalHeight = value;
                else
                    this._maximalHeight = 10;
            }
        }
        internal int MaximalWidth
        {
            get
            {
                return this._maximalWidth;
            }
            set
            {
                // Compared against MinimalWidth as it is now, so set MinimalWidth first: with
                // MinimalWidth 100, setting 80 stores 101, and raising MinimalWidth later does not
                // re-check this value.
                if (value > this.MinimalWidth)
                    this._maximalWidth = value;
                else
                    this._maximalWidth = this.MinimalWidth + 1;
            }
        }
        /// <summary>
        /// Written by PrepareDrawing as the left margin plus the widest checkbox plus the right
        /// margin, so an outside value lasts only until the next layout.
        /// </summary>
        internal int RequireWidth
        {
            get;
            set;
        }
        internal List<object> SelectedObjects
        {
            get
            {
                List<object> selectedObjects = new List<object>();
                foreach (InternalData item in this._items)
                {
                    // Objects come back in display order.
                    if (item.ChkBox.Checked)
                        selectedObjects.Add(item.Obj);
                }
                return selectedObjects;
            }
        }
        internal List<int> SelectedIndex
        {
            get
            {
                List<int> selectedIndex = new List<int>();
                foreach (InternalData item in this._items)
                {
                    // Indexes are current positions, because every removal renumbers the items.
                    if (item.ChkBox.Checked)
                        selectedIndex.Add(item.Index);
                }
                return selectedIndex;
            }
        }
        internal List<Shortcut> SelectedShortcuts
        {
            get
            {
                List<Shortcut> selectedShortcuts = new List<Shortcut>();
                foreach (Shortcut item in this._shortcuts)
                {
                    // A shortcut box is checked only while all of its items are checked.
                    if (item.ChkBox.Checked)
                        selectedShortcuts.Add(item);
                }
                return selectedShortcuts;
            }
        }

        // Public functions
        // Adding one item to the control
        internal bool AddItem(object itemToAdd)
        {
            if (itemToAdd != null)
            {
                InternalData item = new InternalData();
                // The current count is the position the new record will take.
                item.Index = this._items.Count;
                item.ChkBox = new CheckBox();
                item.ChkBox.CheckedChanged += new EventHandler(ItemSelectionChange);
                item.Obj = itemToAdd;
                this._items.Add(item);
                // The whole layout is rebuilt on every single add.
                this.PrepareDrawing();
                return true;
            }
            else
                return false;
        }
        // Adding a series of Items to the control
        internal bool AddItems(object[] itemsToAdd)
        {
            // A null or empty array returns false, and null elements are skipped as AddItem
            // rejects them. Layout runs once, after all items are added, instead of once per item.
            if (itemsToAdd != null && itemsToAdd.Length > 0)
            {
                for (int index = 0; index < itemsToAdd.Length; index++)
                {
                    if (itemsToAdd[index] == null)
                        continue;
                    InternalData item = new InternalData();
                    item.Index = this._items.Count;
                    item.ChkBox = new CheckBox();
                    item.ChkBox.CheckedChanged += new EventHandler(ItemSelectionChange);
                    item.Obj = itemsToAdd[index];
                    this._items.Add(item);
                }
                // An array made only of nulls adds nothing but still returns true.
                this.PrepareDrawing();
                return true;
            }
            return false;
        }
        // Removing one item from the control
        internal bool RemoveItem(object itemToRemove)
        {
            if (this._items.Count > 0)
            {
                for (int index = 0; index < this._items.Count; index++)
                {
                    InternalData item = this._items[index];
                    // Both sides are typed object, so this compares references: an equal value in
                    // a different instance, such as another boxed number, does not match.
                    if (item.Obj == itemToRemove)
                    {
                        this._items[index].ChkBox.CheckedChanged -= new EventHandler(ItemSelectionChange);
                        this._items[index].ChkBox.Dispose();
                        // Any shortcut that holds the item is dropped as a whole, rather than
                        // losing just that item.
                        this.RemoveShortcut(this._items[index]);
                        this._items.Remove(this._items[index]);
                        // Renumbering runs after the removal so that the later indexes close the
                        // gap; for example, removing index 1 of 3 turns the old index 2 into 1.
                        this.ReIndexItems();
                        this.PrepareDrawing();
                        return true;
                    }
                }
            }
            return false;
        }
        internal bool RemoveItem(int index)
        {
            // Out-of-range indexes return false and change nothing.
            if ((index >= 0) && (this._items.Count > 0) && (index < this._items.Count))
            {
                this._items[index].ChkBox.CheckedChanged -= new EventHandler(ItemSelectionChange);
                this._items[index].ChkBox.Dispose();
                this.RemoveShortcut(this._items[index]);
                this._items.Remove(this._items[index]);
                this.ReIndexItems();
                this.PrepareDrawing();
                return true;
            }
            return false;
        }
        internal bool GetItemState(object itemToFind)
        {
            foreach (InternalData item in this._items)
            {
                if (item.Obj == itemToFind)
                    return item.ChkBox.Checked;
            }
            // Reached only when no stored object has the same reference.
            throw new ItemNotFoundException(itemToFind.ToString());
        }
        internal bool GetItemState(int indexToFind)
        {
            // No range check here, so a bad index throws the list's ArgumentOutOfRangeException.
            return (this._items[indexToFind].ChkBox.Checked);
        }
        internal void ClearItems()
        {
            // Handlers are detached before clearing, so the discarded checkboxes no longer call
            // back into this control, and the checkboxes are disposed.
            foreach (InternalData item in this._items)
            {
                item.ChkBox.CheckedChanged -= new EventHandler(ItemSelectionChange);
                item.ChkBox.Dispose();
            }
            this._items.Clear();
            // Shortcuts are cleared too, since they only refer to items.
            foreach (Shortcut item in this._shortcuts)
            {
                item.ChkBox.CheckedChanged -= new EventHandler(ShortcutSelectionChange);
                item.ChkBox.Dispose();
            }
            this._shortcuts.Clear();
            this.PrepareDrawing();
        }
        internal void SelectItem(object objectToSelect, bool selectedState)
        {
            foreach (InternalData item in this._items)
            {
                if (item.Obj == objectToSelect)
                {
                    // Changing Checked raises ItemSelectionChange, which updates the shortcut
                    // boxes; setting the state it already has raises nothing.
                    item.ChkBox.Checked = selectedState;
                    break;
                }
            }
        }
        internal void SelectItem(int index, bool selectedState)
        {
            if ((index >= 0) && (this._items.Count > 0) && (index < this._items.Count))
                this._items[index].ChkBox.Checked = selectedState;
        }
        internal void AddShortcut(string shortcutName, List<object> items)
        {
            // A blank name, a null list or an empty list is ignored without error; duplicate names
            // are not checked.
            if (!string.IsNullOrEmpty(shortcutName) && (items != null) && (items.Count > 0))
            {
                Shortcut shortcut = new Shortcut();
                shortcut.Name = shortcutName;
                shortcut.ChkBox = new CheckBox();
                shortcut.ChkBox.CheckedChanged += new EventHandler(ShortcutSelectionChange);
                shortcut.Index = this._shortcuts.Count;
                shortcut.Items = new List<InternalData>();
                foreach (object item in items)
                {
                    // Objects that are not in the item list are left out, so a shortcut can end up
                    // with no items.
                    if (this.IsInItemsList(item))
                        shortcut.Items.Add(this.GetItem(item));
                }
                this._shortcuts.Add(shortcut);
                // The new checkbox starts unchecked, so this pass unchecks all of the shortcut's
                // items and then re-evaluates every shortcut box.
                this.ShortcutSelectionChange(shortcut.ChkBox, null);
                this.PrepareDrawing();
            }
        }
        internal void SelectShortcut(string shortcutName, bool state)
        {
            foreach (Shortcut shortcut in this._shortcuts)
            {
                // Names match regardless of case, and only the first match is used.
                if (shortcut.Name.ToLower() == shortcutName.ToLower())
                {
                    // Setting Checked runs ShortcutSelectionChange, which passes the state on to
                    // the shortcut's items.
                    shortcut.ChkBox.Checked = state;
                    this.PrepareDrawing();
                    break;
                }
            }
        }
        internal void RemoveShortcut(string shortcutName)
        {
            // A struct cannot be null, so a separate flag records whether a match was found.
            Shortcut shortcutToRemove = new Shortcut();
            bool isfound = false;
            foreach (Shortcut shortcut in this._shortcuts)
            {
                if (shortcut.Name.ToLower() == shortcutName.ToLower())
                {
                    shortcutToRemove = shortcut;
                    isfound = true;
                    break;
                }
            }
            if (isfound)
            {
                shortcutToRemove.ChkBox.CheckedChanged -= new EventHandler(ShortcutSelectionChange);
                this._shortcuts.Remove(shortcutToRemove);
                this.PrepareDrawing();
            }
        }

        // Private functions
        private void PrepareDrawing()
        {
            // spacing keeps the height of the last checkbox measured and is used as the row height
            // for all rows.
            int spacing = 20, maxWidth = 10, intBoxheight = 10;
            int width = 0, i = 0, itab = 0, y = 0;
            // Detaches the existing checkboxes without disposing them, so the same boxes are added
            // again below.
            this._innerControl.Controls.Clear();
            foreach (Shortcut shortcut in this._shortcuts)
            {
                CheckBox chkBox = shortcut.ChkBox;
                // Removing the handlers before adding them keeps each one attached once, however
                // many times the layout runs.
                chkBox.LostFocus -= new EventHandler(chkBox_LostFocus);
                chkBox.GotFocus -= new EventHandler(chkBox_GotFocus);
                chkBox.LostFocus += new EventHandler(chkBox_LostFocus);
                chkBox.GotFocus+=new EventHandler(chkBox_GotFocus);
                // Tab order follows display order: shortcuts, then the separator, then items.
                chkBox.TabIndex = itab;
                this._innerControl.Controls.Add(chkBox);
                // AutoSize is switched on before the size is read, so the width measured is that
                // of the text.
                chkBox.AutoSize = true;
                chkBox.Text = shortcut.Name;
                spacing = chkBox.Size.Height;
                // Row i starts at the top margin plus i rows; for example, with 17-pixel boxes,
                // row 2 is at 5 + 2 × 19 = 43.
                chkBox.Location = new Point(leftMargin, topMargin + (i * (spacing + interLine)));
                width = chkBox.Size.Width;
                if (width > maxWidth)
                    maxWidth = width;
                i++;
                itab++;
            }
            if (_shortcuts.Count > 0)
            {
                Separator separator = new Separator();
                separator.TabStop = false;
                separator.TabIndex = itab;
                separator.BackColor = Color.Gray;
                this._innerControl.Controls.Add(separator);
                // Sits on the row just after the last shortcut and spans the inner width less 7
                // pixels.
                separator.Location = new System.Drawing.Point(2, topMargin + (i * (spacing + interLine)));
                separator.Size = new System.Drawing.Size(this._innerControl.Width - 7, 2);
                separator.Anchor = AnchorStyles.Left | AnchorStyles.Top | AnchorStyles.Right;
                // The item rows move down by 6 pixels to leave room for the separator.
                y = 6;
                itab++;
            }
            foreach (InternalData item in this._items)
            {
                CheckBox chkBox = item.ChkBox;
                
                chkBox.LostFocus -= new EventHandler(chkBox_LostFocus);
                chkBox.GotFocus -= new EventHandler(chkBox_GotFocus);
                chkBox.LostFocus += new EventHandler(chkBox_LostFocus);
                chkBox.GotFocus+=new EventHandler(chkBox_GotFocus);
                chkBox.TabIndex = itab;
                this._innerControl.Controls.Add(chkBox);
                chkBox.AutoSize = true;
                // Each row shows the object's ToString text.
                chkBox.Text = item.Obj.ToString();
                spacing = chkBox.Size.Height;
                // i carries on from the shortcut rows, so items start below the shortcuts and the
                // separator.
                chkBox.Location = new Point(leftMargin, topMargin + y + (i * (spacing + interLine)));
                width = chkBox.Size.Width;
                if (width > maxWidth)
                    maxWidth = width;
                i++;
                itab++;
            }
            // For example, 3 items, no shortcuts and 17-pixel boxes give 5 + 0 + 3 × 19 + 5 = 67.
            intBoxheight = topMargin + y + ((this._items.Count + this._shortcuts.Count) * (spacing + interLine)) + bottomMargin;
            this.RequireWidth = leftMargin + maxWidth + rightMargin;
            // Four cases: content fits in both directions, is only too wide, is only too tall, or
            // is too large both ways; the control stays 2 pixels larger than the inner content
            // where it is not capped.
            if (intBoxheight < (this.MaximalHeight - 2))
            {
                if (this.RequireWidth < (this.MaximalWidth-2))
                {
                    this._innerControl.Size = new Size(Math.Max(this.RequireWidth,this.MinimalWidth-2),intBoxheight);
                    // With the 67-pixel example, a MaximalHeight of 200 and a required width of
                    // 80, this gives max(82, MinimalWidth) × 69.
                    this.Size = new Size(Math.Max(this.RequireWidth + 2,this.MinimalWidth), intBoxheight + 2);
                }
                else
                {
                    this._innerControl.Size = new Size(Math.Max(this.RequireWidth,this.MinimalWidth-2), intBoxheight);
                    // Width is capped, and the height grows by the horizontal scrollbar so that
                    // the bar does not cover the last row.
                    this.Size = new Size(this.MaximalWidth, intBoxheight + SystemInformation.HorizontalScrollBarHeight + 2);
                }
            }
            else
            {
                if (this.RequireWidth < (this.MaximalWidth-2))
                {
                    // When the content is narrower than MinimalWidth less a vertical scrollbar,
                    // the inner control is widened to fill that space.
                    if (this.RequireWidth < (this.MinimalWidth - SystemInformation.VerticalScrollBarWidth - 2))
                    {
                        this._innerControl.Size = new Size((this.MinimalWidth - SystemInformation.VerticalScrollBarWidth - 2), intBoxheight);
                        this.Size = new Size(this.MinimalWidth, this.MaximalHeight);
                    }
                    else
                    {
                        this._innerControl.Size = new Size(this.RequireWidth, intBoxheight);
                        this.Size = new Size(this.RequireWidth + SystemInformation.VerticalScrollBarWidth + 2, this.MaximalHeight);
                    }
                }
                else
                {
                    this._innerControl.Size = new Size(Math.Max(this.RequireWidth,this.MinimalWidth-2), intBoxheight);
                    // Both dimensions are capped, and the panel scrolls both ways.
                    this.Size = new Size(this.MaximalWidth, this.MaximalHeight);
                }
            }
        }
        private void ReIndexItems()
        {
            // Items are structs, so the loop changes a copy; the copies with new indexes replace
            // the list.
            List<InternalData> temp = new List<InternalData>();
            for (int i = 0; i < this._items.Count; i++)
            {
                InternalData item = this._items[i];
                item.Index = i;
                temp.Add(item);
            }
            this._items.Clear();
            this._items = temp;
            // Shortcuts hold copies too, so they take the renumbered ones.
            foreach (Shortcut shortcut in this._shortcuts)
                for (int i = 0; i < shortcut.Items.Count; i++)
                    shortcut.Items[i] = this.GetItem(shortcut.Items[i].Obj);
        }
        private bool IsInItemsList(object itemToSearch)
        {
            foreach (InternalData item in this._items)
            {
                if (item.Obj == itemToSearch)
                    return true;
            }
            return false;
        }
        /// <summary>
        /// Returns an empty record whose ChkBox and Obj are null when nothing matches; callers
        /// check IsInItemsList first.
        /// </summary>
        private InternalData GetItem(object itemToSearch)
        {
            foreach (InternalData item in this._items)
            {
                if (item.Obj == itemToSearch)
                    return item;
            }
            return new InternalData();
        }
        private void RemoveShortcut(InternalData itemIncludeToShortcut)
        {
            List<Shortcut> shortcuts = new List<Shortcut>();
            foreach (Shortcut shortcut in this._shortcuts)
            {
                // Contains compares struct fields, including Index, which is why the shortcut
                // copies are renumbered along with the items.
                if (shortcut.Items.Contains(itemIncludeToShortcut))
                    shortcuts.Add(shortcut);
            }
            foreach (Shortcut shortcut in shortcuts)
            {
                this._shortcuts.Remove(shortcut);
                shortcut.ChkBox.Dispose();
            }
        }

        // Public overrides
        public override void Refresh()
        {
            // Rebuilds the layout before the base class repaints.
            this.PrepareDrawing();
            base.Refresh();
        }

        // Protected overrides
        protected override void OnLostFocus(EventArgs e)
        {
            // Raised only when neither this control nor any of its child controls still holds
            // focus.
            if (this.HasLostFocus != null && !this.ContainsFocus)
                this.HasLostFocus();
        }
        protected override void OnPaint(PaintEventArgs e)
        {
            // Keeps the drop-down above sibling controls each time it paints.
            this.BringToFront();
            base.OnPaint(e);
        }

        // Events
        private void ShortcutSelectionChange(object sender, EventArgs e)
        {
            // Example: checking shortcut A with items x and y checks x and y, whose own handlers
            // return because of the flag; later, unchecking x makes CheckState uncheck A without
            // changing y.
            if (!this._internalCheck)
            {
                this._internalCheck = true;
                Shortcut currentShortcut = new Shortcut();
                foreach (Shortcut shortcut in this._shortcuts)
                {
                    if (shortcut.ChkBox == sender)
                    {
                        currentShortcut = shortcut;
                        break;
                    }
                }
                foreach (InternalData item in currentShortcut.Items)
                    item.ChkBox.Checked = currentShortcut.ChkBox.Checked;
                // All shortcuts are re-evaluated, since items may belong to more than one
                // shortcut.
                foreach (Shortcut shortcut in this._shortcuts)
                    shortcut.CheckState();
                this._internalCheck = false;
            }
        }
        private void ItemSelectionChange(object sender, EventArgs e)
        {
            if (!this._internalCheck)
            {
                this._internalCheck = true;
                // One item's change can complete or break any shortcut, so all of them are
                // re-evaluated.
                foreach (Shortcut shortcut in this._shortcuts)
                    shortcut.CheckState();
                this._internalCheck = false;
            }
        }
        private void chkBox_GotFocus(object sender, EventArgs e)
        {
            CheckBox chkBox = (CheckBox)sender;
            Size previousSize = chkBox.Size;
            // AutoSize is turned off so the box can stretch across the inner width, and the
            // highlight covers the whole row.
            chkBox.AutoSize = false;
            chkBox.Size = new Size(this._innerControl.Width, previousSize.Height);
            chkBox.BackColor = this._selectedColor;
        }
        private void chkBox_LostFocus(object sender, EventArgs e)
        {
            CheckBox chkBox = (CheckBox)sender;
            // AutoSize shrinks the box back to the width of its text.
            chkBox.AutoSize = true;
            chkBox.BackColor = Color.Transparent;
            
            // Gives the control a chance to report that focus has left it altogether.
            this.OnLostFocus(e);
        }
        /// <summary>
        /// Carries no arguments; it is raised from OnLostFocus.
        /// </summary>
        internal event LostFocusEventHandler HasLostFocus;

        // Structures
        internal struct InternalData
        {
            /// <summary>
            /// Position in the item list, renewed on every removal.
            /// </summary>
            internal int Index
            {
                get;
                set;
            }
            internal CheckBox ChkBox
            {
                get;
                set;
            }
            internal object Obj
            {
                get;
                set;
            }
        }
        /// <summary>
        /// A named group of items; its Items list holds copies of item records, which match the
        /// list entries by field equality.
        /// </summary>
        internal struct Shortcut
        {
            internal string Name
            {
                get;
                set;
            }
            internal int Index
            {
                get;
                set;
            }
            internal CheckBox ChkBox
            {
                get;
                set;
            }
            internal List<InternalData> Items
            {
                get;
                set;
            }
            /// <summary>
            /// Checks the box when no item is unchecked, which includes an empty group. The struct
            /// may be a copy, but ChkBox refers to the shared checkbox, so the change shows on
            /// screen.
            /// </summary>
            internal void CheckState()
            {
                foreach (InternalData item in this.Items)
                {
                    if (!item.ChkBox.Checked)
                    {
                        this.ChkBox.Checked = false;
                        return;
                    }
                }
                this.ChkBox.Checked = true;
            }
        }

        // Generated code
        protected override void Dispose(bool disposing)
        {
            // Only the designer container is disposed here.
            if (disposing && (this.components != null))
                this.components.Dispose();
            base.Dispose(disposing);
        }
        /// <summary>
        /// Sets a window back color, a single border and a 50 × 14 size; the constructor then
        /// replaces the back color, and PrepareDrawing replaces the size.
        /// </summary>
        private void InitializeComponent()
        {
            this.SuspendLayout();
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.SystemColors.Window;
            this.BorderStyle = BorderStyle.FixedSingle;
            this.Name = "CheckedDropDownMenu";
            this.Size = new System.Drawing.Size(50, 14);
            this.ResumeLayout(false);
        }
    }
}
