namespace Field_Time
{
    /// <summary>
    /// Inherits Management Form for child classes which include multiple tabs.
    /// </summary>
    internal abstract class TabbedManagementForm : ManagementForm
    {
        protected TabControl tabControl;

        protected OperatorImplementPair operatorImplementPair;

        protected abstract void LoadSettings();

        /// <summary>
        /// The grid has no delete column until a subclass calls FinishDataGridSetup, and
        /// HandleDeleteButtonClick needs that column.
        /// </summary>
        public TabbedManagementForm(DataManager dataManager) : base(dataManager)
        {
        }

        /// <summary>
        /// Configures the DataGridView control for tabbed management.
        /// </summary>
        protected override void InitializeDataGridView()
        {
            dataGridView.AutoGenerateColumns = false;
            dataGridView.Refresh();
        }

        /// <summary>
        /// Initializes the user interface components for the tabbed management form, adding the tab control and
        /// positioning the data grid below it.
        /// </summary>
        protected virtual void InitializeUI()
        {
            // OwnerDrawFixed means tab headers are painted only by TabControl_DrawItem.
            tabControl = new TabControl
            {
                Dock = DockStyle.Top,
                Height = 40,
                DrawMode = TabDrawMode.OwnerDrawFixed,
            };
            InitializeTabs();
            Controls.Add(tabControl);

            // Until layout runs, Bottom is 40, so the grid starts at y = 50.
            dataGridView.Top = tabControl.Bottom + 10;
            dataGridView.Width = ClientSize.Width - 20;
            // Example: client height 744, top 50 and button 34 give 744 - 50 - 34 - 50 = 610.
            dataGridView.Height = ClientSize.Height - dataGridView.Top - saveButton.Height - 50;
            dataGridView.AutoResizeColumns(DataGridViewAutoSizeColumnsMode.AllCells);
            dataGridView.AllowUserToAddRows = false;
            Controls.Add(dataGridView);
        }

        /// <summary>
        /// Wires up the tab control events.
        /// </summary>
        protected virtual void InitializeTabs()
        {
            tabControl.SelectedIndexChanged += TabControl_SelectedIndexChanged;

            tabControl.DrawItem += TabControl_DrawItem;
        }

        /// <summary>
        /// For drawing standard tabs only, indicates which is selected.
        /// </summary>
        protected void TabControl_DrawItem(object sender, DrawItemEventArgs e)
        {
            // Draw the tab header with the appropriate background color
            TabPage tabPage = tabControl.TabPages[e.Index];
            Rectangle tabRect = tabControl.GetTabRect(e.Index);

            // Selected tabs are drawn light blue and all others white.
            if (e.State == DrawItemState.Selected)
            {
                e.Graphics.FillRectangle(Brushes.LightBlue, tabRect); // Highlight selected tab
            }
            else
            {
                e.Graphics.FillRectangle(Brushes.White, tabRect); // Normal tab color
            }

            // Draw the tab text
            TextRenderer.DrawText(e.Graphics, tabPage.Text, tabPage.Font, tabRect, tabPage.ForeColor, TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter);
        }

        /// <summary>
        /// Required to modify events in tab forms to avoid exceptions on blank rows
        /// at the bottom of the data grid.
        /// </summary>
        protected virtual void dataGridView_CellValidating(object sender, DataGridViewCellValidatingEventArgs e)
        {
            // Skips the placeholder row, so an empty new row does not trigger the blank-name
            // prompt.
            if (dataGridView.Rows[e.RowIndex].IsNewRow) return; // Skip validation for new row

            var headerText = dataGridView.Columns[e.ColumnIndex].HeaderText;

            // Only a blank "Name" is rejected here. The message uses the column header so each tab
            // gets its own wording.
            if (dataGridView.Columns[e.ColumnIndex].Name == "Name" && string.IsNullOrWhiteSpace(e.FormattedValue.ToString()))
            {
                MessageBox.Show($"{headerText} cannot be blank.", "Input Error", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                CancelLastEdit(e.RowIndex, e.ColumnIndex);
                e.Cancel = true;
            }


        }

        /// <summary>
        /// Event handler for the SelectedIndexChanged event of the tool tab control.
        /// </summary>
        private void TabControl_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Every tab switch reloads the grid contents through the subclass.
            LoadSettings();
        }

        /// <summary>
        /// For TabbedManagementForms which do not update all tab styles by default,
        /// while a manual DataGridViewCellClick event must be implemented in overrides.
        /// </summary>
        protected override void DataGridView_CellClick(object sender, DataGridViewCellEventArgs e)
        {
        }

    }
}
