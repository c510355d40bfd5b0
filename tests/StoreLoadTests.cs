/*
 * Tests the mass shed as rounds are fired and the mass factor that remains.
 */
namespace KSArmory.Tests;

public sealed class StoreLoadTests
{
    [Fact]
    public void TheRoundsFiredAreShed()
    {
        // At 0.5 kg a round with 10 loaded, 4 left sheds 6 rounds, which is 3 kg. A count above 10
        // sheds nothing, a negative count sheds all 5 kg, and a NaN mass sheds 0.
        Assert.Equal(3.0, StoreLoad.ShedKg(0.5, 10, 4));
        Assert.Equal(0.0, StoreLoad.ShedKg(0.5, 10, 12));
        Assert.Equal(5.0, StoreLoad.ShedKg(0.5, 10, -3));
        Assert.Equal(0.0, StoreLoad.ShedKg(double.NaN, 10, 4));
    }

    [Fact]
    public void TheFactorIsTheWeightLeftFlooredAtOnePercent()
    {
        // The factor is the weight left over the total, 75/100. It is floored at 0.01, and a zero
        // total gives 1.
        Assert.Equal(0.75, StoreLoad.Factor(100, 25));
        Assert.Equal(0.01, StoreLoad.Factor(100, 200));
        Assert.Equal(1.0, StoreLoad.Factor(0, 25));
    }
}
