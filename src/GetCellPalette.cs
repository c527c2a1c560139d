/*
 * Loads every palette under game-palettes into the CellPaletteStore on gameObjectWithStore. Each
 * child becomes a CellPaletteDict with its prices, name, description, raw color string, parsed
 * Color list, pixel values and sprite. Ownership counts come from the GameDataStore on the same
 * object through isPaletteUserOwned. The task continuation clears and refills the list and then
 * raises baseFoundEvent. It raises failureEvent instead for a faulted or canceled read, an absent
 * node or any child that fails to parse.
 */
using UnityEngine;
using HutongGames.PlayMaker;
using System;
using Firebase.Database;
using Firebase;
using UnityEngine.UI;

[ActionCategoryAttribute("Teltetra Firebase")]
public class GetCellPalette : FsmStateAction
{
    public FsmGameObject gameObjectWithStore;
    private CellPaletteStore cellPaletteStore;
    private GameDataStore gameDataStore;
   
    public FsmEvent baseFoundEvent;
    public FsmEvent failureEvent;

    [UIHint(UIHint.Variable)]
    public FsmString errorMessage;

    [UIHint(UIHint.Variable)]
    public FsmInt errorCode;


    public override void OnEnter()
    {
        // Both components must sit on gameObjectWithStore; the store lists are touched only once
        // the read succeeds.
        cellPaletteStore = gameObjectWithStore.Value.GetComponent<CellPaletteStore>();
        gameDataStore = gameObjectWithStore.Value.GetComponent<GameDataStore>();

        this.getPalette();
    }

    private void getPalette()
    {


        FirebaseDatabase.DefaultInstance
            .GetReference("game-palettes")            
            .GetValueAsync().ContinueWith(task => MainThread.Run(() =>
            {
                if (task.IsFaulted)
                {
                    OnFailure(task.Exception.ToString());
                }
                else if (task.IsCompletedSuccessfully)
                {
                    DataSnapshot snapshot = task.Result;
                    if (snapshot.Value != null)
                    {
                        try
                        {
                        // Clearing happens inside the try after a non-empty result, so a failed
                        // read keeps the old list and a child that throws leaves only the palettes
                        // added before it.
                        cellPaletteStore.cells.Clear();

                        foreach (DataSnapshot dtlSnapshot in snapshot.Children)
                        {                            
                            long uploaded = System.Convert.ToInt64(dtlSnapshot.Child("uploaded").Value.ToString());
                            int size = System.Convert.ToInt32(dtlSnapshot.Child("size").Value.ToString());
                            int coins = System.Convert.ToInt32(dtlSnapshot.Child("coins").Value.ToString());
                            int gems = System.Convert.ToInt32(dtlSnapshot.Child("gems").Value.ToString());
                            int quantity = System.Convert.ToInt32(dtlSnapshot.Child("quantity").Value.ToString());                            
                            string name = dtlSnapshot.Child("name").Value.ToString();
                            // desc and colors are required here along with the numeric fields;
                            // colors is kept raw in colorStr and parsed again below into Color
                            // values.
                            string desc = dtlSnapshot.Child("desc").Value.ToString();
                            string colors = dtlSnapshot.Child("colors").Value.ToString();

                            CellPaletteDict cell = new CellPaletteDict();
                            cell.key = dtlSnapshot.Key;
                            cell.size = size;
                            cell.uploaded = uploaded;
                            cell.coins = coins;
                            cell.gems = gems;
                            cell.quantity = quantity;
                            cell.name = name;
                            cell.desc = desc;
                            cell.colorStr = colors;
                            //// Image data             
                            string image = string.Empty;
                            if (dtlSnapshot.Child("image") != null &&
                                dtlSnapshot.Child("image").Value != null)
                            {
                                image = dtlSnapshot.Child("image").Value.ToString();
                                // Each comma-separated part must parse as an integer; an empty
                                // part, as from a trailing comma, throws and fails the whole load.
                                string[] imageParts = image.Split(',');
                                foreach (string imagePart in imageParts)
                                {
                                    cell.layerImage.Add(System.Convert.ToInt32(imagePart));
                                }
                            }
                                                        
                            string layerColors = string.Empty;
                            if (dtlSnapshot.Child("colors") != null &&
                                dtlSnapshot.Child("colors").Value != null)
                            {
                                layerColors = dtlSnapshot.Child("colors").Value.ToString();
                                // colors holds ';'-separated items of "r,g,b" in 0-255, each
                                // divided by 255, so "255,128,0" gives (1, about 0.502, 0). An
                                // item that does not start with three integers, such as the empty
                                // one after a trailing ';', throws; parts beyond the third are
                                // ignored.
                                string[] colorItems = layerColors.Split(';');

                                foreach (string colorItem in colorItems)
                                {
                                    string[] rgb = colorItem.Split(',');
                                    int r = System.Convert.ToInt32(rgb[0]);
                                    int g = System.Convert.ToInt32(rgb[1]);
                                    int b = System.Convert.ToInt32(rgb[2]);
                                    // The three-argument Color constructor sets alpha to 1, so
                                    // every palette color is opaque.
                                    cell.colors.Add(new Color(r / 255f, g / 255f, b / 255f));

                                }

                            }
                            
                            //// Sprite data
                            cell.makeSprite();

                            //// default
                            cell.userPaletteCount = 0;

                            //// check if user had this color
                            UserPaletteDict userPalette = gameDataStore.isPaletteUserOwned(dtlSnapshot.Key);
                            // A null result keeps userPaletteCount at 0; an owned palette takes
                            // its stored count.
                            if ( userPalette != null)
                            {

                                cell.userPaletteCount = userPalette.count;
                            }

                            // Added only after colors, sprite and count are set, so this loop
                            // never adds a partly built entry.
                            cellPaletteStore.cells.Add(cell);
                        }

                        this.OnBaseFound();
                        }
                        catch (System.Exception e)
                        {
                            // A palette lacking a field or with a value that is not a number
                            OnFailure(e.ToString());
                        }
                    }
                    else
                    {
                        // An absent game-palettes node leaves the store as it was and fires
                        // failureEvent with an empty message.
                        OnFailure(string.Empty);
                    }

                }
                else
                {
                    OnFailure("Operation was canceled");
                }

            }));
    }

    private void OnBaseFound()
    {       
        Debug.Log("GetCellPalette::OnBaseFound");
        this.Fsm.Event(this.baseFoundEvent);
    }

    private void OnFailure(string err)
    {        
        Debug.Log("GetCellPalette::OnFailure " + err.ToString());
        this.Fsm.Event(this.failureEvent);
    }

}
