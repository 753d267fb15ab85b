// Stand-in for the Windows Runtime types of Windows.Data.Json, which no package serves for net48.
// It hands on to Newtonsoft.Json.
using System.Collections.Generic;
using Newtonsoft.Json.Linq;

namespace Windows.Data.Json
{
    public interface IJsonValue
    {
        JsonArray GetArray();
        JsonObject GetObject();
        double GetNumber();
    }

    public sealed class JsonObject
    {
        private readonly JObject value;

        internal JsonObject(JObject value)
        {
            this.value = value;
        }

        public static JsonObject Parse(string input)
        {
            return new JsonObject(JObject.Parse(input));
        }

        public IJsonValue this[string key]
        {
            get
            {
                if (!value.TryGetValue(key, out var token))
                {
                    throw new KeyNotFoundException(key);
                }
                return new JsonValue(token);
            }
        }
    }

    public sealed class JsonArray
    {
        private readonly JArray value;

        internal JsonArray(JArray value)
        {
            this.value = value;
        }

        public IJsonValue this[int index] => new JsonValue(value[index]);
    }

    /// <summary>
    /// A value read as the wrong kind throws, as in the Windows Runtime.
    /// </summary>
    internal sealed class JsonValue : IJsonValue
    {
        private readonly JToken token;

        internal JsonValue(JToken token)
        {
            this.token = token;
        }

        public JsonArray GetArray()
        {
            return new JsonArray((JArray)token);
        }

        public JsonObject GetObject()
        {
            return new JsonObject((JObject)token);
        }

        public double GetNumber()
        {
            return token.Value<double>();
        }
    }
}
