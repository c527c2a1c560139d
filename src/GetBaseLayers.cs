/*
 * Reads one base's layer record from the Realtime Database at game-layers/<baseId>, copies seven
 * child values into FSM string variables, and builds a default palette string from the record's
 * size. OnEnter resolves a GameDataStore from the FirebaseManager object and then starts the read.
 * The answer arrives through the task continuation. That continuation raises dataFoundEvent only
 * after every variable is written, and failureEvent for a faulted or canceled read, a missing node
 * or an unreadable child.
 */
using UnityEngine;
using HutongGames.PlayMaker;
using System;
using Firebase.Database;
using Firebase;
using UnityEngine.UI;

[ActionCategory("Teltetra Firebase")]
public class GetBaseLayers : FsmStateAction
{
    private GameDataStore gameDataStore;

    public FsmString baseId;
    public FsmString layerBase;
    public FsmString layerOutline;
    public FsmString layerEyes;
    public FsmString layerMain;
    public FsmString layerShadow;
    public FsmString layerPattern1;
    public FsmString layerPattern2;
    public FsmString layerPalette;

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
            // The surrounding try only sees errors raised while the request is built and started,
            // such as a null baseId value; anything thrown in the callback happens later and is
            // handled by the inner try.
            FirebaseDatabase.DefaultInstance
                .GetReference("game-layers/" + this.baseId.Value.ToString())
                .GetValueAsync().ContinueWith(task => MainThread.Run(() =>
                {
                    // Faulted and canceled results both end in the failure event, so the
                    // state never hangs waiting; either way the state hears on the main thread.
                    if (task.IsFaulted)
                    {
                        OnFailure(task.Exception.ToString());
                    }
                    else if (task.IsCompletedSuccessfully)
                    {
                        DataSnapshot snapshot = task.Result;
                        // A null Value means nothing is stored at the path, which ends in
                        // failureEvent with an empty message.
                        if (snapshot.Value != null)
                        {
                            try
                            {
                            /// found
                            this.layerBase.Value = snapshot.Child("0base").Value.ToString();
                            // Writes are not rolled back: if a later child is missing, layerBase
                            // and every variable before the failing line keep their new values
                            // when failureEvent fires.
                            this.layerOutline.Value = snapshot.Child("0outline").Value.ToString();
                            this.layerEyes.Value = snapshot.Child("1eyes").Value.ToString();
                            this.layerMain.Value = snapshot.Child("1main").Value.ToString();
                            this.layerShadow.Value = snapshot.Child("1shadow").Value.ToString();
                            this.layerPattern1.Value = snapshot.Child("2pattern1").Value.ToString();
                            this.layerPattern2.Value = snapshot.Child("2pattern2").Value.ToString();
                            // A missing child makes Value null and ToString throw; the catch below
                            // turns that into the failure event.
                            int size = System.Convert.ToInt32(snapshot.Child("size").Value.ToString());

                            // create default palette
                            string defaultPalette = GameConfig.freePaletteKey;
                            // Builds size*size comma-joined copies of the free palette key, one
                            // per cell: size 2 runs i = 1..3 and appends three times to the first
                            // copy, for four keys in all; size 0, 1 or a negative size leaves a
                            // single key.
                            for (int i = 1; i < size * size; i++)
                            {
                                defaultPalette = defaultPalette + "," + GameConfig.freePaletteKey;
                            }
                            this.layerPalette.Value = defaultPalette;

                            // Raised last, after layerPalette is set, so listeners see every
                            // variable filled.
                            this.OnDataFound();
                            }
                            catch (Exception e)
                            {
                                this.OnFailure(e.ToString());
                            }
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
        Debug.Log("GetBaseLayers::OnDataFound");
        this.Fsm.Event(this.dataFoundEvent);
    }

    private void OnFailure(string err)
    {        
        Debug.Log("GetBaseLayers::OnFailure " + err.ToString());
        this.Fsm.Event(this.failureEvent);
    }


}
