// Stand-in for Android's org.json, over Newtonsoft.Json: JSONObject, JSONArray and JSONException as Android's behave.
using System;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Org.Json
{
    public class JSONException : Exception
    {
        public JSONException(string message) : base(message) { }
    }

    public class JSONObject : Java.Lang.Object
    {
        internal readonly JObject Token;
        public JSONObject() { Token = new JObject(); }
        public JSONObject(string json) { Token = Parse(json) as JObject ?? throw new JSONException("Value " + json + " cannot be converted to JSONObject"); }
        internal JSONObject(JObject token) { Token = token; }

        internal static JToken Parse(string json)
        {
            try
            {
                return JToken.ReadFrom(new JsonTextReader(new StringReader(json ?? "")) { DateParseHandling = DateParseHandling.None });
            }
            catch (JsonException e)
            {
                throw new JSONException(e.Message);
            }
        }

        internal static JToken Wrap(object value) => value is JSONObject o ? o.Token : value is JSONArray a ? a.Token : JToken.FromObject(value);

        internal static string Write(JToken token, int indent)
        {
            var text = new StringWriter();
            token.WriteTo(new JsonTextWriter(text) { Formatting = indent > 0 ? Formatting.Indented : Formatting.None, Indentation = indent });
            return text.ToString().Replace("/", "\\/");
        }

        public JSONObject Put(string name, object value)
        {
            if (value == null)
            {
                Token.Remove(name);
            }
            else
            {
                // Numbers are not checked here, unlike Android's put, which throws JSONException
                // for a NaN or infinite value.
                Token[name] = Wrap(value);
            }
            return this;
        }

        JToken Get(string name) => Token[name] ?? throw new JSONException("No value for " + name);

        public string GetString(string name) => Get(name) is JValue v && v.Type == JTokenType.String ? (string)v : Write(Get(name), 0);

        public JSONArray GetJSONArray(string name) => Get(name) is JArray a ? new JSONArray(a) : throw new JSONException("Value " + Get(name) + " at " + name + " of type " + Get(name).Type + " cannot be converted to JSONArray");

        public static string Quote(string data) => data == null ? "\"\"" : Write(new JValue(data), 0);

        public string ToString(int indentSpaces) => Write(Token, indentSpaces);

        public override string ToString() => Write(Token, 0);
    }

    public class JSONArray : Java.Lang.Object
    {
        internal readonly JArray Token;
        internal JSONArray(JArray token) { Token = token; }
        public int Length() => Token.Count;

        public JSONObject GetJSONObject(int index) => (index >= 0 && index < Token.Count ? Token[index] : throw new JSONException("Index " + index + " out of range [0.." + Token.Count + ")")) is JObject o ? new JSONObject(o) : throw new JSONException("Value at " + index + " cannot be converted to JSONObject");

        public override string ToString() => JSONObject.Write(Token, 0);
    }
}
