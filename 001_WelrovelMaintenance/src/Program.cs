namespace Welrovel.Maintenance;

internal static class Program
{
    private const string RemoveAppDataOption = "--remove-app-data";

    private static int Main(string[] args)
    {
        if (args.Length is 0 or > 2 || (args.Length == 2 && args[1] != RemoveAppDataOption))
        {
            Console.Error.WriteLine($"Usage: Welrovel.Maintenance <install directory> [{RemoveAppDataOption}]");
            return 1;
        }

        try
        {
            var options = new MaintenanceOptions { InstallDirectory = args[0], RemoveAppData = args.Length == 2 };
            UninstallEngine.Uninstall(options, new ConsoleProgress());
            return 0;
        }
        catch (Exception ex)
        {
            Console.Error.WriteLine(ex.Message);
            return 1;
        }
    }

    // Progress<T> posts each report to the thread pool; this one prints it before Report returns,
    // so the lines come out in order and before the process exits.
    private sealed class ConsoleProgress : IProgress<UninstallProgress>
    {
        public void Report(UninstallProgress value) => Console.WriteLine($"{value.Percent}% {value.Message}");
    }
}
