using System;
using AppKit;
using Foundation;

namespace MsgViewer
{
	/// <summary>
	/// Shows a row's six display values in Col1..Col6. Columns are told apart by identifier,
	/// because the titles of the second and third change with the kind of folder.
	/// </summary>
	public class TableDelegate : NSTableViewDelegate
	{
		TableDataSource dataSource;

		public TableDelegate (TableDataSource tableDataSource)
		{
			dataSource = tableDataSource;
		}

		public override NSView GetViewForItem (NSTableView tableView, NSTableColumn tableColumn, nint row)
		{
			NSTextField view = new NSTextField ();
			try {
				Table item = dataSource.TableList [(int)row];
				switch (tableColumn.Identifier) {
				case "Col1":
					view.StringValue = item.FirstColumn ?? "";
					break;
				case "Col2":
					view.StringValue = item.SecondColumn ?? "";
					break;
				case "Col3":
					view.StringValue = item.ThirdColumn ?? "";
					break;
				case "Col4":
					view.StringValue = item.FourthColumn ?? "";
					break;
				case "Col5":
					view.StringValue = item.FifthColumn ?? "";
					break;
				case "Col6":
					view.StringValue = item.SixthColumn ?? "";
					break;
				}
			}
			catch (Exception e) {
				string message = string.Format ("{0} exception caught", e);
				Log.WriteErrorLog (" " + message + " in TD.GVFI01");
			}
			return view;
		}
	}
}
