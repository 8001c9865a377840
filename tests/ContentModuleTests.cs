/*
 * Checks the content module end to end on the sample module of tests/SampleModule. The checks
 * cover cell values and formulas, data-model queries, edits from the page and their restore, the
 * result cache lock, project save and load, tables as JSON and charts, and the worksheet, cell,
 * grid and pop-up dialogs. The helpers are shared with PlayerTests: CopySample fills a module
 * folder, LoadSample loads it, WithDialogs deals with each window an action opens while the test
 * looks inside, and Find searches a control tree. The module's Modified flag and null-reference
 * list are static, so a test's order of calls matters.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using AxSHDocVw;
using LorviVio.Browser;
using LorviVio.ContentLoader;
using mshtml;
using Xunit;

namespace LorviVio.Tests
{
    public class ContentModuleTests
    {
        /// <summary>A window for the module's browser, as the Player gives one.</summary>
        internal class Host : Form, IHostGUI
        {
            readonly Panel panel = new Panel();
            public Host() { Controls.Add(panel); }
            public Form TopForm { get { return this; } }
            public string Status { set { } }
            public Browser.Cursor CursorState { set { } }
            public Panel Panel { get { return panel; } }
            public void ShowError(string message, Exception exception) { throw new Exception(message, exception); }
        }

        /// <summary>The sample module of tests/SampleModule in a folder of its own, loaded.</summary>
        internal static ContentModule LoadSample()
        {
            // Each load gets its own folder, so files and charts written by one test don't meet
            // another's.
            string dir = TestDirs.New("module");
            CopySample(dir);
            ContentModule module = new ContentModule(dir);
            module.Load("Sample");
            return module;
        }

        /// <summary>The files of the sample module, with its model assembly, into the folder.</summary>
        internal static void CopySample(string dir)
        {
            Directory.CreateDirectory(dir);
            foreach (string file in Directory.GetFiles(Path.Combine(TestDirs.Root, "tests", "SampleModule")))
                File.Copy(file, Path.Combine(dir, Path.GetFileName(file)));
            // The model assembly comes from the test output folder, not from the sample folder.
            File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Sample.Model.dll"), Path.Combine(dir, "Sample.Model.dll"));
        }

        /// <summary>
        /// Runs the action while every window it opens, but the main one (if any), is noted (type and title),
        /// handed to inspect and closed.
        /// </summary>
        internal static List<string> WithDialogs(Form player, Action action, Action<Form> inspect)
        {
            List<string> seen = new List<string>();
            // A Windows Forms Timer ticks through the message loop, so it still runs while a modal
            // dialog opened by the action is pumping messages; every 50 ms it handles each visible
            // form other than player.
            Timer timer = new Timer { Interval = 50 };
            timer.Tick += delegate
            {
                // OpenForms is copied first because closing a form while enumerating the live
                // collection would change it under the loop.
                foreach (Form f in Application.OpenForms.Cast<Form>().ToList())
                    if (f != player && f.Visible)
                    {
                        // Type name and title, such as "MessageBoxForm: Please Register" in
                        // PlayerTests.
                        seen.Add(f.GetType().Name + ": " + f.Text);
                        inspect(f);
                        f.Close();
                    }
            };
            timer.Start();
            // The timer stops even if the action throws, so it can't close windows of a later
            // step.
            try { action(); }
            finally { timer.Stop(); }
            return seen;
        }

        internal static T Find<T>(Control parent) where T : Control
        {
            foreach (Control c in parent.Controls)
            {
                // Depth first: a child of the wanted type wins, otherwise its own subtree is
                // searched before the next sibling; null when nothing matches.
                T found = c as T ?? Find<T>(c);
                if (found != null)
                    return found;
            }
            return null;
        }

        [Fact]
        public void LoadedModuleGivesValuesAndFormulas()
        {
            ContentModule module = LoadSample();
            // Loading makes the module the active one.
            Assert.Same(module, ContentModule.ActiveModule);
            Assert.Equal("Sample Storage Costs", module.Title);
            Assert.Equal("10", module.Get("Inputs_B1"));
            Assert.Equal("$45.00", module.Get("Inputs_B4"));          // BelriVex Xml query of storage.xml
            Assert.Equal("$1,350", module.Get("Costs_B1"));           // XCel.ROUND of three cells
            Assert.Equal("Tier Gold for several years", module.Get("Costs_B2"));
            Assert.True(module.IsNumeric("Costs_B1"));
            Assert.False(module.IsNumeric("Inputs_B3"));
            Assert.Equal(new Uri(Path.Combine(module.WorkingDirectory, "start.htm")).AbsoluteUri, module.StartPage);
            Assert.Equal("summary.xslt", module.ReportTemplates.Single().FileName);
            // Column B gives 1 and row 5 gives 4, so both coordinates count from zero.
            Assert.Equal(new Point(1, 4), ContentModule.GetCellPosition("Inputs_B5"));

            // A lookup of keys 10, 20, 30 to 1, 2, 3 finds no value below the first key, nor an exact one that is missing.
            Cell[,] table = new Cell[2, 3];
            // Row 0 holds the keys 10, 20 and 30, and row 1 the values 1, 2 and 3. A key of 25
            // takes 2, the value of the largest key not above it, and 99 takes 3.
            for (int i = 0; i < 3; i++) { table[0, i] = new DoubleCell(10.0 * (i + 1)); table[1, i] = new DoubleCell(i + 1.0); }
            Assert.Equal(2.0, (double)XCel.Lookup(25.0, table, 2.0, true, false));
            Assert.Equal(3.0, (double)XCel.Lookup(99.0, table, 2.0, true, false));
            Assert.Null(XCel.Lookup(5.0, table, 2.0, true, false));
            Assert.Null(XCel.Lookup(25.0, table, 2.0, true, true));

            // Data model queries find the module's files from any folder, and give text and numbers only where there are.
            File.WriteAllText(Path.Combine(module.WorkingDirectory, "extra.xml"), "<a><n>12a5</n><m>7</m></a>");
            // The file names are given bare while the current directory is the temp folder, so the
            // queries must find them in the module's folder; finally puts the directory back.
            string cwd = Directory.GetCurrentDirectory();
            Directory.SetCurrentDirectory(Path.GetTempPath());
            try
            {
                Assert.Equal("7", BelriVex.Xml.Query("extra.xml", "/a/m"));
                Assert.Equal("7", BelriVex.Xml.Query("extra.xml", "string(/a/m)"));
                // "12a5" is not a number, so QueryN gives -1.
                Assert.Equal(-1, BelriVex.Xml.QueryN("extra.xml", "/a/n"));
            }
            finally { Directory.SetCurrentDirectory(cwd); }

            // A cell the model lacks is a content module error, and is noted as a null reference.
            Assert.Throws<ArgumentException>(() => module.Get("Costs_A2"));
            // Noted by the failed Get just above.
            Assert.True(ContentModule.NullCellReferences.Contains("Costs_A2"));
        }

        [Fact]
        public void SetChangesFormulasAndRestoreBringsThemBack()
        {
            ContentModule module = LoadSample();
            Host host = new Host();
            // The browser needs a host window and the start page before values typed on the page
            // can reach the module.
            module.Browser = new ContentBrowser(module, host, module.StartPage);
            module.Browser.Navigate(null);
            using (Host mailHost = new Host())   // a mail link shows no page, and no error
                Assert.Empty(WithDialogs(null, () => Assert.Null(new SimpleBrowser(mailHost, "mailto:support@vendor.example").Url), f => { }));

            // A value typed on the page reaches the module when the browser loses the focus.
            ((HTMLDocumentClass)module.Browser.WebBrowser.Document).activeElement = new HTMLInputElementClass { id = "Inputs_B3", type = "text", value = "bronze" };
            module.Browser.Blur();
            // Bronze brings Costs_B1 from $1,350 down to $600.
            Assert.Equal("$600", module.Get("Costs_B1"));
            Assert.True(module.IsModified("Inputs_B3"));
            Assert.True(ContentModule.Modified);

            // Set takes a number as well as text.
            module.Set("Inputs_B2", 5);
            Assert.Equal("$1,000", module.Get("Costs_B1"));
            // Restoring Inputs_B3 drops its modified mark, and with Inputs_B2 still at 5 the cost
            // rises from $1,000 to $2,250.
            module.Restore("Inputs_B3");
            Assert.False(module.IsModified("Inputs_B3"));
            Assert.Equal("$2,250", module.Get("Costs_B1"));

            // Locked, the cached results stand until the last unlock.
            module.LockCache();
            module.Set("Inputs_B1", "20");
            // Inputs_B1 went from 10 to 20, yet the cached $2,250 is still returned; after the
            // unlock the cost is worked out anew and doubles to $4,500.
            Assert.Equal("$2,250", module.Get("Costs_B1"));
            module.UnLockCache();
            Assert.Equal("$4,500", module.Get("Costs_B1"));
            host.Dispose();
        }

        [Fact]
        public void ProjectIsSavedAndLoadedIntoAFreshModule()
        {
            ContentModule module = LoadSample();
            module.ProjectName = "Q3 plan";
            module.Set("Inputs_B1", "12");
            module.Set("Inputs_B3", "bronze");
            // ExternalData has external as its root, as the query below shows; what is put there
            // is saved with the project.
            module.ExternalData.DocumentElement.InnerXml = "<disk><year>2026</year><cost>400</cost></disk>";
            string file = Path.Combine(module.WorkingDirectory, "q3.lvp");
            module.SaveProject(file);
            // Saving clears the static Modified flag.
            Assert.False(ContentModule.Modified);

            ContentModule fresh = new ContentModule(module.WorkingDirectory);
            fresh.Load("Sample");
            // A fresh load shows the module's own values until LoadProject applies the saved
            // inputs. At bronze, $600 for 10 units scales to $720 for the 12 that were saved.
            Assert.Equal("$1,350", fresh.Get("Costs_B1"));
            fresh.LoadProject(file);
            Assert.Equal("Q3 plan", fresh.ProjectName);
            Assert.Equal("12", fresh.Get("Inputs_B1"));
            Assert.True(fresh.IsModified("Inputs_B3"));
            Assert.Equal("$720", fresh.Get("Costs_B1"));
            Assert.Equal("400", fresh.ExternalData.SelectSingleNode("/external/disk/cost").InnerText);
        }

        [Fact]
        public void TablesGiveJsonAndCharts()
        {
            ContentModule module = LoadSample();
            // The 2027 row has no Tape value, so that key is left out. Years are written as
            // strings and costs as numbers.
            Assert.Equal("[{\"Year\":\"2026\",\"Disk\":400,\"Tape\":100},{\"Year\":\"2027\",\"Disk\":500},{\"Year\":\"2028\",\"Disk\":650,\"Tape\":150}]",
                module.GetTableJson("Plan"));
            // Table names are matched with case: "plan" fails.
            Assert.Throws<ArgumentException>(() => module.GetTableJson("plan"));
            Assert.Equal(3, BelriVex.Tables.GetTable("Plan").GetLength(0));

            // Draws the range Plan_B2 to Plan_C4 with ChartUtils.BarDec and ChartUtils.ByColumn,
            // labelled with the three years. The JPEG is expected in ChartDirectory at 650 by 450
            // pixels.
            module.GenerateChart("plan.jpg", ChartUtils.BarDec, ChartUtils.ByColumn, "Plan_B2", "Plan_C4", true, new object[] { "2026", "2027", "2028" });
            using (Image image = Image.FromFile(Path.Combine(module.ChartDirectory, "plan.jpg")))
                Assert.Equal(new Size(650, 450), image.Size);
        }

        [Fact]
        public void DialogsShowAndEditTheModule()
        {
            ContentModule module = LoadSample();
            // This failed Get records Costs_A2, which the worksheet viewer below must list.
            Assert.Throws<ArgumentException>(() => module.Get("Costs_A2"));

            // The worksheet viewer lists the sheets and marks the null reference in the last row.
            using (WorksheetDialog sheets = new WorksheetDialog(module.Worksheets))
            {
                ComboBox names = Find<ComboBox>(sheets);
                // Sorted because the dialog's order of sheets isn't checked.
                Assert.Equal(new[] { "Costs", "Inputs", "Plan" }, names.Items.Cast<string>().OrderBy(n => n));
                names.SelectedItem = "Costs";
                DataGrid grid = Find<DataGrid>(sheets);
                System.Data.DataTable table = ((System.Data.DataView)grid.DataSource).Table;
                // Grid cells hold the raw value 1350, not the formatted $1,350.
                Assert.Equal("1350", table.Rows[0]["B"]);
                // Costs_A2, the cell that failed above, is row 1 of column A.
                Assert.Equal("NullCellReference", table.Rows[1]["A"]);
                Assert.EndsWith("(1 Null Cell References)", sheets.Text);
            }
            // A sheet one column wider than the column letters still shows.
            using (WorksheetDialog wide = new WorksheetDialog(new System.Collections.Hashtable { { "Wide", new Cell[257, 1] } }))
            {
                Assert.Empty(WithDialogs(null, () => { Find<ComboBox>(wide).SelectedItem = "Wide"; }, f => { }));
                Assert.Equal(257, ((System.Data.DataView)Find<DataGrid>(wide).DataSource).Table.Columns.Count);
            }
            using (CellDiagnosticDialog details = new CellDiagnosticDialog("Costs_B1"))
                Assert.Contains("Value: 1350", Find<TextBox>(details).Text);

            // The grid of the project's external data writes its edits back, keeps the other data and exports only when asked to.
            module.ExternalData.DocumentElement.InnerXml = "<disk><year>2026</year><cost>400</cost></disk><disk><year>2027</year><cost>500</cost></disk><tape year=\"2026\" cost=\"100\"/>";
            // Starts true so the assertion shows the dialog really disabled Export when not asked
            // to export.
            bool exportable = true;
            // inspect edits the first disk row's cost to 450, reads whether Export is enabled, and
            // clicks the first Button that Find meets in the dialog.
            WithDialogs(null, () => module.ShowGridFromProject("disk", false), dialog =>
            {
                System.Data.DataView rows = (System.Data.DataView)Find<DataGrid>(dialog).DataSource;
                rows[0]["cost"] = "450";
                exportable = Find<StatusBar>(dialog).Controls.OfType<Button>().Single(b => b.Text == "Export").Enabled;
                Find<Button>(dialog).PerformClick();
            });
            Assert.Equal("450", module.ExternalData.SelectSingleNode("/external/disk[year='2026']/cost").InnerText);
            // The tape element survives, though the grid only showed disk rows.
            Assert.Equal("100", module.ExternalData.SelectSingleNode("/external/tape/@cost").Value);
            Assert.False(exportable);
            Assert.True(ContentModule.Modified);
            // Data kept in attributes has its columns too.
            int columns = 0;
            // tape keeps year and cost as attributes, which gives two columns.
            WithDialogs(null, () => module.ShowGridFromProject("tape", false), dialog => columns = Find<DataGrid>(dialog).TableStyles[0].GridColumnStyles.Count);
            Assert.Equal(2, columns);

            // A pop-up page opens in its own browser; closing it commits the page's data.
            Host host = new Host();
            module.Browser = new ContentBrowser(module, host, module.StartPage);
            module.Browser.Navigate(null);
            string popupUrl = null;
            HTMLWindowScript script = null;
            // inspect records the pop-up's URL, types 4 into its Inputs_B2 field, keeps the page's
            // script object and clicks the first button.
            WithDialogs(null, () => module.ShowPopup("details.htm"), dialog =>
            {
                AxWebBrowser browser = Find<AxWebBrowser>(dialog);
                popupUrl = browser.LocationURL;
                HTMLDocumentClass page = (HTMLDocumentClass)browser.Document;
                page.activeElement = new HTMLInputElementClass { id = "Inputs_B2", type = "text", value = "4" };
                script = (HTMLWindowScript)page.Script;
                Find<Button>(dialog).PerformClick();
            });
            Assert.Equal(new Uri(Path.Combine(module.WorkingDirectory, "details.htm")).AbsoluteUri, popupUrl);
            // The page's script gets SetData with the field's id and value, then CommitChanges, in
            // that order.
            Assert.Equal(new[] { "SetData", "CommitChanges" }, script.Calls.Select(c => c.Key));
            Assert.Equal(new object[] { "Inputs_B2", "4" }, script.Calls[0].Value);
            host.Dispose();
        }
    }
}
