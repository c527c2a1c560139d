using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A palette the player owns: how many uses are left of how many (-99999 for unlimited), its colours
/// and the draft pixels painted with it.
/// </summary>
[Serializable]
public class UserPaletteDict
{
	public string key;
	public int count;
	public int max;

	[NonSerialized]
	public List<Color> colors = new List<Color>();

	public List<UserPaletteDraftPixels> draftPixels = new List<UserPaletteDraftPixels>();

	/// <summary>
	/// The colours in the stored "r,g,b;r,g,b" form, which the cache file keeps in place of colors.
	/// </summary>
	public string colorStr = string.Empty;

	/// <summary>
	/// Writes colors into colorStr before the palette is saved to the cache.
	/// </summary>
	public void prepareForCache()
	{
		List<string> parts = new List<string>();
		foreach (Color color in colors)
		{
			Color32 c = color;
			parts.Add(c.r + "," + c.g + "," + c.b);
		}
		colorStr = string.Join(";", parts);
	}

	/// <summary>
	/// Rebuilds colors from colorStr after the palette is loaded from the cache, and ties each draft's
	/// pixels back to this palette.
	/// </summary>
	public void restoreForCache()
	{
		colors = new List<Color>();
		if (!string.IsNullOrEmpty(colorStr))
		{
			foreach (string item in colorStr.Split(';'))
			{
				string[] rgb = item.Split(',');
				colors.Add(new Color(Convert.ToInt32(rgb[0]) / 255f, Convert.ToInt32(rgb[1]) / 255f, Convert.ToInt32(rgb[2]) / 255f));
			}
		}
		foreach (UserPaletteDraftPixels draft in draftPixels)
		{
			draft.paletteKey = key;
		}
	}
}
