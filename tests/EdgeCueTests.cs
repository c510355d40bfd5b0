/*
 * Tests where an off-screen arrow sits: along the direction from the screen centre, stopped at the
 * first side of a margin inset from the edges.
 */
namespace KSArmory.Tests;

public sealed class EdgeCueTests
{
    [Fact]
    public void TheArrowStopsAtTheFirstSideOfTheSafeMargin()
    {
        // On a 1920×1080 screen with a 40 margin, the half-extents are 920 and 500. The diagonal
        // (1, 1) meets the vertical limit first, at (500, -500), with screen y flipped.
        Assert.True(EdgeCue.TryOffset(1, 1, 1920, 1080, 40, out var dx, out var dy));
        Assert.Equal(500, dx, 9);
        Assert.Equal(-500, dy, 9);

        Assert.True(EdgeCue.TryOffset(-3, 0, 1920, 1080, 40, out dx, out dy));
        Assert.Equal((-920.0, 0.0), (dx, dy));
    }

    [Fact]
    public void APointWithNoDirectionGetsNoArrow()
    {
        // A zero or NaN direction has no side to point at.
        Assert.False(EdgeCue.TryOffset(0, 0, 1920, 1080, 40, out _, out _));
        Assert.False(EdgeCue.TryOffset(double.NaN, 1, 1920, 1080, 40, out _, out _));
    }
}
