using System.Globalization;

// BotApiService keeps its Discord key in static state, and the tests point environment variables
// at their own folders, so no two tests run at once.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SupportHelper.Tests;

/// <summary>A LocalApplicationData of the test's own (on Linux it follows XDG_DATA_HOME).</summary>
public static class TestHome
{
    public static string Create(string? discordId = null)
    {
        CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
        var home = Directory.CreateTempSubdirectory("supporthelper-").FullName;
        Environment.SetEnvironmentVariable("XDG_DATA_HOME", home);
        if (discordId != null) Login(home, discordId);
        return home;
    }

    public static void Login(string home, string discordId)
    {
        Directory.CreateDirectory(Path.Combine(home, "SupportHelper"));
        File.WriteAllText(Path.Combine(home, "SupportHelper", "auth.json"), $$"""{"id": "{{discordId}}"}""");
    }

    /// <summary>
    /// CTS2026 with two saves, two logs and a text file, two crash reports; the second of each
    /// is the newer one.
    /// </summary>
    public static string GameFolder(string home)
    {
        var root = Path.Combine(home, "CTS2026");
        Write(Path.Combine(root, "Saves", "old.sav"), new byte[100], 1);
        Write(Path.Combine(root, "Saves", "new.sav"), new byte[1572864], 2);
        Write(Path.Combine(root, "Logs", "old.log"), "alt"u8.ToArray(), 1);
        Write(Path.Combine(root, "Logs", "new.log"), "neu"u8.ToArray(), 2);
        Write(Path.Combine(root, "Logs", "notes.txt"), new byte[1], 3);
        Write(Path.Combine(root, "Crashes", "crash-old", "dump.dmp"), new byte[10], 1);
        Directory.SetLastWriteTimeUtc(Path.Combine(root, "Crashes", "crash-old"), new DateTime(2026, 1, 1, 12, 0, 0));
        Write(Path.Combine(root, "Crashes", "crash-new", "dump.dmp"), new byte[1000], 2);
        Write(Path.Combine(root, "Crashes", "crash-new", "info.txt"), new byte[1048], 2);
        Directory.SetLastWriteTimeUtc(Path.Combine(root, "Crashes", "crash-new"), new DateTime(2026, 1, 2, 12, 0, 0));
        return root;
    }

    private static void Write(string path, byte[] content, int day)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(path)!);
        File.WriteAllBytes(path, content);
        File.SetLastWriteTimeUtc(path, new DateTime(2026, 1, day, 12, 0, 0));
    }
}
