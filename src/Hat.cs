/*
 * A hat item that can be locked, which blacks out its sprite and adds a lock overlay, and that can
 * pulse in size. Setting Locked creates or destroys the overlay, while HideLock only deactivates
 * it. StartAnimating records the current scale as the lower bound of the pulse that Update runs.
 */
using UnityEngine;

public class Hat : MonoBehaviour
{
	public int Id;
    public string Name;
    public HatManager.HatRarity Rarity;
	public SpriteRenderer Renderer;
	public SpriteRenderer LockedRenderer;
	bool m_bLocked;
    bool m_bAnimating;
    float m_localScale;
    float m_fSizeIncrement = 0.01f;

	public bool Locked
	{
        get { return m_bLocked; }
		set
        {
            // Golden hats ignore the value and are never locked.
            m_bLocked = Rarity == HatManager.HatRarity.Goldenhat ? false : value;
            Renderer.color = m_bLocked ? Color.black : Color.white;

            if (m_bLocked)
            {
                // The overlay copies the hat's renderer, shares its parent and sits 0.1 units
                // along negative z in the parent's space.
                LockedRenderer = Instantiate(Renderer);
                LockedRenderer.transform.parent = Renderer.transform.parent;
                LockedRenderer.transform.localPosition = (Vector3.zero - (Vector3.forward * 0.1f));
                LockedRenderer.sprite = Resources.Load<Sprite>("hats/locked");
                LockedRenderer.color = Color.white;
            }
            else if (null != LockedRenderer)
            {
                Destroy(LockedRenderer.gameObject);
            }
        }
	}

    public void HideLock()
    {
        if (null != LockedRenderer)
        {
            LockedRenderer.gameObject.SetActive(false);
            Renderer.color = Color.white;
        }
    }

    void Update()
    {
        if (m_bAnimating)
        {
            transform.localScale += new Vector3(m_fSizeIncrement, m_fSizeIncrement);
            // The step flips sign when the scale leaves the range from the start scale to 0.3
            // above it, so at 0.01 per frame each swing takes about 30 frames.
            if (transform.localScale.x < m_localScale || transform.localScale.x > m_localScale + 0.3f)
                m_fSizeIncrement = -m_fSizeIncrement;
        }
    }

    public void StartAnimating()
    {
        m_bAnimating = true;
        m_localScale = transform.localScale.x;
    }
}
