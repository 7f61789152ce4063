/*
 * Turns screen taps into a four-step throw cycle for a locally controlled player. Each tap moves
 * the stage on in ButtonPressed, and every frame UpdateInput sweeps the aim angle or the power
 * value for the current stage. On reaching Fire, angle and power are turned into one launch, and
 * FireWithAnimation plays the throw and releases the ball at the animation's trigger sprite. A
 * stun reported by PlayerModel blocks taps, hides the power bar and sends the cycle back to aiming
 * when it ends.
 */
using System;
using UnityEngine;

/// <summary>
/// Based on input presses shoots the rod or cycles through the power meter.
/// </summary>
public class ManualController : PlayerController
{
    /// <summary>
    /// Makes the Fire stage start the throw only once; it is cleared on any frame where the stage
    /// is not Fire.
    /// </summary>
    private bool m_bFired;
    private bool m_bWasPlayerStunnedLastFrame;

    #region PUBLIC METHODS

    /// <summary>
    /// Initializes this player controller.
    /// </summary>
    public override void Init(GameObject ballTemplate, PlayerModel playerModel, PowerBar powerBarTemplate,Hat hatModel)
    {
        base.Init(ballTemplate, playerModel, powerBarTemplate,hatModel);
        m_bFired = false;
    }

    #endregion

    #region PROTECTED METHODS

    /// <summary>
    /// Updates input according to screen touches.
    /// </summary>
    protected override void UpdateInput()
    {
        if(Input.touches.Length >= 0)
        {
            foreach(Touch touch in Input.touches)
            {
                if(touch.phase == TouchPhase.Began)
                {
                    // True only in the Playing2p state, where a tap counts only on the same screen
                    // half as this player; in every other state any tap counts.
                    bool isTwoPlayer = NavManager.GetInstance().GetCurrentState().Id == "Playing2p";
                    
                    //In 1p mode you can click wherever the screen
                    if(!isTwoPlayer)
                    {
                        ButtonPressed();
                    }
                    else if((touch.position.x > Screen.width / 2 && transform.position.x > 0f ) 
                    || (touch.position.x < Screen.width / 2 && transform.position.x < 0f ))
                    {
                        ButtonPressed();
                    }
                }
            }
        }

	    // Staying true while stunned lets the first frame after the stun restart aiming from the
	    // Angle stage.
	    if(m_playerModel.IsStunned())
	    {
	    	m_bWasPlayerStunnedLastFrame = true;
	    	m_powerBar.gameObject.SetActive(false);
	    }
	    else if (m_bWasPlayerStunnedLastFrame)
	    {
	    	m_stage = Stage.Angle;
	    	m_bWasPlayerStunnedLastFrame = false;
	    }

        if(m_stage == Stage.Angle)
        {
            m_fAngle += m_fAngleInc;

            // On overshoot the step flips and is applied twice; on the left side (max 115), 114.4
            // + 1.6 = 116, then 116 − 3.2 = 112.8.
            if(m_fAngle < m_fAngleMin || m_fAngle > m_fAngleMax)
            {
                m_fAngleInc = -m_fAngleInc;
                m_fAngle += m_fAngleInc * 2;
            }
            
            ResetPowerMeter();

            // Rotating by the same step each frame keeps the container's visual angle in line with
            // m_fAngle.
            m_powerContainer.transform.Rotate(new Vector3(0f, 0f, m_fAngleInc));
        }

        if(m_stage == Stage.Power)
        {
            m_fPower += m_fPowerInc * Time.smoothDeltaTime * 50;

            if(m_fPower < 0 || m_fPower > 2)
            {
                m_fPowerInc = -m_fPowerInc;
                m_fPower += m_fPowerInc * 2;
            }

            // Maps power 0..2 to an arrow offset of −1.25..+1.25, mirrored for the right-hand
            // player.
            float x =1.25f * (m_fPower - 1) * (IsReverse() ? -1 : 1);

            m_powerBar.Arrows.transform.position = m_powerBar.transform.position + new Vector3(x, 0f, 0f);
        }

        if(m_stage == Stage.Fire && !m_bFired)
        {
            // Left side: angle 30..115 gives 90°..5°; right side: 95..180 gives −5°..−90°.
            float fDeg = Mathf.Deg2Rad * (m_bReverse ? 90 - m_fAngle : 120 - m_fAngle);
            // Equals multiplier × (0.4 + power), so it ranges from 0.4 to 2.4 times
            // ShootPowerMultiplier.
            float fPower = m_objMainLogic.ShootPowerMultiplier * 0.4f + m_fPower * m_objMainLogic.ShootPowerMultiplier;

            FireWithAnimation(fDeg, fPower);
            m_bFired = true;
        }

        if(m_stage != Stage.Fire)
        {
            m_bFired = false;
        }
    }

    public virtual void FireWithAnimation(float angle, float intensity)
    {
        // Plays from the held wind-up sprite to sprite 7, where the ball leaves; then power resets
        // and aiming starts again.
        m_playerModel.Animate(3,0,7,delegate{
            FireBall(angle, intensity);
            
            if(NavManager.GetInstance().GetCurrentState().Id.Contains("Tutorial"))
            {
                 StorageManager.SetInt("TUTORIAL_SHOTS_FIRED",StorageManager.GetInt("TUTORIAL_SHOTS_FIRED",0) + 1);
            }
            
            m_fPower = 0;
            m_stage = Stage.Angle;
        });
    }

    /// <summary>
    /// Performed when a score increases
    /// </summary>
    public override void ScoreIncrease()
    {
        base.ScoreIncrease();
        
        if(NavManager.GetInstance().GetCurrentState().Id != "Playing2p")
        {
            QuestManager.GetInstance().TrackQuest("TOTAL_SCORES", 1);
        }
    }

    public void ButtonPressed()
    {
        DebugManager.Print("ManualController::ButtonPressed", " STAGE " + m_stage);
        
        if(m_playerModel.IsStunned())
        {
            return;
        }
        
        if(PopupManager.GetInstance().IsShowing())
        {
            return;   
        }

        // Relies on the Stage order Wait=0..Fire=3: from Fire a tap goes back to Angle, otherwise
        // it steps Angle→Power→Fire.
        if(m_stage >= Stage.Fire)
        {
            m_stage = Stage.Angle;
            return;
        }

        m_stage = m_stage + 1;

        switch (m_stage)
        {
        	case Stage.Angle :
        	m_powerMeter.SetActive(true);
        	break;
	    	
	    	case Stage.Wait :
	    	m_powerMeter.SetActive(true);
	    	break;
	        
	        case Stage.Power :
	        m_powerBar.gameObject.SetActive(true);
	        break;
	        
	        case Stage.Fire :
	        m_powerBar.gameObject.SetActive(false);
	        m_powerMeter.SetActive(true);
	        break;
        }
        
        // The wind-up animation, held at sprite 5, plays on every step except entering Fire in
        // online states.
        if(!NavManager.GetInstance().GetCurrentState().Id.Contains("Online") ||  m_stage != Stage.Fire)
        {
            m_playerModel.Animate(2,5,0);
        }
    }

    #endregion
}
