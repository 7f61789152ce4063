/*
 * Millisecond timer attached to a GameObject: StartTimer arms it, and Unity's per-frame Update
 * adds up time and calls Elapsed once the interval is reached, stopping unless AutoReset is set.
 */
using UnityEngine;
using System;

public class UnityTimer : MonoBehaviour {
    public bool AutoReset;
    public Action Elapsed;
    bool m_bStarted;
    float m_fTimer;
    float m_fMiliseconds;

    void Start()
    {
        
    }

    public static UnityTimer NewTimer(GameObject parent, float miliseconds)
    {
        var timer = parent.AddComponent<UnityTimer>();
        timer.Init(miliseconds);

        return timer;
    }

    public void Init(float miliseconds)
    {
        m_fMiliseconds = miliseconds;
    }

    public void StartTimer()
    {
        m_bStarted = true;
    }

    public void Stop()
    {
        m_bStarted = false;
        // Stop clears the progress so far, while StartTimer alone resumes from the remainder.
        m_fTimer = 0;
    }

    public void Update()
    {
        if (!m_bStarted)
            return;

        // deltaTime is in seconds, so multiplying by 1000 matches the millisecond interval.
        m_fTimer += Time.deltaTime * 1000;

        if(m_fTimer >= m_fMiliseconds)
        {
            if (Elapsed != null)
                Elapsed();
            else
                Debug.LogError("Elapsed was null");

            // Subtracting keeps the overshoot: 116 ms against a 100 ms interval starts the next
            // cycle at 16 ms.
            m_fTimer -= m_fMiliseconds;
            if (!AutoReset)
                m_bStarted = false;
        }
    }
}
