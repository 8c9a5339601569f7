using System.Text.Json;

namespace SupportHelper.Services;

/// <summary>Der gespeicherte Discord-Login.</summary>
public class AuthData
{
    public string Id { get; set; } = string.Empty;
}

/// <summary>
/// Liest den gespeicherten Discord-Login aus %LOCALAPPDATA%\SupportHelper\auth.json
/// (<c>{"id": "&lt;discord user id&gt;"}</c>). Discord sign-in itself is not part of this
/// library; the file stands in for it and is written by hand (see README).
/// </summary>
public static class AuthStorageService
{
    private static string FilePath => Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "SupportHelper", "auth.json");

    /// <summary>Null where no login is stored or the file can't be read.</summary>
    public static AuthData? Load()
    {
        try
        {
            return JsonSerializer.Deserialize<AuthData>(File.ReadAllText(FilePath),
                new JsonSerializerOptions(JsonSerializerDefaults.Web));
        }
        catch { return null; }
    }
}
