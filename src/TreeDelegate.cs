using System;
using AppKit;
using Foundation;

namespace MsgViewer
{
	/// <summary>
	/// Shows each node as a check box titled with the data source's value. Checking a node
	/// checks every node below it and unchecking unchecks them, since only archive folders
	/// (itemFlag 3) are collected for extraction.
	/// </summary>
	public class TreeDelegate : NSOutlineViewDelegate
	{
		TreeDataSource treeDataSource;

		public TreeDelegate (TreeDataSource dataSource)
		{
			treeDataSource = dataSource;
		}

		public override NSView GetView (NSOutlineView outlineView, NSTableColumn tableColumn, NSObject item)
		{
			NSButton checkBox = new NSButton ();
			try {
				Node node = item as Node;
				checkBox.SetButtonType (NSButtonType.Switch);
				checkBox.Title = treeDataSource.GetObjectValue (outlineView, tableColumn, item).ToString ();
				checkBox.State = node.State == NodeState.Checked ? NSCellStateValue.On : NSCellStateValue.Off;
				checkBox.Activated += (sender, e) => {
					SetNodeState (node, checkBox.State == NSCellStateValue.On ? NodeState.Checked : NodeState.Unchecked);
					outlineView.ReloadData ();
				};
			}
			catch (Exception e) {
				string message = string.Format ("{0} exception caught", e);
				Log.WriteErrorLog (" " + message + " in TD.GV01");
			}
			return checkBox;
		}

		void SetNodeState (Node node, int state)
		{
			node.State = state;
			foreach (Node subNode in node.children)
				SetNodeState (subNode, state);
		}
	}
}
