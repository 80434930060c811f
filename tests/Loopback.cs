using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Microsoft.Phone.StandIn;

namespace Tests
{
    /// <summary>
    /// A server on a free loopback port that answers every request with the given function and
    /// keeps what it was sent; the phone's network is pointed at it.
    /// </summary>
    public sealed class Loopback : IDisposable
    {
        private readonly HttpListener _listener = new HttpListener();

        public Loopback(Func<HttpListenerRequest, string, Tuple<int, string>> answer)
        {
            var socket = new TcpListener(IPAddress.Loopback, 0);
            socket.Start();
            var port = ((IPEndPoint)socket.LocalEndpoint).Port;
            socket.Stop();
            Url = new Uri("http://127.0.0.1:" + port + "/");
            _listener.Prefixes.Add(Url.ToString());
            _listener.Start();
            Task.Run(async () =>
            {
                while (_listener.IsListening)
                {
                    HttpListenerContext context;
                    try { context = await _listener.GetContextAsync(); }
                    catch (Exception) { return; }
                    string body;
                    using (var reader = new System.IO.StreamReader(context.Request.InputStream))
                        body = reader.ReadToEnd();
                    lock (Requests)
                        Requests.Add(context.Request.HttpMethod + " " + context.Request.Url.PathAndQuery);
                    var reply = answer(context.Request, body);
                    var bytes = Encoding.UTF8.GetBytes(reply.Item2);
                    context.Response.StatusCode = reply.Item1;
                    context.Response.ContentType = "application/json";
                    context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                    context.Response.Close();
                }
            });
            PhoneNetwork.RouteTo(Url);
        }

        public Uri Url { get; private set; }

        public readonly List<string> Requests = new List<string>();

        public void Dispose()
        {
            PhoneNetwork.RouteTo(null);
            _listener.Close();
        }
    }
}
