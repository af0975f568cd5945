using System.ComponentModel;

namespace Field_Time
{
    /// <summary>
    /// Simple single tab form for operator management, extends Management Form.
    /// </summary>
    internal class OperatorManagementForm : ManagementForm
    {
        /// <summary>
        /// Text is set after the base constructor, so the grid is already built by then.
        /// </summary>
        public OperatorManagementForm(DataManager dataManager) : base(dataManager)
        {
            Text = "Operator Management";
        }

        /// <summary>
        /// Configures the data grid view for operator management by binding the operators and adding the
        /// operator name column.
        /// </summary>
        protected override void InitializeDataGridView()
        {
            dataGridView.AutoGenerateColumns = false;

            // Use a BindingList for better change notifications in grid
            var observableOperators = new BindingList<Operator>(dataManager.Operators);
            dataGridView.DataSource = observableOperators;

            // Clears any existing columns so that only the columns defined here appear.
            dataGridView.Columns.Clear();

            dataGridView.Columns.Add(new DataGridViewTextBoxColumn
            {
                DataPropertyName = "Name",
                HeaderText = "Operator Name",
                Name = "Name"
            });

            dataGridView.CellValidating += dataGridView_CellValidating;

            FinishDataGridSetup();
        }

        /// <summary>
        /// Processes user modifications to the data grid's "Operator Name" column, ensuring that the new value is not
        /// empty and does not duplicate an existing name.
        /// </summary>
        private void dataGridView_CellValidating(object sender, DataGridViewCellValidatingEventArgs e)
        {
            // Only validate the "Name" column which corresponds to operator name.
            if (dataGridView.Columns[e.ColumnIndex].Name == "Name")
            {
                // Leading and trailing spaces are ignored, both for the blank check and for the
                // duplicate check.
                string newName = e.FormattedValue.ToString().Trim();

                if (string.IsNullOrWhiteSpace(newName))
                {
                    MessageBox.Show("Operator name cannot be blank.", "Duplicate Name Error",
                        MessageBoxButtons.OK, MessageBoxIcon.Warning);

                    // Revert to original value in the target cell.
                    CancelLastEdit(e.RowIndex, e.ColumnIndex);

                    e.Cancel = true;
                    return;
                }

                // Get the original value of the cell.
                string oldName = dataGridView.Rows[e.RowIndex].Cells[e.ColumnIndex].Value?.ToString().Trim();

                // The comparison ignores case. Renaming "Bob" to "BOB" is allowed, but taking
                // another operator's name in any casing is rejected.
                if (!string.Equals(newName, oldName, StringComparison.OrdinalIgnoreCase) &&
                    dataManager.Operators.Any(f => f.Name.Equals(newName, StringComparison.OrdinalIgnoreCase)))
                {
                    MessageBox.Show("The operator name already exists. Please choose a different name.", "Duplicate Name Error",
                        MessageBoxButtons.OK, MessageBoxIcon.Warning);

                    // Revert to original value in the target cell.
                    CancelLastEdit(e.RowIndex, e.ColumnIndex);

                    // Keeps focus in the cell until a valid name is entered or the edit is
                    // abandoned.
                    e.Cancel = true;
                }
            }
        }

        /// <summary>
        /// Handles the CellClick event for the DataGridView. Deletes the clicked operator. If there are no operators
        /// remaining, closes the ImplementPreferencesForm.
        /// </summary>
        protected override void DataGridView_CellClick(object sender, DataGridViewCellEventArgs e)
        {
            if (dataGridView.DataSource is BindingList<Operator> bindingList)
            {
                HandleDeleteButtonClick(e, bindingList, (op) => op.Name, (op) => bindingList.Remove(op));

                // Runs after every click, not only after a deletion.
                if (bindingList.Count == 0)
                {
                    // ToList takes a snapshot, because closing a form removes it from
                    // Application.OpenForms during the loop.
                    foreach (Form form in Application.OpenForms.Cast<Form>().ToList())
                    {
                        if (form is ImplementPreferencesForm)
                        {
                            form.Close();
                        }
                    }
                }

            }
        }

        /// <summary>
        /// Handles the "Save" button click to remove the FormClosing event handler of the ManagementForm, save action
        /// to a DataManager and close the ManagementForm.
        /// </summary>
        /// <remarks>
        /// Must remove FormClosing prior to form closing to manage pop-ups as inherited from Management Form.
        /// </remarks>
        protected override void saveButton_Click(object sender, EventArgs e)
        {
            // Avoid asking user to save changes while saving, otherwise on close it will save *again*.
            FormClosing -= ManagementForm_Closing;

            dataManager.SaveOperators();
            Close();
        }

        /// <summary>
        /// Prior to closing, checks the status of operators to see if changes have occurred. If they have, runs a pop-up
        /// asking to save. Implemented in ManagementForms prior to closing event.
        /// </summary>
        protected override void ManagementForm_Closing(object sender, FormClosingEventArgs e)
        {
            // Respects a cancellation set by an earlier handler. The prompt appears only when
            // there are unsaved changes.
            if (!e.Cancel && dataManager.HasUnsavedOperatorChanges())
            {
                DialogResult dialogResult = MessageBox.Show("Do you want to save changes?", "Save Changes",
                    MessageBoxButtons.YesNoCancel, MessageBoxIcon.Question);

                // Yes saves and closes, No closes without saving, and Cancel keeps the form open.
                if (dialogResult == DialogResult.Yes)
                {
                    dataManager.SaveOperators();
                }
                else if (dialogResult == DialogResult.Cancel)
                {
                    e.Cancel = true;
                }
            }
        }

        /// <summary>
        /// Handles the delete button click event, adding logic for system necessary "Default" operator.
        /// </summary>
        /// <param name="e">The event data.</param>
        /// <param name="bindingList">The BindingList of T which aligns to the input elements.</param>
        /// <param name="getName">Function to get the name of the item.</param>
        /// <param name="deleteAction">Action to perform the deletion (usually just removing the item from the list).</param>
        /// <returns>True if an item's status was deleted.</returns>
        protected override bool HandleDeleteButtonClick<T>(DataGridViewCellEventArgs e, BindingList<T> bindingList, Func<T, string> getName, Action<T> deleteAction)
        {
            // Prevent deleting the default operator - this means there are no other operators.
            if (e.RowIndex < 0 || bindingList.Count == 0 || (getName(bindingList[e.RowIndex]) == Operator.DEFAULT_OPERATOR_NAME && bindingList.Count == 1))
            {
                return false;
            }

            return base.HandleDeleteButtonClick(e, bindingList, getName, deleteAction);
        }
    }
}
