using System;

namespace LorviVio.ContentLoader
{
	/// <summary>
	/// Information class passed into the 
	/// ContentBrowser.ControlRequestEventHandler delegate
	/// </summary>
	public class ControlRequestEventArgs : EventArgs
	{
		/// <summary>
		/// Set only by the constructor, so a request's type never changes after it is raised.
		/// </summary>
		ContentBrowser.ControlEvents requestType;

		public ContentBrowser.ControlEvents RequestType
		{
			get { return requestType; }
		}

		public ControlRequestEventArgs(ContentBrowser.ControlEvents type)
		{
			requestType = type;
		}
	}

	/// <summary>
	/// Information class passed into the 
	/// ContentBrowser.PageEventHandler delegate
	/// </summary>
	public class PageControlEventArgs : EventArgs
	{
		/// <summary>
		/// Holds the id as passed; null or empty is not rejected here.
		/// </summary>
		string controlId;

		public string Id
		{
			get { return controlId; }
		}

		public PageControlEventArgs(string controlId)
		{
			this.controlId = controlId;
		}
	}

}
