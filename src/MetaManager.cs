/*
 * Keeps one persistent MetaManager that adds a child GameObject for each type name in
 * ManagersToCreate. It then records every live MonoBehaviour implementing ISingletonManager under
 * its concrete runtime type. ManagerMessage objects go either to one manager chosen by type (Send)
 * or to all recorded managers (Broadcast). The registry is built once in Awake, and CreateManager
 * does not add what it creates to it.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class MetaManager : MonoBehaviour {

	public enum MessageType { GameStarted, LoadingStarted, LoadingComplete, GameStopped, Custom}
	static MetaManager instance;

    Dictionary<Type, ISingletonManager> m_arrManagers;


	public string[] ManagersToCreate = new string[] {"SkinManager", "AnimationManager"};

	public static MetaManager GetInstance() {
	    return instance;
    }

  public void Awake() {
    DebugManager.Print("MetaManager::Awake()");
    // A duplicate returns early, so only the first instance creates managers and builds the
    // registry.
    if(instance == null) {
      instance = this;
      DontDestroyOnLoad(this);
    } else {
      DestroyImmediate(this);
      return;
    }
    m_arrManagers = new Dictionary<Type, ISingletonManager>();
    CreateManagers();
    UpdateManagerList();
  }

  void CreateManagers() {
    foreach(string managerName in ManagersToCreate) {
      CreateManager(managerName);
    }
  }

  public void CreateManager(string managerName) {
    GameObject go = new GameObject(managerName);
    go.transform.parent = transform;
    // Type.GetType gets only a bare name here, so it searches just the executing assembly and the
    // core library.
    go.AddComponent(Type.GetType(managerName));
  }

  void UpdateManagerList() {
    DebugManager.Print("MetaManager::UpdateManagerList()");
    // FindObjectsOfType returns only active objects, and a later object of the same concrete type
    // overwrites the earlier entry, leaving one manager per type.
    UnityEngine.Object[] behaviours = FindObjectsOfType(typeof(MonoBehaviour));
    foreach(UnityEngine.Object behaviour in behaviours) {
      var manager = behaviour as ISingletonManager;
      if(manager != null) {
        Type managerType = behaviour.GetType();
        if(m_arrManagers.ContainsKey(managerType)) {
          m_arrManagers[managerType] = manager;
        } else {
          m_arrManagers.Add(managerType, manager);
        }
      }
    }
  }
	
	// Managers can send direnct messages using this function
	public bool Send<T>(ManagerMessage message) {
    DebugManager.Print("MetaManager::Send()", typeof(T), message);
    // Only the exact runtime type used as the key matches, so passing a base class or the
    // interface as T returns false.
    if(m_arrManagers.ContainsKey(typeof(T))) {
      m_arrManagers[typeof(T)].OnReceive(message);
      return true;
    }
    return false;
  }

  public void Broadcast(ManagerMessage message) {
    DebugManager.Print("MetaManager::Broadcast()", message);
    // Delivery order follows the dictionary's enumeration order.
    foreach(ISingletonManager manager in m_arrManagers.Values) {
      manager.OnReceive(message);
    }
  }

	/// <summary>
	/// Each of these overloads wraps its arguments in a ManagerMessage, and the string forms
	/// produce Custom messages.
	/// </summary>
	public void Broadcast(MessageType type, object data){
		Broadcast(new ManagerMessage(type, data));
	}

	public void Broadcast(MessageType type){
		Broadcast(new ManagerMessage(type, null));
	}
	
	public void Broadcast(String message, object data){
		Broadcast(new ManagerMessage(message, data));
	}
	
	public void Broadcast(String message){
		Broadcast(new ManagerMessage(message, null));
	}

  #region ManagerMessage class

  public class ManagerMessage {
    public MessageType MessageType;
    public String CustomMessageType;

    public object Data;

    public ManagerMessage(MessageType _MessageType, object _Data) {
      MessageType = _MessageType;
      Data = _Data;
    }

    /// <summary>
    /// The string form always sets MessageType to Custom, while the enum form leaves
    /// CustomMessageType null.
    /// </summary>
    public ManagerMessage(String _MessageType, object _Data) {
      MessageType = MessageType.Custom;
      CustomMessageType = _MessageType;
      Data = _Data;
    }

    public override string ToString() {
      return "MANAGERMSG(" + MessageType + ", " + CustomMessageType + ", " + Data + ")";
    }
  }

  #endregion
}
