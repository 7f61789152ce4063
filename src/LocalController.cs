/*
 * Local-player controller in a networked match: firing is sent as a request to the server, and
 * score and fire results come back as messages.
 */
using UnityEngine;
using PlayerIOClient;
using System;

public class LocalController : ManualController
{
    public override void GotMessage(Message message)
    {
        switch (message.Type)
        {
            case "Score":
                // The score in the message replaces the local score.
                m_nCurrentScore = message.GetInt(0);
                break;
            case "Fire":
                float angle = message.GetFloat(0);
                float intensity = message.GetFloat(1);
                bool success = message.GetBoolean(2);

                if (success)
                {
                    m_playerModel.SetInPosition(PlayerModel.animationStates.Attack0);
                    base.FireWithAnimation(angle, intensity);
                }

                break;
        }
    }

    /// <summary>
    /// Sends an InitFire request instead of animating; the shot plays only when a Fire message with
    /// success true comes back.
    /// </summary>
    override public void FireWithAnimation(float angle, float intensity)
    {
        PlayerIoManager.GetInstance().Send("InitFire", angle, intensity);
    }

    override public void ScoreIncrease()
    {
        base.ScoreIncrease();
    }
}
