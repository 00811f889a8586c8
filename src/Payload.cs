using System.IO;
using System.Text;

namespace Gesher.Setup;

// A setup file, as tools/make-setup.ps1 writes it: the setup program, the zip of the Gesher app
// folder, the app's version in UTF-8, the zip's length (8 bytes) and the version's length
// (4 bytes), both little-endian, and last the mark "GESHERPL" (8 bytes).
public static class Payload
{
    /// <summary>The carried Gesher: its version and where its zip lies in the setup file.</summary>
    public sealed record Info(string Path, long ZipOffset, long ZipLength, string Version);

    private static readonly byte[] Mark = "GESHERPL"u8.ToArray();

    /// <summary>The payload of a setup file, or null when there is no file or no payload in it.</summary>
    public static Info? Read(string? path)
    {
        if (path == null || !File.Exists(path)) return null;
        using var r = new BinaryReader(File.OpenRead(path));
        long end = r.BaseStream.Length - 12 - Mark.Length;
        if (end < 0) return null;
        r.BaseStream.Position = end;
        long zipLength = r.ReadInt64();
        int versionLength = r.ReadInt32();
        if (!r.ReadBytes(Mark.Length).AsSpan().SequenceEqual(Mark)) return null;
        long versionStart = end - versionLength;
        if (zipLength < 0 || versionLength < 0 || versionStart - zipLength < 0) return null;
        r.BaseStream.Position = versionStart;
        return new Info(path, versionStart - zipLength, zipLength, Encoding.UTF8.GetString(r.ReadBytes(versionLength)));
    }
}
