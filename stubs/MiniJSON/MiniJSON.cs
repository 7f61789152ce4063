// Stand-in for Facebook's MiniJSON: src only names the namespace in `using` lines
// (ChallengeManager, CharacterManager) and calls nothing in it. A namespace with no type in it does
// not reach another assembly, so it holds one internal, empty marker type.
namespace Facebook.MiniJSON
{
	internal static class NamespaceMarker
	{
	}
}
