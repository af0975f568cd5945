/*
 * Tillage settings with their defaults: two headland passes, zero passes on non-headlands and 30 s
 * per corner.
 */
namespace Field_Time {
    internal class TillageSettings : ImplementSettings {
        public uint NumberHeadlandPasses { get; set; } = 2;
        public uint NumberPassesOnNonHeadlands { get; set; } = 0;
        public double TimeToBackIntoCornersSeconds { get; set; } = 30;
    }
}
