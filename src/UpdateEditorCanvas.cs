/*
 * Loads the draft being edited into the editor canvas. The draft's sprite goes onto both the
 * SpriteRenderer and the UI Image of one object, and the draft's layer palette keys are copied
 * into a SpritePalette on another. Both stores come from the scene's FirebaseManager in OnEnter.
 * Any exception inside getGameData, such as a missing component, sends failureEvent instead of
 * succeedEvent.
 */
using System.Collections.Generic;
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
public class UpdateEditorCanvas : FsmStateAction
{

	GameDataStore gameDataStore;
	EditorContext editorContext;
	public FsmGameObject spriteGameObject;
	public FsmGameObject spritePaletteGameObject;

	public FsmEvent succeedEvent;
	public FsmEvent failureEvent;
	[UIHint(UIHint.Variable)]
	public FsmString errorMessage;
	[UIHint(UIHint.Variable)]
	public FsmInt errorCode;

	public UpdateEditorCanvas()
	{
	}

	public override void OnEnter()
	{
		FirebaseManager firebaseManager = UnityEngine.Object.FindObjectOfType<FirebaseManager>();
		gameDataStore = firebaseManager.GetComponent<GameDataStore>();
		editorContext = firebaseManager.GetComponent<EditorContext>();
		getGameData();
	}

	void getGameData()
	{
		try {

			SpriteRenderer spriteRenderer = spriteGameObject.Value.GetComponent<SpriteRenderer>();
			// The sprite reference is assigned, not copied, so the canvas shows the same Sprite
			// object held by userDraftDict; the tools paint through the canvas's Image.
			spriteRenderer.sprite = editorContext.userDraftDict.sprite;
			spriteGameObject.Value.GetComponent<Image>().sprite = editorContext.userDraftDict.sprite;

			SpritePalette spritePalette = spritePaletteGameObject.Value.GetComponent<SpritePalette>();
			// A fresh list replaces the old one rather than clearing it, so keys from a previous
			// draft never carry over and layerPalette itself is not shared with the palette.
			spritePalette.pixelPalettes = new List<string>();
			foreach(string paletteKey in editorContext.userDraftDict.layerPalette){
				spritePalette.pixelPalettes.Add(paletteKey);
			}

			OnUpdateSucceed();
		} catch (System.Exception e) {
			OnFailure (e.ToString ());
		}
	}

	private void OnUpdateSucceed()
	{
		Debug.Log("UpdateEditorCanvas::OnUpdateSucceed");
		this.Fsm.Event(succeedEvent);
	}

	private void OnFailure(string err)
	{
		Debug.Log("UpdateEditorCanvas::OnFailure " + err);
		this.Fsm.Event(failureEvent);
	}
}
