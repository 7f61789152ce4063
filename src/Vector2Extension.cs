/*
 * Parses "x,y", "x|y" or "x;y" into a Vector2 with invariant-culture numbers; any other part count
 * gives zero.
 */
using System.Globalization;
using UnityEngine;

public static class Vector2Extension
{
    public static Vector2 FromString(string s)
    {
        s = s.Trim();
        string[] arr = s.Split(',', '|', ';');
        return (arr.Length == 2 ? new Vector2(float.Parse(arr[0], CultureInfo.InvariantCulture), float.Parse(arr[1], CultureInfo.InvariantCulture)) : Vector2.zero);
    }
}
