using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace RenravelBrick.Tests
{
    /// <summary>
    /// A small HTTP server on 127.0.0.1 for the tests, also usable as a proxy: it answers each
    /// request with the next of the given answers (the last repeats) and notes each request line.
    /// </summary>
    internal sealed class LoopbackServer : IDisposable
    {
        /// <summary>
        /// Port 0 lets the system pick a free port, which Url reads back from LocalEndpoint.
        /// </summary>
        private readonly TcpListener _listener = new TcpListener(IPAddress.Loopback, 0);
        private readonly Tuple<int, string>[] _answers;

        public LoopbackServer(params Tuple<int, string>[] answers)
        {
            _answers = answers;
            _listener.Start();
            // A background thread left blocked in AcceptTcpClient does not keep the test process
            // alive.
            new Thread(Serve) { IsBackground = true }.Start();
        }

        public List<string> RequestLines { get; } = new List<string>();

        public string Url => "http://127.0.0.1:" + ((IPEndPoint)_listener.LocalEndpoint).Port + "/";

        /// <summary>An address on this machine where nothing listens.</summary>
        public static string Closed()
        {
            // Binds a free port, reads its number and stops listening, so connections to the
            // returned URL are refused.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var url = "http://127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port + "/";
            listener.Stop();
            return url;
        }

        private void Serve()
        {
            try
            {
                while (true)
                {
                    using (var client = _listener.AcceptTcpClient())
                    using (var stream = client.GetStream())
                    {
                        var reader = new StreamReader(stream, Encoding.ASCII);
                        var lines = new List<string>();
                        // Reads header lines up to the empty line that ends them, or null at end
                        // of stream; any request body is left unread.
                        for (var line = reader.ReadLine(); !string.IsNullOrEmpty(line); line = reader.ReadLine())
                        {
                            lines.Add(line);
                        }

                        Tuple<int, string> answer;
                        lock (RequestLines)
                        {
                            RequestLines.Add(lines[0]);
                            // The count after adding is a one-based request number, and Math.Min
                            // keeps the last answer repeating: with three answers, the fourth
                            // request gives min(4, 3) - 1 = 2.
                            answer = _answers[Math.Min(RequestLines.Count, _answers.Length) - 1];
                        }

                        var body = Encoding.UTF8.GetBytes(answer.Item2);
                        // Content-Length is the UTF-8 byte count of the body, and Connection:
                        // close tells the client that the connection ends after this reply, as the
                        // using block ensures.
                        var head = Encoding.ASCII.GetBytes("HTTP/1.1 " + answer.Item1 + " Test\r\nContent-Type: text/plain\r\nContent-Length: "
                                                           + body.Length + "\r\nConnection: close\r\n\r\n");
                        stream.Write(head, 0, head.Length);
                        stream.Write(body, 0, body.Length);
                    }
                }
            }
            catch (Exception)
            {
                // The listener was stopped.
            }
        }

        public void Dispose()
        {
            // Stopping the listener makes the blocked AcceptTcpClient throw, which Serve catches
            // to end its loop.
            _listener.Stop();
        }
    }
}
