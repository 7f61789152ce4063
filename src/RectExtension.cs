using UnityEngine;

public static class RectExtension
{
    // Returns a fraction of the current position. 
    // Useful for extending/contracting rects.
    public static Rect Push(this Rect original, float offset)
    {
        float frac = offset * 0.5f;
        return new Rect(original.x - frac, original.y - frac, original.width + offset, original.height + offset);
    }

    // Moves the rect position
    public static Rect Move(this Rect original, Vector2 position)
    {
        return new Rect(original.x + position.x, original.y + position.y, original.width, original.height);
    }
}
