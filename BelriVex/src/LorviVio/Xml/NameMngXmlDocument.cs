/*
 * Extends XmlDocument so that namespace prefixes declared on the root element are registered in a
 * namespace manager after each load, and XPath selections made through this type use that manager.
 * Each Load and LoadXml override calls the base loader first and then SetNsManager, so the manager
 * reflects the document just read. The Base64 helpers decode UTF-8 text into XML before loading
 * it.
 */
using System;
using System.IO;
using System.Xml;
using System.Text;
namespace LorviVio.Xml
{
    using System.Runtime.InteropServices;


    [ComVisible(false)]
    internal class NameMngXmlDocument : XmlDocument
    {
        private XmlNamespaceManager nsManager;

        public XmlNamespaceManager NamespaceManager
        {
            get { return nsManager; }
        }

        public NameMngXmlDocument()
            : base()
        {
            // A null XmlResolver stops the document from fetching external resources, such as DTDs
            // the file refers to.
            XmlResolver = null;
        }

        //Load Overrides
        public override void Load(string filename)
        {
            base.Load(filename);
            SetNsManager();
        }

        public override void Load(System.IO.Stream inStream)
        {
            base.Load(inStream);
            SetNsManager();
        }

        public override void Load(System.IO.TextReader txtReader)
        {
            base.Load(txtReader);
            SetNsManager();
        }

        public override void Load(System.Xml.XmlReader reader)
        {
            base.Load(reader);
            SetNsManager();
        }

        public override void LoadXml(string xml)
        {
            base.LoadXml(xml);
            SetNsManager();
        }


        //SelectNodes Overrides
        public XmlNode SelectSingleNode(string xpath)
        {
            // These methods hide the base versions rather than override them, so the manager is
            // used only when they are called through a NameMngXmlDocument reference.
            return base.SelectSingleNode(xpath, nsManager);
        }

        public XmlNodeList SelectNodes(string xpath)
        {
            return base.SelectNodes(xpath, nsManager);
        }


        //Helper
        private void SetNsManager()
        {
            foreach (XmlAttribute utAttrib in this.DocumentElement.Attributes)
            {
                if (utAttrib.Name.IndexOf("xmlns") != -1)
                {
                    // The manager is created once per instance, so a second load on the same
                    // object adds its mappings to the existing ones.
                    if (this.nsManager == null)
                    {
                        nsManager = new XmlNamespaceManager(this.NameTable);
                    }
                    string key = string.Empty;
                    // A plain xmlns maps to the empty prefix, and xmlns:p maps to p.
                    if (utAttrib.Name.IndexOf(":") != -1)
                    {
                        key = utAttrib.Name.Substring(utAttrib.Name.IndexOf(":") + 1);
                    }
                    nsManager.AddNamespace(key, utAttrib.Value);
                    nsManager.PushScope();
                }
            }
        }

        //Base64 decoding helpers

        private void DecodeAndLoad(string filename)
        {
            using (StreamReader sr = File.OpenText(filename))
            {
                LoadB64(sr.ReadToEnd());
            }
        }

        private void DecodeAndLoad(System.IO.Stream inStream)
        {
            Byte[] docB64 = new Byte[inStream.Length];
            // Reads the stream in one call and decodes only the bytes actually read.
            int read = inStream.Read(docB64, 0, (int)inStream.Length);
            UTF8Encoding enc = new UTF8Encoding();
            LoadB64(enc.GetString(docB64, 0, read));
        }

        private void LoadB64(string b64)
        {
            Byte[] docBytes = Convert.FromBase64String(b64);
            UTF8Encoding utf8 = new UTF8Encoding();
            string decodedDoc = utf8.GetString(docBytes);
            // This calls the base LoadXml directly, so SetNsManager does not run for Base64
            // content.
            base.LoadXml(decodedDoc);
        }
    }
}
