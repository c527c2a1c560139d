/*
 * Fetches the Text component of the configured counter object and then reports success. OnEnter
 * locates the scene's FirebaseManager and its GameDataStore and EditorContext before calling
 * doUpdatePaletteCount.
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
public class UpdatePaletteCount : FsmStateAction
{
	GameDataStore gameDataStore;
	EditorContext editorContext;
	public FsmGameObject textCount;

	public FsmEvent succeedEvent;
	public FsmEvent failureEvent;
	[UIHint(UIHint.Variable)]
	public FsmString errorMessage;
	[UIHint(UIHint.Variable)]
	public FsmInt errorCode;

	public UpdatePaletteCount()
	{
	}

	public override void OnEnter()
	{
		FirebaseManager firebaseManager = UnityEngine.Object.FindObjectOfType<FirebaseManager>();
		gameDataStore = firebaseManager.GetComponent<GameDataStore>();
		editorContext = firebaseManager.GetComponent<EditorContext>();
		doUpdatePaletteCount();
	}

	void doUpdatePaletteCount()
	{
		// There is no try block here, so a missing textCount object throws before any event is
		// sent; a missing Text component only yields null.
		Text textCountComponent = textCount.Value.GetComponent<Text>();
		if(null != textCountComponent){

		}
		// Reached whether or not the Text component was found.
		OnUpdatePaletteCountSucceed();
	}

	private void OnUpdatePaletteCountSucceed()
	{
		Debug.Log("UpdatePaletteCount::OnUpdatePaletteCountSucceed");
		this.Fsm.Event(succeedEvent);
	}

	private void OnFailure(string err)
	{
		Debug.Log("UpdatePaletteCount::OnFailure: " + err);
		this.Fsm.Event(failureEvent);
	}
}
