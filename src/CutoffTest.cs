/*
 * Five-value internal enum whose zero, and therefore default, value is None.
 */
namespace KSArmory;

internal enum CutoffTest
{
    None,
    Threshold,
    PulseQuantum,
    Countdown,
    Backstop
}
