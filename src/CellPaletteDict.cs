/*
 * Holds one palette's store data and pixel list, and turns that list into a point-filtered sprite.
 * makeSprite must run before sprite is read, and layerImage needs three entries per pixel, size
 * times size pixels in all.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class CellPaletteDict
{
    public string key;
    public int size;
    public long uploaded;

    public int gems;
    public int coins;

    public string name;
    public int quantity;
    public string desc;
    public string colorStr;

    public List<Color> colors = new List<Color>();

    [System.NonSerialized]
    public Sprite sprite;

    public int userPaletteCount;
    public List<int> layerImage = new List<int>();

    public void makeSprite()
    {
        Texture2D tex = new Texture2D(size, size, TextureFormat.RGBA32, false);
        tex.filterMode = FilterMode.Point;

        int idx = 0;

        // Rows are filled from the top down, so the first triplet is the top-left pixel. A first
        // entry of -1 gives a transparent pixel, and idx still moves on by 3, so a 2x2 image reads
        // 12 entries.
        for (int y = tex.height - 1; y >= 0; y--)
        {
            for (int x = 0; x < tex.width; x++)
            {
                Color color = Color.clear;

                if (layerImage[idx] != -1)
                {
                    color = new Color(layerImage[idx] / 255f,
                        layerImage[idx + 1] / 255f,
                        layerImage[idx + 2] / 255f, 1f);
                }

                tex.SetPixel(x, y, color);
                idx += 3;
            }
        }

        tex.Apply();

        sprite = Sprite.Create(tex, new Rect(0f, 0f, tex.width, tex.height), new Vector2(0.5f, 0.5f), 100);
    }
}
