// Replacement for Xamarin.Forms.Maps 5.0 (not served): positions, distances and map regions, with the
// metres-to-degrees conversion MapPage relies on for a single pin.
using System;

namespace Xamarin.Forms.Maps
{
    /// <summary>A point on the earth; latitude is clamped to [-90, 90], longitude wrapped to [-180, 180].</summary>
    public struct Position : IEquatable<Position>
    {
        public Position(double latitude, double longitude)
        {
            Latitude = Math.Min(Math.Max(latitude, -90.0), 90.0);
            Longitude = longitude > 180 || longitude < -180 ? ((longitude + 180) % 360 + 360) % 360 - 180 : longitude;
        }

        public double Latitude { get; }

        public double Longitude { get; }

        public bool Equals(Position other) => Latitude.Equals(other.Latitude) && Longitude.Equals(other.Longitude);

        public override bool Equals(object obj) => obj is Position other && Equals(other);

        public override int GetHashCode() => (Latitude, Longitude).GetHashCode();

        public override string ToString() => $"{Latitude}, {Longitude}";
    }

    public struct Distance
    {
        public Distance(double meters) => Meters = meters;

        public double Meters { get; }

        public static Distance FromMeters(double meters) => new Distance(meters);
    }

    /// <summary>A region of the map: a centre and its height and width in degrees.</summary>
    public sealed class MapSpan
    {
        /// <summary>Metres in one degree of latitude (and of longitude at the equator).</summary>
        public const double MetersPerDegree = 111320.0;

        public MapSpan(Position center, double latitudeDegrees, double longitudeDegrees)
        {
            Center = center;
            LatitudeDegrees = Math.Min(Math.Max(latitudeDegrees, 0), 90);
            LongitudeDegrees = Math.Min(Math.Max(longitudeDegrees, 0), 180);
        }

        public Position Center { get; }

        public double LatitudeDegrees { get; }

        public double LongitudeDegrees { get; }

        /// <summary>
        /// The region reaching <paramref name="radius"/> from the centre in every direction: twice the radius
        /// in degrees of latitude, and in degrees of longitude scaled by 1/cos(latitude).
        /// </summary>
        public static MapSpan FromCenterAndRadius(Position center, Distance radius)
        {
            var latitudeDegrees = 2 * radius.Meters / MetersPerDegree;
            var cos = Math.Cos(center.Latitude * Math.PI / 180);
            var longitudeDegrees = cos > 1e-9 ? 2 * radius.Meters / (MetersPerDegree * cos) : 180;
            return new MapSpan(center, latitudeDegrees, longitudeDegrees);
        }

        public override string ToString() => $"{Center} ±{LatitudeDegrees / 2}°/{LongitudeDegrees / 2}°";
    }
}
