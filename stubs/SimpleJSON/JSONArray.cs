// Stand-in for SimpleJSON's JSONArray: an ordered list of nodes.
using System.Collections;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;

namespace SimpleJSON
{
    public class JSONArray : JSONNode, IEnumerable<JSONNode>
    {
        private readonly List<JSONNode> _items = new List<JSONNode>();

        public override int Count { get { return _items.Count; } }

        public override JSONNode this[int index]
        {
            // An index out of range gives null in this stub, while SimpleJSON gives a lazy-creator
            // node.
            get { return index >= 0 && index < _items.Count ? _items[index] : null; }
            set { if (index >= 0 && index < _items.Count) _items[index] = value; else _items.Add(value); }
        }

        public override void Add(JSONNode item) { _items.Add(item); }

        public IEnumerator<JSONNode> GetEnumerator() { return _items.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }

        internal override JToken ToToken()
        {
            JArray array = new JArray();
            foreach (JSONNode item in _items)
            {
                array.Add(item == null ? JValue.CreateNull() : item.ToToken());
            }
            return array;
        }
    }
}
