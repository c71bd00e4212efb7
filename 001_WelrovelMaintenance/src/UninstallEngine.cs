/*
 * Removes an installed copy of the app. Uninstall checks the install folder, stops related
 * processes, deletes shortcuts and both uninstall registry entries, and optionally deletes the
 * local data folder. It then hands removal of the install folder to a detached cmd script. Each
 * stage reports a fixed percentage through an optional progress sink, and the order matters
 * because files held by running processes can't be deleted.
 */
using System.Diagnostics;
using Microsoft.Win32;

namespace Welrovel.Maintenance;

internal static class UninstallEngine
{
    private const string UninstallRegistryPath = @"Software\Microsoft\Windows\CurrentVersion\Uninstall\Welrovel";
    private const string InnoUninstallRegistryPath = @"Software\Microsoft\Windows\CurrentVersion\Uninstall\{A4D3E68F-A4D6-41D1-BE03-36EBB28BCAEB}_is1";
    public static void Uninstall(MaintenanceOptions options, IProgress<UninstallProgress>? progress)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(options.InstallDirectory);

        var installRoot = Path.GetFullPath(options.InstallDirectory);
        // The path is made absolute first, so relative input is judged as a full path, and a bare
        // drive root is refused before anything is touched.
        EnsureSafeInstallRoot(installRoot);

        Report(progress, "Закрываем запущенные процессы Welrovel VPN...", 10);
        StopProcesses("Welrovel");
        StopProcesses("Welrovel.Maintenance");
        StopProcesses("brisaxray");

        Report(progress, "Удаляем ярлыки...", 30);
        DeleteIfExists(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory), "Welrovel VPN.lnk"));
        DeleteIfExists(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonPrograms), "Welrovel VPN.lnk"));
        DeleteIfExists(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonPrograms), "Welrovel VPN", "Welrovel VPN.lnk"));
        DeleteIfExists(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonPrograms), "Welrovel VPN", "Удалить Welrovel VPN.lnk"));
        DeleteDirectoryIfExists(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonPrograms), "Welrovel VPN"));

        Report(progress, "Убираем запись из списка установленных приложений...", 55);
        // With throwOnMissingSubKey false, an absent key is skipped, so a repeated run still
        // succeeds; both keys live under LocalMachine.
        Registry.LocalMachine.DeleteSubKeyTree(UninstallRegistryPath, throwOnMissingSubKey: false);
        Registry.LocalMachine.DeleteSubKeyTree(InnoUninstallRegistryPath, throwOnMissingSubKey: false);

        if (options.RemoveAppData)
        {
            Report(progress, "Удаляем локальные данные Welrovel VPN...", 72);
            DeleteDirectoryIfExists(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Welrovel"));
        }

        Report(progress, "Удаляем файлы приложения...", 88);
        ScheduleDirectoryDeletion(installRoot);

        // 100 is reported before the folder is actually gone, since the script removes it a few
        // seconds later.
        Report(progress, "Welrovel VPN удалён.", 100);
    }

    private static void ScheduleDirectoryDeletion(string installRoot)
    {
        // The N-format GUID gives each script a unique name in the temp folder.
        var script = Path.Combine(Path.GetTempPath(), $"Welrovel-Uninstall-{Guid.NewGuid():N}.cmd");
        // Four pings to localhost delay rmdir about three seconds. Percent signs are doubled
        // because cmd expands %name% in batch files, so C:\a%b% stays literal. The last line
        // deletes the script itself through %~f0.
        var body = new[]
        {
            "@echo off",
            "ping 127.0.0.1 -n 4 > nul",
            $"rmdir /s /q \"{installRoot.Replace("%", "%%")}\"",
            "del \"%~f0\""
        };

        File.WriteAllLines(script, body);
        // The script is not waited on and keeps running after this process exits.
        Process.Start(new ProcessStartInfo
        {
            FileName = "cmd.exe",
            Arguments = $"/c \"{script}\"",
            UseShellExecute = false,
            CreateNoWindow = true,
            WindowStyle = ProcessWindowStyle.Hidden
        });
    }

    private static void StopProcesses(string processName)
    {
        foreach (var process in Process.GetProcessesByName(processName))
        {
            try
            {
                process.Kill(entireProcessTree: true);
                // The wait is capped at five seconds; any failure, such as a process that already
                // exited, is swallowed so one process can't stop the uninstall.
                process.WaitForExit(5_000);
            }
            catch
            {
            }
            finally
            {
                // This runs in finally so the handle is released even when Kill throws.
                process.Dispose();
            }
        }
    }

    private static void DeleteIfExists(string path)
    {
        if (File.Exists(path))
            File.Delete(path);
    }

    private static void DeleteDirectoryIfExists(string path)
    {
        if (Directory.Exists(path))
            Directory.Delete(path, recursive: true);
    }

    private static void EnsureSafeInstallRoot(string installRoot)
    {
        // For C:\Program Files\Welrovel the root is C:\ and the check passes, while for C:\ itself
        // the root equals the path and it throws.
        var root = Path.GetPathRoot(installRoot);
        if (string.IsNullOrWhiteSpace(root) || string.Equals(root, installRoot, StringComparison.OrdinalIgnoreCase))
            throw new InvalidOperationException("Небезопасная папка удаления: " + installRoot);
    }

    private static void Report(IProgress<UninstallProgress>? progress, string message, int percent)
    {
        // Callers may pass null to skip reporting, and the percentage is clamped to the range 0 to
        // 100.
        progress?.Report(new UninstallProgress(message, Math.Clamp(percent, 0, 100)));
    }
}
