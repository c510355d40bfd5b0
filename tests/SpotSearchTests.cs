/*
 * Tests choosing a laser spot to home on. A spot must carry the code, come from another
 * designator, lie within range and pass the visibility check. The nearest such spot wins, moved
 * along by its velocity times the lead.
 */
namespace KSArmory.Tests;

public sealed class SpotSearchTests
{
    private static readonly object Own = new(), Other = new();

    [Fact]
    public void TheNearestVisibleSpotOfTheCodeFromAnotherDesignatorIsChosen()
    {
        LaserSpot[] spots =
        [
            new(1688, Own, new double3(10, 0, 0), double3.Zero),
            new(1111, Other, new double3(20, 0, 0), double3.Zero),
            new(1688, Other, new double3(300, 0, 0), double3.Zero),
            new(1688, Other, new double3(100, 0, 0), new double3(0, 10, 0)),
            new(1688, Other, new double3(50, 0, 0), double3.Zero),
        ];

        // The own spot and the 1111 spot drop out, and 50 fails visibility. Of 100 and 300 the
        // nearer wins, moved by (0, 10, 0)·2 to (100, 20, 0). With a range of 40, nothing
        // qualifies and the result is zero.
        Assert.True(SpotSearch.TryChoose(spots, 1688, Own, double3.Zero, 1000, 2, at => at.X != 50, out var chosen));
        Assert.Equal(new double3(100, 20, 0), chosen);

        Assert.False(SpotSearch.TryChoose(spots, 1688, Own, double3.Zero, 40, 0, _ => true, out chosen));
        Assert.Equal(double3.Zero, chosen);
    }

    [Fact]
    public void OfTwoSpotsAtOneRangeTheFirstIsKept()
    {
        LaserSpot[] spots = [new(1688, Other, new double3(0, 30, 0), double3.Zero), new(1688, Other, new double3(30, 0, 0), double3.Zero)];
        // Both spots are 30 away, so the earlier one is kept. With a NaN lead the spot is not
        // moved.
        Assert.True(SpotSearch.TryChoose(spots, 1688, null, double3.Zero, 1000, double.NaN, _ => true, out var chosen));
        Assert.Equal(new double3(0, 30, 0), chosen);
    }
}
