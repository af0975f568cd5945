/*
 * Sprayer settings with their defaults: one field wrap, 15 gallons per acre and 15-minute fills.
 */
namespace Field_Time {
    internal class SprayerSettings : ImplementSettings {
        public byte NumberFieldWraps { get; set; } = 1;
        public double SprayerRateGallonsPerAcre { get; set; } = 15;
        public double FillUpTimeMinutes { get; set; } = 15;
    }
}
