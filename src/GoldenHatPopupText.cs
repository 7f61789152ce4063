/*
 * Sets the attached UI Text to a fixed price label on start.
 */
using UnityEngine;
using UnityEngine.UI;

public class GoldenHatPopupText : MonoBehaviour
{
	public Text Text;

	private void Start()
	{
		Text.text = "$2.99";
		if (Text.text.Contains("0.99"))
		{
			Text.text = "$2.99";
		}
	}
}
