/*
 * A PlayMaker action that stores the draft being edited in two on-disk caches. It copies the
 * current sprite's texture into the editor's draft and saves a cache holding only that draft. It
 * then saves the full draft list with that draft in place; any exception sends the failure event
 * instead of the save event.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using Firebase.Auth;
using HutongGames.PlayMaker;

[ActionCategory("Teltetra Firebase")]
public class UpdateUserDraftInCache : FsmStateAction {

  private GameDataStore gameDataStore;
  private EditorContext editorContext;

  public FsmString userId;

  public FsmString draftId;
  public FsmGameObject spriteGameObject;
  private Sprite sprite;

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
      // A missing Image or sprite raises an exception here or on the next line, which the catch
      // turns into the failure event.
      sprite = spriteGameObject.Value.GetComponent<Image>().sprite;

      // Runs before both saves so that each cache holds the new layers.
      editorContext.userDraftDict.updateLayers(sprite.texture);


      //save to disk, but with just this one editing draft as a fsm variable
      UserDraftEditCache userDraftEditCache = new UserDraftEditCache();
      userDraftEditCache.userId = this.userId.Value;
      userDraftEditCache.drafts = new List<UserDraftDict>();
      userDraftEditCache.drafts.Add(editorContext.userDraftDict);
      userDraftEditCache.saveToDisk();
      

      UserDraftCache userDraftCache = new UserDraftCache();
      userDraftCache.userId = this.userId.Value;
      userDraftCache.drafts = new List<UserDraftDict>();

      //also update or add to user local draft cache
      bool existsInStorage = false;
      // Stored order is kept and each entry whose key matches is replaced by the edited draft;
      // gameDataStore.drafts itself is only read.
      foreach (UserDraftDict storedDraftDict in this.gameDataStore.drafts){
        if (storedDraftDict.key.Equals(editorContext.userDraftDict.key)){
          userDraftCache.drafts.Add(editorContext.userDraftDict);
          existsInStorage = true;
        }else{
          userDraftCache.drafts.Add(storedDraftDict);
        }
      }

      // A draft not yet in the list goes on the end of the cached copy.
      if (existsInStorage == false){
        userDraftCache.drafts.Add(editorContext.userDraftDict);
      }

      //save that also to disk
      userDraftCache.saveToDisk();

      OnDataSaved();
    } catch (Exception err) {
      OnFailure(err.ToString());
    }
  }


  private void OnDataSaved() {
    Debug.Log("UpdateUserDraftInCaches::OnDataSaved");
    Fsm.Event(this.dataSaveEvent);
  }

  private void OnFailure(string err) {
    Debug.Log("UpdateUserDraftInCaches::OnFailure " + err.ToString());
    Fsm.Event(this.failureEvent);
  }
}
