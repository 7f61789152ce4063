using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class CmaStateMachine {
  #region PRIVATE VARS
  private float m_fTimer;
  private BaseCharacter m_character;
  private Dictionary<string, CmaState> m_arrStates;
  private CmaState m_root;
  private CmaState m_currentState;
  private string m_strName = string.Empty;
  private List<string> m_arrEventQueue = new List<string>();
  #endregion

  #region STATIC
  #endregion

  public CmaStateMachine(TextAsset asset) {
    DebugManager.Print("CmaStateMachine::CmaStateMachine " + asset.name);
    m_strName = asset.name;
    LoadFromFile(asset);
    m_currentState = m_arrStates[m_arrStates.Keys.First()];
    if(m_currentState.Events == null || m_currentState.Events.Count == 0) {
      m_currentState = m_currentState.SubStates[m_currentState.SubStates.Keys.First()];
    }
    
    #if DEBUGMODE
    string s = string.Empty;
    foreach(CmaState state in m_arrStates.Values) {
      s = s + string.Empty + state.GetQualifiedName() + "\r\n";
      foreach(CmaEvent evnt in state.Events.Values) {
        s += "\t" + evnt + "\r\n";
      }
    }
    #endif
  }

  public CmaStateMachine(CmaStateMachine template, BaseCharacter character) {
    DebugManager.Print("CmaStateMachine::CmaStateMachine (clone)");
    m_character = character;
    m_root = template.m_root;
    m_currentState = template.m_currentState;
    m_arrStates = template.m_arrStates;
    m_strName = template.m_strName;
  }

  public void Update() {
    if(!m_currentState.Looping) {
      m_fTimer += Time.smoothDeltaTime * 60.0f;
      if(m_fTimer > m_currentState.Duration && m_currentState.OnFinished != null) {
        m_fTimer = 0.0f;
        SendEvent(m_currentState.OnFinished.Id);
      }
    }
    
    while(m_arrEventQueue.Count > 0) {
      string evnt = m_arrEventQueue[0];
      ProcessEvent(evnt);
      m_arrEventQueue.RemoveAll(s => s == evnt);
    }
  }

  public void SendEvent(string cmaEvent) {
    m_arrEventQueue.Insert(m_arrEventQueue.Count, cmaEvent);
  }

  private void ProcessEvent(string cmaEvent) {
    CmaEvent evnt = null;
    // first search on current state
    if(m_currentState.Events.ContainsKey(cmaEvent)) {
      evnt = m_currentState.Events[cmaEvent];
    } else if(m_currentState.Parent != null && m_currentState.Parent.Events.ContainsKey(cmaEvent)) {
      evnt = m_currentState.Parent.Events[cmaEvent];
    } else if(m_currentState.Events.ContainsKey("*")) {
      evnt = m_currentState.Events["*"];
    } else if(m_currentState.Parent != null && m_currentState.Parent.Events.ContainsKey("*")) {
      evnt = m_currentState.Parent.Events["*"];
    } 
    if(evnt == null) {
      DebugManager.Assert("Event " + cmaEvent + " not contained in current navigation state " + m_currentState.Id);
    } else {
      if(evnt.Id.Equals("on_start", StringComparison.OrdinalIgnoreCase)) {
        m_arrEventQueue.Clear();
      }
      foreach(CmaAction action in evnt.Actions) {
        Execute(action);
      }
    }
  }

  private void Execute(CmaAction action) {
    DebugManager.Print("CmaStateMachine::Execute ",action);
    
    switch(action.Type) {
      case CmaAction.ActionType.Switch:
        m_fTimer = 0.0f;
        if(m_currentState.Parent == null) {
          m_currentState = m_currentState.SubStates[action.Parameters[0]];
        } else {
          m_currentState = m_currentState.Parent.SubStates[action.Parameters[0]];
        }
        DebugManager.Print("SetAnimation",m_strName,m_currentState.AnimationName," ",m_currentState.AnimationParameter);
        m_character.SetAnimation(m_currentState.AnimationName);
        break;
      case CmaAction.ActionType.SwitchExternal:
        if(!m_arrStates.ContainsKey(action.Parameters[0]) || (action.Parameters.Count > 1 && !m_arrStates[action.Parameters[0]].SubStates.ContainsKey(action.Parameters[1]))) {
          DebugManager.Assert("SwitchExternal Action " + action + " with invalid parameters");
        } else {
          m_fTimer = 0.0f;
          if(action.Parameters.Count == 1)
            m_currentState = m_arrStates[action.Parameters[0]];
          else if(action.Parameters.Count > 1)
            m_currentState = m_arrStates[action.Parameters[0]].SubStates[action.Parameters[1]];
          DebugManager.Print("SetAnimation",m_strName,m_currentState.AnimationName," ",m_currentState.AnimationParameter);    
          m_character.SetAnimation(m_currentState.AnimationName);
        }
        break;
        
      case CmaAction.ActionType.Custom:
        if(action.Parameters.Count < 1) {
          DebugManager.Assert("Custom Action " + action + " with no parameters");
        } else {
          string eventName = action.Parameters[0];
        }
        break;
        
      case CmaAction.ActionType.Debug:
        break;
      case CmaAction.ActionType.Print:
        break;
    }
  }

  private void LoadFromFile(TextAsset asset) {
    DebugManager.Print("CmaStateMachine::LoadFromFile " + asset.name);
    string[] lines = asset.text.Split(new[] { '\n' });
    m_arrStates = new Dictionary<string, CmaState>();
    for(int i = 0; i < lines.Length; i = LoadState(null, lines, i, 0)) {
    }
    m_root = m_currentState = m_arrStates.Values.First();
    
    foreach(CmaState state in m_arrStates.Values) {
      if(state.Parent == null) {
        Debug.Log(state);
      }
    }
  }

  private int LoadState(CmaState parent, string[] lines, int index, int baseDegree) {
    var stateRead = false;
    var id = string.Empty;
    var prefix = parent != null ? parent.Id : string.Empty;
    int degree = baseDegree;
    int i = index;
    for(i = index; i < lines.Length;) {
      string line = lines[i].Trim();
      if(string.IsNullOrEmpty(line) || line.Contains("//")) {
        i++;
        continue;
      }
      bool opens = line.Contains("{");
      bool closes = line.Contains("}");
      degree += opens ? 1 : (closes ? -1 : 0);
      if(!stateRead && !opens && !closes) {
        string[] statearray = line.Trim().Split(new[] { '\"', '(', ')', ';', ',' }, StringSplitOptions.RemoveEmptyEntries);
        id = statearray[0];
        m_arrStates.Add(prefix + id, new CmaState());
        m_arrStates[prefix + id].Id = id;
        m_arrStates[prefix + id].Parent = parent;
        m_arrStates[prefix + id].Name = id;
        // animation
        if(statearray.Length > 1) {
          m_arrStates[prefix + id].AnimationName = statearray[1];
          m_arrStates[prefix + id].Duration = float.Parse(statearray[3]);
          m_arrStates[prefix + id].Looping = bool.Parse(statearray[4]);
          m_arrStates[prefix + id].Name = id;
        }
        if(parent != null) {
          parent.SubStates.Add(id, m_arrStates[prefix + id]);
        }
        stateRead = true;
        i++;
        continue;
      }
      if(stateRead && !opens && !closes) {
        CmaState state = m_arrStates[prefix + id];
        state.InnerText = state.InnerText + line + "\n";
        if(line.Contains("Event")) {
          i = LoadEvent(m_arrStates[prefix + id], lines, i, degree);
        } else {
          i = LoadState(m_arrStates[prefix + id], lines, i, degree);
          i--;
        }
      } else if(stateRead && closes && degree == baseDegree) {
        stateRead = false;
        i++;
        break;
      }
      i++;
    }
    return i;
  }

  private int LoadEvent(CmaState state, string[] lines, int index, int baseDegree) {
    string firstLine = lines[index++].Trim();
    string eventId = firstLine.Split(new[] { '\"', '(', ')', ';' }, StringSplitOptions.RemoveEmptyEntries)[1];
    CmaEvent evnt = new CmaEvent(eventId, null);
    if(eventId == "on_finished")
      state.OnFinished = evnt;
    state.Events.Add(evnt.Id, evnt);
    int degree = baseDegree;
    int i = index;
    if(firstLine.EndsWith(";")) {
      return i - 1;
    }
    for(i = index; i < lines.Length; i++) {
      string line = lines[i];
      if(string.IsNullOrEmpty(line) || line.Contains("//"))
        continue;
      bool opens = line.Contains("{");
      bool closes = line.Contains("}");
      degree += opens ? 1 : (closes ? -1 : 0);
      if(!opens && !closes) {
        CmaAction action = new CmaAction(line);
        evnt.Actions.Add(action);
      }
      if(degree == baseDegree) {
        break;
      }
    }
    return i;
  }
  
  public CmaState GetCurrentState() {
    return m_currentState;
  }
}
