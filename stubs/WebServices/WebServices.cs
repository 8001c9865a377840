// Stand-in for the discovery and player-license web services that the ServiceClient (006)
// calls: one small SOAP server (document/literal) on this machine.
//   /Discovery.asmx      answers from catalogue.xml beside this file: the module list, a module's
//                        details, the download URL of its package (served under /packages/),
//                        whether a newer version is listed, and the project URL of a purchase code.
//   /PlayerLicense.asmx  always refuses: no entitlement, no license, nothing sent.
// Usage: LorviVio.Stubs.WebServices.exe <prefix, such as http://127.0.0.1:8642/> <folder of catalogue.xml>
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Xml;

namespace LorviVio.Stubs
{
    static class WebServices
    {
        const string SoapNs = "http://schemas.xmlsoap.org/soap/envelope/";
        static string folder;

        static void Main(string[] args)
        {
            folder = args[1];
            HttpListener listener = new HttpListener();
            listener.Prefixes.Add(args[0]);
            listener.Start();
            Console.WriteLine("Listening on " + args[0]);

            while (true)
            {
                HttpListenerContext context = listener.GetContext();
                try { Handle(context); }
                catch (Exception e) { Send(context.Response, 500, Fault(e.Message)); }
                finally { context.Response.Close(); }
            }
        }

        static void Handle(HttpListenerContext context)
        {
            string path = context.Request.Url.AbsolutePath;
            if (context.Request.HttpMethod == "GET" && path.StartsWith("/packages/"))
            {
                string file = Path.Combine(folder, "packages", Path.GetFileName(path));
                if (!File.Exists(file))
                {
                    context.Response.StatusCode = 404;
                    return;
                }
                byte[] data = File.ReadAllBytes(file);
                context.Response.ContentLength64 = data.Length;
                context.Response.OutputStream.Write(data, 0, data.Length);
                return;
            }

            XmlDocument request = new XmlDocument();
            request.Load(context.Request.InputStream);
            XmlElement call = (XmlElement)request.GetElementsByTagName("Body", SoapNs)[0].FirstChild;
            Dictionary<string, string> parameters = new Dictionary<string, string>();
            foreach (XmlNode p in call.ChildNodes)
                parameters[p.LocalName] = p.InnerText;

            string result;
            if (path.EndsWith("/Discovery.asmx", StringComparison.OrdinalIgnoreCase))
                result = Discovery(call.LocalName, parameters, "http://" + context.Request.Url.Authority + "/packages/");
            else if (path.EndsWith("/PlayerLicense.asmx", StringComparison.OrdinalIgnoreCase))
                result = PlayerLicense(call.LocalName);
            else
                throw new Exception("No service at " + path);

            Send(context.Response, 200, Response(call.NamespaceURI, call.LocalName, result));
        }

        /// <summary>The result of a discovery call; null where the service returns nothing.</summary>
        static string Discovery(string method, Dictionary<string, string> p, string packageUrl)
        {
            XmlDocument catalogue = new XmlDocument();
            catalogue.Load(Path.Combine(folder, "catalogue.xml"));
            XmlElement module = null;
            if (p.ContainsKey("id"))
                foreach (XmlElement m in catalogue.SelectNodes("/modules/module"))
                    if (new Guid(m.GetAttribute("id")) == new Guid(p["id"]))
                        module = m;

            switch (method)
            {
                case "Contact":
                    return "true";
                case "GetAllTools":
                    return Published(catalogue.DocumentElement).OuterXml;
                case "GetToolDetails":
                    return module == null ? null : "<modules>" + Published(module).OuterXml + "</modules>";
                case "GetTool":
                    return module == null || module["package"] == null ? null : packageUrl + module["package"].InnerText;
                case "CheckForUpdates":
                    return (module != null && new Version(module["version"].InnerText) > new Version(p["version"])) ? "true" : "false";
                case "GetProject":
                    XmlNode project = catalogue.SelectSingleNode("/modules/module/project[@purchaseCode=" + Literal(p["purchaseCode"]) + "]");
                    return project == null ? null : packageUrl + project.InnerText;
            }
            throw new Exception("Unknown method " + method);
        }

        static string PlayerLicense(string method)
        {
            switch (method)
            {
                case "Contact":
                    return "true";
                case "DoesUserHaveLicense":
                    return "false";
                case "GetModuleLicense":
                case "GetPlayerLicenseForSystem":
                case "SendModuleLicense":
                    return null;
            }
            throw new Exception("Unknown method " + method);
        }

        /// <summary>A copy without what only the stand-in reads: packages and purchase codes.</summary>
        static XmlNode Published(XmlNode node)
        {
            XmlNode copy = node.CloneNode(true);
            foreach (XmlNode hidden in copy.SelectNodes(".//package | .//project"))
                hidden.ParentNode.RemoveChild(hidden);
            return copy;
        }

        static string Literal(string value)
        {
            return value.Contains("'") ? "\"" + value + "\"" : "'" + value + "'";
        }

        static string Response(string ns, string method, string result)
        {
            StringBuilder body = new StringBuilder();
            using (XmlWriter w = XmlWriter.Create(body, new XmlWriterSettings { OmitXmlDeclaration = true }))
            {
                w.WriteStartElement(method + "Response", ns);
                if (result != null)
                    w.WriteElementString(method + "Result", ns, result);
                w.WriteEndElement();
            }
            return body.ToString();
        }

        static string Fault(string message)
        {
            return "<soap:Fault><faultcode>soap:Server</faultcode><faultstring>" + System.Security.SecurityElement.Escape(message) + "</faultstring></soap:Fault>";
        }

        static void Send(HttpListenerResponse response, int status, string body)
        {
            byte[] data = Encoding.UTF8.GetBytes("<?xml version=\"1.0\" encoding=\"utf-8\"?><soap:Envelope xmlns:soap=\"" + SoapNs + "\"><soap:Body>" + body + "</soap:Body></soap:Envelope>");
            response.StatusCode = status;
            response.ContentType = "text/xml; charset=utf-8";
            response.ContentLength64 = data.Length;
            response.OutputStream.Write(data, 0, data.Length);
        }
    }
}
