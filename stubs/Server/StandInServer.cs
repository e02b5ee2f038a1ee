// Stand-in for the content server (asset bundles) and the licence server (VerifyUser / InsertOrSum)
// that the scripts name. It is NOT the real servers: it serves files from a folder and ALWAYS refuses logins.
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace StandIn;

/// <summary>Minimal HTTP/1.1 server, reachable directly or as an HTTP proxy (absolute-form request targets).</summary>
public sealed class StandInServer : IDisposable
{
    readonly TcpListener listener;
    readonly string root;

    public int Port { get; }

    public StandInServer(string folder, int port = 0)
    {
        root = Path.GetFullPath(folder);
        listener = new TcpListener(IPAddress.Loopback, port);
        listener.Start();
        Port = ((IPEndPoint)listener.LocalEndpoint).Port;
        Task.Run(AcceptLoop);
    }

    public void Dispose() => listener.Stop();

    async Task AcceptLoop()
    {
        while (true)
        {
            TcpClient client;
            try { client = await listener.AcceptTcpClientAsync(); }
            catch (Exception) { return; } // listener stopped
            ThreadPool.QueueUserWorkItem(_ => Handle(client));
        }
    }

    void Handle(TcpClient client)
    {
        try
        {
            using (client)
            using (var s = client.GetStream())
            {
                var head = ReadHead(s).Split("\r\n");
                var parts = head[0].Split(' ');
                if (parts.Length < 3) return;
                long length = 0;
                foreach (var h in head.Skip(1))
                    if (h.StartsWith("Content-Length:", StringComparison.OrdinalIgnoreCase))
                        length = long.Parse(h[15..].Trim());
                var buf = new byte[8192];
                for (long left = length; left > 0;) // body (form fields) is read and ignored
                {
                    int n = s.Read(buf, 0, (int)Math.Min(buf.Length, left));
                    if (n <= 0) break;
                    left -= n;
                }
                var (status, type, body) = Respond(parts[0], PathOf(parts[1]));
                var header = $"HTTP/1.1 {status}\r\nContent-Type: {type}\r\nContent-Length: {body.Length}\r\nConnection: close\r\n\r\n";
                s.Write(Encoding.ASCII.GetBytes(header));
                s.Write(body);
            }
        }
        catch (Exception) { } // per-connection IO/parse errors are swallowed
    }

    static string ReadHead(Stream s)
    {
        var sb = new StringBuilder();
        while (!sb.ToString().EndsWith("\r\n\r\n"))
        {
            int b = s.ReadByte();
            if (b < 0 || sb.Length > 65536) throw new IOException("bad request head");
            sb.Append((char)b);
        }
        return sb.ToString(0, sb.Length - 4);
    }

    // Absolute form "http://host:port/p?q" or origin form "/p?q" -> unescaped "/p".
    static string PathOf(string target)
    {
        if (Uri.TryCreate(target, UriKind.Absolute, out var u) && u.Scheme.StartsWith("http")) target = u.AbsolutePath;
        int q = target.IndexOf('?');
        return Uri.UnescapeDataString(q >= 0 ? target[..q] : target);
    }

    (string, string, byte[]) Respond(string method, string path)
    {
        const string json = "application/json; charset=utf-8";
        if (method == "POST" && path == "/AppUser/VerifyUser") // always refuses, whatever is sent
            return ("200 OK", json, Encoding.UTF8.GetBytes("{\"success\":false,\"message\":\"用户名或密码错误!\"}"));
        if (method == "POST" && path == "/AppLog/InsertOrSum")
            return ("200 OK", json, Encoding.UTF8.GetBytes("{\"success\":true}"));
        if (method == "GET")
        {
            var file = Path.GetFullPath(Path.Combine(root, path.TrimStart('/')));
            if (file.StartsWith(root + Path.DirectorySeparatorChar) && File.Exists(file))
                return ("200 OK", "application/octet-stream", File.ReadAllBytes(file));
        }
        else if (method != "POST")
            return ("405 Method Not Allowed", "text/plain", Encoding.ASCII.GetBytes("method not allowed\n"));
        return ("404 Not Found", "text/plain", Encoding.ASCII.GetBytes("not found\n"));
    }
}
