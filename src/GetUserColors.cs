/*
 * Loads a user's recent colors from user-colors/<userId> into the GameDataStore's recentColors
 * linked list and sets the EditorContext's current color. Both components are taken from the
 * FirebaseManager object. The recent child is parsed entry by entry; if it yields nothing, a
 * single fallback entry keyed by the free palette key is inserted. The first list entry then
 * becomes the editor's current color and dataFoundEvent fires. A faulted or canceled read, or a
 * missing node, fires failureEvent, leaving the list empty and the current color unchanged.
 */
using UnityEngine;
using HutongGames.PlayMaker;
using System;
using Firebase.Database;
using Firebase;
using UnityEngine.UI;

[ActionCategoryAttribute("Teltetra Firebase")]
public class GetUserColors : FsmStateAction
{
    private GameDataStore gameDataStore;
    private EditorContext editorContext;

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
        this.editorContext = firebaseManager.GetComponent<EditorContext>();

        this.getGameData();
    }

    private void getGameData()
    {
        try
        {
            // Cleared before the request, so colors from an earlier load never survive a new one,
            // whatever its outcome.
            this.gameDataStore.recentColors.Clear();
            FirebaseDatabase.DefaultInstance
                .GetReference("user-colors/" + this.userId.Value.ToString())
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
                            /// recent
                            string recentSystemColors = string.Empty;
                            if (snapshot.Child("recent") != null &&
                                snapshot.Child("recent").Value != null)
                            {
                                recentSystemColors = snapshot.Child("recent").Value.ToString();
                                // The string holds ';'-separated entries of "key,r,g,b" with
                                // channels in 0-255, so "k,255,0,0" gives key "k" and pure red.
                                // Each entry needs all four parts, so an empty entry, as after a
                                // trailing ';' or from an empty recent string, throws.
                                string[] recentColorParts = recentSystemColors.Split(';');

                                foreach (string recentColorPart in recentColorParts)
                                {
                                    string[] parts = recentColorPart.Split(',');
                                    string key = parts[0];
                                    int r = System.Convert.ToInt32(parts[1]);
                                    int g = System.Convert.ToInt32(parts[2]);
                                    int b = System.Convert.ToInt32(parts[3]);

                                    Color c = new Color(r / 255f, g / 255f, b / 255f);

                                    RecentColorDict uc = new RecentColorDict();
                                    uc.key = key;
                                    uc.color = c;

                                    // AddLast keeps the stored order, newest first, so the first
                                    // entry in the string ends up as First.
                                    this.gameDataStore.recentColors.AddLast(uc);
                                }

                            }

                            // The fallback is used only when recent is absent, since any present
                            // value either adds entries or throws above.
                            if (this.gameDataStore.recentColors.Count > 0)
                            {
                            } else
                            {
                                // Converting Color32 to Color divides each channel by 255, so (22,
                                // 152, 134) becomes about (0.086, 0.596, 0.525) with full alpha.
                                Color firstColor = new Color32(22, 152, 134, 255);

                                RecentColorDict uc = new RecentColorDict();
                                uc.key = GameConfig.freePaletteKey;
                                uc.color = firstColor;

                                this.gameDataStore.recentColors.AddFirst(uc);
                            }

                            // Taken from First, which is either the newest stored entry or the
                            // fallback.
                            this.editorContext.currentColor = this.gameDataStore.recentColors.First.Value.color;

                            // By now the list holds at least one entry and currentColor is set, so
                            // listeners can read both.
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
        Debug.Log("GetUserColors::OnDataFound");
        this.Fsm.Event(this.dataFoundEvent);
    }

    private void OnFailure(string err)
    {        
        Debug.Log("GetUserColors::OnFailure " + err.ToString());
        this.Fsm.Event(this.failureEvent);
    }


}
