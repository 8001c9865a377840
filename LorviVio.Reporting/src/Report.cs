/*
 * Defines the reporting contract and its XSLT-based base implementation. A Report holds a name, an
 * output file, a resource directory, a list of ReportTemplate entries and a table of custom tags,
 * while subclasses supply GetTagValue and Publish. XsltReport.Publish turns each template into an
 * XsltDocument, whose Transform calls back into the report for tag values, and then saves the
 * result to the report's file. Progress events from each document are re-raised by the report, and
 * setting Visible to true opens the saved file. The report also answers COM IObjectSafety queries.
 */
using System;
using System.Collections;
using System.Text;
using System.IO;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Xsl;
using System.Xml.XPath;
using System.Runtime.InteropServices;
using System.Security;
using LorviVio.Common;
using System.Text.RegularExpressions;

namespace LorviVio.Reporting {
	public enum ChartType {
		AreaChart, 
		LineChart, LineChartCurrency, LineChartDecimal, LineChartPercent, LineChartDualYAxis,
		ColumnChart, ColumnChartCurrency, ColumnChartDecimal,
		PieChartPercent, PieChartCurrency, LineColumnChart
	};

	public enum YAxisFormat {
		Currency, Decimal, Integer, Percent
	};

    /// <summary>
    /// Output of one template: Transform fills the document from a report and Save writes it to a
    /// path, so Transform has to run first; ProblemReport lists problems gathered while
    /// transforming.
    /// </summary>
    public interface IDocument{
        string Name { get;}
        string FileName { get;}
        string[] ProblemReport { get;}
        void AppendDocument(IDocument doc);
        void Transform(IReport report);
        void Save(string filename);
    }

    [Guid("F061C771-3679-40ff-8270-BE8DDC7F942C")]
    public abstract class Report : IReport, IProgressProvider, IObjectSafety {
        private const int INTERFACESAFE_FOR_UNTRUSTED_CALLER = 0x00000001; // Caller of interface may be untrusted
        private const int INTERFACESAFE_FOR_UNTRUSTED_DATA = 0x00000002;

        protected string reportName;
        protected string filename;
        protected string resourcePath;
        /// <summary>
        /// ReportTemplate values in the order they were added; Publish walks them in this order and
        /// does not sort by Ordinal.
        /// </summary>
        protected ArrayList templates;
        /// <summary>
        /// Written by AddTag; the base class never reads it, so each GetTagValue implementation
        /// decides whether to consult it.
        /// </summary>
        protected Hashtable customTags;

        public event ProgressEventHandler Progress;

        public abstract bool Visible { get;set;}

        public string ReportName {
            get { return reportName; }
        }

        public string FileName {
            get { return filename; }
        }

        public string WorkingDirectory {
            // Directory part of the output path: a bare file name such as "out.htm" gives an empty
            // string, and a null filename gives null.
            get { return Path.GetDirectoryName(filename); }
        }

        public string ResourceDirectory {
            get { return resourcePath; }
            // A non-null path that does not exist is created, missing parents included; null is
            // stored without any check.
            set {
                if (value!=null && !Directory.Exists(value))
                    Directory.CreateDirectory(value);
                resourcePath = value;
            }
        }

        public void AddTemplate(ReportTemplate template) {
            templates.Add(template);
        }

        public void AddTemplate(XmlNode n) {
            templates.Add(new ReportTemplate(n));
        }

        /// <summary>
        /// Resolves a tag found in an XSLT template to the value placed in the transform input;
        /// XsltDocument calls it once per xsl:value-of select and records any exception as a
        /// problem instead of failing.
        /// </summary>
        public abstract object GetTagValue(string tagName);

        /// <summary>
        /// Last write wins: adding an existing name replaces its value instead of throwing, as
        /// Hashtable.Add would.
        /// </summary>
        public void AddTag(string tagName, object tagValue) {
            if (customTags.ContainsKey(tagName))
                customTags[tagName] = tagValue;
            else
                customTags.Add(tagName, tagValue);
        }

        public abstract IDocument Publish();

        public int GetInterfaceSafetyOptions(ref Guid riid, ref int pdwSupportedOptions, ref int pdwEnabledOptions) {
            // This object writes files, creates directories, loads stylesheets from
            // arbitrary paths and launches external programs, so it does not declare
            // itself safe for INTERFACESAFE_FOR_UNTRUSTED_CALLER or
            // INTERFACESAFE_FOR_UNTRUSTED_DATA.
            pdwSupportedOptions = 0;
            // Zero for both masks, returned with S_OK (0), tells the host that no safety option is
            // supported or enabled for any requested interface.
            pdwEnabledOptions = 0;
            return 0;

        }

        /// <summary>
        /// Accepts and ignores every request, so nothing set here changes what
        /// GetInterfaceSafetyOptions reports.
        /// </summary>
        public void SetInterfaceSafetyOptions(ref Guid riid, int dwOptionSetMask, int dwEnabledOptions) { }

        /// <summary>
        /// Only stores the arguments and creates empty collections; no file or directory is touched
        /// until publishing.
        /// </summary>
        public Report(string name, string filename) {
            reportName = name;
            this.filename = filename;
            templates = new ArrayList();
            customTags = new Hashtable();
        }

        /// <summary>
        /// Attached to each document's Progress event; re-raises it with this report as sender, so
        /// listeners subscribe once, to the report.
        /// </summary>
        protected void OnDocumentProgress(object sender, ProgressEventArgs e) {
            if (Progress != null) Progress(this, e);
        }

        /// <summary>
        /// A null message selects the percent-only ProgressEventArgs constructor; with no
        /// subscribers nothing is created.
        /// </summary>
        protected void DoProgress(int percentComplete, string message) {
            if (Progress != null) {
                if (message == null) {
                    Progress(this, new ProgressEventArgs(percentComplete));
                } else {
                    Progress(this, new ProgressEventArgs(percentComplete, message));
                }
            }
        }
    }

	/// <summary>
	/// Base for reports built by XSLT: Publish runs each template through an XsltDocument and saves
	/// to FileName, while subclasses still provide GetTagValue.
	/// </summary>
	public abstract class XsltReport : Report {
        private bool visible = false;

        public string ResourceURL{
            get { return "file:///" + resourcePath.Replace("\\", "/").Replace(" ", "%20") + "/";}
        }

        public override bool Visible {
            get { return visible; }
            // Only true has an effect: it opens the file and latches visible, so assigning false
            // afterwards leaves it true.
            set {
                if (value) {
                    string url = "file:///" + filename.Replace("\\", "/");
                    // The extension test is case-sensitive, so only a lowercase ".doc" tries
                    // LaunchWord; any exception from it falls back to LaunchIE with a file URL
                    // whose spaces are left unescaped.
                    if (Path.GetExtension(filename) == ".doc") {
                        try {
                            Win32.LaunchWord(filename);
                        } catch (Exception) {
                            Win32.LaunchIE(url);
                        }
                    } else {
                        Win32.LaunchIE(url);
                    }
                    visible = true;
                }
            }
        }

        public XsltReport(string reportName, string filename)
            : base(reportName, filename) {
                visible = false;
        }

        /// <summary>
        /// Each template gets its own XsltDocument whose progress is routed through
        /// OnDocumentProgress; the first becomes the returned document, and each later one is
        /// appended to it and then disposed.
        /// </summary>
        public override IDocument Publish() {
            XsltDocument doc = null, d;
            IDocument retval;

            try {
                // With a null filename no template is transformed.
                if (filename != null) {
                    foreach (ReportTemplate rt in templates) {
                        d = new XsltDocument(rt);
                        d.Progress += new ProgressEventHandler(OnDocumentProgress);
                        d.Transform(this);
                        if (doc == null)
                            doc = d;
                        else {
                            doc.AppendDocument(d);
                            d.Dispose();
                        }
                    }
                }
                doc.Save(filename);
                retval = doc;
            } catch (Exception e){
                // Any failure while transforming, appending or saving is rethrown under one
                // message, with the cause as InnerException.
                throw new Exception("Could not publish report.",e);
            }
            return retval;
        }

        /// <summary>
        /// Matches an attribute value broken across lines by &amp;#xD; entities; the loop below
        /// turns ="\n&amp;#xD;  go()&amp;#xD;\n" into ="go()", dropping any = or quote inside the
        /// value as well.
        /// </summary>
        private static Regex reBadAttr = new Regex("=\"[ \n\r\t]*&#xD;[ \n\r\t]*.+&#xD;[ \n\r\t]*\"",
                RegexOptions.Compiled);
        /// <summary>
        /// Matches a lowercase attribute whose value starts with a line break and holds only
        /// letters, digits, spaces and _();,' characters, such as onclick="\n  run(1)\n"; the last
        /// loop removes its line breaks.
        /// </summary>
        private static Regex reSplitTag = new Regex("[a-z]+=\"[\r\n]+[ a-zA-Z0-9_();,']+[\r\n ]*\"",
                RegexOptions.Compiled);
        /// <summary>
        /// Matches a self-closed script, div, select, textarea or span element, which the second
        /// loop rewrites as an explicit start and end tag pair.
        /// </summary>
        private static Regex reTruncatedTag = new Regex("<(script|div|select|textarea|span)[^>]+/>", RegexOptions.Compiled);

        /// <summary>
        /// Rewrites an HTML file in place: reads it with BOM detection, decodes entities,
        /// normalises line breaks and some empty elements, repairs attributes and tags with the
        /// three patterns, and writes it back as UTF-8.
        /// </summary>
        protected void CleanHtml(string htmlFilePath) {
            string htmlString = "";
            using (StreamReader reader = new StreamReader(htmlFilePath, true)) {

                htmlString = reader.ReadToEnd();
                // Order matters: single-escaped entities are decoded first, then double-escaped
                // ones such as &amp;lt;, and only then plain &amp;, so that &amp;lt; becomes < and
                // not &lt;.
                htmlString = htmlString.Replace("&lt;", "<");
                htmlString = htmlString.Replace("&gt;", ">");
                htmlString = htmlString.Replace("&quot;", "\"");
                htmlString = htmlString.Replace("&apos;", "'");
                htmlString = htmlString.Replace("&amp;lt;", "<");
                htmlString = htmlString.Replace("&amp;gt;", ">");
                htmlString = htmlString.Replace("&amp;quot;", "\"");
                htmlString = htmlString.Replace("&amp;nbsp;", "&nbsp;");
                htmlString = htmlString.Replace("&amp;", "&");
                // &#xA; entities become real newlines, CRLF becomes LF, and a single pass
                // collapses doubled newlines, so three newlines in a row leave two.
                htmlString = htmlString.Replace("&#xA;", "\n");
                htmlString = htmlString.Replace("\r\n", "\n");
                htmlString = htmlString.Replace("\n\n", "\n");
                // Explicit empty end tags become self-closing: <img src="a.png"></img> turns into
                // <img src="a.png" />.
                htmlString = htmlString.Replace("></link>", " />");
                htmlString = htmlString.Replace("></img>", " />");
                htmlString = htmlString.Replace("></input>", " />");
                htmlString = htmlString.Replace(@" xmlns=""""", "");
                // Drops everything before the first "<"; the text must contain a "<", because
                // IndexOf returns -1 otherwise and Substring throws.
                htmlString = htmlString.Substring(htmlString.IndexOf("<"));
                htmlString = htmlString.Replace("Â", "");

                Match m = reBadAttr.Match(htmlString);
                // Each match is replaced everywhere it occurs, and the search resumes at the same
                // index because the text after it has shifted.
                while (m.Success) {
                    string attribute = "=\"" + m.Value.Replace("&#xD;", "").Replace("\"", "").Replace("\n", "").Replace("=", "").Trim() + "\"";
                    htmlString = htmlString.Replace(m.Value, attribute);
                    m = reBadAttr.Match(htmlString, m.Index);
                }
                m = reTruncatedTag.Match(htmlString);
                while (m.Success) {
                    string terminalTag = "";
                    if (m.Value.StartsWith("<div"))
                        terminalTag = "></div>";
                    else if (m.Value.StartsWith("<script"))
                        terminalTag = "></script>";
                    else if (m.Value.StartsWith("<select"))
                        terminalTag = "></select>";
                    else if (m.Value.StartsWith("<span"))
                        terminalTag = "></span>";
                    else
                        terminalTag = "></textarea>";

                    // Cuts the trailing "/>" and appends the end tag, so <div id="x"/> becomes
                    // <div id="x"></div>; anything other than div, script, select or span is
                    // textarea, the only other name the pattern allows.
                    string closedTag = m.Value.Substring(0, m.Value.Length - 2).Trim() + terminalTag;
                    htmlString = htmlString.Replace(m.Value, closedTag);
                    m = reTruncatedTag.Match(htmlString, m.Index);
                }
                m = reSplitTag.Match(htmlString);
                while (m.Success) {
                    string repStr = m.Value.Replace("\n", "").Replace("\r", "");
                    htmlString = htmlString.Replace(m.Value, repStr);
                    m = reSplitTag.Match(htmlString, m.Index);
                }
            }
            // The reader's using block has closed the file by now, so it can be reopened here and
            // overwritten.
            using (StreamWriter sw = new StreamWriter(htmlFilePath, false, Encoding.UTF8)) {
                sw.Write(htmlString);
            }
        }
    }

    /// <summary>
    /// Immutable description of one template: a name, the path of its XSLT file and an ordinal.
    /// </summary>
    [Guid("471AE4D0-07EA-401d-AE8F-D74AA8AF6769")]
    public struct ReportTemplate {
        public readonly string Name;
        public readonly string FileName;
        public readonly int Ordinal;

        public ReportTemplate(string name, string filename, int ordinal) {
            this.Name = name;
            this.FileName = filename;
            this.Ordinal = ordinal;
        }

        /// <summary>
        /// Reads a config element: &lt;summary ordinal="2"&gt;summary.xslt&lt;/summary&gt; gives
        /// Name "summary", FileName "summary.xslt" and Ordinal 2. The element needs a first child
        /// whose Value is the path, such as a text node, and an integer ordinal attribute; a
        /// missing attribute throws.
        /// </summary>
        public ReportTemplate(XmlNode reportNode) {
            this.Name = reportNode.Name;
            this.FileName = reportNode.FirstChild.Value;
            this.Ordinal = Convert.ToInt32(reportNode.Attributes["ordinal"].Value);
        }
    }

    [Guid("DB20FF56-523C-45b0-B48A-EF049D2A3EBA")]
    public interface IReport : IProgressProvider {
        bool Visible { get; set; }
        string ReportName { get; }
        string FileName { get; }
        string WorkingDirectory { get; }
        string ResourceDirectory { get; set; }
        void AddTemplate(ReportTemplate template);
        void AddTemplate(XmlNode n);
        void AddTag(string tagName, object tagValue);
        object GetTagValue(string tagName);
        IDocument Publish();
    }
}
