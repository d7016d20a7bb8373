// Stand-in for the book server, which can't be had here: serves the sample data folder.
using System.Net;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace BookServer;

public class BookServerHost : IDisposable
{
    const string NotFoundPage = "<html><head><title>404</title></head><body>404</body></html>";

    readonly string dataFolder;
    readonly TextWriter log;
    readonly HttpListener listener = new HttpListener();
    readonly HashSet<string> usedCodes = new HashSet<string>();

    public BookServerHost(int port, string dataFolder, TextWriter log)
    {
        this.dataFolder = Path.GetFullPath(dataFolder);
        this.log = log;
        Url = $"http://127.0.0.1:{port}/";
        listener.Prefixes.Add(Url);
    }

    public string Url { get; }

    public void Start()
    {
        listener.Start();
        new Thread(Loop) { IsBackground = true }.Start();
    }

    public void Dispose()
    {
        listener.Close();
    }

    void Loop()
    {
        while (listener.IsListening)
        {
            HttpListenerContext ctx;
            try { ctx = listener.GetContext(); }
            catch (Exception) { return; }
            try { Handle(ctx); }
            catch (Exception e) { Log("error: " + e.Message); }
            finally { try { ctx.Response.Close(); } catch (Exception) { } }
        }
    }

    void Log(string line)
    {
        log.WriteLine(line);
        log.Flush();
    }

    void Handle(HttpListenerContext ctx)
    {
        var req = ctx.Request;
        Log($"{req.HttpMethod} {req.Url.PathAndQuery}");
        string path = req.Url.AbsolutePath;

        if (req.HttpMethod == "POST")
        {
            string body = new StreamReader(req.InputStream, Encoding.UTF8).ReadToEnd();
            var form = System.Web.HttpUtility.ParseQueryString(body);
            Log($"view log: fileId={form["fileId"]} token={form["token"]}");
            Reply(ctx, 200, "application/json; charset=utf-8", "{\"Success\":true}");
        }
        else if (path.StartsWith("/AppService/GetMapping/", StringComparison.OrdinalIgnoreCase))
        {
            string id = path.Substring("/AppService/GetMapping/".Length).Trim('/');
            string file = MapFile("books/" + id + ".json");
            if (id.Length > 0 && file != null && File.Exists(file))
                Reply(ctx, 200, "application/json; charset=utf-8", File.ReadAllBytes(file));
            else
                Reply(ctx, 404, "text/html; charset=utf-8", NotFoundPage);
        }
        else if (path.TrimEnd('/').Equals("/AppService/ActiveBook", StringComparison.OrdinalIgnoreCase))
        {
            var (ok, message) = Activate(req.QueryString["token"], req.QueryString["hash"]);
            string json = JsonSerializer.Serialize(new { Success = ok, Message = message },
                new JsonSerializerOptions { Encoder = System.Text.Encodings.Web.JavaScriptEncoder.UnsafeRelaxedJsonEscaping });
            Reply(ctx, 200, "application/json; charset=utf-8", json);
        }
        else
        {
            string file = MapFile(Uri.UnescapeDataString(path).TrimStart('/'));
            if (file != null && File.Exists(file))
                Reply(ctx, 200, ContentType(file), File.ReadAllBytes(file));
            else
                Reply(ctx, 404, "text/html; charset=utf-8", NotFoundPage);
        }
    }

    (bool, string) Activate(string token, string hash)
    {
        if (string.IsNullOrEmpty(token)) return (false, "请先登录");
        var codes = JsonNode.Parse(File.ReadAllText(Path.Combine(dataFolder, "codes.json")))["Codes"].AsArray();
        var entry = codes.FirstOrDefault(c => (string)c["Code"] == hash);
        if (string.IsNullOrEmpty(hash) || entry == null) return (false, "激活码无效");
        lock (usedCodes)
        {
            if (!usedCodes.Add(hash)) return (false, "该激活码已使用");
        }
        string bookFile = Path.Combine(dataFolder, "books", (string)entry["BookId"] + ".json");
        string name = (string)JsonNode.Parse(File.ReadAllText(bookFile))["Name"];
        return (true, "激活成功：" + name);
    }

    // Maps a relative path into the data folder; null if it resolves outside it.
    string MapFile(string relative)
    {
        string full = Path.GetFullPath(Path.Combine(dataFolder, relative));
        return full.StartsWith(dataFolder + Path.DirectorySeparatorChar, StringComparison.Ordinal) ? full : null;
    }

    static string ContentType(string file) => Path.GetExtension(file).ToLowerInvariant() switch
    {
        ".html" => "text/html; charset=utf-8",
        ".json" => "application/json",
        ".txt" => "text/plain; charset=utf-8",
        _ => "application/octet-stream",
    };

    static void Reply(HttpListenerContext ctx, int status, string contentType, string body) =>
        Reply(ctx, status, contentType, Encoding.UTF8.GetBytes(body));

    static void Reply(HttpListenerContext ctx, int status, string contentType, byte[] body)
    {
        ctx.Response.StatusCode = status;
        ctx.Response.ContentType = contentType;
        ctx.Response.ContentLength64 = body.Length;
        ctx.Response.OutputStream.Write(body, 0, body.Length);
    }
}
