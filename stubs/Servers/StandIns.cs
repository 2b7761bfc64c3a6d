/*
 * Starts the two stand-ins on 127.0.0.1: the licence server (LicenceServer.cs) on the first port
 * and the FFmpeg download (FFmpegDownload.cs) on the second, serving the ffmpeg binary named third
 * (/usr/bin/ffmpeg when none is named). Runs until it is stopped.
 * Usage: Servers.exe LICENCE_PORT DOWNLOAD_PORT [FFMPEG]
 */
using System;
using System.Net;
using System.Threading;

public static class StandIns {
    static void Main(string[] args) {
        LicenceServer.Start(int.Parse(args[0]));
        FFmpegDownload.Start(int.Parse(args[1]), args.Length > 2 ? args[2] : "/usr/bin/ffmpeg");
        Console.WriteLine("licence server stand-in: http://127.0.0.1:" + args[0] + "/, FFmpeg download stand-in: http://127.0.0.1:" + args[1] + FFmpegDownload.Address);
        Thread.Sleep(Timeout.Infinite);
    }

    /// <summary>
    /// Answers each request on its own listener thread until the listener is stopped.
    /// </summary>
    public static HttpListener Serve(int port, Action<HttpListenerContext> answer) {
        var listener = new HttpListener();
        listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
        listener.Start();
        new Thread(() => {
            while (listener.IsListening) {
                HttpListenerContext context;
                try { context = listener.GetContext(); } catch { return; }
                try { answer(context); } catch { } finally { context.Response.Close(); }
            }
        }) { IsBackground = true }.Start();
        return listener;
    }
}
