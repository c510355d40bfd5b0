using System.Collections.Generic;

namespace KSArmory;

/// <summary>
/// How many of each sort of sky thing to keep, from what is out there: the last ones of each kind,
/// up to that kind's cap.
/// </summary>
internal static class SkyDispatch
{
    public const float Glow  = 0f;
    public const float Aurora = 1f;
    public const float Debris = 2f;
    public const float RedWave = 3f;

    public static int MostOf(float kind) => kind switch
    {
        Aurora  => 10,
        RedWave => 2,
        _       => 3,
    };

    public static void Choose(IReadOnlyList<float> kinds, List<int> keep)
    {
        // Cleared first, so a reused list holds only this call's picks.
        keep.Clear();
        for(int i = 0; i < kinds.Count; i++)
        {
            // Copies of this kind later in the list, counted against the cap.
            int laterSame = 0;
            for(int j = i + 1; j < kinds.Count; j++)
            {
                if(kinds[j] == kinds[i])
                    laterSame++;
            }

            // An index is kept while fewer than its cap come after it, so the last ones of each
            // kind survive. For example, four RedWave entries keep only the final two.
            if(laterSame < MostOf(kinds[i]))
                keep.Add(i);
        }
    }
}
