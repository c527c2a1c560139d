/*
 * Shared selection state for store cells: the palette list plus the last clicked cell, with the
 * index starting at -1 and the type empty.
 */
using System.Collections.Generic;
using UnityEngine;

public class CellPaletteStore : MonoBehaviour
{
    public List<CellPaletteDict> cells = new List<CellPaletteDict>();

    public Sprite selectedCellSprite;
    public CellPaletteDict selectedCellPaletteDict;

    public int selectedCellIdx = -1;
    public string selectedType = string.Empty;
}
