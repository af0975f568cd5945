/*
 * Combine settings with their defaults: a 200 yield average, two headland passes, no stopping to
 * dump, 60 s to reach the truck and 30 s per corner.
 */
namespace Field_Time {
    internal class CombineSettings : ImplementSettings {
        public double ExpectedYieldAverageOfFields { get; set; } = 200;
        public uint NumberHeadlandPasses { get; set; } = 2;
        public bool StopToDump { get; set; } = false;
        public double TimeToDriveToTruckSeconds { get; set; } = 60;
        public double TimeToBackIntoCornersSeconds { get; set; } = 30;
    }
}
