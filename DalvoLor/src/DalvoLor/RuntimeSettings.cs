/*
 * Where the script finds FFmpeg, and the addresses of the licence server and of the FFmpeg
 * download. The environment variables DALVOLOR_LICENSE_URL and DALVOLOR_FFMPEG_URL point either
 * address elsewhere, such as at a server on this machine.
 */
using System;
using System.IO;

namespace DalvoLor;
public static class RuntimeSettings {
    /// <summary>
    /// ffmpeg.exe beside DalvoLor.dll, where the Manager installs it.
    /// </summary>
    public static string FFmpeg => Path.Combine(Online.Folder, "ffmpeg.exe");
    public static string LicenseServer => Environment.GetEnvironmentVariable("DALVOLOR_LICENSE_URL") ?? ServerConfig.Url;
    /// <summary>
    /// The 9.0.2 essentials build that the Manager's prompt names; its bin folder holds ffmpeg.exe.
    /// </summary>
    public static string FFmpegDownload => Environment.GetEnvironmentVariable("DALVOLOR_FFMPEG_URL") ?? "https://github.com/GyanD/codexffmpeg/releases/download/9.0.2/ffmpeg-9.0.2-essentials_build.zip";
}
