// Stand-in for the SupportAssist client framework: the REST client and its registration.
using System.Net;
using System.Text.Json;
using Microsoft.Extensions.DependencyInjection;

namespace Torritix.SupportAssist.Client.RestFramework
{
    public interface IRestClient
    {
        T GetResponse<T>(string url, Dictionary<string, string> headers, Dictionary<string, string> queryParams, out string errorMessage);
    }

    public class RestClient : IRestClient
    {
        /// <summary>
        /// Sends a GET with the headers and the query values added to the URL, and reads the JSON
        /// reply. An HTTP error is thrown as the WebException that holds the HttpWebResponse.
        /// </summary>
        public T GetResponse<T>(string url, Dictionary<string, string> headers, Dictionary<string, string> queryParams, out string errorMessage)
        {
            string query = string.Join("&", queryParams.Select(p => Uri.EscapeDataString(p.Key) + "=" + Uri.EscapeDataString(p.Value ?? string.Empty)));
#pragma warning disable SYSLIB0014 // HttpWebRequest, so that errors arrive as WebException.
            var request = (HttpWebRequest)WebRequest.Create(query.Length == 0 ? url : url + (url.Contains('?') ? "&" : "?") + query);
#pragma warning restore SYSLIB0014
            request.Method = "GET";
            foreach (var header in headers)
            {
                request.Headers[header.Key] = header.Value ?? string.Empty;
            }
            using var response = (HttpWebResponse)request.GetResponse();
            using var reader = new StreamReader(response.GetResponseStream());
            errorMessage = string.Empty;
            return JsonSerializer.Deserialize<T>(reader.ReadToEnd())!;
        }
    }
}

namespace Torritix.SupportAssist.Client.RestFramework.Contracts
{
    public static class RestClientServiceCollectionExtensions
    {
        public static IServiceCollection AddRestClient(this IServiceCollection services) =>
            services.AddSingleton<IRestClient, RestClient>();
    }
}
