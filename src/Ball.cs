/*
 * Runs one ball through three states, Falling, Ready and Shot. A ball becomes Ready when it
 * touches a platform. Either Fire overload then moves it to a fixed launch height and launches it.
 * Update tracks whether the ball passed the top of its arc and whether it climbed again
 * afterwards, which the hole collision reads to count a perfect shot. A hole scores for the parent
 * PlayerController and moves to a new level, while water or leaving a fixed box removes the ball,
 * each through DestroyWithEffect. Update reads m_parent without a check, so SetParent has to run
 * before the first frame.
 */
using UnityEngine;

public class Ball : MonoBehaviour
{
  public GameObject PoofPrefab;
  public GameObject SplashPrefab;
  public GameObject HolePrefab;
  public GameObject BoomPrefab;

  public Material LeftMaterial;
  public Material RightMaterial;

  private Vector3 m_vecOriginalPosition;
  private Quaternion m_quatOriginalRotation;
  private PlayerController m_parent;

  /// <summary>
  /// Starts as Falling, the enum's default value. Platform contact sets it to Ready and
  /// SetBallForFire sets it to Shot.
  /// </summary>
  private BallState m_enuBallState;
  public Sprite yellow;

  private SpriteRenderer m_renderer;
  private TrailRenderer m_trailRenderer;
  private Rigidbody2D m_rigidBody;

  /// <summary>
  /// Set on the first frame whose y is lower than the previous frame's y, meaning the ball has
  /// passed the top of its arc since the last fire.
  /// </summary>
  private bool m_bReachedPeak;
  /// <summary>
  /// True from firing until the ball climbs again after its peak, such as after a bounce. A hole
  /// hit while it is still true counts as a perfect shot.
  /// </summary>
  private bool m_noTouch;

  private float m_fLastY;

  /// <summary>
  /// Once set, Update shortens the trail whenever the ball is moving slowly.
  /// </summary>
  private bool m_firedOnce;

  // Private.
  private bool m_bIsReset;

  // Gameplay.
  public int Score;

  public enum BallState
  {
    Falling,  // Start position.
    Ready,
    Shot
  }

  public enum DestroyEffect
  {
    POOF,
    SPLASH,
    HOLE,
    BOOM,
    NONE
  }

  // Use this for initialization.
  void Start()
  {
    this.transform.position = new Vector3( this.transform.position.x, this.transform.position.y, -0.2f );
    m_vecOriginalPosition = this.transform.position;

    // IsReset reports true from here until SetBallForFire clears it.
    m_bIsReset = true;

    m_trailRenderer = this.GetComponent<TrailRenderer>();
    m_rigidBody = this.gameObject.GetComponent<Rigidbody2D>();
  }

  // Update is called once per frame.
  void Update()
  {
    // In reverse mode neither flag is updated, and the hole branch also requires non-reverse, so
    // perfect shots are never counted there.
    if (!m_parent.IsReverse())
    {
      // Example: y values of 1.0, then 1.4, then 1.3 set the peak on the third frame.
      if (!m_bReachedPeak)
      {
        if (m_fLastY > this.transform.position.y)
        {
          m_bReachedPeak = true;
        }
      }
      else if (m_noTouch)
      {
        if (m_fLastY < this.transform.position.y)
        {
          m_noTouch = false;
        }
      }
    }

    // Stored after the checks so the next frame compares against this frame's height.
    m_fLastY = this.transform.position.y;

    // Leaving the box (x beyond ±20, y above 20 or below -5) removes the ball without an effect.
    if (this.transform.position.x > 20.0f || this.transform.position.x < -20.0f || this.transform.position.y > 20.0f || this.transform.position.y < -5.0f)
    {
      DestroyWithEffect(DestroyEffect.NONE);
    }

    if (m_firedOnce)
    {
      Rigidbody2D rigidBody = this.gameObject.GetComponent<Rigidbody2D>();

      if (rigidBody.velocity.magnitude < 0.5f)
      {
        // Takes 0.02 s off the trail length on every slow frame.
        m_trailRenderer.time -= 0.02f;
      }
    }
  }

  public void Fire(Vector2 velocity)
  {
    if (m_enuBallState == BallState.Ready)
    {
      SetBallForFire();

      Rigidbody2D rigidBody = this.gameObject.GetComponent<Rigidbody2D>();
      rigidBody.velocity = velocity;
    }
  }

  /// <summary>
  /// The angle is in radians measured from +y: angle 0 with intensity 500 gives the force (0, 500),
  /// and π/2 gives (500, 0).
  /// </summary>
  public void Fire(float angle, float intensity)
  {
    if (m_enuBallState == BallState.Ready)
    {
      SetBallForFire();

      Vector2 force = new Vector2(Mathf.Sin(angle), Mathf.Cos(angle)) * intensity;

      Rigidbody2D rigidBody = this.gameObject.GetComponent<Rigidbody2D>();
      rigidBody.AddForce(force);
    }
  }

  /// <summary>
  /// Shared by both Fire overloads. Resets the arc flags, puts the ball at the launch height with
  /// zero velocity, and marks it Shot.
  /// </summary>
  public void SetBallForFire()
  {
    m_firedOnce = true;
    m_noTouch = true;
    m_bReachedPeak = false;

    // Set it to the cup's position
    this.transform.position = new Vector3( this.transform.position.x,  -1.910567f, this.transform.position.z );

    // Set velocity to zero.
    this.GetComponent<Rigidbody2D>().velocity = Vector2.zero;

    // Resets to the new height so the first Update does not read the jump to the launch height as
    // a drop past the peak.
    m_fLastY = this.transform.position.y;

    m_bIsReset = false;

    m_enuBallState = BallState.Shot;

    SoundManager.GetInstance().PlaySound("snd_ballhit_club", false, 0.4f, true);

    // Trail
    m_trailRenderer.enabled = true;

    // Balls at x > 0 get RightMaterial, and x ≤ 0, including exactly 0, gets LeftMaterial.
    m_trailRenderer.material = this.transform.position.x > 0 ? RightMaterial : LeftMaterial;
  }

  public void SetParent(PlayerController _parent)
  {
    m_parent = _parent;

    if (m_parent.IsReverse())
    {
      m_renderer = GetComponent<SpriteRenderer>();
      m_renderer.sprite = yellow;
    }

    // Stops the ball colliding with the first Collider2D found in the parent's hierarchy.
    Physics2D.IgnoreCollision(GetComponent<Collider2D>(), m_parent.GetComponentInChildren<Collider2D>());
  }

  public bool IsReset()
  {
    return m_bIsReset;
  }

  void OnCollisionEnter2D(Collision2D other)
  {
    if (other != null && other.gameObject != null)
    {
      // The name checks are independent, so a collider whose name matches several substrings runs
      // every matching branch.
      if (other.collider.gameObject.name.Contains("Hole"))
      {
        SoundManager.GetInstance().PlaySound("snd_hole");
        SoundManager.GetInstance().PlaySound("snd_platform_move");

        DestroyWithEffect(DestroyEffect.HOLE);
        Destroy(other.collider.gameObject); // Remove the hole as well.

        m_parent.ScoreIncrease();

        // Only counts when not in reverse mode, the ball has not climbed since its peak, and the
        // current navigation state is not "Playing2p".
        if (!m_parent.IsReverse() && m_noTouch && NavManager.GetInstance().GetCurrentState().Id != "Playing2p")
        {
          QuestManager.GetInstance().TrackQuest("PERFECT_SHOTS", 1);
          TrackingManager.GetInstance().TrackStatistic(TrackingManager.STAT_PERFECT_SHOTS, 1);
        }

        TrackingManager.GetInstance().TrackStatistic(TrackingManager.STAT_TOTAL_SCORES, 1);

        MainLogic.GetInstance().SinkLevelPlatform();
        MainLogic.GetInstance().PickNewLevel();
      }

      if (other.collider.gameObject.name.Contains("Platform"))
      {
        // Every platform contact makes the ball Ready. The sound only plays above relative speed 4
        // and when the name lacks "Sprite".
        if (!other.collider.gameObject.name.Contains("Sprite") && other.relativeVelocity.magnitude > 4.0f)
        {
          SoundManager.GetInstance().PlaySound("snd_ballhit_platform");
        }

        m_enuBallState = BallState.Ready;
      }

      if (other.collider.gameObject.name.Contains("Water"))
      {
        SoundManager.GetInstance().PlaySound("snd_ballhit_water", false, 0.4f, true);

        DestroyWithEffect(DestroyEffect.SPLASH);
      }
    }
  }

  public bool IsSpawning()
  {
    // True for any state before the shot.
    return m_enuBallState == BallState.Falling || m_enuBallState == BallState.Ready;
  }

  public bool IsReady()
  {
    return m_enuBallState == BallState.Ready;
  }

  public bool IsShot()
  {
    return m_enuBallState == BallState.Shot;
  }

  /// <summary>
  /// An unassigned prefab only skips the effect, and the ball is still destroyed unless destroy is
  /// false.
  /// </summary>
  public void DestroyWithEffect(DestroyEffect effect, bool destroy = true)
  {
    GameObject effectObject = null;

    switch (effect)
    {
      case DestroyEffect.POOF:
        {
          if (null != PoofPrefab)
          {
            effectObject = Instantiate(PoofPrefab);
          }
        } break;

      case DestroyEffect.SPLASH:
        {
          if (null != SplashPrefab)
          {
            effectObject = Instantiate(SplashPrefab);

            // Resize it.
            ParticleSystem[] particleSystems = effectObject.GetComponentsInChildren<ParticleSystem>();

            foreach (ParticleSystem ps in particleSystems)
            {
              var main = ps.main;
              main.startSizeMultiplier *= 0.5f;

              // Change all the values for the sizeOverLifetime curve as well.
              var sizeOverLifetime = ps.sizeOverLifetime;
              ParticleSystem.MinMaxCurve size = sizeOverLifetime.size;
              // The keys array and the MinMaxCurve struct are copies, so the scaled curve has to
              // be rebuilt and assigned back for the change to apply.
              Keyframe[] keys = size.curveMax.keys;
              for (int i = 0; i < keys.Length; i++)
              {
                keys[i].value *= 0.5f;
              }
              size.curveMax = new AnimationCurve(keys);
              sizeOverLifetime.size = size;
            }
          }
        } break;

      case DestroyEffect.HOLE:
        {
          if (null != HolePrefab)
          {
            effectObject = Instantiate(HolePrefab);
          }
        } break;

      case DestroyEffect.BOOM:
        {
          if (null != BoomPrefab)
          {
            effectObject = Instantiate(BoomPrefab);
          }
        } break;

      case DestroyEffect.NONE:
        {
          effectObject = null; // No effect.
        } break;
    }

    // If there's an effect then position it at the current position but in a Z position such that it will be in front of everything.
    if (null != effectObject)
    {
      // A ball at z -0.2 puts its effect at z -2.2.
      effectObject.transform.position = this.transform.position + Vector3.back * 2.0f;
    }

    // Destroy the game object.
    if (destroy)
    {
      Destroy(this.gameObject);
    }
  }
}
