/*
 * Loads a user's saved drafts from user-drafts/<userId> into the drafts list of the GameDataStore
 * on the FirebaseManager object. Each child becomes a UserDraftDict with its base id, name and
 * size, up to three integer layers parsed from comma-separated strings, and a list of palette
 * strings. Its sprite is built once all of these are set. dataFoundEvent fires after every draft
 * is added; a faulted or canceled read, or a missing node, fires failureEvent.
 */
using HutongGames.PlayMaker;
using System;
using Firebase.Database;
using UnityEngine;

[ActionCategoryAttribute("Teltetra Firebase")]
public class GetUserDrafts : FsmStateAction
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
            // Cleared before the request goes out, so on any failure the list stays empty rather
            // than holding drafts from an earlier load.
            this.gameDataStore.drafts.Clear();
            FirebaseDatabase.DefaultInstance
                .GetReference("user-drafts/" + this.userId.Value.ToString())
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
                            // Drafts are added in the order the snapshot lists its children.
                            foreach (DataSnapshot dtlSnapshot in snapshot.Children)
                            {
                                UserDraftDict userDraft = new UserDraftDict();
                                userDraft.key = dtlSnapshot.Key.ToString();
                                // base, name and size are required on every draft; a missing or
                                // non-numeric one throws inside the callback, leaving the drafts
                                // added before it in the list.
                                userDraft.baseId = dtlSnapshot.Child("base").Value.ToString();
                                userDraft.name = dtlSnapshot.Child("name").Value.ToString();
                                userDraft.size = System.Convert.ToInt32(dtlSnapshot.Child("size").Value.ToString());
                                // The three integer layers are emptied before filling; a layer
                                // child that is absent stays empty rather than failing the draft.
                                userDraft.layerBase.Clear();
                                userDraft.layerEyes.Clear();
                                userDraft.layerOutline.Clear();

                                string layerBase = string.Empty;
                                // Each layer string holds comma-separated integers, so "3,0,7"
                                // adds 3, 0 and 7; an empty part throws.
                                if (dtlSnapshot.Child("layer0-base") != null &&
                                    dtlSnapshot.Child("layer0-base").Value != null)
                                {
                                    layerBase = dtlSnapshot.Child("layer0-base").Value.ToString();
                                    string[] layerBaseParts = layerBase.Split(',');
                                    foreach (string part in layerBaseParts)
                                    {
                                        userDraft.layerBase.Add(System.Convert.ToInt32(part));
                                    }
                                }

                                string layerEye = string.Empty;
                                if (dtlSnapshot.Child("layer1-eyes") != null &&
                                    dtlSnapshot.Child("layer1-eyes").Value != null)
                                {
                                    layerEye = dtlSnapshot.Child("layer1-eyes").Value.ToString();
                                    string[] layerEyeParts = layerEye.Split(',');
                                    foreach (string part in layerEyeParts)
                                    {                                        
                                        userDraft.layerEyes.Add(System.Convert.ToInt32(part));
                                    }
                                }

                                string layerOutline = string.Empty;
                                if (dtlSnapshot.Child("layer0-outline") != null &&
                                    dtlSnapshot.Child("layer0-outline").Value != null)
                                {
                                    layerOutline = dtlSnapshot.Child("layer0-outline").Value.ToString();
                                    string[] layerOutlineParts = layerOutline.Split(',');
                                    foreach (string part in layerOutlineParts)
                                    {
                                        userDraft.layerOutline.Add(System.Convert.ToInt32(part));
                                    }
                                }

                                string layerPalette = string.Empty;
                                if (dtlSnapshot.Child("layer-palette") != null &&
                                    dtlSnapshot.Child("layer-palette").Value != null)
                                {
                                    // Palette parts stay strings with no conversion, the same
                                    // comma-joined form as the default palette GetBaseLayers
                                    // writes into layerPalette.
                                    layerPalette = dtlSnapshot.Child("layer-palette").Value.ToString();
                                    string[] layerPaletteParts = layerPalette.Split(',');
                                    foreach (string part in layerPaletteParts)
                                    {
                                        userDraft.layerPalette.Add(part);
                                    }
                                }

                                // makeSprite runs after every layer is filled and the draft is
                                // added only after that, so this loop never adds a half-built
                                // draft.
                                userDraft.makeSprite();
                                this.gameDataStore.drafts.Add(userDraft);
                            }
                            
                            this.OnDataFound();

                        }
                        else
                        {
                            // A user with no drafts node ends here, leaving drafts empty and
                            // firing failureEvent rather than dataFoundEvent.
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
            // Catches only errors from clearing the list or starting the request; the callback
            // runs later, outside this try.
            this.OnFailure(e.ToString());
        }
    }

    private void OnDataFound()
    {
        Debug.Log("GetUserDrafts::OnDataFound");
        this.Fsm.Event(this.dataFoundEvent);
    }

    private void OnFailure(string err)
    {
        Debug.Log("GetUserDrafts::OnFailure " + err.ToString());
        this.Fsm.Event(this.failureEvent);
    }


}
