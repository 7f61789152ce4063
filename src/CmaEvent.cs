using System.Collections.Generic;

/// <summary>
/// An event of a CmaState and the actions it runs.
/// </summary>
public class CmaEvent {
  public string Id;
  public List<CmaAction> Actions = new List<CmaAction>();

  public CmaEvent(string _id, List<CmaAction> _actions) {
    Id = _id;
    Actions = (_actions ?? Actions);
  }

  public override string ToString() {
    string s = string.Empty;
    foreach(CmaAction action in Actions) {
      s = s + "\n" + action;
    }
    return "CMAEVENT(" + Id + " : " + Actions.Count + s + ")";
  }
}
