using System;
using System.Collections.Generic;
using System.Linq;
using Brutal.Numerics;
using KSA;

namespace KSArmory;

/// <summary>
/// Decoy model: the signature a countermeasure presents over its life. It rises over
/// <see cref="RiseSeconds"/> to <see cref="PeakSignature"/> and burns out by <see cref="LifeSeconds"/>.
/// </summary>
public sealed class DecoyProfile
{
    /// <summary>Part-catalogue Id, for example <c>ksa_cm_flare</c> or <c>ksa_cm_chaff</c>.</summary>
    public required string Name { get; init; }

    public required string DisplayName { get; init; }

    public required DecoyKind Kind { get; init; }

    /// <summary>Band the decoy works against: infrared for flares, radar for everything else.</summary>
    public SeekerBand Fools => Kind == DecoyKind.Flare ? SeekerBand.Infrared : SeekerBand.Radar;

    /// <summary>
    /// Peak apparent signature, dimensionless, in the same units a target's signature is in.
    /// </summary>
    public float PeakSignature;

    /// <summary>Seconds to reach peak. Zero is a flat-out step.</summary>
    public float RiseSeconds;

    /// <summary>Seconds until the decoy is gone.</summary>
    public float LifeSeconds = 4f;

    public float MassKg;

    public float DragPerMetre;

    /// <summary>Signature at age, in seconds since release. Zero before release and once spent.</summary>
    public double SignatureAt(double age)
    {
        // A negative or NaN age fails this test, so it yields zero, as does any age at or past the
        // end of life.
        if (!(age >= 0d) || age >= LifeSeconds) return 0d;
        // Linear rise. With a zero RiseSeconds this branch never runs. Example: peak 10, rise 1 s,
        // age 0.5 s gives 5.
        if (age < RiseSeconds) return PeakSignature * (age / RiseSeconds);

        var fall = LifeSeconds - RiseSeconds;
        // Linear fade from peak to zero at LifeSeconds. Example: peak 10, rise 1 s, life 4 s, age
        // 2.5 s gives 10 × (1 − 1.5/3) = 5.
        return fall > 0d ? PeakSignature * (1d - (age - RiseSeconds) / fall) : 0d;
    }
}

/// <summary>
/// A dispenser part: a magazine and how it releases it.
/// </summary>
public sealed class DispenserProfile
{
    /// <summary>Part-catalogue Id of the dispenser, for example <c>ksa_cm_dispenser_flare</c>.</summary>
    public required string PartId { get; init; }

    public required string DisplayName { get; init; }
    public required DecoyKind Kind { get; init; }

    /// <summary>Id of the <see cref="DecoyProfile"/> in each round. One magazine, one kind.</summary>
    public required string Decoy { get; init; }

    /// <summary>Rounds loaded at spawn.</summary>
    public int Count = 30;

    /// <summary>Rounds ejected per press.</summary>
    public int SalvoSize = 2;

    /// <summary>Seconds between successive rounds in a salvo.</summary>
    public float SalvoIntervalSeconds = 0.25f;

    /// <summary>Craft-relative ejection direction.</summary>
    public double3 EjectDirection = new(1d, 0d, 0d);

    /// <summary>Ejection speed relative to the craft, m/s.</summary>
    public float EjectSpeed = 30f;
}

/// <summary>
/// A loaded dispenser. Pure model: it tracks the magazine and the salvo clock and reports how many
/// rounds are released each step.
/// </summary>
public sealed class Dispenser
{
    private int _queued;
    private double _untilNext;

    public Dispenser(DispenserProfile profile)
    {
        Profile = profile;
        Remaining = profile.Count;
    }

    public DispenserProfile Profile { get; }

    public DecoyKind Kind => Profile.Kind;

    /// <summary>Rounds left in the magazine.</summary>
    public int Remaining { get; private set; }

    /// <summary>Rounds committed to the current salvo but not yet released.</summary>
    public int Queued => _queued;

    public bool Busy => _queued > 0;

    /// <summary>
    /// Commit a salvo. Returns the number actually committed, which is less than
    /// <paramref name="count"/> when the magazine runs short.
    /// </summary>
    public int Queue(int count)
    {
        // Only rounds not already committed can be taken, so repeated presses add to one salvo
        // without overdrawing the magazine. A negative count commits nothing.
        var take = Math.Clamp(Remaining - _queued, 0, Math.Max(0, count));
        _queued += take;
        return take;
    }

    /// <summary>
    /// Advance release timers by <paramref name="dt"/> seconds and return the number of rounds released
    /// this step. The first round of a salvo goes out immediately; the rest follow at the configured
    /// interval.
    /// </summary>
    public int Update(double dt)
    {
        if (!Busy)
        {
            // Clearing the clock when idle makes the first round of the next salvo go out on the
            // next update.
            _untilNext = 0d;
            return 0;
        }

        // A bad step leaves the salvo and timer as they are.
        if (!double.IsFinite(dt) || dt < 0d) return 0;

        var released = 0;
        _untilNext -= dt;
        // A long step can release several rounds. The leftover deficit carries over to keep the
        // cadence. Example: interval 0.25 s and a 0.6 s step on a fresh salvo release three
        // rounds, leaving 0.15 s.
        while (_untilNext <= 0d && Busy)
        {
            _queued--;
            Remaining--;
            released++;
            // The 0.01 s floor stops a zero or negative interval from emptying the salvo in one
            // step.
            _untilNext += Math.Max(0.01, Profile.SalvoIntervalSeconds);
        }

        return released;
    }
}

/// <summary>
/// Dispenser orders: the release action and the magazine readout across a craft's dispensers.
/// </summary>
public static class DispenseOrder
{
    /// <summary>
    /// Commit a salvo on every dispenser of <paramref name="kind"/>, at least one round per dispenser.
    /// </summary>
    /// <returns>Rounds committed, so the caller can refuse to claim a release when the magazines are dry.</returns>
    public static int Request(IReadOnlyList<Dispenser> onCraft, DecoyKind kind)
    {
        var committed = 0;
        for (var i = 0; i < onCraft.Count; i++)
        {
            var dispenser = onCraft[i];
            if (dispenser.Kind != kind) continue;
            // A salvo size of zero or less still commits one round.
            committed += dispenser.Queue(Math.Max(1, dispenser.Profile.SalvoSize));
        }

        return committed;
    }

    /// <summary>
    /// Rounds left and loaded, summed across the dispensers of one kind — "FLR 36/72".
    /// </summary>
    public static (int Remaining, int Total) Load(IReadOnlyList<Dispenser> onCraft, DecoyKind kind)
    {
        var remaining = 0;
        var total = 0;
        for (var i = 0; i < onCraft.Count; i++)
        {
            if (onCraft[i].Kind != kind) continue;

            remaining += onCraft[i].Remaining;
            // Total counts rounds loaded at spawn, not rounds in the magazine now.
            total += onCraft[i].Profile.Count;
        }

        return (remaining, total);
    }
}

/// <summary>An incoming missile: position, velocity and seeker band, if known.</summary>
public readonly record struct IncomingMissile(double3 PositionEcl, double3 VelocityEcl, SeekerBand? Band);
