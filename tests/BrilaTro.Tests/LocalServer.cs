/*
 * Runs a one-shot HTTP server on the loopback address for tests. The constructor picks a free
 * port, starts listening, and hands a single request to a background task. That task records the
 * request's headers and body, then sends the fixed status, optional redirect and UTF-8 body. Read
 * the recorded request only after the client call returns.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;

namespace BrilaTro.Tests
{
    /// <summary>
    /// An HTTP server on 127.0.0.1 that answers the first request with the given status, body and
    /// redirect location, and keeps that request's headers and body for the test to read.
    /// </summary>
    internal sealed class LocalServer : IDisposable
    {
        private readonly HttpListener listener = new HttpListener();
        private readonly Task serving;

        public string Url { get; }
        public WebHeaderCollection RequestHeaders { get; private set; }
        public string RequestBody { get; private set; }

        public LocalServer(int status, string body, string contentType = "application/json", string location = null)
        {
            // Binding to port 0 lets the OS pick a free port, and the probe is stopped so the
            // HttpListener can bind that port.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            Url = "http://127.0.0.1:" + port + "/";
            listener.Prefixes.Add(Url);
            listener.Start();
            serving = Task.Run(() =>
            {
                // Blocks until a request arrives, and no later request is answered.
                HttpListenerContext context = listener.GetContext();
                RequestHeaders = (WebHeaderCollection)context.Request.Headers;
                using (var reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
                {
                    RequestBody = reader.ReadToEnd();
                }
                byte[] answer = Encoding.UTF8.GetBytes(body);
                context.Response.StatusCode = status;
                if (location != null)
                {
                    context.Response.RedirectLocation = location;
                }
                context.Response.ContentType = contentType + "; charset=utf-8";
                // The length is set before writing, so the body goes out with a fixed
                // Content-Length.
                context.Response.ContentLength64 = answer.Length;
                context.Response.OutputStream.Write(answer, 0, answer.Length);
                context.Response.Close();
            });
        }

        public void Dispose()
        {
            // Waits at most five seconds for the request to be handled, then closes the listener
            // even if no request came.
            serving.Wait(TimeSpan.FromSeconds(5));
            listener.Close();
        }
    }
}
