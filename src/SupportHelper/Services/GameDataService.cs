/*
 * Reads the CTS2026 folder under LocalApplicationData into a GameDataInfo. It fills in the folder
 * paths, then the saves, the *.log files and the crash-report subfolders, each sorted newest first
 * by UTC last-write time, and finally the full text of the newest log.
 * CreateCrashReportPackageAsync zips one crash-report folder into the temp directory, and the
 * caller deletes the zip.
 */
using System.IO.Compression;

namespace SupportHelper.Services;

/// <summary>
/// Liest den CTS2026-Spielordner unter %LOCALAPPDATA%\CTS2026 (Saves, Logs, Crashes).
/// Every list is newest first: BotApiService takes the first entry as the newest.
/// </summary>
public static class GameDataService
{
    /// <summary>
    /// This is applied to the local LastWriteTime. A file written at 2026-01-02 12:00 UTC therefore
    /// shows in the machine's own time zone.
    /// </summary>
    private const string DateFormat = "dd.MM.yyyy HH:mm";

    public static async Task<GameDataInfo> GetGameDataAsync()
    {
        var root = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "CTS2026");
        var info = new GameDataInfo
        {
            GameDataPath   = root,
            GameDataExists = Directory.Exists(root),
            SaveGamesPath  = Path.Combine(root, "Saves"),
            LogsPath       = Path.Combine(root, "Logs"),
            CrashesPath    = Path.Combine(root, "Crashes")
        };
        // Without the root folder it returns early with only the paths and GameDataExists set. The
        // list and log properties stay as GameDataInfo initializes them.
        if (!info.GameDataExists) return info;

        info.SaveGames = Newest(Files(info.SaveGamesPath, "*")).Select(f => new SavegameInfo
        {
            FileName = f.Name, FullPath = f.FullName, SizeBytes = f.Length,
            Modified = f.LastWriteTime.ToString(DateFormat)
        }).ToList();

        // Only *.log counts, so a newer notes.txt in Logs is never picked as the latest log.
        info.LogFiles = Newest(Files(info.LogsPath, "*.log")).Select(f => new LogFileInfo
        {
            FileName = f.Name, FullPath = f.FullName, SizeBytes = f.Length,
            Modified = f.LastWriteTime.ToString(DateFormat)
        }).ToList();

        // A crash report is a subfolder of Crashes, and loose files there are ignored.
        var crashes = Directory.Exists(info.CrashesPath)
            ? new DirectoryInfo(info.CrashesPath).GetDirectories()
            : Array.Empty<DirectoryInfo>();
        // The size sums every file in the folder and its subfolders: dump.dmp 1000 plus info.txt
        // 1048 gives 2048 bytes.
        info.CrashReports = Newest(crashes).Select(d => new CrashReportInfo
        {
            Name = d.Name, FullPath = d.FullName,
            SizeBytes = d.GetFiles("*", SearchOption.AllDirectories).Sum(f => f.Length),
            Modified = d.LastWriteTime.ToString(DateFormat)
        }).ToList();

        // After Newest the first entry is the newest log, and its whole text is read into memory.
        if (info.LogFiles.FirstOrDefault() is { } lastLog)
        {
            info.LastLogFile    = lastLog.FileName;
            info.LastLogContent = await File.ReadAllTextAsync(lastLog.FullPath);
        }
        return info;
    }

    /// <summary>
    /// Packt den Ordner des Crash-Reports in ein temporäres &lt;Name&gt;.zip und gibt dessen Pfad
    /// zurück; der Aufrufer löscht die Datei.
    /// </summary>
    public static Task<string> CreateCrashReportPackageAsync(CrashReportInfo crashReport) => Task.Run(() =>
    {
        var zipPath = Path.Combine(Path.GetTempPath(), crashReport.Name + ".zip");
        // File.Delete does not throw for a missing file. It removes a leftover zip of the same
        // name, because CreateFromDirectory throws if the target already exists.
        File.Delete(zipPath);
        ZipFile.CreateFromDirectory(crashReport.FullPath, zipPath);
        return zipPath;
    });

    /// <summary>
    /// A missing folder yields an empty array instead of an exception.
    /// </summary>
    private static FileInfo[] Files(string path, string pattern) =>
        Directory.Exists(path) ? new DirectoryInfo(path).GetFiles(pattern) : Array.Empty<FileInfo>();

    /// <summary>
    /// Sorting on UTC makes the order independent of the local time zone.
    /// </summary>
    private static IEnumerable<T> Newest<T>(IEnumerable<T> entries) where T : FileSystemInfo =>
        entries.OrderByDescending(e => e.LastWriteTimeUtc);
}
