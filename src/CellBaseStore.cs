/*
 * Holds the shop's cell bases and the single current selection made from the scroll cells, and
 * lets each cell base rebuild its pixel image as a sprite.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;

[Serializable]
public class CellBaseDict{
    public string key;
    public List<int> layerImage = new List<int>();
    public int size;
    public long uploaded;
    public int gems;
    public int coins;
    public string name;
    public int quantity; //global on the shop
    public int userBaseCount; //user has these many base cells (client-side only for now. )
    [NonSerialized]
    public Sprite sprite;

    /// <summary>
    /// layerImage holds three ints per pixel, size*size*3 in all, filled from the top row down and
    /// left to right; a -1 red value makes that pixel transparent. For size 2, entries 0-2 are the
    /// top-left pixel and 6-8 the bottom-left.
    /// </summary>
    public void makeSprite(){
        Texture2D txNew = new Texture2D(size, size, TextureFormat.ARGB32, false, false);
        txNew.filterMode = FilterMode.Point;
        int iterator = 0;
        for(int y = txNew.height - 1; y >= 0; y--) {
            for(int x=0; x<txNew.width; x++)  {
                Color col = Color.clear;
                if (layerImage[iterator] != -1){
                    col = new Color(layerImage[iterator] / 255f, layerImage[iterator+1] / 255f, layerImage[iterator+2] / 255f, 1);
                }
                txNew.SetPixel(x, y, col);
                iterator = iterator + 3;
            }
        }
        txNew.Apply();
        sprite = Sprite.Create(txNew, new Rect(0, 0, txNew.width, txNew.height), new Vector2(0.5f, 0.5f), 100);
    }
}

public class CellBaseStore : MonoBehaviour
{
    public Toggle selectedCellToggle;
    public Sprite selectedCellSprite;
    public CellBaseDict selectedCellBaseDict;
    public UserDraftDict selectedUserDraftDict;

    public List<CellBaseDict> cells = new List<CellBaseDict>();
    /// <summary>
    /// -1 means nothing is selected.
    /// </summary>
    public int selectedCellIdx = -1;
    public string selectedType = String.Empty;
}
