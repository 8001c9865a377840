// Stand-in for the MSHTML interop types (mshtml) that the browser (002) and the content loader
// (005) read: a document for one location, with its page script object, active element,
// frames and selection. It holds what it is given and parses no HTML.
using System;
using System.Collections.Generic;

namespace mshtml
{
    public interface IHTMLDocument
    {
        object Script { get; }
    }

    public interface IHTMLDocument2 : IHTMLDocument
    {
        IHTMLElement activeElement { get; }
        FramesCollection frames { get; }
        IHTMLSelectionObject selection { get; }
        string url { get; }
    }

    public interface IHTMLElement
    {
        object document { get; }
        string id { get; }
        string tagName { get; }
        object getAttribute(string strAttributeName, int lFlags);
    }

    public interface IHTMLElement2
    {
        bool attachEvent(string @event, object pdisp);
        void detachEvent(string @event, object pdisp);
    }

    public interface IHTMLInputElement
    {
        string type { get; }
        string value { get; }
    }

    public interface IHTMLSelectionObject
    {
        void empty();
    }

    public class HTMLDocumentClass : IHTMLDocument, IHTMLDocument2, IHTMLSelectionObject, MsHtmHstInterop.ICustomDoc
    {
        private readonly string location;
        private readonly HTMLWindowScript script = new HTMLWindowScript();
        private readonly FramesCollection frameList = new FramesCollection();

        public HTMLDocumentClass(string url)
        {
            location = url;
        }

        public object Script { get { return script; } }
        public string url { get { return location; } }
        public FramesCollection frames { get { return frameList; } }
        public IHTMLSelectionObject selection { get { return this; } }

        /// <summary>The element with the focus; the page's user sets it.</summary>
        public IHTMLElement activeElement { get; set; }

        /// <summary>The host's UI handler, as MSHTML would call it.</summary>
        public MsHtmHstInterop.IDocHostUIHandler UIHandler { get; private set; }

        public void SetUIHandler(MsHtmHstInterop.IDocHostUIHandler pUIHandler)
        {
            UIHandler = pUIHandler;
        }

        public void empty() { }
    }

    /// <summary>
    /// The page's script object. No script runs: the calls that the host makes to the page
    /// functions are recorded, by name with their arguments.
    /// </summary>
    public class HTMLWindowScript
    {
        public readonly List<KeyValuePair<string, object[]>> Calls = new List<KeyValuePair<string, object[]>>();

        public void SetContentModule(object module) { Calls.Add(new KeyValuePair<string, object[]>("SetContentModule", new[] { module })); }
        public void LoadForm() { Calls.Add(new KeyValuePair<string, object[]>("LoadForm", new object[0])); }
        public void SetData(object id, object value) { Calls.Add(new KeyValuePair<string, object[]>("SetData", new[] { id, value })); }
        public void CommitChanges() { Calls.Add(new KeyValuePair<string, object[]>("CommitChanges", new object[0])); }
    }

    public class FramesCollection
    {
        public readonly List<HTMLWindow2Class> Windows = new List<HTMLWindow2Class>();

        public virtual object item(ref object pvarIndex)
        {
            return Windows[Convert.ToInt32(pvarIndex)];
        }
    }

    public class HTMLWindow2Class
    {
        public virtual IHTMLDocument2 document { get; set; }
    }

    public class HTMLInputElementClass : IHTMLElement, IHTMLElement2, IHTMLInputElement
    {
        private readonly Dictionary<string, object> attributes = new Dictionary<string, object>();

        public virtual string id { get; set; }
        public virtual string type { get; set; }
        public virtual string value { get; set; }
        public virtual object document { get; set; }
        public virtual string tagName { get { return "INPUT"; } }

        public object getAttribute(string strAttributeName, int lFlags)
        {
            object v;
            return attributes.TryGetValue(strAttributeName, out v) ? v : null;
        }

        public void setAttribute(string strAttributeName, object AttributeValue)
        {
            attributes[strAttributeName] = AttributeValue;
        }

        public bool attachEvent(string @event, object pdisp) { return true; }
        public void detachEvent(string @event, object pdisp) { }
    }

    public class HTMLIFrameClass
    {
    }
}
