// Stand-in for Nancy 1.x: the view engine (after Nancy's SuperSimpleViewEngine). Views are the files
// <root>/views/<name>.html. Syntax: @Model.A.B and @Current.A (HTML-encoded values; an optional ';'
// ends a name), @Each.A ... @EndEach over a collection of the model, @If.A / @IfNot.A ... @EndIf on
// a value of the current item inside @Each, else of the model (true: a true bool, a non-empty
// collection, any other non-null value).
using System;
using System.Collections;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Text.RegularExpressions;

namespace Nancy
{
    internal class ViewEngine
    {
        private static readonly Regex EachBlock = new Regex(@"@Each\.([\w.]+);?(.*?)@EndEach;?", RegexOptions.Singleline);
        private static readonly Regex IfBlock = new Regex(@"@If(Not)?\.([\w.]+);?(.*?)@EndIf;?", RegexOptions.Singleline);
        private static readonly Regex Value = new Regex(@"@(Model|Current)((?:\.\w+)*);?");

        private readonly IRootPathProvider rootPathProvider;

        public ViewEngine(IRootPathProvider rootPathProvider)
        {
            this.rootPathProvider = rootPathProvider;
        }

        public Response Render(string viewName, object model)
        {
            string file = Path.Combine(rootPathProvider.GetRootPath(), "views", viewName + ".html");
            if (!File.Exists(file))
                throw new FileNotFoundException("View '" + viewName + "' was not found.", file);
            return Process(File.ReadAllText(file), model, null);
        }

        private static string Process(string template, object model, object current)
        {
            if (current == null)
                template = EachBlock.Replace(template, m => string.Concat(
                    ((IEnumerable)Eval(model, m.Groups[1].Value) ?? new object[0]).Cast<object>()
                        .Select(item => Process(m.Groups[2].Value, model, item))));
            template = IfBlock.Replace(template, m => IsTrue(Eval(current ?? model, m.Groups[2].Value)) != m.Groups[1].Success ? m.Groups[3].Value : "");
            return Value.Replace(template, m => WebUtility.HtmlEncode(Convert.ToString(
                Eval(m.Groups[1].Value == "Model" ? model : current, m.Groups[2].Value.TrimStart('.')), CultureInfo.InvariantCulture)));
        }

        private static object Eval(object target, string path)
        {
            foreach (string name in path.Split(new[] { '.' }, StringSplitOptions.RemoveEmptyEntries))
            {
                if (target == null)
                    return null;
                PropertyInfo prop = target.GetType().GetProperty(name, BindingFlags.Public | BindingFlags.Instance);
                if (prop == null)
                    throw new InvalidOperationException("View: " + target.GetType().Name + " has no property " + name + ".");
                target = prop.GetValue(target, null);
            }
            return target;
        }

        private static bool IsTrue(object value)
        {
            if (value is bool)
                return (bool)value;
            if (value is IEnumerable && !(value is string))
                return ((IEnumerable)value).Cast<object>().Any();
            return value != null;
        }
    }
}
