/*
 * Drives the implement-preferences form through the shared test harness. Each test resets app
 * state, builds a DataManager with operators and implements, shows the form, and then reads or
 * edits its grid and tab control. The tests check four things. The grid's rows and columns follow
 * the selected tab's implement kind. Edits land in the chosen operator's per-implement settings
 * and survive a save and reload. Out-of-range or unparsable cell values are refused with a message
 * box. The form closes, or stops following operator changes, as the operator form and the main
 * menu act on it.
 */
namespace Field_Time.Tests
{
    public class ImplementPreferencesFormTests
    {
        /// <summary>
        /// Columns that every implement kind shows. Each tab check adds its kind's own columns and
        /// compares both lists after sorting, so the grid's column order doesn't matter.
        /// </summary>
        private static readonly string[] SharedColumns =
        {
            "Name", "EfficiencyFactor", "TurnAroundTimeSeconds", "TargetSpeed", "RoadSpeed", "AngleWorkedRelativeToRow", "FoldUnfoldTimeSeconds"
        };

        private static DataGridView Grid(Form form) => TestApp.Find<DataGridView>(form, "dataGridView");

        /// <summary>
        /// Two operators and three implements: two combines, then a planter. Index 2 is the only
        /// planter, and the combine tab should show two rows.
        /// </summary>
        private static DataManager ManagerWithData()
        {
            var dataManager = new DataManager();
            dataManager.Operators.Add(new Operator { Name = "Alice" });
            dataManager.Operators.Add(new Operator { Name = "Bob" });
            dataManager.Implements.Add(new Combine { Name = "C1" });
            dataManager.Implements.Add(new Combine { Name = "C2" });
            dataManager.Implements.Add(new Planter { Name = "P1" });
            return dataManager;
        }

        [Fact]
        public void ListsTheChosenOperatorsSettingsForEachKindAndSavesThem()
        {
            TestApp.Reset();
            var dataManager = ManagerWithData();
            // Implements are written to storage before the form opens. This lets the fresh
            // DataManager read at the end load them alongside whatever the save button writes.
            dataManager.SaveImplements();
            Operator bob = dataManager.Operators[1];
            // Opening on the second operator, paired with the planter, should select that operator
            // in the combo box and select the planter tab.
            var form = new ImplementPreferencesForm(dataManager, new OperatorImplementPair(bob, dataManager.Implements[2]));
            form.Show();
            var grid = Grid(form);
            var tabs = form.Controls.OfType<TabControl>().Single();

            Assert.Equal("Planter Preferences", tabs.SelectedTab.Text);
            Assert.Same(bob, form.Controls.OfType<ComboBox>().Single().SelectedItem);
            Assert.Equal(new[] { "P1" }, grid.Rows.Cast<DataGridViewRow>().Select(r => r.Cells["Name"].Value));
            Assert.Equal(SharedColumns.Concat(new[] { "NumberHeadlandPasses", "NumberPassesOnNonHeadlands", "AcresPerFill", "FillUpTimeMinutes", "TimeToBackIntoCornersSeconds" }).OrderBy(c => c),
                grid.Columns.Cast<DataGridViewColumn>().Select(c => c.Name).OrderBy(c => c));

            // Tab index 0 is the combine tab and index 1 the planter tab. Tabs 2 and 3 differ by
            // their extra columns: tab 2 adds wraps, spray rate and fill time, and tab 3 adds
            // headland passes, non-headland passes and corner time.
            tabs.SelectedIndex = 0;
            Assert.Equal(new[] { "C1", "C2" }, grid.Rows.Cast<DataGridViewRow>().Select(r => r.Cells["Name"].Value));
            Assert.Equal(SharedColumns.Concat(new[] { "ExpectedYieldAverageOfFields", "NumberHeadlandPasses", "StopToDump", "TimeToDriveToTruckSeconds", "TimeToBackIntoCornersSeconds" }).OrderBy(c => c),
                grid.Columns.Cast<DataGridViewColumn>().Select(c => c.Name).OrderBy(c => c));
            tabs.SelectedIndex = 2;
            Assert.Equal(SharedColumns.Concat(new[] { "NumberFieldWraps", "SprayerRateGallonsPerAcre", "FillUpTimeMinutes" }).OrderBy(c => c),
                grid.Columns.Cast<DataGridViewColumn>().Select(c => c.Name).OrderBy(c => c));
            tabs.SelectedIndex = 3;
            Assert.Equal(SharedColumns.Concat(new[] { "NumberHeadlandPasses", "NumberPassesOnNonHeadlands", "TimeToBackIntoCornersSeconds" }).OrderBy(c => c),
                grid.Columns.Cast<DataGridViewColumn>().Select(c => c.Name).OrderBy(c => c));

            tabs.SelectedIndex = 0;
            // EditCell returns whether the edit was accepted. The value goes straight into the
            // operator's settings for the first combine, before any save.
            Assert.True(TestApp.EditCell(grid, 0, "TargetSpeed", "7.5"));
            Assert.Equal(7.5, bob.ImplementSettings[dataManager.Implements[0]].TargetSpeed);
            TestApp.ClickButton(form, "saveButton");

            // A new DataManager reloads from storage, so this proves the save button persisted the
            // edit. The setting is found by its Name.
            Operator saved = new DataManager().Operators.Single(o => o.Name == "Bob");
            Assert.Equal(7.5, saved.ImplementSettings.Values.Single(s => s.Name == "C1").TargetSpeed);
        }

        [Fact]
        public void RefusesOutOfRangeEfficiencyAndAngleAndBadSpeeds()
        {
            TestApp.Reset();
            var dataManager = ManagerWithData();
            // With no pair given, the form opens on the first operator and the first tab, so row 0
            // edits the first operator's settings for the first combine.
            var form = new ImplementPreferencesForm(dataManager);
            form.Show();
            var grid = Grid(form);
            // Each refused edit raises one message box, answered OK. Clearing the captions for
            // each case proves that every bad value is reported, not only the first.
            using (var answers = new ModalAnswers(DialogResult.OK))
            {
                // The bad values are an out-of-range efficiency of 1.5, an angle of 181, a
                // negative speed, and text that doesn't parse as a number. An angle of 180 is
                // accepted below, so that bound is inclusive.
                foreach (var (column, text) in new[] { ("EfficiencyFactor", "1.5"), ("AngleWorkedRelativeToRow", "181"), ("TargetSpeed", "-1"), ("RoadSpeed", "fast") })
                {
                    answers.Captions.Clear();
                    Assert.False(TestApp.EditCell(grid, 0, column, text));
                    Assert.NotEmpty(answers.Captions);
                }
                Assert.True(TestApp.EditCell(grid, 0, "AngleWorkedRelativeToRow", "180"));
            }
            ImplementSettings settings = dataManager.Operators[0].ImplementSettings[dataManager.Implements[0]];
            // Refused edits leave the defaults of a fresh ImplementSettings in place.
            Assert.Equal(new ImplementSettings().EfficiencyFactor, settings.EfficiencyFactor);
            Assert.Equal(new ImplementSettings().TargetSpeed, settings.TargetSpeed);
            Assert.Equal(new ImplementSettings().RoadSpeed, settings.RoadSpeed);
            Assert.Equal(180, settings.AngleWorkedRelativeToRow);
        }

        [Fact]
        public void ClosesWhenTheOperatorFormDeletesTheLastOperator()
        {
            TestApp.Reset();
            var dataManager = new DataManager();
            dataManager.Operators.Add(new Operator { Name = "Alice" });
            var preferences = new ImplementPreferencesForm(dataManager);
            preferences.Show();
            var operators = new OperatorManagementForm(dataManager);
            operators.Show();
            // The answers are consumed in the order the operator form's message boxes appear.
            using (var answers = new ModalAnswers(DialogResult.Yes, DialogResult.No))
            {
                // Deleting the only operator leaves none to show preferences for. The preferences
                // form must therefore dispose itself, while the operator form stays open.
                TestApp.ClickCell(TestApp.Find<DataGridView>(operators, "dataGridView"), 0, "DeleteButton");
                Assert.Empty(dataManager.Operators);
                Assert.True(preferences.IsDisposed);
                Assert.False(operators.IsDisposed);
            }
        }

        [Fact]
        public void AClosedPreferencesFormNoLongerFollowsTheOperators()
        {
            TestApp.Reset();
            // Saved data gives the main form one operator. Adding a second before the delete
            // leaves one behind afterwards.
            MainFormTests.SaveData();
            // No answers the Save Changes prompt and Yes answers Confirm Deletion, matching the
            // caption order asserted at the end.
            using (var answers = new ModalAnswers(DialogResult.No, DialogResult.Yes))
            using (var form = MainFormTests.Open())
            {
                DataManager dataManager = MainFormTests.Data(form);
                dataManager.Operators.Add(new Operator { Name = "Bob" });
                TestApp.ClickMenu(form, "implementPreferencesMenuItem");
                // The preferences form is closed before any operator changes. The deletion below
                // must still update the main form's operator list.
                TestApp.OpenForm<ImplementPreferencesForm>().Close();

                TestApp.ClickMenu(form, "operatorsMenuItem");
                TestApp.ClickCell(TestApp.Find<DataGridView>(TestApp.OpenForm<OperatorManagementForm>(), "dataGridView"), 0, "DeleteButton");
                Assert.Equal(new[] { "Bob" }, dataManager.Operators.Select(o => o.Name));
                Assert.Equal(new[] { "Bob" }, TestApp.Find<ComboBox>(form, "operatorComboBox").Items.Cast<Operator>().Select(o => o.Name));
                Assert.Equal(new[] { "Save Changes", "Confirm Deletion" }, answers.Captions);
            }
        }
    }
}
