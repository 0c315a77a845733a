// Stand-in of Xamarin.Mac/AppKit for running off macOS, with the console as the screen.
// AppKit: the application, windows, controllers and controls the project uses. No frames, no
// drawing: a control keeps its values, a table asks its data source, a prompt asks the console.
using System;
using System.Collections.Generic;
using System.Xml.Linq;
using Foundation;

namespace AppKit
{
	public enum NSAlertStyle : ulong { Warning, Informational, Critical }

	public enum NSAlertButtonReturn : long { First = 1000, Second = 1001, Third = 1002 }

	public enum NSImageName { Caution, StatusAvailable }

	public enum NSWindowButton : ulong { CloseButton, MiniaturizeButton, ZoomButton }

	public enum NSCellStateValue : long { Mixed = -1, Off = 0, On = 1 }

	public enum NSButtonType : ulong { MomentaryLightButton, PushOnPushOff, Toggle, Switch, Radio, MomentaryChange, OnOff, MomentaryPushIn }

	public class NSApplication : NSObject
	{
		internal HostState state;
		public static NSApplication SharedApplication { get; internal set; } = new NSApplication();

		/// <summary>
		/// Does nothing here; in Xamarin.Mac it sets up the native runtime and has to run before
		/// any other AppKit call.
		/// </summary>
		public static void Init()
		{
		}

		// Shows Main.storyboard's window and runs the console commands; returns at quit, end of
		// input or an accepted close.
		public static void Main(string[] args)
		{
			Host.Run();
		}

		public NSWindow MainWindow { get { return state?.MainWindow; } }

		// The front window: an open dialog, else the main window.
		public NSWindow KeyWindow { get { return state?.FrontWindow; } }
	}

	public interface INSAppearanceCustomization
	{
	}

	public class NSAppearance : NSObject
	{
		public static readonly NSString NameAqua = new NSString("NSAppearanceNameAqua");
		public static readonly NSString NameDarkAqua = new NSString("NSAppearanceNameDarkAqua");
		public string Name { get; internal set; }
	}

	public static class NSAppearanceCustomization_Extensions
	{
		// The stand-in screen is always light (Aqua).
		public static NSAppearance GetEffectiveAppearance(this INSAppearanceCustomization This)
		{
			return new NSAppearance { Name = NSAppearance.NameAqua };
		}
	}

	public class NSColor : NSObject
	{
		public static NSColor DarkGray { get; } = new NSColor();
		public static NSColor Black { get; } = new NSColor();
		public static NSColor White { get; } = new NSColor();
	}

	public class NSImage : NSObject
	{
		public static NSImage ImageNamed(NSImageName name)
		{
			return new NSImage();
		}
	}

	public class NSView : NSObject, INSAppearanceCustomization
	{
		internal readonly List<NSView> subviews = new List<NSView>();
		internal NSWindow window;
		public bool Hidden { get; set; }
		public string ToolTip { get; set; }
		public NSView Superview { get; private set; }

		public NSView[] Subviews { get { return subviews.ToArray(); } }

		public NSWindow Window { get { return window ?? Superview?.Window; } }

		/// <summary>
		/// Unlike AppKit's addSubview, the view is not first taken out of a former superview's
		/// list, so adding it twice lists it twice.
		/// </summary>
		internal void AddSubview(NSView view)
		{
			subviews.Add(view);
			view.Superview = this;
		}
	}

	public class NSControl : NSView
	{
		public string StringValue { get; set; } = "";
		public bool Enabled { get; set; } = true;
		public event EventHandler Activated;

		internal void RaiseActivated()
		{
			Activated?.Invoke(this, EventArgs.Empty);
		}

		// As a click: raises Activated and sends the control's action.
		public void PerformClick(NSObject sender)
		{
			Host.Press(this, false);
		}
	}

	public class NSTextField : NSControl
	{
		public NSColor TextColor { get; set; }
	}

	public class NSTextStorage : NSObject
	{
		public NSMutableString MutableString { get; } = new NSMutableString();
	}

	public class NSTextView : NSView
	{
		public NSColor BackgroundColor { get; set; }
		public bool DrawsBackground { get; set; }
		public NSColor TextColor { get; set; }
		public NSTextStorage TextStorage { get; } = new NSTextStorage();

		public string Value
		{
			get { return TextStorage.MutableString.ToString(); }
			set { TextStorage.MutableString.SetString(new NSString(value)); }
		}
	}

	public class NSBox : NSView
	{
		public NSColor FillColor { get; set; }
	}

	public class NSButton : NSControl
	{
		internal NSButtonType buttonType = NSButtonType.MomentaryPushIn;
		public string Title { get; set; } = "";
		public NSCellStateValue State { get; set; }

		public void SetButtonType(NSButtonType aType)
		{
			buttonType = aType;
		}

		// A click on a checkbox: Off and Mixed become On, On becomes Off.
		internal void FlipState()
		{
			State = State == NSCellStateValue.On ? NSCellStateValue.Off : NSCellStateValue.On;
		}
	}

	public class NSPopUpButton : NSButton
	{
		internal readonly List<string> items = new List<string>();
		int selected;

		public nint IndexOfSelectedItem { get { return items.Count == 0 ? -1 : selected; } }

		public string TitleOfSelectedItem { get { return items.Count == 0 ? null : items[selected]; } }

		/// <summary>
		/// An index out of range, -1 included, leaves the selection as it was, whereas AppKit's
		/// pop-up selects no item for -1.
		/// </summary>
		public void SelectItem(nint index)
		{
			if (index >= 0 && index < items.Count)
				selected = (int)index;
		}
	}

	public class NSProgressIndicator : NSView
	{
		public double DoubleValue { get; set; }

		public void StartAnimation(NSObject sender)
		{
			Host.SetAnimating(this, true);
		}

		public void StopAnimation(NSObject sender)
		{
			Host.SetAnimating(this, false);
		}
	}

	public class NSScrollView : NSView
	{
	}

	public class NSSplitView : NSView
	{
	}

	public class NSTabViewItem : NSObject
	{
		internal NSTabView tabView;
		public string Label { get; set; } = "";
		public NSView View { get; set; }
	}

	public class NSTabView : NSView
	{
		internal readonly List<NSTabViewItem> items = new List<NSTabViewItem>();

		public NSTabViewItem[] Items { get { return items.ToArray(); } }

		public NSTabViewItem Selected { get; private set; }

		public NSTabViewItem Item(nint index)
		{
			return items[(int)index];
		}

		public void Select(NSTabViewItem tab)
		{
			if (items.Contains(tab))
				Selected = tab;
		}

		internal void Add(NSTabViewItem tab)
		{
			items.Add(tab);
			tab.tabView = this;
			Selected = Selected ?? tab;
		}
	}

	public class NSTableColumn : NSObject
	{
		public string Title { get; set; } = "";
		public string Identifier { get; set; }
	}

	public class NSTableViewDataSource : NSObject
	{
		public virtual nint GetRowCount(NSTableView tableView)
		{
			return 0;
		}

		public virtual NSObject GetObjectValue(NSTableView tableView, NSTableColumn tableColumn, nint row)
		{
			return null;
		}
	}

	public class NSTableViewDelegate : NSObject
	{
		public virtual NSView GetViewForItem(NSTableView tableView, NSTableColumn tableColumn, nint row)
		{
			return null;
		}
	}

	public class NSTableView : NSControl
	{
		internal readonly List<NSTableColumn> columns = new List<NSTableColumn>();
		public NSTableViewDataSource DataSource { get; set; }
		public NSTableViewDelegate Delegate { get; set; }
		public nint ClickedRow { get; internal set; } = -1;

		public NSTableColumn[] TableColumns()
		{
			return columns.ToArray();
		}

		// Nothing is cached: the data source is asked whenever the table is shown.
		public void ReloadData()
		{
		}

		/// <summary>
		/// Does nothing: there is no scroll position here.
		/// </summary>
		public void ScrollRowToVisible(nint row)
		{
		}
	}

	public class NSOutlineViewDataSource : NSObject
	{
		public virtual nint GetChildrenCount(NSOutlineView outlineView, NSObject item)
		{
			return 0;
		}

		public virtual bool ItemExpandable(NSOutlineView outlineView, NSObject item)
		{
			return false;
		}

		public virtual NSObject GetObjectValue(NSOutlineView outlineView, NSTableColumn tableColumn, NSObject item)
		{
			return null;
		}

		public virtual NSObject GetChild(NSOutlineView outlineView, nint childIndex, NSObject item)
		{
			return null;
		}
	}

	public class NSOutlineViewDelegate : NSObject
	{
		public virtual NSView GetView(NSOutlineView outlineView, NSTableColumn tableColumn, NSObject item)
		{
			return null;
		}
	}

	public class NSOutlineView : NSTableView
	{
		// The expanded items, by reference; kept across ReloadData.
		readonly HashSet<object> expanded = new HashSet<object>(ReferenceEqualityComparer.Instance);
		public new NSOutlineViewDataSource DataSource { get; set; }
		public new NSOutlineViewDelegate Delegate { get; set; }

		// As AppKit: an item the data source calls not expandable stays collapsed.
		public void ExpandItem(NSObject item, bool expandChildren)
		{
			if (item != null && (DataSource == null || DataSource.ItemExpandable(this, item)))
			{
				lock (expanded)
					expanded.Add(item);
			}
			nint count = expandChildren && DataSource != null ? DataSource.GetChildrenCount(this, item) : 0;
			for (nint i = 0; i < count; i++)
				ExpandItem(DataSource.GetChild(this, i, item), true);
		}

		public NSObject ItemAtRow(nint row)
		{
			List<KeyValuePair<NSObject, int>> rows = VisibleRows();
			return row >= 0 && row < rows.Count ? rows[(int)row].Key : null;
		}

		// The rows on the screen with their levels: the top level, and the children of every
		// expanded item.
		internal List<KeyValuePair<NSObject, int>> VisibleRows()
		{
			var rows = new List<KeyValuePair<NSObject, int>>();
			if (DataSource != null)
				AddRows(rows, null, 0);
			return rows;
		}

		void AddRows(List<KeyValuePair<NSObject, int>> rows, NSObject parent, int level)
		{
			nint count = DataSource.GetChildrenCount(this, parent);
			for (nint i = 0; i < count; i++)
			{
				NSObject child = DataSource.GetChild(this, i, parent);
				rows.Add(new KeyValuePair<NSObject, int>(child, level));
				bool open;
				lock (expanded)
					open = child != null && expanded.Contains(child);
				// Children deeper than level 100 are never listed, though AppKit shows any depth
				// that is expanded.
				if (open && level < 100)
					AddRows(rows, child, level + 1);
			}
		}
	}

	public class NSToolbarItem : NSObject
	{
		public string Label { get; set; } = "";
		public bool Enabled { get; set; } = true;
	}

	public class NSWindowDelegate : NSObject
	{
		public virtual bool WindowShouldClose(NSObject sender)
		{
			return true;
		}
	}

	public class NSWindow : NSObject
	{
		readonly Dictionary<NSWindowButton, NSButton> standardButtons = new Dictionary<NSWindowButton, NSButton>();
		internal readonly List<Scene> scenes = new List<Scene>();
		NSViewController contentViewController;
		public string Title { get; set; } = "";
		public NSWindowDelegate Delegate { get; set; }
		public NSWindowController WindowController { get; internal set; }

		public NSViewController ContentViewController
		{
			get { return contentViewController; }
			set
			{
				contentViewController = value;
				if (value?.View != null)
					value.View.window = this;
			}
		}

		// One button per kind and window, made when first asked for.
		public NSButton StandardWindowButton(NSWindowButton b)
		{
			// Never null here, while AppKit gives null for a button the window's style lacks.
			// Hiding the close button is what makes the close command refuse.
			lock (standardButtons)
			{
				if (!standardButtons.ContainsKey(b))
					standardButtons[b] = new NSButton();
				return standardButtons[b];
			}
		}

		// A window for a controller from InstantiateControllerWithIdentifier, titled as the controller.
		public static NSWindow GetWindowWithContentViewController(NSViewController contentViewController)
		{
			var w = new NSWindow { Title = contentViewController.Title ?? "", ContentViewController = contentViewController };
			if (contentViewController.hostInfo != null)
				w.scenes.Add(contentViewController.hostInfo.Scene);
			return w;
		}

		public void MakeKeyAndOrderFront(NSObject sender)
		{
			Host.ShowWindow(this);
		}
	}

	public class NSViewController : NSObject
	{
		internal bool appeared;

		protected NSViewController(IntPtr handle) : base(handle)
		{
		}

		public NSView View { get; set; }
		public string Title { get; set; }
		public virtual NSObject RepresentedObject { get; set; }

		public virtual void ViewDidLoad()
		{
		}

		public virtual void ViewWillAppear()
		{
		}

		public virtual void ViewWillDisappear()
		{
		}

		public virtual void PrepareForSegue(NSStoryboardSegue segue, NSObject sender)
		{
		}

		// Closes a dialog shown by a segue: the one given, else this controller.
		public void DismissController(NSViewController viewController)
		{
			Host.Dismiss(viewController, this);
		}
	}

	public class NSWindowController : NSObject
	{
		NSWindow window;

		protected NSWindowController(IntPtr handle) : base(handle)
		{
		}

		public NSWindowController(NSWindow window)
		{
			Window = window;
		}

		public NSWindow Window
		{
			get { return window; }
			set
			{
				window = value;
				if (value != null)
					value.WindowController = this;
			}
		}

		public NSViewController ContentViewController
		{
			get { return window?.ContentViewController; }
			set { window.ContentViewController = value; }
		}

		public virtual void WindowDidLoad()
		{
		}

		public virtual void PrepareForSegue(NSStoryboardSegue segue, NSObject sender)
		{
		}

		public void ShowWindow(NSObject sender)
		{
			Host.ShowWindow(window);
		}
	}

	public class NSStoryboard : NSObject
	{
		internal XDocument document;

		public static NSStoryboard MainStoryboard { get { return Host.MainStoryboard; } }

		// A new controller from the scene with that storyboardIdentifier, its view loaded.
		public NSObject InstantiateControllerWithIdentifier(string identifier)
		{
			return Host.InstantiateByIdentifier(document, identifier);
		}
	}

	public class NSStoryboardSegue : NSObject
	{
		public NSStoryboardSegue(string identifier, NSObject sourceController, NSObject destinationController)
		{
			Identifier = identifier;
			SourceController = sourceController;
			DestinationController = destinationController;
		}

		public string Identifier { get; private set; }
		public NSObject SourceController { get; private set; }
		public NSObject DestinationController { get; private set; }
	}

	public class NSAlert : NSObject
	{
		internal readonly List<string> buttons = new List<string>();
		public NSAlertStyle AlertStyle { get; set; }
		public string InformativeText { get; set; }
		public string MessageText { get; set; }
		public NSImage Icon { get; set; }

		/// <summary>
		/// The returned button is not the one the alert uses: changing its title or other values
		/// has no effect on the prompt, which uses the title given here. AppKit returns the alert's
		/// own button.
		/// </summary>
		public NSButton AddButton(string title)
		{
			buttons.Add(title);
			return new NSButton { Title = title };
		}

		// Prints "ALERT <MessageText>: <InformativeText> [1] <button> ..." and reads the answer:
		// 1000 for the first button, 1001 for the second, ...
		public nint RunModal()
		{
			return Host.RunAlert(this);
		}
	}

	public class NSOpenPanel : NSObject
	{
		public static NSOpenPanel OpenPanel { get { return new NSOpenPanel(); } }

		public bool CanChooseFiles { get; set; } = true;
		public bool CanChooseDirectories { get; set; }
		public bool AllowsMultipleSelection { get; set; }
		/// <summary>
		/// Not checked: any typed path is taken whether it exists or has one of these types, and
		/// CanChooseFiles only picks the word that is printed.
		/// </summary>
		public string[] AllowedFileTypes { get; set; }
		public NSUrl[] Urls { get; internal set; } = new NSUrl[0];

		// Prints "OPEN files" or "OPEN folders" and reads paths until an empty line: none is
		// Cancel (0), else OK (1).
		public nint RunModal()
		{
			return Host.RunOpenPanel(this);
		}
	}
}
