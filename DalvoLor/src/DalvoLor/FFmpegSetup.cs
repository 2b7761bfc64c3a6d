/*
 * Installs FFmpeg for the script: downloads the release archive from RuntimeSettings.FFmpegDownload
 * into a temporary file, extracts ffmpeg.exe from the archive's bin folder into the given folder,
 * and removes the download whether the install succeeded, failed or was cancelled.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Runtime.InteropServices;
using System.Threading;

namespace DalvoLor;
public static class FFmpegSetup {
    [DllImport("libc")] static extern int chmod(string path, int mode);

    /// <summary>
    /// progress gets a percentage and a status text; a cancelled token throws
    /// OperationCanceledException between two reads of the download.
    /// </summary>
    public static void Install(string folder, Action<int, string> progress, CancellationToken token) {
        string archive = Path.Combine(Path.GetTempPath(), "DalvoLor_ffmpeg_" + Guid.NewGuid().ToString("N") + ".zip"), target = Path.Combine(folder, "ffmpeg.exe");
        try {
            using (var response = WebRequest.Create(RuntimeSettings.FFmpegDownload).GetResponse())
            using (var input = response.GetResponseStream())
            using (var output = File.Create(archive)) {
                long total = response.ContentLength, done = 0; int read, shown = -1; var buffer = new byte[65536];
                while ((read = input.Read(buffer, 0, buffer.Length)) > 0) {
                    token.ThrowIfCancellationRequested();
                    output.Write(buffer, 0, read); done += read;
                    int percent = total > 0 ? (int)(done * 100 / total) : 0;
                    if (percent != shown) { shown = percent; progress(percent, L.T("FFmpeg 다운로드 중… ") + (total > 0 ? percent + "%" : done / 1048576 + " MB")); }
                }
            }
            token.ThrowIfCancellationRequested();
            progress(100, L.T("FFmpeg 압축 해제 중…"));
            using (var zip = ZipFile.OpenRead(archive)) {
                var entry = zip.Entries.FirstOrDefault(e => e.FullName.Replace('\\', '/').EndsWith("bin/ffmpeg.exe", StringComparison.OrdinalIgnoreCase));
                if (entry == null) throw new InvalidDataException(L.T("받은 압축 파일에 bin/ffmpeg.exe가 없습니다."));
                // Extracted under another name first, so a broken extraction never leaves an
                // ffmpeg.exe that later installs would keep.
                entry.ExtractToFile(target + ".part", true);
                File.Move(target + ".part", target);
            }
            // Outside Windows the extracted binary needs the execute permission to start.
            if (Environment.OSVersion.Platform == PlatformID.Unix) chmod(target, 0x1ED);
        }
        finally { try { File.Delete(archive); File.Delete(target + ".part"); } catch { } }
    }
}
