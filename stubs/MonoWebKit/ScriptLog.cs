// Stand-in for the browser engine of the WebBrowser control (assembly "mono-webkit").
// Every script call a page receives through HtmlDocument.InvokeScript is recorded here,
// where a test or a driver in the same process reads it.
using System;
using System.Collections.Generic;

namespace Mono.WebKit
{
    public class ScriptCall
    {
        public string Page;
        public string Function;
        // The arguments as Mono's WinForms writes them into the script before the engine gets
        // it: strings in double quotes, other values by ToString(), joined by commas.
        public string Arguments;
        public override string ToString() { return Function + "(" + Arguments + ")"; }
    }

    public static class ScriptLog
    {
        public static readonly List<ScriptCall> Calls = new List<ScriptCall>();
        public static event Action<ScriptCall> Invoked;

        internal static void Add(ScriptCall call)
        {
            lock (Calls) Calls.Add(call);
            Invoked?.Invoke(call);
        }
    }
}
