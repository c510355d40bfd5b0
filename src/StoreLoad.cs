using System;

namespace KSArmory;

/// <summary>
/// What it weighs to fly with the ammunition part way gone, and the force in the hull for that weight.
/// Its check is <see cref="StoreLoadTests"/>, with no game.
/// </summary>
public static class StoreLoad
{
    /// <summary>
    /// The mass shed by this many rounds put out of <paramref name="full"/> left to fly, or zero where
    /// the part never weighed what the count adds to. Founded on <see cref="StoreSpec.RoundMassKg"/>.
    /// </summary>
    public static double ShedKg(double perRoundKg, int full, int remaining)
    {
        // A non-positive or NaN round mass, or an empty store, sheds nothing.
        if(!(perRoundKg > 0.0) || full <= 0)
            return 0.0;

        // The clamp bounds the fired count to 0..full. For example, 0.5 kg, full 10, remaining 4
        // gives 3 kg.
        return perRoundKg * Math.Clamp(full - remaining, 0, full);
    }

    /// <summary>
    /// How much of the accelerations to keep: what the weight after firing is of the weight before,
    /// on one force. Clamped at 1% to hold off the endless billions the game calls infinity.
    /// </summary>
    public static double Factor(double fullKg, double shedKg)
    {
        if(!(fullKg > 0.0) || !(shedKg > 0.0))
            return 1.0;

        // For example, 100 kg with 25 shed keeps 0.75. Shedding all or more floors at 0.01.
        return Math.Clamp((fullKg - shedKg) / fullKg, 0.01, 1.0);
    }
}
