namespace KSArmory;

using Brutal.Numerics;

/// <summary>
/// A cubemap of opacities about one centre, answering "can a sensor looking from
/// here see past the hull?": six faces stored as 4x4 BC4 blocks, one byte of
/// opacity per face texel once decoded.
///
/// Blocks are laid in rows across each face, the block containing x=0, y=0 first.
/// The first two bytes of each block are the block's own extremes, followed by
/// sixteen 3-bit indices.
/// </summary>
public sealed class CoverageCube
{
    /// <summary>Bytes per BC4 block.</summary>
    const int BlockBytes = 8;

    readonly byte[][] _faces;

    /// <summary>The edge, in texels, of each face.</summary>
    public int Size { get; }

    CoverageCube(byte[][] faces, int size) { _faces = faces; Size = size; }

    /// <summary>
    /// Builds a cube from six faces of BC4 blocks already laid in order, or null when
    /// the faces do not fit that order.
    /// </summary>
    public static CoverageCube? FromBc4(byte[][] faces, int size)
    {
        // Blocks cover 4x4 texels, so the edge must be a positive multiple of 4; an edge of 8
        // needs 2 * 2 * 8 = 32 bytes per face.
        if (faces.Length != 6 || size < 4 || size % 4 != 0) return null;
        int need = (size / 4) * (size / 4) * BlockBytes;
        foreach (var face in faces) if (face is null || face.Length < need) return null;
        // The face arrays are held as given, not copied, and bytes past the needed length are
        // never read.
        return new CoverageCube(faces, size);
    }

    /// <summary>A cube that is one opacity on every face.</summary>
    public static CoverageCube Uniform(int size, byte value) => PerFace(size, new byte[] { value, value, value, value, value, value });

    /// <summary>
    /// A cube with a constant opacity per face, faces in the order Face numbers them:
    /// each block holds the face's value as both extremes, with its indices left at
    /// zero, so every texel reads that value.
    /// </summary>
    public static CoverageCube PerFace(int size, byte[] values)
    {
        int blocks = (size / 4) * (size / 4);
        var faces = new byte[6][];
        for (int f = 0; f < 6; f++)
        {
            faces[f] = new byte[blocks * BlockBytes];
            for (int b = 0; b < blocks; b++)
            {
                // Indices stay zero so every texel reads the first extreme; with equal extremes,
                // indices 6 and 7 would read 0 and 255.
                faces[f][b * BlockBytes] = values[f];
                faces[f][b * BlockBytes + 1] = values[f];
            }
        }
        return new CoverageCube(faces, size);
    }

    /// <summary>Reads the opacity, 0 to 1, in a direction; 0 for a zero-length one.</summary>
    public float Sample(double3 direction)
    {
        if (!Face(direction, out int face, out double s, out double t)) return 0f;

        // Bilinear between the four nearest texels of the face.
        double x = s * Size - 0.5, y = t * Size - 0.5;
        // Floor, not a cast, so x = -0.3 gives -1, which Texel clamps to the edge.
        int x0 = (int)System.Math.Floor(x), y0 = (int)System.Math.Floor(y);
        double fx = x - x0, fy = y - y0;

        // Carry the lerps in doubles, so the bilinear sums at full precision and
        // rounds only once, at the end.
        double Lerp(double a, double b, double f) => a + (b - a) * f;
        double top = Lerp(Texel(face, x0, y0), Texel(face, x0 + 1, y0), fx);
        double bottom = Lerp(Texel(face, x0, y0 + 1), Texel(face, x0 + 1, y0 + 1), fx);
        return (float)(Lerp(top, bottom, fy) / 255.0);
    }

    /// <summary>Which face a direction exits through, and at what point on it.</summary>
    public static bool Face(double3 r, out int face, out double s, out double t)
    {
        face = 0; s = t = 0;

        double ax = System.Math.Abs(r.X), ay = System.Math.Abs(r.Y), az = System.Math.Abs(r.Z), m, u, v;
        // Ties go to X over Y and Z, then Y over Z. Faces are +X 0, -X 1, +Y 2, -Y 3, +Z 4, -Z 5.
        if (ax >= ay && ax >= az) { m = ax; face = r.X >= 0 ? 0 : 1; u = r.X >= 0 ? -r.Z : r.Z; v = -r.Y; }
        else if (ay >= az) { m = ay; face = r.Y >= 0 ? 2 : 3; u = r.X; v = r.Y >= 0 ? r.Z : -r.Z; }
        else { m = az; face = r.Z >= 0 ? 4 : 5; u = r.Z >= 0 ? r.X : -r.X; v = -r.Y; }

        // Also false for NaN components, not only for a zero-length direction.
        if (!(m > 0)) return false;
        // Maps -1 to 1 onto 0 to 1; direction (1, 0, 0) gives face 0 at s = t = 0.5.
        s = 0.5 * (u / m + 1);
        t = 0.5 * (v / m + 1);
        return true;
    }

    /// <summary>One texel, as 0 to 255.</summary>
    int Texel(int face, int x, int y)
    {
        // Clamp to the face's edge, as CLAMP_TO_EDGE would.
        x = System.Math.Clamp(x, 0, Size - 1);
        y = System.Math.Clamp(y, 0, Size - 1);
        // At edge 8, texel (5, 2) lies in block 0 * 2 + 1 = 1.
        int block = (y >> 2) * (Size >> 2) + (x >> 2);
        return Bc4(_faces[face].AsSpan(block * BlockBytes, BlockBytes), x & 3, y & 3);
    }

    /// <summary>
    /// One texel out of a BC4 block: indices 0 and 1 read the stored extremes. With the
    /// first extreme above the second, the other six are blended between them; otherwise
    /// four are blended, and indices 6 and 7 read 0 and 255.
    /// </summary>
    public static int Bc4(System.ReadOnlySpan<byte> block, int x, int y)
    {
        int a = block[0], b = block[1];
        // 48 bits of 3-bit indices, sixteen texels, least significant first down the
        // bytes, the first texel in the lowest bits.
        ulong bits = 0;
        for (int i = 0; i < 6; i++) bits |= (ulong)block[2 + i] << (8 * i);
        // Texel (1, 2) is the tenth index, in bits 27 to 29.
        int idx = (int)((bits >> (3 * (4 * y + x))) & 0x7);
        if (idx == 0) return a;
        if (idx == 1) return b;
        // Integer division truncates: extremes 210 and 70 give index 2 as 1330 / 7 = 190; extremes
        // 70 and 210 give (280 + 210) / 5 = 98.
        return a > b
            ? ((8 - idx) * a + (idx - 1) * b) / 7
            : idx == 6 ? 0 : idx == 7 ? 255 : ((6 - idx) * a + (idx - 1) * b) / 5;
    }
}
