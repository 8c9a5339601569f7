/*
 * Wraps the bot server's desktop HTTP API in static methods that do not throw to callers; instead
 * they return null, false, empty lists or a success flag with a German message. Two kinds of
 * bearer token are used. A Discord token is fetched with the stored login's id, cached in static
 * fields, and used for ticket lists and save backups. A ticket token is fetched fresh for every
 * call and used for uploads into a ticket. The ticket upload helpers gather local data (PC specs,
 * the newest log, a packaged crash report or a downloaded save backup) and pass it all through
 * UploadFileAsync.
 */
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Text;
using System.Text.Json;
using SupportHelper.Models;

namespace SupportHelper.Services;

/// <summary>
/// Kommuniziert mit dem Bot-HTTP-Server (api/desktop/*).
/// Tokens werden gecacht und vor Ablauf erneuert.
/// </summary>
public static class BotApiService
{
    /// <summary>
    /// One client is shared by every request; when the 15-second timeout fires it raises an
    /// exception, which each caller's catch turns into its failure result.
    /// </summary>
    private static readonly HttpClient Http = new() { Timeout = TimeSpan.FromSeconds(15) };

    // Discord-Key: langlebig (aus Auth-Store), braucht Discord-Login
    private static string? _discordToken;
    /// <summary>
    /// MinValue makes the cache check in GetDiscordTokenAsync fail, so the first call always
    /// fetches; InvalidateTokenCache puts the cache back into this state.
    /// </summary>
    private static DateTime _discordTokenExpiry = DateTime.MinValue;

    // ===================== Token-Beschaffung =====================

    /// <summary>
    /// Holt ein Discord-Token vom Bot (funktioniert ohne Ticket).
    /// Benötigt aktiven Discord-Login.
    /// </summary>
    public static async Task<string?> GetDiscordTokenAsync()
    {
        // The stored login is checked before the cache, so with no stored login the method returns
        // null even while a cached token is still valid.
        var auth = AuthStorageService.Load();
        if (auth == null) return null;

        if (_discordToken != null && DateTime.UtcNow < _discordTokenExpiry)
            return _discordToken;

        var resp = await FetchTokenAsync(discordId: auth.Id);
        if (resp == null) return null;

        _discordToken = resp.Key;
        // The expiry is set 60 seconds before the server's lifetime ends so a token is not sent
        // just as it runs out. With ExpiresIn 3600 the token is reused for 3540 seconds; with
        // ExpiresIn under 60 the expiry is already past and the next call fetches again.
        _discordTokenExpiry = DateTime.UtcNow.AddSeconds(resp.ExpiresIn - 60);
        return _discordToken;
    }

    /// <summary>
    /// Holt ein Ticket-Token vom Bot (für ticket/* Endpunkte).
    /// Benötigt nur die Ticket-ID, kein Discord-Login.
    /// </summary>
    public static async Task<string?> GetTicketTokenAsync(string ticketId)
    {
        // Ticket tokens are not cached, so every ticket upload first makes its own POST to the
        // auth endpoint.
        var resp = await FetchTokenAsync(ticketId: ticketId);
        return resp?.Key;
    }

    /// <summary>Cache leeren (z.B. nach Logout).</summary>
    public static void InvalidateTokenCache()
    {
        _discordToken       = null;
        _discordTokenExpiry = DateTime.MinValue;
    }

    /// <summary>
    /// Posts whichever id was given to the key endpoint. A non-success status, a network error or a
    /// body that fails to parse all collapse into null, so callers cannot tell these cases apart.
    /// </summary>
    private static async Task<DesktopAuthResponse?> FetchTokenAsync(string? discordId = null, string? ticketId = null)
    {
        try
        {
            var req  = new DesktopAuthRequest { DiscordId = discordId, TicketId = ticketId };
            var http = await Http.PostAsJsonAsync(
                AppConfig.BotApiBaseUrl + "/api/desktop/auth/key", req);

            if (!http.IsSuccessStatusCode) return null;
            return await http.Content.ReadFromJsonAsync<DesktopAuthResponse>();
        }
        catch { return null; }
    }

    // ===================== Tickets =====================

    public static async Task<List<TicketInfo>> GetMyTicketsAsync()
    {
        // An empty list stands for both "no tickets" and any failure: missing login, failed token
        // fetch, error status or exception.
        var token = await GetDiscordTokenAsync();
        if (token == null) return new();

        try
        {
            using var req = new HttpRequestMessage(HttpMethod.Get,
                AppConfig.BotApiBaseUrl + "/api/desktop/my-tickets");
            req.Headers.Authorization = new("Bearer", token);

            var resp = await Http.SendAsync(req);
            if (!resp.IsSuccessStatusCode) return new();

            var result = await resp.Content.ReadFromJsonAsync<MyTicketsResponse>();
            // Copies each server entry into the app's TicketInfo field by field; a null response
            // body yields an empty list through the ?? fallback.
            return result?.Tickets.Select(t => new TicketInfo
            {
                TicketId       = t.TicketId,
                Status         = t.Status,
                TicketStatus   = t.TicketStatus,
                TicketCategory = t.TicketCategory,
                TicketGame     = t.TicketGame,
                TicketPlatform = t.TicketPlatform,
                CreatedAt      = t.CreatedAt
            }).ToList() ?? new();
        }
        catch { return new(); }
    }

    // ===================== Datei-Upload (Ticket-Token) =====================

    /// <summary>
    /// Lädt eine Datei als Ticket-Anhang hoch (Ticket-Token).
    /// </summary>
    public static async Task<(bool Success, string Message)> UploadFileAsync(
        string ticketId, string fileName, byte[] content)
    {
        // Only the ticket id is needed to get this token, so this upload works without a Discord
        // login.
        var token = await GetTicketTokenAsync(ticketId);
        if (token == null) return (false, "Token-Fehler: Ticket nicht gefunden oder Server nicht erreichbar.");

        try
        {
            // Disposing the form also disposes the byte content added to it.
            using var form    = new MultipartFormDataContent();
            var fileContent   = new ByteArrayContent(content);
            fileContent.Headers.ContentType =
                new MediaTypeHeaderValue("application/octet-stream");
            // The data is sent as the multipart field "file" under the given file name, with a
            // generic binary content type whatever the real content is.
            form.Add(fileContent, "file", fileName);

            using var req = new HttpRequestMessage(HttpMethod.Post,
                $"{AppConfig.BotApiBaseUrl}/api/desktop/tickets/{ticketId}/upload-diagnostics");
            req.Headers.Authorization = new("Bearer", token);
            req.Content = form;

            var resp = await Http.SendAsync(req);
            // On failure the numeric status goes into the message; for example, a 413 response
            // gives "Upload fehlgeschlagen (413)."
            return resp.IsSuccessStatusCode
                ? (true,  "Erfolgreich hochgeladen!")
                : (false, $"Upload fehlgeschlagen ({(int)resp.StatusCode}).");
        }
        catch (Exception ex) { return (false, "Netzwerkfehler: " + ex.Message); }
    }

    // ===================== Spielstand-Backups (Discord-Token) =====================

    /// <summary>
    /// Lädt die Spielstand-Backups des Discord-Nutzers vom Server.
    /// </summary>
    public static async Task<List<SaveBackupInfo>> GetSaveBackupsAsync()
    {
        // Uses the same silent empty-list fallback as GetMyTicketsAsync.
        var token = await GetDiscordTokenAsync();
        if (token == null) return new();

        try
        {
            using var req = new HttpRequestMessage(HttpMethod.Get,
                AppConfig.BotApiBaseUrl + "/api/desktop/saves");
            req.Headers.Authorization = new("Bearer", token);

            var resp = await Http.SendAsync(req);
            if (!resp.IsSuccessStatusCode) return new();

            var result = await resp.Content.ReadFromJsonAsync<SaveBackupsResponse>();
            // Size is copied as received; SaveBackupInfo documents it as bytes.
            return result?.Saves.Select(s => new SaveBackupInfo
            {
                Id         = s.Id,
                FileName   = s.FileName,
                Size       = s.Size,
                UploadedAt = s.UploadedAt
            }).ToList() ?? new();
        }
        catch { return new(); }
    }

    /// <summary>
    /// Lädt ein Savegame-Paket (ZIP) auf den Server hoch (Discord-Token).
    /// </summary>
    public static async Task<(bool Success, string Message)> UploadSavegameAsync(string filePath, string? uploadFileName = null)
    {
        var token = await GetDiscordTokenAsync();
        if (token == null) return (false, "Nicht angemeldet oder Server nicht erreichbar.");

        try
        {
            // The whole file is read into memory before sending. Exceptions from reading it land
            // in the same catch and are also reported with the "Netzwerkfehler" prefix.
            var bytes      = await File.ReadAllBytesAsync(filePath);
            // A blank or null uploadFileName falls back to the file's own name, so
            // "C:\Saves\pack.zip" uploads as "pack.zip".
            var fileName   = string.IsNullOrWhiteSpace(uploadFileName) ? Path.GetFileName(filePath) : uploadFileName;

            using var form        = new MultipartFormDataContent();
            var fileContent       = new ByteArrayContent(bytes);
            fileContent.Headers.ContentType =
                new MediaTypeHeaderValue("application/octet-stream");
            form.Add(fileContent, "file", fileName);

            using var req = new HttpRequestMessage(HttpMethod.Post,
                AppConfig.BotApiBaseUrl + "/api/desktop/saves");
            req.Headers.Authorization = new("Bearer", token);
            req.Content = form;

            var resp = await Http.SendAsync(req);
            return resp.IsSuccessStatusCode
                ? (true,  "Spielstand gesichert!")
                : (false, $"Fehler ({(int)resp.StatusCode}).");
        }
        catch (Exception ex) { return (false, "Netzwerkfehler: " + ex.Message); }
    }

    /// <summary>
    /// Lädt das ZIP-Paket eines Spielstand-Backups vom Server herunter.
    /// </summary>
    public static async Task<(bool Success, byte[]? Bytes)> DownloadSaveBackupAsync(string saveId)
    {
        var token = await GetDiscordTokenAsync();
        if (token == null) return (false, null);

        try
        {
            using var req = new HttpRequestMessage(HttpMethod.Get,
                AppConfig.BotApiBaseUrl + "/api/desktop/saves/" + saveId + "/download");
            req.Headers.Authorization = new("Bearer", token);

            var resp = await Http.SendAsync(req);
            if (!resp.IsSuccessStatusCode) return (false, null);
            // The whole body is buffered into a byte array; a false flag always comes with null
            // bytes.
            return (true, await resp.Content.ReadAsByteArrayAsync());
        }
        catch
        {
            return (false, null);
        }
    }

    /// <summary>
    /// Lädt ein heruntergeladenes Savegame-Backup in ein Ticket als Anhang hoch.
    /// </summary>
    public static async Task<(bool Success, string Message)> UploadSaveBackupToTicketAsync(
        string ticketId, SaveBackupInfo backup)
    {
        // Downloads with the Discord token, then uploads with a ticket token, so this needs both a
        // stored login and a ticket the server accepts. The bytes pass only through memory and
        // keep the backup's server-side file name.
        var (download, bytes) = await DownloadSaveBackupAsync(backup.Id);
        if (!download || bytes == null)
            return (false, "Savegame-Paket konnte nicht geladen werden.");

        return await UploadFileAsync(ticketId, backup.FileName, bytes);
    }

    /// <summary>
    /// Löscht ein Spielstand-Backup vom Server.
    /// </summary>
    public static async Task<bool> DeleteSaveBackupAsync(string saveId)
    {
        var token = await GetDiscordTokenAsync();
        if (token == null) return false;

        try
        {
            using var req = new HttpRequestMessage(HttpMethod.Delete,
                AppConfig.BotApiBaseUrl + "/api/desktop/saves/" + saveId);
            req.Headers.Authorization = new("Bearer", token);
            var resp = await Http.SendAsync(req);
            // Any success status counts as deleted; false covers missing login, error status and
            // exceptions alike.
            return resp.IsSuccessStatusCode;
        }
        catch { return false; }
    }

    // ===================== PC-Specs & Logs (Ticket) =====================

    /// <summary>
    /// Liest PC-Infos lokal aus und lädt sie in das Ticket hoch.
    /// </summary>
    public static async Task<(bool Success, string Message)> UploadPcSpecsAsync(string ticketId)
    {
        SystemInfo info;
        // Only reading the specs is guarded here; upload failures come back as messages from
        // UploadFileAsync.
        try { info = await PcInfoService.GetSystemInfoAsync(); }
        catch (Exception ex) { return (false, "PC-Specs konnten nicht gelesen werden: " + ex.Message); }

        var text = PcInfoService.FormatForDiscord(info);
        // The formatted text is sent as a UTF-8 file that is always named "pc-specs.txt".
        var bytes = Encoding.UTF8.GetBytes(text);
        return await UploadFileAsync(ticketId, "pc-specs.txt", bytes);
    }

    /// <summary>
    /// Liest die neueste CTS2026-Log-Datei lokal und lädt sie ins Ticket hoch.
    /// </summary>
    public static async Task<(bool Success, string Message)> UploadLatestLogAsync(string ticketId)
    {
        GameDataInfo gameData;
        try { gameData = await GameDataService.GetGameDataAsync(); }
        catch (Exception ex) { return (false, "Spielordner konnte nicht gelesen werden: " + ex.Message); }

        if (!gameData.GameDataExists)
            return (false, "Kein CTS2026-Spielordner gefunden.");

        // Takes the first entry as the newest, so this relies on GameDataService listing log files
        // newest first.
        var latestLog = gameData.LogFiles.FirstOrDefault();
        if (latestLog == null)
            return (false, "Keine Log-Datei gefunden.");

        try
        {
            var bytes = await File.ReadAllBytesAsync(latestLog.FullPath);
            return await UploadFileAsync(ticketId, latestLog.FileName, bytes);
        }
        catch (Exception ex) { return (false, "Log konnte nicht gelesen werden: " + ex.Message); }
    }

    /// <summary>
    /// Lädt den neuesten CTS2026-Crash-Report ins Ticket hoch.
    /// </summary>
    public static async Task<(bool Success, string Message)> UploadLatestCrashAsync(string ticketId)
    {
        GameDataInfo gameData;
        try { gameData = await GameDataService.GetGameDataAsync(); }
        catch (Exception ex) { return (false, "Spielordner konnte nicht gelesen werden: " + ex.Message); }

        if (!gameData.GameDataExists)
            return (false, "Kein CTS2026-Spielordner gefunden.");

        // Likewise takes the first entry as the newest, relying on CrashReports being ordered
        // newest first.
        var latestCrash = gameData.CrashReports.FirstOrDefault();
        if (latestCrash == null)
            return (false, "Kein Crash-Report gefunden.");

        return await UploadCrashReportAsync(ticketId, latestCrash);
    }

    public static async Task<(bool Success, string Message)> UploadCrashReportAsync(
        string ticketId, CrashReportInfo crashReport)
    {
        string? packagePath = null;
        try
        {
            // The crash report is first packed into a file on disk, and that file's name becomes
            // the attachment name.
            packagePath = await GameDataService.CreateCrashReportPackageAsync(crashReport);
            var fileName = Path.GetFileName(packagePath);
            var bytes = await File.ReadAllBytesAsync(packagePath);
            return await UploadFileAsync(ticketId, fileName, bytes);
        }
        catch (Exception ex) { return (false, "Crash-Report konnte nicht hochgeladen werden: " + ex.Message); }
        finally
        {
            // The package is deleted after success or failure alike. If packaging itself threw,
            // packagePath is still null and nothing is deleted; a failed delete is ignored.
            if (!string.IsNullOrEmpty(packagePath))
            {
                try { File.Delete(packagePath); } catch { }
            }
        }
    }

}
