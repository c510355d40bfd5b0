namespace KSArmory;

/// <summary>
/// One plate of armour: a material and a thickness. This holds the shared arithmetic that both the
/// shell's penetration test and the player's estimates read, so the two cannot drift apart.
/// </summary>
internal readonly record struct ArmourLayer(ArmourMaterial Material, double ThicknessMetres)
{
    /// <summary>Length in calibres assumed for a round whose body length is not given.</summary>
    public const double UnstatedLengthInCalibres = 4;

    /// <summary>
    /// Calibres of a bursting shell that a plate of rolled-steel-equivalent thickness must exceed to
    /// stay whole.
    /// </summary>
    public const double ShellHolesCalibres = 0.635;

    /// <summary>The thickness factor of rolled armour steel, the reference the others scale against.</summary>
    private const double RolledArmourCoefficient = 4000;

    /// <summary>Upper bound on the exponent of the residual-speed curve.</summary>
    private const double MostExponent = 8;

    /// <summary>The plate's material.</summary>
    public ArmourMaterial Material { get; init; } = Material;

    /// <summary>Thickness of the plate, in metres.</summary>
    public double ThicknessMetres { get; init; } = ThicknessMetres;

    /// <summary>
    /// True once the plate has a thickness and its material both a density and a thickness factor.
    /// </summary>
    public bool Known => Material is not null && Material.LambertCoefficient > 0f
        && Material.DensityKgPerM3 > 0f && ThicknessMetres > 0;

    /// <summary>
    /// The striking speed below which a shell with this projectile data cannot get through this plate
    /// alone, in Lambert's form at the shot's obliquity. <paramref name="damageScale"/> lowers the
    /// material's factor by its square root. Zero where the plate or the shell is unknown.
    /// </summary>
    public double BallisticLimit(double massKg, double diameterMetres, double lengthOverDiameter,
        double cosObliquity, double thicknessMetres, double damageScale = 1)
    {
        // A non-positive mass, diameter or thickness would divide by zero below, so any of them
        // gives a limit of zero, meaning no limit to beat.
        if (!Known || massKg <= 0 || diameterMetres <= 0 || thicknessMetres <= 0)
        {
            return 0;
        }

        double calibreCm = diameterMetres * 100;
        double massG = massKg * 1000;
        // The plate's thickness in calibres, stretched by obliquity. For example, 50 mm against
        // 100 mm at 60° gives 0.5 × 2^0.75 ≈ 0.84, and Shape(0.84) ≈ 0.27.
        double z = Obliquity(thicknessMetres, diameterMetres, cosObliquity);
        // A non-positive damageScale leaves the factor whole instead of dividing by zero, and a
        // scale of 4 halves the limit. Length ratios under 0.1 count as 0.1.
        return Material.LambertCoefficient / (damageScale > 0 ? Math.Sqrt(damageScale) : 1)
            * Math.Pow(Math.Max(lengthOverDiameter, 0.1), 0.15) * Math.Sqrt(Shape(z) * calibreCm * calibreCm * calibreCm / massG);
    }

    /// <summary>
    /// What the shell keeps of its speed against this plate on its own: Lambert's residual-velocity
    /// curve, zero where the shell does not penetrate. The exponent climbs with the plate's thickness
    /// in calibres, and the speed is scaled down by the share of mass the shell keeps against the
    /// plug it pushes out.
    /// </summary>
    public double ResidualSpeed(double speed, double massKg, double diameterMetres, double lengthOverDiameter,
        double cosObliquity, double thicknessMetres, double damageScale = 1)
    {
        double limit = BallisticLimit(massKg, diameterMetres, lengthOverDiameter, cosObliquity, thicknessMetres, damageScale);
        // At or below the limit nothing gets through. This also covers a zero limit met by a zero
        // or negative speed.
        if (speed <= limit)
        {
            return 0;
        }

        // An unknown plate slows nothing.
        if (!Known)
        {
            return speed;
        }

        double calibreCm = diameterMetres * 100;
        double massG = massKg * 1000;
        double z = Obliquity(thicknessMetres, diameterMetres, cosObliquity);
        // The plug of plate the shell bores through, thrown along with the shot.
        double plateG = Material.DensityKgPerM3 / 1000 * Math.PI * calibreCm * calibreCm * calibreCm * z / 4;
        // The shell keeps this share of its speed against a third of the plug's mass. It is always
        // below one while the plug has mass.
        double coupling = massG / (massG + plateG / 3);
        // Thin plates give an exponent near 2. A z of 3 gives 3, and from a z of 18 on it stays at
        // 8.
        double exponent = Math.Min(2 + z / 3, MostExponent);
        // This is positive here, since the speed exceeds the limit, so the root below is defined.
        double through = Math.Pow(speed, exponent) - Math.Pow(limit, exponent);
        return coupling * Math.Pow(through, 1 / exponent);
    }

    /// <summary>
    /// True if a shot at this speed and obliquity glances off the plate: the square of the obliquity's
    /// tangent must exceed the round's density times its speed squared over the material's
    /// resistance, raised by how much of its speed the round keeps at the face.
    /// </summary>
    public bool Glances(double speed, double cosObliquity, double roundKgPerM3)
    {
        if (!Known || Material.ResistancePascals <= 0 || roundKgPerM3 <= 0 || speed <= 0)
        {
            return false;
        }

        // A head-on shot has no tangent to glance by, and a cosine at or below zero is no hit on
        // the face.
        if (cosObliquity <= 0 || cosObliquity >= 1)
        {
            return false;
        }

        // This is always less than the speed, because a Known plate has a positive density, so the
        // divisor below is never zero.
        double retained = speed / (1 + Math.Sqrt(Material.DensityKgPerM3 / roundKgPerM3));
        double persistence = roundKgPerM3 * speed * speed / Material.ResistancePascals
            * (speed + retained) / (speed - retained);
        // This is tan² taken from the cosine: 60° gives 1/0.25 − 1 = 3.
        double tanSquared = 1 / (cosObliquity * cosObliquity) - 1;
        return tanSquared > persistence;
    }

    /// <summary>
    /// How deep this plate would be dented by a shell of this projectile data hitting it at
    /// <paramref name="speed"/> and this obliquity: the thickness at which that shell's
    /// <see cref="BallisticLimit"/> matches the speed, found by bisection rather than solved for, so the
    /// form may keep its exponents. Zero where the plate is unknown or the speed is not positive.
    /// </summary>
    public double DentMetres(double speed, double massKg, double diameterMetres, double lengthOverDiameter,
        double cosObliquity, double damageScale = 1)
    {
        if (!Known || speed <= 0)
        {
            return 0;
        }

        // Bisection relies on the limit growing with thickness. A shell that would pierce the
        // plate drives low up to its full thickness, never past it.
        double low = 0, high = ThicknessMetres;
        // Fifty halvings narrow the bracket to the thickness over 2^50.
        for (int step = 0; step < 50; step++)
        {
            double middle = (low + high) / 2;
            if (BallisticLimit(massKg, diameterMetres, lengthOverDiameter, cosObliquity, middle, damageScale) < speed)
            {
                low = middle;
            }
            else
            {
                high = middle;
            }
        }

        // The low end keeps the answer at a thickness the shell does beat.
        return low;
    }

    /// <summary>
    /// True if a bursting shell with this calibre holes the plate: the plate's rolled-steel-equivalent
    /// thickness is no more than <see cref="ShellHolesCalibres"/> of the calibre. An unknown plate is
    /// always holed.
    /// </summary>
    public bool HoledByShellBurst(double calibreMetres) =>
        !Known || ThicknessMetres * Material.LambertCoefficient / RolledArmourCoefficient <= ShellHolesCalibres * calibreMetres;

    /// <summary>
    /// The round's body length in calibres, or <see cref="UnstatedLengthInCalibres"/> where the round
    /// has no body, no calibre or no body length.
    /// </summary>
    public static double LengthOverDiameter(MunitionProfile munition)
    {
        // For example, 152 mm with a body 0.608 m long gives 0.608 / 0.152 = 4.
        double calibreMetres = munition.CalibreMm / 1000;
        // BodyLength is read only when a body marker or model is set. Otherwise the default
        // applies, whatever its value.
        if (!string.IsNullOrEmpty(munition.BodyMarker) || !string.IsNullOrEmpty(munition.BodyModel))
        {
            return calibreMetres > 0 && munition.BodyLength > 0 ? munition.BodyLength / calibreMetres : UnstatedLengthInCalibres;
        }

        return UnstatedLengthInCalibres;
    }

    /// <summary>
    /// A round's density: its mass over the volume of a cylinder of its diameter and length. Zero
    /// where that volume is not positive.
    /// </summary>
    public static double RoundDensity(double massKg, double diameterMetres, double lengthOverDiameter)
    {
        // The 0.1 floor matches the one in BallisticLimit. A zero diameter gives a density of
        // zero.
        double volume = Math.PI / 4 * diameterMetres * diameterMetres * Math.Max(lengthOverDiameter, 0.1) * diameterMetres;
        return volume > 0 ? massKg / volume : 0;
    }

    private static double Obliquity(double thicknessMetres, double diameterMetres, double cosObliquity)
    {
        // Clamping stops 1/cos blowing up at grazing angles, so the factor tops out at 20^0.75 ≈
        // 9.5, near 87°.
        double cos = Math.Clamp(cosObliquity, 0.05, 1);
        return thicknessMetres / diameterMetres * Math.Pow(1 / cos, 0.75);
    }

    /// <summary>The shape factor of Lambert's penetration equation.</summary>
    private static double Shape(double z) => z + Math.Exp(-z) - 1;
}
