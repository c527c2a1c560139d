/*
 * Reads the user's coin and gem balance from bank/<userId> and writes both into the GameDataStore
 * on the FirebaseManager object. It then passes them to DBUserMgr.Instance.UpdateCoinGem and
 * mirrors them into the gems and coins FSM variables before raising dataFoundEvent. A faulted or
 * canceled read, or a missing node, raises failureEvent.
 */
using UnityEngine;
using HutongGames.PlayMaker;
using System;
using Firebase.Database;
using Firebase;
using UnityEngine.UI;

[ActionCategoryAttribute("Teltetra Firebase")]
public class GetGameData : FsmStateAction
{
    private GameDataStore gameDataStore;

    public FsmString userId;
    public FsmInt gems;
    public FsmInt coins;
    public FsmEvent dataFoundEvent;
    public FsmEvent failureEvent;

    [UIHint(UIHint.Variable)]
    public FsmString errorMessage;

    [UIHint(UIHint.Variable)]
    public FsmInt errorCode;
    

    public override void OnEnter()
    {
        FirebaseManager firebaseManager = FindObjectOfType<FirebaseManager>();
        this.gameDataStore = firebaseManager.GetComponent<GameDataStore>();
               

        this.getGameData();
    }

    private void getGameData()
    {
        try
        {
            // The catch covers only building and starting the request, such as a null userId
            // value; the callback runs later, outside it.
            FirebaseDatabase.DefaultInstance
                .GetReference("bank/" + this.userId.Value.ToString())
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
                            /// found
                            this.gameDataStore.gems = System.Convert.ToInt32(snapshot.Child("gems").Value.ToString());
                            this.gameDataStore.coins = System.Convert.ToInt32(snapshot.Child("coins").Value.ToString());
                            // The argument order is coins then gems, the reverse of the reads
                            // above.
                            DBUserMgr.Instance.UpdateCoinGem(this.gameDataStore.coins, this.gameDataStore.gems);
                            // The FSM variables copy the store after it is set, so both hold the
                            // same values when dataFoundEvent fires.
                            this.gems.Value = this.gameDataStore.gems;
                            this.coins.Value = this.gameDataStore.coins;

                            this.OnDataFound();

                        }
                        else
                        {
                            this.OnFailure(string.Empty);
                        }

                    }
                    else
                    {
                        OnFailure("Operation was canceled");
                    }

                }));
        }
        catch (Exception e)
        {
            this.OnFailure(e.ToString());
        }
    }

    private void OnDataFound()
    {       
        Debug.Log("GetGameData::OnDataFound");
        this.Fsm.Event(this.dataFoundEvent);
    }

    private void OnFailure(string err)
    {        
        Debug.Log("GetGameData::OnFailure " + err.ToString());
        this.Fsm.Event(this.failureEvent);
    }


}
