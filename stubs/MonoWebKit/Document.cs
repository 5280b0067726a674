// Stand-in for the browser engine of the WebBrowser control (assembly "mono-webkit").
// The loaded page: its URL and text, no DOM. InvokeScript records the call in ScriptLog and
// returns null. Members Mono's WinForms never calls for the program throw NotSupportedException.
using System;
using System.Text.RegularExpressions;
using Mono.WebBrowser.DOM;

namespace Mono.WebKit
{
    public class Document : IDocument
    {
        public Document(string url, string text) { Url = url; Text = text; }

        public string Url { get; private set; }
        // The page file's text, null when the URL names no readable file.
        public string Text { get; private set; }

        public string Title
        {
            get { Match m = Regex.Match(Text ?? "", "<title>(.*?)</title>", RegexOptions.IgnoreCase | RegexOptions.Singleline); return m.Success ? m.Groups[1].Value.Trim() : ""; }
            set { throw WebBrowser.No(); }
        }

        // Mono's HtmlDocument.InvokeScript(name, args) sends "eval ('name(args)');".
        public string InvokeScript(string script)
        {
            Match m = Regex.Match(script, @"^eval \('([^(]*)\((.*)\)'\);$", RegexOptions.Singleline);
            ScriptLog.Add(m.Success
                ? new ScriptCall { Page = Url, Function = m.Groups[1].Value, Arguments = m.Groups[2].Value }
                : new ScriptCall { Page = Url, Function = script });
            return null;
        }

        public IWindow Window { get { return null; } }
        public event EventHandler LoadStopped;

        public IAttribute CreateAttribute(string name) { throw WebBrowser.No(); }
        public IElement CreateElement(string tagName) { throw WebBrowser.No(); }
        public IElement GetElementById(string id) { throw WebBrowser.No(); }
        public IElement GetElement(int x, int y) { throw WebBrowser.No(); }
        public IElementCollection GetElementsByTagName(string name) { throw WebBrowser.No(); }
        public void Write(string text) { throw WebBrowser.No(); }
        public IElement Active { get { throw WebBrowser.No(); } }
        public IElementCollection Anchors { get { throw WebBrowser.No(); } }
        public IElementCollection Applets { get { throw WebBrowser.No(); } }
        public IElement Body { get { throw WebBrowser.No(); } }
        public IElement DocumentElement { get { throw WebBrowser.No(); } }
        public IDocumentType DocType { get { throw WebBrowser.No(); } }
        public string Domain { get { throw WebBrowser.No(); } }
        public IElementCollection Forms { get { throw WebBrowser.No(); } }
        public IElementCollection Images { get { throw WebBrowser.No(); } }
        public IDOMImplementation Implementation { get { throw WebBrowser.No(); } }
        public IElementCollection Links { get { throw WebBrowser.No(); } }
        public IStylesheetList Stylesheets { get { throw WebBrowser.No(); } }
        public string ActiveLinkColor { get { throw WebBrowser.No(); } set { throw WebBrowser.No(); } }
        public string Background { get { throw WebBrowser.No(); } set { throw WebBrowser.No(); } }
        public string BackColor { get { throw WebBrowser.No(); } set { throw WebBrowser.No(); } }
        public string Charset { get { throw WebBrowser.No(); } set { throw WebBrowser.No(); } }
        public string Cookie { get { throw WebBrowser.No(); } set { throw WebBrowser.No(); } }
        public string ForeColor { get { throw WebBrowser.No(); } set { throw WebBrowser.No(); } }
        public string LinkColor { get { throw WebBrowser.No(); } set { throw WebBrowser.No(); } }
        public string VisitedLinkColor { get { throw WebBrowser.No(); } set { throw WebBrowser.No(); } }

        // INode
        public INode InsertBefore(INode newChild, INode refChild) { throw WebBrowser.No(); }
        public INode ReplaceChild(INode newChild, INode oldChild) { throw WebBrowser.No(); }
        public INode RemoveChild(INode child) { throw WebBrowser.No(); }
        public INode AppendChild(INode child) { throw WebBrowser.No(); }
        public void FireEvent(string name) { throw WebBrowser.No(); }
        public void AttachEventHandler(string name, EventHandler handler) { throw WebBrowser.No(); }
        public void DetachEventHandler(string name, EventHandler handler) { throw WebBrowser.No(); }
        public void AttachEventHandler(string name, Delegate handler) { throw WebBrowser.No(); }
        public void DetachEventHandler(string name, Delegate handler) { throw WebBrowser.No(); }
        public IAttributeCollection Attributes { get { throw WebBrowser.No(); } }
        public INodeList ChildNodes { get { throw WebBrowser.No(); } }
        public INode FirstChild { get { throw WebBrowser.No(); } }
        public INode LastChild { get { throw WebBrowser.No(); } }
        public string LocalName { get { throw WebBrowser.No(); } }
        public INode Next { get { throw WebBrowser.No(); } }
        public IDocument Owner { get { throw WebBrowser.No(); } }
        public INode Parent { get { throw WebBrowser.No(); } }
        public INode Previous { get { throw WebBrowser.No(); } }
        public NodeType Type { get { throw WebBrowser.No(); } }
        public string Value { get { throw WebBrowser.No(); } set { throw WebBrowser.No(); } }
        public IntPtr AccessibleObject { get { throw WebBrowser.No(); } }
        public event NodeEventHandler Click, DoubleClick, KeyDown, KeyPress, KeyUp, MouseDown, MouseEnter, MouseLeave, MouseMove, MouseOver, MouseUp, OnFocus, OnBlur;
    }
}
