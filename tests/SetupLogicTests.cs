/*
 * Tests the setup window's decisions: how the installed version relates to the carried one, which
 * actions are offered and which ask again, which target folders are refused, the license resource,
 * and finding an installer record in the registry. The registry test writes its keys under Test
 * paths of Registry.CurrentUser and points FindMsiProduct at them.
 */
using Microsoft.Win32;

namespace Gesher.Setup.Tests;

public class SetupLogicTests
{
    private static readonly Version V123 = new(1, 2, 3), V124 = new(1, 2, 4);

    /// <summary>
    /// Keeps only each offered action, so the tests compare the actions and their order; the
    /// setup's version is always V123.
    /// </summary>
    private static SetupAction[] Actions(InstallRelation r, Version? installed, bool msi = false) =>
        SetupLogic.Offer(r, V123, installed, msi).Select(c => c.Action).ToArray();

    [Fact]
    public void OfferFitsHowTheInstalledVersionRelates()
    {
        Assert.Equal(InstallRelation.Same, SetupLogic.Relate(new Version(1, 2, 3, 0), V123));
        Assert.Equal(InstallRelation.NotInstalled, SetupLogic.Relate(null, V123));
        Assert.Equal(InstallRelation.Older, SetupLogic.Relate(V124, V123));
        Assert.Equal(InstallRelation.Newer, SetupLogic.Relate(new Version(1, 2), V123));

        Assert.Equal([SetupAction.Install], Actions(InstallRelation.NotInstalled, null, msi: true));
        Assert.Equal([SetupAction.Update, SetupAction.Uninstall], Actions(InstallRelation.Newer, new Version(1, 2)));
        Assert.Equal([SetupAction.Reinstall, SetupAction.Repair, SetupAction.Uninstall], Actions(InstallRelation.Same, V123));
        Assert.Equal([SetupAction.InstallOlder, SetupAction.Uninstall], Actions(InstallRelation.Older, V124));
        // With msi set, the Same case offers no Uninstall.
        Assert.Equal([SetupAction.Reinstall, SetupAction.Repair], Actions(InstallRelation.Same, V123, msi: true));
        // The first choice's label carries the setup's version, here 1.2.3.
        Assert.Equal("Update to 1.2.3", SetupLogic.Offer(InstallRelation.Newer, V123, new Version(1, 2)).First().Label);
    }

    [Fact]
    public void OnlyInstallOlderAndUninstallAskAgain()
    {
        // Only the action matters to Confirmation here, so the other fields are left blank.
        static SetupChoice Choice(SetupAction a) => new(a, "", "", true);
        // The arguments are the choice, the setup's version and the installed version, as the
        // message shows 1.2.4 installed and 1.2.3 in the file.
        var older = SetupLogic.Confirmation(Choice(SetupAction.InstallOlder), V123, V124)!.Value;
        Assert.Contains("You have Gesher 1.2.4. This setup file is Gesher 1.2.3", older.body);
        Assert.Equal("Install older version", older.actionLabel);
        // The uninstall warning names the data folder's path.
        Assert.Contains(SetupLogic.DataFolder(), SetupLogic.Confirmation(Choice(SetupAction.Uninstall), V123, V124)!.Value.body);
        foreach (var a in new[] { SetupAction.Install, SetupAction.Update, SetupAction.Reinstall, SetupAction.Repair })
            Assert.Null(SetupLogic.Confirmation(Choice(a), V123, V124));
    }

    [Fact]
    public void ValidateTargetRefusesWhatCannotHoldTheProgram()
    {
        // The data check is written for Windows paths, so its cases are built with backslashes.
        string data = @"/nowhere\Gesher";
        string dir = Directory.CreateTempSubdirectory().FullName, file = Path.Combine(dir, "file.txt");
        File.WriteAllText(file, "");
        // Each kind of refusal has its own message, checked here one by one.
        Assert.Equal("Choose a folder.", SetupLogic.ValidateTarget(" ", data));
        Assert.Equal("That is not a valid folder path.", SetupLogic.ValidateTarget("/a\0b", data));
        Assert.StartsWith("Type the full path", SetupLogic.ValidateTarget(@"..\Gesher", data));
        Assert.Equal("Choose a folder, not a whole drive.", SetupLogic.ValidateTarget("/", data));
        // A target is refused if it equals the data folder, lies inside it, or contains it, as
        // /nowhere does.
        foreach (string holdsData in new[] { data, @"/nowhere\Gesher\sub", "/nowhere" })
            Assert.StartsWith("That folder holds your saved data", SetupLogic.ValidateTarget(holdsData, data));
        Assert.Equal("That is a file, not a folder.", SetupLogic.ValidateTarget(file, data));
        Assert.StartsWith("That folder already has other files", SetupLogic.ValidateTarget(dir, data));

        Assert.Null(SetupLogic.ValidateTarget(Path.Combine(dir, "new"), data));
        // A sibling whose name only begins with the data folder's name is not inside it.
        Assert.Null(SetupLogic.ValidateTarget(@"/nowhere\Gesher2", data));
        // Once the folder holds Gesher.exe it is accepted, even with file.txt beside it.
        File.WriteAllText(Path.Combine(dir, "Gesher.exe"), "");
        Assert.Null(SetupLogic.ValidateTarget(dir, data));
    }

    [Fact]
    public void LicenseIsRtf()
    {
        // LicenseRtf returns a stream, which is read whole to check the RTF header.
        using var rtf = new StreamReader(SetupLogic.LicenseRtf()!);
        Assert.StartsWith(@"{\rtf1", rtf.ReadToEnd());
    }

    [Fact]
    public void FindMsiProductReadsOnlyGesherInstallerRecords()
    {
        // A key path that does not exist gives null rather than an error.
        Assert.Null(SetupLogic.FindMsiProduct(@"Test\Empty"));
        var uninstall = Registry.CurrentUser.CreateSubKey(@"Test\Msi\Microsoft\Windows\CurrentVersion\Uninstall");
        // Each record is a subkey of Uninstall with a DisplayName and a WindowsInstaller flag.
        void Record(string id, string name, int msi)
        {
            var k = uninstall.CreateSubKey(id);
            k.SetValue("DisplayName", name);
            k.SetValue("WindowsInstaller", msi);
        }
        // Each of these three misses one part: the first has a plain name as its id, the second
        // has WindowsInstaller 0, and the third has another DisplayName.
        Record("Gesher", "Gesher", 1);
        Record("{11111111-1111-1111-1111-111111111111}", "Gesher", 0);
        Record("{22222222-2222-2222-2222-222222222222}", "Other", 1);
        Assert.Null(SetupLogic.FindMsiProduct(@"Test\Msi"));
        Record("{33333333-3333-3333-3333-333333333333}", "GESHER", 1);
        // The name match ignores case, and the record's key name is what comes back.
        Assert.Equal("{33333333-3333-3333-3333-333333333333}", SetupLogic.FindMsiProduct(@"Test\Msi"));
    }
}
