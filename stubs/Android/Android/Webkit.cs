// Stand-in for Android.Webkit.WebView (Mono.Android): holds the page it is given and the JavaScript interfaces added to it; a page function that forwards to an interface (function f(x){bridge.method(x);}) can be called, as the page's script would.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using Android.Content;
using Android.Views;
using Java.Interop;

namespace Android.Webkit
{
    [AttributeUsage(AttributeTargets.Method)]
    public sealed class JavascriptInterfaceAttribute : Attribute
    {
    }

    public class WebSettings
    {
        public bool JavaScriptEnabled { get; set; }
    }

    public class WebView : View
    {
        private static readonly Regex FunctionPattern = new Regex(
            @"function\s+(\w+)\s*\(\s*(\w*)\s*\)\s*\{\s*(\w+)\.(\w+)\(\s*(\w*)\s*\)\s*;?\s*\}", RegexOptions.Compiled);

        private readonly Dictionary<string, Java.Lang.Object> _interfaces = new Dictionary<string, Java.Lang.Object>();
        private readonly Dictionary<string, Match> _functions = new Dictionary<string, Match>();

        public WebView(Context context)
            : base(context)
        {
        }

        public WebSettings Settings { get; } = new WebSettings();

        public string Url { get; private set; }

        /// <summary>
        /// The HTML of the page shown, when it was given as data.
        /// </summary>
        public string Data { get; private set; }

        public void AddJavascriptInterface(Java.Lang.Object obj, string interfaceName)
        {
            _interfaces[interfaceName] = obj;
        }

        public void RemoveJavascriptInterface(string name)
        {
            _interfaces.Remove(name);
        }

        /// <summary>
        /// Shows the given HTML; the scripts of the previous page, injected ones included, are gone.
        /// </summary>
        public void LoadDataWithBaseURL(string baseUrl, string data, string mimeType, string encoding, string historyUrl)
        {
            Url = baseUrl;
            Data = data;
            _functions.Clear();
            DefineFunctions(data);
        }

        /// <summary>
        /// "javascript:" URLs run in the current page (here: define its functions); others are
        /// navigated to.
        /// </summary>
        public void LoadUrl(string url)
        {
            if (url.StartsWith("javascript:", StringComparison.OrdinalIgnoreCase))
            {
                if (Settings.JavaScriptEnabled)
                    DefineFunctions(url.Substring("javascript:".Length));
                return;
            }
            Url = url;
            Data = null;
            _functions.Clear();
        }

        /// <summary>
        /// Calls a function of the page with one string argument. Returns null when it ran, or why
        /// it could not.
        /// </summary>
        public string CallPageFunction(string name, string argument)
        {
            if (!Settings.JavaScriptEnabled)
                return "JavaScript is disabled";
            if (!_functions.TryGetValue(name, out var function))
                return $"the page defines no function {name}";
            if (!_interfaces.TryGetValue(function.Groups[3].Value, out var target))
                return $"{function.Groups[3].Value} is not defined";

            var jsName = function.Groups[4].Value;
            var method = target.GetType().GetMethods(BindingFlags.Public | BindingFlags.Instance)
                .FirstOrDefault(m => m.GetCustomAttribute<JavascriptInterfaceAttribute>() != null &&
                    (m.GetCustomAttribute<ExportAttribute>()?.Name ?? m.Name) == jsName);
            if (method == null)
                return $"{function.Groups[3].Value}.{jsName} is not a function";

            var passed = function.Groups[5].Value == function.Groups[2].Value ? argument : null;
            method.Invoke(target, new object[] { passed });
            return null;
        }

        private void DefineFunctions(string script)
        {
            if (string.IsNullOrEmpty(script))
                return;
            foreach (Match match in FunctionPattern.Matches(script))
                _functions[match.Groups[1].Value] = match;
        }
    }
}
