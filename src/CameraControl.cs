/*
 * Each frame, eases this object toward an optional Target. It can also run a one-second random
 * shake around Target that moves Camera.main rather than this object. Shake starts the coroutine
 * only when none is running. While m_bShaking is set, Update skips its easing so the two motions
 * don't fight, and the coroutine puts the camera back on Target when it ends.
 */
using UnityEngine;
using System.Collections;

public class CameraControl : MonoBehaviour
{
  public Vector3? Target;

  private bool m_bShaking;
  private float m_fDuration = 1f;
  private float m_fMagnitude = 0.1f;

  public void Awake()
  {
    DebugManager.Print("CameraControl::Awake()");
  }

  public void Update()
  {
    if (Target != null)
    {
      if (m_bShaking)
      {
      }
      else
      {
        // Each frame covers 20% of the remaining distance, so 10 units away moves 2, then 1.6, and
        // never overshoots.
        transform.position = Vector3.MoveTowards(transform.position, Target.Value, Vector3.Distance(transform.position, Target.Value) * 0.2f);
      }
    }
  }

  public void Shake()
  {
    if (!m_bShaking)
    {
      StartCoroutine(StartShake());
    }
  }

  private IEnumerator StartShake()
  {
    m_bShaking = true;

    float elapsed = 0.0f;

    while (elapsed < m_fDuration)
    {
      elapsed += Time.deltaTime;

      float percentComplete = elapsed / m_fDuration;
      // The damper stays 1 for the first 75% of the shake, then falls linearly to 0. At 87.5%,
      // 4·0.875−3 = 0.5 gives a damper of 0.5.
      float damper = 1.0f - Mathf.Clamp(4.0f * percentComplete - 3.0f, 0.0f, 1.0f);

      // map value to [-1, 1]
      float x = Random.value * 2.0f - 1.0f;
      float y = Random.value * 2.0f - 1.0f;
      x *= m_fMagnitude * damper;
      y *= m_fMagnitude * damper;

      // With no Target the camera is not moved, but elapsed still runs, so the shake ends on time.
      if (Target.HasValue)
      {
        Camera.main.transform.position = Target.Value + new Vector3(x, y, 0);
      }

      yield return null;
    }

    if (Target.HasValue)
    {
      Camera.main.transform.position = Target.Value;
    }

    m_bShaking = false;
  }
}
