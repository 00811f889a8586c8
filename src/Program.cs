/*
 * Opens the setup window with options parsed from the command line.
 */
using System.Windows;

namespace Gesher.Setup;

internal static class Program
{
    [STAThread]
    private static void Main(string[] args) => new Application().Run(new UpdateWindow(Options.Parse(args)));
}
