/*
 * Paints a button's Image in the editor's current color and reports success or failure through the
 * state machine. OnEnter finds the scene's FirebaseManager and reads the shared EditorContext from
 * it before getGameData applies the color.
 */
using UnityEngine;
using HutongGames.PlayMaker;
using Firebase;
using Firebase.Auth;
using Firebase.Database;
using Firebase.Storage;
using System;
using System.Security.Cryptography;
using Newtonsoft.Json;
using UnityEngine.UI;

[ActionCategory("Teltetra Firebase")]
public class UpdateCurrentColorButton : FsmStateAction
{
	GameDataStore gameDataStore;
	EditorContext editorContext;
	public FsmGameObject buttonGameObject;
	public FsmEvent succeedEvent;
	public FsmEvent failureEvent;
	[UIHint(UIHint.Variable)]
	public FsmString errorMessage;
	[UIHint(UIHint.Variable)]
	public FsmInt errorCode;

	public UpdateCurrentColorButton()
	{
	}

	public override void OnEnter()
	{
		// If no FirebaseManager is active in the scene, this throws outside the try block, so
		// neither event is sent.
		FirebaseManager firebaseManager = UnityEngine.Object.FindObjectOfType<FirebaseManager>();
		gameDataStore = firebaseManager.GetComponent<GameDataStore>();
		editorContext = firebaseManager.GetComponent<EditorContext>();
		getGameData();
	}

	void getGameData()
	{
		try {
			Image buttonImage = buttonGameObject.Value.GetComponent<Image>();
			// Color is a struct, so the button keeps this value even if currentColor changes
			// later.
			buttonImage.color = editorContext.currentColor;
			OnUpdateSucceed();
		} catch (System.Exception e) {
			OnFailure (e.ToString ());
		}
	}

	private void OnUpdateSucceed()
	{
		Debug.Log("UpdateCurrentColorButton::OnUpdateSucceed");
		this.Fsm.Event(succeedEvent);
	}

	private void OnFailure(string err)
	{
		Debug.Log("UpdateCurrentColorButton::OnFailure " + err);
		this.Fsm.Event(failureEvent);
	}
}
