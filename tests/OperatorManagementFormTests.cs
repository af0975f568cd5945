/*
 * Drives OperatorManagementForm's grid through TestApp helpers against a fresh DataManager,
 * checking that grid edits change dataManager.Operators directly and that only saving writes to
 * disk. Each test starts with TestApp.Reset and wraps dialog-raising actions in ModalAnswers,
 * whose recorded Captions show which prompts appeared and in what order.
 */
using System.ComponentModel;

namespace Field_Time.Tests
{
    public class OperatorManagementFormTests
    {
        private static DataGridView Grid(Form form) => TestApp.Find<DataGridView>(form, "dataGridView");

        [Fact]
        public void AddsRenamesDeletesAndSavesOperators()
        {
            TestApp.Reset();
            var dataManager = new DataManager();
            var form = new OperatorManagementForm(dataManager);
            form.Show();
            var grid = Grid(form);
            // A single Yes is enough because the deletion confirmation is the only dialog this run
            // raises, as the captions check below proves.
            using (var answers = new ModalAnswers(DialogResult.Yes))
            {
                int row = TestApp.AddRow(grid);
                // A freshly added row starts as an operator with the default name before any edit.
                Assert.Equal(Operator.DEFAULT_OPERATOR_NAME, dataManager.Operators[row].Name);
                Assert.True(TestApp.EditCell(grid, row, "Name", "Alice"));
                Assert.True(TestApp.EditCell(grid, TestApp.AddRow(grid), "Name", "Bob"));
                Assert.Equal(new[] { "Alice", "Bob" }, dataManager.Operators.Select(o => o.Name));

                // Row 0 is Alice, so confirming with Yes leaves only Bob.
                TestApp.ClickCell(grid, 0, "DeleteButton");
                Assert.Equal(new[] { "Bob" }, dataManager.Operators.Select(o => o.Name));

                TestApp.ClickButton(form, "saveButton");
                Assert.True(form.IsDisposed);
                Assert.Equal(new[] { "Confirm Deletion" }, answers.Captions);
            }
            // A new DataManager reads what is on disk, so this proves the save persisted.
            Assert.Equal("Bob", new DataManager().Operators.Single().Name);
        }

        [Fact]
        public void RefusesBlankAndDuplicateNamesKeepsTheLastDefaultAndAsksBeforeClosingUnsaved()
        {
            TestApp.Reset();
            var dataManager = new DataManager();
            var form = new OperatorManagementForm(dataManager);
            form.Show();
            var grid = Grid(form);
            // Answers are used in order: two OK for the two refused names, Cancel for the first
            // Save Changes prompt, then No for the second.
            using (var answers = new ModalAnswers(DialogResult.OK, DialogResult.OK, DialogResult.Cancel, DialogResult.No))
            {
                int defaultRow = TestApp.AddRow(grid);
                // Deleting the only operator, which still has the default name, is refused without
                // any dialog, so no answer is used up.
                TestApp.ClickCell(grid, defaultRow, "DeleteButton");
                Assert.Single(dataManager.Operators);
                Assert.Empty(answers.Captions);

                int row = TestApp.AddRow(grid);
                Assert.True(TestApp.EditCell(grid, row, "Name", "Bob"));
                // A whitespace-only name is refused, so EditCell reports the edit did not stick.
                Assert.False(TestApp.EditCell(grid, row, "Name", "  "));
                // "default" differs from the existing "Default" only in case and is still refused
                // as a duplicate.
                Assert.False(TestApp.EditCell(grid, row, "Name", "default"));
                Assert.Equal(new[] { "Default", "Bob" }, dataManager.Operators.Select(o => o.Name));

                // Cancel on the Save Changes prompt keeps the form open.
                form.Close();
                Assert.False(form.IsDisposed);
                form.Close();
                Assert.True(form.IsDisposed);
                Assert.Equal(new[] { "Duplicate Name Error", "Duplicate Name Error", "Save Changes", "Save Changes" }, answers.Captions);
            }
            // Answering No means no operator file was ever written.
            Assert.False(File.Exists(Path.Combine(TestApp.DataFolder, "OperatorData.json")));
        }

        [Fact]
        public void DeletingTheLastRowOrPassingTheBlankRowAddsNoOperator()
        {
            TestApp.Reset();
            var dataManager = new DataManager();
            dataManager.Operators.Add(new Operator { Name = "Alice" });
            dataManager.Operators.Add(new Operator { Name = "Bob" });
            var form = new OperatorManagementForm(dataManager);
            form.Show();
            var grid = Grid(form);
            using (new ModalAnswers(DialogResult.Yes))
            {
                grid.CurrentCell = grid.Rows[1].Cells["DeleteButton"];
                TestApp.ClickCell(grid, 1, "DeleteButton");
                // Lets queued UI work finish before the list is checked.
                Application.DoEvents();
                Assert.Equal(new[] { "Alice" }, dataManager.Operators.Select(o => o.Name));

                grid.CurrentCell = grid.Rows[0].Cells["Name"];
                // After Bob is gone, row 1 is the grid's blank row; entering it and moving on must
                // not create an operator.
                grid.CurrentCell = grid.Rows[1].Cells["Name"];
                Application.DoEvents();
                Assert.Equal(new[] { "Alice" }, dataManager.Operators.Select(o => o.Name));
            }
            form.Dispose();
        }
    }
}
