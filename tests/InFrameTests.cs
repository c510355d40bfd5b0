/*
 * Tests moving a position between frames: (1, 2, 3) plus (10, 0, -10)·0.5 gives (6, 2, -2), and
 * AtSample undoes it.
 */
namespace KSArmory.Tests;

public sealed class InFrameTests
{
    [Fact]
    public void APositionMovesBetweenFramesByTheVelocityOverTheTime()
    {
        var atBurst = InFrame.AtBurst(new double3(1, 2, 3), new double3(10, 0, -10), 0.5);
        Assert.Equal(new double3(6, 2, -2), atBurst);
        Assert.Equal(new double3(1, 2, 3), InFrame.AtSample(atBurst, new double3(10, 0, -10), 0.5));
    }
}
