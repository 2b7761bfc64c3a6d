/*
 * Stand-in for the FFmpeg release download, which can't be had here. It serves on 127.0.0.1 a zip
 * laid out like the release archive, ffmpeg-9.0.2-essentials_build/bin/ffmpeg.exe, holding this
 * machine's ffmpeg binary. The archive goes out in 4 KB pieces 50 ms apart, so a download lasts
 * long enough to watch its progress and cancel it.
 */
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Threading;

public static class FFmpegDownload {
    public const string Address = "/ffmpeg-9.0.2-essentials_build.zip";

    public static HttpListener Start(int port, string ffmpeg) {
        byte[] archive;
        using (var memory = new MemoryStream()) {
            using (var zip = new ZipArchive(memory, ZipArchiveMode.Create, true))
            using (var entry = zip.CreateEntry("ffmpeg-9.0.2-essentials_build/bin/ffmpeg.exe").Open())
            using (var file = File.OpenRead(ffmpeg)) file.CopyTo(entry);
            archive = memory.ToArray();
        }
        return StandIns.Serve(port, context => {
            if (context.Request.Url.AbsolutePath != Address) { context.Response.StatusCode = 404; return; }
            context.Response.ContentType = "application/zip";
            context.Response.ContentLength64 = archive.Length;
            for (int at = 0; at < archive.Length; at += 4096) {
                context.Response.OutputStream.Write(archive, at, System.Math.Min(4096, archive.Length - at));
                Thread.Sleep(50);
            }
        });
    }
}
