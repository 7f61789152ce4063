using UnityEngine;

public class LightWiggle : MonoBehaviour
{
    public Light Light;

    float m_fLight;
	void Start ()
    {
        m_fLight = Light.intensity;
    }
	
	// Update is called once per frame
	void Update ()
    {
        Light.intensity = m_fLight + 2.0f * Mathf.PingPong(Time.time * 3, 0.5f);
	}
}
