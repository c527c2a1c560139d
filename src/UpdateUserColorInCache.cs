using System;
using UnityEngine;
using System.Collections.Generic;
using Firebase.Auth;
using HutongGames.PlayMaker;

/// <summary>
/// PlayMaker action that moves a colour to the front of the user's recent-colour list, caps the
/// list, makes it the current editor colour and writes the list to the user colour cache on disk.
/// </summary>
[ActionCategory("Teltetra Firebase")]
public class UpdateUserColorInCache : FsmStateAction {

  private GameDataStore gameDataStore;
  private EditorContext editorContext;

  public FsmString userId;

  public FsmEvent dataSaveEvent;
  public FsmEvent failureEvent;

  [UIHint(UIHint.Variable)]
  public FsmString errorMessage;
  [UIHint(UIHint.Variable)]
  public FsmInt errorCode;
  
  public override void OnEnter() {
    FirebaseManager firebaseManager = GameObject.FindObjectOfType<FirebaseManager>();
    this.gameDataStore = firebaseManager.GetComponent<GameDataStore>();
    this.editorContext = firebaseManager.GetComponent<EditorContext>();
    this.saveGameData();
  }

  private void saveGameData() {
    try {
      List<string> _recentColorsStr = new List<string>();
      RecentColorDict incomingRecentColorDict = new RecentColorDict();
      incomingRecentColorDict.color = this.editorContext.selectedColor;
      List<RecentColorDict> oldRecentColors = new List<RecentColorDict>();
      // The comparisons below index by position, so a List copy is taken. Removals go to the live
      // LinkedList, so this copy keeps the order from before any removal.
      foreach (RecentColorDict recentColor in this.gameDataStore.recentColors) { //put the linkedlist into a normal list so we can work with it
        oldRecentColors.Add(recentColor);
      }
      bool isIdenticalToFirst = false;
      for (int i = 0; i < oldRecentColors.Count; i++){
        
        // Only entry 0 is compared with each later entry. At most one RemoveFirst happens per call
        // because every removal breaks out of the loop.
        if (i < oldRecentColors.Count - 1 && oldRecentColors[0].color == oldRecentColors[i+1].color && oldRecentColors[0].key == oldRecentColors[i+1].key){ //we just used the same color twice. we don't want both renders, so remove the latest and it's gonna get re-added right below
          this.gameDataStore.recentColors.RemoveFirst();
          break;
        }

        if (incomingRecentColorDict.key == oldRecentColors[i].key && incomingRecentColorDict.color == oldRecentColors[i].color){ //if the color we sent was identical to one that was in the list
          if (i == 0){ //if the first position in the list was identical to the color we sent
            this.gameDataStore.recentColors.RemoveFirst(); //remove the first one (the one we sent)
            break;
          }else{ //if we're at any other position... 
            for (int j = 1; j < oldRecentColors.Count; j++){ //see if the first is identical to anything currently in the list (that was kept up to date)
              if (oldRecentColors[0].color == oldRecentColors[j].color && oldRecentColors[0].key == oldRecentColors[j].key){
                isIdenticalToFirst = true;
                this.gameDataStore.recentColors.RemoveFirst(); //remove the one we sent
                break;
              }
            }
            if (isIdenticalToFirst){
              break;
            }
          }
        }
      }

      // The check runs before AddFirst, so the list holds at most 13 after the add. With 13
      // stored, the last is dropped and the new one takes slot 0.
      if (this.gameDataStore.recentColors.Count >= 13) { //keep the list capped, remove the last one
        this.gameDataStore.recentColors.RemoveLast();
      }
      this.gameDataStore.recentColors.AddFirst(incomingRecentColorDict); //and add it with the incoming RecentColorDict (forced into slot 0 of the list to show up first

      

      foreach (RecentColorDict recentColorDict in this.gameDataStore.recentColors) {
        _recentColorsStr.Add(recentColorDict.EncodeStr());
      }

      Debug.Log("recent colors count is " + this.gameDataStore.recentColors.Count);

      // After AddFirst the count is at least 1, so this branch always runs.
      if (this.gameDataStore.recentColors.Count > 0){//setting the current rendering color to this one!
        this.editorContext.currentColor = this.gameDataStore.recentColors.First.Value.color;
        Debug.Log("replacing current color with " + this.gameDataStore.recentColors.First.Value.color);
      }
      

      // The cache gets a fresh copy of the list in display order, front first.
      UserColorCache userColorCache = new UserColorCache();
      userColorCache.userId = this.userId.Value;
      userColorCache.recentColors = new List<RecentColorDict>();
      foreach (RecentColorDict recentColor in this.gameDataStore.recentColors) {
        userColorCache.recentColors.Add(recentColor);
      }
      userColorCache.saveToDisk();
      OnDataSaved();
    } catch (Exception err) {
      OnFailure(err.ToString());
    }
  }


  private void OnDataSaved() {
    Debug.Log("UpdateUserColorInCaches::OnDataSaved");
    Fsm.Event(this.dataSaveEvent);
  }

  private void OnFailure(string err) {
    Debug.Log("UpdateUserColorInCaches::OnFailure " + err.ToString());
    Fsm.Event(this.failureEvent);
  }
}
