using System;

namespace Igc2GoogleEarth
{
    /// <summary>
    /// Great circle calculations on a spherical earth; angles in degrees, distances in metres.
    /// </summary>
    internal static class EarthCalculation
    {
        private const double EarthRadius = 6371000.0; // Mean earth radius in metres.
        internal const double DegreesToRadians = Math.PI / 180.0;

        /// <summary>
        /// Distance between two points (haversine formula).
        /// </summary>
        internal static double GreatCircleDistance(double latitude1, double longitude1, double latitude2, double longitude2)
        {
            double sinLatitude = Math.Sin((latitude2 - latitude1) * DegreesToRadians / 2.0);
            double sinLongitude = Math.Sin((longitude2 - longitude1) * DegreesToRadians / 2.0);
            double a = sinLatitude * sinLatitude + Math.Cos(latitude1 * DegreesToRadians) * Math.Cos(latitude2 * DegreesToRadians) * sinLongitude * sinLongitude;
            return 2.0 * EarthRadius * Math.Asin(Math.Min(1.0, Math.Sqrt(a)));
        }

        /// <summary>
        /// Initial true course from the first point to the second, 0 to 360 degrees clockwise from
        /// north.
        /// </summary>
        internal static double Course(double latitude1, double longitude1, double latitude2, double longitude2)
        {
            double phi1 = latitude1 * DegreesToRadians;
            double phi2 = latitude2 * DegreesToRadians;
            double deltaLambda = (longitude2 - longitude1) * DegreesToRadians;
            double y = Math.Sin(deltaLambda) * Math.Cos(phi2);
            double x = Math.Cos(phi1) * Math.Sin(phi2) - Math.Sin(phi1) * Math.Cos(phi2) * Math.Cos(deltaLambda);
            return (Math.Atan2(y, x) / DegreesToRadians + 360.0) % 360.0;
        }

        /// <summary>
        /// Turn from the previous course to this one, -180 to 180 degrees, positive to the right.
        /// </summary>
        internal static double CourseDifference(double course, double previousCourse)
        {
            double difference = (course - previousCourse) % 360.0;
            if (difference > 180.0)
            {
                difference -= 360.0;
            }
            else if (difference < -180.0)
            {
                difference += 360.0;
            }

            return difference;
        }

        /// <summary>
        /// Point reached from latitude/longitude along the course after distance metres.
        /// </summary>
        internal static void PointFromDistance(double latitude, double longitude, double course, double distance, out double latitudeResult, out double longitudeResult)
        {
            double phi1 = latitude * DegreesToRadians;
            double theta = course * DegreesToRadians;
            double delta = distance / EarthRadius;
            double phi2 = Math.Asin(Math.Sin(phi1) * Math.Cos(delta) + Math.Cos(phi1) * Math.Sin(delta) * Math.Cos(theta));
            double lambda = Math.Atan2(Math.Sin(theta) * Math.Sin(delta) * Math.Cos(phi1), Math.Cos(delta) - Math.Sin(phi1) * Math.Sin(phi2));
            latitudeResult = phi2 / DegreesToRadians;
            longitudeResult = longitude + lambda / DegreesToRadians;
            if (longitudeResult > 180.0)
            {
                longitudeResult -= 360.0;
            }
            else if (longitudeResult < -180.0)
            {
                longitudeResult += 360.0;
            }
        }
    }
}
