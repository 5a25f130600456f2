// Main application API replacement: the editor endpoints on 127.0.0.1:<port> (0 = a free port); prints one line when it listens.
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;

namespace MainAppApi
{
    internal static class Program
    {
        private sealed class Publish
        {
            public string Path;
            public string Hash;
            public int Files;
            public long Bytes;
            public int Uploaded;
            public bool Stopped;
        }

        private const string Api = "/api/v1/editor/";
        private static readonly ConcurrentDictionary<string, Publish> s_Publishes = new ConcurrentDictionary<string, Publish>();
        private static int s_Port;

        private static int Main(string[] args)
        {
            s_Port = args.Length > 0 ? int.Parse(args[0]) : 0;
            if (s_Port == 0)
            {
                var probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                s_Port = ((IPEndPoint)probe.LocalEndpoint).Port;
                probe.Stop();
            }
            var listener = new HttpListener();
            listener.Prefixes.Add($"http://127.0.0.1:{s_Port}/");
            listener.Start();
            Console.WriteLine($"MainAppApi listening on http://127.0.0.1:{s_Port}");
            while (true)
            {
                var context = listener.GetContext();
                try
                {
                    Handle(context);
                }
                catch (Exception e)
                {
                    Console.WriteLine($"{context.Request.HttpMethod} {context.Request.Url.AbsolutePath} failed: {e.Message}");
                    try
                    {
                        Reply(context, 500, new { code = 500, msg = e.Message });
                    }
                    catch (Exception)
                    {
                        context.Response.Abort();
                    }
                }
            }
        }

        private static void Handle(HttpListenerContext context)
        {
            var req = context.Request;
            string path = req.Url.AbsolutePath.TrimEnd('/');
            string method = req.HttpMethod;
            if (path.StartsWith("/view/") && method == "GET")
            {
                var p = s_Publishes.Values.FirstOrDefault(x => x.Hash == path.Substring(6) && x.Uploaded == x.Files && !x.Stopped);
                if (p == null) Reply(context, 404, new { code = 404, msg = "not published" });
                else Reply(context, 200, new { code = 200, msg = "success", data = new { path = p.Path, files = p.Files } });
                return;
            }
            string endpoint = path.StartsWith(Api) ? path.Substring(Api.Length) : null;
            bool post = endpoint == "publish" || endpoint == "publish/progress" || endpoint == "publish/stop";
            bool get = endpoint == "gen/guid" || endpoint == "server/name";
            if (!post && !get)
            {
                Reply(context, 404, new { code = 404, msg = "not found" });
                return;
            }
            if (method != (post ? "POST" : "GET"))
            {
                Reply(context, 405, new { code = 405, msg = "method not allowed" });
                return;
            }
            switch (endpoint)
            {
                case "gen/guid":
                    Reply(context, 200, new { code = 200, msg = "success", data = new { guid = Guid.NewGuid().ToString() } });
                    return;
                case "server/name":
                    Reply(context, 200, new { code = 200, msg = "success", data = new { name = $"local 127.0.0.1:{s_Port}" } });
                    return;
                case "publish":
                {
                    string dir = Field(req, "uploadPath");
                    if (string.IsNullOrEmpty(dir) || !Directory.Exists(dir))
                    {
                        Reply(context, 400, new { code = 400, msg = $"uploadPath not found: {dir}" });
                        return;
                    }
                    var files = Directory.GetFiles(dir, "*", SearchOption.AllDirectories);
                    string full = Path.GetFullPath(dir).TrimEnd('/', '\\');
                    var publish = new Publish
                    {
                        Path = full,
                        Hash = Convert.ToHexString(SHA1.HashData(Encoding.UTF8.GetBytes(full))).Substring(0, 16).ToLowerInvariant(),
                        Files = files.Length,
                        Bytes = files.Sum(f => new FileInfo(f).Length),
                    };
                    string id = Guid.NewGuid().ToString("N");
                    s_Publishes[id] = publish;
                    Console.WriteLine($"publish {id}: {full} ({publish.Files} files, {publish.Bytes} bytes)");
                    Reply(context, 200, new { code = 200, msg = "success", data = new { publishId = id } });
                    return;
                }
            }
            // publish/progress and publish/stop name a publish started before.
            if (!s_Publishes.TryGetValue(Field(req, "publishId") ?? "", out var p2))
            {
                Reply(context, 404, new { code = 404, msg = "unknown publishId" });
                return;
            }
            if (endpoint == "publish/stop")
            {
                p2.Stopped = true;
                Reply(context, 200, new { code = 200, msg = "stopped" });
                return;
            }
            // Each poll uploads a quarter of the files (at least one): 25, 50, 75, 100.
            string progress, speed = "0.00KB/s", url = "";
            if (p2.Stopped)
            {
                progress = "-1";
            }
            else
            {
                int step = Math.Min(Math.Max(1, (p2.Files + 3) / 4), p2.Files - p2.Uploaded);
                p2.Uploaded += step;
                progress = p2.Files == 0 ? "100" : (p2.Uploaded * 100 / p2.Files).ToString();
                speed = $"{(p2.Files == 0 ? 0 : p2.Bytes * step / p2.Files) / 1024.0:0.00}KB/s";
                if (progress == "100") url = $"http://127.0.0.1:{s_Port}/view/{p2.Hash}";
            }
            Reply(context, 200, new { code = 200, msg = "success", data = new { progress, speed, publishUrl = url } });
        }

        /// <summary>A string field of the JSON object body.</summary>
        private static string Field(HttpListenerRequest req, string name)
        {
            using var reader = new StreamReader(req.InputStream, Encoding.UTF8);
            string body = reader.ReadToEnd();
            if (string.IsNullOrWhiteSpace(body)) return null;
            using var doc = JsonDocument.Parse(body);
            return doc.RootElement.ValueKind == JsonValueKind.Object && doc.RootElement.TryGetProperty(name, out var v) && v.ValueKind == JsonValueKind.String ? v.GetString() : null;
        }

        private static void Reply(HttpListenerContext context, int status, object body)
        {
            Console.WriteLine($"{context.Request.HttpMethod} {context.Request.Url.AbsolutePath} -> {status}");
            var bytes = JsonSerializer.SerializeToUtf8Bytes(body);
            context.Response.StatusCode = status;
            context.Response.ContentType = "application/json; charset=utf-8";
            context.Response.ContentLength64 = bytes.Length;
            context.Response.OutputStream.Write(bytes);
            context.Response.Close();
        }
    }
}
