using Brutal.Numerics;

namespace KSArmory
{
    /// <summary>
    /// Reference-frame bookkeeping for a burst that is free-flying at a known velocity, in
    /// ECLIPJ2000.  A position moves between the frame it was sampled at and the frame the burst's
    /// clock refers to by the velocity times the elapsed time.
    /// </summary>
    public static class InFrame
    {
        /// <summary>A position sampled this frame, reported at the frame the burst's clock refers
        /// to: <paramref name="velocityEcl"/> times <paramref name="sinceSample"/>, added to
        /// it.</summary>
        public static double3 AtBurst(double3 atSample, double3 velocityEcl, double sinceSample) =>
            atSample + velocityEcl * sinceSample;

        /// <summary>A position defined at the burst's frame, reported at the sample's frame:
        /// <paramref name="velocityEcl"/> times <paramref name="sinceSample"/>, taken off
        /// it.</summary>
        public static double3 AtSample(double3 atBurst, double3 velocityEcl, double sinceSample) =>
            atBurst - velocityEcl * sinceSample;
    }
}
