using System.Collections;
using UnityEngine;

/// <summary>
/// A coin shown when the daily quest reward is collected: after a delay it rises while fading
/// out, then hides itself, back at its starting place for the next time.
/// </summary>
public class DissapearingCoin : MonoBehaviour
{
    /// <summary>
    /// Seconds the rise and fade take.
    /// </summary>
    public float Duration = 0.75f;

    /// <summary>
    /// World units the coin rises while fading.
    /// </summary>
    public float Rise = 1.5f;

    private SpriteRenderer m_renderer;
    private Vector3 m_vecStartPosition;
    private Color m_colStart;
    private Coroutine m_coAnimation;

    /// <summary>
    /// Plays the coin animation after a delay, then hides the coin.
    /// </summary>
    /// <param name="delay">seconds to wait before the animation starts.</param>
    public void Animate(float delay)
    {
        DebugManager.Print("DissapearingCoin::Animate()", delay);

        // The starting place and colour are taken on the first call, as the coin may sit
        // inactive until then.
        if (null == m_renderer)
        {
            m_renderer = GetComponent<SpriteRenderer>();
            m_vecStartPosition = transform.localPosition;
            m_colStart = m_renderer.color;
        }

        // A new call restarts the animation instead of running a second one beside it.
        if (null != m_coAnimation)
        {
            StopCoroutine(m_coAnimation);
        }

        m_coAnimation = StartCoroutine(AnimateCoroutine(delay));
    }

    private IEnumerator AnimateCoroutine(float delay)
    {
        transform.localPosition = m_vecStartPosition;
        m_renderer.color = m_colStart;

        if (delay > 0f)
        {
            yield return new WaitForSeconds(delay);
        }

        float fElapsed = 0f;
        while (fElapsed < Duration)
        {
            fElapsed += Time.deltaTime;
            float t = Mathf.Clamp01(fElapsed / Duration);

            transform.localPosition = m_vecStartPosition + Vector3.up * (Rise * t);
            m_renderer.color = new Color(m_colStart.r, m_colStart.g, m_colStart.b, m_colStart.a * (1f - t));

            yield return null;
        }

        transform.localPosition = m_vecStartPosition;
        m_renderer.color = m_colStart;
        m_coAnimation = null;
        gameObject.SetActive(false);
    }
}
