/*
 * Provides IComparer sorters for a WinForms ListView that order items by the text of one column.
 * ListViewTextSort.Compare reads that column's subitem text from each item, using empty text when
 * an item has fewer subitems. A pair where either side is empty is compared as plain strings, so
 * blanks never reach the typed parsers. Other pairs go to OnCompare, which subclasses override to
 * compare case-insensitively or as dates, Int32, Int64 or doubles. The result is negated for
 * descending order, and ListViewNullSort treats every pair as equal.
 */
#region Using directives

using System;
using System.Collections;
using System.Globalization;
using System.Windows.Forms;

#endregion

namespace QUAMENIX.Windows.Forms
{
	public class ListViewNullSort : IComparer
	{
		//Member variables
		protected int m_column = 0;
		protected bool m_ascending = true;

        //-------------------------------------
        // Constructor
		//-------------------------------------
		public ListViewNullSort(int sortColumn, bool ascending)
		{
			m_column = sortColumn;
			m_ascending = ascending;
		}

        //-------------------------------------
        // Compare
		//-------------------------------------
		public virtual int Compare(object lhs, object rhs)
		{
			// Returns 0 so that every pair counts as equal.
			return 0;
		}

		protected virtual int OnCompare(string lhs, string rhs)
		{
			return 0;
		}
		
	}//class ListViewNullSort

    public class ListViewTextSort : ListViewNullSort
	{
        public ListViewTextSort(int sortColumn, bool ascending)
			: base(sortColumn, ascending)
		{}

        //-------------------------------------
        // Compare
		//-------------------------------------
		public override int Compare(object lhs, object rhs)
		{
			//Convert to ListItems
			ListViewItem l = lhs as ListViewItem;
			ListViewItem r = rhs as ListViewItem;
			// Non-ListViewItem arguments compare as equal.
			if (l == null || r == null)
				return 0;

			//Get Subitems
			ListViewItem.ListViewSubItemCollection lsub = l.SubItems;
			ListViewItem.ListViewSubItemCollection rsub = r.SubItems;
			
			//Convert to strings
			string lstr = (lsub.Count > m_column) ? lsub[m_column].Text : string.Empty;
			string rstr = (rsub.Count > m_column) ? rsub[m_column].Text : string.Empty;

			//Compare
			int result;
			// "" against "5" gives a negative value, so blanks sort first ascending and last
			// descending.
			if(lstr.Length == 0 || rstr.Length == 0)
				result = lstr.CompareTo(rstr);
			else
				result = OnCompare(lstr, rstr);


			//If descending, flip the value
			if (!m_ascending)
				result = -result;

			return result;
		}

		protected override int OnCompare(string lhs, string rhs)
		{
            // Culture-sensitive and case-sensitive.
            return String.Compare(lhs, rhs, false);
		}


	}//class ListViewTextSort

    public class ListViewTextCaseInsensitiveSort : ListViewTextSort
	{
        public ListViewTextCaseInsensitiveSort(int sortColumn, bool ascending)
			: base(sortColumn, ascending)
		{}


		protected override int OnCompare(string lhs, string rhs)
		{
            return String.Compare(lhs, rhs, true);
		}

	}//class ListViewTextCaseInsensitiveSort

    public class ListViewDateSort : ListViewTextSort
	{
        public ListViewDateSort(int sortColumn, bool ascending)
			: base(sortColumn, ascending)
		{}

		protected override int OnCompare(string lhs, string rhs)
		{
			// Parses with the current culture; text that does not parse throws during the sort.
			return DateTime.Parse(lhs).CompareTo(DateTime.Parse(rhs));
		}

	}//class ListViewDateSort

    public class ListViewInt32Sort : ListViewTextSort
	{
        public ListViewInt32Sort(int sortColumn, bool ascending)
			: base(sortColumn, ascending)
		{}


		protected override int OnCompare(string lhs, string rhs)
		{
            // NumberStyles.Number accepts signs and group separators, so "1,234" compares as 1234
            // in a culture using comma grouping.
            return Int32.Parse(lhs, NumberStyles.Number).CompareTo(Int32.Parse(rhs, NumberStyles.Number));
		}

	}//class ListViewInt32Sort

    public class ListViewInt64Sort : ListViewTextSort
	{
        public ListViewInt64Sort(int sortColumn, bool ascending)
			: base(sortColumn, ascending)
		{}

		protected override int OnCompare(string lhs, string rhs)
		{
            return Int64.Parse(lhs, NumberStyles.Number).CompareTo(Int64.Parse(rhs, NumberStyles.Number));
		}

	}//class ListViewInt64Sort

    public class ListViewDoubleSort : ListViewTextSort
	{
        public ListViewDoubleSort(int sortColumn, bool ascending)
			: base(sortColumn, ascending)
		{}

		protected override int OnCompare(string lhs, string rhs)
		{
			// The sign of the difference is mapped to -1, 0 or 1, so 2.5 against 10 gives -7.5 and
			// returns -1.
			double dblRes = Double.Parse(lhs) - Double.Parse(rhs);
            if (dblRes > 0) return 1;
            if (dblRes < 0) return -1;
            return 0;
		}
	}


}
