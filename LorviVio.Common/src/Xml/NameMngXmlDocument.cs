using System;
using System.IO;
using System.Text;
using System.Xml;

namespace LorviVio.Xml
{
	/// <summary>
	/// Summary description for NameMngXmlDocument.
	/// </summary>
    [System.Runtime.InteropServices.ComVisible(false)]
	public class NameMngXmlDocument : XmlDocument
	{
        protected XmlNamespaceManager nsManager;

        public XmlNamespaceManager NamespaceManager
        {
            get { return nsManager; }
        }
        /// <summary>
        /// A null resolver stops loading of external DTDs and entities.
        /// </summary>
        public NameMngXmlDocument() : base() { XmlResolver = null; }


        /// <summary>
        /// If the file isn't valid XML, its text is read as base64-encoded UTF-8 XML; if that fails
        /// too, the decode exception is thrown.
        /// </summary>
        public override void Load(string filename)
        {
            // Custom handling for base64 dumps. This could also be used in a decent method (ie. check for encoding data)
            try { base.Load(filename); }
            catch { DecodeAndLoad(filename); }

            SetNsManager();
        }

        public override void Load(Stream inStream)
        {
            // Custom handling for base64 dumps. This could also be used in a decent method (ie. check for encoding data)
            // A stream that can't seek is copied first, so the decoder can read it again.
            if (!inStream.CanSeek)
            {
                MemoryStream copy = new MemoryStream();
                inStream.CopyTo(copy);
                copy.Position = 0;
                inStream = copy;
            }
            try { base.Load(inStream); }
            catch { DecodeAndLoad(inStream); }

            SetNsManager();
        }

        public override void Load(TextReader txtReader)
        {
            // Custom handling for base64 dumps. This could also be used in a decent method (ie. check for encoding data)
            string text = txtReader.ReadToEnd();
            try { base.Load(new StringReader(text)); }
            catch { LoadB64(text); }

            SetNsManager();
        }

        public override void Load(XmlReader reader)
        {
            // Custom handling for nsManager refresh
            base.Load(reader);
            SetNsManager();
        }

        public override void LoadXml(string xml)
        {
            // Custom handling for base64 dumps. This could also be used in a decent method (ie. check for encoding data)
            try { base.LoadXml(xml); } 
            catch { LoadB64(xml); }

            SetNsManager();
        }

        /// <summary>
        /// This is here to support 2.0 which doesn't accept null namespaces in SelectSingleNode
        /// </summary>
        /// <param name="xpath"></param>
        /// <returns></returns>
        new public XmlNode SelectSingleNode(string xpath)
        {
            // Prefixed XPath needs the prefixes from the root's xmlns attributes; with none
            // declared, nsManager stays null.
            return base.SelectSingleNode(xpath, nsManager);
        }

        new public XmlNodeList SelectNodes(string xpath)
        {
            return base.SelectNodes(xpath, nsManager);
        }

        // Utilities
        private void SetNsManager()
        {
            // Setup namespace manager
            string nsKey;
            // Only namespaces declared on the root element are registered; a null DocumentElement
            // throws here.
            foreach (XmlAttribute n in DocumentElement.Attributes)
                if (n.Name.IndexOf("xmlns") != -1)
                {
                    if (nsManager == null)
                        nsManager = new XmlNamespaceManager(NameTable);

                    nsKey = string.Empty;
                    if (n.Name.IndexOf(":") != -1)
                        nsKey = n.Name.Substring(n.Name.IndexOf(":") + 1);

                    nsManager.AddNamespace(nsKey, n.Value);
                    nsManager.PushScope();
                }
        }


        private void DecodeAndLoad(string filename)
        {
            using (StreamReader reader = File.OpenText(filename))
            {
                LoadB64(reader.ReadToEnd());
            }
        }

        private void DecodeAndLoad(Stream inStream)
        {
            if (inStream.CanSeek)
                inStream.Position = 0;

            // Reads in one Read call, so a stream that returns fewer bytes only decodes the part
            // read.
            byte[] streamData = new byte[inStream.Length];
            int read = inStream.Read(streamData, 0, (int)inStream.Length);
            UTF8Encoding utf8 = new UTF8Encoding();

            LoadB64(utf8.GetString(streamData, 0, read));
        }

        private void LoadB64(string b64)
        {
            // Specifically the reader hack
            Byte[] docBytes = Convert.FromBase64String(b64);
            UTF8Encoding utf8 = new UTF8Encoding();
            string xml = utf8.GetString(docBytes);

            base.LoadXml(xml);
        }
	}
}
