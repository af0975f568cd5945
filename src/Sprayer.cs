/*
 * Sprayer sets Width to 100 and adds a tank capacity in gallons that defaults to 0.
 */
namespace Field_Time {
    internal class Sprayer : Implement {
        public uint TankCapacityGallons { get; set; } = 0;

        public Sprayer() {
            Width = 100;
        }
    }
}
