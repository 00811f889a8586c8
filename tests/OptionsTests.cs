/*
 * Checks that Parse reads each option in any order, passes over unknown words, and otherwise
 * defaults the target to the per-user Programs folder.
 */
namespace Gesher.Setup.Tests;

public class OptionsTests
{
    [Fact]
    public void CommandLineSetsEachOptionAndDefaultsToTheProgramsFolder()
    {
        var o = Options.Parse(["--update", "--no-launch", "--target", @"D:\Apps\Gesher", "--unknown", "--source", @"E:\Gesher-Setup.exe"]);
        Assert.Equal(new Options(@"D:\Apps\Gesher", @"E:\Gesher-Setup.exe", true, true), o);

        string local = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
        Assert.Equal(new Options(Path.Combine(local, "Programs", "Gesher")), Options.Parse([]));
    }
}
