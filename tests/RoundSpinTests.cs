/*
 * Tests a spinning round's roll and its burn: the rate ramps up over the spin-up after ignition,
 * then holds, and the nozzles burn only during that ramp.
 */
namespace KSArmory.Tests;

public sealed class RoundSpinTests
{
    private static readonly RoundSpin Spin = new() { RateDegPerSecond = 360, SpinUpSeconds = 2, Nozzles = [], IgnitionSeconds = 1 };

    [Fact]
    public void TheRollRampsUpThenRunsLinearly()
    {
        // Ignition is at 1 s, so before it the roll is 0. Ramping to 2π rad/s over 2 s is π
        // rad/s², so by 2 s the roll is π/2 and the ramp ends at 2π. One more second at full rate
        // gives 4π, and NaN gives 0.
        Assert.Equal(0.0, Spin.RollRadAt(0.5));
        Assert.Equal(Math.PI / 2, Spin.RollRadAt(2), 12);
        Assert.Equal(4 * Math.PI, Spin.RollRadAt(4), 12);
        Assert.Equal(0.0, Spin.RollRadAt(double.NaN));
    }

    [Fact]
    public void ItBurnsOnlyDuringTheSpinUp()
    {
        // The burn runs from ignition at 1 s until the spin-up ends at 3 s.
        Assert.False(Spin.Burning(0.5));
        Assert.True(Spin.Burning(1));
        Assert.False(Spin.Burning(3));
    }
}
