/*
 * The computer opponent. Once the middle platform has settled, its ball rests on the pad and the
 * pause since the last throw has passed, it aims at the hole: it picks an angle from vertical,
 * works out from the ball's physics the launch strength that reaches the hole, spoils that by a
 * small random error, keeps it within the strengths a player can give and throws the way a
 * remote player's throw is replayed: held wind-up sprite, throw animation, ball released at the
 * trigger sprite. A stunned model does not throw. The stopwatch says whether the AI plays:
 * RemoteController stops it to stay idle and starts it again to hand the rod to the AI; the pause
 * between throws is counted in game time.
 */
using UnityEngine;

/// <summary>
/// Controls the player rod by itself, aiming at the hole.
/// </summary>
public class AiController : PlayerController
{
    #region PROTECTED VARIABLES

    /// <summary>
    /// Runs while the AI plays.
    /// </summary>
    protected System.Diagnostics.Stopwatch m_timer;

    #endregion

    #region PRIVATE VARIABLES

    /// <summary>
    /// Shortest and longest pause before a throw, in seconds.
    /// </summary>
    private float m_fMinThrowDelay = 1.5f;
    private float m_fMaxThrowDelay = 3.5f;

    /// <summary>
    /// Aim range in degrees from vertical, inside the 5..90 a player can aim.
    /// </summary>
    private float m_fMinAimAngle = 30f;
    private float m_fMaxAimAngle = 60f;

    /// <summary>
    /// Largest error on the launch strength, as a fraction; it makes the AI miss now and then.
    /// </summary>
    private float m_fStrengthError = 0.06f;

    /// <summary>
    /// Height the ball is shot from: Ball.SetBallForFire puts it there.
    /// </summary>
    private float m_fLaunchHeight = -1.910567f;

    /// <summary>
    /// Game time of the last throw (or of Init); a throw is due m_fNextThrow seconds after it.
    /// </summary>
    private float m_fLastThrow;
    private float m_fNextThrow;

    #endregion

    #region PUBLIC METHODS

    /// <summary>
    /// Initializes this player controller.
    /// </summary>
    public override void Init(GameObject ballTemplate, PlayerModel playerModel, PowerBar powerBarTemplate, Hat hatModel)
    {
        DebugManager.Print("AiController::Init()");

        base.Init(ballTemplate, playerModel, powerBarTemplate, hatModel);

        m_fLastThrow = Time.time;
        m_fNextThrow = Random.Range(m_fMinThrowDelay, m_fMaxThrowDelay);
        m_timer = new System.Diagnostics.Stopwatch();
        m_timer.Start();
    }

    #endregion

    #region PROTECTED METHODS

    /// <summary>
    /// Throws at the hole when a throw is due and possible.
    /// </summary>
    protected override void UpdateInput()
    {
        if(Time.time - m_fLastThrow < m_fNextThrow)
        {
            return;
        }

        // No throw while stunned, while the middle platform moves, or without a ball on the pad.
        if(m_playerModel.IsStunned() || !m_objMainLogic.IsPlatformReady())
        {
            return;
        }

        if(null == m_currentBall || !m_currentBall.IsReady())
        {
            return;
        }

        Transform hole = FindHole();

        if(null == hole)
        {
            return;
        }

        float angle = Random.Range(m_fMinAimAngle, m_fMaxAimAngle) * Mathf.Deg2Rad;
        float intensity = GetIntensity(hole.position, angle);

        // An angle too flat to pass above the hole gives no strength; another angle is tried on
        // the next frame.
        if(intensity <= 0f)
        {
            return;
        }

        intensity *= Random.Range(1f - m_fStrengthError, 1f + m_fStrengthError);

        // Same range as ManualController: 0.4 to 2.4 times ShootPowerMultiplier.
        intensity = Mathf.Clamp(intensity, m_objMainLogic.ShootPowerMultiplier * 0.4f, m_objMainLogic.ShootPowerMultiplier * 2.4f);

        DebugManager.Print("AiController::UpdateInput()", " THROW ", angle * Mathf.Rad2Deg, intensity);

        m_fLastThrow = Time.time;
        m_fNextThrow = Random.Range(m_fMinThrowDelay, m_fMaxThrowDelay);

        // Holding sprite 5 means the following Animate(3,0,7) steps to 6 and releases the ball at
        // sprite 7.
        m_playerModel.SetInPosition(PlayerModel.animationStates.Attack0);
        m_playerModel.Animate(3, 0, 7, delegate
        {
            // A right-side player throws to the left, so its angle is mirrored.
            FireBall(m_bReverse ? (Mathf.PI * 2f) - angle : angle, intensity);
        });
    }

    #endregion

    #region PRIVATE METHODS

    /// <summary>
    /// Finds the hole of the current level: the collider whose name contains "Hole", as Ball
    /// tests it.
    /// </summary>
    /// <returns>the hole, or null when the level has none.</returns>
    private Transform FindHole()
    {
        GameObject level = ChallengeManager.GetInstance().GetCurrentLevel();

        if(null == level)
        {
            return null;
        }

        foreach(Collider2D objCollider in level.GetComponentsInChildren<Collider2D>())
        {
            if(objCollider.gameObject.name.Contains("Hole"))
            {
                return objCollider.transform;
            }
        }

        return null;
    }

    /// <summary>
    /// Works out the launch intensity that carries the ball from the pad to a target at the given
    /// angle. Ball.Fire adds the force (sin, cos) x intensity for one physics step, so the ball
    /// leaves at intensity x step / mass, then falls under gravity.
    /// </summary>
    /// <param name="target">the point to reach.</param>
    /// <param name="angle">the angle from vertical, in radians, towards the target.</param>
    /// <returns>the intensity, or 0 when the angle is too flat to pass above the target.</returns>
    private float GetIntensity(Vector3 target, float angle)
    {
        Rigidbody2D rigidBody = m_currentBall.GetComponent<Rigidbody2D>();

        float fGravity = -Physics2D.gravity.y * rigidBody.gravityScale;
        float fDistance = Mathf.Abs(target.x - m_currentBall.transform.position.x);
        float fHeight = target.y - m_fLaunchHeight;

        float fSin = Mathf.Sin(angle);
        float fCos = Mathf.Cos(angle);

        // x = v sin(a) t and y = v cos(a) t - g t^2 / 2 give
        // v^2 = g x^2 / (2 sin(a) (x cos(a) - y sin(a))).
        float fDenominator = 2f * fSin * (fDistance * fCos - fHeight * fSin);

        if(fDenominator <= 0f)
        {
            return 0f;
        }

        float fSpeed = Mathf.Sqrt(fGravity * fDistance * fDistance / fDenominator);

        return fSpeed * rigidBody.mass / Time.fixedDeltaTime;
    }

    #endregion
}
