/*
 * Draws a horizontal bar from two child sprites that share one loaded texture: a white backing and
 * a blue fill whose width tracks the value as a share of the maximum. SetValue resizes the fill.
 * Update turns the fill into a fast red-yellow flash once the value passes 98, and flashes the max
 * label while its renderer is enabled. Awake creates the sprites, so it must run before SetValue
 * or Update.
 */
using UnityEngine;

public class EnergyBar : MonoBehaviour
{
    private int m_nValue = 50;
    private int m_nMin;
    private int m_nMax = 100;
    public TextMesh EnergyMaxText;
    private float m_fInitialWidth;
    private SpriteRenderer m_background;
    private SpriteRenderer m_foreground;
    private Color m_objForegroundColor;


    public void Awake()
    {
        DebugManager.Print("EnergyBar::Awake()");

        m_background = new GameObject().AddComponent<SpriteRenderer>();
        m_foreground = new GameObject().AddComponent<SpriteRenderer>();

        Sprite sprite = Resources.Load<Texture2D>("rect").ToSprite();
        m_background.sprite = sprite;
        m_foreground.sprite = sprite;

        m_background.color = Color.white;
        m_foreground.color = m_objForegroundColor = new Color(0.1f,0.6f,1);

        m_background.transform.position = m_foreground.transform.position = this.transform.position;
        m_background.transform.rotation = m_foreground.transform.rotation = this.transform.rotation;
        m_background.transform.parent = m_foreground.transform.parent = this.transform;

        m_background.sortingOrder = 30;
        m_foreground.sortingOrder = 40;

        EnergyMaxText.GetComponent<Renderer>().sortingOrder = 50;
        EnergyMaxText.color = new Color(1,0.3f,0f);
        EnergyMaxText.GetComponent<Renderer>().enabled = false;

        m_background.transform.localScale = new Vector3(165.0f, 30.0f, 1.0f);
        // With the default 50 out of 100, the fill is 150 * 50 / 100 = 75 units wide inside the
        // 165-wide backing.
        m_foreground.transform.localScale = new Vector3(150.0f * m_nValue / m_nMax, 20.0f, 1.0f);
    }

    public void Update()
    {
        if(EnergyMaxText.GetComponent<Renderer>().enabled)
        {
            // The sine is shifted and halved to 0..1, so only the green channel swings and the
            // colour moves between red and yellow.
            float sinValue = (Mathf.Sin(80.0f * Time.time) + 1) * 0.5f;
            EnergyMaxText.color = new Color(1.0f, sinValue, 0);
        }


        if (m_nValue > 98)
        {
            float sinValue = (Mathf.Sin(80.0f * Time.time) + 1) * 0.5f;
            m_foreground.color = new Color(1.0f,sinValue,0);
        }
        else
        {
            m_foreground.color = m_objForegroundColor;
        }
    }

    public void SetValue(int value)
    {
        // Equal values return early and leave the transform untouched.
        if (m_nValue == value) return;

        m_nValue = value;
        // The width scales linearly with the value while the height is kept, so a value of 0 gives
        // a zero-width fill.
        m_foreground.transform.localScale = new Vector3(150.0f * m_nValue / m_nMax, m_foreground.transform.localScale.y, 1.0f);

        // Realigns the fill's x with the backing's x after resizing, keeping its own y and z.
        m_foreground.transform.position = new Vector3(m_background.transform.position.x, m_foreground.transform.position.y, m_foreground.transform.position.z);
    }
}
