/*
 * Plays a character's sprite animation and carries its hat, stun state and win or lose pose.
 * Animate sets a stop sprite, a trigger sprite and a callback. Update then advances a fractional
 * frame counter, moves the hat to that frame's listed position, calls the callback at the trigger
 * sprite, and returns to the first sprite half a second after passing the last one. A head hit from
 * another controller's ball stuns the model: it shows the Lose sprite and stun stars, ignores
 * Animate, and recovers once the stopwatch passes 2.5 seconds. Sprites load asynchronously through
 * SetData, so the hat and the end pose wait until loading is done.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using System.Diagnostics;
using Debug = UnityEngine.Debug;
using PlayerData = PlayerManager.PlayerData;

/// <summary>
/// This is the model used for each player.
/// </summary>
public class PlayerModel : MonoBehaviour
{
    /// <summary>
    /// Sprite indices for SetInPosition.
    /// </summary>
    public static class animationStates
    {
        /// <summary>
        /// The held wind-up sprite that Animate(3,0,7) throws from.
        /// </summary>
        public const int Attack0 = 5;
    }

    #region PUBLIC VARIABLES

    public GameObject HatAnchor;
    public GameObject StunStarsPrefab;
    public GameObject StunStarsAnchor;

    public Vector3 HatStunPosition;
    /// <summary>
    /// Indexed by the current sprite, so it needs an entry for every sprite in Sprites.
    /// </summary>
    public Vector3[] HatPosition;

    public SpriteRenderer Renderer;
    
    public List<Sprite> Sprites;
    
    public Sprite Stunned;
    public Sprite Win;
    public Sprite Lose;

    public float Speed;  

    #endregion

    #region PRIVATE VARIABLES

    private int m_nCurrentSprite;
    private float m_fCurrentSprite;

    private Hat m_objHat;

    private bool m_bIsLoaded;
    private bool m_bAnimating;

    private bool m_bIsStunned = false;
    /// <summary>
    /// Length of the stun, in seconds.
    /// </summary>
    private float m_fStunTimer = 2.5f;
    private Stopwatch m_swStunTimer = new Stopwatch();

    /// <summary>
    /// Idle time, in seconds, after an animation before the model goes back to its first sprite.
    /// </summary>
    private float m_fFinishTimer = 0.5f;
    private Stopwatch m_swFinishTimer = new Stopwatch();

    /// <summary>
    /// Update advances frames only while the current sprite differs from this one, so an equal
    /// value holds the pose.
    /// </summary>
    private int m_nStopSprite;
    private int m_nTriggerSprite;

    private Util.GenericCallback m_cbFinish;
    
    private PolygonCollider2D m_objHeadCollider;
    private GameObject m_objStunStars;

    private PlayerData m_playerData;
    private Action m_onPlayerDataLoaded;

    #endregion

    
    public void Start()
    {
        m_objHeadCollider = GetComponent<PolygonCollider2D>();
    }

    /// <summary>
    /// Animates the sprite.
    /// </summary>
    /// <param name="speed">the animation speed.</param>
    /// <param name="stopSprite">stop at this sprite.</param>
    /// <param name="triggerSprite">when arriving to this sprite trigger the callback.</param>
    /// <param name="finishCallback">callback when finished animating.</param>
    public void Animate(float speed = 2, int stopSprite = 0, int triggerSprite = 0, Util.GenericCallback finishCallback = null)
    {
        if(m_bIsStunned) return;

        // After a finished run the model restarts at sprite 0; if it is at the stop sprite it
        // steps forward one so Update's stop test no longer matches. Example: held at 5 by
        // Animate(2,5,0), a call to Animate(3,0,7) moves it to 6, and it plays on to 7.
        if(m_nCurrentSprite > Sprites.Count - 1)
        {
            ResetSprite();
            UpdateHatPosition();
        }
        else if(m_nStopSprite == m_nCurrentSprite)
        {
            m_nCurrentSprite++;
            m_fCurrentSprite++;
        }
        
        Speed = speed;
        
        m_cbFinish = finishCallback;

        m_nStopSprite = stopSprite;
        m_nTriggerSprite = triggerSprite;
        m_bAnimating = true;
    }

    public void OnDestroy()
    {
        PlayerManager.GetInstance().UnloadPlayerData(m_playerData);
    }

    /// <summary>
    /// Sets the hat.
    /// </summary>
    /// <param name="hatObject">the hat prefab</param>
    public void SetHat(Hat hatObject)
    {
        //Remove any hats already set
        if(null != m_objHat)
        {
            Destroy(m_objHat.gameObject);
        }
        
        m_objHat = hatObject;
        m_objHat.transform.position = HatAnchor.transform.position;
        m_objHat.transform.parent = HatAnchor.transform;
        m_objHat.transform.localRotation = Quaternion.Euler(Vector3.zero);
        // The hat is parented to HatAnchor, which UpdateHatPosition moves every frame, so the hat
        // follows the animation.
        m_objHat.transform.localScale = Vector3.one * 1.5f;

        UpdateHatPosition();

        if(!m_bIsLoaded)
        {
            // Hidden until SetData's load finishes; the load callback shows it again.
            m_objHat.gameObject.SetActive(false);
        }
    }
    
    /// <summary>
    /// Sets the data.
    /// </summary>
    /// <param name="playerData">Player data.</param>
    /// <param name="limitedLoad">If set to <c>true</c> limited load, that means only load the key frames of sprites.</param>
    public void SetData(PlayerData playerData, bool limitedLoad = false)
    {
        m_bIsLoaded = false;
        // The callback may run after SetData returns; it copies sprites, speed and poses, resets
        // to frame 0, shows the hat, then runs any pose WinGame left pending.
        PlayerManager.GetInstance().LoadPlayerData(playerData, () =>
        {
            m_bIsLoaded = true;
            Sprites = playerData.Sprites;
            Stunned = playerData.Stunned;
            Win = playerData.Win;
            Lose = playerData.Lose;
            Speed = playerData.Speed;
            
            ResetSprite();

            if(m_objHat != null)
            {
                m_objHat.gameObject.SetActive(true);
            }

            UpdateHatPosition();

            m_playerData = playerData;
            if(m_onPlayerDataLoaded != null) m_onPlayerDataLoaded.Invoke();
        },limitedLoad);
    }

    /// <summary>
    /// Determines if animation is loaded
    /// </summary>
    /// <returns><c>true</c> if this instance is loaded; otherwise, <c>false</c>.</returns>
    public bool IsLoaded()
    {
        return m_bIsLoaded;
    }
    
	/// <summary>
	/// Update this instance.
	/// </summary>
    public void Update()
    {
        if(m_bIsStunned)
        {
            //Duration of stunning animation: 
            if(m_swStunTimer.Elapsed.TotalSeconds < m_fStunTimer)
            {
                //Re-enable collisions after 0.3 seconds
                if(!m_objHeadCollider.isTrigger)
                {
                    // The head stays solid for a short moment after the hit, then becomes a
                    // trigger again.
                    if(m_swStunTimer.Elapsed.Milliseconds > 300)
                    {
                        m_objHeadCollider.isTrigger = true;
                    }
                }
                
                return;
            }
        }
        
        if(m_bIsStunned)
        {
            // Reached once the stun time has passed; the stun ends, the stars are removed, and the
            // sprite and hat go back to frame 0.
            if(m_swStunTimer.Elapsed.TotalSeconds > m_fStunTimer)
            {
                m_swStunTimer.Reset();
                Destroy(m_objStunStars);
                m_objHeadCollider.isTrigger = true;
                m_bIsStunned = false;
                ResetSprite();
                UpdateHatPosition();
                
            }
        }
        
        if(m_bAnimating)
        {
            // Holds the finish stopwatch at zero while an animation runs, so the reset below
            // counts only idle time after it.
            m_swFinishTimer.Reset();
        }
        
        //CALLED BEFORE THE FINISH!
        if(m_swFinishTimer.Elapsed.TotalSeconds > m_fFinishTimer)
        {
            ResetSprite();
            UpdateHatPosition();
            m_swFinishTimer.Reset();
        }
           
        if(m_bAnimating && m_nCurrentSprite != m_nStopSprite)
        {
            // Speed 3 adds 0.3 per frame, so each sprite shows for about three or four frames;
            // Speed 2 gives five.
            m_fCurrentSprite += 0.1f * Speed;

            if((int)m_fCurrentSprite != m_nCurrentSprite)
            {
                m_nCurrentSprite = (int)m_fCurrentSprite;
            }

            if(m_nCurrentSprite <= Sprites.Count - 1)
            {
                Renderer.sprite = Sprites[m_nCurrentSprite];
                UpdateHatPosition();
            }
            else
            {
                // Passing the last sprite ends the animation and starts the idle timer.
                m_swFinishTimer.Start();
                m_bAnimating = false;
            }
        }
        else
        {
            m_bAnimating = false;
        }

        // The callback runs once, on the first Update where the current sprite equals the trigger
        // sprite, and is then cleared.
        if(m_nCurrentSprite == m_nTriggerSprite && m_cbFinish != null)
        {
            m_cbFinish();
            m_cbFinish = null;
        }
    }

    /// <summary>
    /// Updates the hat position.
    /// </summary>
    private void UpdateHatPosition()
    {
        // A stunned model uses the single stun position; otherwise it uses the entry for the
        // current sprite. The z value becomes a rotation about the forward axis, and the anchor's
        // z is fixed at -0.1.
        float x = m_bIsStunned ? HatStunPosition.x : HatPosition[m_nCurrentSprite].x;
        float y = m_bIsStunned ? HatStunPosition.y : HatPosition[m_nCurrentSprite].y;
        float z = m_bIsStunned ? HatStunPosition.z : HatPosition[m_nCurrentSprite].z;

        HatAnchor.transform.localPosition = new Vector3(x, y, -0.1f);
        HatAnchor.transform.localRotation = Quaternion.Euler(Vector3.forward * z);
    }

    /// <summary>
    /// Check if is trigger with a ball to see if is losing game.
    /// </summary>
    /// <param name="other">the triggered collider</param>.
    private void OnTriggerEnter2D(Collider2D other)
    {
        // This model and each controller's balls share the controller as parent, so a shared
        // parent means the player's own ball and the hit is ignored; hits during a stun are
        // ignored too.
        if(other.transform.parent != transform.parent && !m_bIsStunned)
        {
            Ball ball = other.gameObject.GetComponent<Ball>();

            // Hit statistics are counted only when the struck model is on the right side and the
            // state is not Playing2p.
            if(transform.position.x > 0 && !NavManager.GetInstance().GetCurrentState().Id.Contains("Playing2p"))
            {
                AchievementManager.GetInstance().TrackAchievement("HIT_OPPONENT", 1);
                QuestManager.GetInstance().TrackQuest("HIT_OPPONENT", 1);
                TrackingManager.GetInstance().TrackStatistic(TrackingManager.STAT_HIT_OPPONENT,1);
            }
            

            SoundManager.GetInstance().PlaySound("snd_boink");
            SoundManager.GetInstance().PlaySound("snd_headshot");

            Renderer.sprite = Lose;

            m_objStunStars = Instantiate(StunStarsPrefab) as GameObject;
            m_objStunStars.transform.parent = StunStarsAnchor.transform;
            m_objStunStars.transform.localPosition = Vector3.zero;

            m_swStunTimer.Start();
            // Makes the head a solid collider at the start of the stun; Update restores the
            // trigger.
            m_objHeadCollider.isTrigger = false;
            m_bIsStunned = true;
            UpdateHatPosition();
        }
    }
    
    /// <summary>
    /// Determines whether this instance is stunned.
    /// </summary>
    /// <returns><c>true</c> if this instance is stunned; otherwise, <c>false</c>.</returns>
    public bool IsStunned()
    {
        return m_bIsStunned;
    }

    /// <summary>
    /// Performs win/lose animation
    /// </summary>
    /// <param name="didPlayerWin"></param>
    public void WinGame(bool didPlayerWin)
    {
        // Kept so SetData's load callback can apply the pose if sprites aren't loaded yet; it
        // clears itself after running.
        m_onPlayerDataLoaded = delegate
        {
            Renderer.sprite = didPlayerWin ? Win : Lose;
            m_onPlayerDataLoaded = null;
        };

        if(IsLoaded()) m_onPlayerDataLoaded();
    }

    /// <summary>
    /// Determines whether this instance is animating.
    /// </summary>
    /// <returns><c>true</c> if this instance is animating; otherwise, <c>false</c>.</returns>
    public bool IsAnimating()
    {
        return m_bAnimating;
    }

    /// <summary>
    /// Resets sprite to default.
    /// </summary>
    public void ResetSprite()
    {
        m_fCurrentSprite = 0;
        m_nCurrentSprite = 0;
        Renderer.sprite = Sprites[m_nCurrentSprite];
    }

    /// <summary>
    /// Sets the sprite to a certain position.
    /// </summary>
    public void SetInPosition(int sprite)
    {
        m_fCurrentSprite = sprite;
        m_nCurrentSprite = sprite;
        // Setting stop equal to current makes Update hold this frame until the next Animate.
        m_nStopSprite = sprite;

        if(m_nCurrentSprite < Sprites.Count)
        {
            Renderer.sprite = Sprites[m_nCurrentSprite];
        }
    }

    #region ENUMS

    public enum PlayerState
    {
        Stunned = 0,
        Ok = 1
    }

    #endregion
}
