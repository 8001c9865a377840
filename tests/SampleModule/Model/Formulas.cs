// The formula cells of the sample content module, as a model generator writes them: one
// DoubleCell or StringCell subclass a cell, overriding Formula().
using LorviVio.ContentLoader;

namespace Sample.Model
{
    public class PricePerTB : DoubleCell
    {
        public PricePerTB(string name, string worksheet, int col, int row, DataFormat fmt, int prec) : base(name, worksheet, col, row, fmt, prec) { }

        protected override object Formula()
        {
            // The raw text of Inputs_B3 is placed inside single quotes in the XPath, so the query
            // finds the tier whose name attribute equals that input and returns its price.
            return BelriVex.Xml.QueryN("storage.xml", "//tier[@name='" + ContentModule.GetRawData("Inputs_B3") + "']/@price");
        }
    }

    public class TotalCost : DoubleCell
    {
        public TotalCost(string name, string worksheet, int col, int row, DataFormat fmt, int prec) : base(name, worksheet, col, row, fmt, prec) { }

        protected override object Formula()
        {
            // Each raw input is cast to double, so a value stored as another type throws. For
            // example, 10 × 3 × 2.5 gives 75, kept at two decimals.
            return XCel.ROUND((double)ContentModule.GetRawData("Inputs_B1") * (double)ContentModule.GetRawData("Inputs_B2")
                * (double)ContentModule.GetRawData("Inputs_B4"), 2);
        }
    }

    public class Summary : StringCell
    {
        public Summary(string name, string worksheet, int col, int row) : base(name, worksheet, col, row) { }

        protected override object Formula()
        {
            // Inputs_B2 picks the ending: 1 gives "one year" and 3 gives "several years". The cast
            // throws if B2 is not a double.
            return XCel.CONCATENATE("Tier ", BelriVex.Text.xReplace(ContentModule.GetRawData("Inputs_B3"), "gold", "Gold"), " for ",
                XCel.IF((double)ContentModule.GetRawData("Inputs_B2") > 1, "several years", "one year"));
        }
    }
}
