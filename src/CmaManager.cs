/*
 * Keeps one persistent CmaManager that loads every TextAsset in the Resources folder "cma" as a
 * template state machine keyed by asset name. It builds a per-character state machine from a
 * template on request and ticks each one once per frame. The templates are created in Start, so
 * GetStateMachine works only after Start has run.
 */
using System.Collections.Generic;
using UnityEngine;


public class CmaManager : MonoBehaviour {
  #region Static
  static CmaManager instance;
  #endregion

  private Dictionary<string, CmaStateMachine> m_arrTemplates;
  public List<CmaStateMachine> m_arrStateMachines;

  public CmaManager() {
  }

  public void Awake() {
    DebugManager.Print("CmaManager::Awake()");
    // The first instance becomes the shared one and survives scene loads, while a later duplicate
    // removes only its own component.
    if(instance == null) {
      instance = this;
      DontDestroyOnLoad(this);
    } else {
      DestroyImmediate(this);
    }
  }

  public static CmaManager GetInstance() {
    return instance;
  }

  public void Start() {
    DebugManager.Print("CmaManager::Start");
    m_arrStateMachines = new List<CmaStateMachine>();
    
    // TEMPLATES
    m_arrTemplates = new Dictionary<string, CmaStateMachine>();
    TextAsset[] assets = Resources.LoadAll<TextAsset>("cma");
    foreach(TextAsset asset in assets) {
      // Two assets with the same name make Add throw, because template keys must be unique.
      m_arrTemplates.Add(asset.name, new CmaStateMachine(asset));
    }
 	}

  public CmaStateMachine GetStateMachine(string path, BaseCharacter character) {
    DebugManager.Print("CmaManager::GetStateMachine() " + path);
    // The path must be a template asset name, or the dictionary indexer throws
    // KeyNotFoundException.
    CmaStateMachine cma = new CmaStateMachine(m_arrTemplates[path], character);
    m_arrStateMachines.Add(cma);
    return cma;
  }

  public void Update() {
    foreach(CmaStateMachine cma in m_arrStateMachines) {
      if(cma != null) {
        cma.Update();
      }
    }
    m_arrStateMachines.RemoveAll(a => a == null);
  }
  
  public string GetCurrentDebug() {
    if(m_arrStateMachines.Count > 0) {
      CmaStateMachine cma = m_arrStateMachines[0];
      if(cma.GetCurrentState() != null) {
        return cma.GetCurrentState().GetQualifiedName();
      }
    }
    return "nothing";
  }
}
