using System.IO;

namespace Gesher.Setup;

/// <summary>
/// What the command line asks of the setup window. A null SourceExe means the running file.
/// </summary>
public sealed record Options(string Target, string? SourceExe = null, bool Update = false, bool NoLaunch = false)
{
    /// <summary>Reads --target, --source, --update and --no-launch; other words are passed over.</summary>
    public static Options Parse(IReadOnlyList<string> args)
    {
        // A per-user program folder, outside the data folder that SetupLogic.DataFolder names.
        var o = new Options(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Programs", "Gesher"));
        for (int i = 0; i < args.Count; i++)
            switch (args[i])
            {
                case "--target" when i + 1 < args.Count: o = o with { Target = args[++i] }; break;
                case "--source" when i + 1 < args.Count: o = o with { SourceExe = args[++i] }; break;
                case "--update": o = o with { Update = true }; break;
                case "--no-launch": o = o with { NoLaunch = true }; break;
            }
        return o;
    }
}
