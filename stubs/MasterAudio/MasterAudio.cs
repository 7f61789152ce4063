// Stand-in for the Master Audio package: src only names the namespace in a `using` line (MainLogic)
// and calls nothing in it. A namespace with no type in it does not reach another assembly, so it
// holds one internal, empty marker type.
namespace DarkTonic.MasterAudio
{
	internal static class NamespaceMarker
	{
	}
}
