// Stand-in for SimpleJSON's JSONClass: a JSON object, its keys in insertion order.
using System.Collections;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;

namespace SimpleJSON
{
    public class JSONClass : JSONNode, IEnumerable<KeyValuePair<string, JSONNode>>
    {
        private readonly List<KeyValuePair<string, JSONNode>> _items = new List<KeyValuePair<string, JSONNode>>();

        public override int Count { get { return _items.Count; } }

        public override JSONNode this[string key]
        {
            get
            {
                int index = IndexOf(key);
                // A missing key gives null in this stub, while SimpleJSON gives a lazy-creator
                // node for that key.
                return index < 0 ? null : _items[index].Value;
            }
            set
            {
                int index = IndexOf(key);
                if (index < 0) _items.Add(new KeyValuePair<string, JSONNode>(key, value));
                else _items[index] = new KeyValuePair<string, JSONNode>(key, value);
            }
        }

        int IndexOf(string key)
        {
            return _items.FindIndex(kvp => kvp.Key == key);
        }

        public IEnumerator<KeyValuePair<string, JSONNode>> GetEnumerator() { return _items.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }

        internal override JToken ToToken()
        {
            JObject obj = new JObject();
            foreach (KeyValuePair<string, JSONNode> kvp in _items)
            {
                obj[kvp.Key] = kvp.Value == null ? JValue.CreateNull() : kvp.Value.ToToken();
            }
            return obj;
        }
    }
}
