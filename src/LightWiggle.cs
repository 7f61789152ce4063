using UnityEngine;

public class LightWiggle : MonoBehaviour
{
    public Light Light;

    float m_fIntensity;
	void Start ()
    {
        m_fIntensity = Light.intensity;
    }
	
	// Update is called once per frame
	void Update ()
    {
        Light.intensity = m_fIntensity + 2.0f * Mathf.PingPong(Time.time * 3, 0.5f);
	}
}
