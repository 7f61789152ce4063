// Stand-in for UnityEngine.UI, UnityEngine.Events and UnityEngine.EventSystems: plain components
// that hold what is set on them; a Button's onClick runs its listeners when invoked.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public class UnityEvent
    {
        readonly List<UnityAction> m_listeners = new List<UnityAction>();
        public void AddListener(UnityAction call) => m_listeners.Add(call);
        public void Invoke() { foreach (UnityAction a in m_listeners.ToArray()) a(); }
    }
}

namespace UnityEngine.EventSystems
{
    // src only names this namespace (SoakManager); a namespace with no type does not reach another assembly.
    internal static class NamespaceMarker { }
}

namespace UnityEngine.UI
{
    public class Graphic : Behaviour
    {
        public Color color { get; set; } = Color.white;
    }

    public class Text : Graphic
    {
        public string text { get; set; } = "";
        public int fontSize { get; set; } = 14;
        public Font font { get; set; }
    }

    public class Image : Graphic
    {
    }

    /// <summary>A click (mouse up over it, as a pointer click) runs onClick.</summary>
    public class Button : MonoBehaviour
    {
        public bool interactable { get; set; } = true;
        public Events.UnityEvent onClick { get; } = new Events.UnityEvent();
        void OnMouseUpAsButton() { if (interactable) onClick.Invoke(); }
    }
}
