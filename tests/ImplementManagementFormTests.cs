/*
 * Tests that drive ImplementManagementForm through its tabs and grid, checking adds, renames,
 * deletes, saving and refused edits. ModalAnswers gives each message box its DialogResult and
 * records the box captions.
 */
namespace Field_Time.Tests
{
    public class ImplementManagementFormTests
    {
        private static DataGridView Grid(Form form) => TestApp.Find<DataGridView>(form, "dataGridView");

        private static TabControl Tabs(Form form) => form.Controls.OfType<TabControl>().Single();

        [Fact]
        public void AddsRenamesAndDeletesOnEveryTabAndSaves()
        {
            TestApp.Reset();
            var dataManager = new DataManager();
            var alice = new Operator { Name = "Alice" };
            dataManager.Operators.Add(alice);
            var form = new ImplementManagementForm(dataManager);
            form.Show();
            var grid = Grid(form);
            var tabs = Tabs(form);
            Assert.Equal(new[] { "Combines", "Planters", "Sprayers", "Tillage" }, tabs.TabPages.Cast<TabPage>().Select(t => t.Text));

            using (var answers = new ModalAnswers(DialogResult.Yes))
            {
                for (int i = 0; i < 4; i++)
                {
                    tabs.SelectedIndex = i;
                    // A new row on each tab creates an implement of that tab's kind, in tab order.
                    Assert.True(TestApp.EditCell(grid, TestApp.AddRow(grid), "Name", $"Kind {i}"));
                }
                Assert.Equal(new[] { typeof(Combine), typeof(Planter), typeof(Sprayer), typeof(Tillage) }, dataManager.Implements.Select(i => i.GetType()));

                tabs.SelectedIndex = 0;
                Assert.True(TestApp.EditCell(grid, TestApp.AddRow(grid), "Name", "Spare"));
                // Row 0 on the Combines tab is Kind 0, so Harvester replaces it and Spare stays at
                // row 1.
                Assert.True(TestApp.EditCell(grid, 0, "Name", "Harvester"));
                Combine spare = dataManager.Implements.OfType<Combine>().Single(c => c.Name == "Spare");
                // Gives Alice settings for Spare so the test can see that deletion removes them
                // too.
                alice.ImplementSettings.Add(spare, new CombineSettings());

                TestApp.ClickCell(grid, 1, "DeleteButton");
                Assert.DoesNotContain(spare, dataManager.Implements);
                Assert.Empty(alice.ImplementSettings);

                TestApp.ClickButton(form, "saveButton");
                // Saving showed no message box; only the deletion confirmation was captured.
                Assert.Equal(new[] { "Confirm Deletion" }, answers.Captions);
            }
            // A fresh DataManager reads what was saved, which shows Spare gone and the rename
            // kept.
            Assert.Equal(new[] { "Harvester", "Kind 1", "Kind 2", "Kind 3" }, new DataManager().Implements.Select(i => i.Name));
        }

        [Fact]
        public void RefusesBlankOrDuplicateNamesAndNegativeWidths()
        {
            TestApp.Reset();
            var dataManager = new DataManager();
            dataManager.Implements.Add(new Planter { Name = "Planter" });
            dataManager.Implements.Add(new Sprayer { Name = "Sprayer" });
            var form = new ImplementManagementForm(dataManager);
            form.Show();
            // Tab 1 is Planters, so row 0 is the Planter.
            Tabs(form).SelectedIndex = 1;
            var grid = Grid(form);
            using (var answers = new ModalAnswers(DialogResult.OK))
            {
                // The blank name and SPRAYER, which matches the Sprayer regardless of case, both
                // give Duplicate Name Error; −1 gives Input Error.
                Assert.False(TestApp.EditCell(grid, 0, "Name", " "));
                Assert.False(TestApp.EditCell(grid, 0, "Name", "SPRAYER"));
                Assert.False(TestApp.EditCell(grid, 0, "Width", "-1"));
                Assert.True(TestApp.EditCell(grid, 0, "Width", "60"));
                Assert.Equal(new[] { "Duplicate Name Error", "Duplicate Name Error", "Input Error" }, answers.Captions);
            }
            // Refused edits leave the stored values alone; only the width of 60 is applied.
            Planter planter = dataManager.Implements.OfType<Planter>().Single();
            Assert.Equal("Planter", planter.Name);
            Assert.Equal(60, planter.Width);
        }
    }
}
