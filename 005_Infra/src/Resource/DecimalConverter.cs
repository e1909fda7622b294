/*
 * Newtonsoft.Json converter that reads decimal and nullable decimal values from JSON numbers or
 * from strings in Spanish number format. Writing always throws, so it is meant only for
 * deserialization.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Globalization;

namespace Infra.Resource
{
    public class DecimalConverter : JsonConverter
    {
        public override Boolean CanConvert(System.Type objectType)
        {
            return objectType == typeof(decimal) || objectType == typeof(decimal?);
        }

        public override object ReadJson(JsonReader reader, System.Type objectType, object existingValue, JsonSerializer serializer)
        {
            var token = JToken.Load(reader);
            if (token.Type == JTokenType.Integer || token.Type == JTokenType.Float)
                return token.ToObject<decimal>();

            if (token.Type == JTokenType.String)
                return decimal.Parse(token.ToString(), CultureInfo.GetCultureInfo("es-ES"));

            if (token.Type == JTokenType.Null && objectType == typeof(decimal?))
                return null;

            throw new JsonSerializationException("Unexpected token type: " + token.Type);
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            throw new NotSupportedException();
        }
    }
}
