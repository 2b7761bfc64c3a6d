/*
 * Stand-in for the licence server, which can't be had here. It listens on 127.0.0.1 only and
 * refuses every request with status 403 and an "error" text that names the action, since only the
 * real server holds the private key that signs an answer.
 */
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Web.Script.Serialization;

public static class LicenceServer {
    public static HttpListener Start(int port) => StandIns.Serve(port, context => {
        var json = new JavaScriptSerializer();
        string action = "?";
        try { action = json.Deserialize<Dictionary<string, object>>(new StreamReader(context.Request.InputStream).ReadToEnd())["action"].ToString(); } catch { }
        byte[] body = Encoding.UTF8.GetBytes(json.Serialize(new Dictionary<string, string> { ["error"] = "Licence server stand-in: '" + action + "' refused. The real licence server is not available here." }));
        context.Response.StatusCode = 403;
        context.Response.ContentType = "application/json; charset=utf-8";
        context.Response.OutputStream.Write(body, 0, body.Length);
    });
}
