// Stand-in for SimpleJSON's JSONNode: a JSON tree node; parsing and writing are handed to Newtonsoft.Json.
using System.Globalization;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace SimpleJSON
{
    public class JSONNode
    {
        public virtual string Value { get { return string.Empty; } set { } }
        public virtual int Count { get { return 0; } }
        public virtual JSONNode this[string key] { get { return null; } set { } }
        public virtual JSONNode this[int index] { get { return null; } set { } }

        public virtual void Add(JSONNode item) { }

        public bool AsBool
        {
            get
            {
                bool result;
                return bool.TryParse(Value, out result) ? result : !string.IsNullOrEmpty(Value) && Value != "0";
            }
        }

        public int AsInt
        {
            get
            {
                int result;
                return int.TryParse(Value, NumberStyles.Integer, CultureInfo.InvariantCulture, out result) ? result : 0;
            }
        }

        public float AsFloat
        {
            get
            {
                float result;
                return float.TryParse(Value, NumberStyles.Float, CultureInfo.InvariantCulture, out result) ? result : 0f;
            }
        }

        public JSONArray AsArray { get { return this as JSONArray; } }
        public JSONClass AsObject { get { return this as JSONClass; } }

        internal virtual JToken ToToken() { return JValue.CreateNull(); }

        internal static JSONNode FromToken(JToken token)
        {
            switch (token.Type)
            {
                case JTokenType.Object:
                    JSONClass obj = new JSONClass();
                    foreach (JProperty property in ((JObject)token).Properties())
                    {
                        obj[property.Name] = FromToken(property.Value);
                    }
                    return obj;
                case JTokenType.Array:
                    JSONArray array = new JSONArray();
                    foreach (JToken item in (JArray)token)
                    {
                        array.Add(FromToken(item));
                    }
                    return array;
                case JTokenType.Null:
                    return new JSONData(string.Empty);
                case JTokenType.Boolean:
                    return new JSONData((bool)token);
                default:
                    return new JSONData(System.Convert.ToString(((JValue)token).Value, CultureInfo.InvariantCulture));
            }
        }

        public override string ToString()
        {
            return ToToken().ToString(Formatting.None);
        }

        public static implicit operator JSONNode(string value)
        {
            return new JSONData(value);
        }

        public static implicit operator string(JSONNode node)
        {
            return node == null ? null : node.Value;
        }
    }
}
