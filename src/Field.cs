/*
 * Holds one field's boundary polygon and the values derived from it. SetFieldBoundary rebuilds
 * FieldBoundary from [latitude, longitude] pairs. It then recounts corners, stores Acres from
 * CoordinateGeometryHandler and returns that handler's polygon validity check. Headland flags live
 * on the boundary coordinates and are switched by index. Only changes to Name raise
 * PropertyChanged.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Text.Json.Serialization;

namespace Field_Time {
    internal class Field : INotifyPropertyChanged {
        public double Acres { get; set; }
        public int AngleOfRows { get; set; } = 0;
        public uint NumberOfCorners { get; set; } = 0;
        /// <summary>
        /// Vertices whose returned angle is 75 or more count as corners.
        /// </summary>
        private const double CORNER_THRESHOLD_DEGREES = 75;
        public string Name {
            get { return _name; }
            set {
                if (_name != value) {
                    _name = value;
                    OnPropertyChanged(nameof(Name));
                }
            }
        }
        private string _name { get; set; } = string.Empty;
        public List<FieldCoordinate> FieldBoundary { get; set; } = [];


        // constructors
        public Field() { }

        // events
        public event PropertyChangedEventHandler? PropertyChanged;
        protected virtual void OnPropertyChanged(string propertyName) {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        // methods
        public bool SetFieldBoundary(List<List<Double>> coordinates) {
            // Clearing first means input that is all rejected leaves an empty boundary, not stale
            // points.
            FieldBoundary.Clear();
            // Check if the first and last points are the same
            if (coordinates.Count >= 2) {
                List<Double> firstPoint = coordinates[0];
                // The closing-point test needs exactly two values per point and matches within
                // 0.000001 on each axis. The removal edits the caller's own list, so a closed ring
                // of five points becomes four there too.
                List<Double> lastPoint = coordinates[coordinates.Count - 1];

                // Compare the first and last points (each point is a list of [latitude, longitude])
                if (firstPoint.Count == 2 && lastPoint.Count == 2 &&
                    Math.Abs(firstPoint[0] - lastPoint[0]) < 0.000001 &&
                    Math.Abs(firstPoint[1] - lastPoint[1]) < 0.000001) {
                    // Remove the last point if it's the same as the first
                    coordinates.RemoveAt(coordinates.Count - 1);
                }
            }

            // Points with fewer than two values are skipped, and values past the second are
            // ignored.
            foreach (List<Double> inputPoint in coordinates) {
                // Ensure the sublist has at least two elements (latitude and longitude)
                if (inputPoint.Count >= 2) {
                    double latitude = inputPoint[0];  // Latitude (x)
                    double longitude = inputPoint[1];  // Longitude (y)

                    // Add the point to the FieldBoundary
                    var pt = new FieldCoordinate();
                    pt.Latitude = latitude;
                    pt.Longitude = longitude;
                    FieldBoundary.Add(pt);
                }
            }

            // Both derived values come from the rebuilt boundary and are kept even when the
            // validity check returns false.
            CalculateNumberOfCorners();
            this.Acres = CoordinateGeometryHandler.CalculateAcres(this);
            return CoordinateGeometryHandler.CheckForValidPolygon(FieldBoundary);
        }

        public void CalculateNumberOfCorners() {
            // Reset so that repeated calls recount instead of adding up.
            NumberOfCorners = 0;

            if (FieldBoundary.Count < 2) {
                return;
            }

            // Iterate through the fieldBoundary and check each angle between three consecutive points
            for (int i = 0; i < FieldBoundary.Count; i++) {
                // Indices wrap, so each vertex is pointB once: with four points, i = 3 gives A =
                // 3, B = 0, C = 1. With two points, A and C are the same point.
                FieldCoordinate pointA = FieldBoundary[i];
                FieldCoordinate pointB = FieldBoundary[(i + 1) % FieldBoundary.Count];
                FieldCoordinate pointC = FieldBoundary[(i + 2) % FieldBoundary.Count];

                // Calculate the angle at pointB between pointA and pointC
                FieldLine line1 = new FieldLine(pointA, pointB);
                FieldLine line2 = new FieldLine(pointB, pointC);
                double angle = CoordinateGeometryHandler.CalculateAngleBetweenLines(line1, line2);
                if (angle >= CORNER_THRESHOLD_DEGREES) {
                    NumberOfCorners += 1;
                }
            }
        }

        public void ClearHeadlandLines() {
            for (int i = 0; i < FieldBoundary.Count; i++) {
                FieldBoundary[i].IsHeadlandCoordinate = false;
            }
        }

        /// <summary>
        /// Returns the new flag state; an index out of range changes nothing and also returns
        /// false.
        /// </summary>
        public bool ToggleHeadlandLine(int index) {
            if (index >= 0 && index < FieldBoundary.Count) {
                if (!FieldBoundary[index].IsHeadlandCoordinate) {
                    FieldBoundary[index].IsHeadlandCoordinate = true;
                    return true;
                } else {
                    FieldBoundary[index].IsHeadlandCoordinate = false;
                    return false;
                }
            } else {
                return false;
            }
        }
    }
}
