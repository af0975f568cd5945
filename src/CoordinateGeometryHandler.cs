using System;
using System.Collections.Generic;
using System.Linq;
using NetTopologySuite.Geometries;
using Point = NetTopologySuite.Geometries.Point;
using NetTopologySuite.Operation.Buffer;
using ProjNet.CoordinateSystems;
using ProjNet.CoordinateSystems.Transformations;

namespace Field_Time
{
    internal class CoordinateGeometryHandler
    {
        // Constants for distance conversion and Earth radius
        const double MetersToFeet = 3.28084; // 1 meter = 3.28084 feet.
        private const double feetPerDegreeLatitude = 364000; // approximately 364,000 feet (69 miles)
        const double EarthRadiusMeters = 6371000.0; // Earth radius in meters
        const double MetersToMiles = 0.000621371;  // 1 meter = 0.000621371 miles

        // Converts a Field object into a NetTopologySuite Polygon
        private static Geometry ConvertToPolygon(Field field)
        {
            var coordinates = new List<Coordinate>();
            foreach (var coord in field.FieldBoundary)
            {
                coordinates.Add(new Coordinate(coord.Longitude, coord.Latitude));
            }
            ClosePolygon(coordinates); // Ensure the polygon is closed

            Geometry polygon = new Polygon(new LinearRing(coordinates.ToArray()));
            // Buffer(0) is applied to repair self-intersections, so area and intersection work on
            // a valid shape. Its result may be a multi-polygon.
            if (!polygon.IsValid)
                polygon = polygon.Buffer(0); // Fix invalid geometry
            return polygon;

        }

        // Checks if a new field overlaps an existing field by at least the given threshold
        public static Field GetOverlappingField(Field newField, DataManager dataManager, double overlapThreshold = 0.5)
        {
            var newPolygon = ConvertToPolygon(newField);
            foreach (var existingField in dataManager.Fields)
            {
                // Ignore the new field itself
                if (existingField == newField)
                    continue;
                // Convert the existing field into a polygon.
                var existingPolygon = ConvertToPolygon(existingField);

                // Compute the intersection to check for any overlap.
                try
                {
                    var intersection = newPolygon.Intersection(existingPolygon);

                    // If there's no overlap at all, continue to the next field.
                    if (intersection.IsEmpty)
                        continue;

                    // Calculate overlap percentages:
                    // - overlapRatioNew: fraction of the new polygon’s area that is overlapped.
                    // - overlapRatioExisting: fraction of the existing polygon’s area that is overlapped.
                    double overlapRatioNew = newPolygon.Area > 0 ? intersection.Area / newPolygon.Area : 0;
                    double overlapRatioExisting = existingPolygon.Area > 0 ? intersection.Area / existingPolygon.Area : 0;

                    // Determine the maximum overlap percentage (to be flexible with partial overlaps).
                    double maxOverlap = Math.Max(overlapRatioNew, overlapRatioExisting);
                    // If the maximum overlap meets or exceeds our threshold, return the overlapping field.
                    if (maxOverlap >= overlapThreshold)
                    {
                        return existingField;
                    }
                }
                catch (TopologyException)
                {
                    // If an intersection fails due to geometry issues, fall back to a simple envelope intersection check.
                    if (newPolygon.EnvelopeInternal.Intersects(existingPolygon.EnvelopeInternal))
                        return existingField;
                }
            }
            // Return null if no sufficient overlap is found.
            return null;
        }

        // Calculates the angle between two field lines using 3D Cartesian coordinates
        public static double CalculateAngleBetweenLines(FieldLine previousFieldLine, FieldLine fieldLine)
        {
            // Convert latitude and longitude from degrees to radians
            double prevLat1 = ToRadians(previousFieldLine.StartingPoint.Latitude);
            double prevLon1 = ToRadians(previousFieldLine.StartingPoint.Longitude);
            double prevLat2 = ToRadians(previousFieldLine.EndingPoint.Latitude);
            double prevLon2 = ToRadians(previousFieldLine.EndingPoint.Longitude);

            double currLat1 = ToRadians(fieldLine.StartingPoint.Latitude);
            double currLon1 = ToRadians(fieldLine.StartingPoint.Longitude);
            double currLat2 = ToRadians(fieldLine.EndingPoint.Latitude);
            double currLon2 = ToRadians(fieldLine.EndingPoint.Longitude);

            // Convert points to 3D space
            var (prevX1, prevY1, prevZ1) = LatLonToCartesian(prevLat1, prevLon1);
            var (prevX2, prevY2, prevZ2) = LatLonToCartesian(prevLat2, prevLon2);
            var (currX1, currY1, currZ1) = LatLonToCartesian(currLat1, currLon1);
            var (currX2, currY2, currZ2) = LatLonToCartesian(currLat2, currLon2);

            // Compute direction vectors
            double prevDeltaX = prevX2 - prevX1;
            double prevDeltaY = prevY2 - prevY1;
            double prevDeltaZ = prevZ2 - prevZ1;

            double currDeltaX = currX2 - currX1;
            double currDeltaY = currY2 - currY1;
            double currDeltaZ = currZ2 - currZ1;

            // Compute dot product and magnitudes of the direction vectors
            double dotProduct = prevDeltaX * currDeltaX + prevDeltaY * currDeltaY + prevDeltaZ * currDeltaZ;
            double magnitudePrev = Math.Sqrt(prevDeltaX * prevDeltaX + prevDeltaY * prevDeltaY + prevDeltaZ * prevDeltaZ);
            double magnitudeCurr = Math.Sqrt(currDeltaX * currDeltaX + currDeltaY * currDeltaY + currDeltaZ * currDeltaZ);

            // Compute angle between the two direction vectors
            double cosTheta = dotProduct / (magnitudePrev * magnitudeCurr);
            cosTheta = Math.Clamp(cosTheta, -1.0, 1.0); // Ensure within acos() range

            return Math.Acos(cosTheta) * (180.0 / Math.PI); // Convert radians to degrees

        }

        // Converts a latitude/longitude pair in radians to 3D Cartesian coordinates
        private static (double, double, double) LatLonToCartesian(double lat, double lon)
        {
            double x = Math.Cos(lat) * Math.Cos(lon);
            double y = Math.Cos(lat) * Math.Sin(lon);
            double z = Math.Sin(lat);
            return (x, y, z);
        }

        // Converts degrees to radians
        private static double ToRadians(double degrees)
        {
            return degrees * Math.PI / 180.0;
        }


        public static double ShortestDistanceBetweenSegments(FieldLine line1, FieldLine line2)
        {
            // Convert lat-long to XY coordinates
            var (x1, y1) = LatLonToXY(line1.StartingPoint.Latitude, line1.StartingPoint.Longitude);
            var (x2, y2) = LatLonToXY(line1.EndingPoint.Latitude, line1.EndingPoint.Longitude);
            var (x3, y3) = LatLonToXY(line2.StartingPoint.Latitude, line2.StartingPoint.Longitude);
            var (x4, y4) = LatLonToXY(line2.EndingPoint.Latitude, line2.EndingPoint.Longitude);

            // Compute shortest distance between two finite segments
            double d1 = DistancePointToSegment(x1, y1, x3, y3, x4, y4); // Start of line1 to line2
            double d2 = DistancePointToSegment(x2, y2, x3, y3, x4, y4); // End of line1 to line2
            double d3 = DistancePointToSegment(x3, y3, x1, y1, x2, y2); // Start of line2 to line1
            double d4 = DistancePointToSegment(x4, y4, x1, y1, x2, y2); // End of line2 to line1

            // Return the smallest distance in feet
            double distance_in_meters = Math.Min(Math.Min(d1, d2), Math.Min(d3, d4));
            return distance_in_meters * MetersToFeet;
        }


        // Compute the shortest distance from point (px, py) to a line segment defined by (x1, y1) and (x2, y2)
        private static double DistancePointToSegment(double px, double py, double x1, double y1, double x2, double y2)
        {
            double dx = x2 - x1;
            double dy = y2 - y1;

            double lengthSquared = Math.Pow(dx, 2) + Math.Pow(dy, 2);
            if (lengthSquared == 0) // Segment is actually a point
                return Math.Sqrt(Math.Pow(px - x1, 2) + Math.Pow(py - y1, 2));

            // Finding the closest point along the segment
            double t = ((px - x1) * dx + (py - y1) * dy) / lengthSquared;
            // t is clamped so the nearest point stays on the finite segment rather than on the
            // infinite line.
            t = Math.Max(0, Math.Min(1, t)); // Keep t within [0, 1]

            // Get closest point on the segment
            double closestX = x1 + t * dx;
            double closestY = y1 + t * dy;

            // Return distance from point to closest point on segment
            return Math.Sqrt(Math.Pow(px - closestX, 2) + Math.Pow(py - closestY, 2));
        }

        // Convert latitude/longitude to meters in an XY coordinate plane using a simple projection...
        private static (double, double) LatLonToXY(double lat, double lon)
        {
            // The fixed reference point makes distances accurate near 38N. The east-west scale
            // uses cos(38) everywhere, so error grows with distance from that latitude.
            double refLat = 38.0;  // Reference lat
            double refLon = -90.0; // Reference lon

            double lat_rad = Math.PI * (lat - refLat) / 180.0;
            double lon_rad = Math.PI * (lon - refLon) / 180.0;

            double meterslong = lon_rad * EarthRadiusMeters * Math.Cos(Math.PI * refLat / 180.0);
            double metersLat = lat_rad * EarthRadiusMeters;

            return (meterslong, metersLat);
        }


        // Use proj net to calculate the square footprint of a field
        public static double CalculateAcres(Field field)
        {

            List<Coordinate> coordinates = new List<Coordinate>();
            foreach (var coord in field.FieldBoundary)
            {
                coordinates.Add(new Coordinate(coord.Longitude, coord.Latitude));
            }
            // Ensure the polygon is closed
            ClosePolygon(coordinates);

            Polygon polygon = new Polygon(new LinearRing(coordinates.ToArray()));
            // Define coordinate systems (WGS84 -> UTM with correct zone)
            GeographicCoordinateSystem wgs84 = GeographicCoordinateSystem.WGS84;
            // 'true' selects the northern hemisphere UTM zone
            ProjectedCoordinateSystem utm = ProjectedCoordinateSystem.WGS84_UTM(GetUtmZone(field.FieldBoundary[0].Longitude), true);
            ICoordinateTransformation transformation = new CoordinateTransformationFactory().CreateFromCoordinateSystems(wgs84, utm);

            // Convert polygon coordinates to UTM (meters)
            var transformedCoords = new List<Coordinate>();
            foreach (var coord in coordinates)
            {
                // ProjNet takes (longitude, latitude), matching Coordinate X and Y.
                double[] lonLat = new double[] { coord.X, coord.Y };
                double[] utmCoords = transformation.MathTransform.Transform(lonLat);
                transformedCoords.Add(new Coordinate(utmCoords[0], utmCoords[1]));
            }

            // Compute area in square meters
            Polygon transformedPolygon = new Polygon(new LinearRing(transformedCoords.ToArray()));
            double squareMeters = transformedPolygon.Area;
            // 4046.86 square metres make one acre.
            double acres = squareMeters / 4046.86;

            return acres;
        }

        // Estimate acreage based on implement width and length
        public static double CalculateAcresForPass(double lengthInMiles, double widthInFeet)
        {
            // 5280 feet make one mile and 43560 square feet make one acre. Example: 0.5 mi by 30
            // ft = 79200 sq ft ≈ 1.82 acres.
            double squareFeet = lengthInMiles * 5280 * widthInFeet;
            double acres = squareFeet / 43560;
            return acres;
        }

        // Calculate the distance between two coordinates using the haversine formula
        public static double CalculateDistanceBetweenCoordinatesInMiles(FieldLine fieldLine)
        {
            double latitude1 = DegreesToRadians(fieldLine.StartingPoint.Latitude);
            double longitude1 = DegreesToRadians(fieldLine.StartingPoint.Longitude);
            double latitude2 = DegreesToRadians(fieldLine.EndingPoint.Latitude);
            double longitude2 = DegreesToRadians(fieldLine.EndingPoint.Longitude);
            double dLat = latitude2 - latitude1;
            double dLon = longitude2 - longitude1;
            // a is the haversine of the central angle, and c is the angle itself in radians.
            double a = Math.Sin(dLat / 2) * Math.Sin(dLat / 2) + Math.Cos(latitude1) * Math.Cos(latitude2) * Math.Sin(dLon / 2) * Math.Sin(dLon / 2);
            double c = 2 * Math.Atan2(Math.Sqrt(a), Math.Sqrt(1 - a));
            double distance = EarthRadiusMeters * c * MetersToMiles;
            return distance;
        }

        // Convert degrees to radians
        public static double DegreesToRadians(double degrees)
        {
            return degrees * (Math.PI / 180);
        }

        // Checks if a polygon is valid by creating a polygon from the field boundary and checking if it is valid
        public static bool CheckForValidPolygon(List<FieldCoordinate> boundary)
        {
            var coordinates = boundary.Select(coord => new Coordinate(coord.Longitude, coord.Latitude)).ToList();
            ClosePolygon(coordinates);

            GeometryFactory geometryFactory = new GeometryFactory();
            Polygon polygon = geometryFactory.CreatePolygon(coordinates.ToArray());

            if (!polygon.IsValid)
            {
                return false;
            }
            return true;
        }

        // Shrink a polygon using a negative buffer until all coordinates are part of the polygon
        public static List<Coordinate> GenerateInteriorPolygon(List<FieldCoordinate> boundary, double spacingFeet, int recursionDepth = 0)
        {
            const int MAX_RECURSION_DEPTH = 10;
            // After ten recursive attempts the original boundary is returned unshrunk.
            if (recursionDepth >= MAX_RECURSION_DEPTH)
            {
                return boundary.Select(coord => new Coordinate(coord.Longitude, coord.Latitude)).ToList();
            }

            var coordinates = boundary.Select(coord => new Coordinate(coord.Longitude, coord.Latitude)).ToList();
            ClosePolygon(coordinates);

            GeometryFactory geometryFactory = new GeometryFactory();
            Polygon polygon = geometryFactory.CreatePolygon(coordinates.ToArray());

            // Convert feet to degrees (1 degree latitude ≈ feetPerDegreeLatitude feet)
            double degreesPerFoot = 1 / feetPerDegreeLatitude;
            double bufferDistanceInDegrees = -spacingFeet * degreesPerFoot;  // Multiply by a negative number to shrink the polygon

            // Apply inward buffering (negative value for shrinking)
            Geometry shrunkPolygon = polygon.Buffer(bufferDistanceInDegrees, new BufferParameters
            {
                JoinStyle = JoinStyle.Mitre, // Sharp corners
                EndCapStyle = EndCapStyle.Flat // Keep ends square
            });

            // A buffer larger than the field collapses to empty. In that case the closed original
            // ring is returned, so callers always get coordinates.
            if (shrunkPolygon.IsEmpty || shrunkPolygon.NumGeometries == 0)
            {
                return coordinates; // Return the original polygon if it's too small
            }

            // Ensure the result is a valid polygon (check if MultiPolygon or GeometryCollection)
            if (shrunkPolygon is MultiPolygon multiPolygon) // Buffer caused the creation of a multi polygon... combine them here...
            {
                // Get all coordinates from the MultiPolygon
                List<Coordinate> combinedCoordinates = new List<Coordinate>();
                foreach (var poly in multiPolygon.Geometries)
                {
                    if (poly is Polygon p)
                    {
                        combinedCoordinates.AddRange(p.Coordinates);
                    }
                }

                // Ensure the polygon is closed
                if (combinedCoordinates.First() != (combinedCoordinates.Last()))
                {
                    combinedCoordinates.Add(combinedCoordinates.First());
                }

                // Reconstruct polygon using combined coordinates
                Polygon combinedPolygon = geometryFactory.CreatePolygon(geometryFactory.CreateLinearRing(combinedCoordinates.ToArray()));

                // The parts' rings, one after another, lie at the full spacing from the edge.
                return combinedPolygon.Coordinates.ToList();
            }

            Polygon shrunkValidPolygon = shrunkPolygon as Polygon;
            if (shrunkValidPolygon == null || !shrunkValidPolygon.IsValid)
            {
                // Convert if it's a GeometryCollection
                shrunkValidPolygon = (Polygon)shrunkPolygon.Buffer(0); // Fix and convert
            }

            // Ensure the new polygon is still within the original boundary but shifted inward
            Polygon clippedPolygon = polygon.Intersection(shrunkValidPolygon) as Polygon;

            if (clippedPolygon == null || !clippedPolygon.IsValid || clippedPolygon.IsEmpty)
            {
                return coordinates; // Keep the original boundary on failure
            }

            // Convert to list of coordinates and return the shrunken polygon
            return clippedPolygon.Coordinates.ToList();
        }


        // Create the perimeter line for the given field
        public static List<List<FieldCoordinate>> CreatePerimeterLine(List<Coordinate> coordinates)
        {
            ClosePolygon(coordinates);
            LineString lineString = new GeometryFactory().CreateLineString(coordinates.ToArray());
            // Store your data:
            var data = new List<List<FieldCoordinate>>();

            // Each consecutive pair of ring points becomes one two-point line. The closing edge
            // comes from the repeated first point. The input list is mutated by ClosePolygon.
            for (int i = 0; i < lineString.Coordinates.Length - 1; i++)
            {
                var coordinate = new List<FieldCoordinate>
                {
                    new FieldCoordinate(lineString.Coordinates[i].Y, lineString.Coordinates[i].X, true),
                    new FieldCoordinate(lineString.Coordinates[i+1].Y, lineString.Coordinates[i+1].X, true),
                };
                data.Add(coordinate);
            }
            return data;
        }

        // Generate lines that run parallel to the field boundary segments, offset inward by the pass spacing
        public static List<List<FieldCoordinate>> CreateFieldBoundaryPasses(bool createHeadlands, Field field, double spacingFeet, uint numberOfPasses)
        {
            // Can either be headland lines or perimter lines but are the same process with different inputs
            var fieldLinesCreated = new List<List<FieldCoordinate>>();

            var coordinates = field.FieldBoundary.Select(coord => new Coordinate(coord.Longitude, coord.Latitude)).ToList();

            // Ensure the polygon is closed
            ClosePolygon(coordinates);

            Polygon polygon = new Polygon(new LinearRing(coordinates.ToArray()));

            var centroid = polygon.Centroid; // Centroid of the field


            // Track if we decided to flip the headland line or not. If we create multiple rows of headlands or row lines, then don't have to redo this safety check
            var flipCheck = new Dictionary<int, int>(); // If 1 use else If -1 flip 

            // Small test offset used to determine which side of each segment lies inside the field
            var sideTestOffsetFeet = 1.00f;
            for (int numberOfPass = 0; numberOfPass < numberOfPasses; ++numberOfPass)
            {
                for (int coordinateIndex = 0; coordinateIndex < field.FieldBoundary.Count; coordinateIndex++)
                {
                    var startCoord = field.FieldBoundary[coordinateIndex];

                    // Only segments whose start coordinate matches the requested kind (headland or
                    // not) are offset. The segment's kind is taken from its start point.
                    if ((createHeadlands && startCoord.IsHeadlandCoordinate) || (!createHeadlands && !startCoord.IsHeadlandCoordinate))
                    {

                        var endCoord = field.FieldBoundary[0];
                        // The last segment wraps around to the first coordinate
                        if (coordinateIndex != field.FieldBoundary.Count - 1)
                        {
                            endCoord = field.FieldBoundary[coordinateIndex + 1];
                        }

                        // The inward side is decided once per segment on the first pass and reused
                        // for later passes. This assumes the later passes keep the same side as
                        // pass 0.
                        if (numberOfPass == 0)
                        {
                            // Figure out which side of the segment the offset is made on
                            flipCheck[coordinateIndex] = FlipHeadlandOffset(sideTestOffsetFeet, startCoord, endCoord, polygon);
                        }

                        // Segment endpoints
                        Coordinate startCoordinate = new Coordinate(startCoord.Longitude, startCoord.Latitude);
                        Coordinate endCoordinate = new Coordinate(endCoord.Longitude, endCoord.Latitude);

                        // Calculate the offset distance in both latitude and longitude
                        double totalOffsetInFt = (numberOfPass == 0) ? (spacingFeet / 2) : ((spacingFeet / 2) + (spacingFeet * numberOfPass));  // Set the first pass to the middle before applying wrapping

                        // Convert feet to degrees
                        // - Latitude: fixed conversion (1 degree latitude ≈ feetPerDegreeLatitude feet)
                        // - Longitude: varies with latitude
                        double offsetDistanceInLongitude = (totalOffsetInFt / (feetPerDegreeLatitude * Math.Cos(startCoord.Latitude * Math.PI / 180)));
                        double offsetDistanceInLatitude = (totalOffsetInFt / feetPerDegreeLatitude);

                        // Compute direction vector
                        double dx = endCoordinate.X - startCoordinate.X;
                        double dy = endCoordinate.Y - startCoordinate.Y;

                        // Normalize direction
                        double length = Math.Sqrt(dx * dx + dy * dy);
                        // (-dy, dx) divided by length is the left-hand normal of the segment in
                        // degree space. flipCheck turns it inward. A segment whose two points are
                        // equal has length 0, which gives NaN offsets.
                        double offsetX = (-dy / length) * offsetDistanceInLongitude * flipCheck[coordinateIndex]; // Perpendicular left shift
                        double offsetY = (dx / length) * offsetDistanceInLatitude * flipCheck[coordinateIndex]; // Perpendicular left shift

                        // Create shifted parallel line
                        Coordinate newStart = new Coordinate(startCoordinate.X + offsetX, startCoordinate.Y + offsetY);
                        Coordinate newEnd = new Coordinate(endCoordinate.X + offsetX, endCoordinate.Y + offsetY);

                        // Create an extended line segment
                        double extraDistance = 0; // No extension applied
                        double extX = dx / length;
                        double extY = dy / length;

                        Coordinate extendedStart = new Coordinate(newStart.X - extX * extraDistance, newStart.Y - extY * extraDistance);
                        Coordinate extendedEnd = new Coordinate(newEnd.X + extX * extraDistance, newEnd.Y + extY * extraDistance);

                        LineString testLine = new LineString(new[] { extendedStart, extendedEnd });

                        // Compute intersection
                        Geometry intersection = polygon.Intersection(testLine);


                        var partialLine = new List<FieldCoordinate>();
                        // Only a single LineString result is kept. If the offset line leaves and
                        // re-enters a concave field, the intersection is a MultiLineString and
                        // that segment yields no pass.
                        if (intersection is LineString partialIntersection) // Each line segment IS intersected and will have multiple pairs of coordinates. 
                        {
                            for (int i = 0; i < partialIntersection.NumPoints - 1; i++)
                            {
                                var coord1 = partialIntersection.GetCoordinateN(i);
                                var coord2 = partialIntersection.GetCoordinateN(i + 1);

                                // Store coordinates
                                partialLine.Add(new FieldCoordinate(coord1.Y, coord1.X, true));
                                partialLine.Add(new FieldCoordinate(coord2.Y, coord2.X, true));

                            }
                        }

                        if (partialLine.Count > 0)
                            fieldLinesCreated.Add(partialLine);
                    }
                }
            }


            return fieldLinesCreated;
        }

        // Generates lines that make up the field passes and headlands
        public static List<List<FieldCoordinate>> GenerateFieldLines(Field field, double spacingFeet,
                                                                     double angleInDegrees, uint numberOfHeadlandPasses = 4,
                                                                     uint numberPassesOnNonHeadlands = 0, byte numberOfFieldWraps = 0)

        {
            var fieldLines = new List<List<FieldCoordinate>>();
            //// INNER PERIMETER LINE WRAPPING...
            // Generate the inner polygon to get the perimeter field line wraps to work
            List<Coordinate> newPolygonBoundary = new List<Coordinate>();
            if (numberOfFieldWraps != 0)
            {
                // The first wrap sits half a spacing inside the boundary, so the implement edge
                // runs along the field edge. Each further wrap adds one full spacing. Example: 30
                // ft spacing gives wraps at 15, 45, 75 ft.
                newPolygonBoundary = GenerateInteriorPolygon(field.FieldBoundary, spacingFeet / 2);
                fieldLines = CreatePerimeterLine(newPolygonBoundary);
                for (byte i = 1; i < numberOfFieldWraps; i++)  // The first one is halved to start on the edge, so we gotta start at 1...
                {
                    newPolygonBoundary = GenerateInteriorPolygon(field.FieldBoundary, (spacingFeet / 2) + (spacingFeet * i));
                    fieldLines.AddRange(CreatePerimeterLine(newPolygonBoundary));
                }
            }
            else // No wraps just have the polyon be the same as the field boundary
            {
                // A spacing of 0 still goes through GenerateInteriorPolygon, so newPolygonBoundary
                // holds the closed boundary as Coordinates.
                newPolygonBoundary = GenerateInteriorPolygon(field.FieldBoundary, 0);
            }

            // Create a new polygon. A wrap that split into parts joins their rings in one ring,
            // which Buffer(0) turns back into the parts.
            Geometry polygon = new Polygon(new LinearRing(newPolygonBoundary.ToArray()));
            if (!polygon.IsValid)
                polygon = polygon.Buffer(0);
            // Headland and non-headland boundary passes are always offset from the original field
            // boundary, not from the wrapped polygon.
            var headlandLines = CreateFieldBoundaryPasses(true, field, spacingFeet, numberOfHeadlandPasses);
            var nonHeadlandLines = CreateFieldBoundaryPasses(false, field, spacingFeet, numberPassesOnNonHeadlands);
            // Add the two together;
            fieldLines.AddRange(headlandLines);
            fieldLines.AddRange(nonHeadlandLines);


            // Create basic grid and rotate lines to the desired angle
            var (minX, minY, maxX, maxY) = GetBoundingBox(newPolygonBoundary);

            // Calculate max distance across bounding box
            double maxPossibleDistance = CalculateMaxDistance(minX, minY, maxX, maxY);

            // Normalize the angle to be within [0, 360]
            // Flip the interpretation direction...
            angleInDegrees *= -1;
            angleInDegrees %= 360;
            if (angleInDegrees < 0) angleInDegrees += 360;
            // The pass lines run perpendicular to the offset direction, so rotate by 90 degrees
            double lineAngleDegrees = (angleInDegrees + 90) % 360;

            // Swap values based on angle range
            if (angleInDegrees > 0 && angleInDegrees <= 90)
            {

                (minX, maxX) = (maxX, minX); // Swap
            }
            else if (angleInDegrees > 90 && angleInDegrees <= 180)
            {
                (minX, maxX) = (maxX, minX); // Swap
                (minY, maxY) = (maxY, minY); // Swap
            }
            else if (angleInDegrees > 180 && angleInDegrees <= 270)
            {
                (minY, maxY) = (maxY, minY); // Swap
            }
            // Replication always happens from minX minY in the positive +x and +y direction... looks like when I flip the numbers I have to start in the direction that I'm going...

            // Create a uniform grid of lines    
            for (double offset = 0; offset <= maxPossibleDistance; offset += spacingFeet)
            {
                // Each pass origin steps from (minX, minY) along angleInDegrees. offset is in
                // feet, so the X step divides by the feet per degree of longitude at minY and the
                // Y step by feetPerDegreeLatitude. Example: 30 ft at 0 degrees near 38N moves X by
                // about 30 / (364000 * 0.788) ≈ 0.000105 degrees.
                double newStartX = minX + offset * Math.Cos(angleInDegrees * Math.PI / 180) / (feetPerDegreeLatitude * Math.Cos(minY * Math.PI / 180));
                double newStartY = minY + offset * Math.Sin(angleInDegrees * Math.PI / 180) / feetPerDegreeLatitude;
                // The mirror origin steps the same distance the other way, so passes are laid out
                // on both sides of the corner. Together with the corner swaps above, this covers
                // the box whatever the angle.
                double newEndX = minX - offset * Math.Cos(angleInDegrees * Math.PI / 180) / (feetPerDegreeLatitude * Math.Cos(minY * Math.PI / 180));
                double newEndY = minY - offset * Math.Sin(angleInDegrees * Math.PI / 180) / feetPerDegreeLatitude;

                // Generate new lines at the desired angle
                LineString newLine = GenerateLineAtAngle(newStartX, newStartY, lineAngleDegrees, maxPossibleDistance);
                LineString newLine2 = null;
                // At offset 0 both origins are the same point, so the second line is skipped to
                // avoid a duplicate pass.
                if (offset != 0)
                    newLine2 = GenerateLineAtAngle(newEndX, newEndY, lineAngleDegrees, maxPossibleDistance);


                var newLines = new List<LineString>();
                newLines.Add(newLine);
                newLines.Add(newLine2);

                foreach (LineString line in newLines)
                {
                    if (line != null && polygon.Intersects(line))
                    {
                        // Compute intersection
                        Geometry intersection = polygon.Intersection(line);

                        // Extract valid coordinates
                        List<Coordinate> validCoordinates = ExtractCoordinates(intersection);

                        if (validCoordinates.Count > 0)
                        {
                            // Convert Coordinates to FieldCoordinates & store result
                            var points = validCoordinates.Select(c => new FieldCoordinate(c.Y, c.X)).ToList();

                            // More than two coordinates means the pass entered and left the
                            // polygon more than once. Coordinates are paired (0-1, 2-3, …) into
                            // separate segments. With an odd count the last coordinate is dropped.
                            if (validCoordinates.Count > 2)  // Polygon created had multiple cuts into it AND crossed over the entire field

                            {
                                for (int i = 0; i < validCoordinates.Count - 1; i += 2)
                                {
                                    var fieldLine = new List<FieldCoordinate>
                                    {
                                        new FieldCoordinate(points[i].Latitude, points[i].Longitude),
                                        new FieldCoordinate(points[i+1].Latitude, points[i+1].Longitude),
                                    };

                                    fieldLines.Add(fieldLine);
                                }
                            }
                            else  // Polygon only cut into the polygon one time or none times
                            {
                                // Two coordinates (or a single short run) are stored as one pass
                                // unchanged.
                                fieldLines.Add(points);
                            }

                        }
                    }
                }
            }
            return fieldLines;
        }

        private static void TrimFieldLineCoordinatesToHeadland(List<FieldCoordinate> coord,  List<List<FieldCoordinate>> headlandLines, int numberOfHeadlandPasses)
        {
            // We know the headland lines are added in G0-G1-G2-G3...Gn order so the outermost headland lines will be on the left and the last n headland lines will be on the right. We want to trim the portion of the line segment that overlaps
            LineString coordinateLineSection  = new LineString(new[] { 
                new Coordinate(coord[0].Longitude, coord[0].Latitude),
                new Coordinate(coord[1].Longitude, coord[1].Latitude),});

            List<FieldCoordinate> intersectionPoints = new List<FieldCoordinate>();
            int numberOfHeadLandLines = headlandLines.Count();
            int endingIndex = headlandLines.Count - 1;

            // Iterate GN->GN-1->...G0
            for (int i = endingIndex; i >= Math.Max(0, endingIndex - numberOfHeadLandLines / numberOfHeadlandPasses + 1); --i)
            {
                // Get the headline lines
                LineString segmentOfHeadland = new LineString(new[] {
                new Coordinate(headlandLines[i][0].Longitude, headlandLines[i][0].Latitude),
                new Coordinate(headlandLines[i][1].Longitude, headlandLines[i][1].Latitude),});

                // Only single-point crossings are used, so collinear overlaps are ignored.
                Point intersection = segmentOfHeadland.Intersection(coordinateLineSection) as Point;
                if (intersection != null)
                {
                    intersectionPoints.Add(new FieldCoordinate(intersection.Coordinate.Y, intersection.Coordinate.X));
                }
            }

            // With one crossing, the nearer endpoint is moved onto it. With two or more, the line
            // is set to span from the nearest crossing to the farthest one.
            if (intersectionPoints.Count == 1)
            {
                var coord0toPoint = Distance(coord[0], intersectionPoints[0]);
                var coord1toPoint = Distance(coord[1], intersectionPoints[0]);
                if (coord0toPoint < coord1toPoint)
                {
                    coord[0] = intersectionPoints[0];
                }
                else
                {
                    coord[1] = intersectionPoints[0];
                }
            }
            else if (intersectionPoints.Count >= 2) // Sort the points by distance from the start and keep the outermost ones
            {
                intersectionPoints = intersectionPoints.OrderBy(p => Distance(coord[0], p)).ToList();
                coord[0] = intersectionPoints[0];
                coord[1] = intersectionPoints[intersectionPoints.Count - 1];
            }
        }

        private static double Distance(FieldCoordinate a, FieldCoordinate b)
        {
            // Simple euclidean distance in degrees, sufficient for comparing nearby coordinates
            return Math.Sqrt(Math.Pow(a.Latitude - b.Latitude, 2) + Math.Pow(a.Longitude - b.Longitude, 2));
        }

        // Create a line with the given angle (in degrees) and length in feet

        private static LineString GenerateLineAtAngle(double startLongitude, double startLatitude, double angleInDegrees, double distanceInFeet)
        {
            double angleInRadians = angleInDegrees * Math.PI / 180;

            // Convert distance from feet to degrees (using 1 degree latitude ≈ 364,000 feet)
            double distanceInLatitude = distanceInFeet * Math.Sin(angleInRadians) / feetPerDegreeLatitude;
            double distanceInLongitude = distanceInFeet * Math.Cos(angleInRadians) / (feetPerDegreeLatitude * Math.Cos(startLatitude * Math.PI / 180));


            // Calculate new latitude and longitude
            double endLat = startLatitude + distanceInLatitude;
            double endLon = startLongitude + distanceInLongitude;

            // Create a line between the start and end coordinates
            return new LineString(new[]
            {
        new Coordinate(startLongitude, startLatitude),
        new Coordinate(endLon, endLat)
    });
        }

        private static (double minX, double minY, double maxX, double maxY) GetBoundingBox(List<Coordinate> polygonCoordinates)
        {
            double minX = polygonCoordinates.Min(c => c.X);
            double minY = polygonCoordinates.Min(c => c.Y);
            double maxX = polygonCoordinates.Max(c => c.X);
            double maxY = polygonCoordinates.Max(c => c.Y);
            return (minX, minY, maxX, maxY);
        }

        private static double CalculateMaxDistance(double minX, double minY, double maxX, double maxY)
        {
            double width = maxX - minX;
            double height = maxY - minY;

            // Longitude feet are scaled at minY. This only approximates the diagonal, so passes
            // are sized generously.
            double feetPerDegreeLongitude = feetPerDegreeLatitude * Math.Cos(minY * Math.PI / 180);  // Approximation error grows for long distances at slightly angled lines
            double distanceLat = height * feetPerDegreeLatitude;
            double distanceLong = width * feetPerDegreeLongitude;


            // Calculate the diagonal length of the bounding box in feet
            return Math.Sqrt((distanceLat * distanceLat) + (distanceLong * distanceLong));
        }

        // Collects the coordinates of LineString, MultiLineString and GeometryCollection results
        private static List<Coordinate> ExtractCoordinates(Geometry geometry)
        {
            var coordinates = new List<Coordinate>();

            // Handle LineString
            if (geometry is LineString lineString && lineString.Length > 0)
            {
                coordinates.AddRange(lineString.Coordinates);
            }
            // Handle MultiLineString
            else if (geometry is MultiLineString multiLineString)
            {
                foreach (var line in multiLineString.Geometries.OfType<LineString>())
                {
                    if (line.Length > 0)
                    {
                        coordinates.AddRange(line.Coordinates);
                    }
                }
            }
            // Handle GeometryCollection
            else if (geometry is GeometryCollection geometryCollection)
            {
                foreach (var geom in geometryCollection.Geometries)
                {
                    coordinates.AddRange(ExtractCoordinates(geom));
                }
            }
            return coordinates;
        }




        // Zone numbers increase eastward starting at 180 degrees west
        private static int GetUtmZone(double longitude)
        {
            // Example: longitude -93 gives floor(87 / 6) + 1 = 15.
            return (int)Math.Floor((longitude + 180.0) / 6.0) + 1;
        }

        // Ensure the polygon is closed by adding the first node to the end
        private static void ClosePolygon(List<Coordinate> polygonCoordinates)
        {
            // Equals compares only X and Y. An empty list is left empty.
            if (polygonCoordinates.Count > 0 && !polygonCoordinates[0].Equals(polygonCoordinates[polygonCoordinates.Count - 1]))
            {
                polygonCoordinates.Add(polygonCoordinates[0]);
            }
        }

        // Determine which side of the segment lies inside the polygon: 1 keeps the left offset, -1 flips it
        private static int FlipHeadlandOffset(double offsetDistanceFeet, FieldCoordinate startCoord, FieldCoordinate endCoord, Polygon polygon)
        {
            Coordinate startCoordinate = new Coordinate(startCoord.Longitude, startCoord.Latitude);
            Coordinate endCoordinate = new Coordinate(endCoord.Longitude, endCoord.Latitude);
            // Convert feet to degrees more accurately
            double offsetDistanceInLatitude = offsetDistanceFeet / feetPerDegreeLatitude;
            double offsetDistanceInLongitude = offsetDistanceFeet / (feetPerDegreeLatitude * Math.Cos(startCoordinate.Y * Math.PI / 180));

            // Compute direction vector
            double dx = endCoordinate.X - startCoordinate.X;
            double dy = endCoordinate.Y - startCoordinate.Y;

            // Normalize direction
            double length = Math.Sqrt(dx * dx + dy * dy);

            // Compute potential offsets
            double offsetX1 = (-dy / length) * offsetDistanceInLongitude, offsetY1 = (dx / length) * offsetDistanceInLatitude;

            // Create shifted parallel line
            Coordinate newStart1 = new Coordinate(startCoordinate.X + offsetX1, startCoordinate.Y + offsetY1),
                       newEnd1 = new Coordinate(endCoordinate.X + offsetX1, endCoordinate.Y + offsetY1);

            var midX1 = (newStart1.X + newEnd1.X) / 2;
            var midY1 = (newStart1.Y + newEnd1.Y) / 2;
            Coordinate offsetMidpoint1 = new Coordinate(midX1, midY1);

            // Convert to NetTopologySuite Point
            Point testPoint = new Point(offsetMidpoint1);

            // The offset midpoint is tested against the polygon. Outside means the left side is
            // outside the field, so -1 flips the offset to the right. A point on the boundary
            // counts as outside, because Contains returns false there.
            if (!polygon.Contains(testPoint))
            {
                return -1; // Flip so that the lines are placed within the polygon
            }

            return 1;
        }
    }
}
