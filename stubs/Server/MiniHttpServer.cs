// Stand-in for the game's server (not rebuilt): the HTTP part, a minimal HTTP/1.1 server on a loopback port
// (one request per connection, "Connection: close"), enough for the engine stand-in's WWW (HttpClient).
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace GameServerStandIn
{
    /// <summary>
    /// One request as received: method, path (without the query), query and form fields, body.
    /// </summary>
    public sealed class HttpRequest
    {
        public string Method;
        public string Path;
        public Dictionary<string, string> Query = new Dictionary<string, string>();
        public Dictionary<string, string> Headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        public byte[] Body = new byte[0];

        /// <summary>
        /// The body read as an url-encoded form (what WWWForm sends).
        /// </summary>
        public Dictionary<string, string> Form()
        {
            return ParseUrlEncoded(Encoding.UTF8.GetString(Body));
        }

        internal static Dictionary<string, string> ParseUrlEncoded(string text)
        {
            var d = new Dictionary<string, string>();
            if (string.IsNullOrEmpty(text))
                return d;
            foreach (var pair in text.Split('&'))
            {
                if (pair.Length == 0)
                    continue;
                var i = pair.IndexOf('=');
                var name = i < 0 ? pair : pair.Substring(0, i);
                var value = i < 0 ? string.Empty : pair.Substring(i + 1);
                d[Decode(name)] = Decode(value);
            }
            return d;
        }

        private static string Decode(string s)
        {
            return Uri.UnescapeDataString(s.Replace('+', ' '));
        }
    }

    public sealed class HttpResponse
    {
        public int Status = 200;
        public string ContentType = "application/json; charset=utf-8";
        public byte[] Body = new byte[0];

        public static HttpResponse Text(string text, string contentType)
        {
            return new HttpResponse { ContentType = contentType, Body = Encoding.UTF8.GetBytes(text) };
        }
    }

    /// <summary>
    /// Accepts connections on 127.0.0.1 and answers each request through the handler.
    /// </summary>
    public sealed class MiniHttpServer : IDisposable
    {
        private const int MaxHeaderBytes = 64 * 1024;

        private readonly TcpListener _listener;
        private readonly Func<HttpRequest, HttpResponse> _handler;
        private readonly CancellationTokenSource _stop = new CancellationTokenSource();

        /// <summary>
        /// Port 0 picks a free port; Port tells which.
        /// </summary>
        public MiniHttpServer(int port, Func<HttpRequest, HttpResponse> handler)
        {
            _handler = handler;
            _listener = new TcpListener(IPAddress.Loopback, port);
            _listener.Start();
            Port = ((IPEndPoint)_listener.LocalEndpoint).Port;
            Task.Run(AcceptLoop);
        }

        public int Port { get; private set; }

        private async Task AcceptLoop()
        {
            while (!_stop.IsCancellationRequested)
            {
                TcpClient client;
                try
                {
                    client = await _listener.AcceptTcpClientAsync().ConfigureAwait(false);
                }
                catch (Exception)
                {
                    if (_stop.IsCancellationRequested)
                        return;
                    continue;
                }
                var _ = Task.Run(() => Serve(client));
            }
        }

        private void Serve(TcpClient client)
        {
            using (client)
            {
                try
                {
                    var stream = client.GetStream();
                    stream.ReadTimeout = 10000;
                    var request = Read(stream);
                    if (request == null)
                        return;
                    HttpResponse response;
                    try
                    {
                        response = _handler(request);
                    }
                    catch (Exception e)
                    {
                        response = HttpResponse.Text("Internal error: " + e.Message, "text/plain; charset=utf-8");
                        response.Status = 500;
                    }
                    Write(stream, response, request.Method == "HEAD");
                }
                catch (Exception)
                {
                    // The client went away; nothing to answer.
                }
            }
        }

        private static HttpRequest Read(Stream stream)
        {
            var head = new MemoryStream();
            var last4 = 0;
            while (true)
            {
                var b = stream.ReadByte();
                if (b < 0)
                    return null;
                head.WriteByte((byte)b);
                last4 = (last4 << 8) | b;
                if (last4 == 0x0D0A0D0A)
                    break;
                if (head.Length > MaxHeaderBytes)
                    return null;
            }

            var lines = Encoding.ASCII.GetString(head.ToArray()).Split(new[] { "\r\n" }, StringSplitOptions.None);
            var first = lines[0].Split(' ');
            if (first.Length < 2)
                return null;

            var request = new HttpRequest { Method = first[0].ToUpperInvariant() };
            var target = first[1];
            // An absolute target (a proxy-style request) keeps only its path and query.
            if (target.StartsWith("http://", StringComparison.OrdinalIgnoreCase))
            {
                var slash = target.IndexOf('/', 7);
                target = slash < 0 ? "/" : target.Substring(slash);
            }
            var q = target.IndexOf('?');
            request.Path = Uri.UnescapeDataString(q < 0 ? target : target.Substring(0, q));
            if (q >= 0)
                request.Query = HttpRequest.ParseUrlEncoded(target.Substring(q + 1));

            for (var i = 1; i < lines.Length; i++)
            {
                var c = lines[i].IndexOf(':');
                if (c > 0)
                    request.Headers[lines[i].Substring(0, c).Trim()] = lines[i].Substring(c + 1).Trim();
            }

            string lengthText;
            int length;
            if (request.Headers.TryGetValue("Content-Length", out lengthText) && int.TryParse(lengthText, out length) && length > 0)
            {
                var body = new byte[length];
                var read = 0;
                while (read < length)
                {
                    var n = stream.Read(body, read, length - read);
                    if (n <= 0)
                        break;
                    read += n;
                }
                request.Body = body;
            }
            return request;
        }

        private static void Write(Stream stream, HttpResponse response, bool headOnly)
        {
            var body = response.Body ?? new byte[0];
            var head = "HTTP/1.1 " + response.Status + " " + Reason(response.Status) + "\r\n"
                + "Content-Type: " + response.ContentType + "\r\n"
                + "Content-Length: " + body.Length + "\r\n"
                + "Connection: close\r\n\r\n";
            var headBytes = Encoding.ASCII.GetBytes(head);
            stream.Write(headBytes, 0, headBytes.Length);
            if (!headOnly)
                stream.Write(body, 0, body.Length);
            stream.Flush();
        }

        private static string Reason(int status)
        {
            switch (status)
            {
                case 200: return "OK";
                case 404: return "Not Found";
                case 405: return "Method Not Allowed";
                default: return status >= 500 ? "Internal Server Error" : "Error";
            }
        }

        public void Dispose()
        {
            if (_stop.IsCancellationRequested)
                return;
            _stop.Cancel();
            try
            {
                _listener.Stop();
            }
            catch (Exception)
            {
            }
        }
    }
}
