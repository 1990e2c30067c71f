// Stands in for HttpListener, whose Mono version refuses a POST without Content-Length (411): a plain HTTP/1.1
// server on a TcpListener that takes any body (Content-Length, chunked or none), answers Expect: 100-continue
// and keeps connections alive.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace StandInServer
{
    public class HttpRequest
    {
        public string Method, Path, Body;
        public Dictionary<string, string> Headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        public string Header(string name) => Headers.TryGetValue(name, out var v) ? v : null;
    }

    public class HttpReply
    {
        public int Code = 200;
        public string Type = "application/json; charset=utf-8";
        public string Text = "";
    }

    public class HttpServer
    {
        private readonly Func<HttpRequest, HttpReply> handler;

        public HttpServer(Func<HttpRequest, HttpReply> handler)
        {
            this.handler = handler;
        }

        public void Start(int port)
        {
            var listener = new TcpListener(IPAddress.Any, port);
            listener.Start();
            new Thread(() =>
            {
                while (true)
                {
                    var client = listener.AcceptTcpClient();
                    new Thread(() => Serve(client)) { IsBackground = true }.Start();
                }
            }) { IsBackground = true, Name = "http" }.Start();
        }

        private void Serve(TcpClient client)
        {
            try
            {
                using (client)
                using (var stream = new BufferedStream(client.GetStream()))
                {
                    // Replies go straight to the socket: a BufferedStream refuses to write while it holds read-ahead bytes.
                    Stream raw = client.GetStream();
                    while (true)
                    {
                        string head = ReadHead(stream);
                        if (head == null) return;
                        var lines = head.Split(new[] { "\r\n" }, StringSplitOptions.None);
                        var first = lines[0].Split(' ');
                        // The query string is cut off and dropped, whereas HttpListener keeps it
                        // in the request's Url and QueryString.
                        var req = new HttpRequest { Method = first[0], Path = first.Length > 1 ? first[1].Split('?')[0] : "/" };
                        for (int i = 1; i < lines.Length; i++)
                        {
                            string line = lines[i];
                            int colon = line.IndexOf(':');
                            if (colon > 0) req.Headers[line.Substring(0, colon).Trim()] = line.Substring(colon + 1).Trim();
                        }
                        if (string.Equals(req.Header("Expect"), "100-continue", StringComparison.OrdinalIgnoreCase)) Write(raw, "HTTP/1.1 100 Continue\r\n\r\n");
                        req.Body = ReadBody(stream, req);

                        var reply = handler(req);
                        byte[] body = Encoding.UTF8.GetBytes(reply.Text);
                        bool close = string.Equals(req.Header("Connection"), "close", StringComparison.OrdinalIgnoreCase) || lines[0].EndsWith("HTTP/1.0");
                        Write(raw, $"HTTP/1.1 {reply.Code} {Reason(reply.Code)}\r\nContent-Type: {reply.Type}\r\nContent-Length: {body.Length}\r\n"
                            + (close ? "Connection: close\r\n" : "") + "\r\n");
                        raw.Write(body, 0, body.Length);
                        if (close) return;
                    }
                }
            }
            catch (Exception e) when (e is IOException || e is SocketException || e is ObjectDisposedException)
            {
                // the client went away
            }
        }

        /// <summary>The request line and headers, up to the blank line; null when the connection ended first.</summary>
        private static string ReadHead(Stream stream)
        {
            var bytes = new List<byte>();
            while (true)
            {
                int b = stream.ReadByte();
                if (b < 0) return null;
                bytes.Add((byte)b);
                int n = bytes.Count;
                if (n == 2 && bytes[0] == '\r' && bytes[1] == '\n') bytes.Clear();   // stray CRLF between requests
                else if (n >= 4 && bytes[n - 4] == '\r' && bytes[n - 3] == '\n' && bytes[n - 2] == '\r' && bytes[n - 1] == '\n')
                    return Encoding.UTF8.GetString(bytes.ToArray(), 0, n - 4);
            }
        }

        private static string ReadBody(Stream stream, HttpRequest req)
        {
            var body = new MemoryStream();
            if (string.Equals(req.Header("Transfer-Encoding"), "chunked", StringComparison.OrdinalIgnoreCase))
            {
                while (true)
                {
                    int size = Convert.ToInt32(ReadLine(stream).Split(';')[0].Trim(), 16);
                    if (size == 0)
                    {
                        while (ReadLine(stream).Length > 0) { }
                        break;
                    }
                    Copy(stream, body, size);
                    ReadLine(stream);
                }
            }
            else if (int.TryParse(req.Header("Content-Length"), out int length))
            {
                Copy(stream, body, length);
            }
            // The body is always decoded as UTF-8, while HttpListener hands over the raw
            // InputStream and reports the request's charset as ContentEncoding.
            return Encoding.UTF8.GetString(body.ToArray());
        }

        private static string ReadLine(Stream stream)
        {
            var sb = new StringBuilder();
            int b;
            while ((b = stream.ReadByte()) >= 0 && b != '\n') if (b != '\r') sb.Append((char)b);
            if (b < 0) throw new IOException("connection closed");
            return sb.ToString();
        }

        private static void Copy(Stream from, Stream to, int count)
        {
            var buffer = new byte[8192];
            while (count > 0)
            {
                int n = from.Read(buffer, 0, Math.Min(buffer.Length, count));
                if (n <= 0) throw new IOException("connection closed");
                to.Write(buffer, 0, n);
                count -= n;
            }
        }

        private static void Write(Stream stream, string text)
        {
            byte[] bytes = Encoding.ASCII.GetBytes(text);
            stream.Write(bytes, 0, bytes.Length);
            stream.Flush();
        }

        private static string Reason(int code)
        {
            switch (code)
            {
                case 200: return "OK";
                case 400: return "Bad Request";
                case 401: return "Unauthorized";
                case 404: return "Not Found";
                case 405: return "Method Not Allowed";
                // Any code not listed gets this reason phrase, unlike HttpListener, which fills in
                // the standard description for each status code (403 would read Forbidden there).
                default: return "Internal Server Error";
            }
        }
    }
}
