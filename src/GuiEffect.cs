/*
 * Plays a frame-by-frame texture animation through the immediate-mode GUI. Init loads numbered
 * textures until one is missing. Update advances a frame counter at 60 frames per second times
 * AnimationSpeed, then either wraps it for looping effects or plays one-shot effects once and
 * waits a random pause. Draw, called during a GUI pass, draws the current frame at Position
 * shifted down by the vertical offset. Nothing runs until Init has been called.
 */
using UnityEngine;
using System.Collections.Generic;

public class GuiEffect : MonoBehaviour
{
    public string SpriteName = string.Empty;
    public Vector2 Position;
    public Vector2 Size;
    public float AnimationSpeed = 1;
    public bool Looping = false;
    public float WaitTime = 30;

    private List<Texture2D> m_arrSprites = new List<Texture2D>();

    private float m_fTimer = 0;
    private float m_fNextPlayTime = 0;
    private int m_nCurrentIndex = 0;

    private bool m_bInitialized = false;
    private bool m_bPlaying = false;
    private float m_fVerticalOffset = 0;


    void Update()
    {
        if (!m_bInitialized) return;

        // The timer counts frames, not seconds: at AnimationSpeed 1, one frame passes per 1/60
        // second of smoothed time.
        m_fTimer += Time.smoothDeltaTime * 60 * AnimationSpeed;
        m_nCurrentIndex = (int)m_fTimer;

        if (Looping)
        {
            m_bPlaying = true;
            m_nCurrentIndex %= m_arrSprites.Count;
        }
        else
        {
            // While the timer is at or below m_fNextPlayTime the effect stays hidden; once it
            // passes, playback starts or continues.
            if (m_fNextPlayTime < m_fTimer)
            {
                // The index has run past the last frame, so playback stops and the timer restarts
                // to count toward the next play.
                if (m_bPlaying && m_nCurrentIndex >= m_arrSprites.Count)
                {
                    m_bPlaying = false;
                    m_fTimer = 0;
                    // Compute next time between WaitTime seconds and 1.5 * WaitTime seconds
                    m_fNextPlayTime = WaitTime + Random.Range(0.0f, WaitTime * 0.5f);
                }
                else if (!m_bPlaying)
                {
                    // Resetting m_fNextPlayTime to 0 lets the timer pass it on every frame while
                    // this run plays.
                    m_bPlaying = true;
                    m_fTimer = 0;
                    m_fNextPlayTime = 0;
                    m_nCurrentIndex = (int)m_fTimer;
                }
            }
            else
            {
                m_bPlaying = false;
            }
        }
    }

    public void Draw()
    {
        if (!m_bInitialized) return;

        if (m_bPlaying)
        {
            Texture2D texture = m_arrSprites[m_nCurrentIndex];
            GUI.DrawTexture(new Rect(new Vector2(Position.x, Position.y + m_fVerticalOffset), Size), texture);
        }
    }

    public void Init()
    {
        int index = 0;
        Texture2D texture = null;
        do
        {
            // Textures are named SpriteName0, SpriteName1 and so on, and the loop stops at the
            // first index that fails to load.
            texture = Resources.Load<Texture2D>("gui_effects/" + SpriteName + index++);
            m_arrSprites.Add(texture);
        }
        while (null != texture);

        // Drops the null added by the final failed load.
        m_arrSprites.Remove(texture);

        if (Looping)
        {
            // The integer overload excludes its upper bound, so with 5 frames the looping start
            // frame is 0 to 3.
            m_fTimer = Random.Range(0, m_arrSprites.Count - 1);
        }
        
        m_bInitialized = true;
    }

    public void UpdateVerticalPosition(float pos)
    {
        m_fVerticalOffset = pos;
    }
}
