using System;

namespace KSArmory;

/// <summary>
/// Fragment cloud geometry for a bursting shell: how much of the cloud reaches
/// a part, how fast it gets there, where to set off the burst, and how many
/// hits actually land.
/// </summary>
internal static class Fragmentation
{

    /// <summary>
    /// Used with a front area of 1.5·r², where r is the cube root of the fragment's volume.
    /// </summary>
    private const double FragmentDragCoefficient = 1.2;
    /// <summary>
    /// Density the fragments are assumed to be made of, kilograms per cubic
    /// metre.
    /// </summary>
    private const double SteelKgPerM3 = 7850;

    /// <summary>
    /// The fraction of a burst's fragment cloud that reaches one part, as an
    /// expected count.
    /// </summary>
    /// <param name="spray">fragment config carried on the weapon's munition</param>
    /// <param name="burst">world position of the burst</param>
    /// <param name="noseAxis">the shell's nose axis, which the cone's polar angle is measured from</param>
    /// <param name="relativeVelocity">the weapon's velocity relative to the part</param>
    /// <param name="partCentre">world position of the part being hit</param>
    /// <param name="presentedAreaM2">cross-section presented toward the burst</param>
    /// <param name="airKgPerM3">atmosphere air density at the burst's altitude, kilograms per cubic metre</param>
    /// <returns>expected hits, zero when the part sits outside the cone or cannot be reached</returns>
    public static FragmentLoad OnPart(
        FragmentSpray spray,
        Brutal.Numerics.double3 burst,
        Brutal.Numerics.double3 noseAxis,
        Brutal.Numerics.double3 relativeVelocity,
        Brutal.Numerics.double3 partCentre,
        double presentedAreaM2,
        double airKgPerM3)
    {
        // The negated test makes a NaN area give no load as well.
        if (!spray.Throws || !(presentedAreaM2 > 0))
        {
            return FragmentLoad.None;
        }

        var towardPart = partCentre - burst;
        var range = Vec.Len(towardPart);
        // A range this small would blow up the inverse-square term, and non-finite positions
        // cannot be measured.
        if (!(range > 1e-6) || !double.IsFinite(range))
        {
            return FragmentLoad.None;
        }

        var bearing = towardPart / range;

        // A fragment leaves the burst at the muzzle speed relative to the shell,
        // on top of the shell's own velocity relative to the part.
        var fragmentSpeed = spray.SpeedMetresPerSecond;
        var launch = Vec.IsFinite(relativeVelocity) ? relativeVelocity : Vec.Zero;

        // Speed s along the bearing for which |bearing·s - launch| equals the
        // muzzle speed: the fragment that flies straight at the part.
        var along = Vec.Dot(bearing, launch);
        // s solves s² − 2·along·s + |launch|² − v² = 0. Example: launch 300 along the bearing and
        // v = 1000 give 1e6, so s = 300 + 1000 = 1300. A negative value means the shell outruns
        // its own fragments sideways.
        var discriminant = along * along - Vec.Dot(launch, launch) + fragmentSpeed * fragmentSpeed;
        if (!(discriminant >= 0))
        {
            return FragmentLoad.None;
        }

        // This is the larger root. If even that is not positive, the part lies behind the cloud.
        var groundSpeed = along + Math.Sqrt(discriminant);
        if (!(groundSpeed > 0))
        {
            return FragmentLoad.None;
        }

        // Direction of that fragment in the shell's own frame.
        var fragmentVelocity =
            (bearing * groundSpeed - launch) / fragmentSpeed;

        // Solid angle the cloud is spread over: the cone's ring around the nose
        // axis, or the whole sphere when there is no axis to measure from.
        double solidAngle;
        var axisLen = Vec.Len(noseAxis);
        if (axisLen > 0 && double.IsFinite(axisLen))
        {
            // fragmentVelocity has unit length by construction, and the clamp keeps rounding from
            // pushing the dot product past ±1 into NaN.
            var angle = Math.Acos(Math.Clamp(
                Vec.Dot(fragmentVelocity, noseAxis / axisLen), -1, 1));
            // The band is clipped to 0–180 degrees so the ring does not wrap past either pole.
            var lo = DegToRad(Math.Max(spray.PolarDeg - spray.HalfWidthDeg, 0));
            var hi = DegToRad(Math.Min(spray.PolarDeg + spray.HalfWidthDeg, 180));

            if (angle < lo || angle > hi)
            {
                return FragmentLoad.None;
            }

            // Area of the band between lo and hi. For example, lo = 0 and hi = 90 give 2π.
            solidAngle = 2 * Math.PI * (Math.Cos(lo) - Math.Cos(hi));
        }
        else
        {
            solidAngle = 4 * Math.PI;
        }

        if (!(solidAngle > 0))
        {
            return FragmentLoad.None;
        }

        // This equals √discriminant / v. Near zero the fragment only grazes the part, and the
        // focusing term would diverge.
        var spread = (groundSpeed - along) / fragmentSpeed;
        if (!(spread > 1e-6))
        {
            return FragmentLoad.None;
        }

        // Ratio of solid angle in the shell's frame to solid angle in the
        // part's frame.
        var focusing = groundSpeed * groundSpeed / (fragmentSpeed * fragmentSpeed * spread);

        // Hits are cone density times focusing times area over range². They are capped at half the
        // cloud, so a part very close to the burst cannot collect more.
        return new FragmentLoad(
            Math.Min(spray.Count / solidAngle * focusing * presentedAreaM2 / (range * range), spray.Count * 0.5),
            ImpactSpeed(spray.MassKg, groundSpeed, range, airKgPerM3));
    }

    /// <summary>
    /// A displacement for the detonation to be centred on, so that the cone's
    /// axis passes through the target.
    /// </summary>
    /// <param name="spray">fragment config carried on the weapon's munition</param>
    /// <param name="warheadVelocity">the warhead's velocity</param>
    /// <param name="targetVelocity">the target's velocity, in the same frame</param>
    /// <param name="missMetres">
    /// how far off the line of sight the warhead passes — the distance the
    /// detonation must be moved.
    /// </param>
    /// <returns>
    /// the offset, opposite the relative velocity. Zero when there is nothing to
    /// displace, when the cone's axis points away from the target, or when the
    /// axis runs along the relative velocity.
    /// </returns>
    public static Brutal.Numerics.double3 FuzeLead(
        FragmentSpray spray,
        Brutal.Numerics.double3 warheadVelocity,
        Brutal.Numerics.double3 targetVelocity,
        double missMetres)
    {
        var relative = warheadVelocity - targetVelocity;
        var speed = Vec.Len(relative);

        if (!spray.Throws || !(speed > 0) || !double.IsFinite(speed) || !(missMetres > 0))
        {
            return Vec.Zero;
        }

        var polar = DegToRad(spray.PolarDeg);
        var v = spray.SpeedMetresPerSecond;

        // Closing speed along the cone's own axis. Not positive means the axis
        // points away from the target.
        var closing = v * Math.Cos(polar) + speed;
        if (!(closing > 0))
        {
            return Vec.Zero;
        }

        // Sideways speed per closing speed of a fragment along the cone's axis.
        var sin = v * double.SinPi(spray.PolarDeg / 180d) / closing;
        // sin is not positive when the polar angle is 0 or 180. Example: polar 90, v 1000 and
        // speed 1000 give sin = 1, so a 10 m miss moves the burst 10 m back along the relative
        // velocity.
        return sin > 0 ? relative / speed * -(missMetres / sin) : Vec.Zero;
    }

    /// <summary>
    /// What drag has left of a fragment's speed after travelling <paramref name="rangeMetres"/>,
    /// with the fragment sized from steel density and Cd 1.2. Without air or
    /// mass the speed is returned unchanged.
    /// </summary>
    public static double ImpactSpeed(double massKg, double speed, double rangeMetres, double airKgPerM3)
    {
        if (!(airKgPerM3 > 0) || !(massKg > 0))
        {
            return speed;
        }

        var r = Math.Cbrt(massKg / SteelKgPerM3);
        var frontArea = 1.5 * r * r;
        // Speed falls by a factor of e every beta metres. A 1 g fragment in air of 1.225 kg/m³ has
        // r ≈ 0.00503 m and beta ≈ 36 m.
        var beta = 2 * massKg / (airKgPerM3 * FragmentDragCoefficient * frontArea);

        return speed * Math.Exp(-rangeMetres / beta);
    }

    /// <summary>
    /// A Poisson draw around <paramref name="expected"/> hits, for the fragment
    /// count that actually lands.
    /// </summary>
    /// <remarks>
    /// From 30 upwards a Gaussian with σ = √λ stands in; below, the product of
    /// uniform draws is compared against e^-λ.
    /// </remarks>
    public static int Hits(double expected, Random random)
    {
        ArgumentNullException.ThrowIfNull(random);

        if (!(expected > 0) || !double.IsFinite(expected))
        {
            return 0;
        }

        if (expected >= 30)
        {
            // The value lies in (0, 1], so the logarithm never sees zero.
            var u1 = 1 - random.NextDouble();
            var u2 = random.NextDouble();
            var normal = Math.Sqrt(-2 * Math.Log(u1)) * Math.Cos(2 * Math.PI * u2);

            // The Gaussian tail can go negative, so the result is clamped at zero.
            return Math.Max(0, (int)Math.Round(expected + normal * Math.Sqrt(expected)));
        }

        // The loop takes about λ + 1 draws. Below 30, e^-λ stays well clear of underflow.
        var limit = Math.Exp(-expected);
        var product = random.NextDouble();
        var count = 0;

        while (product > limit)
        {
            count++;
            product *= random.NextDouble();
        }

        return count;
    }
    private static double DegToRad(double degrees) => degrees * Math.PI / 180d;
}
