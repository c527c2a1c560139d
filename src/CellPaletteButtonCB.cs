/*
 * Handles clicks on a palette colour button. It looks up the player's ownership of the button's
 * palette. When the palette may be used, it sets the editor's selected colour from the button
 * image and broadcasts PALETTE_BUTTON_CLICK to the FSM on the FirebaseManager object. A count of
 * -99999 stands for an unlimited palette.
 */
using UnityEngine;
using UnityEngine.UI;

public class CellPaletteButtonCB : MonoBehaviour
{
    public string paletteKey;
    public Image img;
    public GameObject paletteParent;
    /// <summary>
    /// Name of the palette last matched by key in a click handler.
    /// </summary>
    string colorName;

    // Start is called before the first frame update
    void Start()
    {
        
    }

    public void onRecentButtonClick(){
        Debug.Log("CellPaletteButtonCB::onButtonClick key:" + paletteKey);

        FirebaseManager firebaseManager = GameObject.FindObjectOfType<FirebaseManager>();
        GameDataStore gameDataStore = firebaseManager.GetComponent<GameDataStore>();
        EditorContext editorContext = firebaseManager.GetComponent<EditorContext>();
        CellPaletteStore cellPaletteStore = firebaseManager.GetComponent<CellPaletteStore>();

        UserPaletteDict userPaletteDict = gameDataStore.isPaletteUserOwned(paletteKey);

        // Records the name of the palette whose key matches; with duplicate keys the last match
        // wins.
        foreach (CellPaletteDict cellPaletteDict in cellPaletteStore.cells) {
            if (cellPaletteDict.key == paletteKey) {
                colorName = cellPaletteDict.name;
            }
        }

        bool isValid = false;

        // Unlike onButtonClick, a count of 0 passes here; an unowned palette or any other negative
        // count does nothing.
        if (userPaletteDict != null && (userPaletteDict.count >= 0 || userPaletteDict.count == -99999)){
            isValid = true;
        }

        if (isValid){
            editorContext.selectedColor = img.color;
            
            PlayMakerFSM brush = firebaseManager.GetComponent<PlayMakerFSM>();
            brush.Fsm.BroadcastEvent("PALETTE_BUTTON_CLICK");
        }
    }

    public void onButtonClick(){
        Debug.Log("CellPaletteButtonCB::onButtonClick key:" + paletteKey);

        FirebaseManager firebaseManager = GameObject.FindObjectOfType<FirebaseManager>();
        CellPaletteStore cellPaletteStore = firebaseManager.GetComponent<CellPaletteStore>();
        GameDataStore gameDataStore = firebaseManager.GetComponent<GameDataStore>();
        EditorContext editorContext = firebaseManager.GetComponent<EditorContext>();

        UserPaletteDict userPaletteDict = gameDataStore.isPaletteUserOwned(paletteKey);

        foreach (CellPaletteDict cellPaletteDict in cellPaletteStore.cells) {
            if (cellPaletteDict.key == paletteKey) {
                colorName = cellPaletteDict.name;
            }
        }

        // Not owned, empty or a negative count other than -99999: the click goes to the parent
        // palette scroll when one is set, and otherwise the colour is selected anyway.
        if (userPaletteDict == null || userPaletteDict.count == 0 || (userPaletteDict.count != -99999 && userPaletteDict.count < 0)){ //not owned or nothing left
            Debug.Log("yo upd is null or zero what are you trying to do");
            if (paletteParent != null){
                Debug.Log("upd paletteparentgameobject not null, can clik");
                paletteParent.GetComponent<CellPaletteScrollCB>().onButtonClick();
            }else{
                Debug.Log("upd paletteParent is NULL so... click nothing? idk");
                editorContext.selectedColor = img.color;

                PlayMakerFSM brush = firebaseManager.GetComponent<PlayMakerFSM>();
                brush.Fsm.BroadcastEvent("PALETTE_BUTTON_CLICK");
            }
        }else{

            bool isValid = false;

            // In this branch the count is positive or -99999, e.g. 5, so the check passes and the
            // colour is applied.
            if (userPaletteDict.count >= 0 || userPaletteDict.count == -99999){ //unlimited palettes or non-zero count
                isValid = true;
            }

            if (isValid){
                editorContext.selectedColor = img.color;
                
                PlayMakerFSM brush = firebaseManager.GetComponent<PlayMakerFSM>();
                brush.Fsm.BroadcastEvent("PALETTE_BUTTON_CLICK");
            }
        } 
    }
}
