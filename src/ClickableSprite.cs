using UnityEngine;

/// <summary>
/// A sprite button (needs a Collider2D to get mouse/touch events). OnClick fires on press,
/// OnRelease on a release inside the collider; the sprite shows Pressed while held and Normal
/// otherwise (a null sprite leaves the current one).
/// </summary>
[RequireComponent(typeof(SpriteRenderer), typeof(BoxCollider2D))]
public class ClickableSprite : MonoBehaviour
{
    // Passed to the handlers.
    public int Id;

    // Sprites of the released and held states.
    public Sprite Normal, Pressed;

    // Handlers, given Id.
    public System.Action<int> OnClick;
    public System.Action<int> OnRelease;

    private bool m_bEnabled = true;
    private bool m_bPressed = false;
    private SpriteRenderer m_spriteRenderer;

    /// <summary>
    /// A disabled button ignores input.
    /// </summary>
    public bool IsEnabled
    {
        get { return m_bEnabled; }
        set { m_bEnabled = value; }
    }

    public void Awake()
    {
        m_spriteRenderer = GetComponent<SpriteRenderer>();
    }

    /// <summary>
    /// Re-applies the sprite of the current state (after Normal or Pressed changed).
    /// </summary>
    public void Refresh()
    {
        SetSprite(m_bPressed ? Pressed : Normal);
    }

    private void OnMouseDown()
    {
        if (!m_bEnabled)
            return;

        DebugManager.Print("ClickableSprite::OnMouseDown()", name, Id);

        m_bPressed = true;
        SetSprite(Pressed);

        if (OnClick != null)
            OnClick(Id);
    }

    private void OnMouseUp()
    {
        // Always back to Normal, even if the button was disabled while held.
        m_bPressed = false;
        SetSprite(Normal);
    }

    private void OnMouseUpAsButton()
    {
        if (!m_bEnabled)
            return;

        DebugManager.Print("ClickableSprite::OnMouseUpAsButton()", name, Id);

        if (OnRelease != null)
            OnRelease(Id);
    }

    private void SetSprite(Sprite sprite)
    {
        if (sprite != null)
            m_spriteRenderer.sprite = sprite;
    }
}
