// Stand-in for Nancy 1.x: Nancy.NancyContext, Nancy.Request and Nancy.DynamicDictionary
// (the request, its signed-in user and the dynamic bag of route captures).
using System;
using System.Collections.Generic;
using System.Dynamic;
using Nancy.Security;

namespace Nancy
{
    public class NancyContext
    {
        public Request Request { get; internal set; }

        public Response Response { get; set; }

        public IUserIdentity CurrentUser { get; set; }

        /// <summary>The captures of the matched route.</summary>
        public dynamic Parameters { get; internal set; }

        internal NancyEngine Engine { get; set; }
    }

    public class Request
    {
        public string Method { get; internal set; }

        /// <summary>The path below the base path of the host, starting with "/".</summary>
        public string Path { get; internal set; }

        /// <summary>The base path of the host without trailing slash ("" or "/app").</summary>
        public string BasePath { get; internal set; }

        /// <summary>The raw query string including "?", or "".</summary>
        public string QueryString { get; internal set; }

        public IDictionary<string, string> Query { get; internal set; }

        public IDictionary<string, string> Form { get; internal set; }

        public IDictionary<string, string> Cookies { get; internal set; }

        /// <summary>Parses "a=1&amp;b=x+y" into a case-insensitive dictionary (first value wins).</summary>
        internal static IDictionary<string, string> ParseUrlEncoded(string text)
        {
            var d = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            foreach (string pair in (text ?? "").TrimStart('?').Split('&'))
            {
                if (pair.Length == 0) continue;
                int eq = pair.IndexOf('=');
                string key = Decode(eq < 0 ? pair : pair.Substring(0, eq));
                if (!d.ContainsKey(key))
                    d[key] = eq < 0 ? "" : Decode(pair.Substring(eq + 1));
            }
            return d;
        }

        private static string Decode(string s)
        {
            return Uri.UnescapeDataString(s.Replace('+', ' '));
        }
    }

    /// <summary>Route captures by name, read as p.name or p["name"]; a missing name reads as null.</summary>
    public class DynamicDictionary : DynamicObject
    {
        private readonly IDictionary<string, string> values;

        public DynamicDictionary(IDictionary<string, string> values)
        {
            this.values = values;
        }

        public override bool TryGetMember(GetMemberBinder binder, out object result)
        {
            result = Get(binder.Name);
            return true;
        }

        public override bool TryGetIndex(GetIndexBinder binder, object[] indexes, out object result)
        {
            result = Get(Convert.ToString(indexes[0]));
            return true;
        }

        private string Get(string name)
        {
            string v;
            return values.TryGetValue(name, out v) ? v : null;
        }

        internal IDictionary<string, string> Values { get { return values; } }
    }
}
