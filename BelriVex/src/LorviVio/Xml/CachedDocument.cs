using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using LorviVio;
using System.Xml;

namespace LorviVio.Xml
{
    /// <summary>
    /// Wraps one XML data model file and memoises XPath query results per query string; the cache
    /// is dropped whenever the file's last write time moves past the time recorded at load.
    /// </summary>
    internal class CachedDocument
    {
        /// <summary>
        /// This is the file that this CachedDocument Object called to create it
        /// (aka never references the same file twice)
        /// </summary>
        public readonly string Filename;
        private DateTime lastUpdated;
        private NameMngXmlDocument doc;
        private Dictionary<string, string> queryLookup;

        /// <summary>
        /// Pre-loads the xml document at the given filepath
        /// </summary>
        /// <param name="filename">The path of the xml file to Cache</param>
        public CachedDocument(string filename)
        {
            queryLookup = new Dictionary<string, string>();

            doc = new NameMngXmlDocument();
            // The module working directory is tried first; the fixed data model folder is only a
            // fallback when no file exists there.
            string p = Path.Combine(ContentLoader.ContentModule.ActiveModule.WorkingDirectory, filename);
            if (!File.Exists(p))
            {
                p = Path.Combine(@"c:\Content Modules\DataModel", filename);
            }

            // If neither path exists, Filename stays null and doc stays empty, so Document never
            // reloads and every query against it has no nodes to find.
            if (File.Exists(p))
            {
                this.Filename = p;
                FileInfo fi = new FileInfo(p);
                lastUpdated = fi.LastWriteTime;
                doc.Load(p);
            }

        }

        /// <summary>
        /// Gets pre-queried values for a given Xpath Query
        /// </summary>
        /// <param name="xpath">The XPath query</param>
        public string this[string xpath]
        {
            get 
            { 
                string val = null;
                // A cached entry is returned without touching Document, so a file changed on disk
                // is only noticed on a query that is not yet cached.
                if (queryLookup.ContainsKey(xpath)) //check if value has already been queried and stored in queryLookup
                {
                    val = queryLookup[xpath];
                }
                else if (Document != null)  //otherwise, make a new query
                {
                    System.Xml.XPath.XPathNavigator nav = doc.CreateNavigator();
                    // Number, string and boolean XPath results such as count(), string() or
                    // boolean() are returned as text; node-set results fall through to SelectNodes.
                    object result = nav.Evaluate(xpath);

                    if (!(result is System.Xml.XPath.XPathNodeIterator))
                        val = result.ToString();
                    else
                    {
                        //get xpath selection from current document
                        XmlNodeList nodes = Document.SelectNodes(xpath);

                        //In this function, we either return a single value or multiple as a comma seperated list
                        if (nodes != null)
                        {
                            val = "";
                            // A query containing "[1]" always takes the single-value branch, even
                            // when it still matches several nodes.
                            if (nodes.Count > 1 && !xpath.Contains("[1]"))  //gather multiple queried nodes into a seperated list (ignore if looking for a specific instance in a node list)
                            {
                                string nxt;
                                foreach (XmlNode node in nodes)
                                {
                                    nxt = "";
                                    if (node.FirstChild != null && node.FirstChild is XmlText)
                                    { nxt += node.FirstChild.Value.Replace("[!CDATA[", "").Replace("]]", "").Trim(); }
                                    else if (node.Value != null)
                                    { nxt += node.Value.Trim(); }

                                    // Nodes with empty or whitespace-only text are skipped, so
                                    // three matches with values "a", "", "b" give "a,b".
                                    if (nxt.Length > 0)
                                        val = val + nxt + ",";
                                }
                                //then clean-up final character
                                if (val.Contains(","))
                                {
                                    // Cuts off the trailing comma left by the loop, e.g. "a,b,"
                                    // becomes "a,b".
                                    val = val.Substring(0, val.LastIndexOf(","));
                                }
                            }
                            else if (nodes.Count > 0)
                            {
                                // Unlike the list branch, the single value is neither trimmed nor
                                // stripped of CDATA markers.
                                val = nodes[0].FirstChild != null && nodes[0].FirstChild is XmlText ? nodes[0].FirstChild.Value : nodes[0].Value;
                            }
                        }
                    }

                    // Null results are not cached, so a query that found nothing is evaluated
                    // again on every call.
                    if (val != null)
                    {
                        queryLookup.Add(xpath, val);
                    }
                }
                return val;
            }
        }

        /// <summary>
        /// Reloads the document when the file on disk is newer than the last load and clears every
        /// cached query, since they were taken from the old content.
        /// </summary>
        internal NameMngXmlDocument Document
        {
            get
            {
                if (Filename != null && File.Exists(Filename))
                {
                    FileInfo fi = new FileInfo(Filename);
                    if (fi.LastWriteTime > lastUpdated)
                    {
                        doc = new NameMngXmlDocument();
                        doc.Load(Filename);
                        queryLookup.Clear();
                    }
                }
                return doc;
            }
        }
    }
}
