/*
 * Stand-in for the host video editor's part: builds a 30 fps project from the media files named on
 * the command line, one track each holding one selected audio event over the whole file (its
 * length read from the file by ffprobe), runs the script as the editor does, and prints each
 * event's start afterwards.
 * Usage: VegasHost.exe MEDIA MEDIA [...]
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using ScriptPortal.Vegas;

public static class Program {
    [STAThread]
    static void Main(string[] files) {
        var vegas = new Vegas();
        foreach (string file in files) {
            string path = Path.GetFullPath(file);
            var track = new Track { Index = vegas.Project.Tracks.Count, Name = Path.GetFileName(path) };
            var media = new Media { FilePath = path };
            var stream = new AudioStream { Length = Timecode.FromSeconds(Duration(path)) };
            media.Streams.Add(stream);
            track.Events.Add(new AudioEvent { Selected = true, Length = stream.Length, Track = track, ActiveTake = new Take { Media = media, MediaStream = stream, Name = track.Name } });
            vegas.Project.Tracks.Add(track);
        }
        new EntryPoint().FromVegas(vegas);
        foreach (Track track in vegas.Project.Tracks)
            foreach (TrackEvent ev in track.Events) Console.WriteLine(track.Name + ": " + ev.Start);
    }

    static double Duration(string path) {
        var info = new ProcessStartInfo("ffprobe", "-v error -show_entries format=duration -of csv=p=0 \"" + path + "\"") { UseShellExecute = false, RedirectStandardOutput = true };
        using var probe = Process.Start(info);
        string text = probe.StandardOutput.ReadToEnd().Trim();
        probe.WaitForExit();
        return double.Parse(text, CultureInfo.InvariantCulture);
    }
}
