// Stand-in for the support bot's HTTP server (api/desktop/*), for running and testing the library
// here; not the bot itself. It holds only the routes that BotApiService calls. Tickets come from
// <data>/tickets.json, written by hand; uploads and save backups are stored below <data>.
using System.Collections.Concurrent;
using System.Security.Cryptography;
using System.Text.Json;

namespace BotServer;

public record AuthRequest(string? DiscordId, string? TicketId);

public record Ticket(string DiscordId, string TicketId, string Status, string TicketStatus, string TicketCategory,
    string TicketGame, string TicketPlatform, string CreatedAt);

public static class BotServerApp
{
    private record Key(string? DiscordId, string? TicketId, DateTime Expiry);

    public static void Main(string[] args) => Build(args).Run();

    /// <summary>Builds the server from its arguments: --urls and --data &lt;folder&gt;.</summary>
    public static WebApplication Build(string[] args)
    {
        var app  = WebApplication.CreateBuilder(args).Build();
        var data = Path.GetFullPath(app.Configuration["data"] ?? "data");
        var keys = new ConcurrentDictionary<string, Key>();

        List<Ticket> Tickets() => JsonSerializer.Deserialize<List<Ticket>>(
            File.ReadAllText(Path.Combine(data, "tickets.json")), JsonSerializerOptions.Web)!;

        Key? Caller(HttpRequest req)
        {
            var auth = req.Headers.Authorization.ToString();
            return auth.StartsWith("Bearer ") && keys.TryGetValue(auth[7..], out var key)
                && key.Expiry > DateTime.UtcNow ? key : null;
        }

        string SavesOf(string discordId) => Path.Combine(data, "saves", discordId);

        async Task<IResult> StoreFileAsync(HttpRequest req, string folder)
        {
            var file = (await req.ReadFormAsync()).Files["file"];
            if (file == null) return Results.BadRequest();
            Directory.CreateDirectory(folder);
            await using var output = File.Create(Path.Combine(folder, Path.GetFileName(file.FileName)));
            await file.CopyToAsync(output);
            return Results.Ok();
        }

        app.MapPost("/api/desktop/auth/key", (AuthRequest req) =>
        {
            Key key;
            if (!string.IsNullOrEmpty(req.TicketId))
            {
                if (!Tickets().Any(t => t.TicketId == req.TicketId)) return Results.NotFound();
                key = new Key(null, req.TicketId, DateTime.UtcNow.AddSeconds(3600));
            }
            else if (!string.IsNullOrEmpty(req.DiscordId))
                key = new Key(req.DiscordId, null, DateTime.UtcNow.AddSeconds(3600));
            else return Results.BadRequest();

            var value = Convert.ToHexString(RandomNumberGenerator.GetBytes(32));
            keys[value] = key;
            return Results.Ok(new { key = value, expiresIn = 3600 });
        });

        app.MapGet("/api/desktop/my-tickets", (HttpRequest req) =>
            Caller(req)?.DiscordId is { } owner
                ? Results.Ok(new { tickets = Tickets().Where(t => t.DiscordId == owner) })
                : Results.Unauthorized());

        app.MapPost("/api/desktop/tickets/{ticketId}/upload-diagnostics", async (string ticketId, HttpRequest req) =>
        {
            if (Caller(req)?.TicketId != ticketId) return Results.Unauthorized();
            return await StoreFileAsync(req, Path.Combine(data, "tickets", ticketId));
        });

        app.MapGet("/api/desktop/saves", (HttpRequest req) =>
        {
            if (Caller(req)?.DiscordId is not { } owner) return Results.Unauthorized();
            var saves = Directory.Exists(SavesOf(owner))
                ? new DirectoryInfo(SavesOf(owner)).GetDirectories().SelectMany(d => d.GetFiles())
                : Enumerable.Empty<FileInfo>();
            return Results.Ok(new
            {
                saves = saves.OrderBy(f => f.LastWriteTimeUtc).Select(f => new
                {
                    id = f.Directory!.Name, fileName = f.Name, size = f.Length,
                    uploadedAt = f.LastWriteTimeUtc.ToString("o")
                })
            });
        });

        app.MapPost("/api/desktop/saves", async (HttpRequest req) =>
        {
            if (Caller(req)?.DiscordId is not { } owner) return Results.Unauthorized();
            return await StoreFileAsync(req, Path.Combine(SavesOf(owner), Guid.NewGuid().ToString("N")));
        });

        app.MapGet("/api/desktop/saves/{id}/download", (string id, HttpRequest req) =>
        {
            if (Caller(req)?.DiscordId is not { } owner) return Results.Unauthorized();
            var folder = Path.Combine(SavesOf(owner), id);
            var file = Directory.Exists(folder) ? Directory.GetFiles(folder).FirstOrDefault() : null;
            return file == null ? Results.NotFound() : Results.File(file, "application/octet-stream", Path.GetFileName(file));
        });

        app.MapDelete("/api/desktop/saves/{id}", (string id, HttpRequest req) =>
        {
            if (Caller(req)?.DiscordId is not { } owner) return Results.Unauthorized();
            var folder = Path.Combine(SavesOf(owner), id);
            if (!Directory.Exists(folder)) return Results.NotFound();
            Directory.Delete(folder, true);
            return Results.Ok();
        });

        return app;
    }
}
