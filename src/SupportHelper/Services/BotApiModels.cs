namespace SupportHelper.Services;

// Wire types of the bot's api/desktop/* endpoints (JSON in camelCase).

public record DesktopAuthRequest
{
    public string? DiscordId { get; init; }
    public string? TicketId { get; init; }
}

/// <summary>ExpiresIn in seconds.</summary>
public record DesktopAuthResponse(string Key, int ExpiresIn);

public record MyTicketsResponse(List<DesktopTicket> Tickets);

public record DesktopTicket(string TicketId, string Status, string TicketStatus, string TicketCategory,
    string TicketGame, string TicketPlatform, string CreatedAt);

public record SaveBackupsResponse(List<DesktopSave> Saves);

public record DesktopSave(string Id, string FileName, long Size, string UploadedAt);
