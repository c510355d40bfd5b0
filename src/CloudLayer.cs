namespace KSArmory;

/// <summary>
/// A planetary cloud layer: a spherical shell between two radii, with the coverage that
/// says where in it the cloud stands.
/// </summary>
public readonly record struct CloudLayer(
    double BottomRadius,
    double TopRadius,
    doubleQuat ToCloud,
    CoverageCube Coverage);

/// <summary>
/// Marching a ray through a cloud as it really is - its surface and the holes in it - by the
/// same <seealso cref="CoverageCube"/> the render shades by.
/// </summary>
public static class CloudCover
{
    /// <summary>
    /// Coverage from which a layer counts as cloud.
    /// </summary>
    public const float Opaque = 0.8f;

    /// <summary>How far along a shell a ray moves per march step.</summary>
    private const double StepMetres = 250;

    /// <summary>The most steps one march takes, bounding the cost of an un-intercepted ray.</summary>
    private const int MostSteps = 4_000;

    /// <summary>Bisections per crossing.</summary>
    private const int Refinements = 7;

    /// <summary>
    /// The first cloud's distance along a ray of reach <paramref name="reach"/> metres, or
    /// infinity (<see langword="false"/>) for a ray that misses.
    /// </summary>
    public static bool TryEntry(double3 origin, double3 direction, double reach, ReadOnlySpan<CloudLayer> layers, out double distance)
    {
        distance = double.PositiveInfinity;
        var d = Vec.Unit(direction);
        // A zero or non-finite direction fails here; the negated test also rejects a NaN reach.
        if (!Vec.IsFinite(origin) || !Vec.IsFinite(d) || !(reach > 0)) return false;

        // At most two stretches per layer, each a pair of distances, so four slots always suffice.
        Span<double> stretches = stackalloc double[4];
        foreach (var layer in layers)
        {
            // Capping the reach at the best distance so far skips any stretch lying beyond a cloud
            // already found.
            var count = Stretches(origin, d, layer.BottomRadius, layer.TopRadius, System.Math.Min(reach, distance), stretches);

            for (var i = 0; i < count; i += 2)
                if (TryMarch(origin, d, layer, stretches[i], stretches[i + 1], out var at) && at < distance)
                    distance = at;
        }

        return double.IsFinite(distance);
    }

    /// <summary>
    /// Whether a point (from the planet's centre, metres) lies inside the cloud: within its band,
    /// where the coverage is opaque, and no higher than that coverage raises it above the bottom.
    /// </summary>
    public static bool InCloud(double3 point, CloudLayer layer)
    {
        var radius = Vec.Len(point);
        if (radius < layer.BottomRadius || radius > layer.TopRadius) return false;

        var coverage = layer.Coverage.Sample(layer.ToCloud * point);
        if (coverage < Opaque) return false;
        // Thicker coverage raises the cloud top: at 0.9 in a 1000 m band, cloud fills the lowest
        // 900 m.
        return radius <= layer.BottomRadius + coverage * (layer.TopRadius - layer.BottomRadius);
    }

    /// <summary>
    /// Steps through one stretch of a layer's shell and refines the first crossing by bisection.
    /// </summary>
    static bool TryMarch(double3 origin, double3 d, CloudLayer layer, double from, double to, out double at)
    {
        at = double.PositiveInfinity;
        var across = to - from;
        if (!(across > 0)) return false;

        // At least one step, so a stretch shorter than a step is still sampled at its end; at most
        // MostSteps, so long stretches get coarser steps.
        var count = System.Math.Clamp((int)System.Math.Ceiling(across / StepMetres), 1, MostSteps);
        var step = across / count;

        var start = origin + d * from;
        // A ray that starts inside cloud enters at the stretch's own start.
        if (InCloud(start, layer)) { at = from; return true; }

        for (var i = 1; i <= count; i++)
        {
            var far = from + i * step;
            if (!InCloud(origin + d * far, layer)) continue;

            var hi = far;
            var lo = far - step;

            // Seven halvings narrow the crossing to step/128, about 2 m at full 250 m steps.
            for (var k = 0; k < Refinements; k++)
            {
                var mid = 0.5 * (lo + hi);
                if (InCloud(origin + d * mid, layer)) hi = mid;
                else lo = mid;
            }

            // The upper bound is always in cloud, so the reported entry never lies in clear air.
            at = hi;
            return true;
        }

        return false;
    }

    /// <summary>
    /// The stretches of a ray, within its reach, that run between the two shells; written as
    /// pairs of distances into <paramref name="into"/>, returning how many values were written.
    /// </summary>
    static int Stretches(double3 origin, double3 d, double bottom, double top, double reach, Span<double> into)
    {
        if (!Roots(origin, d, top, out var topNear, out var topFar)) return 0;

        var count = 0;
        // Crossing the bottom sphere splits the shell into the stretch before the inner sphere and
        // the one after it.
        if (Roots(origin, d, bottom, out var bottomNear, out var bottomFar))
        {
            count = Add(into, count, topNear, bottomNear, reach);
            count = Add(into, count, bottomFar, topFar, reach);
        }
        else
        {
            count = Add(into, count, topNear, topFar, reach);
        }

        return count;
    }

    static int Add(Span<double> into, int count, double from, double to, double reach)
    {
        // Parts behind the origin are dropped, so an origin inside the shell starts the stretch at
        // zero.
        from = System.Math.Max(from, 0);
        to = System.Math.Min(to, reach);
        if (to <= from) return count;

        into[count] = from;
        into[count + 1] = to;
        return count + 2;
    }

    /// <summary>Where a ray crosses a sphere about the origin, if it crosses it at two points.</summary>
    static bool Roots(double3 origin, double3 d, double radius, out double near, out double far)
    {
        var half = Vec.Dot(origin, d);
        var offset = Vec.Len2(origin) - radius * radius;
        // The direction is a unit vector, so the quadratic's leading term is one and this is its
        // quarter-discriminant.
        var discriminant = half * half - offset;
        near = far = 0;
        // A tangent or missed ray gives no stretch; a NaN discriminant fails too.
        if (!(discriminant > 0)) return false;

        var root = System.Math.Sqrt(discriminant);
        near = -half - root;
        far = -half + root;
        return true;
    }
}
