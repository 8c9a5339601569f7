namespace SupportHelper;

public static class AppConfig
{
    /// <summary>
    /// Basis-URL des Bot-HTTP-Servers: SUPPORTHELPER_BOT_URL, sonst http://localhost:5080.
    /// Read on every call, so a changed variable takes effect at once.
    /// </summary>
    public static string BotApiBaseUrl =>
        Environment.GetEnvironmentVariable("SUPPORTHELPER_BOT_URL") is { Length: > 0 } url ? url : "http://localhost:5080";
}
