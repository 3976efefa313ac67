// Stand-in for the nickname web service: answers GET ?steam=ID with 200 and {"nickname": ...}
// for a registered id, and 404 otherwise. It listens on loopback only.
using System;
using System.Collections.Generic;
using System.Net;
using System.Text.Json;
using System.Threading.Tasks;

namespace NicknameApi
{
    public sealed class NicknameService : IDisposable
    {
        private readonly HttpListener _listener = new HttpListener();
        private readonly IReadOnlyDictionary<string, string> _nicknames;

        /// <summary>
        /// Serves the nicknames at the host and port of the URL, which must be a loopback address.
        /// </summary>
        public NicknameService(string url, IReadOnlyDictionary<string, string> nicknames)
        {
            Uri uri = new Uri(url);
            if (!uri.IsLoopback)
            {
                throw new ArgumentException("the nickname service listens on loopback only, not " + url);
            }
            _nicknames = nicknames;
            _listener.Prefixes.Add(uri.GetLeftPart(UriPartial.Authority) + "/");
            _listener.Start();
            Task.Run(Serve);
        }

        private async Task Serve()
        {
            while (true)
            {
                HttpListenerContext context;
                try
                {
                    context = await _listener.GetContextAsync();
                }
                catch (Exception) when (!_listener.IsListening)
                {
                    return;
                }
                string steam = context.Request.QueryString["steam"];
                if (context.Request.HttpMethod == "GET" && steam != null && _nicknames.TryGetValue(steam, out string nickname))
                {
                    context.Response.ContentType = "application/json";
                    await context.Response.OutputStream.WriteAsync(JsonSerializer.SerializeToUtf8Bytes(new Dictionary<string, string> { ["nickname"] = nickname }));
                }
                else
                {
                    context.Response.StatusCode = 404;
                }
                context.Response.Close();
            }
        }

        public void Dispose() => _listener.Close();
    }
}
