using System.IO;
using System.Reflection;

namespace Gesher.Setup;

/// <summary>
/// What each answer to "a copy is already here" means. Kept out of the window so it can be
/// checked on a machine with nothing installed, where the installed version is null.
/// </summary>
public sealed record SetupChoice(SetupAction Action, string Label, string Description, bool NeedsConfirm);

public static class SetupLogic
{
    /// <summary>
    /// Pads missing version parts with zero, so that 1.2.3 and 1.2.3.0 compare as equal.
    /// </summary>
    public static Version Normalize(Version v) => new(v.Major, v.Minor, Math.Max(v.Build, 0), Math.Max(v.Revision, 0));

    public static InstallRelation Relate(Version? installed, Version setup)
    {
        if (installed == null) return InstallRelation.NotInstalled;
        // Both sides are padded first, since Version treats a missing part as -1, so 1.2.3 would
        // otherwise count as lower than 1.2.3.0.
        var have = Normalize(installed);
        var to = Normalize(setup);
        return to == have ? InstallRelation.Same : to > have ? InstallRelation.Newer : InstallRelation.Older;
    }

    /// <summary>
    /// The choices worth offering for this combination. Every label says what it does, so a
    /// hidden and a visible option cannot go out of step.
    /// </summary>
    public static IReadOnlyList<SetupChoice> Offer(InstallRelation relation, Version setup, Version? installed, bool installedByMsi = false)
    {
        string to = Normalize(setup).ToString(3);
        // With nothing installed this is empty, which only the NotInstalled branch meets, and that
        // branch shows no installed version.
        string have = installed == null ? "" : Normalize(installed).ToString(3);
        var remove = new SetupChoice(SetupAction.Uninstall, "Uninstall", "Remove Gesher from this PC. Your saved data (vault and settings) is kept.", true);
        var list = new List<SetupChoice>();
        switch (relation)
        {
            case InstallRelation.NotInstalled:
                list.Add(new SetupChoice(SetupAction.Install, $"Install Gesher {to}", "Installs for your account only. No administrator rights needed.", false));
                // Returns early so a fresh install never offers Uninstall, whatever installedByMsi
                // says.
                return list;
            case InstallRelation.Newer:
                list.Add(new SetupChoice(SetupAction.Update, $"Update to {to}", $"You have {have}. Your sign-in and saved data are kept.", false));
                break;
            case InstallRelation.Same:
                list.Add(new SetupChoice(SetupAction.Reinstall, $"Reinstall {to}", "Puts the program files back and sets up the shortcuts again.", false));
                list.Add(new SetupChoice(SetupAction.Repair, "Repair", "Puts back missing or damaged program files and keeps the shortcut choices you made.", false));
                break;
            case InstallRelation.Older:
                list.Add(new SetupChoice(SetupAction.InstallOlder, $"Install the older {to}", $"You have {have}, which is newer. Your saved data is kept, but a newer version may have changed it.", true));
                break;
        }
        // One owner per install (#424): when this PC got Gesher through the
        // MSI, the in-app control is removed and the answer is Add or Remove
        // Programs. Repairing and reinstalling stay here.
        if (!installedByMsi) list.Add(remove);
        return list;
    }

    /// <summary>The words shown before a choice that needs a second answer, or null.</summary>
    public static (string title, string body, string actionLabel)? Confirmation(SetupChoice choice, Version setup, Version? installed)
    {
        switch (choice.Action)
        {
            case SetupAction.InstallOlder:
                // The installed ?? setup fallback keeps this from throwing on null, though then
                // both numbers shown are the setup's own.
                string body = $"You have Gesher {Normalize(installed ?? setup).ToString(3)}. This setup file is Gesher {Normalize(setup).ToString(3)}, which is older.\n\nYour saved data is kept, but the newer version may have changed it in a way the older one does not understand. Install the older version only if you need to.";
                return ("Install an older version?", body, "Install older version");
            case SetupAction.Uninstall:
                return ("Remove Gesher?", "Gesher, its shortcuts, its Start with Windows entry and its Add/Remove entry will be removed from this PC.\n\nYour saved data is not removed: your vault, accounts and settings stay in " + DataFolder() + ". Delete that folder yourself if you want it gone too.", "Uninstall");
            default:
                return null;
        }
    }

    /// <summary>
    /// What lives outside the folder we remove: the sign-in, the vault and the settings.
    /// </summary>
    public static string DataFolder(string? localAppData = null) =>
        Path.Combine(localAppData ?? Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Gesher");

    /// <summary>
    /// Why a folder cannot be the install folder, or null when it can. A folder that
    /// already holds Gesher is welcome; one with other files in it is refused, because
    /// removing ours from it later would be looking for trouble.
    /// </summary>
    public static string? ValidateTarget(string? path, string? dataFolder = null)
    {
        if (string.IsNullOrWhiteSpace(path)) return "Choose a folder.";
        string full;
        // GetFullPath rejects malformed input first, so the later checks only ever see a path it
        // could resolve.
        try { full = Path.GetFullPath(path.Trim()); }
        catch (Exception e) when (e is ArgumentException or NotSupportedException or PathTooLongException) { return "That is not a valid folder path."; }
        // GetPathRoot alone calls "..\Gesher" a drive and joins the two silently.
        if (!Path.IsPathFullyQualified(path.Trim())) return "Type the full path, for example C:\\Gesher.";
        // A drive root is refused: 'C:\' and 'C:' both trim to 'C:', so neither gets through.
        if (Path.GetPathRoot(full)?.TrimEnd('\\') == full.TrimEnd('\\')) return "Choose a folder, not a whole drive.";
        // Both sides end in one backslash so that "Gesher2" does not match as a child of "Gesher",
        // while a match either way refuses a folder inside the data folder and one that contains
        // it.
        string data = Path.GetFullPath(dataFolder ?? DataFolder()).TrimEnd('\\') + '\\';
        string t = full.TrimEnd('\\') + '\\';
        if (t.StartsWith(data, StringComparison.OrdinalIgnoreCase) || data.StartsWith(t, StringComparison.OrdinalIgnoreCase)) return "That folder holds your saved data or contains it. Choose another folder for the program.";
        if (File.Exists(full)) return "That is a file, not a folder.";
        // An existing Gesher.exe lets a folder through even if it also holds other files; a
        // missing folder passes, to be created later.
        if (Directory.Exists(full) && !File.Exists(Path.Combine(full, "Gesher.exe")) && Directory.EnumerateFileSystemEntries(full).Any()) return "That folder already has other files in it. Choose an empty folder or a new one.";
        return null;
    }

    /// <summary>The license text embedded in this assembly, or null when it is missing.</summary>
    public static Stream? LicenseRtf() => Assembly.GetExecutingAssembly().GetManifestResourceStream("license.rtf");

    /// <summary>
    /// The product code of a Windows Installer record for Gesher in the current user's
    /// Uninstall key, or null.
    /// </summary>
    public static string? FindMsiProduct(string regBase = "Software")
    {
        try
        {
            using var root = Microsoft.Win32.Registry.CurrentUser.OpenSubKey($@"{regBase}\Microsoft\Windows\CurrentVersion\Uninstall");
            if (root == null) return null;
            // Only keys named with a leading brace are read, since Windows Installer records are
            // keyed by their product code GUID.
            foreach (string id in root.GetSubKeyNames())
                if (id.StartsWith('{'))
                    using (var k = root.OpenSubKey(id))
                        if (k?.GetValue("WindowsInstaller") is 1
                            && string.Equals(k.GetValue("DisplayName") as string, "Gesher", StringComparison.OrdinalIgnoreCase))
                            return id;
        }
        catch (Exception e) when (e is System.Security.SecurityException or UnauthorizedAccessException or IOException) { }
        return null;
    }
}
