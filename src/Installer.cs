using System.Diagnostics;
using System.IO;
using System.IO.Compression;

namespace Gesher.Setup;

/// <summary>Puts the payload's Gesher into the install folder, reads its version and starts it.</summary>
public static class Installer
{
    /// <summary>The file version of the installed Gesher.exe, or null when there is none.</summary>
    public static Version? InstalledVersion(string target)
    {
        string exe = Path.Combine(target, "Gesher.exe");
        if (!File.Exists(exe)) return null;
        var v = FileVersionInfo.GetVersionInfo(exe);
        return new Version(v.FileMajorPart, v.FileMinorPart, v.FileBuildPart, v.FilePrivatePart);
    }

    /// <summary>
    /// Unpacks the payload into a new folder beside the target, then puts it in the target's
    /// place. On any failure the new folder is removed and the earlier install is left as it was.
    /// </summary>
    public static void Install(Options o, Action<double, string> progress)
    {
        var p = Payload.Read(o.SourceExe ?? Environment.ProcessPath) ?? throw new InvalidDataException("This file has no Gesher inside it.");
        string target = Path.TrimEndingDirectorySeparator(Path.GetFullPath(o.Target));
        string stamp = Guid.NewGuid().ToString("N")[..8];
        string fresh = $"{target}.new-{stamp}", old = $"{target}.old-{stamp}";
        try
        {
            var zip = new byte[p.ZipLength];
            using (var f = File.OpenRead(p.Path)) { f.Position = p.ZipOffset; f.ReadExactly(zip); }
            using (var archive = new ZipArchive(new MemoryStream(zip)))
            {
                int done = 0;
                foreach (var e in archive.Entries)
                {
                    string to = Path.Combine(fresh, e.FullName);
                    Directory.CreateDirectory(Path.GetDirectoryName(to)!);
                    if (e.Name != "") e.ExtractToFile(to);
                    progress((double)++done / archive.Entries.Count, $"Copying {e.FullName}");
                }
            }
            if (Directory.Exists(target)) Directory.Move(target, old);
            try { Directory.Move(fresh, target); }
            catch { if (Directory.Exists(old)) Directory.Move(old, target); throw; }
        }
        catch
        {
            if (Directory.Exists(fresh)) Directory.Delete(fresh, true);
            throw;
        }
        if (Directory.Exists(old)) Directory.Delete(old, true);
        AddShortcut(target);
    }

    /// <summary>Gesher.lnk in the Start menu, through WScript.Shell; passed over where there is no such object.</summary>
    private static void AddShortcut(string target)
    {
        if (!OperatingSystem.IsWindows() || Type.GetTypeFromProgID("WScript.Shell") is not Type type) return;
        dynamic shell = Activator.CreateInstance(type)!;
        var link = shell.CreateShortcut(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Programs), "Gesher.lnk"));
        link.TargetPath = Path.Combine(target, "Gesher.exe");
        link.WorkingDirectory = target;
        link.Save();
    }

    /// <summary>Starts the installed Gesher in its own folder.</summary>
    public static void Launch(string target) =>
        Process.Start(new ProcessStartInfo(Path.Combine(target, "Gesher.exe")) { WorkingDirectory = target })?.Dispose();
}
