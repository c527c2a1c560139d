/*
 * Builds a UserBaseCache for the given userId from every base in the scene's GameDataStore and
 * saves it to disk synchronously inside OnEnter. Success fires dataSaveEvent; any exception,
 * including one from the disk write, is logged and fires failureEvent instead.
 */
using HutongGames.PlayMaker;
using Firebase.Auth;
using System;


using Firebase.Database;

[ActionCategory("Teltetra Firebase")]
public class SaveUserBaseToCache : FsmStateAction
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

			UserBaseCache userBaseCache = new UserBaseCache();
			userBaseCache.userId = userId.Value;
			// An empty store still produces a cache, saved with the userId and no bases added.
			foreach(UserBaseDict userBase in gameDataStore.bases)
			{
				userBaseCache.bases.Add(userBase);
			}
			// Because the save is synchronous, dataSaveEvent fires only after saveToDisk has
			// returned without throwing.
			userBaseCache.saveToDisk();

			this.OnDataSaved();
		}
		catch (Exception exception)
		{
			this.OnFailure(exception.ToString());
		}
	}

	private void OnDataSaved()
	{
		UnityEngine.Debug.Log("SaveUserBaseToCaches::OnDataSaved");
		Fsm.Event(this.dataSaveEvent);
	}

	// if any of above action fails. fire failure event
	private void OnFailure(string err)
	{
		UnityEngine.Debug.Log("SaveUserBaseToCaches::OnFailure " + err.ToString());
		Fsm.Event(this.failureEvent);
	}
}
