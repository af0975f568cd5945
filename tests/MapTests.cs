/*
 * Checks the two-way JSON traffic between the main form and its map page. Tests inject the
 * messages the page would send: drawn polygons, field clicks, drawn row lines and clicked boundary
 * segments. They then read back the messages the form posts to the WebView2. Results are checked
 * on the DataManager's fields, the selection list and the estimate's field lines. A final test
 * reads map.html to confirm the page handles each event type the form posts and sends each one the
 * form handles.
 */
using Microsoft.Web.WebView2.WinForms;

namespace Field_Time.Tests
{
    public class MapTests
    {
        private static void Send(MainForm form, string json) => TestApp.SendFromPage(MainFormTests.Map(form), json);

        private static string LastPosted(MainForm form) => TestApp.Posted(MainFormTests.Map(form)).Last();

        /// <summary>
        /// Sends a rowAngleDrawn message for a two-point line, with each point given as latitude
        /// then longitude.
        /// </summary>
        private static void SendLine(MainForm form, string id, double lat1, double lng1, double lat2, double lng2)
        {
            Send(form, $"{{\"eventType\":\"rowAngleDrawn\",\"id\":\"{id}\",\"coordinates\":[[{lat1},{lng1}],[{lat2},{lng2}]]}}");
        }

        [Fact]
        public void ADrawnPolygonBecomesANamedFieldAndTheMapIsToldItsName()
        {
            TestApp.Reset();
            // With a saved field already named Field 2, the drawn polygon is expected to be named
            // Field 3.
            MainFormTests.SaveData(TestApp.Square("Field 2"));
            using (var form = MainFormTests.Open())
            {
                Send(form, "{\"eventType\":\"polygonDrawn\",\"coordinates\":" + TestApp.SquareJson(41.1) + "}");

                Field field = MainFormTests.Data(form).Fields.Last();
                Assert.Equal("Field 3", field.Name);
                // NumberOfCorners counts the four drawn corners. A square of the same size gives
                // the same acres to the nearest whole acre.
                Assert.Equal(4u, field.NumberOfCorners);
                Assert.Equal(MainFormTests.Data(form).Fields[0].Acres, field.Acres, 0);
                Assert.StartsWith("{\"eventType\":\"addField\",\"id\":\"Field 3\",\"coordinates\":[[41.1,-93.0],", LastPosted(form));
            }
        }

        [Fact]
        public void ASelfCrossingPolygonIsRefusedAndLeavesTheMap()
        {
            TestApp.Reset();
            using (var answers = new ModalAnswers(DialogResult.OK))
            using (var form = MainFormTests.Open())
            {
                // The points go from one corner to the opposite corner and then to the other two,
                // so two edges cross in a bowtie.
                Send(form, "{\"eventType\":\"polygonDrawn\",\"coordinates\":[[41,-93],[41.01,-92.99],[41,-92.99],[41.01,-93]]}");

                Assert.Equal(new[] { "Invalid Field" }, answers.Captions);
                Assert.Empty(MainFormTests.Data(form).Fields);
                // A refused polygon is never posted back to the map.
                Assert.Empty(TestApp.Posted(MainFormTests.Map(form)));
            }
        }

        [Fact]
        public void ClickingFieldsTogglesThemInTheEstimateInWorkOrder()
        {
            TestApp.Reset();
            MainFormTests.SaveData(TestApp.Square("North"), TestApp.Square("South", 40.99));
            using (var form = MainFormTests.Open())
            {
                var selected = TestApp.Find<ListBox>(form, "selectedFieldsListBox");
                MainFormTests.ClickField(form, "South");
                // The expected text includes the space after the comma, and the comparison is
                // exact.
                Assert.Equal("{\"eventType\":\"fieldSelected\", \"id\":\"South\"}", LastPosted(form));
                MainFormTests.ClickField(form, "North");
                Assert.Equal(new[] { "South", "North" }, MainFormTests.Names(selected));

                // Clicking a selected field again deselects it and removes it from the list,
                // keeping the others in click order.
                MainFormTests.ClickField(form, "South");
                Assert.Equal("{\"eventType\":\"fieldDeselected\", \"id\":\"South\"}", LastPosted(form));
                Assert.Equal(new[] { "North" }, MainFormTests.Names(selected));
            }
        }

        [Fact]
        public void TheDrawnRowLineSetsTheFieldsRowAngle()
        {
            TestApp.Reset();
            MainFormTests.SaveData(TestApp.Square("North"));
            using (var form = MainFormTests.Open())
            {
                // With only North saved, the drawing request names North.
                TestApp.ClickButton(form, "rowAngleButton");
                var angleForm = TestApp.OpenForm<AngleSelectionForm>();
                Assert.Equal("{\"eventType\":\"drawFieldRowAngle\", \"id\":\"North\"}", LastPosted(form));
                Field field = MainFormTests.Data(form).Fields[0];

                // A line due north gives 0 degrees, and a line due east along one latitude gives
                // 90.
                SendLine(form, "North", 41, -93, 41.003, -93);
                Assert.Equal(0, field.AngleOfRows);
                SendLine(form, "North", 41.002, -93, 41.002, -92.996);
                Assert.Equal(90, field.AngleOfRows);

                TestApp.ClickButton(angleForm, "finishButton");
                Assert.True(angleForm.IsDisposed);
                Assert.Equal("{\"eventType\":\"finishSelection\", \"id\":\"North\"}", LastPosted(form));
            }
        }

        [Fact]
        public void RowAnglesFollowTheCompassAndLayPassesAlongTheDrawnLine()
        {
            TestApp.Reset();
            MainFormTests.SaveData(TestApp.Square("North"));
            using (var form = MainFormTests.Open())
            {
                Field field = MainFormTests.Data(form).Fields[0];
                // A degree of longitude shrinks by the cosine of the latitude. This eastward step
                // therefore covers the same ground as 0.001 degrees of latitude, which makes the
                // line run at 45 degrees.
                double east = 0.001 / Math.Cos(41 * Math.PI / 180);
                SendLine(form, "North", 41, -93, 41.001, -93 + east);
                Assert.Equal(45, field.AngleOfRows);
                // A line from north-west to south-east gives 135, and a line due south gives 0, so
                // a line and its reverse give the same angle.
                SendLine(form, "North", 41.001, -93, 41, -93 + east);
                Assert.Equal(135, field.AngleOfRows);
                SendLine(form, "North", 41.001, -93, 41, -93);
                Assert.Equal(0, field.AngleOfRows);

                // At 0 degrees each pass should run north-south, so its two ends share a
                // longitude. The westward line drawn next makes the passes run east-west, with
                // equal latitudes.
                var passes = CoordinateGeometryHandler.GenerateFieldLines(field, 30, field.AngleOfRows, 0);
                Assert.All(passes, pass => Assert.Equal(pass.First().Longitude, pass.Last().Longitude, 6));
                SendLine(form, "North", 41.002, -92.996, 41.002, -93);
                passes = CoordinateGeometryHandler.GenerateFieldLines(field, 30, field.AngleOfRows, 0);
                Assert.All(passes, pass => Assert.Equal(pass.First().Latitude, pass.Last().Latitude, 6));
            }
        }

        [Fact]
        public void ClickedBoundarySegmentsToggleHeadlandsThatAreSavedAndWorkedAsHeadlandPasses()
        {
            TestApp.Reset();
            MainFormTests.SaveData(TestApp.Square("North"));
            // Yes answers the save prompt raised when the form closes at the end, so the headlands
            // reach storage.
            using (var answers = new ModalAnswers(DialogResult.Yes))
            {
                var form = MainFormTests.Open();
                Field field = MainFormTests.Data(form).Fields[0];
                TestApp.ClickButton(form, "headlandsButton");
                var headlandForm = TestApp.OpenForm<MapSelectionForm>();
                Assert.Equal("{\"eventType\":\"editHeadlands\", \"id\":\"North\"}", LastPosted(form));

                // Index 1 toggles the second boundary segment. Each click posts the field's full
                // headland list, with one flag per segment.
                Send(form, "{\"eventType\":\"headlandClicked\",\"id\":\"North\",\"index\":1}");
                Assert.True(field.FieldBoundary[1].IsHeadlandCoordinate);
                Assert.EndsWith("\"headlands\":[false,true,false,false]}", LastPosted(form));
                // Clicking 2 and then 1 again leaves only segment 2 set, showing that clicks
                // toggle rather than add.
                Send(form, "{\"eventType\":\"headlandClicked\",\"id\":\"North\",\"index\":2}");
                Send(form, "{\"eventType\":\"headlandClicked\",\"id\":\"North\",\"index\":1}");
                Assert.EndsWith("\"headlands\":[false,false,true,false]}", LastPosted(form));
                // The clear button resets every segment. Only segment 0 is set when the form
                // finishes.
                TestApp.ClickButton(form, "clearHeadlandsButton");
                Assert.EndsWith("\"headlands\":[false,false,false,false]}", LastPosted(form));
                Send(form, "{\"eventType\":\"headlandClicked\",\"id\":\"North\",\"index\":0}");
                TestApp.ClickButton(headlandForm, "finishButton");
                Assert.Equal("{\"eventType\":\"finishSelection\", \"id\":\"North\"}", LastPosted(form));

                MainFormTests.ClickField(form, "North");
                // Implement index 1 is the planter, whose settings give the number of headland
                // passes the estimate should lay.
                TestApp.Find<ComboBox>(form, "implementComboBox").SelectedIndex = 1;
                TestApp.ClickButton(form, "addPairButton");
                TestApp.ClickButton(form, "estimateButton");
                // Each headland pass starts on a headland coordinate, so the count of such lines
                // equals the planter's default NumberHeadlandPasses.
                Assert.Equal(new PlanterSettings().NumberHeadlandPasses, (uint)MainFormTests.Estimate(form).FieldLines[field].Count(line => line.StartingPoint.IsHeadlandCoordinate));
                form.Close();
            }
            // A fresh DataManager proves that the final headland set, segment 0 only, was saved on
            // close.
            Assert.Equal(new[] { true, false, false, false }, new DataManager().Fields[0].FieldBoundary.Select(c => c.IsHeadlandCoordinate));
        }

        [Fact]
        public void RenamesAndDeletesInTheFieldsFormReachTheMap()
        {
            TestApp.Reset();
            MainFormTests.SaveData(TestApp.Square("North"), TestApp.Square("South", 40.99));
            using (var answers = new ModalAnswers(DialogResult.Yes))
            using (var form = MainFormTests.Open())
            {
                TestApp.ClickMenu(form, "fieldsMenuItem");
                var grid = TestApp.Find<DataGridView>(TestApp.OpenForm<FieldManagementForm>(), "dataGridView");
                Assert.True(TestApp.EditCell(grid, 0, "Name", "Northwest"));
                // A rename posts both the old and the new id, and a delete posts the removed id.
                Assert.Equal("{\"eventType\":\"polygonIdUpdated\", \"oldId\":\"North\", \"newId\":\"Northwest\"}", LastPosted(form));
                TestApp.ClickCell(grid, 1, "DeleteButton");
                Assert.Equal("{\"eventType\":\"polygonIdDeleted\", \"id\":\"South\"}", LastPosted(form));
            }
        }

        [Fact]
        public void ThePageHandlesEveryMessageTheProgramPostsAndSendsEveryOneItHandles()
        {
            // Reads the page copied beside the tests. Its switch must have a case for every event
            // the form posts, and it must call send for every event the form handles.
            string page = File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "map.html"));
            foreach (string posted in new[] { "addField", "fieldSelected", "fieldDeselected", "polygonIdUpdated", "polygonIdDeleted", "drawFieldRowAngle", "editHeadlands", "finishSelection" })
                Assert.Contains($"case '{posted}':", page);
            foreach (string sent in new[] { "polygonDrawn", "polygonClicked", "rowAngleDrawn", "headlandClicked" })
                Assert.Contains($"send({{ eventType: '{sent}'", page);
        }
    }
}
