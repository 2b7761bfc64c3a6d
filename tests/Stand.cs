/*
 * What every test shares: the user data folder moved to a fresh temporary folder, the licence and
 * FFmpeg download stand-ins started on 127.0.0.1 with the settings pointing at them, windows run on
 * a thread of their own, and message boxes answered Yes and recorded.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using DalvoLor;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

static class Stand {
    public const int LicencePort = 18765, DownloadPort = 18766;
    /// <summary>The text of every message box shown since the last Reset.</summary>
    public static readonly List<string> Messages = new List<string>();

    static Stand() {
        Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "DalvoLorTests_" + Guid.NewGuid().ToString("N"))).FullName);
        Environment.SetEnvironmentVariable("DALVOLOR_LICENSE_URL", "http://127.0.0.1:" + LicencePort);
        Environment.SetEnvironmentVariable("DALVOLOR_FFMPEG_URL", "http://127.0.0.1:" + DownloadPort + FFmpegDownload.Address);
        LicenceServer.Start(LicencePort);
        FFmpegDownload.Start(DownloadPort, "/usr/bin/ffmpeg");
    }

    /// <summary>Forgets the stored order, the language choice and the recorded messages.</summary>
    public static void Reset() {
        foreach (string file in Directory.GetFiles(Online.DataDir)) File.Delete(file);
        L.Reload();
        Messages.Clear();
    }

    /// <summary>ffmpeg.exe installed beside DalvoLor.dll the way the Manager installs it.</summary>
    public static void EnsureFFmpeg() {
        Reset();
        if (!File.Exists(RuntimeSettings.FFmpeg)) FFmpegSetup.Install(Online.Folder, (n, message) => { }, CancellationToken.None);
    }

    /// <summary>
    /// Runs body on the one thread that runs every window of the tests, with the Windows Forms
    /// synchronisation context as on the program's own UI thread, while a timer answers each
    /// message box with Yes.
    /// </summary>
    public static void Ui(Action body) {
        Reset();
        Exception error = null;
        using var done = new ManualResetEventSlim();
        Work.Add(() => {
            try { body(); } catch (Exception ex) { error = ex; }
            foreach (Form form in Application.OpenForms.Cast<Form>().ToList()) form.Dispose();
            done.Set();
        });
        done.Wait();
        if (error != null) throw new Exception(error.Message, error);
    }

    static readonly BlockingCollection<Action> Work = StartUiThread();
    static BlockingCollection<Action> StartUiThread() {
        var work = new BlockingCollection<Action>();
        var thread = new Thread(() => {
            SynchronizationContext.SetSynchronizationContext(new WindowsFormsSynchronizationContext());
            var timer = new System.Windows.Forms.Timer { Interval = 50 };
            timer.Tick += delegate {
                foreach (Form box in Application.OpenForms.Cast<Form>().Where(f => f.GetType().Name == "MessageBoxForm").ToList()) {
                    Messages.Add((string)box.GetType().GetField("msgbox_text", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(box));
                    box.DialogResult = DialogResult.Yes;
                }
            };
            timer.Start();
            foreach (Action action in work.GetConsumingEnumerable()) action();
        }) { IsBackground = true };
        thread.SetApartmentState(ApartmentState.STA);
        thread.Start();
        return work;
    }

    /// <summary>Handles window messages until done holds, for at most 30 seconds.</summary>
    public static void Until(Func<bool> done) {
        var clock = Stopwatch.StartNew();
        while (!done()) {
            Assert.True(clock.Elapsed.TotalSeconds < 30, "timed out");
            Application.DoEvents();
            Thread.Sleep(10);
        }
    }

    public static IEnumerable<Control> All(Control root) => root.Controls.Cast<Control>().SelectMany(c => new[] { c }.Concat(All(c)));
    public static T Find<T>(Control root, string text) where T : Control => All(root).OfType<T>().First(c => c.Text == text);
    public static bool Shows(Control root, string text) => All(root).Any(c => c.Visible && c.Text.Contains(text));

    /// <summary>Makes a mono sound file with FFmpeg from the given input options; returns its path.</summary>
    public static string Audio(string name, string input) {
        string path = Path.Combine(Path.GetTempPath(), "DalvoLorTests_" + name + ".wav");
        using var ffmpeg = Process.Start(new ProcessStartInfo("ffmpeg", "-nostdin -loglevel error -y " + input + " -ac 1 -ar 48000 \"" + path + "\"") { UseShellExecute = false });
        ffmpeg.WaitForExit();
        Assert.Equal(0, ffmpeg.ExitCode);
        return path;
    }
}
