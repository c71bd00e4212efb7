/*
 * Holds the install folder and whether to remove app data.
 */
namespace Welrovel.Maintenance;

internal sealed class MaintenanceOptions
{
    public string? InstallDirectory { get; init; }

    public bool RemoveAppData { get; init; }
}
