// Stand-in of the Windows Phone platform (not a phone): the phone's network. With the setting
// SERVICES_SERVER (a URL such as http://127.0.0.1:5000/), every request to https://HOST/path goes
// to SERVER/HOST/path instead; unset, hosts are reached as written.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Net;
using System.Net.Http;

namespace Microsoft.Phone.StandIn
{
    public static class PhoneNetwork
    {
        public const string Setting = "SERVICES_SERVER";

        private static Uri _server;
        private static bool _registered;

        static PhoneNetwork()
        {
            var server = Environment.GetEnvironmentVariable(Setting);
            if (!String.IsNullOrEmpty(server))
                RouteTo(new Uri(server));
        }

        /// <summary>Reads the setting; the app calls it as it starts.</summary>
        internal static void Start()
        {
        }

        /// <summary>Points every https host at the server; null reaches the hosts again.</summary>
        public static void RouteTo(Uri server)
        {
            _server = server;
            if (!_registered)
            {
                _registered = WebRequest.RegisterPrefix("https://", new RoutedRequestCreator());
                DiagnosticListener.AllListeners.Subscribe(new Observer<DiagnosticListener>(listener =>
                {
                    if (listener.Name == "HttpHandlerDiagnosticListener")
                        listener.Subscribe(new Observer<KeyValuePair<string, object>>(Redirect));
                }));
            }
        }

        /// <summary>A request made another way (WebRequest.CreateHttp, HttpClient) is routed as it is sent.</summary>
        private static void Redirect(KeyValuePair<string, object> sending)
        {
            var request = sending.Key == "System.Net.Http.Request" ? sending.Value.GetType().GetProperty("Request").GetValue(sending.Value) as HttpRequestMessage : null;
            if (request != null)
                request.RequestUri = Map(request.RequestUri);
        }

        private sealed class Observer<T> : IObserver<T>
        {
            private readonly Action<T> _next;

            public Observer(Action<T> next)
            {
                _next = next;
            }

            public void OnNext(T value)
            {
                _next(value);
            }

            public void OnCompleted()
            {
            }

            public void OnError(Exception error)
            {
            }
        }

        public static Uri Map(Uri uri)
        {
            if (_server == null || !uri.IsAbsoluteUri || uri.Scheme != Uri.UriSchemeHttps)
                return uri;
            return new Uri(_server, uri.Host + uri.PathAndQuery);
        }

        private class RoutedRequestCreator : IWebRequestCreate
        {
            public WebRequest Create(Uri uri)
            {
                return WebRequest.CreateHttp(Map(uri));
            }
        }
    }
}
