namespace Welrovel.Shared;

/// <summary>
/// Interface language. System is no override: the system language decides.
/// </summary>
public enum AppLanguage
{
    System,
    English,
    Russian,
    Arabic,
    Chinese
}
