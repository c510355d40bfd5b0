namespace KSArmory;

/// <summary>
/// What registering one pack did: how many entries went into the catalogue, which were refused
/// because the catalogue already held their name or part id, and the faults the pack was read with.
/// </summary>
public sealed record PackResult(int Added, IReadOnlyList<string> Refused, IReadOnlyList<string> Faults);
