/*
 * Keeps this component's GameObject alive across scene loads.
 */
using UnityEngine;

public class PersistentFolder : MonoBehaviour {
  public PersistentFolder() {
  }

  public void Awake(){
    DontDestroyOnLoad(this);
  }
}
