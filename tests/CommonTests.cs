/*
 * Tests shared Player helpers, with this class standing in as both the progress sink and the
 * project loader. The helpers are the progress tracker, the recent-projects menu and its registry
 * key, the browser launcher when Internet Explorer is not found, and the XML document that loads
 * plain or base64 text. Each report is kept as text so a whole run compares as one array.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Text;
using LorviVio.Common;
using LorviVio.Gui;
using LorviVio.Xml;
using Microsoft.Win32;
using Xunit;

namespace LorviVio.Tests
{
    public class CommonTests : IProgress, IProjectLoader
    {
        /// <summary>
        /// A bare percentage or "percent:message", in the order received.
        /// </summary>
        readonly List<string> reports = new List<string>();
        void IProgress.UpdateProgress(int percentComplete) { reports.Add(percentComplete.ToString()); }
        void IProgress.UpdateProgress(int percentComplete, string message) { reports.Add(percentComplete + ":" + message); }
        /// <summary>
        /// The recent-projects menu needs a loader; opening a project does nothing here.
        /// </summary>
        void IProjectLoader.OpenProject(string fileName) { }

        [Fact]
        public void ProgressTrackerReportsEveryStepAndMessages()
        {
            ProgressTracker tracker = new ProgressTracker(this, 25, 8);
            for (int i = 0; i < 8; i++)
                tracker.Increment();
            tracker.PostMessage("half");
            tracker.PostError("failed");
            // Eight increments give four reports, 0 to 75 in steps of 25. The message is then
            // reported at 100, and the error at 0.
            Assert.Equal(new[] { "0", "25", "50", "75", "100:half", "0:failed" }, reports.ToArray());

            // A step under one item reports nothing.
            reports.Clear();
            new ProgressTracker(this, 10, 5).Increment();
            Assert.Empty(reports);
        }

        [Fact]
        public void RecentProjectMenuKeepsTheLatestProjectsInItsKey()
        {
            string dir = TestDirs.New("recent");
            string[] files = { Path.Combine(dir, "a.lvp"), Path.Combine(dir, "b.lvp") };
            File.WriteAllText(files[0], "");
            File.WriteAllText(files[1], "");
            // A fresh key under a new name for each run, so runs don't see each other's entries;
            // it is deleted at the end.
            string keyName = @"Software\LorviVioTests\" + Guid.NewGuid().ToString("N");
            using (RegistryKey appKey = Registry.CurrentUser.CreateSubKey(keyName))
            {
                string gone = Path.Combine(dir, "gone.lvp");   // a project since deleted stays in the key
                using (RegistryKey recent = appKey.CreateSubKey("RecentProjects"))
                    recent.SetValue("gone.lvp", gone);
                // With only a missing project in the key, the menu starts disabled.
                RecentProjectMenu menu = new RecentProjectMenu(this, appKey);
                Assert.False(menu.Enabled);
                menu.ReorderProjects(files[0]);
                menu.ReorderProjects(files[1]);
                // Reopening a.lvp moves it rather than adding it again: three calls leave two
                // items.
                menu.ReorderProjects(files[0]);
                Assert.True(menu.Enabled);
                Assert.Equal(2, menu.MenuItems.Count);

                using (RegistryKey recent = appKey.OpenSubKey("RecentProjects"))
                {
                    // Only the stored paths are compared, sorted so their order in the key doesn't
                    // matter; gone.lvp sorts after a.lvp and b.lvp.
                    string[] paths = Array.ConvertAll(recent.GetValueNames(), n => (string)recent.GetValue(n));
                    Array.Sort(paths);
                    Assert.Equal(new[] { files[0], files[1], gone }, paths);
                }
            }
            Registry.CurrentUser.DeleteSubKeyTree(keyName);
        }

        [Fact]
        public void LaunchingAMissingBrowserSaysSo()
        {
            // Expects a plain Exception with this exact message when the launcher finds no
            // Internet Explorer.
            Assert.Equal("Internet Explorer is not installed or cannot be found.", Assert.Throws<Exception>(() => Win32.LaunchIE("http://127.0.0.1/")).Message);
        }

        [Fact]
        public void NameMngXmlDocumentLoadsPlainAndBase64Xml()
        {
            // The m prefix is declared only on the root. A plain XmlDocument would reject it in an
            // XPath given without a namespace manager, so the selects below expect this document
            // to resolve it from the loaded XML.
            string xml = "<model xmlns:m=\"urn:m\"><m:cell id=\"A1\">5</m:cell></model>";
            string dir = TestDirs.New("xml");
            string plain = Path.Combine(dir, "plain.xml"), encoded = Path.Combine(dir, "encoded.xml");
            File.WriteAllText(plain, xml);
            // The same XML, as base64 of its UTF-8 bytes.
            File.WriteAllText(encoded, Convert.ToBase64String(Encoding.UTF8.GetBytes(xml)));

            foreach (string file in new[] { plain, encoded })
            {
                NameMngXmlDocument doc = new NameMngXmlDocument();
                doc.Load(file);
                Assert.Equal("5", doc.SelectSingleNode("/model/m:cell[@id='A1']").InnerText);
            }

            // Through a text reader, or a stream that can't seek, the base64 text is read whole too.
            MemoryStream packed = new MemoryStream();
            byte[] encodedBytes = File.ReadAllBytes(encoded);
            // leaveOpen is true so packed stays usable once disposing the compressor has flushed
            // the data; its position then goes back to 0 for reading.
            using (GZipStream zip = new GZipStream(packed, CompressionMode.Compress, true))
                zip.Write(encodedBytes, 0, encodedBytes.Length);
            packed.Position = 0;
            NameMngXmlDocument fromReader = new NameMngXmlDocument(), fromStream = new NameMngXmlDocument();
            fromReader.Load(new StringReader(File.ReadAllText(encoded)));
            // A decompressing GZipStream can't seek.
            fromStream.Load(new GZipStream(packed, CompressionMode.Decompress));
            Assert.Equal("5", fromReader.SelectSingleNode("/model/m:cell[@id='A1']").InnerText);
            Assert.Equal("5", fromStream.SelectSingleNode("/model/m:cell[@id='A1']").InnerText);

            // Text that is neither XML nor base64 is expected to fail with FormatException rather
            // than XmlException.
            Assert.Throws<FormatException>(() => new NameMngXmlDocument().LoadXml("<not xml"));
        }
    }
}
