/*
 * Uploads the draft being edited to Firebase together with the user's palette usage. It first
 * refreshes the editor's UserDraftDict from the sprite's texture and the SpritePalette's pixel
 * palettes, then flattens each layer list into a comma-delimited string, and gathers those along
 * with every palette's count, max and per-draft pixels into one path-to-value map. A single
 * UpdateChildrenAsync call sends the map, and its continuation fires dataSaveEvent or failureEvent
 * after OnEnter has returned. Both GameObject inputs and draftId need to be set before entry.
 */
using HutongGames.PlayMaker;
using Firebase.Auth;
using System;

using System.Collections;
using System.Collections.Generic;

using Firebase.Database;



[ActionCategory("Teltetra Firebase")]
public class SaveUserDraft : FsmStateAction
{

	private GameDataStore gameDataStore;
	private EditorContext editorContext;

	public FsmString userId;

	public FsmString draftId;

	public FsmGameObject spriteGameObject;

	/// <summary>
	/// Set from the renderer on each save; only its texture is read.
	/// </summary>
	private UnityEngine.Sprite sprite;

	public FsmGameObject spritePaletteGameObject;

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
		this.editorContext = backendManager.GetComponent<EditorContext>();

		this.saveGameData();

	}

	private void saveGameData()
	{
		try
		{

			// A GameObject without a SpriteRenderer, or an unset spriteGameObject, throws here and
			// is reported through the catch below.
			UnityEngine.SpriteRenderer spriteRenderer = this.spriteGameObject.Value.GetComponent<UnityEngine.SpriteRenderer>();
			this.sprite = spriteRenderer.sprite;

			SpritePalette spritePalette = this.spritePaletteGameObject.Value.GetComponent<SpritePalette>();

			// The layers and palette pixels must be refreshed before the encoding below, or the
			// upload would carry the lists left from the previous save.
			this.editorContext.userDraftDict.updateLayers(this.sprite.texture);
			this.editorContext.userDraftDict.updatePalettePixels(spritePalette.pixelPalettes);

			string layerBase = UserDraftDict.IntListToDelimitedString(this.editorContext.userDraftDict.layerBase, ',');
			string layerOutline = UserDraftDict.IntListToDelimitedString(this.editorContext.userDraftDict.layerOutline, ',');
			string layerEyes = UserDraftDict.IntListToDelimitedString(this.editorContext.userDraftDict.layerEyes, ',');
			string layerMain = UserDraftDict.IntListToDelimitedString(this.editorContext.userDraftDict.layerMain, ',');
			string layerShadow = UserDraftDict.IntListToDelimitedString(this.editorContext.userDraftDict.layerShadow, ',');
			string layerPattern1 = UserDraftDict.IntListToDelimitedString(this.editorContext.userDraftDict.layerPattern1, ',');
			string layerPattern2 = UserDraftDict.IntListToDelimitedString(this.editorContext.userDraftDict.layerPattern2, ',');
			string layerPalette = UserDraftDict.StringListToDelimitedString(this.editorContext.userDraftDict.layerPalette, ',');

			UnityEngine.Debug.Log("savegamedata:: " + this.userId.Value);

			IDictionary<string, System.Object> dataValues = new Dictionary<string, System.Object>();
			// Every layer lands under the same draft node; for userId "u1" and draftId "d1" the
			// base layer path is user-drafts/u1/d1/layer0-base.
			dataValues["user-drafts/" + this.userId.Value + "/" + this.draftId.Value + "/layer0-base"] = layerBase;
			dataValues["user-drafts/" + this.userId.Value + "/" + this.draftId.Value + "/layer0-outline"] = layerOutline;
			dataValues["user-drafts/" + this.userId.Value + "/" + this.draftId.Value + "/layer1-eyes"] = layerEyes;
			dataValues["user-drafts/" + this.userId.Value + "/" + this.draftId.Value + "/layer1-main"] = layerMain;
			dataValues["user-drafts/" + this.userId.Value + "/" + this.draftId.Value + "/layer1-shadow"] = layerShadow;
			dataValues["user-drafts/" + this.userId.Value + "/" + this.draftId.Value + "/layer2-pattern1"] = layerPattern1;
			dataValues["user-drafts/" + this.userId.Value + "/" + this.draftId.Value + "/layer2-pattern2"] = layerPattern2;
			dataValues["user-drafts/" + this.userId.Value + "/" + this.draftId.Value + "/layer-palette"] = layerPalette;

			// Palette entries are keyed by each palette's key, and each draft's pixels go under
			// drafts/{draftKey}/pixels, so a palette with no draft pixels adds only its count and
			// max.
			foreach(UserPaletteDict userPalette in gameDataStore.palettes)
			{
				UnityEngine.Debug.Log("SaveUserDraft::saveGameData UserPaletteDict key:" + userPalette.key + ", count:" + userPalette.count);
				UnityEngine.Debug.Log("SaveUserDraft::saveGameData UserPaletteDict key:" + userPalette.key + ", max:" + userPalette.max);
				dataValues["/user-palettes/" + this.userId.Value + "/" + userPalette.key + "/count"] = userPalette.count;
				dataValues["/user-palettes/" + this.userId.Value + "/" + userPalette.key + "/max"] = userPalette.max;

				foreach(UserPaletteDraftPixels draftPixel in userPalette.draftPixels)
				{
					dataValues["/user-palettes/" + this.userId.Value + "/" + userPalette.key + "/drafts/" + draftPixel.draftKey + "/pixels"] = draftPixel.EncodeStr();
				}
			}
			// UpdateChildrenAsync writes all the collected paths in one multi-path update from the
			// root, leaving sibling nodes not named in the map untouched.
			FirebaseDatabase.DefaultInstance.RootReference.UpdateChildrenAsync(dataValues)
				.ContinueWith(task => MainThread.Run(() =>
				{
					// Canceled tasks fall through to the last branch.
					if (task.IsFaulted)
					{
						this.OnFailure(task.Exception.ToString());
					}
					else if (task.IsCompletedSuccessfully)
					{
						this.OnDataSaved();
					}
					else
					{
						this.OnFailure("Operation was canceled");
					}
				}));
		}
		catch (Exception exception)
		{
			this.OnFailure(exception.ToString());
		}
	}

	private void OnDataSaved()
	{
		UnityEngine.Debug.Log("SaveUserDrafts::OnDataSaved");
		Fsm.Event(this.dataSaveEvent);
	}

	// if any of above action fails. fire failure event
	private void OnFailure(string err)
	{
		UnityEngine.Debug.Log("SaveUserDrafts::OnFailure " + err.ToString());
		Fsm.Event(this.failureEvent);
	}
}
