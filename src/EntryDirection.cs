using System;
using Brutal.Numerics;

namespace KSArmory;

// Where a falling orbit enters the atmosphere and the airflow met there, and the altitude at
// which drag takes hold at a given speed.
internal static class EntryDirection
{
    const double drag = 4.0;
    const double rho = 1.225;     // kg/m^3, sea-level reference

    // The altitude whose density lets drag take hold at this speed; NaN with no air.
    public static double AuthorityAltitude(in BodyAir air, double speed)
    {
        if (!air.HasAir || !(speed > 0d)) return double.NaN;

        // The needed density falls with the square of speed: 100 m/s asks for 4 / 10000 × 1.225,
        // about 4.9e-4 kg/m³.
        return air.AltitudeOfDensity(drag / (speed * speed) * rho);
    }

    // Where the body's orbit, coming down, crosses entryRadius, and the airflow against it
    // there, both CCI.
    public static bool TryAt(in BallisticBody body, double3 positionCci, double3 velocityCci,
        double entryRadius, out double3 airflowCci, out double3 entryPositionCci)
    {
        airflowCci = Vec.Zero;
        entryPositionCci = Vec.Zero;

        double mu = body.Mu;
        double radius = Vec.Len(positionCci);
        if (!(mu > 0d) || !(entryRadius > 0d) || !(radius > entryRadius) || !Vec.IsFinite(velocityCci))
            return false;

        double3 angular = Vec.Cross(positionCci, velocityCci);
        double spinning = Vec.Len(angular);
        // Near-zero angular momentum means motion straight up or down, with no orbital plane in
        // which to place a crossing.
        if (!(spinning > 1e-6 * radius * Vec.Len(velocityCci))) return false; // no orbit to leave

        double3 toApoapsis = Vec.Cross(velocityCci, angular) / mu - positionCci / radius;
        double eccentricity = Vec.Len(toApoapsis);
        // Only closed orbits that are not circles pass. A circle has no lowest point to measure
        // the angle from.
        if (!(eccentricity > 1e-9) || !(eccentricity < 1d)) return false;

        // The orbit's lowest point must lie below the entry radius.
        double semilatus = spinning * spinning / mu;
        if (!(semilatus / (1d + eccentricity) < entryRadius)) return false;

        // Cosine of the angle from the lowest point at which the conic's radius equals
        // entryRadius. The clamp absorbs rounding.
        double cosFrom = Math.Clamp((semilatus / entryRadius - 1d) / eccentricity, -1d, 1d);
        double sinFrom = Math.Sqrt(Math.Max(0d, 1d - cosFrom * cosFrom));

        double3 apoDirection = toApoapsis / eccentricity;
        double3 perpendicular = Vec.Cross(angular / spinning, apoDirection);
        // The negative sine picks the crossing before the lowest point, where the orbit is coming
        // down.
        entryPositionCci = (apoDirection * cosFrom - perpendicular * sinFrom) * entryRadius;

        double3 moving = (apoDirection * sinFrom
            + perpendicular * (eccentricity + cosFrom)) * Math.Sqrt(mu / semilatus);

        // The ground's velocity at the entry point is taken away, so the airflow is relative to
        // the turning body.
        airflowCci = moving - body.GroundVelocityCci(entryPositionCci);
        return Vec.IsFinite(airflowCci) && !airflowCci.Equals(Vec.Zero);
    }
}
