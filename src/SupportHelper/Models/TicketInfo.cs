/*
 * Holds one support ticket as raw string fields and derives display values from them on every
 * read: German labels for status, category and game codes, a reformatted creation time, and flags
 * for crash tickets and upload eligibility. Changing a raw field changes the derived values at
 * once.
 */
using System;

namespace SupportHelper.Models;

public class TicketInfo
{
    public string TicketId { get; set; } = string.Empty;
    /// <summary>
    /// The derived properties read TicketStatus, not this field.
    /// </summary>
    public string Status { get; set; } = string.Empty;
    public string TicketStatus { get; set; } = string.Empty;
    public string TicketCategory { get; set; } = string.Empty;
    public string TicketGame { get; set; } = string.Empty;
    public string TicketPlatform { get; set; } = string.Empty;
    public string CreatedAt { get; set; } = string.Empty;

    /// <summary>
    /// Codes not listed fall through to the raw value, so an unknown code such as "open" is shown
    /// as "open".
    /// </summary>
    public string StatusBadge => TicketStatus switch
    {
        "in-progress" => "In Bearbeitung",
        "waiting-for-user" => "Warte auf Antwort",
        "done" => "Erledigt",
        "rejected" => "Abgelehnt",
        "not-reproducible" => "Nicht reproduzierbar",
        "qa-review" => "QA Review",
        "developer-needed" => "Entwickler benötigt",
        "not-assigned" => "Nicht zugewiesen",
        _ => TicketStatus
    };

    public string CategoryLabel => TicketCategory switch
    {
        "crashes" => "Absturz",
        "vehicle" => "Fahrzeug",
        "map" => "Karte",
        "ui-ux" => "UI/UX",
        "savegames" => "Spielstand",
        "dlcs-xbox-console" => "DLC / Konsole",
        "other" => "Sonstiges",
        _ => TicketCategory
    };

    public string GameLabel => TicketGame switch
    {
        "cts-2026" => "City Transport Simulator 2026",
        "citydriver" => "City Driver",
        _ => TicketGame
    };

    /// <summary>
    /// Parsing follows the current culture; if it fails, the raw string is returned unchanged.
    /// </summary>
    public string CreatedAtFormatted =>
        DateTime.TryParse(CreatedAt, out var dt) ? dt.ToString("dd.MM.yyyy HH:mm") : CreatedAt;

    public bool IsCrashTicket => TicketCategory == "crashes";

    /// <summary>
    /// Only the three closed statuses block uploads; every other value, including an empty one,
    /// counts as uploadable.
    /// </summary>
    public bool IsUploadable => TicketStatus switch
    {
        "done" or "rejected" or "not-reproducible" => false,
        _ => true
    };

    public bool IsNotUploadable => !IsUploadable;
}
