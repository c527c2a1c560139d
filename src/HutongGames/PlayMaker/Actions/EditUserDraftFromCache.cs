/*
 * Opens a draft for editing from the drafts saved on disk instead of the database. The cache is
 * used only if it belongs to the requested user. Its draft list then replaces GameDataStore's, and
 * the first draft whose key equals draftId has its sprite made and is set on EditorContext before
 * the data-found event.
 */
using UnityEngine;
using Firebase.Database;
using System;

namespace HutongGames.PlayMaker.Actions
{
	[ActionCategory("Teltetra Firebase")]
	public class EditUserDraftFromCache : FsmStateAction
	{
		// gameDataStore
		GameDataStore gameDataStore;
		EditorContext editorContext;
		
		public FsmString userId;
		
		public FsmString draftId;

		public FsmEvent dataFoundEvent;
		
		public FsmEvent failureEvent;
		
		[UIHint(UIHint.Variable)]
		public FsmString errorMessage;

		[UIHint(UIHint.Variable)]
		public FsmInt errorCode;
		
		// OnEnter
		public override void OnEnter()
		{
			FirebaseManager firebaseManager = GameObject.FindObjectOfType<FirebaseManager>();
			gameDataStore = firebaseManager.GetComponent<GameDataStore>();
			editorContext = firebaseManager.GetComponent<EditorContext>();
	
			getGameData();
		}
		
		void getGameData()
		{
			try
			{
				UserDraftCache userDraftCache = new UserDraftCache();
				userDraftCache.loadFromDisk();

				if(userDraftCache.userId.Equals(userId.Value))
				{
					gameDataStore.drafts = userDraftCache.drafts;

					foreach(UserDraftDict userDraftDict in gameDataStore.drafts)
					{
						if(userDraftDict.key.Equals(draftId.Value))
						{
							userDraftDict.makeSprite();

							editorContext.userDraftDict = userDraftDict;

							OnDataFound();

							return;
						}
					}
				}

				// Reached when the cache is for another user or has no matching key; an empty
				// message is logged.
				OnFailure(string.Empty);
			}
			catch(Exception e)
			{
				OnFailure(e.ToString());
			}
		}
		
		void OnDataFound()
		{
			Debug.Log("EditUserDrafts::OnDataFound");
			Fsm.Event(dataFoundEvent);
		}
		
		void OnFailure(string err)
		{
			Debug.Log("EditUserDrafts::OnFailure " + err.ToString());
			Fsm.Event(failureEvent);
		}
	}
}
