/*
 * Parses JSON text into a JObject and reads typed values from it by key. Each reader returns
 * false, instead of throwing, when the object is null, the key is absent or the token has another
 * type. A failed parse is logged as a warning and leaves the out object null.
 */
using System;
using Newtonsoft.Json.Linq;

namespace DSAUtility
{
    /// <summary>
    /// Reads values out of JSON documents.
    /// </summary>
    public class JsonController : LoggingBaseClass
    {
        public bool GetObject(string json, out JObject jObject)
        {
            try
            {
                jObject = JObject.Parse(json);
                return true;
            }
            catch (Exception ex)
            {
                DsaUtility.Logging.TraceWarning("Failed to parse JSON", ex, GetType());
                jObject = null;
                return false;
            }
        }

        public bool ReadStringValueByKey(JObject jObject, string key, out string value)
        {
            var token = jObject?[key];
            // Only string tokens count, so a number such as 5 gives null. A blank string is still
            // written to value, but the method returns false.
            value = token != null && token.Type == JTokenType.String ? token.Value<string>() : null;
            return !string.IsNullOrWhiteSpace(value);
        }

        public bool ReadIntValueByKey(JObject jObject, string key, out int value)
        {
            var token = jObject?[key];
            value = 0;
            if (token == null)
            {
                return false;
            }

            // A string "5" or a float 5.0 is refused here, and value stays 0.
            if (token.Type != JTokenType.Integer)
            {
                return false;
            }

            value = token.Value<int>();
            return true;
        }
    }
}
