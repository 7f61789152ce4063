/*
 * Sets the first-time-playing flag when the screen starts. Then, each frame, for every touch that
 * began that frame, it casts a downward 2D ray from the touch's world position. If the ray hits
 * any collider while the chest is closed, it plays a sound and advances the chest's state.
 */
using UnityEngine;

public class HatOpeningScreen : MonoBehaviour
{
    public Chest Chest;

    // Use this for initialization
    void Start()
    {
        StorageManager.SetInt(MainLogic.FIRST_TIME_PLAYING_TAG, 1);
    }

    // Update is called once per frame
    void Update()
    {
        for (int i = 0; i < Input.touchCount; i++)
        {
            if (Input.GetTouch(i).phase == TouchPhase.Began)
            {
                RaycastHit2D hit2D = Physics2D.Raycast(Camera.main.ScreenToWorldPoint(Input.GetTouch(i).position), -Vector2.up);
                if (hit2D.collider != null)
                {
                    if (this.Chest.State == Chest.ChestState.Closed)
                    {
                        SoundManager.GetInstance().PlaySound("snd_platform_move_short", false, 0.4f);
                        this.Chest.ChangeState();
                    }
                }
            }
        }
    }
}
