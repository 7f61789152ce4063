/*
 * Drives an online opponent from server messages. Score messages overwrite the score, and Fire
 * messages replay the throw using the held wind-up pose and the throw animation. The inherited AI
 * stays idle until SwitchToAI starts its timer.
 */
using UnityEngine;
using PlayerIOClient;

/// <summary>
/// Turns the player controller into a server controller, instead of handling the input,
/// it handles server firing messages and sending the appropriate input to the player rod.
/// </summary>
public class RemoteController : AiController
{
    #region PUBLIC METHODS
	
	/// <summary>
	/// Initializes this object.
	/// </summary>
	public override void Init(GameObject ballTemplate, PlayerModel playerModel, PowerBar powerBarTemplate,Hat hatModel)
	{
		base.Init(ballTemplate, playerModel, powerBarTemplate,hatModel);
		m_timer.Stop();
		m_powerMeter.gameObject.SetActive(false);
	}

    /// <summary>
    /// Perfomed when a message is retrieved from the server.
    /// </summary>
    /// <param name="message">the player io message.</param>
    public override void GotMessage(PlayerIOClient.Message message)
    {
        switch(message.Type)
        {
            case "Score":
            // The score is read from the message's second field (index 1).
            m_nCurrentScore = message.GetInt(1);
            break;

            case "Fire":
            float angle = message.GetFloat(0);
            float intensity = message.GetFloat(1);
            bool receiver = message.GetBoolean(2);
            if(!receiver)
            {
                // Holding sprite 5 means the following Animate(3,0,7) steps to 6 and releases the
                // ball at sprite 7.
                m_playerModel.SetInPosition(PlayerModel.animationStates.Attack0);


                System.Action callback = delegate
                {
                    m_playerModel.Animate(3, 0, 7, delegate{
                        // A right-side player mirrors the angle as 2π − angle, so π/3 becomes
                        // 5π/3.
                        FireBall(m_bReverse ? (Mathf.PI * 2f) - angle  : angle, intensity);
                    });
                };

                // Runs through Util.ExecuteDelayed with zero delay instead of being called inline.
                StartCoroutine(Util.ExecuteDelayed(callback,0f));

                // The stage is set at once, before the throw animation starts.
                m_stage = PlayerController.Stage.Fire;
            }
            break;
        }
    }

    public void SwitchToAI()
    {
        m_timer.Start();
    }

    #endregion

    #region PROTECTED METHODS

    /// <summary>
    /// Runs the AI input only while the AI timer is running.
    /// </summary>
    protected override void UpdateInput()
    {
        if(m_timer.IsRunning) base.UpdateInput();
    }

    /// <summary>
    /// Performed when a score increases
    /// </summary>
    public override void ScoreIncrease()
    {
        base.ScoreIncrease();
    }
    
    #endregion
}
