// Stand-in for the warranty server: answers the plug-in's warranty look-ups on an HttpListener
// from a JSON data file that is read again on each request.
using System.Net;
using System.Text;
using System.Text.Json;

namespace Torritix.SupportAssist.Client.WarrantyServer
{
    /// <summary>
    /// The data file maps a service tag to its record: a JSON array, the reply served with 200,
    /// an object {"Code": "…"}, served as a 500 error, or a string, served as a 503 plain-text
    /// body as from a gateway.
    /// </summary>
    public sealed class WarrantyServer : IDisposable
    {
        #region Private Members

        private readonly HttpListener _listener = new();
        private readonly string _dataPath;

        #endregion

        #region Public Methods

        public WarrantyServer(string url, string dataPath)
        {
            _dataPath = dataPath;
            _listener.Prefixes.Add(url);
            _listener.Start();
            Task.Run(ServeAsync);
        }

        /// <summary>
        /// WarrantyServer URL DATA.json
        /// </summary>
        public static void Main(string[] args)
        {
            if (args.Length != 2)
            {
                Console.Error.WriteLine("usage: WarrantyServer URL DATA.json");
                return;
            }
            using var server = new WarrantyServer(args[0], args[1]);
            Console.WriteLine($"Warranty server listening on {args[0]}; press Ctrl+C to stop.");
            Thread.Sleep(Timeout.Infinite);
        }

        public void Dispose() => _listener.Close();

        #endregion

        #region Private Methods

        private async Task ServeAsync()
        {
            while (_listener.IsListening)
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
                (int status, string body) = Answer(context.Request);
                Console.WriteLine($"{context.Request.HttpMethod} {context.Request.Url?.PathAndQuery} -> {status}");
                byte[] bytes = Encoding.UTF8.GetBytes(body);
                context.Response.StatusCode = status;
                context.Response.ContentType = "application/json";
                await context.Response.OutputStream.WriteAsync(bytes);
                context.Response.Close();
            }
        }

        private (int Status, string Body) Answer(HttpListenerRequest request)
        {
            if (string.IsNullOrEmpty(request.Headers["apiKey"]) || string.IsNullOrEmpty(request.Headers["supportAssist-API-Key"]))
            {
                return Error(401, "401");
            }
            using JsonDocument data = JsonDocument.Parse(File.ReadAllText(_dataPath));
            string? serviceTag = request.QueryString["serviceTag"];
            if (string.IsNullOrEmpty(serviceTag) || !data.RootElement.TryGetProperty(serviceTag, out JsonElement record))
            {
                return Error(404, "404");
            }
            return record.ValueKind switch
            {
                JsonValueKind.Array => (200, record.GetRawText()),
                JsonValueKind.String => (503, record.GetString()!),
                _ => Error(500, record.GetProperty("Code").GetString()!)
            };
        }

        private static (int, string) Error(int status, string code) =>
            (status, JsonSerializer.Serialize(new { Code = code }));

        #endregion
    }
}
