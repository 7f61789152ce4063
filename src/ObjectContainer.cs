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
    foreach(UnityEngine.Object go in Container) {
      if(null != go) {
        Type t = go.GetType();
        if(!m_arrContainer.ContainsKey(t)) {
          m_arrContainer.Add(t, new Dictionary<string, UnityEngine.Object>());
        }
        m_arrContainer[t].Add(go.name, go);
      }
    }
  }

  public T Get<T>() where T : UnityEngine.Object {
    if(m_arrContainer.ContainsKey(typeof(T))) {
      Dictionary<string, UnityEngine.Object> gos = m_arrContainer[typeof(T)];
      foreach(string key in gos.Keys) {
        return (T)gos[key];
      }
    }
    return null;
  }

  public T Get<T>(string name) where T : UnityEngine.Object {
    if(m_arrContainer.ContainsKey(typeof(T))) {
      Dictionary<string, UnityEngine.Object> gos = m_arrContainer[typeof(T)];
      if(gos.ContainsKey(name)) {
        return (T)gos[name];
      }
    }
    return null;
  }

  public GameObject Get(string name) {
    return Get<GameObject>(name);
  }
}
