/*
 * Copies the user's palettes from GameDataStore into a UserPaletteCache, calls prepareForCache and
 * writes the result to disk, all synchronously within OnEnter. The outcome is reported by firing
 * dataSaveEvent or failureEvent.
 */
using HutongGames.PlayMaker;
using Firebase.Auth;
using System;

using System.Collections.Generic;

using Firebase.Database;

[ActionCategory("Teltetra Firebase")]
public class SaveUserPaletteToCache : FsmStateAction
{

	private GameDataStore gameDataStore;

    public FsmString userId;

    // Save Success - required event
    public FsmEvent dataSaveEvent;

    // Failure event
    public FsmEvent failureEvent;

    // error output
    [UIHint(UIHint.Variable)]
    public FsmString errorMessage;

    [UIHint(UIHint.Variable)]
    public FsmInt errorCode;

	public override void OnEnter()
	{

		FirebaseManager backendManager = FirebaseManager.FindObjectOfType<FirebaseManager>();

		this.gameDataStore = backendManager.GetComponent<GameDataStore>();

		this.saveGameData();
	}

	private void saveGameData()
	{
		try
		{
			UserPaletteCache userPaletteCache = new UserPaletteCache();
			userPaletteCache.userId = userId.Value;
			userPaletteCache.palettes = new List<UserPaletteDict>();
			// The list is rebuilt on every save, so the cache object reflects only the palettes
			// present now.
			foreach(UserPaletteDict userPalette in gameDataStore.palettes)
			{
				userPaletteCache.palettes.Add(userPalette);
			}
			// prepareForCache runs after every palette has been added and before saveToDisk;
			// SaveUserDraftEditCacheToFirebase calls restoreForCache after loading this cache
			// back.
			userPaletteCache.prepareForCache();
			userPaletteCache.saveToDisk();

			this.OnDataSaved();
		}
		catch (Exception exception)
		{
			this.OnFailure(exception.ToString());
		}
	}

	private void OnDataSaved()
	{
		UnityEngine.Debug.Log("SaveUserPaletteToCaches::OnDataSaved");
		Fsm.Event(this.dataSaveEvent);
	}

	// if any of above action fails. fire failure event
	private void OnFailure(string err)
	{
		UnityEngine.Debug.Log("SaveUserPaletteToCaches::OnFailure " + err.ToString());
		Fsm.Event(this.failureEvent);
	}
}
