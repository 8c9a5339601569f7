/*
 * Plain data holders filled by other services. The three file-info types describe local save, log
 * and crash files and format their size for display. GameDataInfo bundles the scan of the game
 * folder, and SaveBackupInfo carries a server-side backup as mapped by BotApiService.
 */
namespace SupportHelper.Services;

public class SavegameInfo
{
    public string FileName { get; set; } = string.Empty;
    public string FullPath { get; set; } = string.Empty;
    public long SizeBytes { get; set; }
    public string Modified { get; set; } = string.Empty;
    public string SizeText
    {
        get
        {
            // Below 1 MiB the size is shown in whole KB by integer division, so 512 bytes shows as
            // "0 KB"; 1572864 bytes shows as "1.5 MB", with the decimal separator set by the
            // current culture.
            if (SizeBytes >= 1048576)
                return $"{SizeBytes / 1048576.0:F1} MB";
            return $"{SizeBytes / 1024} KB";
        }
    }
}

public class LogFileInfo
{
    public string FileName { get; set; } = string.Empty;
    public string FullPath { get; set; } = string.Empty;
    public long SizeBytes { get; set; }
    public string Modified { get; set; } = string.Empty;
    public string SizeText
    {
        get
        {
            // Integer division truncates here, so 1572864 bytes shows as "1 MB", unlike the
            // one-decimal MB text of the other two types.
            if (SizeBytes >= 1048576)
                return $"{SizeBytes / 1048576} MB";
            if (SizeBytes >= 1024)
                return $"{SizeBytes / 1024} KB";
            return $"{SizeBytes} B";
        }
    }
}

public class CrashReportInfo
{
    public string Name { get; set; } = string.Empty;
    public string FullPath { get; set; } = string.Empty;
    public long SizeBytes { get; set; }
    public string Modified { get; set; } = string.Empty;
    public string SizeText
    {
        get
        {
            if (SizeBytes >= 1048576)
                return $"{SizeBytes / 1048576.0:F1} MB";
            // For example, 2048 bytes gives "2 KB" and 500 bytes gives "500 B".
            if (SizeBytes >= 1024)
                return $"{SizeBytes / 1024} KB";
            return $"{SizeBytes} B";
        }
    }
}

public class GameDataInfo
{
    public bool GameDataExists { get; set; }
    public string GameDataPath { get; set; } = string.Empty;
    /// <summary>
    /// This default stays until a version is assigned.
    /// </summary>
    public string GameVersion { get; set; } = "Unbekannt";
    public List<SavegameInfo> SaveGames { get; set; } = new();
    public List<LogFileInfo> LogFiles { get; set; } = new();
    public List<CrashReportInfo> CrashReports { get; set; } = new();
    public string LastLogContent { get; set; } = string.Empty;
    public string LastLogFile { get; set; } = string.Empty;
    public string SaveGamesPath { get; set; } = string.Empty;
    public string LogsPath { get; set; } = string.Empty;
    public string CrashesPath { get; set; } = string.Empty;
}

public class SaveBackupInfo
{
    public string Id { get; set; } = string.Empty;
    public string FileName { get; set; } = string.Empty;
    /// <summary>Size in bytes.</summary>
    public long Size { get; set; }
    public string UploadedAt { get; set; } = string.Empty;
}
