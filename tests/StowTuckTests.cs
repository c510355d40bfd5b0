/*
 * Tests the stow tuck angle, which moves at a fixed rate toward its target while parked and
 * settled, and back out otherwise. DriveFree is false while tucked and true once the tuck is back
 * out.
 */
namespace KSArmory.Tests;

public sealed class StowTuckTests
{
    [Fact]
    public void TheTuckEasesInWhileParkedAndOutOtherwiseWithoutOvershoot()
    {
        var tuck = new StowTuck();
        // At 0.5 rad/s a 0.1 s step moves 0.05, and the next step stops at 0.08 instead of passing
        // it. A NaN step changes nothing.
        tuck.Step(0.1, parkedAndSettled: true, tuckRad: 0.08, rateRadPerSec: 0.5);
        Assert.Equal(0.05, tuck.Rad, 12);
        tuck.Step(0.1, parkedAndSettled: true, tuckRad: 0.08, rateRadPerSec: 0.5);
        Assert.Equal(0.08, tuck.Rad, 12);
        Assert.False(tuck.DriveFree);

        tuck.Step(double.NaN, parkedAndSettled: false, tuckRad: 0.08, rateRadPerSec: 0.5);
        Assert.Equal(0.08, tuck.Rad, 12);
        tuck.Step(1, parkedAndSettled: false, tuckRad: 0.08, rateRadPerSec: 0.5);
        Assert.True(tuck.DriveFree);
    }
}
