/*
 * Narrows [lo, hi] toward a minimum of a one-variable cost: each pass evaluates two interior
 * probes, discards the side beyond the costlier probe, then recomputes both probes for the smaller
 * interval.
 */
using System;

namespace KSArmory;

public static class GoldenSection
{
    private const double Ratio = 0.6180339887498949;

    /// <summary>Minimise <paramref name="cost"/> over [lo, hi]; returns the midpoint at termination.</summary>
    public static double Minimise(Func<double, double> cost, double lo, double hi, int iterations, double tolerance)
    {
        var (x1, x2) = Probes(lo, hi);

        for (var i = 0; i < iterations && hi - lo > tolerance; i++)
        {
            var f1 = cost(x1);
            var f2 = cost(x2);

            // Ties (f1 equal to f2) keep the right part, moving lo up to x1.
            if (f1 < f2)
            {
                hi = x2;
            }
            else
            {
                lo = x1;
            }

            (x1, x2) = Probes(lo, hi);
        }

        return 0.5 * (lo + hi);
    }

    private static (double x1, double x2) Probes(double lo, double hi)
    {
        // For lo 0 and hi 1 the probes fall at about 0.382 and 0.618.
        var x1 = hi - (hi - lo) * Ratio;
        var x2 = lo + (hi - lo) * Ratio;
        return (x1, x2);
    }
}
