namespace KSArmory.Tests;

public sealed class GoldenSectionTests
{
    [Fact]
    public void ItNarrowsOnTheMinimum()
    {
        Assert.Equal(2.0, GoldenSection.Minimise(x => (x - 2) * (x - 2), 0, 5, 100, 1e-9), 6);
        // With no passes the range is never narrowed.
        Assert.Equal(2.5, GoldenSection.Minimise(x => (x - 2) * (x - 2), 0, 5, 0, 1e-9));
    }
}
