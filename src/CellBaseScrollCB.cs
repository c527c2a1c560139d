/*
 * Fills one reusable scroll cell for a given list index and turns its toggle into the shared
 * selection held by CellBaseStore. ScrollCellIndex maps the index onto a layout of four parts.
 * First comes a four-cell in-progress header, then the player's drafts padded to whole rows of
 * four, then a four-cell base header, then the shop's cell bases. It shows or hides the hint,
 * name, image and price parts to match. It keeps the chosen index, type and data so that
 * onToggleValidChanged can later copy them into the store and broadcast a PlayMaker event to the
 * FSM on the FirebaseManager object.
 */
using UnityEngine;
using UnityEngine.UI;
using System;

public class CellBaseScrollCB : MonoBehaviour
{
    public LayoutElement layoutElement;
    public GameObject hintBasePanel;
    public GameObject hintInProgressPanel;
    public GameObject infoPanel;
    public Image imgBase;
    public Text nameBase;
    public Text priceBase;
    public Image imageCoins;
    public Image imageGems;
    public Text userBaseCount;
    /// <summary>
    /// Index last passed to ScrollCellIndex; copied into the store as selectedCellIdx when the
    /// toggle turns on.
    /// </summary>
    private int currentIdx;
    public Toggle toggle;
    /// <summary>
    /// Holds "CellBase", "UserDraft", or empty for header and padding slots; it decides which event
    /// onToggleValidChanged broadcasts.
    /// </summary>
    private string currentType;
    private CellBaseDict currentCellBaseDict;
    private UserDraftDict currentUserDraftDict;

    /// <summary>
    /// With no drafts both in-progress bounds stay -1, so neither of the first two ranges can match
    /// a non-negative index and the layout starts with the base header at 0; for example index 6
    /// then shows cells[2].
    /// </summary>
    private void ScrollCellIndex(int idx)
    {
        FirebaseManager firebaseManager = GameObject.FindObjectOfType<FirebaseManager>();
        CellBaseStore cellBaseStore = firebaseManager.GetComponent<CellBaseStore>();
        GameDataStore gameDataStore = firebaseManager.GetComponent<GameDataStore>();
        currentIdx = idx;

        int draftsInProgressPos = -1;
        int draftsInProgressEndPos = -1;

        int draftsBasePos = -1;
        int draftsBaseEndPos = -1;

        int draftsPos = -1;
        int draftsEndPos = -1;

        if (gameDataStore.drafts.Count > 0){
            int rows = (gameDataStore.drafts.Count + 3) / 4;

            draftsInProgressPos = 0;
            draftsInProgressEndPos = draftsInProgressPos + 4;

            // The base header comes after the 4-cell header plus the draft rows of 4, rounded up.
            // For example, 5 or 7 drafts take 2 rows and put the header at 12; 3 drafts take 1 row.
            draftsBasePos = 4 + (rows * 4);
            draftsBaseEndPos = draftsBasePos + 4;
        }else{
            draftsBasePos = 0 ;
            draftsBaseEndPos = draftsBasePos + 4;
        }

        // Header row for drafts in progress: only its first slot shows the hint, the other three
        // stay blank.
        if (idx >= draftsInProgressPos && idx < draftsInProgressEndPos){
            if (idx == draftsInProgressPos){
                hintInProgressPanel.SetActive(true);
            }else{
                hintInProgressPanel.SetActive(false);
            }
            infoPanel.SetActive(false);
            hintBasePanel.SetActive(false);
            currentType = String.Empty;
        }

        if (idx >= draftsInProgressEndPos && idx < draftsBasePos){
            hintInProgressPanel.SetActive(false);
            hintBasePanel.SetActive(false);

            priceBase.enabled = false;
            imageCoins.enabled = false;
            imageGems.enabled = false;
            userBaseCount.enabled = false;

            // Offset into drafts; with 5 drafts the block runs from 4 to 11, so index 9 gives
            // offset 5, which is past the list and leaves a blank padding slot.
            int tempPos = idx - draftsInProgressEndPos;

            if (tempPos < gameDataStore.drafts.Count){
                UserDraftDict userDraftDict = gameDataStore.drafts[tempPos];

                currentUserDraftDict = userDraftDict;
                currentType = "UserDraft";

                nameBase.text = currentUserDraftDict.name;

                imgBase.sprite = userDraftDict.sprite;
                RectTransform imageRectTransform = imgBase.gameObject.GetComponent<RectTransform>();
                // The image is drawn at twice the draft size in each direction, e.g. size 16 gives
                // a 32 by 32 rect.
                imageRectTransform.sizeDelta = new Vector2(currentUserDraftDict.size * 2, currentUserDraftDict.size * 2);

                infoPanel.SetActive(true);
            }else{
                infoPanel.SetActive(false);
                currentType = String.Empty;
            }
        }

        if (idx >= draftsBasePos && idx < draftsBaseEndPos){
            if (idx == draftsBasePos){
                hintBasePanel.SetActive(true);
            }else{
                hintBasePanel.SetActive(false);
            }
            infoPanel.SetActive(false);
            hintInProgressPanel.SetActive(false);
            currentType = String.Empty;
        }

        // Everything after the base header maps straight onto cellBaseStore.cells; with 5 drafts
        // the header ends at 16, so index 16 shows cells[0].
        if (idx >= draftsBaseEndPos){
            hintInProgressPanel.SetActive(false);
            hintBasePanel.SetActive(false);
            infoPanel.SetActive(true);
            int tempIdx = idx - draftsBaseEndPos;
            CellBaseDict cellBaseDict = cellBaseStore.cells[tempIdx];
            currentCellBaseDict = cellBaseDict;
            currentType = "CellBase";

            FirebaseImage firebaseImg = imgBase.GetComponent<FirebaseImage>();

            nameBase.text = currentCellBaseDict.name;
            imgBase.enabled = true;
            // Owned copies take priority over price, e.g. a count of 3 shows "3 Left"; otherwise
            // coins are shown when above zero and gems in every other case, even when gems is 0.
            if (currentCellBaseDict.userBaseCount > 0){
                priceBase.enabled = false;
                imageCoins.enabled = false;
                imageGems.enabled = false;
                userBaseCount.enabled = true;
                userBaseCount.text = (currentCellBaseDict.userBaseCount).ToString() + " Left";
            }else{
                priceBase.enabled = true;
                userBaseCount.enabled = false;
                if (currentCellBaseDict.coins > 0){
                    imageCoins.enabled = true;
                    imageGems.enabled = false;
                    priceBase.text = (currentCellBaseDict.coins).ToString();
                }else{
                    imageCoins.enabled = false;
                    imageGems.enabled = true;
                    priceBase.text = (currentCellBaseDict.gems).ToString();
                }
            }
            
            imgBase.sprite = currentCellBaseDict.sprite;
            imgBase.rectTransform.sizeDelta = new Vector2(currentCellBaseDict.size*2,currentCellBaseDict.size*2);
        }
    }

    /// <summary>
    /// Keeps at most one selected toggle across all cells: the previously stored toggle is switched
    /// off before this one is recorded.
    /// </summary>
    public void onToggleValidChanged(){ //ui action
        FirebaseManager firebaseManager = GameObject.FindObjectOfType<FirebaseManager>();
        CellBaseStore cellBaseStore = firebaseManager.GetComponent<CellBaseStore>();
        if (cellBaseStore.selectedCellToggle){
            cellBaseStore.selectedCellToggle.isOn = false;
        }

        // Header and padding cells leave currentType empty, so turning them on records the index
        // and sprite but broadcasts no event and leaves selectedType and both data fields as they
        // were.
        if (toggle.isOn){
            cellBaseStore.selectedCellToggle = toggle;
            cellBaseStore.selectedCellIdx = currentIdx;
            cellBaseStore.selectedCellSprite = imgBase.sprite;

            if (currentType.Equals("CellBase")){
                cellBaseStore.selectedType = "CellBase";
                cellBaseStore.selectedCellBaseDict = currentCellBaseDict;
                cellBaseStore.selectedUserDraftDict = null;
                PlayMakerFSM brush = firebaseManager.GetComponent<PlayMakerFSM>();
                brush.Fsm.BroadcastEvent("CELL_BASE_SELECTED");
            } else if (currentType.Equals("UserDraft")){
                cellBaseStore.selectedType = "UserDraft";
                cellBaseStore.selectedCellBaseDict = null;
                cellBaseStore.selectedUserDraftDict = currentUserDraftDict;
                PlayMakerFSM brush = firebaseManager.GetComponent<PlayMakerFSM>();
                brush.Fsm.BroadcastEvent("USER_DRAFT_SELECTED");
            }
        }else{
            // Switching off resets every selection field to its empty value (-1, null or empty
            // string) before the matching unselected event is sent.
            cellBaseStore.selectedCellToggle = null;
            cellBaseStore.selectedCellIdx = -1;
            cellBaseStore.selectedCellSprite = null;
            cellBaseStore.selectedType = String.Empty;
            cellBaseStore.selectedCellBaseDict = null;
            cellBaseStore.selectedUserDraftDict = null;
            if (currentType.Equals("CellBase")){
                PlayMakerFSM brush = firebaseManager.GetComponent<PlayMakerFSM>();
                brush.Fsm.BroadcastEvent("CELL_BASE_UNSELECTED");
            } else if (currentType.Equals("UserDraft")){
                PlayMakerFSM brush = firebaseManager.GetComponent<PlayMakerFSM>();
                brush.Fsm.BroadcastEvent("USER_DRAFT_UNSELECTED");
            }
        }
    }
}
