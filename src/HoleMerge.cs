using System.Collections.Generic;
using Brutal.Numerics;

namespace KSArmory;

/// <summary>
/// Joins holes on one skin into one opening for a thrust cone to come out of.
/// <para>
/// Holes over <b>different</b> skins stay separate.
/// </para>
/// </summary>
internal static class HoleMerge
{
    /// <summary>
    /// How far apart two holes' centres may be, as a multiple of the two radii.
    /// </summary>
    public const double ReachInRadii = 2.0;

    /// <summary>
    /// No reach under 0.15 m however small the radii are.
    /// </summary>
    public const double LeastReachMetres = 0.15;

    /// <summary>
    /// One index per hole naming the first hole of its group.
    /// <para>
    /// Holes are linked when they share a skin and lie within reach of each other.
    /// </para>
    /// </summary>
    public static int[] Groups(IReadOnlyList<double3> at, IReadOnlyList<double> radius, IReadOnlyList<int> skin)
    {
        // at, radius and skin are read in step, one entry per hole.
        int n = at.Count;
        // Union-find: every hole starts as its own root.
        int[] lead = new int[n];
        for (int i = 0; i < n; i++)
            lead[i] = i;

        for (int i = 0; i < n; i++)
        {
            // j starts past i, so each pair is tested once.
            for (int j = i + 1; j < n; j++)
            {
                if (skin[i] != skin[j])
                    continue;

                // For example, radii 0.02 and 0.03 give 0.1 m, which is raised to 0.15 m.
                double reach = System.Math.Max(ReachInRadii * (radius[i] + radius[j]), LeastReachMetres);
                if (Vec.Len(at[i] - at[j]) > reach)
                    continue;

                int ri = Root(lead, i);
                int rj = Root(lead, j);
                // The larger root goes under the smaller, so a root is always the lowest index in
                // its group.
                if (ri != rj)
                    lead[System.Math.Max(ri, rj)] = System.Math.Min(ri, rj);
            }
        }

        // A last Root pass gives every hole its group's lowest index, and groups[g] == g only for
        // a leader.
        int[] groups = new int[n];
        for (int i = 0; i < n; i++)
            groups[i] = Root(lead, i);
        return groups;
    }

    /// <summary>
    /// Where one group's holes open, weighted by area, and the radius of their combined area.
    /// </summary>
    public static (double3 HoleAt, double HoleRadius) Opening(IReadOnlyList<double3> at, IReadOnlyList<double> radius, int[] lead, int group)
    {
        // lead takes the output of Groups, and group should be a leader index.
        double total = 0.0;
        double3 sum = Vec.Zero;
        for (int i = 0; i < at.Count; i++)
        {
            if (lead[i] != group)
                continue;

            // Weights are r², since π cancels. Holes of 0.3 and 0.4 m make one 0.5 m opening of
            // the same area.
            double a = radius[i] * radius[i];
            total += a;
            sum += at[i] * a;
        }

        // When all members have zero radius, the leader's own hole is used as it stands.
        return total > 0.0
            ? (sum / total, System.Math.Sqrt(total))
            : (at[group], radius[group]);
    }

    /// <summary>
    /// Path halving: each step points a node at its grandparent, which shortens later walks, so
    /// this writes to parent.
    /// </summary>
    private static int Root(int[] parent, int i)
    {
        while (parent[i] != i)
            i = parent[i] = parent[parent[i]];
        return i;
    }
}
