/*
 * A segment between two boundary coordinates, with a headland flag and a traversal percentage;
 * Field builds these to measure vertex angles.
 */
using Newtonsoft.Json;

namespace Field_Time {
    internal class FieldLine {
        public FieldCoordinate StartingPoint { get; set; } = new FieldCoordinate();
        public FieldCoordinate EndingPoint { get; set; } = new FieldCoordinate();
        public bool IsHeadland { get; set; } = false;
        public double FieldLinePercentTraversed { get; set; } = 0.0;

        public FieldLine() { }

        /// <summary>
        /// Keeps the given coordinate objects, not copies.
        /// </summary>
        public FieldLine(FieldCoordinate start, FieldCoordinate end) {
            StartingPoint = start;
            EndingPoint = end;
        }
    }
}
