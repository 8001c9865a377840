/*
 * Shows a per-cell tooltip on a Windows Forms DataGrid, taking the text from the ITipHost passed
 * to the constructor. Each mouse move is hit-tested, and the host is asked for a new tip only when
 * the pointer is over a cell other than the last one recorded.
 */
using System;
using System.Windows.Forms;

namespace LorviVio.Common
{
    /// <summary>
    /// Summary description for DataGridWithTips.
    /// </summary>
    public class DataGridWithTips : System.Windows.Forms.DataGrid
    {
        private int hitRow;
        private int hitCol;
        private ToolTip toolTip;
        private ITipHost parent;

        public DataGridWithTips(ITipHost parentForm)
        {
            parent = parentForm;
            // -1 matches no cell, so the first cell hovered always fetches a tip.
            hitRow = -1;
            hitCol = -1;

            toolTip = new ToolTip();
            toolTip.InitialDelay = 500;
            toolTip.AutoPopDelay = 15000;
            toolTip.ReshowDelay = 500;
        }

        protected override void OnMouseMove(System.Windows.Forms.MouseEventArgs e)
        {
            base.OnMouseMove(e);

            HitTestInfo hit = this.HitTest(new System.Drawing.Point(e.X, e.Y));
            if (hit.Type == HitTestType.Cell)
            {
                if (hit.Row != hitRow || hit.Column != hitCol)
                {
                    hitRow = hit.Row;
                    hitCol = hit.Column;

                    if (toolTip.Active)
                        toolTip.Active = false;

                    toolTip.SetToolTip(this, parent.GetTip(hitRow, hitCol));
                    toolTip.Active = true;
                }
            }
        }
    }
}
