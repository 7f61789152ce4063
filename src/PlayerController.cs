/*
 * Base controller for one thrower on the left or right half of the field. Init places the
 * character model, ball, aiming container, dotted power meter and power bar, and picks the side
 * from the x position. Each frame Update runs UpdateInput, which subclasses override for touch, AI
 * or server input, and then spawns a fresh ball whenever the current one has been shot or has
 * moved away. Firing passes angle and intensity to the ball and queues a respawn. Score is kept
 * and drawn here, and Player.IO messages come in through GotMessage, which does nothing in this
 * class.
 */
using System;
using UnityEngine;
using PlayerIOClient;

/// <summary>
/// This controls the player rod.
/// </summary>
public class PlayerController : MonoBehaviour, IPlayerIoListener
{
    #region PROTECTED VARIABLES

    /// <summary>
    /// Colour last set by SetScoreColor and returned by GetScoreColor.
    /// </summary>
    protected Color m_color = Color.gray;
    
    private GameObject m_ballTemplate;
    protected MainLogic m_objMainLogic;
    protected bool m_bReverse;
    protected PlayerModel m_playerModel;

    protected Ball m_currentBall;
    protected int m_nCurrentScore;
    protected GUIStyle m_stlScore;
    protected Texture2D m_texActionButton;
    protected Texture2D m_texScore;
    protected Rect m_recAction;
    protected Rect m_recScore;

    protected float m_fAngle;
    protected float m_fPower;
    protected float m_fAngleMin;
    protected float m_fAngleMax;
    protected Stage m_stage;

    protected float m_fAngleInc = 1.6f;
    protected float m_fPowerInc = 0.04f;

    protected GameObject m_powerContainer;
    protected GameObject m_powerMeter;
    protected PowerBar m_powerBar;
    protected Vector3 m_powerMeterScale;
    protected GUIStyle m_actionButtonStyle;

    #endregion
   
    /// <summary>
    /// True while a delayed SpawnBall is pending, so repeated fires don't stack Invoke calls.
    /// </summary>
    private bool m_bSpawnQueued;
    public KeyCode Key = KeyCode.Space;
    public Font Font;

    private bool m_bIsTutorial;
    private bool m_bIsTimeAttack;

    #region MONOBEHAVIOUR METHODS

    /// <summary>
    /// Called on awake.
    /// </summary>
    public virtual void Awake()
    {
        // Paired with UnregisterListener in OnDestroy.
        PlayerIoManager.GetInstance().RegisterListener(this);

        // The tutorial applies while the first-time tag has never been stored (default 0).
        m_bIsTutorial = StorageManager.GetInt(MainLogic.FIRST_TIME_PLAYING_TAG,0) == 0;
        m_bIsTimeAttack = NavManager.GetInstance().GetCurrentState().Id == "PlayingTimeAttack";
        
        m_actionButtonStyle = new GUIStyle();
        
        // One-pixel texture used as the score label background; SetScoreColor repaints it.
        m_texScore = new Texture2D( 1, 1, TextureFormat.RGBA32, false );
        m_texScore.SetPixel(0, 0, Color.gray);
        m_texScore.Apply();
        m_stlScore = new GUIStyle();
        m_stlScore.font = ConstantManager.GetInstance().Font;
        m_stlScore.fontSize = (int)(ScreenManager.ScreenUnit * 0.4f);
        m_stlScore.alignment = TextAnchor.LowerCenter;
        m_stlScore.hover.textColor = m_stlScore.normal.textColor = Color.white;
        m_stlScore.hover.background = m_stlScore.normal.background = m_texScore;
    }

    /// <summary>
    /// Called on destroy.
    /// </summary>
    public virtual void OnDestroy()
    {
        PlayerIoManager.GetInstance().UnregisterListener(this);
        Destroy(m_texScore);
    }

    /// <summary>
    /// Called on every GUI loop.
    /// </summary>
    public virtual void OnGUI()
    {
        if(!m_bIsTutorial && !m_bIsTimeAttack)
        {
            GUI.Label(m_recScore, new GUIContent("" + m_nCurrentScore), m_stlScore);
        }
    }

    /// <summary>
    /// Initializes this object.
    /// </summary>
    public virtual void Init(GameObject ballTemplate, PlayerModel playerModel, PowerBar powerBarTemplate, Hat hatModel)
    {
        // Requires the controller to sit two levels below the object holding MainLogic.
        m_objMainLogic = transform.parent.parent.GetComponent<MainLogic>();
        // A player right of the origin is reversed: mirrored sprite, aim range 95..180 instead of
        // 30..115, and tag "right".
        m_bReverse = transform.position.x > 0;
        m_ballTemplate = ballTemplate;
        m_playerModel = playerModel;
        // Balls from SpawnBall are parented to this same transform, which lets
        // PlayerModel.OnTriggerEnter2D ignore this controller's own balls by comparing parents.
        m_playerModel.gameObject.transform.parent = transform;
        m_playerModel.gameObject.transform.position = transform.position;
        
        m_playerModel.SetHat(hatModel);
        
        // SpawnBall copies the model's tag, so the model must be assigned before this call.
        SpawnBall();
        
        //Bottom Angle
        m_fAngleMin = m_bReverse ? 95 : 30;
        
        // Top Angle 
        m_fAngleMax = m_bReverse ? 180 : 115;
        
        m_fAngle = m_fAngleMin;
        
        m_powerContainer = new GameObject("Power");
        m_powerContainer.transform.rotation = transform.rotation;
        m_powerContainer.transform.position = transform.position - (Vector3.forward * 0.5f);
        m_powerContainer.transform.parent = transform;

        if(m_bReverse)
        {
            m_recAction = new Rect(Screen.width / 2, 0, Screen.width / 2, Screen.height);
            
            var scale = m_playerModel.transform.localScale;
            m_playerModel.transform.localScale = new Vector3(-scale.x,scale.y,scale.z);
            
            // Starts the right player's container at its minimum angle; ManualController then
            // turns it by the same steps it adds to m_fAngle.
            m_powerContainer.transform.Rotate(new Vector3(0f, 0f, m_fAngleMin));
            
            tag = "right";
        }
        else
        {
            m_recAction = new Rect(0, 0, Screen.width/2, Screen.height);
            
            tag = "left";
        }
        
        // According to how many players are in the game, set the action button area as a full screen or a half
        if(NavManager.GetInstance().GetCurrentState().Id == "Playing1p" || NavManager.GetInstance().GetCurrentState().Id == "PlayingOnline")
        {
            m_recAction = new Rect(0, 0, Screen.width, Screen.height);
        }
        
        m_powerMeter = new GameObject("PowerMeter");

        m_powerMeter.transform.localScale = Vector2.one * 0.8f;
        m_powerMeter.AddComponent<SpriteRenderer>().sprite = ConstantManager.GetInstance().DottedLine;
        
        // The dotted line turns black from 7:00 to 20:00 local time and keeps the sprite's own
        // colour otherwise.
        if(DateTime.Now.TimeOfDay.TotalHours >= 7 && DateTime.Now.TimeOfDay.TotalHours <= 20)
        {
            m_powerMeter.GetComponent<SpriteRenderer>().color = Color.black;
        }
        
        m_powerMeter.transform.parent = m_powerContainer.transform;

        if(m_bReverse)
        {
            m_powerMeter.transform.Rotate(0, 0, m_fAngleMin);
        }

        //Power bar
        m_powerBar = Instantiate(powerBarTemplate) as PowerBar;
        // One unit below and one unit along −z from the player; it stays hidden until the Power
        // stage.
        m_powerBar.transform.position = transform.position - Vector3.up - Vector3.forward;
        m_powerBar.gameObject.transform.parent = transform;
        m_powerBar.gameObject.SetActive(false);
        
        if(m_bReverse)
        {
            // Turned 180° around y so the bar is mirrored for the right player.
            m_powerBar.GetComponent<SpriteRenderer>().transform.rotation = Quaternion.Euler(0f,180f,0f);
        }
        
        ResetPowerMeter();

        m_stage = Stage.Angle;
        
        Vector3 position = Camera.main.WorldToScreenPoint(transform.position);
        
        // A 0.5-unit square beside screen centre: the right score starts 0.03 units right of
        // centre, and the left one ends 0.03 units left of it (0.53 − 0.5).
        m_recScore = new Rect(
                        m_bReverse ? Screen.width * 0.5f + ScreenManager.ScreenUnit * 0.03f
                                   : (Screen.width * 0.5f) - ScreenManager.ScreenUnit * 0.53f,
                                    0f, 
                                    ScreenManager.ScreenUnit * 0.5f, 
                                    ScreenManager.ScreenUnit * 0.5f);
    }

    /// <summary>
    /// Removes all balls that were shot, without spawning a new one.
    /// </summary>
    public void DespawnBalls()
    {
        // Searches the whole scene, so every player's shot balls are removed, not only this one's.
        Ball[] objBalls = FindObjectsOfType(typeof(Ball)) as Ball[];
        
        for(int i = 0; i < objBalls.Length; ++i)
        {
            if(objBalls[i].IsShot())
            {
                objBalls[i].DestroyWithEffect(Ball.DestroyEffect.POOF, true);
            }
        }
    }

    /// <summary>
    /// Spawns a new ball
    /// </summary>
    public void SpawnBall()
    {
        // Creates a ball only when there is none or the current one was shot; otherwise it does
        // nothing, which lets Update call it every frame.
        if(null == m_currentBall || m_currentBall.IsShot())
        {
            // Clearing the flag lets a later fire queue another delayed spawn.
            m_bSpawnQueued = false;
            GameObject ball = Instantiate(m_ballTemplate);
            
            ball.transform.position = new Vector3(transform.position.x, 6, transform.position.z);
            
            m_currentBall = ball.GetComponent<Ball>();
            
            m_currentBall.transform.parent = this.transform;
            m_currentBall.SetParent(this);

            m_currentBall.tag = m_playerModel.tag;
        }
    }

    /// <summary>
    /// Determines whether this instance is reverse.
    /// </summary>
    /// <returns>true if this instance is reverse; otherwise, false.</returns>
    public bool IsReverse()
    {
        return m_bReverse;
    }

    /// <summary>
    /// Performed when a score increases
    /// </summary>
    public virtual void ScoreIncrease()
    {
        if(m_bIsTimeAttack) m_objMainLogic.AddTimeAttackSeconds(5);
        m_nCurrentScore++;
    }

    /// <summary>
    /// Gets the score.
    /// </summary>
    /// <returns>The score.</returns>
    public int GetScore()
    {
        return m_nCurrentScore;
    }

    /// <summary>
    /// Sets the score.
    /// </summary>
    /// <param name="value">the score value</param>.
    public void SetScore(int value)
    {
        m_nCurrentScore = value;
    }

    public void SetScoreColor(Color col)
    {
        m_color = col;
        m_texScore.SetPixel(0, 0, col);
        m_texScore.Apply();
    }

    public Color GetScoreColor()
    {
        return m_color;
    }
    
    /// <summary>
    /// Update is called once per frame.
    /// </summary>
    private void Update()
    {
        UpdateInput();
        
        if(null != m_currentBall)
        {
            // A ball more than 0.5 units away horizontally counts as gone, so the reference is
            // dropped and the SpawnBall call below makes a new one.
            if(Mathf.Abs(transform.position.x - m_currentBall.transform.position.x) > 0.5f)
            {
                m_currentBall = null;
            }
        }

        SpawnBall();
    }

    #endregion

    #region PROTECTED METHODS

    /// <summary>
    /// Update this controller everyframe
    /// </summary>
    protected virtual void UpdateInput()
    {
        // Default input: a mouse click throws straight up (π/2) at intensity 500.
        if(Input.GetMouseButtonDown(0))
        {
            FireBall(Mathf.PI/2, 500);
        }
    }

    /// <summary>
    /// Fires the ball.
    /// </summary>
    /// <param name="velocity">the velocity</param>.
    public virtual void FireBall(Vector3 velocity)
    {
        if(null != m_currentBall)
        {
            m_currentBall.Fire(velocity);
        }

        // Only the first fire since the last spawn schedules the 2-second respawn.
        if(!m_bSpawnQueued)
        {
            m_bSpawnQueued = true;
            Invoke("SpawnBall", 2f);
        }
    }

    /// <summary>
    /// Fires the ball.
    /// </summary>
    /// <param name="angle">the angle</param>
    /// <param name="intensity">The intensity</param>.
    public virtual void FireBall(float angle, float intensity)
    {
        // Same flow as the velocity overload, but the ball gets an angle in radians and an
        // intensity.
        if(null != m_currentBall)
        {
            m_currentBall.Fire(angle, intensity);
        }

        if(!m_bSpawnQueued)
        {
            m_bSpawnQueued = true;
            Invoke("SpawnBall", 2f);
        }
    }

    /// <summary>
    /// Resets the power meter.
    /// </summary>
    protected void ResetPowerMeter()
    {
        // Places the meter one unit along the container's local right axis, so it points along the
        // current aim angle.
        m_powerMeter.transform.position = m_powerContainer.transform.position + m_powerContainer.transform.right;
    }

    #endregion
    
    #region INTERFACE	

    /// <summary>
    /// Called when a message is received.
    /// </summary>
    /// <param name="message">the message received.</param>
    public virtual void GotMessage(Message message)
    {
    }
    
	#endregion

    #region ENUMS

    /// <summary>
    /// ButtonPressed relies on this order, with Fire as 3.
    /// </summary>
    public enum Stage
    {
        Wait = 0,
        Angle,
        Power,
        Fire
    }

    #endregion
}
