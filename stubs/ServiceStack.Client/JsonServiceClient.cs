// Stand-in for ServiceStack.Client's JsonServiceClient: the one served version, 4.0.56, fails to load beside
// the ServiceStack.Text 10.5.0 the program uses (TypeLoadException for ServiceStack.Net40PclExport).
// A JSON HTTP client that posts and gets for real, at the base address it is given joined with the relative path.
using System;
using System.IO;
using System.Net;
using System.Text;
using Newtonsoft.Json;

namespace ServiceStack
{
    public class JsonServiceClient
    {
        public string BaseUri { get; }

        /// <summary>Sent with every request (for example "Authorization").</summary>
        public WebHeaderCollection Headers { get; } = new WebHeaderCollection();

        public JsonServiceClient(string baseUri)
        {
            BaseUri = baseUri;
        }

        public TResponse Get<TResponse>(string relativeOrAbsoluteUrl)
        {
            return Send<TResponse>("GET", relativeOrAbsoluteUrl, null);
        }

        /// <summary>
        /// A string request is sent as it is; any other object is sent as JSON.
        /// </summary>
        public TResponse Post<TResponse>(string relativeOrAbsoluteUrl, object request)
        {
            return Send<TResponse>("POST", relativeOrAbsoluteUrl, request);
        }

        private string Url(string relativeOrAbsoluteUrl)
        {
            if (Uri.TryCreate(relativeOrAbsoluteUrl, UriKind.Absolute, out var absoluto) && absoluto.Scheme.StartsWith("http"))
                return relativeOrAbsoluteUrl;
            return BaseUri.TrimEnd('/') + "/" + relativeOrAbsoluteUrl.TrimStart('/');
        }

        private TResponse Send<TResponse>(string method, string relativeOrAbsoluteUrl, object request)
        {
            var http = (HttpWebRequest)WebRequest.Create(Url(relativeOrAbsoluteUrl));
            http.Method = method;
            http.Accept = "application/json";
            foreach (string key in Headers.AllKeys)
                http.Headers[key] = Headers[key];

            if (request != null)
            {
                var body = request as string ?? JsonConvert.SerializeObject(request);
                var bytes = Encoding.UTF8.GetBytes(body);
                http.ContentType = "application/json";
                http.ContentLength = bytes.Length;
                using (var stream = http.GetRequestStream())
                    stream.Write(bytes, 0, bytes.Length);
            }

            string text;
            using (var response = (HttpWebResponse)http.GetResponse())
            using (var reader = new StreamReader(response.GetResponseStream(), Encoding.UTF8))
                text = reader.ReadToEnd();

            if (typeof(TResponse) == typeof(string))
                return (TResponse)(object)text;
            return JsonConvert.DeserializeObject<TResponse>(text);
        }
    }
}
