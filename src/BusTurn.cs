namespace KSArmory;

using Brutal.Numerics;

/// <summary>
/// Tracks one turn of the turret's nose toward a target direction, resolved from Brutal.Numerics alone and owning no game state.
///
/// <para>
/// The turn is fed once per fixed step with the nose direction as the instrument reports it. It ends when the nose has lain
/// within <see cref="OnLineDegrees"/> of the target for a full <see cref="SteadySeconds"/> of sim time, or when the step cap
/// spends, whichever comes first. Every figure is reset with each <see cref="Begin"/>.
/// </para>
/// </summary>
internal sealed class BusTurn
{
    /// <summary>The "pretty much on target" bar, in degrees; the accumulator resets on any step above it. A spawn-time constant: authored code, not a live parameter.</summary>
    public const double OnLineDegrees = 2.0;

    /// <summary>How long the nose must lie within <see cref="OnLineDegrees"/> before the turn ends - sim seconds, not wall seconds.</summary>
    public const double SteadySeconds = 2.0;

    /// <summary>The turn's own stages - <see cref="Turning"/> while the driver holds, <see cref="Settled"/> and <see cref="Capped"/> the two ways it comes off.</summary>
    internal enum Stage
    {
        Idle,
        Turning,
        Settled,
        Capped,
    }

    private double3 _targetCci;
    private double3 _lastNoseCci;

    // ElapsedSeconds at the reading _lastNoseCci came from.
    private double _lastNoseSeconds;

    // The step cap, in sim seconds.
    private double _cap;

    // How long the nose has lain on-line; resets on any pass above the bar.
    private double _onLineFor;

    /// <summary>The turn's present stage; <see cref="Stage.Turning"/> while the driver holds, then the way it came off.</summary>
    public Stage Now { get; private set; } = Stage.Idle;

    /// <summary>True while the driver should keep slewing - the one condition the driver acts on.</summary>
    public bool Holds => Now == Stage.Turning;

    /// <summary>Sim seconds the driver has slewed for, summed the same way the cap counts.</summary>
    public double ElapsedSeconds { get; private set; }

    /// <summary>
    /// Off-target error at the latest valid nose reading, in degrees; NaN until the first valid reading.
    /// </summary>
    public double OffDegrees { get; private set; } = double.NaN;

    /// <summary>
    /// The slew rate, in degrees per sim second, measured from the nose's motion relative to the previous valid reading;
    /// NaN until two valid readings have been seen.
    /// </summary>
    public double RateDegPerSecond { get; private set; } = double.NaN;

    /// <summary>
    /// The first off-target error the turn saw, in degrees; NaN until the first valid reading.
    /// </summary>
    public double StartDegrees { get; private set; } = double.NaN;

    /// <summary>
    /// Sim seconds elapsed when the nose first lay within <see cref="OnLineDegrees"/>; NaN if it never did.
    /// </summary>
    public double FirstOnLineSeconds { get; private set; } = double.NaN;

    /// <summary>
    /// The last valid nose direction when the turn was capped; zero while <see cref="Stage.Turning"/> or once
    /// <see cref="Stage.Settled"/>.
    /// </summary>
    public double3 ReachedCci { get; private set; } = Vec.Zero;

    /// <summary>
    /// Begins the turn toward the given direction and resets every figure; a zero target leaves the turn at
    /// <see cref="Stage.Idle"/>. The step cap is fixed here for the whole turn.
    /// </summary>
    public void Begin(double3 targetCci, double capSeconds)
    {
        // The target is kept as a unit vector so Degrees can take the arc-cosine of a plain dot
        // product.
        _targetCci = Vec.Unit(targetCci);
        _cap = capSeconds;
        _onLineFor = 0;
        _lastNoseCci = Vec.Zero;
        ElapsedSeconds = 0.0;
        OffDegrees = double.NaN;
        RateDegPerSecond = double.NaN;
        StartDegrees = double.NaN;
        FirstOnLineSeconds = double.NaN;
        ReachedCci = Vec.Zero;
        // A target that normalises to zero leaves the turn Idle, so Update refuses every step
        // until the next Begin.
        Now = _targetCci.Equals(Vec.Zero) ? Stage.Idle : Stage.Turning;
    }

    /// <summary>Leaves the turn at <see cref="Stage.Idle"/>, with every figure intact.</summary>
    public void Reset() => Now = Stage.Idle;

    /// <summary>
    /// Advances the turn by one driven step, once <see cref="Stage.Turning"/>; returns <see cref="Stage.Turning"/> while the
    /// driver holds, else the stage just decided. A non-positive step changes nothing. A zero <paramref name="noseCci"/> is no
    /// reading: the step still counts toward the cap, but not toward the on-line dwell.
    /// </summary>
    public Stage Update(double stepSeconds, double3 noseCci)
    {
        // The negated test also turns away a NaN step, since NaN > 0 is false; a stopped or idle
        // turn returns its stage untouched.
        if (Now != Stage.Turning || !(stepSeconds > 0.0))
        {
            return Now;
        }

        // Elapsed time grows on every driven step, read or not, so a run of zero readings still
        // spends the cap.
        ElapsedSeconds += stepSeconds;

        // Normalise the reported nose; a zero vector means no reading.
        var nose = Vec.Unit(noseCci);

        // Only a real reading counts against the bar, and only a real reading lets the step count toward SteadySeconds - a Zero nose is no reading the turn can judge.
        if (!nose.Equals(Vec.Zero))
        {
            OffDegrees = Degrees(nose, _targetCci);
            if (double.IsNaN(StartDegrees))
            {
                StartDegrees = OffDegrees;
            }

            // The rate needs a previous valid reading; the first one leaves it NaN, and a step
            // with no reading keeps the older nose as the reference.
            if (!_lastNoseCci.Equals(Vec.Zero))
            {
                // Example: a 0.5 degree swing over a 0.02 s step reads as 25 degrees per second.
                RateDegPerSecond = Degrees(nose, _lastNoseCci) / (ElapsedSeconds - _lastNoseSeconds);
            }

            _lastNoseCci = nose;
            _lastNoseSeconds = ElapsedSeconds;

            // The bar is inclusive: exactly 2.0 degrees off still counts as on-line.
            if (OffDegrees <= OnLineDegrees)
            {
                if (double.IsNaN(FirstOnLineSeconds))
                {
                    FirstOnLineSeconds = ElapsedSeconds;
                }

                // Dwell counts only consecutive on-line steps; with 0.02 s steps, 100 of them in a
                // row reach the 2.0 s needed.
                _onLineFor += stepSeconds;
            }
            else
            {
                // One reading above the bar restarts the dwell from zero, so a nose swinging
                // through the target never settles.
                _onLineFor = 0.0;
            }

            // Settling is checked before the cap, so a step that meets both ends as Settled and
            // leaves ReachedCci at zero.
            if (_onLineFor >= SteadySeconds)
            {
                Now = Stage.Settled;
                return Now;
            }
        }

        // Past the cap but never settled: the turn comes off capped, keeping the last nose direction reached.
        if (ElapsedSeconds >= _cap)
        {
            // This is Zero if no valid reading ever came in before the cap.
            ReachedCci = _lastNoseCci;
            Now = Stage.Capped;
        }

        return Now;
    }

    /// <summary>The angle between two unit vectors, in degrees, with the arc-cosine input clamped to [-1, 1].</summary>
    private static double Degrees(double3 a, double3 b) => double.RadiansToDegrees(System.Math.Acos(System.Math.Clamp(Vec.Dot(a, b), -1.0, 1.0)));
}
