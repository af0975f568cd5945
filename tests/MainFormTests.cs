/*
 * Exercises the main window end to end. Helpers write a data set to storage the way an earlier run
 * would, open the main form, and reach its private DataManager, its TimeManager and its map view.
 * Map clicks are faked by sending page messages to the WebView2. Each test resets app state, opens
 * the form, and drives menus, buttons and message boxes through the harness. It then checks the
 * combo boxes, the selection list, the messages posted to the map, and the text and figures of the
 * time estimate. The map tests reuse Open, Map, Data, Names, SaveData and ClickField.
 */
using Microsoft.Web.WebView2.WinForms;
using NetTopologySuite.Features;
using NetTopologySuite.Geometries;

namespace Field_Time.Tests
{
    public class MainFormTests
    {
        internal static MainForm Open()
        {
            var form = new MainForm();
            form.Show();
            return form;
        }

        /// <summary>
        /// The map control is the JSON channel in both directions: tests read what the form posted
        /// to it and inject what the page would send.
        /// </summary>
        internal static WebView2 Map(MainForm form) => TestApp.Find<WebView2>(form, "webView");

        /// <summary>
        /// Reads the form's private dataManager field. It is null when the form refuses to start,
        /// as the expired-trial test checks.
        /// </summary>
        internal static DataManager Data(MainForm form) => TestApp.Get<DataManager>(form, "dataManager");

        internal static TimeManager Estimate(MainForm form) => TestApp.Get<TimeManager>(form, "timeManager");

        /// <summary>
        /// Casts to ListBox and its items to Field, so only a list box of fields can be passed.
        /// </summary>
        internal static List<string> Names(ListControl list) => ((ListBox)list).Items.Cast<Field>().Select(f => f.Name).ToList();

        /// <summary>
        /// Saves an operator, a planter and the given fields, as the program would have earlier.
        /// </summary>
        internal static void SaveData(params Field[] fields)
        {
            // A separate DataManager writes everything to storage, so a form opened afterwards
            // loads it as it would on a real start.
            var dataManager = new DataManager();
            foreach (Field field in fields)
                dataManager.Fields.Add(field);
            dataManager.Operators.Add(new Operator { Name = "Alice" });
            dataManager.Implements.Add(new Planter { Name = "Seeder" });
            // Together with the planter this gives two implements, which the main form lists with
            // the sprayer first.
            dataManager.Implements.Add(new Sprayer { Name = "Boom", TankCapacityGallons = 800 });
            dataManager.SaveAll();
        }

        internal static void ClickField(MainForm form, string name)
        {
            // Builds the polygonClicked message the page sends when a field is clicked, using the
            // field's name as its id.
            TestApp.SendFromPage(Map(form), $"{{\"eventType\":\"polygonClicked\",\"id\":\"{name}\"}}");
        }

        [Fact]
        public void StartsOnAFreshTrialAndShowsTheDaysLeft()
        {
            TestApp.Reset();
            using (var form = Open())
            {
                // A reset leaves no trial file, so the first open creates one and counts the full
                // 180 days.
                Assert.Contains("180 days left", form.Text);
                Assert.True(File.Exists(TestApp.TrialFile));
            }
        }

        [Fact]
        public void AnExpiredTrialIsToldAndTheWindowDoesNotOpen()
        {
            TestApp.Reset();
            // A start date written 181 days back puts the trial past its 180 days.
            File.WriteAllText(TestApp.TrialFile, DateTime.Now.AddDays(-181).ToString("yyyy-MM-dd"));
            using (var answers = new ModalAnswers(DialogResult.OK))
            using (var form = Open())
            {
                Assert.Equal(new[] { "Trial Expired" }, answers.Captions);
                // On an expired trial the form stays hidden and never creates its DataManager.
                Assert.False(form.Visible);
                Assert.Null(Data(form));
            }
        }

        [Fact]
        public void LoadsTheSavedDataAndShowsTheSavedFieldsOnTheMap()
        {
            TestApp.Reset();
            // The second argument moves the square's latitude from 41, seen in North's posted
            // coordinates, to 40.99.
            SaveData(TestApp.Square("North"), TestApp.Square("South", 40.99));
            using (var form = Open())
            {
                Assert.Equal(new[] { "Alice" }, TestApp.Find<ComboBox>(form, "operatorComboBox").Items.Cast<Operator>().Select(o => o.Name));
                Assert.Equal(new[] { "Boom", "Seeder" }, TestApp.Find<ComboBox>(form, "implementComboBox").Items.Cast<Implement>().Select(i => i.Name));
                // Each loaded field is posted to the map as one addField message, in storage
                // order, with coordinates given as latitude then longitude.
                List<string> posted = TestApp.Posted(Map(form));
                Assert.Equal(2, posted.Count);
                Assert.StartsWith("{\"eventType\":\"addField\",\"id\":\"North\",\"coordinates\":[[41.0,-93.0],", posted[0]);
                Assert.Contains("\"id\":\"South\"", posted[1]);
            }
        }

        [Fact]
        public void FieldsDeletedInTheFieldsFormLeaveTheSelectionAndTheirGroup()
        {
            TestApp.Reset();
            SaveData(TestApp.Square("North"), TestApp.Square("South", 40.99));
            using (var answers = new ModalAnswers(DialogResult.Yes, DialogResult.No))
            using (var form = Open())
            {
                DataManager dataManager = Data(form);
                // Grouping the two fields lets the test check that the group dissolves once one
                // member is deleted.
                dataManager.GroupDuplicateField(dataManager.Fields[0], dataManager.Fields[1], null, false);
                ClickField(form, "North");
                ClickField(form, "South");

                TestApp.ClickMenu(form, "fieldsMenuItem");
                var fieldsForm = TestApp.OpenForm<FieldManagementForm>();
                // Row 0 is North. Yes answers the deletion prompt, and No declines the save prompt
                // that closing the fields form raises.
                TestApp.ClickCell(TestApp.Find<DataGridView>(fieldsForm, "dataGridView"), 0, "DeleteButton");
                fieldsForm.Close();

                Assert.Equal(new[] { "Confirm Deletion", "Save Changes" }, answers.Captions);
                Assert.Equal(new[] { "South" }, Names(TestApp.Find<ListBox>(form, "selectedFieldsListBox")));
                // The estimate's field lines drop the deleted field as well as the list box.
                Assert.Equal(new[] { "South" }, Estimate(form).FieldLines.Keys.Select(f => f.Name));
                Assert.Empty(dataManager.FieldGroups);
            }
        }

        [Fact]
        public void FieldsRenamedInTheFieldsFormLeaveTheSelection()
        {
            TestApp.Reset();
            SaveData(TestApp.Square("North"), TestApp.Square("South", 40.99));
            using (var form = Open())
            {
                ClickField(form, "North");
                ClickField(form, "South");

                TestApp.ClickMenu(form, "fieldsMenuItem");
                var fieldsForm = TestApp.OpenForm<FieldManagementForm>();
                // Renaming row 1 removes that field from the selection and from the estimate's
                // fields, leaving only North.
                Assert.True(TestApp.EditCell(TestApp.Find<DataGridView>(fieldsForm, "dataGridView"), 1, "Name", "Southwest"));
                TestApp.ClickButton(fieldsForm, "saveButton");

                Assert.Equal(new[] { "North" }, Names(TestApp.Find<ListBox>(form, "selectedFieldsListBox")));
                Assert.Equal(new[] { "North" }, Estimate(form).Fields.Select(f => f.Name));
            }
        }

        [Fact]
        public void OpensTheManagementFormsOnTheSelectedPair()
        {
            TestApp.Reset();
            SaveData();
            using (var form = Open())
            {
                // With one operator and two implements, the default combo selections pair the
                // operator with the sprayer, which is listed first.
                TestApp.ClickButton(form, "addPairButton");

                TestApp.ClickMenu(form, "operatorsMenuItem");
                Assert.Single(Application.OpenForms.OfType<OperatorManagementForm>());
                TestApp.ClickMenu(form, "implementsMenuItem");
                // Each management form opens on the tab matching the selected pair's implement
                // kind.
                Assert.Equal("Sprayers", TestApp.OpenForm<ImplementManagementForm>().Controls.OfType<TabControl>().Single().SelectedTab.Text);
                TestApp.ClickMenu(form, "implementPreferencesMenuItem");
                var preferences = TestApp.OpenForm<ImplementPreferencesForm>();
                Assert.Equal("Sprayer Preferences", preferences.Controls.OfType<TabControl>().Single().SelectedTab.Text);
                Assert.Equal("Alice", ((Operator)preferences.Controls.OfType<ComboBox>().Single().SelectedItem).Name);
            }
        }

        [Fact]
        public void ImportsTheChosenShapefilesAndShowsTheNewFields()
        {
            TestApp.Reset();
            // A saved field whose boundary passes twice through one corner, and one whose name
            // starts with a file's name.
            var eight = new Field { Name = "Eight" };
            eight.SetFieldBoundary(new[] { new[] { 42, -93.0 }, new[] { 42, -92.99 }, new[] { 42.01, -92.99 }, new[] { 42.01, -92.98 },
                new[] { 42.02, -92.98 }, new[] { 42.02, -92.99 }, new[] { 42.01, -92.99 }, new[] { 42.01, -93 } }.Select(p => p.ToList()).ToList());
            SaveData(eight, TestApp.Square("Farmstead", 43));
            string folder = Path.Combine(TestApp.AppData, "shapes");
            Directory.CreateDirectory(folder);
            WriteShapefile(Path.Combine(folder, "north.shp"), "North", Square(41, -93));
            // One file holds one polygon and the other holds two, each tagged with the Name
            // attribute. The two-polygon file should give two fields and one group.
            WriteShapefile(Path.Combine(folder, "farm.shp"), "Farm", Square(41.1, -93), Square(41.2, -93));
            // The first answer is a callback run against the open-file dialog, which types both
            // file names. The OK closes the import summary.
            using (var answers = new ModalAnswers(ChooseFiles(folder, "north.shp", "farm.shp"), DialogResult.OK))
            using (var form = Open())
            {
                TestApp.ClickMenu(form, "importShapefilesMenuItem");

                Assert.Equal(new[] { "Import Shapefiles", "Import Summary" }, answers.Captions);
                // Imported fields follow the saved ones. A second polygon named Farm gets the
                // suffix _1, and the saved Farmstead keeps its name.
                Assert.Equal(new[] { "Eight", "Farmstead", "North", "Farm", "Farm_1" }, Data(form).Fields.Select(f => f.Name));
                Assert.Equal("Farm", Data(form).FieldGroups.Single().GroupName);
                Assert.Equal(new[] { "Farm", "Farm_1" }, Data(form).FieldGroups.Single().Fields.Select(f => f.Name));
                // The two saved fields and three imported fields each get one addField message.
                Assert.Equal(5, TestApp.Posted(Map(form)).Count(m => m.Contains("\"eventType\":\"addField\"")));
            }
        }

        [Fact]
        public void AddsAndRemovesOperatorImplementPairs()
        {
            TestApp.Reset();
            SaveData();
            using (var form = Open())
            {
                TestApp.ClickMenu(form, "operatorsMenuItem");
                var operatorForm = TestApp.OpenForm<OperatorManagementForm>();
                var grid = TestApp.Find<DataGridView>(operatorForm, "dataGridView");
                // AddRow returns the new row's index. EditCell names that row, and the save button
                // then commits it.
                Assert.True(TestApp.EditCell(grid, TestApp.AddRow(grid), "Name", "Bob"));
                TestApp.ClickButton(operatorForm, "saveButton");
                var operators = TestApp.Find<ComboBox>(form, "operatorComboBox");
                Assert.Equal(new[] { "Alice", "Bob" }, operators.Items.Cast<Operator>().Select(o => o.Name));

                // The first pair is operator index 1 with implement index 0, and the second is
                // operator 0 with implement 1. The list shows pairs in the order added, as
                // operator - implement.
                operators.SelectedIndex = 1;
                TestApp.Find<ComboBox>(form, "implementComboBox").SelectedIndex = 0;
                TestApp.ClickButton(form, "addPairButton");
                operators.SelectedIndex = 0;
                TestApp.Find<ComboBox>(form, "implementComboBox").SelectedIndex = 1;
                TestApp.ClickButton(form, "addPairButton");
                var pairs = TestApp.Find<ListBox>(form, "pairsListBox");
                Assert.Equal(new[] { "Bob - Boom", "Alice - Seeder" }, pairs.Items.Cast<string>());

                pairs.SelectedIndex = 0;
                TestApp.ClickButton(form, "removePairButton");
                Assert.Equal(new[] { "Alice - Seeder" }, pairs.Items.Cast<string>());
                // Removing a pair from the list also removes it from the estimator, leaving only
                // the remaining pair.
                Assert.Equal("Seeder", Estimate(form).OperatorImplementPairs.Single().Implement.Name);
            }
        }

        [Fact]
        public void EstimatesTheSelectedFieldsWithThePairs()
        {
            TestApp.Reset();
            SaveData(TestApp.Square("North"), TestApp.Square("South", 40.99));
            using (var form = Open())
            {
                // South is clicked first, and the report lists the fields in that click order.
                ClickField(form, "South");
                ClickField(form, "North");
                TestApp.ClickButton(form, "addPairButton");
                TestApp.ClickButton(form, "estimateButton");

                string text = TestApp.Find<TextBox>(form, "estimateTextBox").Text;
                Assert.True(text.IndexOf("South:") < text.IndexOf("North:"));
                Assert.Contains("Arrival Time:", text);
                Assert.Contains("Completion Time:", text);
                // Both squares have the same area, so the acres worked equal twice the first
                // field's acres, printed to one decimal.
                Assert.Contains("Acres Worked: " + (2 * Data(form).Fields[0].Acres).ToString("F1"), text);
                Assert.Equal(TestApp.Find<TextBox>(form, "estimateTextBox").Font.FontFamily.Name, new Font(FontFamily.GenericMonospace, 9F).FontFamily.Name);
            }
        }

        [Fact]
        public void AnotherEstimateGivesTheSameReport()
        {
            TestApp.Reset();
            SaveData(TestApp.Square("North"), TestApp.Square("South", 40.99));
            using (var form = Open())
            {
                ClickField(form, "North");
                ClickField(form, "South");
                TestApp.ClickButton(form, "addPairButton");
                var report = TestApp.Find<TextBox>(form, "estimateTextBox");
                TestApp.ClickButton(form, "estimateButton");
                string first = report.Text;
                TestApp.ClickButton(form, "estimateButton");
                // The default pair is the sprayer with its 800-gallon tank, and its report
                // includes a Refill entry.
                Assert.Contains("Refill:", first);
                Assert.Equal(first, report.Text);
            }
        }

        [Fact]
        public void ACombineThatStopsToDumpBreaksForTheDriveAndTheWholeTank()
        {
            TestApp.Reset();
            var dataManager = new DataManager();
            dataManager.Fields.Add(TestApp.Square("North"));
            var combine = new Combine { Name = "Harvester" };
            dataManager.Implements.Add(combine);
            var settings = new CombineSettings { StopToDump = true };
            // The settings are tied to the combine before being stored under it in the operator's
            // settings.
            settings.SetImplement(combine);
            var bob = new Operator { Name = "Bob" };
            bob.ImplementSettings.Add(combine, settings);
            dataManager.Operators.Add(bob);
            dataManager.SaveAll();
            using (var form = Open())
            {
                ClickField(form, "North");
                TestApp.ClickButton(form, "addPairButton");
                TestApp.ClickButton(form, "estimateButton");

                // Break time is stretched by the same inefficiency as work. With an efficiency of
                // 0.8 the increase is 0.2 / 0.8 = 0.25, so a 10-minute dump becomes 12.5 minutes,
                // about 0.208 hours.
                double efficiencyIncrease = (1 - settings.EfficiencyFactor) / settings.EfficiencyFactor;
                // One break is the drive to the truck, converted from seconds to minutes, plus
                // emptying a full tank at the dump rate.
                double minutes = settings.TimeToDriveToTruckSeconds / 60 + (double)combine.TankCapacityBushels / combine.DumpRateBushelsPerMinute;
                Assert.Equal(minutes / 60 * (1 + efficiencyIncrease), Estimate(form).OperatorImplementPairs.Single().BreakDurationHour, 9);
                Assert.Contains("Time Spent Dumping:", TestApp.Find<TextBox>(form, "estimateTextBox").Text);
            }
        }

        [Fact]
        public void AnEstimateWithoutAPairOrFieldShowsTheCodesOwnResult()
        {
            TestApp.Reset();
            SaveData(TestApp.Square("North"));
            using (var form = Open())
            {
                ClickField(form, "North");
                // With a field selected but no pair, the estimator returns an empty string.
                Assert.Equal("", EstimateWithin10Seconds(form));

                // This second click deselects North, so the estimate runs with a pair but no field
                // and reports zero acres.
                ClickField(form, "North");
                TestApp.ClickButton(form, "addPairButton");
                TestApp.ClickButton(form, "estimateButton");
                Assert.StartsWith("Acres Worked: 0.0", TestApp.Find<TextBox>(form, "estimateTextBox").Text.Trim());

                // A pair with no target speed works nothing: alone it can't finish the field, beside
                // another pair the other one does.
                ClickField(form, "North");
                // The third click, above, selects North again. With zero speed on the only pair,
                // the estimate must still return, with an empty result.
                Estimate(form).OperatorImplementPairs.Single().Operator.ImplementSettings.Values.Single().TargetSpeed = 0;
                Assert.Equal("", EstimateWithin10Seconds(form));
                // Implement index 1 adds a second pair with the planter.
                // InitializeImplementSettings is called so the new pair has settings before the
                // estimate.
                TestApp.Find<ComboBox>(form, "implementComboBox").SelectedIndex = 1;
                TestApp.ClickButton(form, "addPairButton");
                Estimate(form).InitializeImplementSettings();
                Assert.Contains("Completion Time:", EstimateWithin10Seconds(form));
            }
        }

        private static string EstimateWithin10Seconds(MainForm form)
        {
            // Runs the estimate on a pool thread so that a hang shows up as a failed wait instead
            // of a stuck test run.
            Task<string> estimate = Task.Run(() => Estimate(form).EstimateCompletionTimeHours(DateTime.Today, 10));
            Assert.True(estimate.Wait(TimeSpan.FromSeconds(10)));
            return estimate.Result;
        }

        [Fact]
        public void ASprayerWrapsEachPartOfAFieldThatNarrowsAtHalfItsWidthFromTheEdge()
        {
            TestApp.Reset();
            // Two squares joined by a strip about 60 feet wide, narrower than the 100-foot boom.
            var field = new Field { Name = "Dumbbell" };
            // SetFieldBoundary returns whether the boundary was accepted.
            Assert.True(field.SetFieldBoundary(new[] { new[] { 41, -93.0 }, new[] { 41, -92.996 }, new[] { 41.0019, -92.996 }, new[] { 41.0019, -92.994 },
                new[] { 41, -92.994 }, new[] { 41, -92.99 }, new[] { 41.004, -92.99 }, new[] { 41.004, -92.994 }, new[] { 41.00207, -92.994 },
                new[] { 41.00207, -92.996 }, new[] { 41.004, -92.996 }, new[] { 41.004, -93 } }.Select(p => p.ToList()).ToList()));
            SaveData(field);
            using (var form = Open())
            {
                ClickField(form, "Dumbbell");
                TestApp.ClickButton(form, "addPairButton");
                TestApp.ClickButton(form, "estimateButton");

                Assert.Contains("Completion Time:", TestApp.Find<TextBox>(form, "estimateTextBox").Text);
                // Headland passes are the lines whose start is a headland coordinate. Their start
                // and end points give the extent of the wrap.
                List<FieldCoordinate> wrap = Estimate(form).FieldLines.Values.Single().Where(l => l.StartingPoint.IsHeadlandCoordinate)
                    .SelectMany(l => new[] { l.StartingPoint, l.EndingPoint }).ToList();
                // Field lines measure a foot as 1 / 364000 of a degree.
                Assert.Equal(-93 + 50 / 364000.0, wrap.Min(c => c.Longitude), 9);
                // The outer wrap lies half the 100-foot boom, 50 feet, inside each side: 50 /
                // 364000 degrees east of -93 and 50 / 364000 degrees west of -92.99.
                Assert.Equal(-92.99 - 50 / 364000.0, wrap.Max(c => c.Longitude), 9);
            }
        }

        [Fact]
        public void ClosingWithUnsavedChangesAsksAndSavesOnYes()
        {
            TestApp.Reset();
            // Cancel answers the first Save Changes prompt and keeps the form open. Yes answers
            // the second prompt and saves.
            using (var answers = new ModalAnswers(DialogResult.Cancel, DialogResult.Yes))
            {
                var form = Open();
                // A drawn polygon creates a field, the unsaved change that makes closing ask to
                // save.
                TestApp.SendFromPage(Map(form), "{\"eventType\":\"polygonDrawn\",\"coordinates\":" + TestApp.SquareJson() + "}");
                form.Close();
                Assert.True(form.Visible);
                form.Close();
                Assert.True(form.IsDisposed);
                Assert.Equal(new[] { "Save Changes", "Save Changes" }, answers.Captions);
            }
            // Reloading shows that the save stored the drawn field under its generated name.
            Assert.Equal("Field 1", new DataManager().Fields.Single().Name);
        }

        private static Polygon Square(double lat, double lng)
        {
            // Test points are latitude-longitude pairs, but NetTopologySuite coordinates take
            // longitude as X, so each pair is swapped. The given corner is appended last to close
            // the ring.
            return new GeometryFactory().CreatePolygon(TestApp.SquarePoints(lat, lng).Select(p => new Coordinate(p[1], p[0]))
                .Concat(new[] { new Coordinate(lng, lat) }).ToArray());
        }

        private static void WriteShapefile(string path, string name, params Polygon[] polygons)
        {
            // Every polygon in one file carries the same Name attribute, which the import uses for
            // field names.
            var features = polygons.Select(p => new Feature(p, new AttributesTable { { "Name", name } }));
            NetTopologySuite.IO.Esri.Shapefile.WriteAllFeatures(features, path);
        }

        /// <summary>
        /// Picks files in Mono's open-file dialog as a user would: types their names, clicks Open.
        /// </summary>
        private static Action<Form> ChooseFiles(string folder, params string[] names)
        {
            return dialog =>
            {
                // The callback runs for every modal form, and only the import dialog is acted on.
                if (dialog.Text != "Import Shapefiles")
                    return;
                Directory.SetCurrentDirectory(folder);
                ComboBox fileName = dialog.Controls.OfType<ComboBox>().First(c => c.DropDownStyle == ComboBoxStyle.DropDown);
                // Several files go into the editable file-name box as quoted full paths separated
                // by spaces.
                fileName.Text = string.Join(" ", names.Select(n => $"\"{Path.Combine(folder, n)}\""));
                // The button text may carry an & mnemonic marker, so it is stripped before
                // comparing with Open.
                dialog.Controls.OfType<Button>().First(b => b.Text.Replace("&", "") == "Open").PerformClick();
            };
        }
    }
}
