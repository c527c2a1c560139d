using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One of the player's drafts: its base, name and size, and its layers. A layer holds three ints a
/// pixel (r, g, b, 0-255) in rows from the top; -1 as a pixel's first value marks it transparent.
/// layerPalette holds the palette key of each pixel.
/// </summary>
[Serializable]
public class UserDraftDict
{
	public string key;
	public string baseId;
	public string name;
	public int size;

	public List<int> layerBase = new List<int>();
	public List<int> layerOutline = new List<int>();
	public List<int> layerEyes = new List<int>();
	public List<int> layerMain = new List<int>();
	public List<int> layerShadow = new List<int>();
	public List<int> layerPattern1 = new List<int>();
	public List<int> layerPattern2 = new List<int>();
	public List<string> layerPalette = new List<string>();

	[NonSerialized]
	public Sprite sprite;
	[NonSerialized]
	public Image petImage;

	/// <summary>
	/// Builds a size x size point-filtered sprite, drawing base, outline, eyes, main, shadow, pattern1
	/// and pattern2 in that order: an opaque pixel of a later layer covers the earlier ones, and a
	/// layer shorter than size*size*3 is transparent past its end.
	/// </summary>
	public void makeSprite()
	{
		Texture2D txNew = new Texture2D(size, size, TextureFormat.ARGB32, false, false);
		txNew.filterMode = FilterMode.Point;
		Color[] pixels = new Color[size * size];
		List<int>[] layers = { layerBase, layerOutline, layerEyes, layerMain, layerShadow, layerPattern1, layerPattern2 };
		foreach (List<int> layer in layers)
		{
			int iterator = 0;
			// Rows run from the top texture row downwards, because Texture2D's y grows upwards.
			for (int y = size - 1; y >= 0; y--)
			{
				for (int x = 0; x < size; x++)
				{
					if (iterator + 2 < layer.Count && layer[iterator] != -1)
					{
						pixels[y * size + x] = new Color(layer[iterator] / 255f, layer[iterator + 1] / 255f, layer[iterator + 2] / 255f, 1);
					}
					iterator = iterator + 3;
				}
			}
		}
		txNew.SetPixels(pixels);
		txNew.Apply();
		sprite = Sprite.Create(txNew, new Rect(0, 0, size, size), new Vector2(0.5f, 0.5f), 100);
	}

	/// <summary>
	/// Writes the texture back into layerBase in the layer format; a pixel with alpha under 0.5 is
	/// written as -1,-1,-1. The upper layers keep their shapes, their opaque pixels taking the
	/// painted colours, so that makeSprite gives back the picture as painted.
	/// </summary>
	public void updateLayers(Texture2D texture)
	{
		layerBase = new List<int>();
		for (int y = texture.height - 1; y >= 0; y--)
		{
			for (int x = 0; x < texture.width; x++)
			{
				Color32 c = texture.GetPixel(x, y);
				if (c.a < 128)
				{
					layerBase.Add(-1);
					layerBase.Add(-1);
					layerBase.Add(-1);
				}
				else
				{
					layerBase.Add(c.r);
					layerBase.Add(c.g);
					layerBase.Add(c.b);
				}
			}
		}
		foreach (List<int> layer in new[] { layerOutline, layerEyes, layerMain, layerShadow, layerPattern1, layerPattern2 })
		{
			for (int i = 0; i + 2 < layer.Count && i + 2 < layerBase.Count; i += 3)
			{
				if (layer[i] != -1)
				{
					layer[i] = layerBase[i];
					layer[i + 1] = layerBase[i + 1];
					layer[i + 2] = layerBase[i + 2];
				}
			}
		}
	}

	public void updatePalettePixels(List<string> palettePixels)
	{
		layerPalette = new List<string>(palettePixels);
	}

	public static string IntListToDelimitedString(List<int> list, char delimiter)
	{
		return string.Join(delimiter.ToString(), list);
	}

	public static string StringListToDelimitedString(List<string> list, char delimiter)
	{
		return string.Join(delimiter.ToString(), list);
	}
}
