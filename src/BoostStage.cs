namespace KSArmory;

/// <summary>A further motor burn after a round's main boost: how long it burns and how hard it
/// pushes, in m/s².</summary>
public readonly record struct BoostStage(float Seconds, float Accel);
