/*
 * Checks the parts that work without a server. These are reading a fixture CTS2026 folder newest
 * first and packing a crash report, the PC-spec text, TicketInfo's labels and upload states, and
 * the early failure messages of log and crash uploads when the game folder holds nothing usable.
 */
using System.IO.Compression;
using SupportHelper.Models;
using SupportHelper.Services;

namespace SupportHelper.Tests;

public class LocalJobTests
{
    [Fact]
    public async Task GameData_IsReadNewestFirst_AndACrashReportIsPacked()
    {
        var root = TestHome.GameFolder(TestHome.Create());

        var data = await GameDataService.GetGameDataAsync();

        Assert.True(data.GameDataExists);
        Assert.Equal(Path.Combine(root, "Logs"), data.LogsPath);
        // new.sav has the later write day, so it comes first.
        Assert.Equal(["new.sav", "old.sav"], data.SaveGames.Select(s => s.FileName));
        // new.sav has 1572864 bytes, which is 1.5 × 1048576, and the 100-byte old.sav is expected
        // as 0 KB.
        Assert.Equal(["1.5 MB", "0 KB"], data.SaveGames.Select(s => s.SizeText));
        Assert.Equal(["new.log", "old.log"], data.LogFiles.Select(l => l.FileName));
        // The times are written as UTC and Modified is local, so the expected value is converted
        // with ToLocalTime.
        Assert.Equal(new DateTime(2026, 1, 2, 12, 0, 0, DateTimeKind.Utc).ToLocalTime().ToString("dd.MM.yyyy HH:mm"),
            data.LogFiles[0].Modified);
        Assert.Equal(("new.log", "neu"), (data.LastLogFile, data.LastLogContent));
        Assert.Equal(["crash-new", "crash-old"], data.CrashReports.Select(c => c.Name));
        // crash-new holds 1000 + 1048 = 2048 bytes, and crash-old holds 10.
        Assert.Equal(["2 KB", "10 B"], data.CrashReports.Select(c => c.SizeText));
        Assert.Equal("Unbekannt", data.GameVersion);

        var package = await GameDataService.CreateCrashReportPackageAsync(data.CrashReports[0]);
        using (var zip = ZipFile.OpenRead(package))
        {
            Assert.Equal("crash-new.zip", Path.GetFileName(package));
            // Order() is used because the zip's entry order is not part of the check.
            Assert.Equal(["dump.dmp", "info.txt"], zip.Entries.Select(e => e.FullName).Order());
            Assert.Equal(1048, zip.GetEntry("info.txt")!.Length);
        }
        // Deleting the package is the caller's job.
        File.Delete(package);
    }

    [Fact]
    public async Task PcSpecs_AreFormattedAsDiscordText()
    {
        var text = PcInfoService.FormatForDiscord(await PcInfoService.GetSystemInfoAsync());

        Assert.StartsWith("**PC-Specs**", text);
        Assert.Contains(System.Runtime.InteropServices.RuntimeInformation.OSDescription, text);
        Assert.Contains($"**Prozessoren (logisch):** {Environment.ProcessorCount}\n", text);
        Assert.Matches(@"\*\*Arbeitsspeicher:\*\* \d+\.\d GB", text);
    }

    [Fact]
    public void TicketInfo_ShowsLabelsDatesAndWhichStatesBlockUploads()
    {
        // Sets the invariant culture, which the date and label checks below run under.
        TestHome.Create();
        var ticket = new TicketInfo
        {
            TicketStatus = "waiting-for-user", TicketCategory = "crashes", TicketGame = "citydriver",
            CreatedAt = "2026-03-04T21:05:00"
        };
        Assert.Equal(("Warte auf Antwort", "Absturz", "City Driver"), (ticket.StatusBadge, ticket.CategoryLabel, ticket.GameLabel));
        Assert.Equal("04.03.2026 21:05", ticket.CreatedAtFormatted);
        Assert.True(ticket.IsCrashTicket);

        // Unknown values and an unparsable date pass through unchanged.
        var unknown = new TicketInfo { TicketStatus = "frozen", TicketCategory = "audio", TicketGame = "other", CreatedAt = "gestern" };
        Assert.Equal(("frozen", "audio", "other", "gestern"),
            (unknown.StatusBadge, unknown.CategoryLabel, unknown.GameLabel, unknown.CreatedAtFormatted));

        // Each of these three states blocks uploads.
        Assert.All(new[] { "done", "rejected", "not-reproducible" },
            s => Assert.True(new TicketInfo { TicketStatus = s }.IsNotUploadable));
        Assert.True(unknown.IsUploadable);
    }

    [Fact]
    public async Task LogAndCrashUploads_StopBeforeUploading_WhenNothingIsThere()
    {
        var home = TestHome.Create();
        // Without a CTS2026 folder, both uploads return this message.
        Assert.Equal((false, "Kein CTS2026-Spielordner gefunden."), await BotApiService.UploadLatestLogAsync("T-1"));
        Assert.Equal((false, "Kein CTS2026-Spielordner gefunden."), await BotApiService.UploadLatestCrashAsync("T-1"));

        Directory.CreateDirectory(Path.Combine(home, "CTS2026", "Logs"));
        // notes.txt does not match *.log, and there is no Crashes folder, so neither upload finds
        // anything.
        File.WriteAllText(Path.Combine(home, "CTS2026", "Logs", "notes.txt"), "kein Log");
        Assert.Equal((false, "Keine Log-Datei gefunden."), await BotApiService.UploadLatestLogAsync("T-1"));
        Assert.Equal((false, "Kein Crash-Report gefunden."), await BotApiService.UploadLatestCrashAsync("T-1"));
    }
}
