/*
 * Renders one report template. The stylesheet file is scanned as text for xsl:value-of select
 * expressions, each is resolved through the report's GetTagValue, and the results form a small XML
 * document that the same stylesheet then transforms. The output, with image paths pointed at the
 * report's resource URL, stays in a memory stream until Save writes it to disk. Failed tag lookups
 * are collected in ProblemReport instead of stopping the run, and Dispose releases the buffered
 * output.
 */
using System;
using System.Data;
using System.Collections.Generic;
using System.Text;
using System.Xml;
using System.Xml.Xsl;
using System.Xml.XPath;
using System.IO;
using System.Windows.Forms;
using System.Text.RegularExpressions;
using System.CodeDom.Compiler;
using LorviVio.Common;


namespace LorviVio.Reporting {
 	
    internal class XsltDocument : IDocument, IProgressProvider, IDisposable {
        private const bool useMHTML = false;
        string name;
        string xsltFile;
        /// <summary>
        /// Holds the finished output after Transform; it is null before then, which makes Save
        /// write nothing.
        /// </summary>
        MemoryStream xformStream;
        List<string> problems;
        XsltReport report;

        public event ProgressEventHandler Progress;

        public string Name {
            get { return name; }
        }

        public string FileName {
            get { return xsltFile; }
        }

        public string[] ProblemReport {
            get { return problems.ToArray(); }
        }

        public void AppendDocument(IDocument doc) {
            throw new Exception("Not supported.");
        }

        public void Transform(IReport report) {
            // The report must be an XsltReport, because its ResourceURL is read after the
            // transform.
            this.report = report as XsltReport;
            XmlDocument xml = GetData(report);

            xformStream = new MemoryStream();
            string output = "";
            using (XmlTextWriter xtw = new XmlTextWriter(xformStream, System.Text.Encoding.UTF8)) {
                xtw.Formatting = Formatting.Indented;
                xtw.Indentation = 2;
                xtw.IndentChar = ' ';

                XslCompiledTransform xform = new XslCompiledTransform();
                // The stylesheet is loaded from the same file GetData scanned, so its selects
                // refer to the elements built under reportValues.
                xform.Load(xsltFile);
                xform.Transform(xml, xtw);

                // Disposing this reader also closes the first memory stream, which is why a fresh
                // stream is created below to hold the final text.
                using (StreamReader sr = new StreamReader(xtw.BaseStream)) {
                    xtw.BaseStream.Position = 0;
                    output = sr.ReadToEnd();
                    output = output.Replace("./ReportImageDirectory/", (report as XsltReport).ResourceURL);
                }
            }

            // GetBytes does not emit a byte order mark, so the stream holds only the encoded text.
            UTF8Encoding encoding = new UTF8Encoding(true);
            byte[] bytes = encoding.GetBytes(output);
            xformStream = new MemoryStream();
            xformStream.Write(bytes, 0, bytes.Length);
        }

        public void Save(string filename) {
            if (xformStream != null) {
                // leaveOpen keeps xformStream usable after the reader is closed, and the position
                // is reset before each read, so Save can run more than once.
                using (StreamReader sr = new StreamReader(xformStream, Encoding.UTF8, true, 1024, true)) {
                    xformStream.Position = 0;
                    using (StreamWriter sw = new StreamWriter(filename, false, Encoding.UTF8)) {
                        sw.Write(sr.ReadToEnd());
                    }
                }
            }
        }

        public XsltDocument(ReportTemplate rt) {
            this.name = rt.Name;
            this.xsltFile = rt.FileName;
            problems = new List<string>();
        }

        /// <summary>
        /// Returns the data for the given xslt template.
        /// </summary>
        /// <param name="report">Report contains the callback functions.</param>
        /// <returns></returns>
        private XmlDocument GetData(IReport report) {
            XmlDocument values;
            if (Progress!=null) Progress(this,new ProgressEventArgs(0,"Generating report data"));
            values = new XmlDocument();
            using (StreamReader reader = new StreamReader(xsltFile)) {
                string template = reader.ReadToEnd();
                XmlElement rv = values.CreateElement("reportValues");
                values.AppendChild(rv);
                // Tags are found by a text search, not by parsing XML, so the attribute must
                // appear exactly as xsl:value-of select=" with that spacing and double quotes.
                string strTagPat = @"xsl:value-of select=""";
                Regex reTag = new Regex(strTagPat, RegexOptions.Compiled);
                // The first pass only counts matches for the progress percentage; each search
                // resumes one character past the matched prefix.
                int tagCount = 0;
                Match m = reTag.Match(template);
                while (m.Success) {
                    m = reTag.Match(template, m.Index + strTagPat.Length + 1);
                    tagCount++;
                }
                try {
                    int progress = 0;
                    m = reTag.Match(template);
                    while (m.Success) {
                        // The tag is the text up to the next double quote: select="Title" gives
                        // Title.
                        int endOfTag = template.IndexOf("\"", m.Index + strTagPat.Length);
                        string tag = template.Substring(m.Index + strTagPat.Length, endOfTag - (m.Index + strTagPat.Length));
                        object tagValue = null;
                        try {
                            tagValue = report.GetTagValue(tag);
                            // Each tag becomes a child of reportValues named after it, and
                            // repeated tags give repeated elements. A select that is not a valid
                            // element name, such as one containing a slash, or a null value
                            // failing on ToString, ends up in problems.
                            XmlElement xe = values.CreateElement(tag);
                            xe.AppendChild(values.CreateTextNode(tagValue.ToString()));
                            rv.AppendChild(xe);
                        } catch (Exception x) {
                            problems.Add("Error replacing tag, " + tag + ": " + x.Message);
                        }
                        m = reTag.Match(template, m.Index + strTagPat.Length + 1);
                        // With four tags this reports 0, 25, 50 and 75, and the finally block
                        // reports 100; tagCount is at least 1 whenever this loop runs, so it never
                        // divides by zero.
                        if (Progress!=null) Progress(this,new ProgressEventArgs(progress++ * 100 / tagCount));
                        // Lets the Windows Forms message loop handle pending messages, such as
                        // repaints from progress handlers, between lookups.
                        Application.DoEvents();
                    }
                } finally {
                    if (Progress != null) Progress(this, new ProgressEventArgs(100, ""));
                }
            }
            return values;
        }

        #region IDisposable Members

        /// <summary>
        /// Releases the buffered output stream, the only disposable resource this document holds.
        /// </summary>
        public void Dispose() {
            if (xformStream != null)
                xformStream.Dispose();
        }

        #endregion
    }
}
