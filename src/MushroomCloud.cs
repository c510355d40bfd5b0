namespace KSArmory;

/// <summary>
/// The size of a nuclear burst's fireball and cloud from its yield, so the radiation model can place
/// its sources without a simulation of the cloud itself.
/// </summary>
/// <remarks>
/// Yield scaling after S. Glasstone and P. J. Dolan, <i>The Effects of Nuclear Weapons</i>, 3rd ed.
/// (1977), ch. II: the fireball's greatest radius grows as W^0.4, about 66 m at 1 kt (some 3 km at
/// 15 Mt); the stabilised cloud's top and cap are taken as power laws through the heights and widths
/// charted there, a top of about 15 km and a cap radius of about 8 km at 100 kt.
/// </remarks>
internal static class MushroomCloud
{
    /// <summary>Kilograms of TNT in one kiloton.</summary>
    private const double KilogramsPerKiloton = 1e6;

    /// <summary>A charge in kilograms of TNT, in kilotons.</summary>
    public static double KilotonsFor(double chargeKg) => chargeKg / KilogramsPerKiloton;

    /// <summary>The fireball's greatest radius, in metres; zero for no yield.</summary>
    public static double FireballRadius(double kt) => kt > 0.0 ? 66.0 * Math.Pow(kt, 0.4) : 0.0;

    /// <summary>The height of the stabilised cloud's top above the burst, in metres; zero for no
    /// yield.</summary>
    public static double CloudTop(double kt) => kt > 0.0 ? 6100.0 * Math.Pow(kt, 0.2) : 0.0;

    /// <summary>The stabilised cap's radius, in metres; zero for no yield.</summary>
    public static double CapRadius(double kt) => kt > 0.0 ? 1800.0 * Math.Cbrt(kt) : 0.0;
}
