using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using KSA;

namespace KSArmory;

/// <summary>
/// Pre-compiles this assembly's methods on a background thread before the first shot, so the
/// JIT cost is spent while the flight is still loading instead of inside a firing frame.
/// </summary>
/// <remarks>
/// The engine types listed here are warmed as well, since their methods run while explosions
/// and failures are simulated.
/// </remarks>
static class JitWarmup
{
    static readonly Type[] EngineTypes =
    [
        typeof(Universe),
        typeof(PartFailure),
        typeof(ExplosionSystem),
        typeof(ExplosionVolumeManager),
        typeof(ExplosionVolumeSpawner),
        typeof(ExplosionVolumeStore),
        typeof(ExplosionFlashSystem),
        typeof(Vehicle),
    ];

    /// <summary>
    /// Begins the background warmup. Safe to call more than once; each call is its own pass,
    /// and a method already compiled costs essentially nothing the second time.
    /// </summary>
    public static void Start()
    {
        // The task is discarded on purpose so loading never waits on it; any exception outside
        // Prepare ends the pass without a log line.
        _ = Task.Run(() =>
        {
            var sw = Stopwatch.StartNew();
            var compiled = 0;
            // GetTypes includes nested and compiler-generated types, so lambda and iterator bodies
            // are warmed too.
            foreach (var type in typeof(JitWarmup).Assembly.GetTypes())
                compiled += Prepare(type);
            foreach (var type in EngineTypes)
                compiled += Prepare(type);
            Log.Info($"compiled {compiled} method(s) ahead of the first shot in {sw.Elapsed.TotalMilliseconds:F0} ms");
        });
    }

    /// <remarks>
    /// Constructors, static ones included, count too; declared-only keeps the walk off
    /// inherited framework members.
    /// </remarks>
    static int Prepare(Type type)
    {
        // An open generic type cannot be compiled without type arguments, so its whole member list
        // is skipped.
        if (type.ContainsGenericParameters)
            return 0;

        const BindingFlags flags = BindingFlags.Instance | BindingFlags.Static |
                                   BindingFlags.Public | BindingFlags.NonPublic |
                                   BindingFlags.DeclaredOnly;
        var count = 0;
        // Generic methods stay open even on a closed type and are filtered below; only the exact
        // non-generic instantiation is prepared.
        foreach (MethodBase method in type.GetMethods(flags).Cast<MethodBase>()
                     .Concat(type.GetConstructors(flags)))
        {
            // Abstract methods and ones without an IL body, such as extern or runtime-provided
            // methods, have nothing to compile, so they are skipped before PrepareMethod is tried.
            if (method.IsAbstract || method.ContainsGenericParameters || method.GetMethodBody() is null)
                continue;
            try
            {
                RuntimeHelpers.PrepareMethod(method.MethodHandle);
                count++;
            }
            catch
            {
                // One unusual method must not cost the rest of the walk.
            }
        }
        return count;
    }
}
