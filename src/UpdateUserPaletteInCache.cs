/*
 * A PlayMaker action that records a palette purchase and writes the player's palettes to the
 * on-disk cache. It adds the bought quantity to the palette with the matching key, or creates that
 * palette from the colours string. It then saves and sends the success event; any exception sends
 * the failure event.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using Firebase.Auth;
using HutongGames.PlayMaker;

[ActionCategory("Teltetra Firebase")]
public class UpdateUserPaletteInCache : FsmStateAction {

  private GameDataStore gameDataStore;
  private EditorContext editorContext;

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
  
  public override void OnEnter() {
    FirebaseManager firebaseManager = GameObject.FindObjectOfType<FirebaseManager>();
    this.gameDataStore = firebaseManager.GetComponent<GameDataStore>();
    this.editorContext = firebaseManager.GetComponent<EditorContext>();
    this.doUpdateUserPaletteInCache();
  }

  private void doUpdateUserPaletteInCache() {
    try {
      
      UserPaletteCache userPaletteCache = new UserPaletteCache();
      userPaletteCache.userId = this.userId.Value;
      userPaletteCache.palettes = new List<UserPaletteDict>();

      bool existsInStorage = false;
      foreach (UserPaletteDict userPaletteDict in this.gameDataStore.palettes) {
        if (userPaletteDict.key.Equals(paletteId.Value)) {
          // For example, an owned palette with count 3 and max 10 bought with quantity 5 becomes 8
          // and 15; an unlimited one becomes exactly 5 and 5.
          if (userPaletteDict.count == -99999){ //when unlimited, we're buying really, so set it to this
            userPaletteDict.count = quantity.Value;
            userPaletteDict.max = quantity.Value;
          }else{ //when already own (not unlimited), just increment
            userPaletteDict.count += quantity.Value;
            userPaletteDict.max += quantity.Value;
          }
          existsInStorage = true;
        }
        // Existing entries are changed in place on the objects from gameDataStore.palettes, so the
        // store sees the new counts too.
        userPaletteCache.palettes.Add(userPaletteDict);
      }

      // The colours string is read only for a new palette; the new entry goes into the cache but
      // not into gameDataStore.palettes.
      if (existsInStorage == false){
        UserPaletteDict userPaletteDict = new UserPaletteDict();
        userPaletteDict.key = paletteId.Value;
        userPaletteDict.count = quantity.Value;
        userPaletteDict.max = quantity.Value;
        userPaletteDict.colors.Clear();
        // Each "r,g,b" triple of 0-255 values becomes one colour; a triple with fewer than three
        // parts or a non-number throws and ends in the failure event.
        string[] items = colors.Value.Split(';');
        foreach(string item in items){
          string[] rgb = item.Split(',');
          int r = System.Convert.ToInt32(rgb[0]);
          int g = System.Convert.ToInt32(rgb[1]);
          int b = System.Convert.ToInt32(rgb[2]);

          userPaletteDict.colors.Add(new Color(r / 255f, g / 255f, b / 255f));
        }
        userPaletteCache.palettes.Add(userPaletteDict);
      }

      userPaletteCache.prepareForCache();
      userPaletteCache.saveToDisk();

      OnUpdateUserPaletteInCacheSucceed();
    } catch (Exception err) {
      OnFailure(err.ToString());
    }
  }

  private void OnUpdateUserPaletteInCacheSucceed() {
    Debug.Log("UpdateUserPaletteInCache::OnUpdateUserPaletteInCacheSucceed");
    Fsm.Event(this.succeedEvent);
  }

  private void OnFailure(string err) {
    Debug.Log("UpdateUserPaletteInCache::OnFailure: " + err.ToString());
    Fsm.Event(this.failureEvent);
  }
}
