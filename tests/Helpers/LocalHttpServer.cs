// HTTP/1.1 server on 127.0.0.1 for tests (the network is closed): one request per connection,
// answered by the handler. As default web proxy (UseAsProxy) it gets the requests for any http://
// host without DNS; Request.Uri is the absolute URI either way.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace Tests.Helpers
{
    /// <summary>
    /// Serve fills one of these per request and queues it in Requests before the handler sees it;
    /// header names match in any case, so the Host and Content-Length lookups also find "host" or
    /// "content-length".
    /// </summary>
    public class HttpRequestData
    {
        public string Method;
        public Uri Uri;
        public Dictionary<string, string> Headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        public byte[] Body;
    }

    public class HttpAnswer
    {
        public int Status = 200;
        public Dictionary<string, string> Headers = new Dictionary<string, string>();
        public byte[] Body = new byte[0];

        public static HttpAnswer Text(string text, int status = 200)
        {
            return new HttpAnswer { Status = status, Body = Encoding.UTF8.GetBytes(text) };
        }
    }

    public sealed class LocalHttpServer : IDisposable
    {
        /// <summary>
        /// Port 0 lets the system choose a free port, and Url reads that port back from
        /// LocalEndpoint, which the constructor's Start has already bound.
        /// </summary>
        private readonly TcpListener _listener = new TcpListener(IPAddress.Loopback, 0);
        private readonly Func<HttpRequestData, HttpAnswer> _handler;
        /// <summary>
        /// This is set only by UseAsProxy, so Dispose puts the earlier proxy back only for a server
        /// that took over the default.
        /// </summary>
        private IWebProxy _previousProxy;
        public readonly ConcurrentQueue<HttpRequestData> Requests = new ConcurrentQueue<HttpRequestData>();
        public string Url { get { return "http://127.0.0.1:" + ((IPEndPoint)_listener.LocalEndpoint).Port + "/"; } }

        public LocalHttpServer(Func<HttpRequestData, HttpAnswer> handler)
        {
            _handler = handler;
            _listener.Start();
            // The accept loop runs on a background thread, so it cannot keep the process alive,
            // and each connection is served on the thread pool. Once Stop closes the listener,
            // AcceptTcpClient throws and the catch ends the loop.
            new Thread(() =>
            {
                try { while (true) { var client = _listener.AcceptTcpClient(); ThreadPool.QueueUserWorkItem(_ => Serve(client)); } }
                catch (Exception) { } // stopped
            }) { IsBackground = true }.Start();
        }

        /// <summary>
        /// The default proxy is process-wide, so from here on every WebRequest without its own
        /// proxy arrives with an absolute URI in its request line. It returns this so the call can
        /// follow the constructor.
        /// </summary>
        public LocalHttpServer UseAsProxy()
        {
            _previousProxy = WebRequest.DefaultWebProxy;
            WebRequest.DefaultWebProxy = new WebProxy(Url);
            return this;
        }

        public void Dispose()
        {
            if (_previousProxy != null)
                WebRequest.DefaultWebProxy = _previousProxy;
            _listener.Stop();
        }

        /// <summary>
        /// It reads the request line, then headers up to the blank line, then exactly
        /// Content-Length body bytes, and answers once. The using blocks close the connection
        /// afterwards, as the Connection: close header announces.
        /// </summary>
        private void Serve(TcpClient client)
        {
            using (client)
            using (var stream = client.GetStream())
            try
            {
                var request = new HttpRequestData();
                string[] first = ReadLine(stream).Split(' ');
                request.Method = first[0];
                for (string line = ReadLine(stream); line.Length > 0; line = ReadLine(stream))
                    request.Headers[line.Substring(0, line.IndexOf(':'))] = line.Substring(line.IndexOf(':') + 1).Trim();
                request.Uri = first[1].StartsWith("/") ? new Uri("http://" + request.Headers["Host"] + first[1]) : new Uri(first[1]);
                string length;
                request.Body = new byte[request.Headers.TryGetValue("Content-Length", out length) ? int.Parse(length) : 0];
                // Read may return fewer bytes than asked, so this loops. n starts at 1 to enter
                // the loop, and a 0 read ends it with the rest of Body left as zeros.
                for (int read = 0, n = 1; read < request.Body.Length && n > 0; read += n)
                    n = stream.Read(request.Body, read, request.Body.Length - read);
                Requests.Enqueue(request);

                HttpAnswer answer = _handler(request);
                // Casting to HttpStatusCode gives the reason text, so 404 becomes "NotFound" and a
                // status with no name prints as its digits.
                var head = new StringBuilder("HTTP/1.1 " + answer.Status + " " + (HttpStatusCode)answer.Status + "\r\n");
                foreach (var header in answer.Headers)
                    head.Append(header.Key + ": " + header.Value + "\r\n");
                // Content-Length is the body length even for HEAD, whose body is then left out.
                head.Append("Content-Length: " + answer.Body.Length + "\r\nConnection: close\r\n\r\n");
                stream.Write(Encoding.ASCII.GetBytes(head.ToString()), 0, head.Length);
                if (request.Method != "HEAD")
                    stream.Write(answer.Body, 0, answer.Body.Length);
            }
            catch (Exception) { } // the client went away
        }

        /// <summary>
        /// Bytes are read one at a time so nothing past the header block is taken from the body
        /// read. Each CR is dropped and each byte maps to one char; at end of stream the line read
        /// so far is returned, and an empty one ends the header loop.
        /// </summary>
        private static string ReadLine(Stream stream)
        {
            var line = new StringBuilder();
            for (int b = stream.ReadByte(); b >= 0 && b != '\n'; b = stream.ReadByte())
                if (b != '\r')
                    line.Append((char)b);
            return line.ToString();
        }
    }
}
