using System;
using AppKit;
using Foundation;

namespace MsgViewer {	
	/// <summary>
	/// Shows exactly one top-level item, tdsNode. A null item from the outline view means that top
	/// level.
	/// </summary>
	public class TreeDataSource : NSOutlineViewDataSource {
		
		protected Node tdsNode;
		public TreeDataSource(){}	

		public TreeDataSource (Node tmpNode)
		{								
			tdsNode = tmpNode;
		}							

		public override nint GetChildrenCount (NSOutlineView outlineView, NSObject item)
		{
			nint iCounter;
			try{
				// The top level always has a single child, the root node.
				if (item == null){
					iCounter = 1;
				}
				else{
					var node = item as Node;
					if (node != null)
					{			
						iCounter = node.NodeList.Count;
					}
					else
						iCounter = 0;
				}
			}
			catch(Exception ex){
				string strLog = string.Format("{0} exception caught", ex);
				Log.WriteErrorLog(" " + strLog + " in T2TDS.GetChildrenCount");
				iCounter = 0;
			}
			return iCounter;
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
				// A null item asks about the root itself.
				return tdsNode.HasChildren;
			}
			catch(Exception ex){
				string strLog = string.Format("{0} exception caught", ex);
				Log.WriteErrorLog(" " + strLog + " in T2TDS.ItemExpandable");
				return false;
			}
		}

		public override NSObject GetObjectValue (NSOutlineView outlineView, NSTableColumn tableColumn, NSObject item)
		{
			NSObject o;
			try{
				if (item == null){
					o = (NSString)tdsNode.Name;
					return o;
				}
				var node = item as Node;
				if (node != null){					
					o = (NSString)node.Name;
					return o;
				}
				// Items that are not Node show as an empty string.
				return new NSString ();
			}
			catch(Exception ex){
				string strLog = string.Format("{0} exception caught", ex);
				Log.WriteErrorLog(" " + strLog + " in T2TDS.GetObjectValue");
				o = (NSString)tdsNode.Name;
				return o;
			}
		}				

		/// <summary>
		/// For a null item, index 0 is the root. A bad index or a non-Node item throws, is logged,
		/// and falls back to the root.
		/// </summary>
		public override NSObject GetChild (NSOutlineView outlineView, nint childIndex, NSObject item)
		{
			try{
			if (item == null){
				return tdsNode; 				
			}
			else
			return (item as Node).NodeList[(int)childIndex];
			}
			catch(Exception ex){
				string strLog = string.Format("{0} exception caught", ex);
				Log.WriteErrorLog(" " + strLog + " in T2TDS.GetChild");
				return tdsNode;
			}
		}
	}
}
