/*
 * Draws a circular countdown as a pie made of two rotating half-disks and an occlusion disk over a
 * contour texture, using the value range kept by BaseSlider. Set turns the slider value into disk
 * angles, visibility and depth order. Draw places and sizes the disks on the given rect, and
 * Update applies the fade from Alpha each frame. Init must run before use, and its first call also
 * initializes the base slider.
 */
using UnityEngine;

public class PieTimer : BaseSlider
{
    public enum TimerType
    {
        Elastic,
        Discrete,
        Charged,
        Fixed,
        Full,
        FixedCharged
    }

    public Texture2D TimerContour;
    public Texture2D TimerContourPressed;
    public bool Pressed;
    public float Threshold;
    public RotatableGuiItem DiskLeft;
    public RotatableGuiItem DiskRight;
    public RotatableGuiItem DiskOcclusion;
    public RotatableGuiItem DiskOcclusionStatic;
    public TimerType Type;

    public float Alpha;

    /// <summary>
    /// Stays true until the first Init, which initializes the base range instead of reapplying the
    /// value.
    /// </summary>
    bool m_bFirstInit = true;

    public void Awake()
    {
        DebugManager.Print("PieTimer::Awake()");
    }

    public void Update()
    {
        // Squares Alpha while keeping its sign, so the disks fade faster than the occlusion: 0.5
        // gives 0.25 and -0.5 gives -0.25.
        float alpha = Mathf.Sign(Alpha) * (Alpha*Alpha);

        // The right half-disk turns dark once the value reaches half of the maximum.
        DiskRight.color = (m_fValue < (m_fMaxValue*0.5f)) ?
            new Color(1.0f, 1.0f, 1.0f, alpha) :
            new Color(0.1f, 0.1f, 0.1f, alpha);

        DiskLeft.color = new Color(1.0f, 1.0f, 1.0f, alpha);

        DiskOcclusion.color = new Color(DiskOcclusion.color.r,
                                         DiskOcclusion.color.g,
                                         DiskOcclusion.color.b,
                                         Alpha);

        if(DiskOcclusionStatic != null)
            DiskOcclusionStatic.color = DiskOcclusion.color;
    }

    public override void Set(float value)
    {
        base.Set(value);

        // A disk hides when the value is within Threshold, taken relative, of half or of the full
        // maximum. With max 100 and threshold 0.01, a value of 49.6 gives 0.008 and hides the
        // right disk.
        bool hideRight = Mathf.Abs(m_fValue/(m_fMaxValue*0.5f) - 1.0f) < Threshold;
        bool hideLeft = Mathf.Abs(m_fValue/m_fMaxValue - 1.0f) < Threshold;
        DiskRight.hidden = hideRight || hideLeft;
        DiskLeft.hidden = hideLeft;

        // Below half only the right disk turns, so 25 of 100 gives 180 + 90 = 270 degrees. From
        // half on, the right disk rests at 180, the left disk turns instead, and the depths of the
        // right disk and the occlusion swap.
        if(m_fValue < (m_fMaxValue*0.5f))
        {
            DiskRight.angle = Mathf.RoundToInt(180.0f + 360.0f * m_fValue/(m_fMaxValue));
            DiskLeft.angle = 0.0f;
            DiskRight.depth = DiskLeft.depth - 2;
            DiskOcclusion.depth = DiskLeft.depth - 1;
        }
        else
        {
            DiskRight.angle = 180.0f;
            DiskRight.depth = DiskLeft.depth - 1;
            DiskOcclusion.depth = DiskLeft.depth - 2;
            DiskLeft.angle = Mathf.RoundToInt(180.0f + 360.0f * m_fValue/(m_fMaxValue));
        }
    }

    public void Init()
    {
        DebugManager.Print("PieTimer::Init()");

        DiskOcclusion.color = Util.FromHex("000329");
        DiskRight.angle = DiskOcclusion.angle = 180.0f;
        // Both disks sit at -2000, and the occlusion and static occlusion one step above at -1999.
        DiskRight.depth = DiskLeft.depth = -2000;
        DiskOcclusion.depth = DiskRight.depth+1;

        if(DiskOcclusionStatic != null)
        {
            DiskOcclusionStatic.color = DiskOcclusion.color;
            DiskOcclusionStatic.angle = 0.0f;
            DiskOcclusionStatic.depth = DiskLeft.depth + 1;
        }

        if(m_bFirstInit)
        {
            m_bFirstInit=false;
            // The first call sets up the base slider. Later calls reapply the current value
            // through Set to restore angles and visibility.
            Init(0.01f, 0.0f, 100.0f, 1.0f);
        }
        else
        {
            Set(Value);
        }
    }

    public override void Draw(Rect? rect)
    {
        GUI.depth = -2010;

        // rect must have a value, because its Value is read without a check.
        GUI.DrawTexture(rect.Value, Pressed ? TimerContourPressed : TimerContour,ScaleMode.ScaleToFit);

        // The disks are centered on the rect and made square from its width alone. The static
        // occlusion copies the occlusion's position and size.
        Vector3 center = rect.Value.center;
        DiskOcclusion.transform.position = center;
        DiskRight.transform.position = center;
        DiskLeft.transform.position = center;

        // dirtyfix, defaults no necessary for GUIRotatable
        DiskLeft.size = DiskRight.size = DiskOcclusion.size = new Vector2(rect.Value.width,rect.Value.width);
        if(DiskOcclusionStatic != null)
        {
            DiskOcclusionStatic.transform.position = DiskOcclusion.transform.position;
            DiskOcclusionStatic.size = DiskOcclusion.size;
        }
    }

    public bool CanPress()
    {
        // A Charged timer can be pressed only while it is not running, and every other type always
        // can.
        if(Type == TimerType.Charged)
            return !IsRunning();
        
        return true;
    }
}
