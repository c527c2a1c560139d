/*
 * Fills one store cell from the palette at an index in CellPaletteStore and, when the cell is
 * clicked, records that palette as the store's selection and broadcasts CELL_PALETTE_SELECTED on
 * the manager's PlayMaker FSM. ScrollCellIndex sets currentIdx, currentType and
 * currentCellPaletteDict, and onButtonClick reads them, so it needs ScrollCellIndex to have run
 * first. The cell state shows either a price in coins or gems at half alpha with grey outlines, or
 * a remaining count or free palette drawn opaque with black outlines.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class CellPaletteScrollCB : MonoBehaviour
{
    public Image imgBase;
    public Text nameBase;
    public Text priceBase;
    public Image imageCoins;
    public Image imageGems;
    public Text userPaletteCount;
    public Text descBase;
    public Image imgPanel;

    private int currentIdx;
    private string currentType;

    public List<GameObject> colors = new List<GameObject>();

    /// <summary>
    /// With startCellPalette at 0, every non-negative idx maps straight to cells[idx]. A negative
    /// idx still updates currentIdx but leaves the displayed palette unchanged.
    /// </summary>
    private void ScrollCellIndex(int idx)
    {
        // Finds the first active FirebaseManager in the scene on each call and uses the
        // CellPaletteStore on the same object.
        FirebaseManager firebase = FindObjectOfType<FirebaseManager>();

        CellPaletteStore cellStore = firebase.GetComponent<CellPaletteStore>();

        currentIdx = idx;

        int startCellPalette = 0;
        if (idx >= startCellPalette)
        {
            int tmpIdx = idx - startCellPalette;

            currentCellPaletteDict = cellStore.cells[tmpIdx];
            currentType = "CellPalette";

            nameBase.text = currentCellPaletteDict.name;
            descBase.text = currentCellPaletteDict.desc;
            imgBase.enabled = true;

            // Every swatch is first hidden, given a grey outline and cleared of its key, so
            // swatches beyond this palette's colour count stay blank when the cell shows a new
            // palette.
            int i = 0;
            foreach (GameObject color in colors)
            {
                Image img = color.GetComponent<Image>();
                img.enabled = false;

                Outline outline = color.GetComponent<Outline>();
                outline.effectColor = new Color(221f/255.0f, 221f / 255.0f, 221f/255.0f);

                CellPaletteButtonCB cb = img.gameObject.GetComponent<CellPaletteButtonCB>();
                if(cb)
                {
                    cb.paletteKey = string.Empty;
                }
            }
            // Each colour goes to the swatch at the same position at half alpha, with the palette
            // key attached. Colours past the swatch count are skipped, so a palette of 7 colours
            // with 5 swatches fills 5.
            foreach (Color c in currentCellPaletteDict.colors)
            {
                if (i < colors.Count)
                {
                    Image img = colors[i].GetComponent<Image>();
                    img.color = new Color(c.r, c.g, c.b);
                    Color col = img.color;
                    col.a = 0.5f;
                    img.color = col;

                    img.enabled = true;

                    CellPaletteButtonCB cb = colors[i].GetComponent<CellPaletteButtonCB>();
                    if(cb)
                    {
                        cb.paletteKey = currentCellPaletteDict.key;
                    }
                }

                i++;
            }

            // A positive userPaletteCount hides the price and both currency icons and shows, for
            // example, "3 Left". It then raises the panel and every swatch to full alpha with
            // black outlines.
            if(currentCellPaletteDict.userPaletteCount > 0)
            {
                priceBase.enabled = false;
                imageCoins.enabled = false;
                imageGems.enabled = false;

                userPaletteCount.enabled = true;
                userPaletteCount.text = currentCellPaletteDict.userPaletteCount.ToString() + " Left";

                imgPanel.color = Color.white;
                foreach (GameObject color in colors)
                {
                    Outline outline = color.GetComponent<Outline>();
                    outline.effectColor = Color.black;
                    Image img = color.GetComponent<Image>();
                    Color col = img.color;
                    col.a = 1f;
                    img.color = col;
                }
            }
            else
            {
                priceBase.enabled = true;
                userPaletteCount.enabled = false;

                imgPanel.color = new Color(221f / 255.0f, 221f / 255.0f, 221f / 255.0f);

                // Coins take priority over gems, so coins 50 and gems 10 shows 50 with the coin
                // icon. A count of -99999, or neither price above 0, falls to the last branch,
                // which shows no price and draws the cell opaque like the counted case.
                if (currentCellPaletteDict.coins > 0 && currentCellPaletteDict.userPaletteCount != -99999)
                {
                    imageCoins.enabled = true;
                    imageGems.enabled = false;

                    priceBase.text = currentCellPaletteDict.coins.ToString();
                }
                else if (currentCellPaletteDict.gems > 0 && currentCellPaletteDict.userPaletteCount != -99999)
                {
                    imageCoins.enabled = false;
                    imageGems.enabled = true;

                    priceBase.text = currentCellPaletteDict.gems.ToString();
                }
                else
                {
                    imageCoins.enabled = false;
                    imageGems.enabled = false;

                    priceBase.text = string.Empty;

                    imgPanel.color = Color.white;
                    foreach (GameObject color in colors)
                    {
                        Outline outline = color.GetComponent<Outline>();
                        outline.effectColor = Color.black;
                        Image img = color.GetComponent<Image>();
                        Color col = img.color;
                        col.a = 1f;
                        img.color = col;
                    }
                }
            }

            // Takes whatever sprite the palette holds, so makeSprite must have run for the preview
            // to appear.
            imgBase.sprite = currentCellPaletteDict.sprite;
        }
    }

    private CellPaletteDict currentCellPaletteDict;
    private GameObject box;

    /// <summary>
    /// The index and preview sprite are copied into the store before the type check. Only a
    /// "CellPalette" cell also stores its palette and broadcasts the event.
    /// </summary>
    public void onButtonClick()
    {
        FirebaseManager firebase = FindObjectOfType<FirebaseManager>();
        CellPaletteStore cellStore = firebase.GetComponent<CellPaletteStore>();

        cellStore.selectedCellIdx = currentIdx;
        cellStore.selectedCellSprite = this.imgBase.sprite;

        if (currentType.Equals("CellPalette"))
        {
            cellStore.selectedType = "CellPalette";
            cellStore.selectedCellPaletteDict = currentCellPaletteDict;

            PlayMakerFSM cellFsm = firebase.GetComponent<PlayMakerFSM>();
            cellFsm.Fsm.BroadcastEvent("CELL_PALETTE_SELECTED", false);
        }
    }
}
