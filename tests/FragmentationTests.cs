namespace KSArmory.Tests;

public sealed class FragmentationTests
{
    [Fact]
    public void TheFuzeLeadMovesTheBurstBackByTheMissAndNotAtAllForAConeAlongTheAxis()
    {
        var closing = new double3(1000, 0, 0);
        var sideways = new FragmentSpray(100, 0.01, 1000, 90, 10);
        Assert.Equal(-10, Fragmentation.FuzeLead(sideways, closing, Vec.Zero, 10).X, 9);

        // Thrown straight back, slower than the closing speed: no fragment goes sideways.
        var backwards = sideways with { PolarDeg = 180, SpeedMetresPerSecond = 500 };
        Assert.Equal(Vec.Zero, Fragmentation.FuzeLead(backwards, closing, Vec.Zero, 10));
    }
}
