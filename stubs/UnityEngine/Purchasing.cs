// Stand-in for Unity Purchasing's namespaces: src only names them in `using` lines (PurchaseOverlay,
// EndGameScreen) and calls nothing in them. A namespace with no type does not reach another
// assembly, so each holds one internal, empty marker type.
namespace UnityEngine.Purchasing
{
    internal static class NamespaceMarker { }
}

namespace UnityEngine.Purchasing.Security
{
    internal static class NamespaceMarker { }
}
