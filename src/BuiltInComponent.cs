namespace KSArmory;

/// <summary>A component a launcher part carries inside it, so the roster can list what the part
/// provides without a part of its own.</summary>
public readonly record struct BuiltInComponent(WeaponRole Role, string DisplayName);
