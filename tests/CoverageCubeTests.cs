/*
 * Tests a six-face coverage cube decoded from BC4 blocks, and the cloud layers that use its
 * coverage. A direction picks a face and a texel whose byte becomes coverage from 0 to 1. A layer
 * spans radii 1000 to 2000, and its coverage decides whether a ray meets cloud and how high the
 * cloud top sits.
 */
namespace KSArmory.Tests;

public sealed class CoverageCubeTests
{
    [Fact]
    public void OnlySixFacesOfWholeBlocksMakeACube()
    {
        // With an 8-texel edge, a face holds four 8-byte blocks, which is 32 bytes. An edge of 6
        // does not fill whole blocks, and 31 bytes falls short.
        byte[][] Faces(int count, int bytes) => Enumerable.Range(0, count).Select(_ => new byte[bytes]).ToArray();
        Assert.NotNull(CoverageCube.FromBc4(Faces(6, 32), 8));
        Assert.Null(CoverageCube.FromBc4(Faces(5, 32), 8));
        Assert.Null(CoverageCube.FromBc4(Faces(6, 32), 6));
        Assert.Null(CoverageCube.FromBc4(Faces(6, 31), 8));
    }

    [Fact]
    public void ADirectionReadsTheFaceItLeavesThrough()
    {
        // Values are given per face in the order +X, -X, +Y, -Y, +Z, -Z, and a direction reads the
        // face of its largest absolute component. For example, (0.1, -2, 0.5) leaves through -Y
        // and reads 40. A zero direction gives 0.
        var cube = CoverageCube.PerFace(8, [10, 20, 30, 40, 50, 60]);
        Assert.Equal(10 / 255f, cube.Sample(new double3(1, 0.2, -0.3)));
        Assert.Equal(40 / 255f, cube.Sample(new double3(0.1, -2, 0.5)));
        Assert.Equal(60 / 255f, cube.Sample(new double3(0, 0, -1)));
        Assert.Equal(0f, cube.Sample(double3.Zero));
    }

    [Fact]
    public void ABlockBlendsSixOrFourValuesByTheOrderOfItsExtremes()
    {
        // Texel (1, 0) holds index 2, texel (2, 0) index 6 and texel (3, 0) index 7.
        var indices = (ulong)2 << 3 | (ulong)6 << 6 | (ulong)7 << 9;
        // The block is the two endpoint bytes followed by the low six bytes of the packed indices.
        byte[] With(byte a, byte b) => [a, b, .. BitConverter.GetBytes(indices).Take(6)];

        // When the first endpoint is larger, eight values are used. Texel (0, 0) has index 0,
        // which is the first endpoint, and index 2 is (6·210 + 70)/7 = 190.
        Assert.Equal(210, CoverageCube.Bc4(With(210, 70), 0, 0));
        Assert.Equal(190, CoverageCube.Bc4(With(210, 70), 1, 0));
        // When the first endpoint is smaller, only six values are blended and indices 6 and 7 are
        // fixed at 0 and 255. Here index 2 is (4·70 + 210)/5 = 98.
        Assert.Equal(98, CoverageCube.Bc4(With(70, 210), 1, 0));
        Assert.Equal(0, CoverageCube.Bc4(With(70, 210), 2, 0));
        Assert.Equal(255, CoverageCube.Bc4(With(70, 210), 3, 0));
        // In eight-value mode, index 6 is (2·210 + 5·70)/7 = 110.
        Assert.Equal(110, CoverageCube.Bc4(With(210, 70), 2, 0));
    }

    private static CloudLayer Layer(byte coverage) =>
        new(1000, 2000, doubleQuat.Identity, CoverageCube.Uniform(4, coverage));

    [Fact]
    public void ARayEntersTheCloudWhereItMeetsTheShell()
    {
        // Starting at radius 3000 and heading inward, the ray meets the outer radius 2000 after
        // 1000 units.
        Assert.True(CloudCover.TryEntry(new double3(3000, 0, 0), new double3(-1, 0, 0), 10_000, [Layer(255)], out var at));
        Assert.Equal(1000, at);

        // At coverage 128 no entry is found and the distance stays at infinity. A 500 limit stops
        // short of the shell, and a ray heading outward never meets it.
        Assert.False(CloudCover.TryEntry(new double3(3000, 0, 0), new double3(-1, 0, 0), 10_000, [Layer(128)], out at));
        Assert.Equal(double.PositiveInfinity, at);
        Assert.False(CloudCover.TryEntry(new double3(3000, 0, 0), new double3(-1, 0, 0), 500, [Layer(255)], out _));
        Assert.False(CloudCover.TryEntry(new double3(3000, 0, 0), new double3(1, 0, 0), 10_000, [Layer(255)], out _));
    }

    [Fact]
    public void ThickerCoverageRaisesTheCloudTop()
    {
        var layer = Layer(230);
        // At coverage 230, radius 1500 is inside the cloud, 1950 lies above the top this coverage
        // reaches, and 900 is below the base.
        Assert.True(CloudCover.InCloud(new double3(1500, 0, 0), layer));
        Assert.False(CloudCover.InCloud(new double3(1950, 0, 0), layer));
        Assert.False(CloudCover.InCloud(new double3(900, 0, 0), layer));
    }
}
