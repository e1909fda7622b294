/*
 * Extends the RestSharp client so that each synchronous Execute call records JSON snapshots of the
 * outgoing request and the received response in two public string properties. ReadEvent turns such
 * a JSON snapshot into a multi-line text log entry. OnBeforeDeserialization, OnBeforeRequest and
 * Target only hold values and have no behavior here. Every Execute overwrites the snapshots, so
 * they describe only the latest call made on that instance.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using Newtonsoft.Json.Converters;
using RestSharp;
using System;
using System.Linq;
using System.Xml.Serialization;

namespace Integration
{
    public class OnBeforeDeserialization
    {
        public Method Method { get; set; }
        public Target Target { get; set; }

    }

    public class Target
    {

    }
    public class OnBeforeRequest
    {
        public Method Method { get; set; }
        public Target Target { get; set; }
    }
    public class RestClientBase : RestClient
    {
        public string requestResult { get; set; }
        public string responsetResult { get; set; }
        public RestClientBase() : base() { }

        public RestClientBase(string baseUrl) : base(baseUrl) { }

        public RestClientBase(Uri baseUrl) : base(baseUrl) { }

        /// <summary>
        /// Only this synchronous Execute overload is intercepted. The request snapshot is stored
        /// before the base call runs; a null or empty serialization keeps the previous
        /// requestResult.
        /// </summary>
        public override IRestResponse Execute(IRestRequest request)
        {
            var result = JsonConvert.SerializeObject(request);
            if (!string.IsNullOrEmpty(result))
            {
                this.requestResult = result;
            }


            var output = base.Execute(request);
            // A null response leaves responsetResult unchanged from the previous call.
            if (output != null)
            {
                this.responsetResult = JsonConvert.SerializeObject(output);
            }

            return output;
        }
      

        /// <summary>
        /// Response must deserialize into a RequestViewModel whose Request and Headers are present.
        /// The same string is parsed twice, once for the request section and once for the response
        /// section.
        /// </summary>
        public static string ReadEvent(string Response)
        {
            RequestViewModel RequestViewModel = JsonConvert.DeserializeObject<RequestViewModel>(Response);

            string StringEvent = "";
            StringEvent = StringEvent + "Request URL" + RequestViewModel.ResponseUri + Environment.NewLine;

            // The start and end stamps are both taken while the text is built, using an hh
            // (12-hour) field, so they record formatting time rather than the time of the HTTP
            // call.
            StringEvent = StringEvent + "Início =>  " + DateTime.Now.ToString("dd-MM-yyyy hh:mm:ss") + " " + Environment.NewLine;

            int Op = (int)RequestViewModel.Request.Method;

            // Only GET, POST, PUT and DELETE are named; any other method value, such as PATCH, is
            // written as GET.
            switch (Op)
            {
                case (int)Method.GET:
                    StringEvent = StringEvent + "Method : GET" + Environment.NewLine;
                    break;
                case (int)Method.POST:
                    StringEvent = StringEvent + "Method : POST" + Environment.NewLine;
                    break;
                case (int)Method.PUT:
                    StringEvent = StringEvent + "Method : PUT" + Environment.NewLine;
                    break;
                case (int)Method.DELETE:
                    StringEvent = StringEvent + "Method : DELETE" + Environment.NewLine;
                    break;
                default:
                    StringEvent = StringEvent + "Method : GET" + Environment.NewLine;
                    break;
            }

            StringEvent = StringEvent + "Params for request " + Environment.NewLine;
            // Each request parameter is written as a Key/Value line. An empty list writes just the
            // heading.
            if (RequestViewModel.Request.Parameters.Any())
            {
                foreach (Parameter item in RequestViewModel.Request.Parameters)
                {
                    StringEvent = StringEvent + "Key " + item.Name + " Value " + item.Value + " " + Environment.NewLine;
                }
            }

            // The null-conditional access means a request without a body writes an empty Body
            // line.
            StringEvent = StringEvent + "Body : " + RequestViewModel.Request.Body?.ToString() + Environment.NewLine;

            //2 - TRATAMOS O RESPONSE

            RequestViewModel RequestViewResponseModel = JsonConvert.DeserializeObject<RequestViewModel>(Response);

            StringEvent = StringEvent + "Response URL " + RequestViewResponseModel.ResponseUri + Environment.NewLine;

            StringEvent = StringEvent + "Params for response " + Environment.NewLine;
            // Response headers are listed under the "Params for response" heading in the same
            // Key/Value form.
            foreach (var item in RequestViewResponseModel.Headers)
            {
                StringEvent = StringEvent + "Key " + item.Name + " Value " + item.Value + " " + Environment.NewLine;
            }

            StringEvent = StringEvent + "Body : " + RequestViewResponseModel.Content + Environment.NewLine;

            StringEvent = StringEvent + "Status Code  : " + RequestViewResponseModel.StatusCode.ToString() + Environment.NewLine;

            StringEvent = StringEvent + "Status Description  : " + RequestViewResponseModel.StatusDescription + Environment.NewLine;

            StringEvent = StringEvent + "Fim  =>  " + DateTime.Now.ToString("dd-MM-yyyy hh:mm:ss") + " " + Environment.NewLine;

            StringEvent = StringEvent + "================================================================================" + Environment.NewLine;

            return StringEvent;
        }
    }
}
