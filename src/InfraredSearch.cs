using System;
using Brutal.Numerics;

namespace KSArmory
{
    /// <summary>
    /// How an infrared seeker sees a source: the source's intensity, weakened by the air between
    /// the seeker and the target and by the square of the range, against the sensor's threshold,
    /// which a look-down penalty raises when the ground lies behind the target.
    /// </summary>
    public static class InfraredSearch
    {
        /// <summary>The extinction per metre per unit of air ratio raised to
        /// <see cref="VapourPower"/>.</summary>
        public const double ExtinctionPerMetre = 0.0004;

        /// <summary>The power the air ratio is raised to.</summary>
        public const double VapourPower = 4.0;

        /// <summary>
        /// The transmission from a target to a seeker, given the air ratios at the eye and at the
        /// target.
        /// </summary>
        public static double Transmission(double rangeMetres, double airRatioAtEye, double airRatioAtTarget)
        {
            // Negative air ratios are clamped to zero before the power is taken, so the optical
            // depth can never go negative.
            double eyePowered = System.Math.Pow(System.Math.Max(0.0, airRatioAtEye), VapourPower);
            double targetPowered = System.Math.Pow(System.Math.Max(0.0, airRatioAtTarget), VapourPower);

            // The logarithmic mean of the endpoints' powered air ratios, or their arithmetic mean
            // when they are equal or either is not positive; the optical depth is that mean times
            // the extinction and the range.
            double meanPowered = (eyePowered == targetPowered || eyePowered <= 0.0 || targetPowered <= 0.0)
                ? 0.5 * (eyePowered + targetPowered)
                : (eyePowered - targetPowered) / System.Math.Log(eyePowered / targetPowered);
            // A non-positive range gives zero optical depth, so transmission is 1. Example: mean
            // 0.5, range 1000 m gives exp(-0.0004*0.5*1000) = exp(-0.2), about 0.82.
            return System.Math.Exp(-ExtinctionPerMetre * meanPowered * System.Math.Max(rangeMetres, 0.0));
        }

        /// <summary>
        /// The irradiance in W/m² at a sensor from a source of the given intensity in kW/sr.  Zero
        /// from an unemitting source and at no range.
        /// </summary>
        public static double Irradiance(
            double intensityKwPerSr,
            double rangeMetres,
            double airRatioAtEye,
            double airRatioAtTarget)
        {
            // Negated comparisons also send NaN intensity or range to zero. They also keep the
            // division by the squared range away from zero.
            if (!(intensityKwPerSr > 0.0) || !(rangeMetres > 0.0)) return 0.0;
            // The factor 1000 converts kW to W. Example: 2 kW/sr at 100 m with full transmission
            // gives 2000/10000 = 0.2 W/m².
            return intensityKwPerSr * 1000.0
                * Transmission(rangeMetres, airRatioAtEye, airRatioAtTarget)
                / (rangeMetres * rangeMetres);
        }

        /// <summary>
        /// Whether the line of sight from the eye through the target, continued past the target,
        /// meets the body, so that the target is seen against the ground.  Also true when the
        /// target lies inside the body.  All ECLIPJ2000.
        /// </summary>
        public static bool SeenAgainstGround(
            double3 eyeEcl, double3 targetEcl, double3 bodyCentreEcl, double bodyRadius)
        {
            // With a non-positive or NaN radius there is no body to see, so there is no ground
            // behind the target.
            if (!(bodyRadius > 0.0)) return false;
            double3 u = targetEcl - eyeEcl;
            double dist = Vec.Len(u);
            // When the eye and target coincide there is no direction, so the ground test returns
            // false.
            if (!(dist > 0.0)) return false;
            double3 d = u / dist;

            double3 ec = targetEcl - bodyCentreEcl;
            // A negative dp means that, past the target, the line still closes on the body centre.
            double dp = Vec.Dot(ec, d);
            double c = Vec.Len2(ec) - bodyRadius * bodyRadius;

            // The target inside the body itself.
            if (c <= 0.0) return true;

            // Past the target the line heads away from the body.
            if (dp >= 0.0) return false;

            // The direction vector is unit length, so the quadratic's half-discriminant is dp
            // squared minus c. A non-negative value means the forward ray meets the sphere, and a
            // tangent line counts as a hit.
            return dp * dp - c >= 0.0;
        }

        /// <summary>
        /// Whether a sensor detects a source: the source's irradiance against the sensor's
        /// threshold, which the look-down penalty raises when <paramref name="againstGround"/> is
        /// set.
        /// </summary>
        public static bool Sees(
            SensorProfile sensor,
            double intensityKwPerSr,
            double rangeMetres,
            double airRatioAtEye,
            double airRatioAtTarget,
            bool againstGround)
        {
            // The penalty is floored at 1, so a penalty below 1 never lowers the threshold. It is
            // applied only when the target is seen against the ground.
            double required = sensor.IrThresholdWPerM2
                * (againstGround ? System.Math.Max(1.0f, sensor.LookDownPenalty) : 1.0f);
            return Irradiance(intensityKwPerSr, rangeMetres, airRatioAtEye, airRatioAtTarget) >= required;
        }

        /// <summary>
        /// The same ruling as <see cref="Sees(SensorProfile, double, double, double, double, bool)"/>
        /// over the straight line between the sensor and the source — ECLIPJ2000 both, the body
        /// its centre and radius.
        /// </summary>
        public static bool Sees(
            SensorProfile sensor,
            double intensityKwPerSr,
            double3 eyeEcl,
            double3 targetEcl,
            double airRatioAtEye,
            double airRatioAtTarget,
            double3 bodyCentreEcl,
            double bodyRadius)
        {
            // The range is measured from the same positions the ground test uses, so both rulings
            // agree on the line of sight.
            double range = Vec.Len(targetEcl - eyeEcl);
            bool againstGround = SeenAgainstGround(eyeEcl, targetEcl, bodyCentreEcl, bodyRadius);
            return Sees(sensor, intensityKwPerSr, range, airRatioAtEye, airRatioAtTarget, againstGround);
        }
    }
}
