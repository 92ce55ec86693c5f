/*
 * A WinForms user control that shows a list of Item objects as rows in the designer-created flow
 * layout panel. Each row has an optional check box, one text box per Column bound to the item
 * property that column names, and a remove icon. The control keeps all its state in the columns
 * and items lists and the display fields. Each property change, item change or column change calls
 * RefreshList, which disposes every child control and rebuilds them in a fixed order: title, table
 * header, rows or the empty message, then the add button. The add and remove icons only raise
 * events, so the host must call AddItem or RemoveItem itself, and the select-all box is kept in
 * step with the items' Selected values through their PropertyChanged events.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.ComponentModel;

using System.Collections.Generic;


namespace Agilent.InstrDiag.UIControls
{
    /// <summary>
    /// List of editable items shown as rows with optional check boxes and add/remove buttons
    /// </summary>
    public partial class EditableItemList : UserControl
    {
        public EditableItemList()
        {
            // InitializeComponent has to run before RefreshList, because RefreshList writes into
            // flowLayout, which InitializeComponent creates.
            InitializeComponent();
            RefreshList();

            // Read-only text boxes copy this.BackColor only when they are built, so a color change
            // rebuilds the rows to pick up the new color.
            this.BackColorChanged += new EventHandler(EditableItemList_BackColorChanged);
        }

        #region Fields


        /// <summary>
        /// The order of this list is the display order, both in the table header and in every row.
        /// </summary>
        List<Column> columns = new List<Column>();
        List<Item> items = new List<Item>();
        /// <summary>
        /// Chooses where the add button's left edge goes; -1 pins it 3 pixels from the left, and
        /// other values are turned into pixels by GetAddButtonOffset.
        /// </summary>
        private int _addButtonColumnIndex = 0;
		/// <summary>
		/// Pixel top of the add icon and its label inside their own panel.
		/// </summary>
		private int _addButtonVerticalOffset = 0;
		private bool _showAddButton = true;
        private bool _showCheckBoxes = true;
        private bool _showTableHeader = true;

        private bool _showSelectAllCheckBox = false;
        /// <summary>
        /// Rebuilt on every refresh. It stays null when select-all is hidden or the list is empty,
        /// and itemToAdd_PropertyChanged uses that null to skip syncing.
        /// </summary>
        private CheckBox _selectAll = null;
        private string _headerText = string.Empty;
        private string noItemsMessage = string.Empty;
        private string addNewItemText = "Add a new item";
        private string removeItemText = "Remove item";
        private string checkBoxColumnHeader = string.Empty;
		/// <summary>
		/// True while selectAll_CheckedChanged pushes its value to each item, so the per-item
		/// change handler does not recompute the select-all state partway through the loop.
		/// </summary>
		private bool _ignoreSelectedChanged = false;

        #endregion

        /// <summary>
        /// Raised by a click on either the add icon or its label; the control adds nothing by
        /// itself.
        /// </summary>
        public event EventHandler AddItemClicked;
        /// <summary>
        /// Raised by a row's remove icon with that row's item; the row stays until a handler calls
        /// RemoveItem.
        /// </summary>
        public event EventHandler<ItemEventArgs> RemoveItemClicked;
        /// <summary>
        /// Raised after the list has changed and the display has been rebuilt, so handlers already
        /// see the new rows.
        /// </summary>
        public event EventHandler<ItemEventArgs> ItemAdded;
        public event EventHandler<ItemEventArgs> ItemRemoved;

        public class ItemEventArgs : EventArgs
        {
            private Item item;
            public Item Item { get { return item; } }
            public ItemEventArgs(Item item)
            {
                this.item = item;
            }
        }

        /// <summary>
        /// Like every display setter below, it rebuilds only when the value really changes, so
        /// setting the current value again costs nothing.
        /// </summary>
        public int AddButtonColumnIndex
        {
            get { return _addButtonColumnIndex; }
            set
            {
                if (_addButtonColumnIndex != value)
                {
                    _addButtonColumnIndex = value;
                    RefreshList();
                }
            }
        }

        public int AddButtonVerticalOffset
		{
			get { return _addButtonVerticalOffset; }
			set
			{
				if (_addButtonVerticalOffset != value)
				{
					_addButtonVerticalOffset = value;
					RefreshList();
				}
			}
		}

        public bool ShowAddButton
        {
            get { return _showAddButton; }
            set
            {
                if (_showAddButton != value)
                {
                    _showAddButton = value;
                    RefreshList();
                }
            }
        }

        /// <summary>
        /// The select-all box appears only when this is true and at least one item exists.
        /// </summary>
        public bool ShowSelectAllCheckBox
        {
            get { return _showSelectAllCheckBox;  }
            set
            {
                if (_showSelectAllCheckBox != value)
                {
                    _showSelectAllCheckBox = value;
                    RefreshList();
                }
            }
        }

        /// <summary>
        /// A non-empty value adds a bold title with a grey rule under it above the table; an empty
        /// value shows no title.
        /// </summary>
        public string HeaderText
        {
            get { return _headerText; }
            set
            {
                if (_headerText != value)
                {
                    _headerText = value;
                    RefreshList();
                }
            }
        }

        /// <summary>
        /// A non-empty header widens the check box column; GetCheckBoxColumnWidth shows how.
        /// </summary>
        public string CheckBoxColumnHeader
        {
            get { return checkBoxColumnHeader; }
            set
            {
                if (checkBoxColumnHeader != value)
                {
                    checkBoxColumnHeader = value;
                    RefreshList();
                }
            }
        }

        public string AddNewItemText
        {
            get { return addNewItemText; }
            set
            {
                if (addNewItemText != value)
                {
                    addNewItemText = value;
                    RefreshList();
                }
            }
        }

        public string RemoveItemText
        {
            get { return removeItemText; }
            set
            {
                if (removeItemText != value)
                {
                    removeItemText = value;
                    RefreshList();
                }
            }
        }

        /// <summary>
        /// Shown only while the list is empty and ShowTableHeader is true.
        /// </summary>
        public string NoItemsMessage
        {
            get { return noItemsMessage; }
            set
            {
                if (noItemsMessage != value)
                {
                    noItemsMessage = value;
                    RefreshList();
                }
            }
        }

        /// <summary>
        /// When false, each row gets a blank panel as wide as the check box column, so the text
        /// boxes stay lined up with the header.
        /// </summary>
        public bool ShowCheckBoxes
        {
            get { return _showCheckBoxes; }
            set
            {
                if (_showCheckBoxes != value)
                {
                    _showCheckBoxes = value;
                    RefreshList();
                }
            }
        }

        public bool ShowTableHeader
        {
            get { return _showTableHeader; }
            set
            {
                if (_showTableHeader != value)
                {
                    _showTableHeader = value;
                    RefreshList();
                }
            }
        }

        #region public functions
        /// <summary>
        /// Adds Item to list.
        /// </summary>
        /// <param name="item"></param>
        public void AddItem(Item item)
        {
            // List.Add accepts duplicates, so adding the same item twice gives it two rows.
            items.Add(item);
            RefreshList();
            if (ItemAdded != null)
            {
                ItemAdded(this, new ItemEventArgs(item));
            }
        }

        public void RemoveItem(Item item)
        {
            // An item that is not in the list is ignored and raises no event; Remove takes only
            // its first occurrence.
            if (items.Contains(item))
            {
                items.Remove(item);
                RefreshList();
                if (ItemRemoved != null)
                {
                    ItemRemoved(this, new ItemEventArgs(item));
                }
            }
        }
        public void ClearItems()
        {
            // The loop walks a copy because RemoveItem changes the list. Each removal rebuilds the
            // display and raises ItemRemoved, so clearing n items rebuilds n times.
            foreach (Item item in items.ToArray())
            {
                RemoveItem(item);
            }

        }


        public void AddColumn(Column column)
        {
            columns.Add(column);
            RefreshList();
        }

        public void RemoveColumn(Column column)
        {
            columns.Remove(column);
            RefreshList();
        }
        #endregion
        private void EditableItemList_BackColorChanged(object sender, EventArgs e)
        {
            RefreshList();
        }
        #region public read-only properties
        /// <summary>
        /// Both properties return copies, so changing the returned arrays does not change the
        /// control.
        /// </summary>
        public Item[] Items { get { return items.ToArray(); } }
        public Column[] Columns { get { return columns.ToArray(); } }
        #endregion


        #region private functions

        /// <summary>
        /// Rebuilds the whole display from the current fields. The layout is suspended so the panel
        /// lays out once, at the end, instead of after each control is added.
        /// </summary>
        private void RefreshList()
        {
            this.SuspendLayout();

            //remove existing controls
            Control[] oldControls = new Control[flowLayout.Controls.Count];
            // The controls are copied out before Clear empties the collection; they are then
            // disposed because Clear only detaches them.
            flowLayout.Controls.CopyTo(oldControls, 0);
            flowLayout.Controls.Clear();
            foreach (Control oldControl in oldControls)
            {
                oldControl.Dispose();
            }

            //if there is header then add it
            if (!string.IsNullOrEmpty(_headerText))
            {
                AddHeader(_headerText);
            }

            //add header depending on settings
            AddTableHeader();

            //if there is no items then add "no items msg"
            if (items == null || items.Count == 0)
            {
                if (!string.IsNullOrEmpty(noItemsMessage))
                {
                    AddNoItemsMessage(noItemsMessage);
                }
            }
            //add items
            else
            {
                // Rows are added in list order, each through AddRow.
                foreach (Item item in Items)
                {
                    AddRow(item);
                }
            }

            // The add button is added last so it always follows the rows or the empty message.
            AddAddButton();

            this.ResumeLayout();
        }

        //Gets the left corordinate of the add button 
        private int GetAddButtonOffset()
        {
            // -1 ignores the columns and fixes the button at 3 pixels.
            if (_addButtonColumnIndex == -1)
            {
                return 3;
            }

            // Starts at the check box column width and adds the widths of the first index-1
            // columns. For index 3, a check width of 20 and column widths 100, 80 and 60, i runs
            // over 0 and 1, giving 20+100+80 = 200. Index 0 or 1 gives just the check width, and
            // an index past the column count stops after the last column.
            int offset = GetCheckBoxColumnWidth();
            for (int i = 0; i < _addButtonColumnIndex - 1; i++)
            {
                if (i == columns.Count) 
                    break;

                offset += columns[i].Width;

            }
            return offset;
        }

        private int GetCheckBoxColumnWidth()
        {
            // 20 pixels is the default width for a bare check box.
            int checkWidth = 20;
            if (!string.IsNullOrEmpty(checkBoxColumnHeader))
            {
                Label select = new Label();
                select.Text = checkBoxColumnHeader;
                select.Margin = new Padding(0, 0, 3, 0);
                select.AutoSize = true;
                // Measures the header text in the control's font to size the column.
                Size size = TextRenderer.MeasureText(checkBoxColumnHeader, this.Font, this.ClientSize, TextFormatFlags.Default);

                // With select-all, the header text sits beside the select-all box, so the widths
                // add: text 40 pixels wide gives 20+40+8 = 68. Without select-all, the larger
                // value wins: max(20, 48) = 48.
                if (_showSelectAllCheckBox)
                {
                    checkWidth = checkWidth + size.Width + 8;
                }
                else
                {
                    checkWidth = Math.Max(checkWidth, size.Width + 8);
                }
            }
            else if(_showCheckBoxes)
            {
                checkWidth = 20;
            }
            else
            {
                // With no header text and no check boxes the column collapses to 0, and rows start
                // at the left edge.
                checkWidth = 0;
            }

            return checkWidth;
        }

        private void AddAddButton()
        {
            if (!_showAddButton)
            {
                return;
            }

            //create panel to hold add button and label
            Panel addButtonPanel = new Panel();
            addButtonPanel.AutoSize = true;

            //add add button
            PictureBox addButton = new PictureBox();
            addButton.Width = Agilent.InstrDiag.UIControls.Properties.Resources.add.Width;
            addButton.Height = Agilent.InstrDiag.UIControls.Properties.Resources.add.Height;
            addButton.Image = Agilent.InstrDiag.UIControls.Properties.Resources.add;
            addButton.Cursor = Cursors.Hand;
            addButton.Margin = new Padding(0, 3, 0, 0);
            addButton.Left = _showCheckBoxes ? GetAddButtonOffset() : GetAddButtonOffset() + 3;
			addButton.Top = _addButtonVerticalOffset;
            // The event is checked at click time, so handlers attached after the refresh still
            // fire.
            addButton.Click += delegate { if (AddItemClicked != null) AddItemClicked(this, new EventArgs()); };

            //add label
            Label addLabel = new Label();
            addLabel.AutoSize = true;
            addLabel.Text = addNewItemText;
            addLabel.Cursor = Cursors.Hand;
            addLabel.Left = addButton.Left + addButton.Width + 2;
            addLabel.Top = addButton.Top;
            addLabel.Click += delegate { if (AddItemClicked != null) AddItemClicked(this, new EventArgs()); };

            //add tool tip to buttons
            ToolTip addToolTip = new ToolTip();
            addToolTip.SetToolTip(addButton, addNewItemText);
            addToolTip.SetToolTip(addLabel, addNewItemText);

            //add buttons to panel
            addButtonPanel.Controls.Add(addButton);
            addButtonPanel.Controls.Add(addLabel);

            //add panel to flow layout
            flowLayout.Controls.Add(addButtonPanel);
            // Scrolls the rebuilt list so the add button is in view.
            flowLayout.ScrollControlIntoView(addButtonPanel);
        }

        private void AddHeader(string headerText)
        {
            //add header label
            Label header = new Label();
            header.Left = 0;
            header.Text = headerText;
			header.AutoSize = true;
            header.Font = new Font(this.Font, FontStyle.Bold);
            header.BorderStyle = BorderStyle.None;
            flowLayout.Controls.Add(header);

            //add underlying line
            Panel line = new Panel();
            line.AutoSize = false;
            // The rule under the title is as wide as a row, so it spans the table.
            line.Width = GetPreferedWidth();
            line.Height = 1;
            line.BackColor = Color.FromArgb(150, 150, 150);
            flowLayout.Controls.Add(line);
        }

        private int GetPreferedWidth()
        {
            // 12 pixels plus the sum of the column widths, but never less than the client width
            // minus padding and margin. Columns of 100 and 80 give 192; with a 300 pixel client
            // area, no padding and a margin of 3 on each side, the result is max(192, 294) = 294.
            int width = 12;
            foreach (Column column in columns)
            {
                width += column.Width;
            }

            return Math.Max(width, ClientRectangle.Width - Padding.Horizontal - Margin.Horizontal);
        }

        private void AddNoItemsMessage(string message)
        {
            FlowLayoutPanel headerPanel = new FlowLayoutPanel();
            headerPanel.FlowDirection = FlowDirection.LeftToRight;
            headerPanel.WrapContents = false;
            headerPanel.Height = 15;
            // The panel is added even when the table header is hidden, which then leaves an empty
            // 15 pixel strip.
            headerPanel.Width = GetPreferedWidth();

            //If we are not showing table header we should not display "no items" message either
            if (_showTableHeader)
            {
                // add empty panel to offsed checkbox size in column header
                Panel check = new Panel();
                // An empty spacer as wide as the check box column, so the message lines up with
                // the first column.
                check.Width = GetCheckBoxColumnWidth();
                headerPanel.Controls.Add(check);

                //add "no items" msg
                Label header = new Label();
                header.Text = noItemsMessage;
                header.Font = new Font(this.Font, FontStyle.Bold);
                header.AutoSize = true;
                
                headerPanel.Controls.Add(header);
            }

            flowLayout.Controls.Add(headerPanel);
        }

        //Add header if show select all checkbox is true or show table header is true, otherwise do nothing
        private void AddTableHeader()
        {
            if (!_showSelectAllCheckBox && !_showTableHeader)
            {
                return;
            }

            FlowLayoutPanel headerPanel = new FlowLayoutPanel();
            headerPanel.FlowDirection = FlowDirection.LeftToRight;
            headerPanel.WrapContents = false;
            headerPanel.Height = 15;
            headerPanel.Width = GetPreferedWidth();

            // Drops the previous box so _selectAll never refers to a control from an earlier
            // rebuild.
            if (_selectAll != null)
            {
                _selectAll.Dispose();
                _selectAll = null;
            }

            if (_showSelectAllCheckBox && items.Count > 0)
            {
                _selectAll = new CheckBox();
                _selectAll.Margin = new Padding(6, 0, 0, 0);
                _selectAll.AutoSize = true;
                // The box starts checked and is cleared at the first unselected item, so it shows
                // checked only when every item is selected.
                _selectAll.Checked = true;
                foreach (Item item in items)
                {
                    if (!item.Selected)
                    {
                        _selectAll.Checked = false;
                        break;
                    }
                }
                // The handler is attached after the initial value is set, so building the box does
                // not push a value to all items.
                _selectAll.CheckedChanged += new EventHandler(selectAll_CheckedChanged);

                headerPanel.Margin = new Padding(0, 3, 0, 3);
                headerPanel.Controls.Add(_selectAll);

                //Add label of checkbox column header if it's not empty
                if (!string.IsNullOrEmpty(checkBoxColumnHeader))
                {
                    Label check = new Label();
                    check.Font = new Font(this.Font, FontStyle.Bold);
                    check.Margin = new Padding(0, 0, 3, 0);
                    if (_showCheckBoxes)
                    {
                        check.Text = checkBoxColumnHeader;
                        check.AutoSize = true;
                    }
                    else
                    {
                        check.Width = GetCheckBoxColumnWidth();
                    }

                    headerPanel.Controls.Add(check);
                }

            }
            else
            {
                if (_showTableHeader && !string.IsNullOrEmpty(checkBoxColumnHeader))
                {
                    Label check = new Label();
                    check.Font = new Font(this.Font, FontStyle.Bold);
                    check.Margin = new Padding(0, 0, 3, 0);
                    if (_showCheckBoxes)
                    {
                        check.Text = checkBoxColumnHeader;
                        check.AutoSize = true;
                    }
                    else//if we don't show checkbox and customized checkbox header, we need to specify the width
                    {
                        check.Width = GetCheckBoxColumnWidth();
                    }

                    // Keeps the header cell at least 12 pixels wide.
                    if (check.Width < 12)
                    {
                        check.AutoSize = false;
                        check.Width = 12;
                    }
                    
                    headerPanel.Controls.Add(check);
                }
                else
                { 
                    // Shift the header to offset checkbox size in column header if we don't show 
                    // check box column header
                    headerPanel.Width = headerPanel.Width - 1;
                    headerPanel.Margin = new Padding(4, 3, 3, 3);
                }
            }

            //Add column headers
            if (_showTableHeader)
            {
                foreach (Column column in columns)
                {
                    Label col = new Label();
                    col.Text = column.Title;
                    col.Font = new Font(this.Font, FontStyle.Bold);
                    col.Margin = new Padding(0, 0, 3, 0);
                    col.Width = column.Width;
                    headerPanel.Controls.Add(col);
                }
            }

            flowLayout.Controls.Add(headerPanel);
        }

        private void selectAll_CheckedChanged(object sender, EventArgs e)
        {
			// The flag makes itemToAdd_PropertyChanged return early while each item's Selected is
			// set, which the check box bindings would otherwise report back one item at a time.
			_ignoreSelectedChanged = true;
            CheckBox select = (CheckBox)sender;
            foreach (Item item in items)
            {
                item.Selected = select.Checked;
            }
			_ignoreSelectedChanged = false;
        }

        /// <summary>
        /// Adds the specified item.
        /// </summary>
        /// <param name="itemToAdd">The item.</param>
        private void AddRow(Item itemToAdd)
        {
            // For each item, add a flow panel (representing a UI row) to the main flow panel
            FlowLayoutPanel itemPanel = new FlowLayoutPanel();
            itemPanel.FlowDirection = FlowDirection.LeftToRight;
            itemPanel.WrapContents = false;
            itemPanel.Height = 20;
            itemPanel.Width = GetPreferedWidth();

            //Get checkbox column width
            int checkWidth = GetCheckBoxColumnWidth();
            CheckBox selected = null;

            //If ShowCheckBoxes is true we add a check box to the row,
            // otherwise we add a place holder of the check box column width
            if (_showCheckBoxes)
            {
                // add selected check box
                selected = new CheckBox();
                selected.Margin = new Padding(0, 0, 3, 0);
                selected.AutoSize = true;
                // Two-way binding: OnPropertyChanged writes the item's Selected as soon as the box
                // is toggled, and the item's PropertyChanged moves changes made in code back to
                // the box.
                selected.DataBindings.Add("Checked", itemToAdd, "Selected",
                              false, DataSourceUpdateMode.OnPropertyChanged);

                // The Tag holds the item, which lets FindCorrespondingControl find this check box
                // from the item.
                selected.Tag = itemToAdd;
                itemPanel.Controls.Add(selected);

                // If the check box is narrower than the column then widen it to the column width
                if (selected.Width < checkWidth)
                {
                    selected.AutoSize = false;
                    selected.Width = checkWidth;
                    selected.CheckAlign = System.Drawing.ContentAlignment.TopCenter;
                }
            }
            else
            //Add place holder if there is no check box
            {
                Panel check = new Panel();
                // The placeholder takes the row height so the row keeps its shape without a check
                // box.
                check.Height = itemPanel.ClientSize.Height;
                check.Width = checkWidth;
                itemPanel.Controls.Add(check);

            }

            // Lets the select-all box update when this item's Selected changes from its row or
            // from code.
            itemToAdd.PropertyChanged += new PropertyChangedEventHandler(itemToAdd_PropertyChanged);

            // add text fields for item values
            ToolTip tooltip = new ToolTip();
            foreach (Column column in columns)
            {
                TextBox text = new TextBox();
                text.Margin = new Padding(2, 1, 3, 0);
                text.Width = column.Width;
                text.ForeColor = itemToAdd.ForeColor;
                // Binds to the item property named by column.DataMember; with OnPropertyChanged
                // each keystroke is written back to the item.
                text.DataBindings.Add("Text", itemToAdd, column.DataMember,
                    false, DataSourceUpdateMode.OnPropertyChanged);
                // The color is bound as well, so a later change to the item's ForeColor recolors
                // its text boxes.
                text.DataBindings.Add("ForeColor", itemToAdd, "ForeColor",
                    false, DataSourceUpdateMode.OnPropertyChanged);


                if (column.ReadOnly)
                {
                    text.ReadOnly = true;
                    text.Cursor = Cursors.Default;
                    text.BorderStyle = BorderStyle.None;
                    // Matching the control's background with no border makes read-only values look
                    // like plain labels.
                    text.BackColor = this.BackColor;
                    text.Margin = new Padding(text.Margin.Left, 2, text.Margin.Right, text.Margin.Bottom);

                    // add event handler so that if user clicks on the textbox it's the same
                    // as if they clicked on the checkbox
                    if (selected != null)
                    {
                        text.Click += delegate
                                     {
                                         selected.Checked = !selected.Checked;
                                     };
                    }
                }

                // One tooltip object per row holds the tips for all of its text boxes and its
                // remove icon.
                tooltip.SetToolTip(text, itemToAdd.ToolTipText);
                itemPanel.Controls.Add(text);
            }

            // add a remove button
            if (!itemToAdd.Mandatory)
            {
                PictureBox remove = new PictureBox();
                remove.Margin = new Padding(3, 0, 3, 0);
                remove.Width = Agilent.InstrDiag.UIControls.Properties.Resources.delete.Width;
                remove.Height = Agilent.InstrDiag.UIControls.Properties.Resources.delete.Height;
                remove.Image = Agilent.InstrDiag.UIControls.Properties.Resources.delete;
                remove.Cursor = Cursors.Hand;
                remove.Click += delegate
                                    {
                                        if (RemoveItemClicked != null)
                                        {
                                            // The delegate captures itemToAdd, so each row's icon
                                            // reports its own item.
                                            RemoveItemClicked(this, new ItemEventArgs(itemToAdd));
                                        }
                                    };
                tooltip.SetToolTip(remove, removeItemText);
                itemPanel.Controls.Add(remove);
            }

            flowLayout.Controls.Add(itemPanel);
        }

        private void itemToAdd_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only changes to Selected affect the select-all box.
            if (e.PropertyName.Equals("Selected"))
            {
                if (_selectAll == null || _ignoreSelectedChanged)
                {
                    return;
                }

                // The handler is detached while Checked is recomputed, so setting it does not push
                // the value back to every item.
                _selectAll.CheckedChanged -= new EventHandler(selectAll_CheckedChanged);
                _selectAll.Checked = true;
                foreach (Item item in items)
                {
                    if (!item.Selected)
                    {
                        _selectAll.Checked = false;
                        break;
                    }
                }
                _selectAll.CheckedChanged += new EventHandler(selectAll_CheckedChanged);
            }
        }

        /// <summary>
        /// Searches the control tree depth first, descending into each child before trying the next
        /// sibling. It returns the first control whose Tag equals the item, such as that row's
        /// check box, or null if none matches.
        /// </summary>
        private Control FindCorrespondingControl(Control parent, Item item)
        {
            foreach (Control child in parent.Controls)
            {
                if (child.Tag != null && child.Tag.Equals(item))
                {
                    return child;
                }

                Control control = FindCorrespondingControl(child, item);
                if (control != null)
                {
                    return control;
                }
            }
            return null;
        }

        #endregion

        #region public classes
        /// <summary>
        /// Item, can be bound publicly to a control.
        /// </summary>
        [Serializable()]
        public class Item : INotifyPropertyChanged
        {
            /// <summary>
            /// The fields are protected so subclasses can read them, but only the setters raise
            /// PropertyChanged.
            /// </summary>
            protected bool selected;
            protected bool mandatory;
            protected string text;
            protected string toolTipText;
            private Color foreColor;

            public bool Selected
            {
                get { return selected; }
                set
                {
                    if (selected != value)
                    {
                        selected = value;
                        RaisePropertyChanged("Selected");
                    }
                }
            }

            public bool Mandatory
            {
                get { return mandatory; }
                set
                {
                    if (mandatory != value)
                    {
                        mandatory = value;
                        RaisePropertyChanged("Mandatory");
                    }
                }
            }

            public string Text
            {
                get { return text; }
                set
                {
                    if (text != value)
                    {
                        text = value;
                        RaisePropertyChanged("Text");
                    }
                }
            }

            public string ToolTipText
            {
                get { return toolTipText; }
                set
                {
                    if (toolTipText != value)
                    {
                        toolTipText = value;
                        RaisePropertyChanged("ToolTipText");
                    }
                }
            }

            public Color ForeColor
            {
                get { return foreColor; }
                set
                {
                    if (foreColor != value)
                    {
                        foreColor = value;
                        RaisePropertyChanged("ForeColor");
                    }
                }
            }

            /// <summary>
            /// Text starts as an empty string; ToolTipText starts as null.
            /// </summary>
            public Item()
            {
                text = string.Empty;
            }

            #region INotifyPropertyChanged Members

            /// <summary>
            /// The event's backing field is excluded from serialization, so subscribers such as the
            /// bound controls are not serialized with the item.
            /// </summary>
            [field: NonSerialized]
            public event PropertyChangedEventHandler PropertyChanged;

            protected void RaisePropertyChanged(string propertyName)
            {
                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
                }
            }
            #endregion
        }

        /// <summary>
        /// Describes one displayed column: a title, a pixel width used for both the header label
        /// and the row text boxes, a read-only flag, and the Item property to bind to. Title, Width
        /// and ReadOnly raise PropertyChanged when they change; DataMember is fixed at
        /// construction.
        /// </summary>
        public class Column : INotifyPropertyChanged
        {

            private string title;
            private int width;
            private bool readOnly;
            private string dataMember;

            #region constructor
            /// <summary>
            /// dataMember must name a property of the item objects, because AddRow binds each text
            /// box's Text to it.
            /// </summary>
            public Column(string title, int width, bool readOnly, string dataMember)
            {
                this.title = title;
                this.width = width;
                this.readOnly = readOnly;
                this.dataMember = dataMember;
            }
            #endregion

            #region Public read/write properties

            public string Title
            {
                get { return title; }
                set
                {
                    if (title != value)
                    {
                        title = value;
                        RaisePropertyChanged("Title");
                    }
                }
            }

            public int Width
            {
                get { return width; }
                set
                {
                    if (width != value)
                    {
                        width = value;
                        RaisePropertyChanged("Width");
                    }
                }
            }

            public bool ReadOnly
            {
                get { return readOnly; }
                set
                {
                    if (readOnly != value)
                    {
                        readOnly = value;
                        RaisePropertyChanged("ReadOnly");
                    }
                }
            }

            public string DataMember
            {
                get { return dataMember; }
            }
            #endregion

            #region INotifyPropertyChanged Members

            public event PropertyChangedEventHandler PropertyChanged;

            protected void RaisePropertyChanged(string propertyName)
            {
                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
                }
            }



            #endregion
        }

        #endregion
    }
}
