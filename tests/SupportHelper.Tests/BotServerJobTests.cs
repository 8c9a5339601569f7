using System.IO.Compression;
using BotServer;
using Microsoft.AspNetCore.Builder;
using SupportHelper.Services;

namespace SupportHelper.Tests;

/// <summary>The bot server's stand-in, in-process on a free loopback port, with two players' tickets.</summary>
public sealed class BotServerFixture : IAsyncLifetime
{
    public string Data { get; } = Directory.CreateTempSubdirectory("botserver-").FullName;
    private WebApplication? _app;

    public async Task InitializeAsync()
    {
        // Two tickets owned by different Discord ids, 111 and 222, so the ownership filtering can
        // be checked.
        File.WriteAllText(Path.Combine(Data, "tickets.json"), """
            [
              { "discordId": "111", "ticketId": "T-1", "status": "open", "ticketStatus": "in-progress",
                "ticketCategory": "crashes", "ticketGame": "cts-2026", "ticketPlatform": "pc", "createdAt": "2026-12-01T14:30:00" },
              { "discordId": "222", "ticketId": "T-2", "status": "open", "ticketStatus": "done",
                "ticketCategory": "map", "ticketGame": "citydriver", "ticketPlatform": "pc", "createdAt": "2026-12-02T09:00:00" }
            ]
            """);
        // Port 0 lets the OS pick a free port. The bound address exists only after StartAsync,
        // which is why the environment variable is set afterwards.
        _app = BotServerApp.Build(["--urls", "http://127.0.0.1:0", "--data", Data]);
        await _app.StartAsync();
        Environment.SetEnvironmentVariable("SUPPORTHELPER_BOT_URL", _app.Urls.First());
    }

    public async Task DisposeAsync() => await _app!.DisposeAsync();
}

public class BotServerJobTests : IClassFixture<BotServerFixture>
{
    private readonly BotServerFixture _server;

    public BotServerJobTests(BotServerFixture server)
    {
        _server = server;
        // xUnit builds a new instance for each test, so every test starts without a Discord key
        // cached by an earlier test's login.
        BotApiService.InvalidateTokenCache();
    }

    /// <summary>
    /// The path where the upload-diagnostics route stores a ticket attachment.
    /// </summary>
    private string TicketFile(string ticketId, string fileName) => Path.Combine(_server.Data, "tickets", ticketId, fileName);

    [Fact]
    public async Task MyTickets_AreThePlayersOwn_WithTheirLabels()
    {
        TestHome.Create("111");

        // Only T-1 belongs to 111, and 222's T-2 is filtered out by the server.
        var ticket = Assert.Single(await BotApiService.GetMyTicketsAsync());

        // The raw values in-progress, crashes and cts-2026 map to German labels, and createdAt
        // 2026-12-01T14:30:00 becomes 01.12.2026 14:30.
        Assert.Equal(("T-1", "In Bearbeitung", "Absturz", "City Transport Simulator 2026", "01.12.2026 14:30"),
            (ticket.TicketId, ticket.StatusBadge, ticket.CategoryLabel, ticket.GameLabel, ticket.CreatedAtFormatted));
        Assert.True(ticket.IsUploadable);
    }

    [Fact]
    public async Task PcSpecsLogAndCrashReports_AreAttachedToTheTicket()
    {
        // No login is stored, so the ticket uploads below rely on keys requested with the ticket
        // id alone.
        TestHome.GameFolder(TestHome.Create());

        Assert.Equal((true, "Erfolgreich hochgeladen!"), await BotApiService.UploadPcSpecsAsync("T-1"));
        Assert.Equal((true, "Erfolgreich hochgeladen!"), await BotApiService.UploadLatestLogAsync("T-1"));
        Assert.Equal((true, "Erfolgreich hochgeladen!"), await BotApiService.UploadLatestCrashAsync("T-1"));
        // Index 1 is crash-old, because the list is newest first.
        var older = (await GameDataService.GetGameDataAsync()).CrashReports[1];
        Assert.Equal((true, "Erfolgreich hochgeladen!"), await BotApiService.UploadCrashReportAsync("T-1", older));

        Assert.Equal(PcInfoService.FormatForDiscord(await PcInfoService.GetSystemInfoAsync()),
            File.ReadAllText(TicketFile("T-1", "pc-specs.txt")));
        Assert.Equal("neu", File.ReadAllText(TicketFile("T-1", "new.log")));
        using (var zip = ZipFile.OpenRead(TicketFile("T-1", "crash-new.zip")))
            Assert.Equal(1048, zip.GetEntry("info.txt")!.Length);
        using (var zip = ZipFile.OpenRead(TicketFile("T-1", "crash-old.zip")))
            Assert.Equal("dump.dmp", Assert.Single(zip.Entries).FullName);
        // The temporary zip is removed after uploading.
        Assert.False(File.Exists(Path.Combine(Path.GetTempPath(), "crash-new.zip")));
    }

    [Fact]
    public async Task SaveBackup_IsUploadedListedDownloadedAttachedAndDeleted()
    {
        var home = TestHome.Create("111");
        var save = Path.Combine(home, "local.zip");
        var bytes = new byte[] { 80, 75, 5, 6, 1, 2, 3 };
        File.WriteAllBytes(save, bytes);

        Assert.Equal((true, "Spielstand gesichert!"), await BotApiService.UploadSavegameAsync(save, "Spielstand 1.zip"));
        var backup = Assert.Single(await BotApiService.GetSaveBackupsAsync());
        Assert.Equal(("Spielstand 1.zip", 7L), (backup.FileName, backup.Size));
        // uploadedAt is a round-trip UTC timestamp, checked to lie within the last minute.
        Assert.True(DateTime.UtcNow - DateTime.Parse(backup.UploadedAt).ToUniversalTime() < TimeSpan.FromMinutes(1));

        var (downloaded, content) = await BotApiService.DownloadSaveBackupAsync(backup.Id);
        Assert.True(downloaded);
        Assert.Equal(bytes, content);
        // The backup is sent to the ticket under its original file name.
        Assert.Equal((true, "Erfolgreich hochgeladen!"), await BotApiService.UploadSaveBackupToTicketAsync("T-1", backup));
        Assert.Equal(bytes, File.ReadAllBytes(TicketFile("T-1", "Spielstand 1.zip")));

        Assert.True(await BotApiService.DeleteSaveBackupAsync(backup.Id));
        Assert.Empty(await BotApiService.GetSaveBackupsAsync());
    }

    [Fact]
    public async Task WithoutStoredLogin_NothingIsListedOrBackedUp()
    {
        var home = TestHome.Create();
        File.WriteAllText(Path.Combine(home, "save.zip"), "x");

        // Without auth.json the list calls return empty rather than throwing.
        Assert.Empty(await BotApiService.GetMyTicketsAsync());
        Assert.Empty(await BotApiService.GetSaveBackupsAsync());
        Assert.Equal((false, "Nicht angemeldet oder Server nicht erreichbar."),
            await BotApiService.UploadSavegameAsync(Path.Combine(home, "save.zip")));
    }

    [Fact]
    public async Task UnknownTicket_GetsNoKeyAndNoUpload()
    {
        TestHome.Create();

        // The server answers the key request for an unknown ticket with 404. The call stops at the
        // token step, so no ticket folder is created.
        var (success, message) = await BotApiService.UploadFileAsync("T-404", "a.txt", [1]);

        Assert.False(success);
        Assert.StartsWith("Token-Fehler: ", message);
        Assert.False(Directory.Exists(Path.Combine(_server.Data, "tickets", "T-404")));
    }

    [Fact]
    public async Task AnotherPlayersBackup_CanNeitherBeDownloadedNorDeleted()
    {
        var home = TestHome.Create("222");
        File.WriteAllText(Path.Combine(home, "save.zip"), "x");
        await BotApiService.UploadSavegameAsync(Path.Combine(home, "save.zip"));
        var theirs = Assert.Single(await BotApiService.GetSaveBackupsAsync());

        // Same home, different login. The cache must be cleared, or the key cached for 222 would
        // still be used.
        TestHome.Login(home, "111");
        BotApiService.InvalidateTokenCache();

        // Backups are stored per Discord id, so 222's backup id finds nothing under 111.
        Assert.Empty(await BotApiService.GetSaveBackupsAsync());
        Assert.Equal((false, null), await BotApiService.DownloadSaveBackupAsync(theirs.Id));
        Assert.False(await BotApiService.DeleteSaveBackupAsync(theirs.Id));
        Assert.Equal((false, "Savegame-Paket konnte nicht geladen werden."),
            await BotApiService.UploadSaveBackupToTicketAsync("T-1", theirs));
    }

    [Fact]
    public async Task DiscordKey_IsCachedUntilInvalidated_TicketKeysNever()
    {
        var home = TestHome.Create("111");

        var first = await BotApiService.GetDiscordTokenAsync();
        Assert.NotNull(first);
        Assert.Equal(first, await BotApiService.GetDiscordTokenAsync());
        BotApiService.InvalidateTokenCache();
        Assert.NotEqual(first, await BotApiService.GetDiscordTokenAsync());

        // Every ticket key request returns a fresh random key.
        Assert.NotEqual(await BotApiService.GetTicketTokenAsync("T-1"), await BotApiService.GetTicketTokenAsync("T-1"));

        // The test expects null once the login is gone, even though a key was cached by the call
        // above.
        File.Delete(Path.Combine(home, "SupportHelper", "auth.json"));
        Assert.Null(await BotApiService.GetDiscordTokenAsync());
    }
}
