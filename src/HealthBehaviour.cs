/*
 * Holds a character's health values and, on Awake, adds a HealthBar to the same object to read
 * them.
 */
using UnityEngine;

public class HealthBehaviour : MonoBehaviour
{
    [HideInInspector]
    public  float           Health                      = 0;
    public  float           MaxHealth                   = 0;
	
	public	bool			Visible						= true;

    public void Awake()
    {
        gameObject.AddComponent<HealthBar>().Init(this);
    }
}
