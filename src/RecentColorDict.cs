using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A colour the player used recently and the palette key it came from.
/// </summary>
[Serializable]
public class RecentColorDict
{
	public string key;
	public Color color;

	/// <summary>
	/// "key,r,g,b" with 0-255 integers, the form GetUserColors reads back.
	/// </summary>
	public string EncodeStr()
	{
		Color32 c = color;
		return key + "," + c.r + "," + c.g + "," + c.b;
	}

	public static string StringListToDelimitedString(List<string> list, char delimiter)
	{
		return string.Join(delimiter.ToString(), list);
	}
}
