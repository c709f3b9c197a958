namespace ZalleRo.Client.Core.Config;

/// <summary>
/// The always-on diagnostic file: emptied at each launch, one line appended per Log-panel line.
/// </summary>
public static class DiagnosticLog
{
    private static readonly object Lock = new();

    public static string DefaultPath => Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
        "ZalleRo", "diagnostic.log");

    /// <summary>Empties the file, creating its folder first.</summary>
    public static void Reset(string? filePath = null)
    {
        var path = filePath ?? DefaultPath;
        lock (Lock)
        {
            try
            {
                Directory.CreateDirectory(Path.GetDirectoryName(path)!);
                File.WriteAllText(path, "");
            }
            catch { /* diagnostics must never stop the app */ }
        }
    }

    /// <summary>Appends one line. Lines arrive from several threads, so writes are serialized.</summary>
    public static void Write(string line, string? filePath = null)
    {
        var path = filePath ?? DefaultPath;
        lock (Lock)
        {
            try { File.AppendAllText(path, line + Environment.NewLine); }
            catch { /* diagnostics must never stop the app */ }
        }
    }
}
