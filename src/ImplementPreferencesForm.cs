/*
 * Lets the user edit, per operator, the settings for each implement type, with one tab per type
 * sharing a single grid. The operator combo box is bound to dataManager.Operators. Choosing an
 * operator or loading the form calls LoadSettings, which picks a LoadImplementPreferences type
 * pair from the selected tab's title. That method fills in default settings for implements the
 * operator lacks, binds them to the grid and relabels its columns. Grid edits change the
 * operator's settings objects directly, and validation handlers reject out-of-range efficiency,
 * angle and speed values. Changes are persisted by dataManager.SaveOperators, called from the save
 * button or from the unsaved-changes prompt on closing.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;

namespace Field_Time
{
    /// <summary>
    /// Builds on the base form's tabControl, dataGridView and saveButton, overriding the steps that
    /// create and fill them.
    /// </summary>
    class ImplementPreferencesForm : TabbedManagementForm
    {
        private ComboBox operatorComboBox;
        /// <summary>
        /// Holds the same list object as dataManager.Operators, not a copy, so the drop-down
        /// follows changes made to that list while the form is open.
        /// </summary>
        private BindingList<Operator> operatorsSettingsBindingList;

        /// <summary>
        /// The tab titles also serve as the keys LoadSettings switches on, so a tab and its loader
        /// stay matched only while both use these constants.
        /// </summary>
        private const string CombinePreferences = "Combine Preferences";
        private const string PlanterPreferences = "Planter Preferences";
        private const string SprayerPreferences = "Sprayer Preferences";
        private const string TillagePreferences = "Tillage Preferences";

        /// <summary>
        /// When operatorImplementPair is given, its implement's type chooses the starting tab and
        /// its operator is preselected if that operator is in the list. It is stored before
        /// InitializeUI so the Load handler registered there can read it.
        /// </summary>
        public ImplementPreferencesForm(DataManager dataManager, OperatorImplementPair operatorImplementPair = null)
            : base(dataManager)
        {
            Text = "Implement Preferences";

            operatorsSettingsBindingList = dataManager.Operators;

            this.operatorImplementPair = operatorImplementPair;

            InitializeUI();
        }

        /// <summary>
        /// Left empty because the grid's columns only appear once LoadImplementPreferences sets its
        /// DataSource, and ConfigureGridColumns adjusts them after that.
        /// </summary>
        protected override void InitializeDataGridView()
        {
        }

        protected override void InitializeUI()
        {
            base.InitializeUI();

            // Operator label
            Label operatorLabel = new Label
            {
                Text = "Operator",
                TextAlign = System.Drawing.ContentAlignment.MiddleLeft,
                Height = 30,
                Width = 100,
                Padding = new Padding(10, 0, 0, 0),
                Left = 10,
                Top = tabControl.Bottom + 10,
            };

            // The label's right edge is 10 + 100 = 110, so the box starts at 115. With a client
            // width of 800 it is 800 - 110 - 20 = 670 wide, ending at 785 and leaving a 15 px
            // margin.
            operatorComboBox = new ComboBox
            {
                DropDownStyle = ComboBoxStyle.DropDownList,
                Left = operatorLabel.Right + 5, // 5 px spacing after the label
                Top = operatorLabel.Top,
                Width = this.ClientSize.Width - operatorLabel.Right - 20
            };
            operatorComboBox.DataSource = operatorsSettingsBindingList;
            operatorComboBox.DisplayMember = "Name";
            // This subscription comes after DataSource is set, so selection changes raised while
            // binding the list never reach the handler. The first grid load comes from the Load
            // handler instead.
            operatorComboBox.SelectedIndexChanged += OperatorComboBox_SelectedIndexChanged;
            // A closed form must stop following dataManager.Operators.
            FormClosed += (sender, e) => operatorComboBox.DataSource = null;
            operatorComboBox.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;

            dataGridView.Top = operatorLabel.Bottom + 10;
            // Fills the space between the operator row and the save button with 50 px to spare.
            // For example, a client height of 600, grid top 120 and a 30 px button give 600 - 120
            // - 30 - 50 = 400.
            dataGridView.Height = this.ClientSize.Height - dataGridView.Top - saveButton.Height - 50;

            dataGridView.DataError += new DataGridViewDataErrorEventHandler(DataGridView_DataError);
            dataGridView.CellValueChanged += new DataGridViewCellEventHandler(DataGridView_CellValueChanged);
            dataGridView.CellValidating += new DataGridViewCellValidatingEventHandler(dataGridView_CellValidating);
            dataGridView.CurrentCellDirtyStateChanged += dataGridView_CurrentCellDirtyStateChanged;

            // Add to the form
            Controls.Add(operatorLabel);
            Controls.Add(operatorComboBox);


            // Selection happens at Load rather than in the constructor. With no operators, nothing
            // is selected and the grid stays unbound.
            Load += (sender, e) =>
            {
                if (operatorsSettingsBindingList.Count > 0)
                {
                    // Contains checks the passed operator against the list's own items. If it is
                    // not there, the first operator is used instead.
                    if (operatorImplementPair != null && operatorsSettingsBindingList.Contains(operatorImplementPair.Operator))
                    {
                        operatorComboBox.SelectedItem = operatorImplementPair.Operator;
                    }
                    else
                    {
                        operatorComboBox.SelectedItem = operatorsSettingsBindingList[0];
                    }

                    // Called directly because assigning the item that is already selected does not
                    // change the index, so the change handler would not reload the grid.
                    LoadSettings();
                }
            };
        }

        protected override void InitializeTabs()
        {
            // Tabs are added in the order Combine, Planter, Sprayer, Tillage, so index 0 is the
            // Combine tab. Without an operatorImplementPair the selected tab is left as the
            // control sets it.
            base.InitializeTabs(); // Call base method to initialize the TabControl

            // Combine Preferences tab
            TabPage combinePreferences = new(CombinePreferences);
            tabControl.TabPages.Add(combinePreferences);

            // Planter Preferences tab
            TabPage planterPreferences = new(PlanterPreferences);
            tabControl.TabPages.Add(planterPreferences);

            // Sprayer Preferences tab
            TabPage sprayerPreferences = new(SprayerPreferences);
            tabControl.TabPages.Add(sprayerPreferences);

            // Tillage Preferences tab
            TabPage tillagePreferences = new(TillagePreferences);
            tabControl.TabPages.Add(tillagePreferences);

            // Will set which tab is being displayed based on the implement passed in
            if (operatorImplementPair != null)
            {
                // The pattern matches on the runtime type only. Any implement that is not one of
                // these four kinds falls back to the first tab.
                switch (operatorImplementPair.Implement)
                {
                    case Combine:
                        tabControl.SelectedTab = combinePreferences;
                        break;
                    case Planter:
                        tabControl.SelectedTab = planterPreferences;
                        break;
                    case Sprayer:
                        tabControl.SelectedTab = sprayerPreferences;
                        break;
                    case Tillage:
                        tabControl.SelectedTab = tillagePreferences;
                        break;
                    default:
                        tabControl.SelectedIndex = 0;
                        break;
                }
            }
        }

        /// <summary>
        /// T picks which implements to show and S is the settings class paired with it. The
        /// selected operator's ImplementSettings dictionary, keyed by implement, is both read and
        /// extended here.
        /// </summary>
        private void LoadImplementPreferences<T, S>() where T : Implement where S : ImplementSettings
        {
            Operator selectedOperator = (Operator)operatorComboBox.SelectedItem;

            foreach (Implement implement in dataManager.Implements)
            {
                // The is-pattern also accepts types derived from T. ContainsKey keeps any settings
                // the operator already has, so only implements without an entry get defaults.
                if (implement is T t && !selectedOperator.ImplementSettings.ContainsKey(t))
                {
                    // Activator.CreateInstance needs a public parameterless constructor on S and
                    // throws if there is none.
                    S setting = (S)Activator.CreateInstance(typeof(S));
                    setting.SetImplement(t);
                    // Defaults go into the operator's own dictionary, not just the view, so they
                    // remain after switching tabs or operators and are part of what SaveOperators
                    // writes.
                    selectedOperator.ImplementSettings.Add(t, setting);
                }
            }

            // Both checks are needed: keys filter by implement type, and values are checked so the
            // cast to S cannot fail.
            var implementSettingsForType = selectedOperator.ImplementSettings
                                        .Where(kvp => kvp.Key is T && kvp.Value is S)
                                        .Select(kvp => (S)kvp.Value)
                                        .ToList();

            // The list is new, but its items are the operator's settings objects themselves.
            // Editing a cell therefore changes the operator, while adding or removing grid rows
            // would not touch the dictionary.
            BindingList<S> implementsSettingsBindingList = new BindingList<S>(implementSettingsForType);

            dataGridView.DataSource = implementsSettingsBindingList;

            // Must come after the DataSource assignment, because the columns it renames are
            // created by that binding.
            ConfigureGridColumns<T>();
        }

        /// <summary>
        /// Columns are looked up by the settings property names. A name absent from the bound type
        /// makes the indexer return null, and the next property access throws. So every S must
        /// expose the shared properties as well as those named in its own branch.
        /// </summary>
        private void ConfigureGridColumns<T>()
        {
            dataGridView.Columns["Name"].ReadOnly = true;

            // Set the display index explicitly
            dataGridView.Columns["Name"].DisplayIndex = 0;

            dataGridView.Columns["EfficiencyFactor"].HeaderText = "Efficiency Factor (0.0 - 1.0)";
            dataGridView.Columns["EfficiencyFactor"].DisplayIndex = 1;

            dataGridView.Columns["TurnAroundTimeSeconds"].HeaderText = "Turnaround Time (seconds)";
            // Hidden columns stay bound; they are only kept off screen. Columns given no
            // DisplayIndex keep their relative order after the first five.
            dataGridView.Columns["TurnAroundTimeSeconds"].Visible = false;

            dataGridView.Columns["TargetSpeed"].HeaderText = "Target Speed (mi/hr)";
            dataGridView.Columns["TargetSpeed"].DisplayIndex = 2;

            dataGridView.Columns["RoadSpeed"].HeaderText = "Road Speed (mi/hr)";
            dataGridView.Columns["RoadSpeed"].DisplayIndex = 3;

            
            dataGridView.Columns["AngleWorkedRelativeToRow"].HeaderText = "Angle Worked Relative to Row (degrees)";
            dataGridView.Columns["AngleWorkedRelativeToRow"].DisplayIndex = 4;

            dataGridView.Columns["FoldUnfoldTimeSeconds"].HeaderText = "Fold/Unfold Time (seconds)";
            dataGridView.Columns["FoldUnfoldTimeSeconds"].Visible = false;

            // Branches compare T exactly, so a subclass of one of these types gets only the shared
            // setup above.
            if (typeof(T) == typeof(Combine))
            {
                dataGridView.Columns["Name"].HeaderText = "Combine Name";

                dataGridView.Columns["ExpectedYieldAverageOfFields"].HeaderText = "Expected Yield Average (bu/ac)";
                dataGridView.Columns["NumberHeadlandPasses"].HeaderText = "Number of Headland Passes";
                dataGridView.Columns["StopToDump"].HeaderText = "Stop to Dump?";
                dataGridView.Columns["TimeToDriveToTruckSeconds"].HeaderText = "Time to Drive to Truck (seconds)";
                dataGridView.Columns["TimeToDriveToTruckSeconds"].Visible = false;
                dataGridView.Columns["TimeToBackIntoCornersSeconds"].HeaderText = "Time To Back Into Corners (seconds)";
                dataGridView.Columns["TimeToBackIntoCornersSeconds"].Visible = false;

            }
            else if (typeof(T) == typeof(Planter))
            {
                dataGridView.Columns["Name"].HeaderText = "Planter Name";

                dataGridView.Columns["NumberHeadlandPasses"].HeaderText = "Number of Headland Passes";
                dataGridView.Columns["NumberPassesOnNonHeadlands"].HeaderText = "Number of Non-Headland Passes";
                dataGridView.Columns["AcresPerFill"].HeaderText = "Acres per Fill";
                dataGridView.Columns["FillUpTimeMinutes"].HeaderText = "Fill Up Time (minutes)";
                dataGridView.Columns["TimeToBackIntoCornersSeconds"].HeaderText = "Time To Back Into Corners (seconds)";
                dataGridView.Columns["TimeToBackIntoCornersSeconds"].Visible = false;
            }
            else if (typeof(T) == typeof(Sprayer))
            {
                dataGridView.Columns["Name"].HeaderText = "Sprayer Name";

                dataGridView.Columns["NumberFieldWraps"].HeaderText = "Number of Field Wraps";
                dataGridView.Columns["SprayerRateGallonsPerAcre"].HeaderText = "Sprayer Rate (gallons per acre)";
                dataGridView.Columns["FillUpTimeMinutes"].HeaderText = "Fill Up Time (minutes)";
            }
            else if (typeof(T) == typeof(Tillage))
            {
                dataGridView.Columns["Name"].HeaderText = "Tillage Name";

                dataGridView.Columns["NumberHeadlandPasses"].HeaderText = "Number of Headland Passes";
                dataGridView.Columns["NumberPassesOnNonHeadlands"].HeaderText = "Number of Non-Headland Passes";
                dataGridView.Columns["TimeToBackIntoCornersSeconds"].HeaderText = "Time To Back Into Corners (seconds)";
                dataGridView.Columns["TimeToBackIntoCornersSeconds"].Visible = false;
            }

            // Perform autofit for the "Name" column (after the other columns have been configured)
            int nameColumnIndex = dataGridView.Columns["Name"].Index;
            // Runs last so the width fits the final header text as well as every cell.
            dataGridView.AutoResizeColumn(nameColumnIndex, DataGridViewAutoSizeColumnMode.AllCells);
        }

        protected override void LoadSettings()
        {
            // Dispatches on the visible tab title rather than its index. A tab whose title matches
            // no constant leaves the grid bound to whatever it showed before.
            switch (tabControl.SelectedTab.Text)
            {
                case CombinePreferences:
                    LoadImplementPreferences<Combine, CombineSettings>();
                    break;
                case PlanterPreferences:
                    LoadImplementPreferences<Planter, PlanterSettings>();
                    break;
                case SprayerPreferences:
                    LoadImplementPreferences<Sprayer, SprayerSettings>();
                    break;
                case TillagePreferences:
                    LoadImplementPreferences<Tillage, TillageSettings>();
                    break;
                default:
                    break;
            }
        }

        private void OperatorComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Skips moments when nothing, or a non-Operator item, is selected, such as while the
            // list is being rebound.
            if (operatorComboBox.SelectedItem is Operator)
            {
                LoadSettings();
            }
        }

        protected virtual void DataGridView_CellValueChanged(object sender, DataGridViewCellEventArgs e)
        {
            if (e.RowIndex >= 0 && e.ColumnIndex >= 0)
            {
                // Committing the edit right away pushes the value into the bound settings object
                // as soon as the cell changes. Header cells (index -1) are ignored. The handler is
                // detached meanwhile, since a grid without a re-entry guard (Mono's) raises this
                // event again from inside EndEdit.
                dataGridView.CellValueChanged -= DataGridView_CellValueChanged;
                dataGridView.EndEdit();
                dataGridView.CellValueChanged += DataGridView_CellValueChanged;
            }
        }

        // Handles the data validation for all fields on the grid
        protected virtual void dataGridView_CellValidating(object sender, DataGridViewCellValidatingEventArgs e)
        {
            // Efficiency validation: 0.0 - 1.0
            if (dataGridView.Columns[e.ColumnIndex].Name == "EfficiencyFactor")
            {
                // Text that does not parse is not rejected here; it is left to the grid's own
                // conversion, which reports failures through DataError. For example, 1.5 is
                // rejected and 0.85 passes.
                if (double.TryParse(e.FormattedValue.ToString(), out double value))
                {
                    if (value < 0.0 || value > 1.0)
                    {
                        MessageBox.Show("Efficiency Factor must be between 0.0 and 1.0.", "Input Error", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                        CancelLastEdit(e.RowIndex, e.ColumnIndex);
                        e.Cancel = true;
                    }
                }
                return;
            }

            // Angle Worked Relative to Row validation: 0 - 180
            if (dataGridView.Columns[e.ColumnIndex].Name == "AngleWorkedRelativeToRow")
            {
                // Parsed as an int, so a value like 45.5 fails parsing and passes this check. Both
                // 0 and 180 are accepted.
                if (int.TryParse(e.FormattedValue.ToString(), out int angle))
                {
                    if (angle < 0 || angle > 180)
                    {
                        MessageBox.Show("Angle must be between 0° - 180°.", "Input Error", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                        CancelLastEdit(e.RowIndex, e.ColumnIndex);
                        e.Cancel = true;
                    }
                }
                return;
            }

            // Speed Validation
            if (dataGridView.Columns[e.ColumnIndex].Name == "TargetSpeed" ||
                dataGridView.Columns[e.ColumnIndex].Name == "RoadSpeed")
            {
                // Unlike the two checks above, text that does not parse is rejected here too,
                // including an empty cell. Zero is an allowed speed.
                if (double.TryParse(e.FormattedValue.ToString(), out double value))
                {
                    if (value < 0)
                    {
                        MessageBox.Show("Speed cannot be negative.", "Input Error", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                        CancelLastEdit(e.RowIndex, e.ColumnIndex);
                        e.Cancel = true;
                    }
                }
                else
                {
                    MessageBox.Show("Please enter a valid number for speed.", "Input Error", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    CancelLastEdit(e.RowIndex, e.ColumnIndex);
                    e.Cancel = true;
                }
            }
        }

        public override void ManagementForm_Resize(object sender, EventArgs e)
        {
            // The null check skips re-fitting before settings are first bound, when the grid has
            // no Name column yet.
            base.ManagementForm_Resize(sender, e);

            // Ensure the grid resize occurs after all procedures have completed
            if (dataGridView.Columns["Name"] != null)
            {
                int nameColumnIndex = dataGridView.Columns["Name"].Index;
                dataGridView.AutoResizeColumn(nameColumnIndex, DataGridViewAutoSizeColumnMode.AllCells);
            }
        }

        // This is one way to have the dropdown action actually fire a change event by ending the selection instead of waiting for the grid to lose focus. Needed for having em for data binding
        protected void dataGridView_CurrentCellDirtyStateChanged(object sender, EventArgs e)
        {
            // The Contains test comes first so that grids without a StopToDump column, which only
            // the Combine branch labels, are never indexed by that name.
            if (dataGridView.IsCurrentCellDirty && dataGridView.Columns.Contains("StopToDump")
                && dataGridView.CurrentCell.ColumnIndex == dataGridView.Columns["StopToDump"].Index)
            {
                dataGridView.CommitEdit(DataGridViewDataErrorContexts.Commit);
            }
        }

        private void TabControl_SelectedIndexChanged(object sender, EventArgs e)
        {
            LoadSettings();
        }

        // No selection actions to take
        protected override void DataGridView_CellClick(object sender, DataGridViewCellEventArgs e) { }


        protected override void saveButton_Click(object sender, EventArgs e)
        {
            // Unhooking the closing handler first stops Close from asking about unsaved changes
            // that have just been saved.
            FormClosing -= ManagementForm_Closing;

            dataManager.SaveOperators();

            Close();
        }

        protected override void ManagementForm_Closing(object sender, FormClosingEventArgs e)
        {
            // Respects a cancel already set by an earlier FormClosing handler, so no prompt is
            // shown in that case.
            if (!e.Cancel)
            {
                // Check if there are unsaved changes
                if (dataManager.HasUnsavedOperatorChanges())
                {
                    // Yes saves and then closes, No closes without saving, and Cancel keeps the
                    // form open.
                    DialogResult result = MessageBox.Show("Do you want to save changes?", "Save Changes", MessageBoxButtons.YesNoCancel, MessageBoxIcon.Question);

                    if (result == DialogResult.Yes)
                    {
                        dataManager.SaveOperators();
                    }
                    else if (result == DialogResult.Cancel)
                    {
                        e.Cancel = true;
                    }
                }
            }
        }
    }
}
