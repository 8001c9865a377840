using System;
using System.Collections;
using System.Windows.Forms;

namespace QUAMENIX.Windows.Forms
{
	/// <summary>
	/// Sorts a ListView when a column header is clicked, with the sorter given for that column;
	/// clicking the same column again reverses the order.
	/// </summary>
	public class ListViewSortManager
	{
		private ListView list;
		private Type[] comparers;
		private int column = -1;
		private bool ascending = true;

		public ListViewSortManager(ListView list, Type[] comparers)
		{
			this.list = list;
			this.comparers = comparers;
			list.ColumnClick += new ColumnClickEventHandler(OnColumnClick);
		}

		private void OnColumnClick(object sender, ColumnClickEventArgs e)
		{
			ascending = (e.Column == column) ? !ascending : true;
			column = e.Column;
			list.ListViewItemSorter = (IComparer)Activator.CreateInstance(comparers[column], column, ascending);
			list.Sort();
		}
	}
}
