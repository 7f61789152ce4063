using UnityEngine;

/// <summary>
/// Immediate-mode GUI helpers: labels with a drop shadow, labels split around an icon, and the
/// global switch that hides the GUI.
/// </summary>
public static class GuiManager
{
    /// <summary>
    /// Size of a label's shadow: Small is ConstantManager.SHADOW_OFFSET, Tiny is that offset
    /// scaled by ConstantManager.SHADOW_SCALE.
    /// </summary>
    public enum ShadowType
    {
        Small,
        Tiny
    }

    // Opacity of the shadow, relative to the current GUI.color.
    private const float SHADOW_ALPHA = 0.5f;

    private static bool s_bEnableUI = true;

    /// <summary>
    /// Whether the GUI is drawn (GUI code checks it; the debug keys toggle it).
    /// </summary>
    public static bool EnableUI
    {
        get { return s_bEnableUI; }
        set { s_bEnableUI = value; }
    }

    /// <summary>
    /// Draws the label over a dark copy of itself, offset down and right.
    /// </summary>
    public static void ShadowLabel(Rect rect, GUIContent content, GUIStyle style, ShadowType type = ShadowType.Small)
    {
        Vector3 vecOffset = ConstantManager.SHADOW_OFFSET * (type == ShadowType.Tiny ? ConstantManager.SHADOW_SCALE : 1f);

        // GUI.color tints both text and images, so a black GUI.color draws the dark copy.
        Color oldColor = GUI.color;
        GUI.color = new Color(0f, 0f, 0f, oldColor.a * SHADOW_ALPHA);
        GUI.Label(new Rect(rect.x + vecOffset.x, rect.y + vecOffset.y, rect.width, rect.height), content, style);
        GUI.color = oldColor;

        GUI.Label(rect, content, style);
    }

    /// <summary>
    /// Draws "before", the icon (a square of the rect's height), then "after" on one line,
    /// centred in the rect.
    /// </summary>
    public static void SplitLabel(Rect rect, string before, Texture2D icon, string after, GUIStyle style)
    {
        GUIContent contentBefore = new GUIContent(before);
        GUIContent contentAfter = new GUIContent(after);

        Vector2 vecSizeBefore = style.CalcSize(contentBefore);
        Vector2 vecSizeAfter = style.CalcSize(contentAfter);
        float fIconSize = rect.height;

        float x = rect.x + (rect.width - (vecSizeBefore.x + fIconSize + vecSizeAfter.x)) / 2f;

        GUI.Label(new Rect(x, rect.y, vecSizeBefore.x, rect.height), contentBefore, style);
        x += vecSizeBefore.x;

        GUI.DrawTexture(new Rect(x, rect.y, fIconSize, fIconSize), icon, ScaleMode.ScaleToFit);
        x += fIconSize;

        GUI.Label(new Rect(x, rect.y, vecSizeAfter.x, rect.height), contentAfter, style);
    }
}
