// Stand-in of Xamarin.Mac/AppKit for running off macOS, with the console as the screen.
// The project only names these namespaces in using lines. A namespace is only seen by another
// assembly when it holds a public type, so each holds one empty type of the real framework.

namespace ObjCRuntime
{
	public static class Runtime
	{
	}
}

namespace CoreGraphics
{
	public struct CGRect
	{
	}
}

namespace UniformTypeIdentifiers
{
	public class UTType
	{
	}
}
