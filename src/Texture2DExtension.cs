/*
 * Makes a sprite covering the whole texture with a centred pivot; a null texture gives null.
 */
using UnityEngine;

public static class Texture2DExtension
{
    public static Sprite ToSprite(this Texture2D original)
    {
        if (original == null)
            return null;

        return Sprite.Create(original, new Rect(0.0f, 0.0f, original.width, original.height), 0.5f * Vector2.one);
    }
}
