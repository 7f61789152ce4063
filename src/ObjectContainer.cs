/*
 * Indexes the inspector-assigned Container objects by runtime type and then by name in Awake, so
 * other code can fetch them with Get. The map is created in Awake, so lookups must come after it.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class ObjectContainer : MonoBehaviour {
  public UnityEngine.Object[] Container;
  private Dictionary<Type, Dictionary<string, UnityEngine.Object>> m_arrContainer;

  public ObjectContainer() {
  }

  public void Awake() {
    DebugManager.Print("ObjectContainer::Awake()");
    m_arrContainer = new Dictionary<Type, Dictionary<string, UnityEngine.Object>>();
    foreach(UnityEngine.Object obj in Container) {
      if(null != obj) {
        Type t = obj.GetType();
        if(!m_arrContainer.ContainsKey(t)) {
          m_arrContainer.Add(t, new Dictionary<string, UnityEngine.Object>());
        }
        // Two objects with the same type and name make Add throw.
        m_arrContainer[t].Add(obj.name, obj);
      }
    }
  }

  /// <summary>
  /// T must equal the stored runtime type exactly, and the result is whichever entry enumeration
  /// yields first for that type, or null if there is none.
  /// </summary>
  public T Get<T>() where T : UnityEngine.Object {
    if(m_arrContainer.ContainsKey(typeof(T))) {
      Dictionary<string, UnityEngine.Object> objects = m_arrContainer[typeof(T)];
      foreach(string key in objects.Keys) {
        return (T)objects[key];
      }
    }
    return null;
  }

  public T Get<T>(string name) where T : UnityEngine.Object {
    if(m_arrContainer.ContainsKey(typeof(T))) {
      Dictionary<string, UnityEngine.Object> objects = m_arrContainer[typeof(T)];
      if(objects.ContainsKey(name)) {
        return (T)objects[name];
      }
    }
    return null;
  }

  /// <summary>
  /// Gives a GameObject by name, or null if none is stored under it.
  /// </summary>
  public GameObject Get(string name) {
    return Get<GameObject>(name);
  }
}
