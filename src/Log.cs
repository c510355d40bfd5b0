using System.Diagnostics;

namespace KSArmory;

/// <summary>
/// The mod's logger. Each line goes to <c>KSArmory.log</c> in <see cref="Folder"/> and to the
/// console, so a player's report can carry the file while a developer watches the console.
/// </summary>
internal static class Log
{
    private const string FileName = "KSArmory.log";

    private static readonly object _gate = new();

    /// <summary>The folder the log file is written in: <c>logs</c> beside the host program.</summary>
    public static string Folder { get; } = Path.Combine(AppContext.BaseDirectory, "logs");

    public static void Info(string line) => Write("info", line);

    public static void Warn(string line) => Write("warn", line);

    /// <summary>
    /// A line for debug builds only; the text is built by <paramref name="line"/> so that release
    /// builds, where the call is compiled out, never pay for formatting it.
    /// </summary>
    [Conditional("DEBUG")]
    public static void Debug(Func<string> line) => Write("debug", line());

    private static void Write(string level, string line)
    {
        var text = $"{DateTime.Now:HH:mm:ss.fff} [{level}] KSArmory: {line}";
        // One writer at a time, since the warm-up logs from a background thread.
        lock (_gate)
        {
            Console.WriteLine(text);
            try
            {
                Directory.CreateDirectory(Folder);
                File.AppendAllText(Path.Combine(Folder, FileName), text + Environment.NewLine);
            }
            catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
            {
                // A log file that cannot be written must not stop the mod; the console still has
                // the line.
            }
        }
    }
}
