/*
 * Gathers this machine's OS description, architecture, logical processor count and GC-visible
 * memory into a SystemInfo, computed synchronously and returned as a completed task.
 * FormatForDiscord turns it into Discord Markdown lines, and the memory is divided by 2^30, so
 * 17179869184 bytes print as 16.0 GB.
 */
using System.Runtime.InteropServices;

namespace SupportHelper.Services;

public class SystemInfo
{
    public string OperatingSystem { get; set; } = string.Empty;
    public string Architecture { get; set; } = string.Empty;
    public int LogicalProcessors { get; set; }
    public long TotalMemoryBytes { get; set; }
}

/// <summary>
/// Liest die PC-Specs dieses Rechners (Betriebssystem, Prozessoren, Arbeitsspeicher).
/// </summary>
public static class PcInfoService
{
    /// <summary>
    /// TotalAvailableMemoryBytes is the memory the GC considers available to this process, which
    /// can be lower than the installed RAM.
    /// </summary>
    public static Task<SystemInfo> GetSystemInfoAsync() => Task.FromResult(new SystemInfo
    {
        OperatingSystem   = RuntimeInformation.OSDescription,
        Architecture      = RuntimeInformation.OSArchitecture.ToString(),
        LogicalProcessors = Environment.ProcessorCount,
        TotalMemoryBytes  = GC.GetGCMemoryInfo().TotalAvailableMemoryBytes
    });

    /// <summary>Kurzer Text in Discord-Markdown für den Ticket-Anhang.</summary>
    public static string FormatForDiscord(SystemInfo info) =>
        "**PC-Specs**\n" +
        $"**Betriebssystem:** {info.OperatingSystem} ({info.Architecture})\n" +
        $"**Prozessoren (logisch):** {info.LogicalProcessors}\n" +
        $"**Arbeitsspeicher:** {info.TotalMemoryBytes / 1073741824.0:F1} GB\n";
}
