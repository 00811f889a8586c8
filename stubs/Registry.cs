// A stand-in for the Windows registry, which these Linux machines lack: keys and values held in
// memory, names compared without case as Windows does. Compiled into the test project alone,
// where it wins over the framework's type; the program uses the real registry.
namespace Microsoft.Win32;

public static class Registry
{
    public static RegistryKey CurrentUser { get; } = new();
}

public sealed class RegistryKey : IDisposable
{
    private readonly Dictionary<string, RegistryKey> keys = new(StringComparer.OrdinalIgnoreCase);
    private readonly Dictionary<string, object> values = new(StringComparer.OrdinalIgnoreCase);

    /// <summary>Opens the key at a backslash path below this one, creating what is missing.</summary>
    public RegistryKey CreateSubKey(string name)
    {
        var key = this;
        foreach (string part in name.Split('\\', StringSplitOptions.RemoveEmptyEntries))
            key = key.keys.TryGetValue(part, out var k) ? k : key.keys[part] = new();
        return key;
    }

    public RegistryKey? OpenSubKey(string name)
    {
        RegistryKey? key = this;
        foreach (string part in name.Split('\\', StringSplitOptions.RemoveEmptyEntries))
            if (!key.keys.TryGetValue(part, out key)) return null;
        return key;
    }

    public string[] GetSubKeyNames() => [.. keys.Keys];

    public object? GetValue(string name) => values.GetValueOrDefault(name);

    public void SetValue(string name, object value) => values[name] = value;

    public void Dispose() { }
}
