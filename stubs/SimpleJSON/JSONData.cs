// Stand-in for SimpleJSON's JSONData: a leaf value, kept as text as SimpleJSON keeps it.
using System.Globalization;
using Newtonsoft.Json.Linq;

namespace SimpleJSON
{
    public class JSONData : JSONNode
    {
        private string _value;

        public JSONData(string value) { _value = value; }
        public JSONData(bool value) { _value = value ? "true" : "false"; }
        public JSONData(int value) { _value = value.ToString(CultureInfo.InvariantCulture); }
        public JSONData(float value) { _value = value.ToString(CultureInfo.InvariantCulture); }
        public JSONData(double value) { _value = value.ToString(CultureInfo.InvariantCulture); }

        public override string Value { get { return _value; } set { _value = value; } }

        internal override JToken ToToken() { return new JValue(_value); }
    }
}
