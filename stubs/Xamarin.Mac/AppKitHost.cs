// Stand-in of Xamarin.Mac/AppKit for running off macOS, with the console as the screen.
// The host (see HOST.md): loads Main.storyboard, runs the controllers' lifecycle, keeps the
// main-thread queue, answers modal prompts from standard input and runs the console commands.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Xml.Linq;
using Foundation;

namespace AppKit
{
	// What the loader knows about an object made from the storyboard.
	internal class HostInfo
	{
		public string Id, Action, SegueIdentifier, SegueDestination;
		public NSObject Target;
		public Scene Scene;
		public readonly List<string> Outlets = new List<string>();
	}

	// The objects made from one scene of the storyboard, in document order.
	internal class Scene
	{
		public NSObject Controller;
		public string ContentId;
		public readonly List<NSObject> Objects = new List<NSObject>();
		public readonly Dictionary<string, NSObject> ById = new Dictionary<string, NSObject>();
	}

	// One run of NSApplication.Main: its input, output, main-thread queue and windows.
	internal class HostState
	{
		public readonly object Lock = new object();
		public readonly Queue<Action> Work = new Queue<Action>();
		public readonly Queue<string> Lines = new Queue<string>();
		public readonly HashSet<NSProgressIndicator> Animating = new HashSet<NSProgressIndicator>();
		public readonly SemaphoreSlim PromptGate = new SemaphoreSlim(1, 1);
		public readonly List<NSWindow> Windows = new List<NSWindow>();
		public TextWriter Out = Console.Out;
		public Thread MainThread;
		public bool Running, InputEnded, InWait;
		public int Prompts;
		public NSStoryboard Storyboard;
		public NSWindow MainWindow;

		public NSWindow FrontWindow { get { return WindowList().LastOrDefault(); } }

		public NSWindow[] WindowList()
		{
			lock (Windows)
				return Windows.ToArray();
		}
	}

	internal static class Host
	{
		const BindingFlags Members = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
		static HostState current = new HostState();

		static readonly Dictionary<string, Type> ElementTypes = new Dictionary<string, Type>
		{
			{ "windowController", typeof(NSWindowController) }, { "window", typeof(NSWindow) },
			{ "toolbarItem", typeof(NSToolbarItem) }, { "viewController", typeof(NSViewController) },
			{ "view", typeof(NSView) }, { "customView", typeof(NSView) }, { "clipView", typeof(NSView) },
			{ "textField", typeof(NSTextField) }, { "textView", typeof(NSTextView) },
			{ "button", typeof(NSButton) }, { "popUpButton", typeof(NSPopUpButton) },
			{ "tableView", typeof(NSTableView) }, { "outlineView", typeof(NSOutlineView) },
			{ "tableColumn", typeof(NSTableColumn) }, { "tabView", typeof(NSTabView) },
			{ "tabViewItem", typeof(NSTabViewItem) }, { "box", typeof(NSBox) },
			{ "scrollView", typeof(NSScrollView) }, { "splitView", typeof(NSSplitView) },
			{ "progressIndicator", typeof(NSProgressIndicator) }
		};

		public static void Run()
		{
			var st = new HostState { Out = Console.Out, MainThread = Thread.CurrentThread, Running = true };
			current = st;
			NSNotificationCenter.Reset();
			NSApplication.SharedApplication = new NSApplication { state = st };
			TextReader input = Console.In;
			new Thread(() =>
			{
				try
				{
					string line;
					while ((line = input.ReadLine()) != null)
						Locked(st, () => st.Lines.Enqueue(line.TrimEnd('\r')));
				}
				finally
				{
					Locked(st, () => st.InputEnded = true);
				}
			}) { IsBackground = true }.Start();
			try
			{
				st.Storyboard = LoadStoryboard();
				var made = new List<Scene>();
				XDocument doc = st.Storyboard.document;
				NSObject controller = Instantiate(doc, Element(doc, "id", (string)doc.Root.Attribute("initialViewController")), made);
				var wc = controller as NSWindowController;
				NSViewController vc = wc != null ? wc.ContentViewController : (NSViewController)controller;
				st.MainWindow = wc?.Window ?? NSWindow.GetWindowWithContentViewController(vc);
				st.Windows.Add(st.MainWindow);
				Awake(made);
				wc?.WindowDidLoad();
				vc?.ViewDidLoad();
				ShowWindow(st.MainWindow);
				Print(st.MainWindow.Title);
				string command;
				while ((command = NextCommand(st)) != null)
				{
					bool go = Execute(st, command.Trim());
					for (Action work; (work = Dequeue(st)) != null;)
						work();
					if (!go)
						break;
				}
				WaitIdle(st);
			}
			finally
			{
				Locked(st, () => st.Running = false);
			}
		}

		// Changes the run's state under its lock and wakes whoever waits on it.
		static void Locked(HostState st, Action change)
		{
			lock (st.Lock)
			{
				change();
				Monitor.PulseAll(st.Lock);
			}
		}

		public static HostState Current
		{
			get { return current; }
		}

		// Work of an object goes to the run that made it, so a worker left over from an earlier
		// run of Main cannot reach a later one.
		public static void BeginInvoke(HostState st, Action action)
		{
			// Work queued after this run's final draining stays in the queue and never runs.
			Locked(st, () => st.Work.Enqueue(action));
		}

		public static void Invoke(HostState st, Action action)
		{
			// AppKit always waits for the work. Here a caller off the main thread stops waiting
			// once the run ends, so it can return before the work ran. Before or after a run, the
			// work runs on the calling thread.
			if (!st.Running || Thread.CurrentThread == st.MainThread)
			{
				action();
				return;
			}
			// An exception of the work is thrown on the main thread, as in AppKit.
			var done = new ManualResetEventSlim();
			BeginInvoke(st, () =>
			{
				try
				{
					action();
				}
				finally
				{
					done.Set();
				}
			});
			while (!done.Wait(100) && st.Running)
				continue;
		}

		static Action Dequeue(HostState st)
		{
			lock (st.Lock)
				return st.Work.Count > 0 ? st.Work.Dequeue() : null;
		}

		// The next command line; queued work runs while there is none. Prompts are only shown while
		// the main thread is blocked in one or in "wait", so they never race with this.
		static string NextCommand(HostState st)
		{
			while (true)
			{
				Action work = null;
				lock (st.Lock)
				{
					if (st.Lines.Count > 0)
						return st.Lines.Dequeue();
					if (st.InputEnded)
						return null;
					if (st.Work.Count > 0)
						work = st.Work.Dequeue();
					else
						Monitor.Wait(st.Lock, 100);
				}
				work?.Invoke();
			}
		}

		// Runs queued work until, for one second, nothing was queued or running, no prompt waited
		// and no progress indicator animated. Prompts of worker threads are shown only here.
		static void WaitIdle(HostState st)
		{
			DateTime quietSince = DateTime.UtcNow;
			Locked(st, () => st.InWait = true);
			try
			{
				while (true)
				{
					Action work = Dequeue(st);
					if (work != null)
					{
						work();
						quietSince = DateTime.UtcNow;
						continue;
					}
					lock (st.Lock)
					{
						if (st.Prompts > 0 || st.Animating.Count > 0)
							quietSince = DateTime.UtcNow;
						else if (st.Work.Count == 0 && DateTime.UtcNow - quietSince >= TimeSpan.FromSeconds(1))
							return;
						if (st.Work.Count == 0)
							Monitor.Wait(st.Lock, 50);
					}
				}
			}
			finally
			{
				Locked(st, () => st.InWait = false);
			}
		}

		public static void SetAnimating(NSProgressIndicator indicator, bool on)
		{
			HostState st = indicator.hostState;
			Locked(st, () => _ = on ? st.Animating.Add(indicator) : st.Animating.Remove(indicator));
		}

		public static void Print(string line, HostState st = null)
		{
			TextWriter output = (st ?? current).Out;
			lock (output)
			{
				output.WriteLine(line);
				output.Flush();
			}
		}

		// One console line per value: line breaks show as \n.
		static string Flat(string s)
		{
			return (s ?? "").Replace("\r\n", "\\n").Replace("\n", "\\n").Replace("\r", "\\n");
		}

		// A prompt shows itself and takes the next input line(s) before the command loop does. One
		// raised on a worker thread waits until the main thread runs "wait" (or the draining at the
		// end), so a script answers it on the lines after "wait".
		static nint Prompt(HostState st, Func<nint> ask)
		{
			lock (st.Lock)
			{
				st.Prompts++;
				while (Thread.CurrentThread != st.MainThread && st.Running && !st.InWait)
					Monitor.Wait(st.Lock, 100);
			}
			st.PromptGate.Wait();
			try
			{
				return ask();
			}
			finally
			{
				st.PromptGate.Release();
				Locked(st, () => st.Prompts--);
			}
		}

		// The next input line for a prompt; "" once input has ended.
		static string PromptLine(HostState st)
		{
			lock (st.Lock)
			{
				while (st.Lines.Count == 0 && !st.InputEnded && st.Running)
					Monitor.Wait(st.Lock, 100);
				return st.Lines.Count > 0 ? st.Lines.Dequeue().Trim() : "";
			}
		}

		public static nint RunAlert(NSAlert alert)
		{
			HostState st = alert.hostState;
			return Prompt(st, () =>
			{
				List<string> titles = alert.buttons.Count > 0 ? alert.buttons : new List<string> { "OK" };
				Print("ALERT " + Flat(alert.MessageText) + ": " + Flat(alert.InformativeText) + string.Concat(titles.Select((t, i) => " [" + (i + 1) + "] " + t)), st);
				string answer = PromptLine(st);
				// A number from 1 to the count wins over a title match. An answer matching
				// neither, or the empty line after input ended, gives 1000. With Save and Cancel,
				// "2" and "cancel" give 1001 and "x" gives 1000.
				int index = titles.FindIndex(t => string.Equals(t, answer, StringComparison.OrdinalIgnoreCase));
				if (int.TryParse(answer, out int n) && n >= 1 && n <= titles.Count)
					index = n - 1;
				return 1000 + Math.Max(index, 0);
			});
		}

		public static nint RunOpenPanel(NSOpenPanel panel)
		{
			HostState st = panel.hostState;
			return Prompt(st, () =>
			{
				Print(panel.CanChooseDirectories && !panel.CanChooseFiles ? "OPEN folders" : "OPEN files", st);
				var urls = new List<NSUrl>();
				string line;
				while ((line = PromptLine(st)).Length > 0)
				{
					// Only the first path is kept unless AllowsMultipleSelection is set. Relative
					// paths resolve against the current directory, and none is checked for
					// existence.
					if (urls.Count == 0 || panel.AllowsMultipleSelection)
						urls.Add(new NSUrl(Path.GetFullPath(line)));
				}
				panel.Urls = urls.ToArray();
				return urls.Count == 0 ? 0 : 1;
			});
		}

		static NSStoryboard LoadStoryboard()
		{
			return new NSStoryboard { document = XDocument.Load(Path.Combine(AppContext.BaseDirectory, "Main.storyboard")) };
		}

		public static NSStoryboard MainStoryboard { get { return current.Storyboard ?? (current.Storyboard = LoadStoryboard()); } }

		static XElement Element(XDocument doc, string attribute, string value)
		{
			return doc.Descendants().FirstOrDefault(e => (string)e.Attribute(attribute) == value);
		}

		public static NSObject InstantiateByIdentifier(XDocument doc, string identifier)
		{
			XElement element = Element(doc, "storyboardIdentifier", identifier);
			if (element == null)
				throw new InvalidOperationException("Storyboard doesn't contain a controller with identifier '" + identifier + "'");
			var made = new List<Scene>();
			NSObject controller = Instantiate(doc, element, made);
			Awake(made);
			LoadView(controller);
			return controller;
		}

		static void LoadView(NSObject controller)
		{
			var wc = controller as NSWindowController;
			wc?.WindowDidLoad();
			(wc?.ContentViewController ?? controller as NSViewController)?.ViewDidLoad();
		}

		static void Awake(List<Scene> made)
		{
			foreach (NSObject o in made.SelectMany(s => s.Objects))
				o.AwakeFromNib();
		}

		// Makes the scene of this controller element (and, for a window controller, its content
		// view controller's scene) with every outlet, action and segue set.
		static NSObject Instantiate(XDocument doc, XElement controllerElement, List<Scene> made)
		{
			var scene = new Scene();
			var connections = new List<KeyValuePair<NSObject, XElement>>();
			XElement objects = controllerElement.Parent;
			foreach (XElement e in objects?.Name.LocalName == "objects" ? objects.Elements() : new[] { controllerElement })
				Build(e, null, scene, connections);
			scene.Controller = scene.ById[(string)controllerElement.Attribute("id")];
			Connect(scene, connections);
			made.Add(scene);
			if (scene.Controller is NSWindowController wc)
			{
				wc.Window = wc.Window ?? new NSWindow();
				int first = made.Count - 1;
				if (scene.ContentId != null)
					wc.ContentViewController = (NSViewController)Instantiate(doc, Element(doc, "id", scene.ContentId), made);
				wc.Window.scenes.AddRange(made.Skip(first));
			}
			return scene.Controller;
		}

		static void Build(XElement e, NSObject parent, Scene scene, List<KeyValuePair<NSObject, XElement>> connections)
		{
			string name = e.Name.LocalName, id = (string)e.Attribute("id");
			if (name == "connections" && parent != null)
			{
				connections.Add(new KeyValuePair<NSObject, XElement>(parent, e));
				return;
			}
			if (name == "menuItem" && parent is NSPopUpButton popUp)
			{
				popUp.items.Add((string)e.Attribute("title") ?? "");
				return;
			}
			NSObject made = null;
			if (id != null && ElementTypes.TryGetValue(name, out Type standIn))
			{
				Type type = Registered((string)e.Attribute("customClass")) ?? standIn;
				ConstructorInfo ctor = type.GetConstructor(Members, null, new[] { typeof(IntPtr) }, null);
				made = (NSObject)Call(ctor ?? type.GetConstructor(Members, null, Type.EmptyTypes, null), null, ctor != null ? new object[] { IntPtr.Zero } : null);
				made.hostInfo = new HostInfo { Id = id, Scene = scene };
				Configure(made, e);
				scene.Objects.Add(made);
				scene.ById[id] = made;
				Attach(parent, made);
			}
			// An element that is not in ElementTypes, or has no id, makes no object. Its children
			// are still built and attach to the nearest object made above them.
			foreach (XElement child in e.Elements())
				Build(child, made ?? parent, scene, connections);
		}

		// The project's class registered under this name with [Register].
		static Type Registered(string name)
		{
			if (string.IsNullOrEmpty(name))
				return null;
			foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies().Where(a => a != typeof(Host).Assembly))
			{
				Type[] types;
				try
				{
					types = assembly.GetTypes();
				}
				catch (ReflectionTypeLoadException e)
				{
					types = e.Types.Where(t => t != null).ToArray();
				}
				Type found = types.FirstOrDefault(t => typeof(NSObject).IsAssignableFrom(t) && !t.IsAbstract && t.GetCustomAttribute<RegisterAttribute>(false)?.Name == name);
				if (found != null)
					return found;
			}
			return null;
		}

		static void Configure(NSObject o, XElement e)
		{
			string title = (string)e.Attribute("title") ?? "", type = (string)e.Attribute("type"), state = (string)e.Attribute("state");
			if (o is NSView view)
				view.Hidden = (string)e.Attribute("hidden") == "YES";
			if (o is NSControl control)
				control.Enabled = (string)e.Attribute("enabled") != "NO";
			if (o is NSWindow window)
				window.Title = title;
			else if (o is NSViewController vc)
				vc.Title = (string)e.Attribute("title");
			else if (o is NSButton button && !(o is NSPopUpButton))
			{
				button.Title = title;
				if (type == "check" || type == "switch")
					button.SetButtonType(NSButtonType.Switch);
				button.State = state == "on" ? NSCellStateValue.On : state == "mixed" ? NSCellStateValue.Mixed : NSCellStateValue.Off;
			}
			else if (o is NSTextField field)
				field.StringValue = title;
			else if (o is NSTextView text)
				text.Value = title;
			else if (o is NSTableColumn column)
			{
				column.Title = title;
				column.Identifier = (string)e.Attribute("identifier");
			}
			else if (o is NSTabViewItem tab)
				tab.Label = (string)e.Attribute("label") ?? title;
			else if (o is NSToolbarItem item)
			{
				item.Label = (string)e.Attribute("label") ?? title;
				item.Enabled = (string)e.Attribute("enabled") != "NO";
			}
		}

		static void Attach(NSObject parent, NSObject child)
		{
			if (parent is NSWindowController wc && child is NSWindow window)
				wc.Window = window;
			else if (parent is NSViewController vc && child is NSView view)
				vc.View = vc.View ?? view;
			else if (parent is NSTabView tabView && child is NSTabViewItem item)
				tabView.Add(item);
			else if (parent is NSTabViewItem tab && child is NSView tabContent && tab.View == null)
			{
				tab.View = tabContent;
				tab.tabView?.AddSubview(tabContent);
			}
			else if (parent is NSTableView table && child is NSTableColumn column)
				table.columns.Add(column);
			else if (parent is NSView superview && child is NSView subview)
				superview.AddSubview(subview);
		}

		static void Connect(Scene scene, List<KeyValuePair<NSObject, XElement>> connections)
		{
			foreach (KeyValuePair<NSObject, XElement> pair in connections)
			{
				HostInfo info = pair.Key.hostInfo;
				foreach (XElement c in pair.Value.Elements())
				{
					string kind = c.Name.LocalName, destination = (string)c.Attribute("destination") ?? "";
					if (kind == "outlet" && scene.ById.TryGetValue(destination, out NSObject value))
					{
						SetOutlet(pair.Key, (string)c.Attribute("property"), value);
						value.hostInfo.Outlets.Add((string)c.Attribute("property"));
					}
					else if (kind == "action")
					{
						info.Action = (string)c.Attribute("selector");
						scene.ById.TryGetValue((string)c.Attribute("target") ?? "", out info.Target);
					}
					else if (kind == "segue" && (string)c.Attribute("kind") == "relationship")
						scene.ContentId = destination;
					else if (kind == "segue")
					{
						info.SegueIdentifier = (string)c.Attribute("identifier");
						info.SegueDestination = destination;
					}
				}
			}
		}

		static void SetOutlet(NSObject owner, string property, NSObject value)
		{
			for (Type t = owner.GetType(); t != null; t = t.BaseType)
			{
				PropertyInfo p = t.GetProperty(property, Members);
				if (p != null && p.CanWrite && p.PropertyType.IsInstanceOfType(value))
				{
					p.SetValue(owner, value);
					return;
				}
			}
			// AppKit throws on an outlet the class cannot take. Here this line on standard error
			// is all, and loading goes on.
			Console.Error.WriteLine("storyboard: " + owner.GetType().Name + " has no outlet " + property + " for a " + value.GetType().Name);
		}

		// Reflection call that lets the project's own exception through unwrapped.
		static object Call(MethodBase method, object target, object[] args)
		{
			try
			{
				return method is ConstructorInfo ctor ? ctor.Invoke(args) : method.Invoke(target, args);
			}
			catch (TargetInvocationException e) when (e.InnerException != null)
			{
				ExceptionDispatchInfo.Capture(e.InnerException).Throw();
				throw;
			}
		}

		// A click: a disabled control does nothing; a checkbox flips; Activated is raised, then the
		// action is sent (or the segue performed).
		public static void Press(NSControl control, bool flip)
		{
			if (!control.Enabled)
				return;
			if (control is NSButton button && !(control is NSPopUpButton) && (flip || button.buttonType == NSButtonType.Switch))
				button.FlipState();
			control.RaiseActivated();
			Send(control);
		}

		static void Send(NSObject sender)
		{
			HostInfo info = sender.hostInfo;
			if (info?.SegueDestination != null)
				PerformSegue(sender);
			else if (info?.Action != null)
			{
				// No target in the storyboard: the responder chain, front window first.
				IEnumerable<NSObject> chain = info.Target != null ? new[] { info.Target } : current.WindowList().Reverse().SelectMany(w => new NSObject[] { w.ContentViewController, w.WindowController });
				foreach (NSObject target in chain.Where(c => c != null))
				{
					for (Type t = target.GetType(); t != null; t = t.BaseType)
					{
						// Only a method marked [Export] with exactly this selector and at most one
						// parameter answers. The chain holds just content view controllers and
						// window controllers, not views, windows or the application as in AppKit's
						// responder chain.
						MethodInfo m = t.GetMethods(Members).FirstOrDefault(x => x.GetCustomAttribute<ExportAttribute>(false)?.Selector == info.Action && x.GetParameters().Length <= 1);
						if (m != null)
						{
							Call(m, target, m.GetParameters().Length == 0 ? null : new object[] { sender });
							return;
						}
					}
				}
				Console.Error.WriteLine("unrecognized selector " + info.Action);
			}
		}

		// A new destination controller from its scene (outlets, AwakeFromNib), PrepareForSegue on
		// the source controller, then the destination's ViewDidLoad and ViewWillAppear: it is the
		// front window until dismissed.
		static void PerformSegue(NSObject sender)
		{
			HostInfo info = sender.hostInfo;
			XDocument doc = current.Storyboard.document;
			var made = new List<Scene>();
			NSObject destination = Instantiate(doc, Element(doc, "id", info.SegueDestination), made);
			Awake(made);
			var segue = new NSStoryboardSegue(info.SegueIdentifier, info.Scene.Controller, destination);
			(info.Scene.Controller as NSViewController)?.PrepareForSegue(segue, sender);
			(info.Scene.Controller as NSWindowController)?.PrepareForSegue(segue, sender);
			LoadView(destination);
			NSWindow window = (destination as NSWindowController)?.Window;
			// Every segue with a destination becomes a new front window, whatever its kind, such
			// as sheet, modal or show; nothing is attached to the source's window.
			ShowWindow(window ?? NSWindow.GetWindowWithContentViewController((NSViewController)destination));
		}

		public static void ShowWindow(NSWindow window)
		{
			HostState st = current;
			lock (st.Windows)
			{
				st.Windows.Remove(window);
				st.Windows.Add(window);
			}
			NSViewController vc = window.ContentViewController;
			// ViewWillAppear runs once per showing: bringing the window to the front again before
			// a dismiss does not repeat it.
			if (vc != null && !vc.appeared)
			{
				vc.appeared = true;
				vc.ViewWillAppear();
			}
		}

		public static void Dismiss(NSViewController target, NSViewController self)
		{
			HostState st = current;
			// The main window is never dismissed, and a controller shown in no window is ignored.
			NSWindow window = st.WindowList().FirstOrDefault(w => w != st.MainWindow && target != null && w.ContentViewController == target)
				?? st.WindowList().FirstOrDefault(w => w != st.MainWindow && w.ContentViewController == self);
			if (window == null)
				return;
			lock (st.Windows)
				st.Windows.Remove(window);
			window.ContentViewController.appeared = false;
			window.ContentViewController.ViewWillDisappear();
		}

		// Runs one command line; false ends the program.
		static bool Execute(HostState st, string line)
		{
			string[] words = line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
			string command = words.Length == 0 ? "" : words[0].ToLowerInvariant();
			string rest = line.Length > command.Length ? line.Substring(command.Length).Trim() : "";
			if (command == "")
				return true;
			if (command == "quit")
				return false;
			if (command == "close")
				return !Close(st);
			if (command == "wait")
				WaitIdle(st);
			else if (command == "show")
				Show(st.FrontWindow);
			else if (command == "tree")
				Tree();
			else if (command == "click" || command == "toggle")
				Click(rest, command == "toggle");
			else if (command == "type")
				TypeText(rest);
			else if (command == "check" && words.Length == 2 && int.TryParse(words[1], out int checkRow))
				Check(checkRow);
			else if (command == "expand" && words.Length == 2 && int.TryParse(words[1], out int expandRow))
				Expand(expandRow);
			else if (command == "select" && words.Length == 3 && int.TryParse(words[2], out int row))
				Select(words[1], row);
			else if (command == "rows" && words.Length == 2)
				Rows(words[1]);
			else
				Print("unknown command: " + line);
			return true;
		}

		static string NameOf(NSObject o)
		{
			return o.hostInfo?.Outlets.FirstOrDefault() ?? o.hostInfo?.Id;
		}

		static string TitleOf(NSObject o)
		{
			return (o as NSButton)?.Title ?? (o as NSToolbarItem)?.Label;
		}

		// NAME is an outlet name or storyboard id (exact, then ignoring case), else a title or
		// label ignoring case; the front window or dialog is searched first, then the others.
		static NSObject Find(string name, Func<NSObject, bool> kind, bool quiet = false)
		{
			Func<string, bool> same = n => string.Equals(n, name, StringComparison.OrdinalIgnoreCase);
			foreach (NSWindow w in current.WindowList().Reverse())
			{
				List<NSObject> all = w.scenes.SelectMany(s => s.Objects).Where(kind).ToList();
				NSObject found = all.FirstOrDefault(o => o.hostInfo.Outlets.Contains(name) || o.hostInfo.Id == name)
					?? all.FirstOrDefault(o => o.hostInfo.Outlets.Any(same) || same(o.hostInfo.Id))
					?? all.FirstOrDefault(o => same(TitleOf(o)?.Trim()));
				if (found != null)
					return found;
			}
			if (!quiet)
				Print("no such control: " + name);
			return null;
		}

		// "click": a toolbar item or button; "toggle": a checkbox, flipped whatever its type.
		static void Click(string name, bool toggle)
		{
			NSObject found = Find(name, o => o is NSButton || (o is NSToolbarItem && !toggle));
			if (found is NSToolbarItem item && item.Enabled)
				Send(item);
			else if (found is NSControl control)
				Press(control, toggle);
		}

		// "type NAME TEXT": NAME is the shortest run of leading words naming a text field or view.
		static void TypeText(string rest)
		{
			for (int end = rest.IndexOf(' '); ; end = rest.IndexOf(' ', end + 1))
			{
				NSObject found = Find(end < 0 ? rest : rest.Substring(0, end), o => o is NSTextField || o is NSTextView, true);
				string text = end < 0 ? "" : rest.Substring(end + 1);
				if (found is NSTextField field)
					field.StringValue = text;
				else if (found is NSTextView view)
					view.Value = text;
				if (found != null)
					return;
				if (end < 0)
					break;
			}
			Print("no such control: " + rest.Split(' ')[0]);
		}

		static NSOutlineView Outline()
		{
			return current.WindowList().Reverse().SelectMany(w => w.scenes.SelectMany(s => s.Objects)).OfType<NSOutlineView>().FirstOrDefault();
		}

		// A row as the delegate shows it: a checkbox with its title, a text field, else the data
		// source's object value.
		static string ItemText(NSOutlineView outline, NSObject item)
		{
			NSTableColumn column = outline.columns.FirstOrDefault();
			NSView view = outline.Delegate?.GetView(outline, column, item);
			if (view is NSButton b)
				return (b.State == NSCellStateValue.On ? "[x] " : b.State == NSCellStateValue.Mixed ? "[-] " : "[ ] ") + Flat(b.Title);
			if (view is NSTextField f)
				return Flat(f.StringValue);
			return Flat(outline.DataSource.GetObjectValue(outline, column, item)?.ToString());
		}

		static void Tree()
		{
			NSOutlineView outline = Outline();
			List<KeyValuePair<NSObject, int>> rows = outline?.VisibleRows() ?? new List<KeyValuePair<NSObject, int>>();
			for (int i = 0; i < rows.Count; i++)
				Print(i + " " + new string(' ', 2 * rows[i].Value) + ItemText(outline, rows[i].Key));
		}

		static void Check(int row)
		{
			NSOutlineView outline = Outline();
			NSObject item = outline?.ItemAtRow(row);
			if (item != null && outline.Delegate?.GetView(outline, outline.columns.FirstOrDefault(), item) is NSButton button)
				Press(button, true);
		}

		// The disclosure triangle of a row: the item opens where the data source calls it expandable.
		static void Expand(int row)
		{
			NSOutlineView outline = Outline();
			NSObject item = outline?.ItemAtRow(row);
			if (item != null)
				outline.ExpandItem(item, false);
		}

		static void Select(string name, int row)
		{
			NSObject found = Find(name, o => o is NSTableView || o is NSPopUpButton);
			if (found is NSTableView table)
				table.ClickedRow = row;
			else if (found is NSPopUpButton popUp)
				popUp.SelectItem(row);
			if (found is NSControl control && control.Enabled)
			{
				control.RaiseActivated();
				Send(control);
			}
		}

		static void Rows(string name)
		{
			if (!(Find(name, o => o is NSTableView) is NSTableView table))
				return;
			Print(string.Join(" | ", table.columns.Select(c => c.Title)));
			nint count = table.DataSource?.GetRowCount(table) ?? 0;
			for (nint r = 0; r < count; r++)
			{
				Print(string.Join(" | ", table.columns.Select(c => table.Delegate?.GetViewForItem(table, c, r) is NSTextField f
					? Flat(f.StringValue) : Flat(table.DataSource.GetObjectValue(table, c, r)?.ToString()))));
			}
		}

		static void Show(NSWindow window)
		{
			Print(window.Title);
			ShowView(window.ContentViewController?.View);
		}

		// Visible text: a hidden view hides its subviews; a tab view shows only its selected item.
		static void ShowView(NSView view)
		{
			if (view == null || view.Hidden)
				return;
			if (view is NSTextField field)
				Print(NameOf(view) + ": " + Flat(field.StringValue));
			else if (view is NSTextView text)
				Print(NameOf(view) + ": " + Flat(text.Value));
			foreach (NSView sub in view is NSTabView tabView ? new[] { tabView.Selected?.View } : view.Subviews)
				ShowView(sub);
		}

		// Presses the main window's close button; true when the window closed.
		static bool Close(HostState st)
		{
			NSWindow window = st.MainWindow;
			// Here an accepted close ends the run, because Execute returns false. The window stays
			// in the window list, and ViewWillDisappear is the only call made on its controller.
			if (window.StandardWindowButton(NSWindowButton.CloseButton).Hidden || (window.Delegate != null && !window.Delegate.WindowShouldClose(window)))
				return false;
			window.ContentViewController?.ViewWillDisappear();
			return true;
		}
	}
}
