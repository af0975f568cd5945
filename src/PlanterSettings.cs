/*
 * Planter settings with their defaults: two headland passes, zero passes on non-headlands, 40
 * acres per fill, 15-minute fills and 30 s per corner.
 */
namespace Field_Time {
    internal class PlanterSettings : ImplementSettings {
        public uint NumberHeadlandPasses { get; set; } = 2;
        public uint NumberPassesOnNonHeadlands { get; set; } = 0;
        public double AcresPerFill { get; set; } = 40;
        public double FillUpTimeMinutes { get; set; } = 15;
        public double TimeToBackIntoCornersSeconds { get; set; } = 30;
    }
}
