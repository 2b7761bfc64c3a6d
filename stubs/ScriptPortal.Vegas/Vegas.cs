/*
 * Stand-in for the host video editor's script API (ScriptPortal.Vegas), which only the editor
 * itself provides. It holds just the members entry_point.cs uses, all settable, so that the host
 * example and the tests can build a project of tracks and events and hand it to EntryPoint.
 */
using System.Collections.Generic;

namespace ScriptPortal.Vegas;

public class Vegas { public Project Project { get; set; } = new Project(); }

public class Project {
    public List<Track> Tracks { get; } = new List<Track>();
    public VideoProperties Video { get; } = new VideoProperties();
}

public class VideoProperties { public double FrameRate { get; set; } = 30; }

public class Track {
    public List<TrackEvent> Events { get; } = new List<TrackEvent>();
    public int Index { get; set; }
    public string Name { get; set; } = "";
}

public class TrackEvent {
    public bool Selected { get; set; }
    public Timecode Start { get; set; } = Timecode.FromSeconds(0);
    public Timecode Length { get; set; } = Timecode.FromSeconds(0);
    /// <summary>The events grouped with this one, itself included; null when it is not grouped.</summary>
    public List<TrackEvent> Group { get; set; }
    public bool IsGrouped => Group != null;
    public bool Locked { get; set; }
    public Track Track { get; set; }
    public Take ActiveTake { get; set; }
    public double PlaybackRate { get; set; } = 1;
}

public class AudioEvent : TrackEvent { }

public class VideoEvent : TrackEvent { public List<Envelope> Envelopes { get; } = new List<Envelope>(); }

/// <summary>The script compares the type as an integer; 202 is the video speed envelope.</summary>
public enum EnvelopeType { VideoSpeed = 202 }

public class Envelope { public EnvelopeType Type { get; set; } }

public class Take {
    public Media Media { get; set; }
    public MediaStream MediaStream { get; set; }
    public Timecode Offset { get; set; } = Timecode.FromSeconds(0);
    public string Name { get; set; } = "";
}

public class Media {
    public string FilePath { get; set; } = "";
    public List<MediaStream> Streams { get; } = new List<MediaStream>();
}

public class Subclip : Media { }

public class MediaStream { public Timecode Length { get; set; } = Timecode.FromSeconds(0); }

public class AudioStream : MediaStream { }

/// <summary>A point or span of project time, kept in milliseconds.</summary>
public class Timecode {
    readonly double milliseconds;
    Timecode(double milliseconds) { this.milliseconds = milliseconds; }
    public static Timecode FromSeconds(double seconds) => new Timecode(seconds * 1000);
    public double ToMilliseconds() => milliseconds;
    public static Timecode operator +(Timecode a, Timecode b) => new Timecode(a.milliseconds + b.milliseconds);
    /// <summary>Hours, minutes, seconds and milliseconds, e.g. 00:01:02.500.</summary>
    public override string ToString() => System.TimeSpan.FromMilliseconds(milliseconds).ToString(@"hh\:mm\:ss\.fff");
}
