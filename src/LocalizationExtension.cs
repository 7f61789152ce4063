/*
 * Adds string extensions for localization, line-break swapping, substring tests and vector
 * parsing. L looks text up unless it starts with '$'. NL adds that '$', so a later L returns the
 * text unchanged.
 */
using System;
using System.Globalization;
using UnityEngine;


public static class LocalizationExtension {
	private static char STOP_SYMBOL = '$';
	public static string L(this string original, params object[] args)
	{
		if (original == null || original.Length == 0)
		{
			return original;
		}
		
		if (original[0] == STOP_SYMBOL)
		{
			return original.Substring(1);
		}
		
		if (LocalizationManager.GetInstance() == null)
		{
			// Without a manager, the key is returned with a '!' prefix.
			return "!" + original;
		}
		
		return LocalizationManager.GetInstance().LocalizeString(original);
	}
	
	public static string NL(this string original, params object[] args)
	{
		if (original != null && original.Length > 0 && original[0] != STOP_SYMBOL)
		{	
			// Strings that already have the prefix are skipped, so "$Hi".NL() stays "$Hi".
			original = STOP_SYMBOL + original;
		}
		
		return original;
	}	
	public static string Convert(this string original, params object[] args)
	{
		if (original != null && original.Length > 0)
		{	
			return original.Replace("|", "\n");
		}
		return original;
	}
	
	public static string NoReturns(this string original, params object[] args)
	{
		if (original != null && original.Length > 0)
		{	
			return original.Replace("\n", " ");
		}
		return original;
	}
	
	public static bool ContainsAll(this string original, string[] needles)
	{
		// An empty needles array returns true.
		foreach (var needle in needles)
		{
			if (!original.Contains(needle))
			{
				return false;
			}
		}
		
		return true;
	}
	
	public static Vector3 ToVector2(this string original, params object[] args)
	{
		if (string.IsNullOrEmpty(original))
		{
			return Vector3.zero;
		}
		
		// Parsing uses the invariant culture, so "1.5,2,9" gives (1.5, 2, 0): extra parts are
		// ignored and the Vector2 widens with z = 0. A part that is not a number throws.
		string[] split = original.Split(',');
		float x=0, y=0;
		
		if (split.Length > 0)
		{			
			x = float.Parse(split[0], CultureInfo.InvariantCulture);
		}
		
		if (split.Length > 1)
		{	
			y = float.Parse(split[1], CultureInfo.InvariantCulture);
		}
		
		return new Vector2(x, y);
	}
	
	public static Vector3 ToVector3(this string original, params object[] args)
	{
		if (string.IsNullOrEmpty(original))
		{
			return Vector3.zero;
		}
		string[] split = original.Split(',');
		float x=0, y=0, z=0;
		
		if (split.Length > 0)
		{
			
			x = float.Parse(split[0], CultureInfo.InvariantCulture);
		}
		
		if (split.Length > 1)
		{	
			y = float.Parse(split[1], CultureInfo.InvariantCulture);
		}
		
		if (split.Length > 2)
		{	
			z = float.Parse(split[2], CultureInfo.InvariantCulture);
		}
		
		return new Vector3(x, y, z);
	}
}
