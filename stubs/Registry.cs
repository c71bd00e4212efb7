// Stand-in for the Windows registry (Microsoft.Win32.Registry), compiled into
// Welrovel.Maintenance only when it is not built on Windows. A key is a folder under
// ~/.registry/HKEY_LOCAL_MACHINE, and "\" in a key path separates folders.
namespace Microsoft.Win32;

internal static class Registry
{
    public static readonly RegistryKey LocalMachine = new(Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".registry", "HKEY_LOCAL_MACHINE"));
}

internal sealed class RegistryKey(string directory)
{
    public void DeleteSubKeyTree(string subkey, bool throwOnMissingSubKey)
    {
        var path = Path.Combine(directory, subkey.Replace('\\', Path.DirectorySeparatorChar));
        if (Directory.Exists(path))
            Directory.Delete(path, recursive: true);
        else if (throwOnMissingSubKey)
            throw new ArgumentException("The registry key does not exist: " + subkey, nameof(subkey));
    }
}
