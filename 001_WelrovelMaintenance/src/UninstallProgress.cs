/*
 * One uninstall progress report: a step message and its percent.
 */
namespace Welrovel.Maintenance;

internal sealed record UninstallProgress(string Message, int Percent);
