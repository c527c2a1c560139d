/*
 * Restores the user's recent colors from UserColorCache into GameDataStore when the cache belongs
 * to the current userId, then fires dataLoadEvent. A different user or any exception fires
 * failureEvent.
 */
using System;
using UnityEngine;
using HutongGames.PlayMaker;

using System.Runtime.Serialization.Formatters.Binary;

[ActionCategory("Teltetra Firebase")]
public class LoadUserColorFromCache : FsmStateAction
{
	private GameDataStore gameDataStore;

	public FsmString userId;

	public FsmEvent dataLoadEvent;
	public FsmEvent failureEvent;

	[UIHint(UIHint.Variable)]
	public FsmString errorMessage;
	[UIHint(UIHint.Variable)]
	public FsmInt errorCode;

	public override void OnEnter()
	{
		FirebaseManager fbManager = UnityEngine.Object.FindObjectOfType (typeof(FirebaseManager)) as FirebaseManager;
		gameDataStore = fbManager.GetComponent<GameDataStore> ();
		loadGameData ();
	}

	void loadGameData()
	{
		try
		{
			UserColorCache file = new UserColorCache ();
			file.loadFromDisk();

			if (file.userId.Equals (userId.Value))
			{
				// Unlike the other cache loaders, this keeps the store's existing collection and
				// refills it, appending in cache order so the first cached color stays first.
				gameDataStore.recentColors.Clear();
				foreach (RecentColorDict rc in file.recentColors)
				{
					gameDataStore.recentColors.AddLast(rc);
				}

				OnDataLoaded();
			}
			else
			{
				OnFailure(string.Empty);
			}
		}
		catch (Exception e)
		{
			OnFailure (e.ToString());
		}
	}

	void OnDataLoaded()
	{
		Debug.Log ("LoadUserColorFromCaches::OnDataLoaded");
		Fsm.Event (dataLoadEvent);
	}

	void OnFailure(string err)
	{
		Debug.Log ("LoadUserColorFromCaches::OnFailure " + err);
		Fsm.Event (failureEvent);
	}
}
