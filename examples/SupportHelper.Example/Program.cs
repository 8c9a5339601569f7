// Example caller: lists the stored player's tickets and save backups; given a ticket id, attaches
// PC specs, the newest log and the newest crash report to that ticket.
using SupportHelper.Services;

foreach (var t in await BotApiService.GetMyTicketsAsync())
    Console.WriteLine($"{t.TicketId}  {t.StatusBadge}  {t.CategoryLabel}  {t.GameLabel}  {t.CreatedAtFormatted}  " +
                      (t.IsUploadable ? "Uploads erlaubt" : "Uploads gesperrt"));

foreach (var s in await BotApiService.GetSaveBackupsAsync())
    Console.WriteLine($"{s.FileName}  {s.Size} Bytes  {s.UploadedAt}");

if (args.Length > 0)
{
    Console.WriteLine("PC-Specs: " + (await BotApiService.UploadPcSpecsAsync(args[0])).Message);
    Console.WriteLine("Log: " + (await BotApiService.UploadLatestLogAsync(args[0])).Message);
    Console.WriteLine("Crash-Report: " + (await BotApiService.UploadLatestCrashAsync(args[0])).Message);
}
