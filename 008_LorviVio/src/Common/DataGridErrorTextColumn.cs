using System;
using System.Drawing;
using System.Windows.Forms;

namespace LorviVio.Common
{
    public class DataGridErrorTextColumn : System.Windows.Forms.DataGridTextBoxColumn
    {

        public DataGridErrorTextColumn()
        {
        }

        protected override void Paint(Graphics g, Rectangle bounds, CurrencyManager source, int rowNum, Brush backBrush, Brush foreBrush, bool alignToRight)
        {
            try
            {
                string ox = GetColumnValueAtRow(source, rowNum) as string;
                // Checked before the plain "Error:" test, because every "Derived Error:" text also
                // contains "Error:".
                if (ox != null && ox.Contains("Derived Error:"))
                    foreBrush = Brushes.OrangeRed;
                else if (ox != null && ox.Contains("Error:"))
                    foreBrush = Brushes.DarkViolet;

                else if (ox != null && ox.Contains("NullCellReference"))
                    foreBrush = Brushes.Blue;
            }
            catch (Exception) { }
            finally { base.Paint(g, bounds, source, rowNum, backBrush, foreBrush, alignToRight); }
        }
    }
}
