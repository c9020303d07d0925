// Stand-in for SimpleJSON's JSON entry point: Parse hands the text to Newtonsoft.Json and builds the node tree.
using Newtonsoft.Json.Linq;

namespace SimpleJSON
{
    public static class JSON
    {
        public static JSONNode Parse(string text)
        {
            return JSONNode.FromToken(JToken.Parse(text));
        }
    }
}
