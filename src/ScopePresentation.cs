namespace KSArmory;

/// <summary>
/// Search is zero, so a sensor that names no presentation shows what it searches.
/// </summary>
public enum ScopePresentation
{
    Search,
    Emitters
}
