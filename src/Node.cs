using System.Collections.Generic;
using AppKit;
using Foundation;
namespace MsgViewer {		
	/// <summary>
	/// Outline-view item. It derives from NSObject so it can be handed to AppKit as an item.
	/// The child nodes live in children, and NodeList exposes that same list.
	/// </summary>
	public class Node : NSObject {		
		public Node Parent = null;
		public IList<Node> children = new List<Node> ();
		public string root;
		public Node() {}
		public IList<Node> NodeList{
			get { return children; }
			set { children = value; }
		}
		public bool HasChildren{
			get { return children.Count > 0; }
		}
		public string Name { get; set; }
		public string FullName { get; set; }
		public int itemFlag { get; set; }
		public int State { get; set; }	//Check Box State		
		/// <summary>
		/// Get-only, so it can be set only through the six-argument constructor.
		/// </summary>
		public int checkBoxFlag { get;}
		public int Count { get; set; }

		public Node(string fldname, string fullName, string rootName, int flag, int CheckFlag, int iCount){
			this.Name = fldname;
			this.FullName = fullName;
			this.itemFlag = flag;
			this.root = rootName;						
			this.checkBoxFlag = CheckFlag;
			this.Count = iCount;
		}


		/// <summary>
		/// Name must be non-null here, and the parameterless constructor leaves it unset.
		/// </summary>
		public override string ToString(){
			return this.Name.ToString();
		}

	}
	/// <summary>
	/// Check box states kept in Node.State, an int: every new node starts Unchecked.
	/// </summary>
	public static class NodeState {
		public const int Unchecked = 1;
		public const int Checked = 2;
	}
}
