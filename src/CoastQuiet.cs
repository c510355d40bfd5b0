namespace KSArmory
{
    // Latches IsQuiet while the craft coasts with nothing else going on and its pointing error
    // stays inside the quiet band; once latched, the wider reacquire band holds it.
    internal sealed class CoastQuiet
    {
        private bool _quiet;

        public bool IsQuiet
        {
            get { return _quiet; }
        }

        public static bool InReleaseApproach(double secondsToApproach, double marginSeconds)
        {
            // NaN or an infinite time is treated as being in the approach. With a 5 s margin, 3 s
            // gives true and 6 s gives false.
            return !double.IsFinite(secondsToApproach) || secondsToApproach <= marginSeconds;
        }

        public bool Update(in CoastQuietState now, double quietDeg, double reacquireDeg)
        {
            // Any gate failing clears the latch, so the next entry must meet the tighter quiet
            // band again.
            if (!now.Enabled || !now.Coasting || now.Burning || now.Trimming || now.SalvoAway
                || !now.CorrectionFinished || now.InReleaseApproach || !double.IsFinite(now.PointingErrorDeg))
            {
                _quiet = false;
                return false;
            }
            // This gives hysteresis only if reacquireDeg is at least quietDeg. With 0.5 and 2, an
            // error of 0.4 latches, 1.5 holds, and 2.1 releases.
            _quiet = now.PointingErrorDeg <= (_quiet ? reacquireDeg : quietDeg);
            return _quiet;
        }

        public void Reset()
        {
            _quiet = false;
        }
    }
}
