/*
 * Tests infrared detection. Irradiance falls with range squared and with air loss. A geometric
 * check finds whether the body lies behind the target along the line of sight. The detection test
 * raises the sensor threshold by a look-down penalty only against that ground.
 */
namespace KSArmory.Tests;

public sealed class InfraredSearchTests
{
    [Fact]
    public void IrradianceFallsWithTheSquareOfRangeAndTheAirBetween()
    {
        // Zero for the last two arguments means no loss, and the pair given here removes a factor
        // of exp(-0.2). Zero range or a negative intensity gives 0.
        Assert.Equal(0.2, InfraredSearch.Irradiance(2, 100, 0, 0), 12);
        Assert.Equal(0.2 * Math.Exp(-0.2), InfraredSearch.Irradiance(2, 100, Math.Pow(5, 0.25), Math.Pow(5, 0.25)), 12);
        Assert.Equal(0.0, InfraredSearch.Irradiance(2, 0, 0, 0));
        Assert.Equal(0.0, InfraredSearch.Irradiance(-2, 100, 0, 0));
    }

    [Fact]
    public void ATargetIsSeenAgainstTheGroundOnlyWhenTheLineOnMeetsTheBody()
    {
        var centre = double3.Zero;
        var eye = new double3(0, 0, 2000);
        // The eye is at 2000 over a body of radius 1000. A target below it has the body behind it,
        // and so does a target inside the body. A target above the eye, one off past the limb, or
        // one at the eye itself does not.
        Assert.True(InfraredSearch.SeenAgainstGround(eye, new double3(100, 0, 1500), centre, 1000));
        Assert.False(InfraredSearch.SeenAgainstGround(eye, new double3(0, 0, 3000), centre, 1000));
        Assert.False(InfraredSearch.SeenAgainstGround(eye, new double3(3000, 0, 1500), centre, 1000));
        Assert.True(InfraredSearch.SeenAgainstGround(eye, new double3(0, 0, 500), centre, 1000));
        Assert.False(InfraredSearch.SeenAgainstGround(eye, eye, centre, 1000));
    }

    [Fact]
    public void TheLookDownPenaltyRaisesTheThresholdAgainstTheGroundOnly()
    {
        var sensor = new SensorProfile { Name = "IR", DisplayName = "IR", IrThresholdWPerM2 = 0.15f, LookDownPenalty = 2 };
        // Intensity 2 at 100 gives 0.2, which clears 0.15 in open sky but not once a penalty of 2
        // raises the threshold against ground.
        Assert.True(InfraredSearch.Sees(sensor, 2, 100, 0, 0, againstGround: false));
        Assert.False(InfraredSearch.Sees(sensor, 2, 100, 0, 0, againstGround: true));
        // Along a line, the ground behind the target is found from the same positions.
        Assert.False(InfraredSearch.Sees(sensor, 2, new double3(0, 0, 1600), new double3(0, 0, 1500), 0, 0, double3.Zero, 1000));
        Assert.True(InfraredSearch.Sees(sensor, 2, new double3(0, 0, 1400), new double3(0, 0, 1500), 0, 0, double3.Zero, 1000));

        var lenient = new SensorProfile { Name = "IR", DisplayName = "IR", IrThresholdWPerM2 = 0.15f, LookDownPenalty = 0.5f };
        // A penalty below 1 does not lower the threshold: 0.1 still fails against 0.15.
        Assert.False(InfraredSearch.Sees(lenient, 1, 100, 0, 0, againstGround: true));
    }
}
