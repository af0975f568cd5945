/*
 * Tillage overrides the Implement defaults with Width 30 and MinimumTurnAngle 25.
 */
namespace Field_Time { 
    internal class Tillage : Implement {
        public Tillage() {
            Width = 30;
            MinimumTurnAngle = 25;
        }
    }
}
