// Stand-in for DeltaDNA.Params (DeltaDNA analytics SDK): the key/value parameters of an event.
using System.Collections.Generic;

namespace DeltaDNA
{
    public class Params
    {
        private readonly Dictionary<string, object> values = new Dictionary<string, object>();

        public Params AddParam(string key, object value)
        {
            values[key] = value;
            return this;
        }

        public object GetParam(string key)
        {
            object value;
            return values.TryGetValue(key, out value) ? value : null;
        }

        public Dictionary<string, object> AsDictionary()
        {
            return new Dictionary<string, object>(values);
        }
    }
}
