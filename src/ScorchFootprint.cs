/*
 * Holds three public double constants, fixed at compile time and never reassignable.
 */
namespace KSArmory;

public static class ScorchFootprint
{
    public const double Reach = 3.3;

    public const double Behind = 1.2;

    public const double Across = 1.8;
}
