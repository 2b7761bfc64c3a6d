/*
 * The licence client. Import stores the order that the customer's purchase link carries in
 * DataDir. Call and Trial post an action with that order and this PC's id to the licence server
 * and use an answer only after its signature checks out against ServerConfig.Key. A refusal comes
 * back as an error status whose "error" text is thrown as it is, for the window to show.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Web.Script.Serialization;

namespace DalvoLor;
public static class Online {
    /// <summary>
    /// The folder holding DalvoLor.dll; Manager.exe sits beside it and ffmpeg.exe is installed here.
    /// </summary>
    public static string Folder => Path.GetDirectoryName(typeof(Online).Assembly.Location);
    /// <summary>
    /// Holds the stored order, the language choice and the transfer-link text file; created when missing.
    /// </summary>
    public static string DataDir { get { string dir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "DalvoLor"); Directory.CreateDirectory(dir); return dir; } }
    static string OrderFile => Path.Combine(DataDir, "order.txt");
    static string Order => File.Exists(OrderFile) ? File.ReadAllText(OrderFile).Trim() : "";
    public static bool HasOrder => Order.Length > 0;

    /// <summary>
    /// The link is an http(s) address whose query carries the order, e.g.
    /// https://license-server.example/purchase?order=A1B2-C3D4.
    /// </summary>
    public static void Import(string link) {
        link = (link ?? "").Trim();
        if (link.Length == 0) throw new InvalidOperationException(L.T("구매 링크를 붙여넣으세요."));
        string order = "";
        if (Uri.TryCreate(link, UriKind.Absolute, out Uri uri) && (uri.Scheme == Uri.UriSchemeHttps || uri.Scheme == Uri.UriSchemeHttp))
            foreach (string part in uri.Query.TrimStart('?').Split('&'))
                if (part.StartsWith("order=")) order = Uri.UnescapeDataString(part.Substring(6)).Trim();
        if (order.Length == 0) throw new InvalidOperationException(L.T("구매 링크 형식이 올바르지 않습니다. 결제 확인 페이지의 링크 전체를 붙여넣으세요."));
        File.WriteAllText(OrderFile, order);
    }

    /// <summary>
    /// check, activate, release or recover, for the stored order on this PC.
    /// </summary>
    public static Dictionary<string, object> Call(string action) => Post(action);
    public static Dictionary<string, object> Trial(bool start) => Post(start ? "trial-start" : "trial-status");
    public static string Text(Dictionary<string, object> value, string key) => value != null && value.TryGetValue(key, out object item) && item != null ? Convert.ToString(item, System.Globalization.CultureInfo.InvariantCulture) : "";

    /// <summary>
    /// A hash of the machine name, so the id stays the same for every user and install on this PC.
    /// </summary>
    static string PcId { get { using var sha = SHA256.Create(); return BitConverter.ToString(sha.ComputeHash(Encoding.UTF8.GetBytes(Environment.MachineName.ToUpperInvariant()))).Replace("-", "").Substring(0, 32); } }

    /// <summary>
    /// The answer is {"payload": JSON text, "signature": base64 RSA-SHA256 over the payload's
    /// UTF-8 bytes}; only the verified payload is returned.
    /// </summary>
    static Dictionary<string, object> Post(string action) {
        var json = new JavaScriptSerializer();
        string body = json.Serialize(new Dictionary<string, string> { ["action"] = action, ["order"] = Order, ["pc"] = PcId }), answer;
        using (var web = new WebClient { Encoding = Encoding.UTF8 }) {
            web.Headers[HttpRequestHeader.ContentType] = "application/json";
            try { answer = web.UploadString(RuntimeSettings.LicenseServer.TrimEnd('/') + "/api/license", body); }
            catch (WebException ex) when (ex.Response != null) {
                string text; using (var reader = new StreamReader(ex.Response.GetResponseStream())) text = reader.ReadToEnd();
                string message = "";
                try { message = Text(json.Deserialize<Dictionary<string, object>>(text), "error"); } catch (ArgumentException) { }
                throw new InvalidOperationException(message.Length > 0 ? message : L.T("인증 서버가 요청을 거절했습니다: ") + ex.Message);
            }
            catch (WebException ex) { throw new InvalidOperationException(L.T("인증 서버에 연결할 수 없습니다. 인터넷 연결을 확인하세요.\n") + ex.Message); }
        }
        Dictionary<string, object> envelope = null;
        try { envelope = json.Deserialize<Dictionary<string, object>>(answer); } catch (ArgumentException) { }
        string payload = Text(envelope, "payload");
        byte[] signature;
        try { signature = Convert.FromBase64String(Text(envelope, "signature")); } catch (FormatException) { signature = new byte[0]; }
        using (var rsa = new RSACryptoServiceProvider()) {
            rsa.FromXmlString(ServerConfig.Key);
            if (payload.Length == 0 || !rsa.VerifyData(Encoding.UTF8.GetBytes(payload), signature, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1))
                throw new InvalidOperationException(L.T("인증 서버의 응답 서명이 올바르지 않습니다. 응답을 사용하지 않았습니다."));
        }
        return json.Deserialize<Dictionary<string, object>>(payload);
    }
}
