using System;
using Brutal.Numerics;
using KSA;
using KSA.Rendering.Particles;
using Planet.Render.Core;

namespace KSArmory;

/// <summary>
/// A burst of paint where a ball bursts - the evidence a shot left.
/// </summary>
internal static class PaintBurst
{
    private const string BurstId = "KSArmoryPaintBurst";

    /// <summary>
    /// The charge the particles were sized for - an eleven-gram shot. A heavier charge opens a wider splash, growing
    /// as the cube root of the mass; speed is scaled along with it.
    /// </summary>
    private const double ReferenceChargeKg = 0.011;

    private static bool _warned;

    /// <summary>
    /// Throws a burst of paint where a ball burst.
    /// </summary>
    /// <param name="burstEcl">The burst in the ECL frame.</param>
    /// <param name="chargeKg">The charge, which scales the cloud to the size of the shot.</param>
    /// <param name="hue">The cycle position, which gives the cloud its colour.</param>
    /// <param name="near">The vehicle the burst is measured from, or null.</param>
    /// <param name="known">The body the burst was found against, as far as it was understood.</param>
    /// <remarks>
    /// Thrown at once through the emitter pool; when no emitter is free nothing is shown and a warning is raised
    /// once.
    /// </remarks>
    public static void Throw(double3 burstEcl, double chargeKg, float hue, Vehicle near, Celestial known)
    {
        if (!Detonation.ParticlesEnabled) return;

        // Any failure is turned into the single warning rather than thrown on to the detonation.
        try
        {
            var body = Detonation.BodyFor(near, known);
            if (body == null) return;
            // The offset from the body centre is turned into the body's rotating frame, so the
            // splash stays fixed to the surface it struck.
            var burst = (burstEcl - body.GetPositionEcl()).Transform(body.GetCce2Ccf());
            // A non-finite position is dropped here rather than handed to the emitter.
            if (!Vec.IsFinite(burst)) return;

            // Charges below the reference are raised to it, so the scale never drops under 1; an
            // 88 g charge gives cbrt(8) = 2, doubling radius, size and speed. The clamp caps it at
            // 300.
            var scale = (float)Math.Clamp(Math.Cbrt(Math.Max(chargeKg, ReferenceChargeKg) / ReferenceChargeKg), 1, 300);
            var (red, green, blue) = Paintball.Colour(hue);
            // A return of zero means no emitter took the burst, and only then is the warning
            // raised.
            if (EmitterPool.Fire(BurstId, body, EmitterPool.At(body, burst, double3.Zero),
                emitter =>
                {
                    emitter.EmitterSpawnInfo.Radius *= scale;
                    emitter.ParticleInfo.Size *= scale;
                    emitter.ParticleInfo.Velocity *= scale;
                    emitter.ParticleInfo.Color = new float4(red, green, blue, 1);
                }) == 0)
                Warn($"no free emitters for '{BurstId}'; a paint burst will not be seen");
        }
        catch (Exception problem)
        {
            Warn($"a paint burst could not be thrown: {problem.Message}");
        }
    }

    /// <summary>
    /// Warns once - a burst is thrown on every detonation.
    /// </summary>
    private static void Warn(string message)
    {
        // One flag covers both messages, so after the first warning of either kind every later one
        // is silent.
        if (_warned) return;
        _warned = true;
        Log.Warn(message);
    }
}
