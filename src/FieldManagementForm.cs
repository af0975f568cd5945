using System.ComponentModel;
using Microsoft.Web.WebView2.WinForms;

namespace Field_Time
{
    /// <summary>
    /// Single tab management form for fields, with changes to grid reflected in map.
    /// </summary>
    internal class FieldManagementForm : ManagementForm
    {
        private WebView2 webView;

        /// <summary>
        /// Initializes a new instance of the FieldManagementForm class.
        /// </summary>
        /// <param name="dataManager">The data manager.</param>
        /// <param name="webView">Reference to the web view containing the map.</param>
        public FieldManagementForm(DataManager dataManager, WebView2 webView) : base(dataManager)
        {
            // Set after the base constructor has already run InitializeDataGridView. The map must
            // be initialised before any rename or delete posts messages to it.
            this.webView = webView;
            Text = "Field Management";
        }

        /// <summary>
        /// Sets up the overall structure of the DataGridView but does not fill with data. Adds validation event and
        /// column clicking from base class. Field specific information included. Acres are read only as a function of
        /// polygon data.
        /// </summary>
        protected override void InitializeDataGridView()
        {
            dataGridView.AutoGenerateColumns = false;

            // Bind directly to the data manager's field list.
            dataGridView.DataSource = dataManager.Fields;

            dataGridView.Columns.Clear();

            dataGridView.Columns.Add(new DataGridViewTextBoxColumn
            {
                DataPropertyName = "Name",
                HeaderText = "Field Name",
                Name = "Name"
            });

            dataGridView.Columns.Add(new DataGridViewTextBoxColumn
            {
                DataPropertyName = "Acres",
                HeaderText = "Acres",
                Name = "Acres",
                ReadOnly = true,
                DefaultCellStyle = new DataGridViewCellStyle { Format = "N2" }
            });

            dataGridView.Columns.Add(new DataGridViewTextBoxColumn
            {
                DataPropertyName = "AngleOfRows",
                HeaderText = "Angle of Rows (0° - 180°)",
                Name = "AngleOfRows",
            });

            dataGridView.CellValidating += dataGridView_CellValidating;
            // No placeholder row, so every grid row index maps to an existing field.
            dataGridView.AllowUserToAddRows = false;
            FinishDataGridSetup();
        }

        /// <summary>
        /// Handles the validation and modification of Fields in the DataGrideView.
        /// Does not modify datamanager's internal tracking of fields, since underlying
        /// data source is the same as the datamanager.
        /// </summary>
        private void dataGridView_CellValidating(object sender, DataGridViewCellValidatingEventArgs e)
        {
            if (dataGridView.Columns[e.ColumnIndex].Name == "AngleOfRows")
            {
                // Only integers are range-checked here. Other input is left to the grid's own
                // conversion, which reports failures through DataGridView_DataError.
                if (int.TryParse(e.FormattedValue.ToString(), out int n))
                {
                    // Both ends are inclusive: 0 and 180 are accepted.
                    if (n < 0 || n > 180)
                    {
                        MessageBox.Show("Angle must be between 0° - 180°.", "Input Error",
                            MessageBoxButtons.OK, MessageBoxIcon.Warning);

                        // Revert to original value in the target cell.
                        CancelLastEdit(e.RowIndex, e.ColumnIndex);

                        e.Cancel = true;
                    }
                }
            }

            if (dataGridView.Columns[e.ColumnIndex].Name == "Name")
            {
                string newName = e.FormattedValue.ToString().Trim();

                if (string.IsNullOrWhiteSpace(newName))
                {
                    MessageBox.Show("Field name cannot be blank.", "Duplicate Name Error",
                        MessageBoxButtons.OK, MessageBoxIcon.Warning);

                    CancelLastEdit(e.RowIndex, e.ColumnIndex);

                    e.Cancel = true;
                    return;
                }

                // Get the original value of the cell.
                string oldName = dataGridView.Rows[e.RowIndex].Cells[e.ColumnIndex].Value?.ToString().Trim();

                // A change of case alone sends nothing to the map.
                if (!string.Equals(newName, oldName, StringComparison.OrdinalIgnoreCase))
                {
                    // Case-insensitive, so "North" clashes with an existing "NORTH".
                    if (dataManager.Fields.Any(f => f.Name.Equals(newName, StringComparison.OrdinalIgnoreCase))) 
                    {
                        // Give option to group without retyping here
                        var groupChoice = MessageBox.Show("A field with this name already exists. What would you like to do?\n\n" +
                            "Yes: Group with the existing field\nNo: Enter a new, unique name", "Duplicate Field Name",
                            MessageBoxButtons.YesNo, MessageBoxIcon.Question);

                        // existingField already holds the new name; renamedField is the row being
                        // renamed, found by its old name.
                        var existingField = dataManager.GetFieldByName(newName);
                        var renamedField = dataManager.GetFieldByName(oldName);
                        
                        if (groupChoice == DialogResult.Yes)
                        {
                            // The map is updated only if grouping succeeds. The new label is taken
                            // from renamedField.Name after the merge, not from the typed text.
                            if (dataManager.GroupDuplicateField(existingField, renamedField, webView, true))
                            {
                                // Deselect field on map and remove it, then update polygon label
                                string deselectMessageJson = $"{{\"eventType\":\"fieldDeselected\", \"id\":{Newtonsoft.Json.JsonConvert.ToString(oldName)}}}";
                                webView.CoreWebView2.PostWebMessageAsString(deselectMessageJson);
                                
                                string renameMessageJson = $"{{\"eventType\":\"polygonIdUpdated\", \"oldId\":{Newtonsoft.Json.JsonConvert.ToString(oldName)}, \"newId\":{Newtonsoft.Json.JsonConvert.ToString(renamedField.Name)}}}";
                                webView.CoreWebView2.PostWebMessageAsString(renameMessageJson);
                            }

                            // Both answers cancel the edit, so the cell keeps its old name. A
                            // merge happens only through the data manager.
                            CancelLastEdit(e.RowIndex, e.ColumnIndex);
                            e.Cancel = true;
                            return;
                        }
                        else
                        {
                            CancelLastEdit(e.RowIndex, e.ColumnIndex);
                            e.Cancel = true;
                            return;
                        }
                    }

                    // Sent during validation, before the new name is committed. This edit is not
                    // cancelled, so the grid then commits it.
                    string deselectMessage = $"{{\"eventType\":\"fieldDeselected\", \"id\":{Newtonsoft.Json.JsonConvert.ToString(oldName)}}}";
                    webView.CoreWebView2.PostWebMessageAsString(deselectMessage);

                    // Update polygon label, no full trigger to avoid recalculating full grid.
                    string messageJson = $"{{\"eventType\":\"polygonIdUpdated\", \"oldId\":{Newtonsoft.Json.JsonConvert.ToString(oldName)}, \"newId\":{Newtonsoft.Json.JsonConvert.ToString(newName)}}}";
                    // The deselect is posted first, while the map still knows the polygon by its
                    // old id.
                    webView.CoreWebView2.PostWebMessageAsString(messageJson);
                }
            }
        }

        /// <summary>
        /// Handles the Delete button click event to remove a field if it is actually in the DataManager. Sends
        /// different messages to the webview2 map for visual removal of polygon.
        /// </summary>
        protected override void DataGridView_CellClick(object sender, DataGridViewCellEventArgs e)
        {
            if (e.RowIndex >= 0 && e.ColumnIndex >= 0 && dataGridView.Columns[e.ColumnIndex].Name == "DeleteButton")
            {
                var bindingList = dataGridView.DataSource as BindingList<Field>;
                // Clicks are ignored unless the data source is a BindingList<Field> and the row
                // index falls within it.
                if (bindingList != null && bindingList.Count > 0 && e.RowIndex < bindingList.Count)
                {
                    var field = bindingList[e.RowIndex];
                    if (field != null && !string.IsNullOrWhiteSpace(field.Name))
                    {
                        if (MessageBox.Show($"Are you sure you want to delete the field '{field.Name}'?", "Confirm Deletion",
                            MessageBoxButtons.YesNo, MessageBoxIcon.Warning) == DialogResult.Yes)
                        {
                            // The name is captured before removal so that both map messages can
                            // still use it.
                            string fieldName = field.Name;
                            bindingList.Remove(field);

                            string messageJson = "{\"eventType\":\"fieldDeselected\", \"id\":" + Newtonsoft.Json.JsonConvert.ToString(fieldName) + "}";

                            webView.CoreWebView2.PostWebMessageAsString(messageJson);

                            string deleteMessageJson = "{\"eventType\":\"polygonIdDeleted\", \"id\":" + Newtonsoft.Json.JsonConvert.ToString(fieldName) + "}";
                            
                            // The deselect is sent before the delete, so the map does not keep a
                            // selection on a polygon that no longer exists.
                            webView.CoreWebView2.PostWebMessageAsString(deleteMessageJson);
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

            dataManager.SaveFields();
            Close(); // Close the form after saving
        }

        /// <summary>
        /// Prior to closing, checks the status of fields to see if changes have occurred. If they have, runs a pop-up
        /// asking to save. Implemented in ManagementForms prior to closing event.
        /// </summary>
        protected override void ManagementForm_Closing(object sender, FormClosingEventArgs e)
        {
            // Respects a cancellation set by an earlier handler. Yes saves, No discards, and
            // Cancel keeps the form open.
            if (!e.Cancel && dataManager.HasUnsavedFieldChanges())
            {
                DialogResult dialogResult = MessageBox.Show("Do you want to save changes?", "Save Changes",
                    MessageBoxButtons.YesNoCancel, MessageBoxIcon.Question);

                if (dialogResult == DialogResult.Yes)
                {
                    dataManager.SaveFields();
                }
                else if (dialogResult == DialogResult.Cancel)
                {
                    e.Cancel = true;
                }
            }
        }
    }
}
