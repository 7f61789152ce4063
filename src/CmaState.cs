using System.Collections.Generic;

/// <summary>
/// One state of a character state machine (CmaStateMachine), read from a cma text asset: its
/// sub states, its events by id and the animation it plays.
/// </summary>
public class CmaState {
  public string Id;
  public string Name;
  public string InnerText;
  public CmaState Parent;
  public Dictionary<string, CmaState> SubStates = new Dictionary<string, CmaState>();
  public Dictionary<string, CmaEvent> Events = new Dictionary<string, CmaEvent>();

  /// <summary>
  /// Sent when a state that does not loop has run for Duration frames.
  /// </summary>
  public CmaEvent OnFinished;

  /// <summary>
  /// Animation set on the character when the state is entered.
  /// </summary>
  public string AnimationName;
  public string AnimationParameter;
  /// <summary>
  /// Length in frames (60 a second).
  /// </summary>
  public float Duration;
  public bool Looping;

  public CmaState() {
  }

  public override string ToString() {
    string s = string.Empty;
    foreach(CmaState state in SubStates.Values) {
      s = s + "\n" + state;
    }
    string s2 = string.Empty;
    foreach(CmaEvent evnt in Events.Values) {
      s2 = s2 + "\n" + evnt;
    }
    return "CMASTATE(" + Id + " : " + AnimationName + " " + Duration + " " + Looping + " : " + SubStates.Count + s + "\nON FINISHED:" + OnFinished + "\n" + Events.Count + s2;
  }

  public string GetQualifiedName() {
    return Parent == null? Id : Parent.GetQualifiedName() + " > " + Id;
  }
}
