using System.Collections;
using System.Windows.Forms;

namespace VALRABEX.AddIn.DTP
{
	/// <summary>
	/// Compares two ListView rows by the text of the column in SortColumn, case-insensitively, in
	/// the direction given by Order. SortOrder.None leaves the rows as they are.
	/// </summary>
	public class ListViewColumnSorter : IComparer
	{
		private CaseInsensitiveComparer comparer = new CaseInsensitiveComparer();

		public int SortColumn { get; set; }

		public SortOrder Order { get; set; } = SortOrder.None;

		public int Compare(object x, object y)
		{
			ListViewItem a = (ListViewItem)x, b = (ListViewItem)y;
			int result = comparer.Compare(Text(a), Text(b));
			if (Order == SortOrder.Ascending)
				return result;
			if (Order == SortOrder.Descending)
				return -result;
			return 0;
		}

		// A row without that many columns counts as empty text.
		private string Text(ListViewItem item)
		{
			return SortColumn < item.SubItems.Count ? item.SubItems[SortColumn].Text : "";
		}
	}
}
