/*
 * Tests the rules that place a burst against terrain and sea: its height over the higher of the
 * two surfaces, and whether it counts as a land, water-surface or underwater burst.
 */
namespace KSArmory.Tests;

public sealed class BurstSettingsTests
{
    [Fact]
    public void HeightIsOverTheHigherOfTerrainAndSea()
    {
        // A burst at 100 over terrain at -200 and sea at -50 is 150 above the sea. With no sea it
        // is 300 above the terrain, and a burst below the terrain clamps to 0. When both surfaces
        // are NaN, the height is the burst's own value, 100.
        Assert.Equal(150, BurstSettings.HeightOver(100, -200, -50, hasSea: true));
        Assert.Equal(300, BurstSettings.HeightOver(100, -200, -50, hasSea: false));
        Assert.Equal(0, BurstSettings.HeightOver(-300, -200, -50, hasSea: false));
        Assert.Equal(100, BurstSettings.HeightOver(100, double.NaN, double.NaN, hasSea: true));
    }

    [Fact]
    public void OnlyABurstDeeperThanItsFireballUnderTheSeaIsUnderwater()
    {
        // With sea level 0 and a fireball radius of 100, a burst at -100 still counts as a surface
        // burst and only -101 is underwater. Terrain above the sea (10) or a body with no sea
        // makes it a land burst.
        Assert.Equal(BurstSetting.WaterSurface, BurstSettings.Classify(-100, -500, 0, true, 100));
        Assert.Equal(BurstSetting.Underwater, BurstSettings.Classify(-101, -500, 0, true, 100));
        Assert.Equal(BurstSetting.WaterSurface, BurstSettings.Classify(50, -500, 0, true, 100));
        Assert.Equal(BurstSetting.Land, BurstSettings.Classify(-101, 10, 0, true, 100));
        Assert.Equal(BurstSetting.Land, BurstSettings.Classify(-101, -500, 0, false, 100));
    }
}
