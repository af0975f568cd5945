/*
 * Creates one implement of each kind and an operator with settings for each, saves, renames the
 * combine through ImplementManagementForm, then reloads with a new DataManager. It checks that the
 * rename reached the operator's settings and that everything survives a reload, comparing objects
 * by their JSON serialization.
 */
using Newtonsoft.Json;

namespace Field_Time.Tests
{
    public class SavedDataTests
    {
        [Fact]
        public void OperatorsImplementsAndEverySettingComeBackAfterARenameAndARestart()
        {
            TestApp.Reset();
            var dataManager = new DataManager();
            var combine = new Combine { Name = "Harvester", Width = 35, TankCapacityBushels = 400 };
            var sprayer = new Sprayer { Name = "Boom", TankCapacityGallons = 1200 };
            var tillage = new Tillage { Name = "Disk" };
            var planter = new Planter { Name = "Seeder" };
            foreach (Implement implement in new Implement[] { combine, sprayer, tillage, planter })
                dataManager.Implements.Add(implement);
            var alice = new Operator { Name = "Alice" };
            dataManager.Operators.Add(alice);
            var settings = new ImplementSettings[]
            {
                new CombineSettings { ExpectedYieldAverageOfFields = 185.5, NumberHeadlandPasses = 3, StopToDump = true, TimeToDriveToTruckSeconds = 45, TimeToBackIntoCornersSeconds = 12, EfficiencyFactor = 0.9 },
                new SprayerSettings { NumberFieldWraps = 2, SprayerRateGallonsPerAcre = 12.5, FillUpTimeMinutes = 20, TargetSpeed = 12, AngleWorkedRelativeToRow = 90 },
                new TillageSettings { NumberHeadlandPasses = 1, NumberPassesOnNonHeadlands = 2, TimeToBackIntoCornersSeconds = 20, RoadSpeed = 15 },
                new PlanterSettings { NumberHeadlandPasses = 4, NumberPassesOnNonHeadlands = 1, AcresPerFill = 55, FillUpTimeMinutes = 25, TurnAroundTimeSeconds = 40, FoldUnfoldTimeSeconds = 90 }
            };
            // Settings and implements are paired by index, so the settings array must follow the
            // add order: combine, sprayer, tillage, planter.
            for (int i = 0; i < settings.Length; i++)
            {
                settings[i].SetImplement(dataManager.Implements[i]);
                alice.ImplementSettings.Add(dataManager.Implements[i], settings[i]);
            }
            dataManager.SaveAll();

            var form = new ImplementManagementForm(dataManager);
            form.Show();
            // Row 0 is the combine, the first implement added.
            Assert.True(TestApp.EditCell(TestApp.Find<DataGridView>(form, "dataGridView"), 0, "Name", "Big Harvester"));
            TestApp.ClickButton(form, "saveButton");
            // Saving the form carries the implement's new name into the operator's settings for
            // it.
            Assert.Equal("Big Harvester", alice.ImplementSettings[combine].Name);
            // Operators are saved again so the renamed settings reach disk.
            dataManager.SaveOperators();

            var reloaded = new DataManager();
            Assert.False(reloaded.HasUnsavedChanges());
            // Reloaded implements come back in name order: Big Harvester, Boom, Disk, Seeder.
            Assert.Equal(Json(dataManager.Implements.OrderBy(i => i.Name)), Json(reloaded.Implements));
            Operator loaded = reloaded.Operators.Single();
            Assert.Equal("Alice", loaded.Name);
            // Both sides are sorted by name so dictionary ordering does not affect the comparison.
            Assert.Equal(Json(alice.ImplementSettings.Values.OrderBy(s => s.Name)), Json(loaded.ImplementSettings.Values.OrderBy(s => s.Name)));
            // After reload each settings entry must still be keyed to the implement with the same
            // name.
            Assert.All(loaded.ImplementSettings, kvp => Assert.Equal(kvp.Key.Name, kvp.Value.Name));
        }

        /// <summary>
        /// Comparing serialized JSON checks every serialized property at once.
        /// </summary>
        private static string Json(object value) => JsonConvert.SerializeObject(value);
    }
}
