/*
 * Loads the whole game-bases catalogue from the Realtime Database into the CellBaseStore on
 * gameObjectWithStore. Each child node becomes a CellBaseDict with its prices, quantity, name,
 * pixel values and sprite. Each entry's userBaseCount comes from the GameDataStore on the same
 * object, the component type whose bases list GetUserBases fills, so those counts reflect what
 * that store holds when this callback runs. baseFoundEvent fires once, after every child is added;
 * a faulted or canceled read, an absent catalogue or a bad child fires failureEvent instead.
 */
using UnityEngine;
using HutongGames.PlayMaker;
using System;
using Firebase.Database;
using Firebase;
using UnityEngine.UI;

[ActionCategoryAttribute("Teltetra Firebase")]
public class GetCellBase : FsmStateAction
{
    public FsmGameObject gameObjectWithStore;
    private CellBaseStore cellBaseStore;
    private GameDataStore gameDataStore;

    public FsmEvent baseFoundEvent;
    public FsmEvent failureEvent;

    [UIHint(UIHint.Variable)]
    public FsmString errorMessage;

    [UIHint(UIHint.Variable)]
    public FsmInt errorCode;
    

    public override void OnEnter()
    {
        // gameObjectWithStore must carry both components; both are used only inside the callback.
        cellBaseStore = gameObjectWithStore.Value.GetComponent<CellBaseStore>();
        gameDataStore = gameObjectWithStore.Value.GetComponent<GameDataStore>();

        this.getBase();
    }

    private void getBase()
    {
        FirebaseDatabase.DefaultInstance
            .GetReference("game-bases")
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
                        // The list is emptied only after a non-empty result arrives, so a failed
                        // or canceled read leaves the previous catalogue in place; a child that
                        // throws part-way leaves the entries added before it.
                        cellBaseStore.cells.Clear();
                        
                        foreach (DataSnapshot dtlSnapshot in snapshot.Children)
                        {
                            // uploaded, size, coins, gems, quantity and name are required on every
                            // child: a missing one makes Value null and ToString throw, and a
                            // non-numeric one makes Convert throw, either of which ends the load.
                            long uploaded = System.Convert.ToInt64(dtlSnapshot.Child("uploaded").Value.ToString());
                            int size = System.Convert.ToInt32(dtlSnapshot.Child("size").Value.ToString());
                            int coins = System.Convert.ToInt32(dtlSnapshot.Child("coins").Value.ToString());
                            int gems = System.Convert.ToInt32(dtlSnapshot.Child("gems").Value.ToString());
                            int quantity = System.Convert.ToInt32(dtlSnapshot.Child("quantity").Value.ToString());
                            string name = dtlSnapshot.Child("name").Value.ToString();

                            CellBaseDict cell = new CellBaseDict();
                            // The node key identifies the base and is matched against owned bases.
                            cell.key = dtlSnapshot.Key;
                            cell.uploaded = uploaded;
                            cell.size = size;
                            cell.coins = coins;
                            cell.gems = gems;
                            cell.quantity = quantity;
                            cell.name = name;
                            //// Image data             
                            string image = string.Empty;
                            if (dtlSnapshot.Child("image") != null &&
                                dtlSnapshot.Child("image").Value != null)
                            {
                                image = dtlSnapshot.Child("image").Value.ToString();
                                string[] imageParts = image.Split(',');

                                // Only sizes 32 and 64 are checked, against three values per
                                // pixel: 32*32*3 = 3072 and 64*64*3 = 12288 parts. A mismatch is
                                // only logged, and parsing goes ahead with whatever count arrived.
                                if (size == 32 && imageParts.Length != (32 * 32 * 3))
                                {
                                    Debug.LogError(string.Format("Maybe missing some RGB in {0}, the size or RGB[] is {1}",
                                        cell.name, imageParts.Length));
                                }
                                else if (size == 64 && imageParts.Length != (64 * 64 * 3))
                                {
                                    Debug.LogError(string.Format("Maybe missing some RGB in {0}, the size or RGB[] is {1}",
                                        cell.name, imageParts.Length));
                                }

                                // An empty part also throws, so "1,2," splits into three parts and
                                // fails on the last.
                                foreach (string imagePart in imageParts)
                                {
                                    // Any non-numeric part makes Convert throw and the whole load
                                    // fail.
                                    cell.layerImage.Add(System.Convert.ToInt32(imagePart));
                                }
                            }
                            //// Sprite data
                            cell.makeSprite();

                            //// default
                            cell.userBaseCount = 0;

                            //// check if user had this base
                            UserBaseDict userBase = gameDataStore.isBaseUserOwned(dtlSnapshot.Key);
                            // Only an owned base copies its count; an unowned one keeps the 0 set
                            // just above.
                            if (userBase != null)
                            {
                                cell.userBaseCount = userBase.count;
                            }

                            // The entry is added only once its image, sprite and count are set, so
                            // this loop never adds a half-built cell.
                            cellBaseStore.cells.Add(cell);
                        }

                        this.OnBaseFound();
                        }
                        catch (System.Exception e)
                        {
                            // A base lacking a field or with a part that is not a number
                            OnFailure(e.ToString());
                        }
                    }
                    else
                    {
                        // An absent game-bases node leaves the store untouched and ends in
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
        Debug.Log("GetCellBase::OnBaseFound");
        this.Fsm.Event(this.baseFoundEvent);
    }

    private void OnFailure(string err)
    {      
        Debug.Log("GetCellBase::OnFailure " + err.ToString());
        this.Fsm.Event(this.failureEvent);
    }


}
