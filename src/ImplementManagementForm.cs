using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;

namespace Field_Time
{
    // Form for managing implements (adding, editing, deleting, loading and saving)
    internal class ImplementManagementForm : TabbedManagementForm
    {
        private BindingList<Combine> combineBindingList;
        private BindingList<Planter> planterBindingList;
        private BindingList<Sprayer> sprayerBindingList;
        private BindingList<Tillage> tillageBindingList;

        protected const string Combines = "Combines";
        protected const string Planters = "Planters";
        protected const string Sprayers = "Sprayers";
        protected const string Tillage = "Tillage";

        public ImplementManagementForm(DataManager dataManager, OperatorImplementPair operatorImplementPair = null)
            : base(dataManager)
        {
            Text = "Implement Management";
            this.operatorImplementPair = operatorImplementPair;
            InitializeUI();
        }

        protected override void InitializeDataGridView()
        {
        }

        protected override void InitializeUI()
        {
            base.InitializeUI();
            // New rows typed into the grid's blank last row reach dataManager.Implements only
            // through the ItemAdded branch of BindingList_ListChanged.
            dataGridView.AllowUserToAddRows = true;
            dataGridView.CellValidating += dataGridView_CellValidating;
            // The grid is finished here, and LoadSettings runs on Load, because the tab selection
            // made in InitializeTabs can happen before the grid exists.
            FinishDataGridSetup();

            // LoadSettings is being called here instead of inside InitializeTabs because its possible for the _dataGridView to be null when the "SelectedIndex" property of TabControl is set inside InitializeTabs. Moved to this method for stability.
            this.Load += (sender, e) =>
            {
                LoadSettings();
            };
        }

        protected override void InitializeTabs()
        {
            base.InitializeTabs();

            TabPage tabPage1 = new TabPage(Combines);
            tabControl.TabPages.Add(tabPage1);

            TabPage tabPage2 = new TabPage(Planters);
            tabControl.TabPages.Add(tabPage2);

            TabPage tabPage3 = new TabPage(Sprayers);
            tabControl.TabPages.Add(tabPage3);

            TabPage tabPage4 = new TabPage(Tillage);
            tabControl.TabPages.Add(tabPage4);

            // This will select the tab the user had opened the ImplementManagementForm from
            if (operatorImplementPair != null)
            {
                switch (operatorImplementPair.Implement)
                {
                    case Combine:
                        tabControl.SelectedTab = tabPage1;
                        break;

                    case Planter:
                        tabControl.SelectedTab = tabPage2;
                        break;

                    case Sprayer:
                        tabControl.SelectedTab = tabPage3;
                        break;

                    // The namespace qualifier is needed because the string constant Tillage in
                    // this class hides the Tillage type name.
                    case Field_Time.Tillage:
                        tabControl.SelectedTab = tabPage4;
                        break;

                    // Only reached when an implement is not one of the four subtypes. When no pair
                    // is passed at all, no tab is selected here.
                    default:
                        tabControl.SelectedIndex = 0;
                        break;
                }
            }
        }

        /// <summary>
        /// Each tab gets a new BindingList wrapped around a fresh filtered copy. Adding to or
        /// removing from that list therefore does not touch dataManager.Implements, and the
        /// ListChanged handler is what carries those changes back.
        /// </summary>
        private void LoadCombines()
        {
            // combineImplements will store the implements listed in DataManager that match the Implement's subclass types
            var combineImplements = dataManager.Implements.OfType<Combine>().ToList();

            // Use a BindingList to store the combineImplements list emulating a table structure where each row is an element of the list and each row will be a combine implement
            combineBindingList = new BindingList<Combine>(combineImplements);

            // Telling combineBindingList to listen in to when rows are added/deleted from the table
            combineBindingList.ListChanged += (sender, e) => BindingList_ListChanged(sender, e, combineBindingList);

            // Link the combineBindingList to the dataGridView/UI table so changes to the table are reflected on the UI and vice versa
            dataGridView.DataSource = combineBindingList;

            // Column 0 is kept and every column after it is removed before this tab's columns are
            // added. Otherwise columns from the previous tab would pile up each time the tab
            // changes. Any column the base form places first has to stay at index 0.
            while (dataGridView.Columns.Count > 1)
            {
                dataGridView.Columns.RemoveAt(1);
            }

            dataGridView.Columns.Add(new DataGridViewTextBoxColumn { DataPropertyName = "Name", HeaderText = "Combine Name", Name = "Name" });
            dataGridView.Columns.Add(new DataGridViewTextBoxColumn { DataPropertyName = "Width", HeaderText = "Combine Width (feet)", Name = "Width" });
            dataGridView.Columns.Add(new DataGridViewTextBoxColumn { DataPropertyName = "TankCapacityBushels", HeaderText = "Tank Capacity (bushels)", Name = "TankCapacityBushels" });
            dataGridView.Columns.Add(new DataGridViewTextBoxColumn { DataPropertyName = "DumpRateBushelsPerMinute", HeaderText = "Dump Rate (bushels per minute)", Name = "DumpRateBushelsPerMinute" });
        }

        private void LoadPlanters()
        {
            var planterImplements = dataManager.Implements.OfType<Planter>().ToList();

            planterBindingList = new BindingList<Planter>(planterImplements);
            planterBindingList.ListChanged += (sender, e) => BindingList_ListChanged(sender, e, planterBindingList);
            dataGridView.DataSource = planterBindingList;

            while (dataGridView.Columns.Count > 1)
            {
                dataGridView.Columns.RemoveAt(1);
            }

            dataGridView.Columns.Add(new DataGridViewTextBoxColumn { DataPropertyName = "Name", HeaderText = "Planter Name", Name = "Name" });
            dataGridView.Columns.Add(new DataGridViewTextBoxColumn { DataPropertyName = "Width", HeaderText = "Planter Width (feet)", Name = "Width" });
        }

        private void LoadSprayers()
        {
            var sprayerImplements = dataManager.Implements.OfType<Sprayer>().ToList();

            sprayerBindingList = new BindingList<Sprayer>(sprayerImplements);
            sprayerBindingList.ListChanged += (sender, e) => BindingList_ListChanged(sender, e, sprayerBindingList);
            dataGridView.DataSource = sprayerBindingList;

            while (dataGridView.Columns.Count > 1)
            {
                dataGridView.Columns.RemoveAt(1);
            }

            dataGridView.Columns.Add(new DataGridViewTextBoxColumn { DataPropertyName = "Name", HeaderText = "Sprayer Name", Name = "Name" });
            dataGridView.Columns.Add(new DataGridViewTextBoxColumn { DataPropertyName = "Width", HeaderText = "Sprayer Width (feet)", Name = "Width" });
            dataGridView.Columns.Add(new DataGridViewTextBoxColumn { DataPropertyName = "TankCapacityGallons", HeaderText = "Tank Capacity (gallons)", Name = "TankCapacityGallons" });
        }

        private void LoadTillage()
        {
            var tillageImplements = dataManager.Implements.OfType<Tillage>().ToList();

            tillageBindingList = new BindingList<Tillage>(tillageImplements);
            tillageBindingList.ListChanged += (sender, e) => BindingList_ListChanged(sender, e, tillageBindingList);
            dataGridView.DataSource = tillageBindingList;

            while (dataGridView.Columns.Count > 1)
            {
                dataGridView.Columns.RemoveAt(1);
            }

            dataGridView.Columns.Add(new DataGridViewTextBoxColumn { DataPropertyName = "Name", HeaderText = "Tillage Name", Name = "Name" });
            dataGridView.Columns.Add(new DataGridViewTextBoxColumn { DataPropertyName = "Width", HeaderText = "Tillage Width (feet)", Name = "Width" });
        }

        protected override void LoadSettings()
        {
            // Dispatch is on the tab caption, so the captions set in InitializeTabs must keep
            // matching these constants exactly. A tab with any other text loads nothing.
            switch (tabControl.SelectedTab.Text)
            {
                case Combines:
                    LoadCombines();
                    break;

                case Planters:
                    LoadPlanters();
                    break;

                case Sprayers:
                    LoadSprayers();
                    break;

                case Tillage:
                    LoadTillage();
                    break;
            }
        }

        private void BindingList_ListChanged<T>(object sender, ListChangedEventArgs e, BindingList<T> bindingList) where T : Implement
        {
            // Since this class uses a data grid, changes to individual objects in the table (body) are reflected by the object when the changes are written into a valid cell. No code is should be necessary here for ListChangedType == ItemChanged.
            if (e.ListChangedType == ListChangedType.ItemAdded)
            {
                // Since data grids allow for batch inputting new rows without needing to save in between, ItemAdded ListChangedType won't be done triggered until the user selects an empty input field AFTER adding new data, not immeditaely after pressing the new row button.
                T newImplement = bindingList[e.NewIndex];
                // Ensure the new implement is added to the main list
                dataManager.Implements.Add(newImplement);
            }
            // Evaluates to true when user deletes a row from the table
            else if (e.ListChangedType == ListChangedType.ItemDeleted)
            {
                // ItemDeleted arrives after the row is already gone from bindingList, so the
                // removed object can't be read from e. Instead, every implement of this subtype
                // that the grid list no longer holds is dropped from dataManager.Implements. This
                // relies on both lists holding the same object references, which holds because the
                // binding list was built from the DataManager's own items.
                var removedImplements = dataManager.Implements.Where(i => i is T && !bindingList.Contains((T)i)).ToList();

                foreach (var implement in removedImplements)
                {
                    dataManager.Implements.Remove(implement);
                }
            }
        }

        protected virtual void dataGridView_CellValidating(object sender, DataGridViewCellValidatingEventArgs e)
        {
            // Retrieve the header text of the column being edited and its current value
            string columnName = dataGridView.Columns[e.ColumnIndex].HeaderText;
            string oldValue;

            // Check if the column being edited is the "Name" column
            if (dataGridView.Columns[e.ColumnIndex].Name == "Name")
            {
                // Retrieve and trim the new value from the edit control
                string newName = e.FormattedValue.ToString().Trim();

                // Ensure the new name is not blank
                if (string.IsNullOrWhiteSpace(newName))
                {
                    // Whitespace-only input is also rejected, because the value is trimmed first.
                    // The edit is cancelled so the cell keeps its old value.
                    MessageBox.Show("Implement name cannot be blank.", "Duplicate Name Error", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    CancelLastEdit(e.RowIndex, e.ColumnIndex);
                    e.Cancel = true;
                    return;
                }


                // Retrieve the old value of the current implement and trim it
                oldValue = dataGridView.Rows[e.RowIndex].Cells[e.ColumnIndex].Value?.ToString().Trim();

                // Check if the new name differs from the old name and if the new name matches an existing implement's Name
                if (!string.Equals(newName, oldValue, StringComparison.OrdinalIgnoreCase) &&
                    dataManager.Implements.Any(f => f.Name.Equals(newName, StringComparison.OrdinalIgnoreCase)))
                {
                    MessageBox.Show("The implement name already exists. Please choose a different name.", "Duplicate Name Error", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    CancelLastEdit(e.RowIndex, e.ColumnIndex);
                    e.Cancel = true;
                }
            }

            // Check if the column is the "Width" column and if the new value is a valid number
            if (dataGridView.Columns[e.ColumnIndex].Name == "Width" && Double.TryParse(e.FormattedValue.ToString(), out double result))
            {
                // Ensure the width value is non-negative
                if (result < 0)
                {
                    MessageBox.Show($"{columnName} cannot be less than zero.", "Input Error", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    CancelLastEdit(e.RowIndex, e.ColumnIndex);
                    e.Cancel = true;
                }
            }

            // Check if the column is the turn angle column and if the new value is a valid number
            if (dataGridView.Columns[e.ColumnIndex].Name == "MinimumTurnAngle" && Int32.TryParse(e.FormattedValue.ToString(), out int angle))
            {
                // Ensure the angle is between 0 and 90 degrees
                if (angle < 0 || angle > 90)
                {
                    MessageBox.Show("Angle must be between 0° - 90°.", "Input Error", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    CancelLastEdit(e.RowIndex, e.ColumnIndex);
                    e.Cancel = true;
                }
            }
        }

        protected override bool HandleDeleteButtonClick<T>(DataGridViewCellEventArgs e, BindingList<T> bindingList, Func<T, string> getName, Action<T> deleteAction)
        {
            // Check if the row index is valid, if the BindingList is not empty, and that the last default implement is not deleted
            if (e.RowIndex < 0 || bindingList.Count == 0 || (getName(bindingList[e.RowIndex]) == Implement.DEFAULT_IMPLEMENT_NAME && bindingList.Count == 1))
            {
                return false;
            }

            // Store the implement being deleted
            var implementBeingDeleted = bindingList[e.RowIndex];

            bool deleted = base.HandleDeleteButtonClick(e, bindingList, getName, deleteAction);

            if (deleted)
            {
                // The matching operator settings entries are removed only after a confirmed
                // delete, so no operator refers to an implement that no longer exists. A
                // dictionary lookup on an absent key just does nothing.
                if (implementBeingDeleted is Implement implement)
                {
                    // Remove the implement from each operator's ImplementSettings
                    foreach (Operator op in dataManager.Operators)
                    {
                        if (op.ImplementSettings.ContainsKey(implement))
                        {
                            op.ImplementSettings.Remove(implement);
                        }
                    }
                }
            }
            return deleted;
        }

        /// <summary>
        /// Every tab switch rebuilds the binding list from dataManager, so edits made on the
        /// previous tab must already be in dataManager.Implements.
        /// </summary>
        private void TabControl_SelectedIndexChanged(object sender, EventArgs e)
        {
            LoadSettings();
        }

        protected override void DataGridView_CellClick(object sender, DataGridViewCellEventArgs e)
        {
            switch (tabControl.SelectedTab.Text)
            {
                case Combines:
                    HandleDeleteForType<Combine>(sender, e);
                    break;

                case Planters:
                    HandleDeleteForType<Planter>(sender, e);
                    break;

                case Sprayers:
                    HandleDeleteForType<Sprayer>(sender, e);
                    break;

                case Tillage:
                    HandleDeleteForType<Tillage>(sender, e);
                    break;
            }
        }

        private void HandleDeleteForType<T>(object sender, DataGridViewCellEventArgs e) where T : Implement
        {
            // The data source type has to match T. If the grid still shows another tab's list, the
            // click is ignored.
            if (dataGridView.DataSource is BindingList<T> bindingList)
            {
                // Everytime bindingList is modified, dataGridView.DataSource is updated and ListChanged is fired. Thus, ItemDeleted is fired automically when bindingList.Remove is called.
                // Using the deletebutton as an example, the process is dataGridView.DataSource (combineBindingList, in this case) -> bindingList in the ListChanged event -> dataManager.Implements
                HandleDeleteButtonClick(e, bindingList, implement => implement.Name, implement => bindingList.Remove(implement));
            }
        }

        protected override void saveButton_Click(object sender, EventArgs e)
        {
            // The closing handler is detached first, so saving and then closing does not bring up
            // the unsaved-changes prompt as well.
            this.FormClosing -= ManagementForm_Closing;
            dataManager.SaveImplements();
            Close();
        }

        // Offers to save implement changes if the user made changes but closes the form without pressing save
        protected override void ManagementForm_Closing(object sender, FormClosingEventArgs e)
        {
            // Check if the user intended to close the form
            if (!e.Cancel && dataManager.HasUnsavedImplementChanges())
            {
                var result = MessageBox.Show(
                    "Do you want to save changes?",
                    "Save Changes",
                    MessageBoxButtons.YesNoCancel,
                    MessageBoxIcon.Question);

                if (result == DialogResult.Yes)
                {
                    dataManager.SaveImplements();
                }
                else if (result == DialogResult.Cancel)
                {
                    // Prevent the form from closing
                    e.Cancel = true;
                }
            }
        }
    }
}
