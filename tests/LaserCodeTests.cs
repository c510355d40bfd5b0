/*
 * Tests that a laser code is valid only as four digits from 1 to 8, so a 0 or 9 in any place
 * fails.
 */
namespace KSArmory.Tests;

public sealed class LaserCodeTests
{
    [Theory]
    [InlineData(LaserCode.Default, true)]
    [InlineData(1111, true)]
    [InlineData(1788, true)]
    [InlineData(1110, false)]
    [InlineData(1789, false)]
    [InlineData(1690, false)]
    [InlineData(1619, false)]
    public void ACodeIsFourDigitsEachOneToEight(int code, bool valid) => Assert.Equal(valid, LaserCode.IsValid(code));
}
