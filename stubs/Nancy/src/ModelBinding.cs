// Stand-in for Nancy 1.x: Nancy.ModelBinding (module.Bind<T>()): fills the public properties of a
// new T from the form, the query and the route captures (first found wins, names ignore case),
// converting the text to each property's type.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Reflection;

namespace Nancy.ModelBinding
{
    public static class ModuleExtensions
    {
        public static TModel Bind<TModel>(this NancyModule module)
        {
            var model = (TModel)Activator.CreateInstance(typeof(TModel), true);
            var sources = new List<IDictionary<string, string>> { module.Request.Form, module.Request.Query };
            var captures = module.Context.Parameters as DynamicDictionary;
            if (captures != null) sources.Add(captures.Values);
            foreach (PropertyInfo prop in typeof(TModel).GetProperties(BindingFlags.Public | BindingFlags.Instance))
            {
                if (!prop.CanWrite) continue;
                foreach (var source in sources)
                {
                    string text;
                    if (FindIgnoreCase(source, prop.Name, out text))
                    {
                        prop.SetValue(model, prop.PropertyType == typeof(string) ? text
                            : TypeDescriptor.GetConverter(prop.PropertyType).ConvertFrom(null, CultureInfo.InvariantCulture, text));
                        break;
                    }
                }
            }
            return model;
        }

        private static bool FindIgnoreCase(IDictionary<string, string> source, string name, out string value)
        {
            foreach (var kv in source)
                if (string.Equals(kv.Key, name, StringComparison.OrdinalIgnoreCase)) { value = kv.Value; return true; }
            value = null;
            return false;
        }
    }
}
