using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Gesher.Setup;

/// <summary>
/// The short install and update prompt. It reads the payload carried by the setup file,
/// says what installing it would do and installs it with one button.
/// </summary>
internal sealed class UpdateWindow : Window
{
    private readonly Options o;
    private readonly TextBlock title, note;
    private readonly ProgressBar bar;
    private readonly Button go;
    private bool done, failed;

    public UpdateWindow(Options o)
    {
        this.o = o;
        Title = "Gesher Setup";
        Width = 440; Height = 260;
        ResizeMode = ResizeMode.NoResize;
        WindowStartupLocation = WindowStartupLocation.CenterScreen;
        Background = new SolidColorBrush(Color.FromRgb(24, 25, 28));
        title = new TextBlock { FontSize = 20, FontWeight = FontWeights.SemiBold, Foreground = Brushes.White, TextWrapping = TextWrapping.Wrap };
        note = new TextBlock { Foreground = new SolidColorBrush(Color.FromRgb(160, 165, 175)), TextWrapping = TextWrapping.Wrap, Margin = new Thickness(0, 8, 0, 0) };
        bar = new ProgressBar { Maximum = 1, Height = 6, Visibility = Visibility.Hidden, Margin = new Thickness(0, 18, 0, 0) };
        go = new Button { Content = "Install", Padding = new Thickness(22, 7, 22, 7), HorizontalAlignment = HorizontalAlignment.Right, Margin = new Thickness(0, 18, 0, 0) };
        Content = new StackPanel { Margin = new Thickness(28), Children = { title, note, bar, go } };

        // With no payload in the running file there is nothing to compare or install, so the
        // window becomes a close prompt and no install handler is wired.
        Payload.Info? p = Payload.Read(o.SourceExe ?? Environment.ProcessPath);
        if (p == null)
        {
            title.Text = "Nothing to install";
            note.Text = "This file has no Gesher inside it. Use the file made by tools\\make-setup.ps1.";
            go.Content = "Close";
            go.Click += (_, _) => Close();
            return;
        }
        Version? installed = Installer.InstalledVersion(o.Target);
        // Padded to four parts like the installed version, since Version counts a missing part as -1.
        Version setup = SetupLogic.Normalize(Version.Parse(p.Version));
        // A null installed version never counts as older, so a fresh install can still start by
        // itself when asked for from the app.
        bool older = installed != null && setup < installed;
        title.Text = installed == null ? $"Install Gesher {setup}" : installed == setup ? $"Reinstall Gesher {setup}" : older ? $"Install older Gesher {setup}?" : $"Update Gesher {installed} to {setup}";
        note.Text = installed == null ? "Installs for your account only. No administrator rights needed."
                  : older ? $"You have {installed}, which is newer. Your saved data is kept either way."
                  : "Your sign-in and saved data are kept.";
        go.Content = installed == null ? "Install" : "Update";
        // The same button first installs, then opens the app; "done" tells the two apart, and
        // NoLaunch only skips the launch. After a failure it only closes.
        go.Click += (_, _) => { if (failed) Close(); else if (done) { if (!o.NoLaunch) Installer.Launch(o.Target); Close(); } else _ = RunAsync(); };

        // An update asked for from the app starts by itself: the person already chose it.
        if (o.Update && !older) Loaded += (_, _) => _ = RunAsync();
    }

    private async Task RunAsync()
    {
        go.IsEnabled = false;
        bar.Visibility = Visibility.Visible;
        try
        {
            // Install runs off the UI thread; progress reports come back through Dispatcher.Invoke
            // because the bar and note belong to the window's thread.
            await Task.Run(() => Installer.Install(o, (f, s) => Dispatcher.Invoke(() => { bar.Value = f; note.Text = s; })));
            done = true;
            title.Text = "Gesher is installed";
            note.Text = "Find it in the Start menu.";
            go.Content = "Open Gesher";
            go.IsEnabled = true;
            // After an update asked for from the app, the app is relaunched (unless NoLaunch) and the
            // window closes without waiting for a click.
            if (o.Update) { if (!o.NoLaunch) Installer.Launch(o.Target); Close(); }
        }
        catch (Exception e)
        {
            title.Text = "Setup failed";
            note.Text = e.Message + " Your previous version was left as it was.";
            go.Content = "Close";
            go.IsEnabled = true;
            // The constructor's handler then only closes the window, so no second install starts.
            failed = true;
        }
    }
}
