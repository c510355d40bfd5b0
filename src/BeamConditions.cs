using System.Numerics;
using KSA;

namespace KSArmory;

/// <summary>
/// The conditions a laser beam is evaluated against in one frame.
/// </summary>
readonly record struct BeamConditions
{
    /// <summary>
    /// Whether the target node's remote body is resolved this frame.
    /// </summary>
    public required bool HeadResolved { get; init; }

    /// <summary>Seconds of energy left in the storage.</summary>
    public required double SecondsLeft { get; init; }

    /// <summary>
    /// Whether a celestial body screens the path.
    /// </summary>
    public required bool Masked { get; init; }

    /// <summary>
    /// Whether the firer is aimed at the target.
    /// </summary>
    public required bool OnTarget { get; init; }

    /// <summary>Whether a cloud lies in the beam's way this frame.</summary>
    public required bool CloudInTheWay { get; init; }

    /// <summary>
    /// How far the beam reaches, in metres.
    /// </summary>
    public required double ReachMetres { get; init; }
}
