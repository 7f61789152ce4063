/*
 * Runs one persistent navigation state machine read from the text asset "nav/main". Awake parses
 * nested brace-delimited state blocks into a NavState tree, makes the first parsed state current
 * and queues its on_enter event. Each Update takes at most one queued event name and runs the
 * matching event's actions, which can switch states, change screens, or show and hide overlays.
 * The states, the current state and the queue are static, so every instance shares them. NavState,
 * NavEvent and NavAction hold the parsed tree, with each action parsed from a single text line.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class NavManager : MonoBehaviour {
  #region STATIC
  static NavManager instance;
  private static NavState m_root;
  private static NavState m_currentState;
  private static Dictionary<string, NavState> m_arrStates;
  /// <summary>
  /// Event names wait here until Update takes one per frame, and processing an on_enter event
  /// discards whatever is still waiting.
  /// </summary>
  private static Queue<string> m_arrEventQueue = new Queue<string>();
  /// <summary>
  /// SendEvent drops events while this is false, and processing an on_enter event sets it back to
  /// true.
  /// </summary>
  private static bool m_bReceiveEvents = true;

  public void Awake(){
    DebugManager.Print("NavManager::Awake()");
    if(instance == null) {
      instance = this;
      DontDestroyOnLoad(this);
    } else {
      DestroyImmediate(this);
      return;
    }
    m_arrStates = new Dictionary<string, NavState>();
    LoadNav("main");
    StartStateMachine();
  }

  public NavState GetCurrentState() {
    return m_currentState;
  }

  public NavState GetRootState() {
    // The root is found by walking Parent links once, then cached on the current state so later
    // calls for that state skip the walk.
    if(m_currentState.RootParent == null) {
      NavState state = m_currentState;
      while(state.Parent != null) {
        state = state.Parent;
      }
      m_currentState.RootParent = state;
    }
    return m_currentState.RootParent;
  }

  public void Update() {
    // Only one event runs per frame, so events queued by actions are handled on later frames.
    if(m_arrEventQueue.Count > 0) {
      string evnt = m_arrEventQueue.Dequeue();
      ProcessEvent(evnt);
    }
  }
  #endregion

  public static NavManager GetInstance() {
    return instance;
  }

  public void SendEvent(string navEvent) {
    if(!m_bReceiveEvents) return;
    m_arrEventQueue.Enqueue(navEvent);
  }
  
  private void LoadNav(string path) {
    string text = Resources.Load<TextAsset>("nav/" + path).text;
    string[] lines = text.Split(new[] { '\n' });
    m_arrStates = new Dictionary<string, NavState>();
    // Each LoadState call parses one top-level state block and returns the index after it, and the
    // loop stops once that index passes the last line.
    for(int i = 0; i < lines.Length; i = LoadState(null, lines, i, 0)) {
    }
    // Root and current both start as the state that First yields, and a file with no states makes
    // First throw.
    m_root = m_currentState = m_arrStates.Values.First();
    
    foreach(NavState state in m_arrStates.Values) {
      if(state.Parent == null) {
      }
    }
  }

  /// <summary>
  /// Brace depth is tracked in degree, starting at baseDegree, and a line with both braces counts
  /// only as an opening. Keys join the parent's Id and the name without a separator. For lines
  /// a,{,b,{,},}, the outer call reads a at depth 0, recurses at b with depth 1, and stores key
  /// "ab". The inner call returns 5 after b's closing brace, and the outer call returns 6 after its
  /// own.
  /// </summary>
  private int LoadState(NavState parent, string[] lines, int index, int baseDegree) {
    var stateRead = false;
    var name = string.Empty;
    var prefix = parent != null ? parent.Id : string.Empty;
    int degree = baseDegree;
    int i = index;
    for(i = index; i < lines.Length;) {
      string line = lines[i].Trim();
      if(string.IsNullOrEmpty(line)) {
        i++;
        continue;
      }
      bool opens = line.Contains("{");
      bool closes = line.Contains("}");
      degree += opens ? 1 : (closes ? -1 : 0);
      // The first plain line names the state, and a repeated key makes Dictionary.Add throw.
      if(!stateRead && !opens && !closes) {
        name = line;
        m_arrStates.Add(prefix + name, new NavState());
        m_arrStates[prefix + name].Id = name;
        m_arrStates[prefix + name].Parent = parent;
        if(parent != null) {
          parent.SubStates.Add(name, m_arrStates[prefix + name]);
        }
        stateRead = true;
        i++;
        continue;
      }
      if(stateRead && !opens && !closes) {
        NavState state = m_arrStates[prefix + name];
        state.InnerText = state.InnerText + line + "\n";
        // Inside a block, a plain line containing "Event" starts an event, and any other plain
        // line starts a nested substate.
        if(line.Contains("Event")) {
          i = LoadEvent(m_arrStates[prefix + name], lines, i, degree);
        } else {
          // The nested call returns the index after the substate's block, and i-- cancels the i++
          // below so scanning resumes exactly there.
          i = LoadState(m_arrStates[prefix + name], lines, i, degree);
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

  /// <summary>
  /// The event id is the second token of the header line, so Event("on_enter") yields "on_enter".
  /// Brace-free lines become actions until the depth returns to baseDegree, and the index of that
  /// closing line is returned so the caller's i++ steps past it. With no brace after the header,
  /// only the next non-blank line becomes an action.
  /// </summary>
  private int LoadEvent(NavState state, string[] lines, int index, int baseDegree) {
    string firstLine = lines[index++].Trim();
    string eventId = firstLine.Split(new[] { '\"', '(', ')', ';' }, StringSplitOptions.RemoveEmptyEntries)[1];
    NavEvent navEvent = new NavEvent(eventId, null);
    // This match is case-sensitive, while ProcessEvent compares names without regard to case.
    if(eventId == "on_enter")
      state.OnEnter = navEvent;
    state.Events.Add(navEvent);
    int degree = baseDegree;
    int i = index;
    for(i = index; i < lines.Length; i++) {
      string line = lines[i];
      if(string.IsNullOrWhiteSpace(line))
        continue;
      bool opens = line.Contains("{");
      bool closes = line.Contains("}");
      degree += opens ? 1 : (closes ? -1 : 0);
      if(!opens && !closes) {
        NavAction action = new NavAction(line);
        navEvent.Actions.Add(action);
      }
      if(degree == baseDegree) {
        break;
      }
    }
    return i;
  }

  private void StartStateMachine() {
    // With no on_enter on the first state, the queue stays empty until something calls SendEvent.
    if(m_currentState.OnEnter != null) {
      SendEvent(m_currentState.OnEnter.Id);
    }
  }

  private void ProcessEvent(string navEvent) {
    NavEvent currentEvent = null;
    // The search covers only the current state's own Events, ignoring case, and the first match in
    // list order wins; parent events are not searched.
    foreach(NavEvent evnt in m_currentState.Events) {
      if(evnt.Id.Equals(navEvent, StringComparison.OrdinalIgnoreCase)) {
        currentEvent = evnt;
        break;
      }
    }
    DebugManager.Print("Nav::ProcessEvent ",currentEvent, " in state " + m_currentState.GetQualifiedName());
    if(currentEvent == null) {
      DebugManager.Assert("Event " + navEvent + " not contained in current navigation state " + m_currentState.Id);
    } else {
      // On entering a state, older queued events are dropped and SendEvent is reopened, and the
      // actions below can still queue new events.
      if(currentEvent.Id.Equals("on_enter", StringComparison.OrdinalIgnoreCase)) {
        m_arrEventQueue.Clear();
        m_bReceiveEvents = true;
      }
      foreach(NavAction action in currentEvent.Actions) {
        Execute(action);
      }
    }
  }

  private void Execute(NavAction action) {
    DebugManager.Print("Nav::Execute ",action);
    switch(action.Type) {
      case NavAction.ActionType.Switch:
        // Switch moves to a sibling by looking the name up in the parent's SubStates, which throws
        // if the name is absent, so top-level states cannot use it.
        if(m_currentState.Parent == null) {
          DebugManager.Assert("Switch Action " + action + " used but current navigation state is not a substate " + m_currentState.Id);
        } else {
          m_currentState = m_currentState.Parent.SubStates[action.Parameters[0]];
          if(m_currentState.OnEnter != null) {
            SendEvent(m_currentState.OnEnter.Id);
          }
        }
        break;
      case NavAction.ActionType.SwitchExternal:
        // The first parameter is an m_arrStates key, meaning the parent Id plus the name for
        // substates. An optional second parameter names one of that state's substates, so
        // SwitchExternal("menu","options") enters options inside menu.
        if(!m_arrStates.ContainsKey(action.Parameters[0]) || (action.Parameters.Count > 1 && !m_arrStates[action.Parameters[0]].SubStates.ContainsKey(action.Parameters[1]))) {
          DebugManager.Assert("SwitchExternal Action " + action + " with invalid parameters");
        } else {
          if(action.Parameters.Count == 1)
            m_currentState = m_arrStates[action.Parameters[0]];
          else if(action.Parameters.Count > 1)
            m_currentState = m_arrStates[action.Parameters[0]].SubStates[action.Parameters[1]];
          // The entered state's on_enter is queued rather than run, so it takes effect on a later
          // Update.
          if(m_currentState.OnEnter != null) {
            SendEvent(m_currentState.OnEnter.Id);
          }
        }
        break;
        
      case NavAction.ActionType.ChangeScreen:
        if(action.Parameters.Count < 1) {
          DebugManager.Assert("ChangeScreen Action " + action + " with no parameters");
        } else {
          ScreenManager.GetInstance().Go(action.Parameters[0]);
        }
        break;
      case NavAction.ActionType.ShowOverlay:
        if(action.Parameters.Count < 1) {
          DebugManager.Assert("ShowOverlay Action " + action + " with no parameters");
        } else {
          OverlayManager.GetInstance().SetVisible(true, action.Parameters[0]);
        }
        break;
      case NavAction.ActionType.HideOverlays:
        OverlayManager.GetInstance().SetVisible(false);
        break;
      case NavAction.ActionType.Custom:
        if(action.Parameters.Count < 1) {
          DebugManager.Assert("Custom Action " + action + " with no parameters");
        } else {
          string eventName = action.Parameters[0];
        }
        break;
      case NavAction.ActionType.Debug:
        break;
      case NavAction.ActionType.Print:
        break;
    }
  }
}

public class NavState {
  public string Id;
  public string InnerText;
  public NavState Parent;
  /// <summary>
  /// Null until GetRootState fills it for this state.
  /// </summary>
  public NavState RootParent;
  public Dictionary<string, NavState> SubStates = new Dictionary<string, NavState>();
  public List<NavEvent> Events = new List<NavEvent>();
  public NavEvent OnEnter;

  public NavState() {
  }

  public NavState(string _id, List<NavEvent> _events) {
    Id = _id;
    Events = _events;
  }

  public override string ToString() {
    string s = string.Empty;
    foreach(NavState state in SubStates.Values) {
      s = s + "\n" + state;
    }
    string s2 = string.Empty;
    foreach(NavEvent evnt in Events) {
      s2 = s2 + "\n" + evnt;
    }
    return "NAVSTATE(" + Id + " : " + SubStates.Count + s + "\nON ENTER:" + OnEnter + "\n" + Events.Count + s2;
  }

  public string GetQualifiedName() {
    // A substate b under a top-level state a gives "a > b".
    return Parent == null? Id : Parent.GetQualifiedName() + " > " + Id;
  }
}

public class NavEvent {
  public string Id;
  public string InnerText;
  public List<NavAction> Actions = new List<NavAction>();

  public NavEvent(string _id, List<NavAction> _actions) {
    Id = _id;
    // Passing null keeps the empty list created by the field initializer.
    Actions = (_actions ?? Actions);
  }

  public override string ToString() {
    string s = string.Empty;
    foreach(NavAction action in Actions) {
      s = s + "\n" + action;
    }
    return "NAVEVENT(" + Id + " : " + Actions.Count + s + ")";
  }
}

public class NavAction {
  public enum ActionType { Switch, SwitchExternal, ChangeScreen, ShowOverlay, HideOverlays, Custom, Debug, Print }

  public string Id;
  public string InnerText;

  public ActionType Type;
  public List<string> Parameters = new List<string>();

  /// <summary>
  /// The line is split on parentheses, commas, semicolons, spaces and quotes, so
  /// ChangeScreen("shop"); gives Type ChangeScreen and Parameters [shop]. A first word that
  /// Enum.Parse rejects becomes Custom, with that word kept in Id and excluded from Parameters.
  /// </summary>
  public NavAction(string line) {
    string[] words = line.Split(new[] { '(', ')', ',', ';', ' ', '\"' }, StringSplitOptions.RemoveEmptyEntries);
    // Such a line leaves Type at its default, Switch, with no parameters.
    if(words.Length == 0) {
      return;
    }
    try {
      Type = (ActionType)Enum.Parse(typeof(ActionType), words[0]);
    } catch {
      Id = words[0];
      Type = ActionType.Custom;
    }
    Parameters = words.ToList();
    Parameters.RemoveAt(0);
  }

  public override string ToString() {
    string s = string.Empty;
    foreach(string param in Parameters) {
      s = s + param + ",";
    }
    return "NAVACTION(" + Type + " : " + Parameters.Count + " " + s + ")";
  }
}
