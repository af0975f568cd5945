using System.ComponentModel;

namespace Field_Time
{
    /// <summary>
    /// Shared base for single-grid editing forms. Subclasses supply the columns, the delete
    /// handling, the save and the close prompt. The Save button and the grid come from
    /// InitializeComponent.
    /// </summary>
    internal abstract class ManagementForm : Form
    {
        protected DataManager dataManager;

        // Components that are part of the form
        private System.ComponentModel.IContainer components = null;
        protected Button saveButton;
        protected DataGridView dataGridView;

        protected abstract void InitializeDataGridView();
        protected abstract void DataGridView_CellClick(object sender, DataGridViewCellEventArgs e);
        protected abstract void saveButton_Click(object sender, EventArgs e);
        protected abstract void ManagementForm_Closing(object sender, FormClosingEventArgs e);

        public ManagementForm(DataManager dataManager)
        {
            // InitializeDataGridView is called below, before any derived constructor body runs.
            // Overrides must not depend on fields that a subclass sets in its own constructor.
            this.dataManager = dataManager;
            InitializeComponent();
            InitializeDataGridView();

            Load += ManagementForm_Load;
            FormClosing += ManagementForm_Closing;
            Resize += ManagementForm_Resize;
        }

        private void ManagementForm_Load(object sender, EventArgs e)
        {
            // Runs the first layout once the form has its real size, so the button and columns are
            // placed before the form is shown.
            ManagementForm_Resize(this, EventArgs.Empty);
        }

        /// <summary>
        /// Finishes the DataGridView setup by adding the delete button column,
        /// wiring up events, and refreshing the grid.
        /// </summary>
        protected void FinishDataGridSetup()
        {
            // DisplayIndex 0 shows the delete column first, although it is added after the data
            // columns.
            var buttonColumn = new DataGridViewButtonColumn
            {
                Name = "DeleteButton",
                Text = "Delete",
                UseColumnTextForButtonValue = true,
                HeaderText = "Action",
                DisplayIndex = 0
            };
            dataGridView.Columns.Add(buttonColumn);

            // Forces the button label on every paint, so a bound value can never replace "Delete".
            dataGridView.CellFormatting += (sender, e) =>
            {
                if (dataGridView.Columns[e.ColumnIndex].Name == "DeleteButton")
                {
                    e.Value = "Delete";
                }
            };

            // Each row addition rewrites every row, so the cost grows with the row count.
            dataGridView.RowsAdded += (sender, e) =>
            {
                foreach (DataGridViewRow row in dataGridView.Rows)
                {
                    row.Cells["DeleteButton"].Value = "Delete";
                }
            };

            // Mono's bound grid adds the blank row's item twice (once on entering the row, again
            // after its own CancelNew) and can then fail, so on Mono the item is added here first.
            if (Type.GetType("Mono.Runtime") != null)
            {
                dataGridView.CurrentCellChanged += MonoGrid_CurrentCellChanged;
            }

            dataGridView.CellClick += DataGridView_CellClick;
            dataGridView.AutoResizeColumns(DataGridViewAutoSizeColumnsMode.AllCells);
            dataGridView.DataError += DataGridView_DataError;
            dataGridView.Refresh();
        }

        /// <summary>
        /// On Mono, takes the blank row's item into the bound list before the grid's own add runs.
        /// </summary>
        private void MonoGrid_CurrentCellChanged(object sender, EventArgs e)
        {
            if (dataGridView.DataSource is IBindingList list && dataGridView.Rows.Count == list.Count + 1 &&
                dataGridView.CurrentCellAddress.Y == list.Count)
            {
                int column = dataGridView.CurrentCellAddress.X;
                bool clicked = MouseButtons != MouseButtons.None;
                dataGridView.AllowUserToAddRows = false;
                object item = list.AddNew();
                dataGridView.AllowUserToAddRows = true;
                // A click edits the new row; Enter, Down or Tab only passed by it.
                BeginInvoke((Action)(() =>
                {
                    if (clicked)
                    {
                        dataGridView.CurrentCell = dataGridView.Rows[list.IndexOf(item)].Cells[column];
                        dataGridView.BeginEdit(true);
                    }
                    else
                    {
                        list.Remove(item);
                    }
                }));
            }
        }

        /// <summary>
        /// Handles the delete button click event.
        /// </summary>
        /// <param name="e">The event data.</param>
        /// <param name="bindingList">The BindingList of T (ie: Operator, Field, etc)</param>
        /// <param name="getName">Function to get the name of the item</param>
        /// <param name="deleteAction">Action to perform the deletion (can just be x => bindingList.Remove(x))</param>
        /// <returns>True if an item was deleted</returns>
        protected virtual bool HandleDeleteButtonClick<T>(DataGridViewCellEventArgs e, BindingList<T> bindingList, Func<T, string> getName, Action<T> deleteAction)
        {
            bool actionRequired = false;
            // The "DeleteButton" column must already exist, so FinishDataGridSetup has to run
            // before clicks arrive.
            if (dataGridView.Rows.Count > 0 &&
                e.ColumnIndex == dataGridView.Columns["DeleteButton"].Index &&
                e.RowIndex >= 0 &&
                bindingList.Count > 0)
            {
                // The grid row index is used directly as the list index. Rows must stay in list
                // order.
                var item = bindingList[e.RowIndex];
                var itemName = getName(item);
                // Items with an empty name are never offered for deletion.
                if (!string.IsNullOrEmpty(itemName))
                {
                    if (MessageBox.Show($"Are you sure you want to delete '{itemName}'?", "Confirm Deletion",
                        MessageBoxButtons.YesNo, MessageBoxIcon.Warning) == DialogResult.Yes)
                    {
                        // Keeps the removal from moving the current cell into the blank row.
                        dataGridView.CurrentCell = null;
                        deleteAction(item);
                        actionRequired = true;
                    }
                }

            }
            return actionRequired;
        }

        /// <summary>
        /// Resizes columns to fit DataGridView width (except vertical scrollbar) and
        /// positions the save button closer to the bottom edge of the form.
        /// </summary>
        public virtual void ManagementForm_Resize(object sender, EventArgs e)
        {
            // Set margin from bottom
            int bottomMargin = 25;

            saveButton.Size = saveButton.PreferredSize;
            // Centres the button horizontally. At client width 1178 and button width 112, Left is
            // 533.
            saveButton.Left = (ClientSize.Width - saveButton.Width) / 2;
            saveButton.Top = ClientSize.Height - saveButton.Height - bottomMargin;

            // Guard against divide-by-zero if there are no columns.
            if (dataGridView.Columns.Count == 0)
            {
                return;
            }

            int totalAvailable = dataGridView.ClientSize.Width;
            int vScrollWidth = (dataGridView.Controls.OfType<VScrollBar>().FirstOrDefault()?.Width ?? SystemInformation.VerticalScrollBarWidth);

            // Takes the scrollbar width plus 2 pixels off the usable width, whether or not the
            // scrollbar is showing.
            totalAvailable -= vScrollWidth + 2;

            // Count only visible columns.
            int visibleColumnCount = dataGridView.Columns.Cast<DataGridViewColumn>().Count(c => c.Visible);

            if (visibleColumnCount == 0)
            {
                return;
            }

            // Example: grid width 1155 with a 17 px scrollbar leaves 1136, so 2 visible columns
            // get 568 each.
            int widthPerColumn = totalAvailable / visibleColumnCount;

            // Only resize if result is positive.
            if (widthPerColumn > 0)
            {
                foreach (DataGridViewColumn col in dataGridView.Columns)
                {
                    if (col.Visible)
                    {
                        col.Width = widthPerColumn;
                    }
                }
            }
        }

        /// <summary>
        /// Handles data errors in the DataGridView. Catches exceptions from non-
        /// numeric inputs while in total divide boxes for fields and implements.
        /// </summary>
        /// 
        /// <param name="e">The DataGridViewDataErrorEventArgs instance containing 
        /// the event data.</param>
        protected virtual void DataGridView_DataError(object sender, DataGridViewDataErrorEventArgs e)
        {
            if (e.Exception != null)
            {
                MessageBox.Show("Error: Invalid data entered. Please check the value.", "Data Entry Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                // Stops the grid from raising its own exception or dialog after the message box.
                e.ThrowException = false;
                CancelLastEdit(e.RowIndex, e.ColumnIndex);
            }
        }

        /// <summary>
        /// Reverts a failed datagrid edit if that edit was caused by bad user data.
        /// </summary>
        protected void CancelLastEdit(int rowIndex, int columnIndex)
        {
            if (rowIndex >= 0 && columnIndex >= 0)
            {
                var cell = dataGridView.Rows[rowIndex].Cells[columnIndex];
                var currentValue = cell.Value;
                // Writes the cell's current value back before cancelling the pending edit.
                cell.Value = currentValue;
                dataGridView.CancelEdit();
            }
        }

        /// <summary>
        /// Disposes of the form's components.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
                components.Dispose();
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            saveButton = new Button();
            dataGridView = new DataGridView();
            ((System.ComponentModel.ISupportInitialize)dataGridView).BeginInit();
            SuspendLayout();
            // 
            // saveButton
            // 
            saveButton.Anchor = AnchorStyles.Bottom;
            saveButton.Location = new Point(542, 682);
            saveButton.Name = "saveButton";
            saveButton.Size = new Size(112, 34);
            saveButton.TabIndex = 10;
            saveButton.Text = "Save";
            saveButton.UseVisualStyleBackColor = true;
            saveButton.Click += saveButton_Click;
            // 
            // dataGridView
            // 
            dataGridView.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            dataGridView.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill;
            dataGridView.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            dataGridView.Location = new Point(11, 12);
            dataGridView.MultiSelect = false;
            dataGridView.Name = "dataGridView";
            dataGridView.RowHeadersWidth = 62;
            dataGridView.SelectionMode = DataGridViewSelectionMode.CellSelect;
            dataGridView.Size = new Size(1155, 638);
            dataGridView.TabIndex = 11;
            // 
            // ManagementForm
            // 
            AutoScaleDimensions = new SizeF(144F, 144F);
            AutoScaleMode = AutoScaleMode.Dpi;
            ClientSize = new Size(1178, 744);
            Controls.Add(dataGridView);
            Controls.Add(saveButton);
            MinimumSize = new Size(640, 480);
            Name = "ManagementForm";
            StartPosition = FormStartPosition.CenterScreen;
            Text = "Management";
            ((System.ComponentModel.ISupportInitialize)dataGridView).EndInit();
            ResumeLayout(false);
        }
        #endregion
    }
}
