using System;
using System.Collections.Generic;
using AppKit;
using Foundation;

namespace MsgViewer
{
	/// <summary>
	/// Data source of the right-pane table. Rows are added to TableList by the loading workers
	/// while the table reloads on the main thread.
	/// </summary>
	public class TableDataSource : NSTableViewDataSource
	{
		public List<Table> TableList = new List<Table> ();

		public TableDataSource ()
		{
		}

		public override nint GetRowCount (NSTableView tableView)
		{
			return TableList.Count;
		}
	}
}
