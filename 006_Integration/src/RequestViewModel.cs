using RestSharp;
using System;
using System.Collections.Generic;
using System.Net;

namespace Integration
{
    /// <summary>
    /// The JSON of a serialized response as RestClientBase.ReadEvent reads it back: the request
    /// that was sent, and the answer's address, headers, body and status.
    /// </summary>
    public class RequestViewModel
    {
        public Uri ResponseUri { get; set; }
        public RequestViewModelRequest Request { get; set; }
        public List<RequestViewModelParametro> Headers { get; set; }
        public string Content { get; set; }
        public HttpStatusCode StatusCode { get; set; }
        public string StatusDescription { get; set; }
    }

    public class RequestViewModelRequest
    {
        public Method Method { get; set; }
        public List<RequestViewModelParametro> Parameters { get; set; }
        public object Body { get; set; }
    }

    /// <summary>
    /// A parameter or header as serialized; it converts back to a RestSharp Parameter.
    /// </summary>
    public class RequestViewModelParametro
    {
        public string Name { get; set; }
        public object Value { get; set; }
        public ParameterType Type { get; set; }

        public static explicit operator Parameter(RequestViewModelParametro parametro)
        {
            return new Parameter(parametro.Name, parametro.Value, parametro.Type);
        }
    }
}
