/*
 * Runs the built maintenance tool as a child process against a temporary home holding a desktop
 * shortcut, two uninstall keys, app data and an install folder, then checks what it printed and
 * what it removed. Each test gets its own root, built in the constructor and deleted in Dispose,
 * with HOME, TMPDIR and PATH redirected into it.
 */
using System.Diagnostics;

namespace Welrovel.Tests;

// Runs the built Welrovel.Maintenance as a child process in a temporary home, with stubs/ first
// on PATH, as the README's start command does.
public sealed class UninstallEngineTests : IDisposable
{
    private const string UninstallKeys = ".registry/HKEY_LOCAL_MACHINE/Software/Microsoft/Windows/CurrentVersion/Uninstall";

    private readonly string _root = Directory.CreateTempSubdirectory("welrovel-").FullName;

    private string Home => Path.Combine(_root, "home");
    private string Install => Path.Combine(_root, "install");
    private string Temp => Path.Combine(_root, "tmp");
    private string Shortcut => Path.Combine(Home, "Desktop", "Welrovel VPN.lnk");
    private string AppData => Path.Combine(Home, ".local", "share", "Welrovel");
    /// <summary>
    /// The two subkeys the uninstall is expected to delete; their parent Uninstall folder must
    /// survive.
    /// </summary>
    private string[] Keys => [Path.Combine(Home, UninstallKeys, "Welrovel"), Path.Combine(Home, UninstallKeys, "{A4D3E68F-A4D6-41D1-BE03-36EBB28BCAEB}_is1")];

    public UninstallEngineTests()
    {
        // The cast gives the collection expression a type, so Keys can be spread into it.
        foreach (var folder in (string[])[Path.Combine(Home, "Desktop"), AppData, Install, Temp, Path.Combine(_root, "work"), .. Keys])
            Directory.CreateDirectory(folder);
        File.WriteAllText(Shortcut, "");
        File.WriteAllText(Path.Combine(Install, "Welrovel.exe"), "");
    }

    public void Dispose() => Directory.Delete(_root, recursive: true);

    [Fact]
    public void UninstallWithAppDataRemovesEverythingAndTheFolderAfterExit()
    {
        // A running process with this name must be ended by the uninstall, since sleep 60 would
        // otherwise outlive the five-second wait below.
        var sleeper = Path.Combine(_root, "brisaxray");
        File.Copy("/bin/sleep", sleeper);
        using var running = Process.Start(sleeper, "60");

        var (exitCode, output, _) = RunMaintenance(Install, "--remove-app-data");

        Assert.Equal(0, exitCode);
        Assert.Equal(
        [
            "10% Закрываем запущенные процессы Welrovel VPN...",
            "30% Удаляем ярлыки...",
            "55% Убираем запись из списка установленных приложений...",
            "72% Удаляем локальные данные Welrovel VPN...",
            "88% Удаляем файлы приложения...",
            "100% Welrovel VPN удалён."
        ], output.Split('\n', StringSplitOptions.RemoveEmptyEntries));
        Assert.True(running.WaitForExit(5_000));
        Assert.False(File.Exists(Shortcut));
        Assert.All(Keys, key => Assert.False(Directory.Exists(key)));
        Assert.True(Directory.Exists(Path.Combine(Home, UninstallKeys)));
        Assert.False(Directory.Exists(AppData));
        // The install folder and any file left in TMPDIR are expected to disappear only after the
        // tool has exited, so this polls for up to about ten seconds.
        Assert.True(WaitUntil(() => !Directory.Exists(Install) && Directory.GetFiles(Temp).Length == 0));
    }

    [Fact]
    public void UninstallWithoutAppDataKeepsIt()
    {
        var (exitCode, output, _) = RunMaintenance(Install);

        Assert.Equal(0, exitCode);
        // Without the flag, the app data step at 72% is skipped entirely.
        Assert.DoesNotContain("72%", output);
        Assert.True(Directory.Exists(AppData));
        Assert.True(WaitUntil(() => !Directory.Exists(Install)));
    }

    [Theory]
    [InlineData(" ", "The value cannot be an empty string or composed entirely of whitespace.")]
    [InlineData("/", "Небезопасная папка удаления: /")]
    public void UnsafeInstallDirectoryIsRefusedBeforeAnythingIsDeleted(string installDirectory, string message)
    {
        var (exitCode, output, error) = RunMaintenance(installDirectory, "--remove-app-data");

        Assert.Equal(1, exitCode);
        // No stdout at all: the directory is refused before the first progress line, and nothing
        // checked below is touched.
        Assert.Equal("", output);
        Assert.Contains(message, error);
        Assert.True(File.Exists(Shortcut));
        Assert.All(Keys, key => Assert.True(Directory.Exists(key)));
        Assert.True(Directory.Exists(AppData));
        Assert.Empty(Directory.GetFiles(Temp));
    }

    private (int ExitCode, string Output, string Error) RunMaintenance(params string[] arguments)
    {
        var start = new ProcessStartInfo("dotnet")
        {
            WorkingDirectory = Path.Combine(_root, "work"),
            RedirectStandardOutput = true,
            RedirectStandardError = true
        };
        start.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "Welrovel.Maintenance.dll"));
        foreach (var argument in arguments)
            start.ArgumentList.Add(argument);
        // With the XDG variables gone, .NET folder lookups in the child fall back to paths under
        // HOME, such as .local/share for the app data.
        foreach (var name in start.Environment.Keys.Where(name => name.StartsWith("XDG_", StringComparison.Ordinal)).ToList())
            start.Environment.Remove(name);
        // HOME also roots the .registry tree the keys live in, and TMPDIR sets the child's
        // temporary folder.
        start.Environment["HOME"] = Home;
        start.Environment["TMPDIR"] = Temp;
        start.Environment["PATH"] = StubsFolder() + Path.PathSeparator + Environment.GetEnvironmentVariable("PATH");

        using var process = Process.Start(start)!;
        // Stderr is drained asynchronously while stdout is read, so a child filling one pipe
        // cannot block while the other is being waited on.
        var error = process.StandardError.ReadToEndAsync();
        var output = process.StandardOutput.ReadToEnd();
        process.WaitForExit();
        return (process.ExitCode, output, error.Result);
    }

    private static string StubsFolder()
    {
        // Walks up from the test output folder to the first ancestor that contains stubs.
        var folder = new DirectoryInfo(AppContext.BaseDirectory);
        while (!Directory.Exists(Path.Combine(folder.FullName, "stubs")))
            folder = folder.Parent!;
        return Path.Combine(folder.FullName, "stubs");
    }

    private static bool WaitUntil(Func<bool> condition)
    {
        // Up to 100 checks 100 ms apart, then one last check whose result is returned.
        for (var i = 0; i < 100 && !condition(); i++)
            Thread.Sleep(100);
        return condition();
    }
}
