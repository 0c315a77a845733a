/*
 * Answers NSOutlineView's data-source questions from a tree of Node objects. The count,
 * expandability, children and display text of each item come from the Node the view passes in, or
 * from rootNode when the view passes null for the top level. Each override catches any exception,
 * writes it to the error log and returns a fallback: 0, false, the root's name or rootNode.
 */
using System;
using AppKit;
using Foundation;

namespace MsgViewer {	
	/// <summary>
	/// Shows exactly one top-level item, rootNode. A null item from the outline view means that top
	/// level.
	/// </summary>
	public class TreeDataSource : NSOutlineViewDataSource {
		
		protected Node rootNode;
		public TreeDataSource(){}	

		public TreeDataSource (Node root)
		{								
			rootNode = root;
		}							

		public override nint GetChildrenCount (NSOutlineView outlineView, NSObject item)
		{
			nint childCount;
			try{
				if (item == null){
					childCount = 1;
				}
				else{
					var node = item as Node;
					if (node != null)
					{			
						childCount = node.NodeList.Count;
					}
					else
						childCount = 0;
				}
			}
			catch(Exception ex){
				string strLog = string.Format("{0} exception caught", ex);
				Log.WriteErrorLog(" " + strLog + " in T2TDS.GetChildrenCount");
				childCount = 0;
			}
			return childCount;
		}

		public override bool ItemExpandable (NSOutlineView outlineView, NSObject item)
		{
			try{
				if(item != null){
					var node = item as Node;
					if (node != null)
					{
						return node.HasChildren;
					}
					return false;
				}
				// A null item asks about the single top-level row, so its expandability is the
				// root's own.
				return rootNode.HasChildren;
			}
			catch(Exception ex){
				string strLog = string.Format("{0} exception caught", ex);
				Log.WriteErrorLog(" " + strLog + " in T2TDS.ItemExpandable");
				return false;
			}
		}

		public override NSObject GetObjectValue (NSOutlineView outlineView, NSTableColumn tableColumn, NSObject item)
		{
			try{
				if (item == null){
					return (NSString)rootNode.Name;
				}
				var node = item as Node;
				if (node != null){					
					return (NSString)node.Name;
				}
				// An item that is not a Node shows as an empty string.
				return new NSString ();
			}
			catch(Exception ex){
				string strLog = string.Format("{0} exception caught", ex);
				Log.WriteErrorLog(" " + strLog + " in T2TDS.GetObjectValue");
				return (NSString)rootNode.Name;
			}
		}				

		public override NSObject GetChild (NSOutlineView outlineView, nint childIndex, NSObject item)
		{
			try{
			// A non-Node item, or an index outside NodeList, throws here; the catch logs the
			// exception and returns rootNode instead.
			if (item == null){
				return rootNode; 				
			}
			else
			return (item as Node).NodeList[(int)childIndex];
			}
			catch(Exception ex){
				string strLog = string.Format("{0} exception caught", ex);
				Log.WriteErrorLog(" " + strLog + " in T2TDS.GetChild");
				return rootNode;
			}
		}
	}
}
