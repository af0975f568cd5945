/*
 * Combine sets Width 20 and MinimumTurnAngle 25 on Implement and adds a tank capacity and a dump
 * rate.
 */
namespace Field_Time
{
    internal class Combine : Implement
    {
        public uint TankCapacityBushels { get; set; } = 300;
        public uint DumpRateBushelsPerMinute { get; set; } = 200;

        public Combine() {
            Width = 20;
            MinimumTurnAngle = 25;
        }
    }
}
