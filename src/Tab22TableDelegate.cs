using System;
using AppKit;
using Foundation;

namespace MsgViewer
{
	/// <summary>
	/// Shows a status row in four columns: the folder, "processed / total" as the log writes it,
	/// the addresses saved and the status.
	/// </summary>
	public class Tab22TableDelegate : NSTableViewDelegate
	{
		Tab22TableDataSource dataSource;

		public Tab22TableDelegate (Tab22TableDataSource tab22TableDataSource)
		{
			dataSource = tab22TableDataSource;
		}

		public override NSView GetViewForItem (NSTableView tableView, NSTableColumn tableColumn, nint row)
		{
			NSTextField view = new NSTextField ();
			try {
				Tab22Table item = dataSource.Tab22TableList [(int)row];
				switch (tableColumn.Identifier) {
				case "Tab22TableColumn1":
					view.StringValue = item.FolderPath;
					break;
				case "Tab22TableColumn2":
					view.StringValue = item.ProcessedCount + " / " + item.TotalCount;
					break;
				case "Tab22TableColumn3":
					view.StringValue = item.AddressCount;
					break;
				case "Tab22TableColumn4":
					view.StringValue = item.Status;
					break;
				}
			}
			catch (Exception e) {
				string message = string.Format ("{0} exception caught", e);
				Log.WriteErrorLog (" " + message + " in T22TD.GVFI01");
			}
			return view;
		}
	}
}
