// Stand-in of Xamarin.Mac/AppKit for running off macOS, with the console as the screen.
// Foundation: the base object, strings, file URLs, notifications and the binding attributes.
using System;
using System.Collections.Generic;
using AppKit;

namespace Foundation
{
	public class NSObject : IDisposable
	{
		// What the storyboard loader knows about an object it made (null for others).
		internal HostInfo hostInfo;
		// The run of NSApplication.Main the object was made in.
		internal readonly HostState hostState = Host.Current;

		public NSObject()
		{
		}

		protected NSObject(IntPtr handle)
		{
		}

		public virtual void AwakeFromNib()
		{
		}

		// Always queued to the main thread, also when called on it.
		public void BeginInvokeOnMainThread(Action action)
		{
			Host.BeginInvoke(hostState, action);
		}

		// Runs now on the main thread, else queues the work and waits for it.
		public void InvokeOnMainThread(Action action)
		{
			Host.Invoke(hostState, action);
		}

		public void Dispose()
		{
			Dispose(true);
		}

		protected virtual void Dispose(bool disposing)
		{
		}
	}

	public class NSString : NSObject
	{
		internal string value = "";

		public NSString()
		{
		}

		public NSString(string str)
		{
			value = str ?? "";
		}

		public static explicit operator NSString(string str)
		{
			return str == null ? null : new NSString(str);
		}

		public static implicit operator string(NSString str)
		{
			return str?.value;
		}

		public override string ToString()
		{
			return value;
		}
	}

	public class NSMutableString : NSString
	{
		public void SetString(NSString str)
		{
			value = str?.value ?? "";
		}
	}

	public class NSUrl : NSObject
	{
		public NSUrl(string path)
		{
			Path = path;
		}

		public static NSUrl FromFilename(string path)
		{
			return new NSUrl(path);
		}

		public string Path { get; private set; }
	}

	public class NSNotification : NSObject
	{
		public string Name { get; internal set; }
		public NSObject Object { get; internal set; }
	}

	public class NSNotificationCenter : NSObject
	{
		static NSNotificationCenter defaultCenter = new NSNotificationCenter();
		readonly List<KeyValuePair<string, Action<NSNotification>>> observers = new List<KeyValuePair<string, Action<NSNotification>>>();

		// Each run of NSApplication.Main starts with a new default center.
		internal static void Reset()
		{
			defaultCenter = new NSNotificationCenter();
		}

		public static NSNotificationCenter DefaultCenter { get { return defaultCenter; } }

		public NSObject AddObserver(NSString aName, Action<NSNotification> notify)
		{
			lock (observers)
				observers.Add(new KeyValuePair<string, Action<NSNotification>>(aName, notify));
			return new NSObject();
		}

		// Delivered at once, on the posting thread, to the observers of that name.
		public void PostNotificationName(string aName, NSObject anObject)
		{
			List<KeyValuePair<string, Action<NSNotification>>> targets;
			lock (observers)
				targets = observers.FindAll(o => o.Key == null || o.Key == aName);
			var notification = new NSNotification { Name = aName, Object = anObject };
			foreach (KeyValuePair<string, Action<NSNotification>> o in targets)
				o.Value?.Invoke(notification);
		}
	}

	[AttributeUsage(AttributeTargets.Class)]
	public sealed class RegisterAttribute : Attribute
	{
		public RegisterAttribute(string name)
		{
			Name = name;
		}

		public string Name { get; private set; }
	}

	[AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
	public sealed class OutletAttribute : Attribute
	{
	}

	[AttributeUsage(AttributeTargets.Method | AttributeTargets.Property)]
	public class ExportAttribute : Attribute
	{
		public ExportAttribute(string selector)
		{
			Selector = selector;
		}

		public string Selector { get; private set; }
	}

	[AttributeUsage(AttributeTargets.Method)]
	public sealed class ActionAttribute : ExportAttribute
	{
		public ActionAttribute(string selector) : base(selector)
		{
		}
	}
}
