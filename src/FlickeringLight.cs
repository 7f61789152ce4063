/*
 * Swings a light's intensity one unit above and below its starting value along a sine.
 */
using UnityEngine;

public class FlickeringLight : MonoBehaviour
{
    float m_fIntensity = 1.0f;
    public Light PointLight;
    public float Flicker;


    void Start()
    {
        m_fIntensity = PointLight.intensity;
    }

    void Update()
    {
        PointLight.intensity = m_fIntensity + Mathf.Sin(Flicker * Time.time);
    }
}
