using System;
using System.Linq;

namespace KSArmory;

/// <summary>
/// Physical traits of a body that the stock data does not carry: its magnetic field, airglow, condensation,
/// heat capacity ratio of its air, whether it has a surface, its X-ray opacity and which cloud layers are thin.
/// </summary>
internal sealed record BodyTraits(
    double FieldTesla = 0d,
    double FieldTiltDeg = 0d,
    double FieldAzimuthDeg = 0d,
    Airglow Airglow = Airglow.Neutral,
    bool? Condensation = null,
    double Gamma = 1.4,
    bool HasSurface = true,
    double XRayOpacity = 1d,
    string ThinCloud = "")
{
    /// <summary>True when the body has a magnetic field at all.</summary>
    public bool HasField => FieldTesla > 0d;

    /// <summary>True when the given cloud layer is listed, comma separated, as thin.</summary>
    public bool IsThinCloud(string layerId) =>
        !string.IsNullOrEmpty(layerId) &&
        ThinCloud.Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries).Contains(layerId, StringComparer.Ordinal);

    /// <summary>
    /// Matches the parameter defaults, so a body with no listed traits is weak-fieldless, neutral,
    /// surfaced, fully X-ray opaque and has no thin cloud layers; keep both in step when a default
    /// changes.
    /// </summary>
    public static readonly BodyTraits Default = new(0d, 0d, 0d, Airglow.Neutral, null, 1.4, true, 1d, "");
}
