/*
 * Holds the arrows that ManualController slides sideways to show power.
 */
using UnityEngine;

public class PowerBar : MonoBehaviour
{
	public GameObject Arrows;
}
