/*
 * Holds one point's direction, position, whole-number altitude and play time.
 */
namespace Igc2GoogleEarth
{
    using System;

    public class PointParameter
    {
        internal double Direction;
        internal double Latitude;
        internal double Longitude;
        internal int Altitude;
        internal DateTime PlayTime;
    }
}
