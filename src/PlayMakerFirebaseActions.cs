/*
 * PlayMaker state actions that read or write player data, either in the Firebase Realtime Database
 * or in the GameDataStore found beside the FirebaseManager in the scene. Each action does its work
 * as soon as its state is entered and finishes by firing one of its FsmEvents, so the state
 * machine branches on the outcome. Database calls are asynchronous, and their continuations go
 * through MainThread.Run before they touch Unity objects, the local stores or the FSM. The
 * local-only actions wrap their work in try/catch and turn any exception into the failure event.
 */
using System;
using System.Collections.Generic;
using HutongGames.PlayMaker;
using UnityEngine;
using Firebase;
using Firebase.Auth;
using Firebase.Database;
using Firebase.Unity.Editor;

/// <summary>
/// Sets the stored count of one base for one user; the value written is quantity itself, so it
/// replaces any existing count rather than adding to it.
/// </summary>
[ActionCategory("Teltetra Firebase")]
public class AddBase : FsmStateAction
{
    [Tooltip("User Id for the account.")]
    public FsmString userId;
    public FsmString baseId;
    public FsmInt quantity;

    public FsmEvent succeedEvent;
    public FsmEvent failureEvent;

    [UIHint(UIHint.Variable)]
    public FsmString errorMessage;

    [UIHint(UIHint.Variable)]
    public FsmInt errorCode;

    public override void OnEnter()
    {
        doAddBase();
    }

    private void doAddBase()
    {
        Dictionary<string, object> childUpdates = new Dictionary<string, object>();
        // The key is a path from the root, so UpdateChildrenAsync writes only that leaf and leaves
        // sibling children under the user untouched. Example: userId u1, baseId b2 and quantity 3
        // set /user-bases/u1/b2/count to 3.
        childUpdates["/user-bases/" + userId.Value + "/" +  baseId.Value + "/count"] = quantity.Value;

        FirebaseDatabase.DefaultInstance
            .RootReference
            .UpdateChildrenAsync(childUpdates).ContinueWith(task => MainThread.Run(() => {
                if (task.IsFaulted)
                {
                    OnFailure(task.Exception.ToString());
                }
                else if (task.IsCompletedSuccessfully)
                {
                    OnAddBaseSucceed();
                }
                else
                {
                    // Reached when the task ended neither faulted nor successful, which for a Task
                    // means it was canceled.
                    OnFailure("Operation was canceled");
                }
            }));
    }

    private void OnAddBaseSucceed()
    {
        Debug.Log("AddBase::OnAddBaseSucceed");
        Fsm.Event(succeedEvent);
    }

    private void OnFailure(string err)
    {
        Debug.Log("AddBase::OnFailure: " + err);
        // The message shown to the user is fixed; the exception text only goes to the log.
        errorMessage.Value = "Base is not available";
        Fsm.Event(failureEvent);
    }
}

/// <summary>
/// Makes sure the editor has a current color: it takes the newest recent color if there is one,
/// otherwise seeds the recent list with a default entry keyed to the free palette.
/// </summary>
[ActionCategory("Teltetra Firebase")]
public class AddDefaultUserColor : FsmStateAction
{
    GameDataStore gameDataStore;
    EditorContext editorContext;
    CellPaletteStore cellPaletteStore;

    public FsmString userId;

    public FsmEvent dataFoundEvent;
    public FsmEvent failureEvent;

    [UIHint(UIHint.Variable)]
    public FsmString errorMessage;

    [UIHint(UIHint.Variable)]
    public FsmInt errorCode;

    string colorName;

    public override void OnEnter()
    {
        FirebaseManager firebasemanager = GameObject.FindObjectOfType<FirebaseManager>();
        cellPaletteStore = firebasemanager.GetComponent<CellPaletteStore>();
        gameDataStore = firebasemanager.GetComponent<GameDataStore>();
        editorContext = firebasemanager.GetComponent<EditorContext>();
        getGameData();
    }

    void getGameData()
    {
        try
        {
            // Looks up the palette cell whose key matches the newest recent color; colorName is
            // used only in the log, and if several cells match, the last one wins.
            foreach (CellPaletteDict cpd in cellPaletteStore.cells)
            {
                if (gameDataStore.recentColors.Count > 0 && cpd.key == gameDataStore.recentColors.First.Value.key)
                {
                    colorName = cpd.name;
                }
            }

            if (gameDataStore.recentColors.Count > 0)
            {
                editorContext.currentColor = gameDataStore.recentColors.First.Value.color;
            }
            else
            {
                // write default recent color and palette
                Color color = new Color(22f / 255, 152f / 255, 134f / 255);

                // The default RGB 22,152,134 is also one of the six colors AddDefaultUserPalette
                // puts into the free palette.
                RecentColorDict recentColor = new RecentColorDict();
                recentColor.key = GameConfig.freePaletteKey;
                recentColor.color = color;
                // AddFirst puts the entry at the head, so First.Value below reads this new entry.
                gameDataStore.recentColors.AddFirst(recentColor);

                editorContext.currentColor = gameDataStore.recentColors.First.Value.color;
            }

            OnDataFound();
        } catch (Exception e)
        {
            // Any exception here, for example from a missing store component, becomes the failure
            // event instead of escaping OnEnter.
            OnFailure(e.ToString());
        }
    }

    void OnDataFound()
    {
        Debug.Log("AddDefaultUserColor::OnDataFound, colorName is " + colorName);
        Fsm.Event(dataFoundEvent);
    }

    void OnFailure(string err)
    {
        Debug.Log("AddDefaultUserColor::OnFailure " + err);
        Fsm.Event(failureEvent);
    }
}

/// <summary>
/// Replaces the free palette in the local store with a fresh six-color default and keeps every
/// other palette; nothing is written to the database.
/// </summary>
[ActionCategory("Teltetra Firebase")]
public class AddDefaultUserPalette : FsmStateAction
{
    GameDataStore gameDataStore;
    EditorContext editorContext;

    public FsmString userId;

    public FsmEvent dataFoundEvent;
    public FsmEvent failureEvent;

    [UIHint(UIHint.Variable)]
    public FsmString errorMessage;

    [UIHint(UIHint.Variable)]
    public FsmInt errorCode;

    public override void OnEnter()
    {
        FirebaseManager firebasemanager = GameObject.FindObjectOfType<FirebaseManager>();
        gameDataStore = firebasemanager.GetComponent<GameDataStore>();
        editorContext = firebasemanager.GetComponent<EditorContext>();
        getGameData();
    }

    void getGameData()
    {
        try
        {
            List<UserPaletteDict> tempPalettes = new List<UserPaletteDict>();
            // Copies every palette except the one keyed by the free palette key, so running this
            // action again does not leave two free palettes.
            foreach (UserPaletteDict up in gameDataStore.palettes)
            {
                if (up.key.Equals(GameConfig.freePaletteKey))
                {
                }
                else
                {
                    tempPalettes.Add(up);
                }
            }

            UserPaletteDict userPalette = new UserPaletteDict();
            userPalette.key = GameConfig.freePaletteKey;
            userPalette.count = -99999;
            userPalette.max = -99999;

            // Six RGB triples in the 0-255 range, separated by ';' with components separated by
            // ','; each is scaled to 0-1 for Color. Example: 22,152,134 becomes about (0.086,
            // 0.596, 0.525).
            string colorStr = "255,255,255;222,222,222;163,173,171;104,131,126;22,152,134;125,201,185";
            string[] items = colorStr.Split(';');
            foreach (string item in items)
            {
                string[] rgb = item.Split(',');
                int r = Convert.ToInt32(rgb[0]);
                int g = Convert.ToInt32(rgb[1]);
                int b = Convert.ToInt32(rgb[2]);

                userPalette.colors.Add(new Color(r / 255f, g / 255f, b / 255f));
            }

            tempPalettes.Add(userPalette);

            // The store's list is swapped only after all parsing has succeeded, so a failure part
            // way leaves the old palettes in place; the free palette ends up last.
            gameDataStore.palettes = tempPalettes;

            OnDataFound();
        }
        catch (Exception e)
        {
            OnFailure(e.ToString());
        }
    }

    void OnDataFound()
    {
        Debug.Log("AddDefaultUserPalette::OnDataFound");
        Fsm.Event(dataFoundEvent);
    }

    void OnFailure(string err)
    {
        Debug.Log("AddDefaultUserPalette::OnFailure " + err);
        Fsm.Event(failureEvent);
    }
}

/// <summary>
/// Adds gems.Value to the user's balance at bank/&lt;userId&gt;/gems through a database
/// transaction, then reports the new balance to DBUserMgr.
/// </summary>
[ActionCategory("Teltetra Firebase")]
public class AddGems : FsmStateAction
{
    GameDataStore gameDataStore;

    public FsmString userId;
    public FsmInt gems;

    public FsmEvent succeedEvent;
    public FsmEvent failureEvent;

    [UIHint(UIHint.Variable)]
    public FsmString errorMessage;

    [UIHint(UIHint.Variable)]
    public FsmInt errorCode;

    public override void OnEnter()
    {
        FirebaseManager firebasemanager = GameObject.FindObjectOfType<FirebaseManager>();
        gameDataStore = firebasemanager.GetComponent<GameDataStore>();

        updateGems();
    }

    void updateGems()
    {
        try
        {
            // Filled in by the transaction function and read later in the continuation, so it
            // holds the value from the last run of that function.
            int newGems = -1;
            // The store is read here on the main thread; the transaction runs on a worker thread.
            int storeGems = gameDataStore.gems;

            DatabaseReference reference = FirebaseDatabase.DefaultInstance
                    .GetReference("bank/" + userId.Value);
            // The Firebase client may call this function more than once, first with locally cached
            // data and again with server data if the write conflicts, so the result is recomputed
            // from mutableData on every run.
            reference.RunTransaction(mutableData =>
            {
                // When the node has no gems value yet, the locally stored balance is the base.
                // Example: stored 40 with no server value and gems 10 writes 50; a server value of
                // 45 writes 55.
                int _currentGems = storeGems;
                if (mutableData.Child("gems") != null)
                {
                    if (mutableData.Child("gems").Value != null)
                        _currentGems = Convert.ToInt32(mutableData.Child("gems").Value.ToString());
                }

                newGems = _currentGems + gems.Value;

                mutableData.Child("gems").Value = newGems;

                return TransactionResult.Success(mutableData);
            })
            .ContinueWith(task => MainThread.Run(() => {
                if (task.IsFaulted)
                {
                    OnFailure(task.Exception.ToString());
                }
                else if (task.IsCanceled)
                {
                    OnFailure("Operation was canceled");
                }
                else if (task.IsCompletedSuccessfully)
                {
                    // Runs on the main thread after the commit and passes on the balance computed
                    // inside the transaction.
                    DBUserMgr.Instance.UpdateCoinGem(-1, newGems);

                    OnGemAdded();
                }
                else
                {
                    OnFailure(task.Exception.ToString());
                }
            }));
        } catch (Exception e)
        {
            // Catches exceptions thrown while starting the transaction; errors from the
            // transaction itself arrive through the task instead.
            OnFailure(e.ToString());
        }
    }

    void OnGemAdded()
    {
        Debug.Log("AddGems::OnGemAdded");
        Fsm.Event(succeedEvent);
    }

    void OnFailure(string err)
    {
        Debug.Log("AddGems::OnFailure " + err);
        Fsm.Event(failureEvent);
    }
}

/// <summary>
/// Writes count, max and the colors string of one palette for a user in one multi-path update,
/// adding to the locally known totals when the user already owns that palette.
/// </summary>
[ActionCategory("Teltetra Firebase")]
public class AddPalette : FsmStateAction
{
    GameDataStore gameDataStore;

    [Tooltip("User Id for the account.")]
    public FsmString userId;
    public FsmString paletteId;
    public FsmInt quantity;
    public FsmString colors;

    public FsmEvent succeedEvent;
    public FsmEvent failureEvent;

    [UIHint(UIHint.Variable)]
    public FsmString errorMessage;

    [UIHint(UIHint.Variable)]
    public FsmInt errorCode;

    public override void OnEnter()
    {
        FirebaseManager firebasemanager = GameObject.FindObjectOfType<FirebaseManager>();
        gameDataStore = firebasemanager.GetComponent<GameDataStore>();

        doAddPalette();
    }

    private void doAddPalette()
    {
        Dictionary<string, object> childUpdates = new Dictionary<string, object>();

        // The free palette is always written with quantity as both count and max, whatever the
        // store holds.
        if (paletteId.Value.Equals(GameConfig.freePaletteKey))
        {
            childUpdates["/user-palettes/" + userId.Value + "/" + paletteId.Value + "/count"] = quantity.Value;
            childUpdates["/user-palettes/" + userId.Value + "/" + paletteId.Value + "/max"] = quantity.Value;
            childUpdates["/user-palettes/" + userId.Value + "/" + paletteId.Value + "/colors"] = colors.Value;
        }
        else
        {
            bool isOwned = false;
            // Ownership is judged from the local store, not the database. Example: stored count 3
            // and max 5 with quantity 2 write count 5 and max 7; if several entries share the key,
            // each overwrites the same paths and the last one wins.
            foreach (UserPaletteDict up in gameDataStore.palettes)
            {
                if (up.key.Equals(paletteId.Value))
                {
                    childUpdates["/user-palettes/" + userId.Value + "/" + paletteId.Value + "/count"] = quantity.Value + up.count;
                    childUpdates["/user-palettes/" + userId.Value + "/" + paletteId.Value + "/max"] = quantity.Value + up.max;
                    childUpdates["/user-palettes/" + userId.Value + "/" + paletteId.Value + "/colors"] = colors.Value;

                    isOwned = true;
                }
            }
            // A palette missing from the store starts with count and max both equal to quantity.
            if (!isOwned)
            {
                childUpdates["/user-palettes/" + userId.Value + "/" + paletteId.Value + "/count"] = quantity.Value;
                childUpdates["/user-palettes/" + userId.Value + "/" + paletteId.Value + "/max"] = quantity.Value;
                childUpdates["/user-palettes/" + userId.Value + "/" + paletteId.Value + "/colors"] = colors.Value;
            }
        }

        // All three paths go in one UpdateChildrenAsync call, so the database applies them
        // together.
        FirebaseDatabase.DefaultInstance
            .RootReference
            .UpdateChildrenAsync(childUpdates).ContinueWith(task => MainThread.Run(() => {
                if (task.IsFaulted)
                {
                    OnFailure(task.Exception.ToString());
                }
                else if (task.IsCompletedSuccessfully)
                {
                    OnAddPaletteSucceed();
                }
                else
                {
                    OnFailure("Operation was canceled");
                }
            }));
    }

    private void OnAddPaletteSucceed()
    {
        Debug.Log("AddPalette::OnAddPaletteSucceed");
        Fsm.Event(succeedEvent);
    }

    private void OnFailure(string err)
    {
        Debug.Log("AddPalette::OnFailure: " + err);
        // Fixed user-facing message; the exception detail is only logged.
        errorMessage.Value = "Palette is not available";
        Fsm.Event(failureEvent);
    }
}

/// <summary>
/// Tells whether any record under users has an email child equal to the given address, firing
/// emailExistEvent or emailAvailableEvent.
/// </summary>
[ActionCategory("Teltetra Firebase")]
public class CheckEmailExist : FsmStateAction
{
    [Tooltip("Email address for the account.")]
    public FsmString email;

    public FsmEvent emailAvailableEvent;
    public FsmEvent emailExistEvent;
    public FsmEvent failureEvent;

    [UIHint(UIHint.Variable)]
    public FsmString errorMessage;

    [UIHint(UIHint.Variable)]
    public FsmInt errorCode;

    public override void OnEnter()
    {
        checkEmail();
    }

    private void checkEmail()
    {
        // OrderByChild with EqualTo makes the server return only the matching children; the match
        // is exact, so case and spacing must agree with how emails are stored.
        FirebaseDatabase.DefaultInstance
                .GetReference("users")
                .OrderByChild ("email")
                .EqualTo (email.Value)
                .GetValueAsync().ContinueWith(task => MainThread.Run(() => {
                    if (task.IsFaulted)
                    {
                        OnFailure(task.Exception.ToString());
                    }
                    else if (task.IsCompletedSuccessfully)
                    {
                        DataSnapshot snapshot  = task.Result;
                        // A query with no match yields a snapshot whose Value is null; one match
                        // or several both count as taken.
                        if (snapshot.Value != null)
                        {
                            OnEmailExist();
                        }
                        else
                        {
                            OnEmailAvailable();
                        }
                    }
                    else
                    {
                        OnFailure("Operation was canceled");
                    }
                }));
    }

    private void OnEmailExist() {
        Debug.Log("CheckEmailExist::OnEmailExist");
        errorMessage.Value = "Email is not available";
        Fsm.Event(emailExistEvent);
    }

    private void OnEmailAvailable() {
        Debug.Log("CheckEmailExist::OnEmailAvailable");
        Fsm.Event(emailAvailableEvent);
    }

    private void OnFailure(string err) {
        Debug.Log("CheckEmailExist::OnFailure " + err);
        // Unlike the fixed messages of the other actions, the raw exception text is passed to the
        // FSM here.
        errorMessage.Value = err;
        Fsm.Event(failureEvent);
    }

}
