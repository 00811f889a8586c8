/*
 * Exercises the setup end to end: the packaging script builds one setup file from a small app
 * folder, and the tests read its payload back and install it into fresh temporary targets. The
 * tests check that the payload's version matches the test assembly's own file version. They check
 * that installing twice over the same target leaves one clean folder, and that a damaged zip makes
 * Install throw while the earlier install stays byte for byte as it was.
 */
using System.Diagnostics;

namespace Gesher.Setup.Tests;

public class InstallTests
{
    // Publishing the setup program takes a while, so the tests share one setup file.
    private static readonly Lazy<string> Setup = new(MakeSetup);

    /// <summary>A setup file made by tools/make-setup.ps1 from an app folder with a versioned Gesher.exe.</summary>
    private static string MakeSetup()
    {
        // Climbs up from the build output until it finds the folder holding Gesher.slnx, the root
        // that the script path is relative to.
        string repo = AppContext.BaseDirectory;
        while (!File.Exists(Path.Combine(repo, "Gesher.slnx"))) repo = Path.GetDirectoryName(repo)!;
        string app = Directory.CreateTempSubdirectory().FullName, setup = Path.Combine(Directory.CreateTempSubdirectory().FullName, "Gesher-Setup.exe");
        // The test assembly is used as Gesher.exe, so its file version is known and can be
        // compared with the payload's version string.
        File.Copy(typeof(InstallTests).Assembly.Location, Path.Combine(app, "Gesher.exe"));
        Directory.CreateDirectory(Path.Combine(app, "data"));
        File.WriteAllText(Path.Combine(app, "data", "notes.txt"), "notes");
        var run = Process.Start(new ProcessStartInfo("dotnet", ["pwsh", "tools/make-setup.ps1", "-App", app, "-Out", setup]) { WorkingDirectory = repo })!;
        run.WaitForExit();
        // A nonzero exit fails whichever test first reads Setup.Value, since the Lazy runs
        // MakeSetup there.
        Assert.Equal(0, run.ExitCode);
        return setup;
    }

    /// <summary>
    /// Each target gets its own temporary parent, so the sibling-folder checks see only what
    /// Install leaves beside it.
    /// </summary>
    private static string NewTarget() => Path.Combine(Directory.CreateTempSubdirectory().FullName, "Gesher");

    [Fact]
    public void SetupFileInstallsIntoAnEmptyTargetAndOverItself()
    {
        var info = Payload.Read(Setup.Value)!;
        var fileVersion = FileVersionInfo.GetVersionInfo(typeof(InstallTests).Assembly.Location).FileVersion;
        Assert.Equal(fileVersion, info.Version);

        string target = NewTarget();
        double last = 0;
        for (int i = 0; i < 2; i++)
        {
            // The second pass installs over the first, so the earlier folder is moved aside and
            // then deleted.
            Installer.Install(new Options(target, Setup.Value), (f, _) => last = f);
            // Progress is entries done over the entry count, so a last value of 1 means every
            // entry was reported.
            Assert.Equal(1, last);
            Assert.Equal("notes", File.ReadAllText(Path.Combine(target, "data", "notes.txt")));
            Assert.Equal(Version.Parse(info.Version), Installer.InstalledVersion(target));
            // Nothing is left beside the target: no unpacked or earlier folder.
            Assert.Equal([target], Directory.GetDirectories(Path.GetDirectoryName(target)!));
        }
    }

    [Fact]
    public void FileWithoutPayloadReadsAsNothing()
    {
        Assert.Null(Payload.Read(null));
        // The test assembly does not end with the mark, so Read returns null.
        Assert.Null(Payload.Read(typeof(InstallTests).Assembly.Location));
        Assert.Null(Installer.InstalledVersion(NewTarget()));
    }

    [Fact]
    public void DamagedSetupFileLeavesTheEarlierInstallAsItWas()
    {
        string target = NewTarget();
        Installer.Install(new Options(target, Setup.Value), (_, _) => { });
        var before = Directory.GetFiles(target, "*", SearchOption.AllDirectories).Select(File.ReadAllBytes).ToList();

        var info = Payload.Read(Setup.Value)!;
        string damaged = Path.Combine(Path.GetDirectoryName(target)!, "damaged.exe");
        File.Copy(Setup.Value, damaged);
        // The first file's header is broken, so unpacking stops after the new folder is made.
        using (var f = File.OpenWrite(damaged)) { f.Position = info.ZipOffset; f.Write(new byte[4]); }

        // The earlier install was moved aside only after unpacking succeeded, so the failure
        // leaves it in place.
        Assert.ThrowsAny<Exception>(() => Installer.Install(new Options(target, damaged), (_, _) => { }));
        Assert.Equal(before, Directory.GetFiles(target, "*", SearchOption.AllDirectories).Select(File.ReadAllBytes));
        Assert.Equal([target], Directory.GetDirectories(Path.GetDirectoryName(target)!));
    }
}
