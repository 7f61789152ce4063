/*
 * Base for characters that register with CharacterManager on Awake and unregister on OnDestroy.
 * Update and SetAnimation are empty hooks for subclasses.
 */
using UnityEngine;

public class BaseCharacter : MonoBehaviour
{
  public virtual void Awake()
  {
    CharacterManager.GetInstance().Register( this );
  }

  public virtual void OnDestroy()
  {
    CharacterManager.GetInstance().Unregister( this );
  }

  public virtual void Update()
  {
  }

  public virtual void SetAnimation(string newAnimation)
  {
  }
}
