using System;
using System.Collections.Generic;
using AppKit;
using Foundation;

namespace MsgViewer
{
	/// <summary>
	/// Data source of the extraction status table; UpdateExportStatus refills Tab22TableList.
	/// </summary>
	public class Tab22TableDataSource : NSTableViewDataSource
	{
		public List<Tab22Table> Tab22TableList = new List<Tab22Table> ();

		public Tab22TableDataSource ()
		{
		}

		public override nint GetRowCount (NSTableView tableView)
		{
			return Tab22TableList.Count;
		}
	}
}
