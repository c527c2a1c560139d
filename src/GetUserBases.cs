/*
 * Fetches the bases a user owns from user-bases/<userId> and rebuilds the bases list of the
 * GameDataStore on the FirebaseManager object. Each child becomes a UserBaseDict holding its key
 * and count. dataFoundEvent fires after every child is added; a faulted or canceled read, or a
 * missing node, fires failureEvent.
 */
using UnityEngine;
using HutongGames.PlayMaker;
using System;
using Firebase.Database;
using Firebase;
using UnityEngine.UI;

[ActionCategoryAttribute("Teltetra Firebase")]
public class GetUserBases : FsmStateAction
{
    private GameDataStore gameDataStore;

    public FsmString userId;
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
            // Cleared before the request is sent, so the list is empty while waiting and stays
            // empty after any failure, including a user with no node at this path.
            this.gameDataStore.bases.Clear();
            FirebaseDatabase.DefaultInstance
                .GetReference("user-bases/" + this.userId.Value.ToString())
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
                            foreach (DataSnapshot dtlSnapshot in snapshot.Children)
                            {
                                UserBaseDict userBase = new UserBaseDict();
                                userBase.key = dtlSnapshot.Key.ToString();
                                // count must be present and numeric; a bad child stops the loop,
                                // leaving the entries before it in the list.
                                userBase.count = System.Convert.ToInt32(dtlSnapshot.Child("count").Value.ToString());

                                this.gameDataStore.bases.Add(userBase);
                            }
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
            // Only errors raised while clearing the list or starting the request land here; the
            // callback's own errors happen later.
            this.OnFailure(e.ToString());
        }
    }

    private void OnDataFound()
    {       
        Debug.Log("GetUserBases::OnDataFound");
        this.Fsm.Event(this.dataFoundEvent);
    }

    private void OnFailure(string err)
    {        
        Debug.Log("GetUserBases::OnFailure " + err.ToString());
        this.Fsm.Event(this.failureEvent);
    }


}
