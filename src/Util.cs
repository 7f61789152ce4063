using System.Collections;
using System.Globalization;
using UnityEngine;

/// <summary>
/// Small helpers shared by the whole game: the common no-argument callback type, ids, delayed
/// execution, easing and colour conversions.
/// </summary>
public static class Util
{
    /// <summary>
    /// The callback used everywhere a caller only needs to know that something happened.
    /// </summary>
    public delegate void GenericCallback();

    /// <summary>
    /// Identifier type; only the target of the <c>using Name = Util.Id;</c> aliases.
    /// </summary>
    public class Id
    {
    }

    /// <summary>
    /// Generates an id that is unique for this install (stored once as UNIQUE_ID and sent to the
    /// back-end and analytics as the user id).
    /// </summary>
    public static string GenerateUniqueId()
    {
        DebugManager.Print("Util::GenerateUniqueId()");
        return System.Guid.NewGuid().ToString("N");
    }

    /// <summary>
    /// Coroutine that waits the given number of seconds, then runs the action.
    /// Run it with StartCoroutine(Util.ExecuteDelayed(action, seconds)).
    /// </summary>
    public static IEnumerator ExecuteDelayed(System.Action action, float seconds)
    {
        yield return new WaitForSeconds(seconds);

        action();
    }

    /// <summary>
    /// Quadratic ease in/out (Penner): t is the elapsed time, b the start value, c the change
    /// and d the duration, in any unit shared by t and d. t is clamped to [0, d].
    /// </summary>
    public static float EaseInOut(float t, float b, float c, float d)
    {
        if (d <= 0f)
            return b + c;

        t = Mathf.Clamp(t, 0f, d) / (d / 2f);

        if (t < 1f)
            return c / 2f * t * t + b;

        t -= 1f;
        return -c / 2f * (t * (t - 2f) - 1f) + b;
    }

    /// <summary>
    /// Colour from a name, as written in game code ("amber", "green") and in the movie scripts'
    /// *in / *out blocks. Known names: black, white, red, green, blue, yellow, cyan, magenta,
    /// gray/grey, clear, amber, billy (the speakers' subtitle colours). Anything else is read as
    /// a hex colour (see <see cref="FromHex"/>).
    /// </summary>
    public static Color ColorFromString(string color)
    {
        switch (color.Trim().ToLowerInvariant())
        {
            case "black":   return Color.black;
            case "white":   return Color.white;
            case "red":     return Color.red;
            case "green":   return Color.green;
            case "blue":    return Color.blue;
            case "yellow":  return Color.yellow;
            case "cyan":    return Color.cyan;
            case "magenta": return Color.magenta;
            case "gray":
            case "grey":    return Color.gray;
            case "clear":   return Color.clear;
            case "amber":   return ConstantManager.AMBER_COLOR;
            case "billy":   return ConstantManager.BILLY_COLOR;
            default:        return FromHex(color);
        }
    }

    /// <summary>
    /// Colour from hex text "RRGGBB" or "RRGGBBAA", with or without a leading '#'.
    /// Throws a FormatException on anything else.
    /// </summary>
    public static Color FromHex(string hex)
    {
        hex = hex.Trim().TrimStart('#');

        if (hex.Length != 6 && hex.Length != 8)
            throw new System.FormatException("Util::FromHex() - bad colour: " + hex);

        byte r = byte.Parse(hex.Substring(0, 2), NumberStyles.HexNumber);
        byte g = byte.Parse(hex.Substring(2, 2), NumberStyles.HexNumber);
        byte b = byte.Parse(hex.Substring(4, 2), NumberStyles.HexNumber);
        byte a = hex.Length == 8 ? byte.Parse(hex.Substring(6, 2), NumberStyles.HexNumber) : (byte)255;

        return new Color(r / 255f, g / 255f, b / 255f, a / 255f);
    }

    /// <summary>
    /// Hex text "RRGGBBAA" (no '#') of a colour; <see cref="FromHex"/> reads it back.
    /// </summary>
    public static string ToHex(Color color)
    {
        return ToByte(color.r).ToString("X2") + ToByte(color.g).ToString("X2") +
               ToByte(color.b).ToString("X2") + ToByte(color.a).ToString("X2");
    }

    private static byte ToByte(float f)
    {
        return (byte)Mathf.RoundToInt(Mathf.Clamp01(f) * 255f);
    }
}
