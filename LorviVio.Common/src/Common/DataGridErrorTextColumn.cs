/*
 * Draws text grid cells in a color picked from the cell text: orange-red, dark violet or blue
 * depending on marker substrings, otherwise in the caller's brush.
 */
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

        /// <summary>
        /// Any exception while reading the cell is swallowed, and the finally block still paints it
        /// with whatever brush was chosen so far.
        /// </summary>
        protected override void Paint(Graphics g, Rectangle bounds, CurrencyManager source, int rowNum, Brush backBrush, Brush foreBrush, bool alignToRight)
        {
            try
            {
                // Non-string values become null here and keep the default brush.
                string text = GetColumnValueAtRow(source, rowNum) as string;
                // Checked before the plain "Error:" test, because every "Derived Error:" text also
                // contains "Error:".
                if (text != null && text.Contains("Derived Error:"))
                    foreBrush = Brushes.OrangeRed;
                else if (text != null && text.Contains("Error:"))
                    foreBrush = Brushes.DarkViolet;

                else if (text != null && text.Contains("NullCellReference"))
                    foreBrush = Brushes.Blue;
            }
            catch (Exception) { }
            finally { base.Paint(g, bounds, source, rowNum, backBrush, foreBrush, alignToRight); }
        }
    }
}
