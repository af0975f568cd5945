/*
 * Plain latitude/longitude holders: a base point with settable coordinates, and a field variant
 * that also records whether the point belongs to a headland. Each can be built empty or from
 * values.
 */
namespace Field_Time
{
    internal class GeographicCoordinate
    {
        public double Latitude { get; set; }
        public double Longitude { get; set; }

        public GeographicCoordinate() { }
        public GeographicCoordinate(double lat, double lng)
        {
            Latitude = lat;
            Longitude = lng;
        }
    }

    internal class FieldCoordinate : GeographicCoordinate
    {
        public bool IsHeadlandCoordinate { get; set; }

        /// <summary>
        /// The parameterless constructors leave both coordinates at 0 and the headland flag false.
        /// </summary>
        public FieldCoordinate() { }
        public FieldCoordinate(double lat, double lng) : base(lat, lng) { }

        public FieldCoordinate(double lat, double lng, bool headlandCoordinate) : base(lat, lng)
        {
            IsHeadlandCoordinate = headlandCoordinate;
        }
    }
}
