// Stand-in for the SimpleJSON library (JSONNode, JSONArray), which is outside code and not served by any registry here.
// It holds only the members this project calls; the parsing is handed to Newtonsoft.Json.
using System.Collections;
using Newtonsoft.Json.Linq;

namespace SimpleJSON
{
    public class JSONNode
    {
        protected readonly JToken token;

        protected JSONNode(JToken token)
        {
            this.token = token;
        }

        public static JSONNode Parse(string aJSON)
        {
            return Wrap(JToken.Parse(aJSON));
        }

        /// <summary>
        /// The node of a token; null where there is no token, as for a missing key
        /// </summary>
        protected static JSONNode Wrap(JToken token)
        {
            if (token == null)
                return null;
            if (token is JArray)
                return new JSONArray((JArray)token);
            return new JSONNode(token);
        }

        public JSONNode this[int aIndex] { get { return Wrap(token[aIndex]); } }

        public JSONNode this[string aKey] { get { return Wrap(token[aKey]); } }

        public JSONArray AsArray { get { return this as JSONArray; } }

        public int AsInt { get { return token.Value<int>(); } }

        public double AsDouble { get { return token.Value<double>(); } }

        public string Value { get { return token.Value<string>(); } }
    }

    public class JSONArray : JSONNode, IEnumerable
    {
        internal JSONArray(JArray array) : base(array) { }

        public IEnumerator GetEnumerator()
        {
            foreach (JToken item in token)
                yield return Wrap(item);
        }
    }
}
