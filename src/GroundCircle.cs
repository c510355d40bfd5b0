using System;

namespace KSArmory;

/// <summary>
/// Spherical geodesics on a body of given radius.
/// </summary>
internal static class GroundCircle
{
    /// <summary>
    /// Where a body-surface point lies along <paramref name="bearingRad"/> at
    /// <paramref name="metres"/>, on a sphere of the body's radius.
    /// </summary>
    /// <remarks>
    /// Great-circle, not a flat-plane step.
    /// </remarks>
    public static void At(
        double latitudeDeg,
        double longitudeDeg,
        double metres,
        double bodyRadiusMetres,
        double bearingRad,
        out double outLatitudeDeg,
        out double outLongitudeDeg)
    {
        outLatitudeDeg = latitudeDeg;
        outLongitudeDeg = longitudeDeg;
        // Without a radius, or with zero or non-finite distance, the input point comes back
        // unchanged. Negative metres step against the bearing.
        if (!(bodyRadiusMetres > 0) || !double.IsFinite(metres) || metres == 0)
        {
            return;
        }

        // Angular distance in radians. For example, 1000 m on a 600000 m radius is 1/600 rad,
        // about 0.095 degrees.
        var angular = metres / bodyRadiusMetres;
        var lat = double.DegreesToRadians(latitudeDeg);
        var lon = double.DegreesToRadians(longitudeDeg);
        var sinLat = Math.Sin(lat);
        var cosLat = Math.Cos(lat);
        var sinD = Math.Sin(angular);
        var cosD = Math.Cos(angular);

        // The clamp keeps rounding from pushing asin outside its domain.
        var newLat = Math.Asin(Math.Clamp(
            sinLat * cosD + cosLat * sinD * Math.Cos(bearingRad), -1.0, 1.0));
        var newLon = Math.Atan2(
            Math.Sin(bearingRad) * sinD * cosLat,
            cosD - sinLat * Math.Sin(newLat));

        outLatitudeDeg = double.RadiansToDegrees(newLat);
        // Longitude is not wrapped, so it can leave the ±180 range.
        outLongitudeDeg = double.RadiansToDegrees(lon + newLon);
    }

    /// <summary>Arc, in degrees of latitude, of <paramref name="metres"/> on the body's sphere.</summary>
    public static double HeightDeg(double metres, double bodyRadiusMetres)
    {
        // A missing or invalid radius gives no arc rather than a division by zero.
        if (!(bodyRadiusMetres > 0))
        {
            return 0;
        }

        return double.RadiansToDegrees(metres / bodyRadiusMetres);
    }
}
