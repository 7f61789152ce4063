using UnityEngine;

/// <summary>
/// The chest of the hat opening screen. The first touch (HatOpeningScreen calls ChangeState while
/// it is Closed) opens it: a random locked hat is unlocked, flagged new, and shown above the chest,
/// and after a short look the screen is left with the "back" event.
/// </summary>
public class Chest : MonoBehaviour
{
    public enum ChestState
    {
        Closed,
        Open
    }

    public ChestState State = ChestState.Closed;

    public SpriteRenderer Renderer;
    public Sprite OpenSprite;

    /// <summary>
    /// Where the revealed hat sits, relative to the chest.
    /// </summary>
    public Vector3 HatOffset = new Vector3(0f, 1.5f, -0.1f);

    /// <summary>
    /// Seconds the revealed hat is shown before the screen is left.
    /// </summary>
    public float LeaveDelay = 3f;

    private Hat m_objHat;

    /// <summary>
    /// Moves the chest to its next state: a closed chest opens and reveals a hat.
    /// </summary>
    public void ChangeState()
    {
        DebugManager.Print("Chest::ChangeState()", State);

        if(State != ChestState.Closed)
        {
            return;
        }

        State = ChestState.Open;
        Renderer.sprite = OpenSprite;

        m_objHat = HatManager.GetInstance().UnlockRandomHat();

        if(null != m_objHat)
        {
            m_objHat.transform.parent = transform;
            m_objHat.transform.localPosition = HatOffset;
            m_objHat.transform.localRotation = Quaternion.identity;
            m_objHat.StartAnimating();
        }
        else
        {
            DebugManager.Print("Chest::ChangeState() no locked hat left");
        }

        StartCoroutine(Util.ExecuteDelayed(delegate
        {
            NavManager.GetInstance().SendEvent("back");
        }, LeaveDelay));
    }
}
