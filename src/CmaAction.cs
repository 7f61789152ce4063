using System;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// One action line of a CmaEvent, e.g. <c>Switch("walk");</c>. The first word is the type (an
/// unknown word makes a Custom action) and the rest are its parameters.
/// </summary>
public class CmaAction {
  public enum ActionType { Switch, SwitchExternal, Custom, Debug, Print }

  public ActionType Type;
  public List<string> Parameters = new List<string>();

  public CmaAction(string line) {
    string[] array = line.Split(new[] { '(', ')', ',', ';', ' ', '\"' }, StringSplitOptions.RemoveEmptyEntries);
    if(array.Length == 0) {
      return;
    }
    try {
      Type = (ActionType)Enum.Parse(typeof(ActionType), array[0]);
    } catch {
      Type = ActionType.Custom;
    }
    Parameters = array.ToList();
    Parameters.RemoveAt(0);
  }

  public override string ToString() {
    string s = string.Empty;
    foreach(string param in Parameters) {
      s = s + param + ",";
    }
    return "CMAACTION(" + Type + " : " + Parameters.Count + " " + s + ")";
  }
}
