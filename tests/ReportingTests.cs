/*
 * Tests for reports and charts. The first test writes an XSLT stylesheet to a fresh temp folder
 * and publishes a report through a small subclass that supplies tag values. It checks the
 * generated HTML, the image link, the progress events and two failure cases. The second test
 * renders a two-row table as several chart types, checks the saved images, thumbnails and chart
 * settings, and uses a subclass to reach the protected percentage helper.
 */
using System;
using System.Data;
using System.Drawing;
using System.IO;
using Dundas.Charting.WinControl;
using LorviVio.Common;
using LorviVio.Reporting;
using Xunit;

namespace LorviVio.Tests
{
    public class ReportingTests
    {
        /// <summary>The caller's part of a report: the values of its tags.</summary>
        class CostReport : XsltReport
        {
            /// <summary>
            /// Passes the output path to the base; the test later passes null here to check that
            /// Publish then fails.
            /// </summary>
            public CostReport(string filename) : base("Costs", filename) { }

            /// <summary>
            /// Publish asks this override for each tag's value.
            /// </summary>
            public override object GetTagValue(string tagName)
            {
                // Answers from the inherited customTags, which AddTag fills, so Total and Owner
                // come back exactly as added.
                return customTags[tagName];
            }
        }

        [Fact]
        public void XsltReportPublishesTheTagValues()
        {
            string dir = TestDirs.New("report");
            string template = Path.Combine(dir, "costs.xslt");
            // The template matches only a root element named reportValues and reads Total and
            // Owner as its children, so the asserts below need the tags to be published as such
            // elements.
            File.WriteAllText(template,
                "<xsl:stylesheet version=\"1.0\" xmlns:xsl=\"http://www.w3.org/1999/XSL/Transform\"><xsl:template match=\"/reportValues\">" +
                "<html><body><p><xsl:value-of select=\"Total\"/></p><p><xsl:value-of select=\"Owner\"/></p>" +
                "<img src=\"./ReportImageDirectory/chart.jpg\"/></body></html></xsl:template></xsl:stylesheet>");

            CostReport report = new CostReport(Path.Combine(dir, "costs.html"));
            report.ResourceDirectory = Path.Combine(dir, "images");
            report.AddTemplate(new ReportTemplate("Costs", template, 0));
            report.AddTag("Total", 1234.5);
            report.AddTag("Owner", "Storage team");
            // Starts at -1 so the final check fails if Progress never fires, not just if it stops
            // short of 100.
            int lastProgress = -1;
            report.Progress += delegate(object sender, ProgressEventArgs e) { lastProgress = e.PercentComplete; };

            // Publish writes the HTML to report.FileName; the returned document carries a
            // ProblemReport that must be empty on success.
            IDocument doc = report.Publish();

            string html = File.ReadAllText(report.FileName);
            Assert.Contains("<p>1234.5</p>", html);
            Assert.Contains("<p>Storage team</p>", html);
            // The template links the image through ./ReportImageDirectory/, and the output is
            // expected to reach it under ResourceURL.
            Assert.Contains(report.ResourceURL + "chart.jpg", html);
            Assert.Empty(doc.ProblemReport);
            Assert.Equal(100, lastProgress);

            // A second template can't be appended, and a report without a file can't be published.
            report.AddTemplate(new ReportTemplate("Again", template, 1));
            // Runs after a successful Publish on the same report, so the failure comes from the
            // added second template.
            Assert.Equal("Could not publish report.", Assert.Throws<Exception>(() => report.Publish()).Message);
            Assert.Equal("Could not publish report.", Assert.Throws<Exception>(() => new CostReport(null).Publish()).Message);
        }

        class PercentChartBuilder : ChartBuilder
        {
            /// <summary>
            /// Exposes the protected AddSeriesAsPercentage so the test can call it on a bare Chart.
            /// </summary>
            public void AddPercentages(Chart chart, DataTable table) { AddSeriesAsPercentage(chart, table); }
        }

        [Fact]
        public void ChartBuilderDrawsColumnLineAndPieCharts()
        {
            // The first column is a string category and the others are numeric series, the layout
            // CreateChart is given here.
            DataTable table = new DataTable();
            table.Columns.Add("Year", typeof(string));
            table.Columns.Add("Disk", typeof(double));
            table.Columns.Add("Tape", typeof(double));
            table.Rows.Add("2026", 3700.0, 100.0);
            table.Rows.Add("2027", 1200.0, 300.0);

            ChartBuilder builder = new ChartBuilder();
            string dir = TestDirs.New("charts");
            foreach (ChartType type in new[] { ChartType.ColumnChart, ChartType.LineChart, ChartType.PieChartPercent })
            {
                Chart chart = builder.CreateChart("Storage", type, table);
                string file = Path.Combine(dir, type + ".jpg");
                ChartBuilder.SaveChart(chart, file);
                using (Image image = Image.FromFile(file))
                    Assert.Equal(new Size(650, 450), image.Size);
                // Thumbnails are 100 pixels wide and keep the aspect ratio: 450 × 100 / 650 ≈
                // 69.2, which comes out as 69.
                Assert.Equal(new Size(100, 69), ChartBuilder.CreateThumb(file).Size);
            }

            Chart column = builder.CreateChart("Storage", ChartType.ColumnChartCurrency, table);
            Assert.Equal(2, column.Series.Count);
            // The largest value in the table is 3700, and the axis maximum is expected to be 4000.
            Assert.Equal(4000, column.ChartAreas["Default"].AxisY.Maximum);
            // Custom chart attributes are read back as strings, hence "150" rather than a number.
            Assert.Equal("150", column.Series["Disk"]["PixelPointWidth"]);

            // Pie percentages come from the first row: 3700 of 3800.
            Chart pie = builder.CreateChart("Storage", ChartType.PieChartPercent, table);
            Assert.Equal(SeriesChartType.Pie, pie.Series[0].Type);
            // Compared to ten decimal places: 3700 × 100 / 3800 ≈ 97.368.
            Assert.Equal(3700.0 * 100 / 3800, pie.Series[0].Points[0].YValues[0], 10);

            // A missing image file gives null, not an exception.
            Assert.Null(ChartBuilder.CreateThumb(Path.Combine(dir, "missing.jpg")));

            // Percentages of whole numbers: 1 of 4 is 25 %.
            DataTable counts = new DataTable();
            counts.Columns.Add("Year", typeof(string));
            // Integer values here, unlike the double columns above, so the percentage path must
            // handle whole numbers.
            counts.Columns.Add("Jobs", typeof(int));
            counts.Rows.Add("2026", 1);
            counts.Rows.Add("2027", 3);
            Chart percent = new Chart();
            new PercentChartBuilder().AddPercentages(percent, counts);
            Assert.Equal(25.0, percent.Series[0].Points[0].YValues[0], 10);
        }
    }
}
