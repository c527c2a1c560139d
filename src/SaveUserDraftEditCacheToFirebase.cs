/*
 * Uploads a single draft held in the local edit cache to Firebase, using the same draft and
 * palette paths as SaveUserDraft but reading from disk instead of the editor. It loads
 * UserDraftEditCache and proceeds only when its userId matches this action's userId and it holds
 * exactly one draft, whose key becomes the draft id. It then loads the local UserPaletteCache and,
 * if that belongs to the same user, adds its palette counts, maxima and draft pixels to the same
 * update. The map goes out in one UpdateChildrenAsync call, answered asynchronously through
 * dataSaveEvent or failureEvent.
 */
using HutongGames.PlayMaker;
using Firebase.Auth;
using System;

using System.Collections;
using System.Collections.Generic;

using Firebase.Database;



[ActionCategory("Teltetra Firebase")]
public class SaveUserDraftEditCacheToFirebase : FsmStateAction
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

			UserDraftEditCache userDraftEditCache = new UserDraftEditCache();
			// Everything uploaded comes from what loadFromDisk reads into this object and from the
			// palette cache loaded below.
			userDraftEditCache.loadFromDisk();

			if (userDraftEditCache.userId.Equals(this.userId.Value))
			{
				// Zero drafts or more than one both fall to the failure branch below, so a cache
				// holding two drafts uploads nothing.
				if (userDraftEditCache.drafts.Count == 1)
				{
					UserDraftDict editCacheDict = userDraftEditCache.drafts[0];
					// With key "d1" and userId "u1" the layer paths become
					// user-drafts/u1/d1/layer0-base and so on.
					string draftId = editCacheDict.key;
					string layerBase = UserDraftDict.IntListToDelimitedString(editCacheDict.layerBase, ',');
					string layerOutline = UserDraftDict.IntListToDelimitedString(editCacheDict.layerOutline, ',');
					string layerEyes = UserDraftDict.IntListToDelimitedString(editCacheDict.layerEyes, ',');
					string layerMain = UserDraftDict.IntListToDelimitedString(editCacheDict.layerMain, ',');
					string layerShadow = UserDraftDict.IntListToDelimitedString(editCacheDict.layerShadow, ',');
					string layerPattern1 = UserDraftDict.IntListToDelimitedString(editCacheDict.layerPattern1, ',');
					string layerPattern2 = UserDraftDict.IntListToDelimitedString(editCacheDict.layerPattern2, ',');
					string layerPalette = UserDraftDict.StringListToDelimitedString(editCacheDict.layerPalette, ',');

					IDictionary<string, System.Object> dataValues = new Dictionary<string, System.Object>();
					dataValues["user-drafts/" + this.userId.Value + "/" + draftId + "/layer0-base"] = layerBase;
					dataValues["user-drafts/" + this.userId.Value + "/" + draftId + "/layer0-outline"] = layerOutline;
					dataValues["user-drafts/" + this.userId.Value + "/" + draftId + "/layer1-eyes"] = layerEyes;
					dataValues["user-drafts/" + this.userId.Value + "/" + draftId + "/layer1-main"] = layerMain;
					dataValues["user-drafts/" + this.userId.Value + "/" + draftId + "/layer1-shadow"] = layerShadow;
					dataValues["user-drafts/" + this.userId.Value + "/" + draftId + "/layer2-pattern1"] = layerPattern1;
					dataValues["user-drafts/" + this.userId.Value + "/" + draftId + "/layer2-pattern2"] = layerPattern2;
					dataValues["user-drafts/" + this.userId.Value + "/" + draftId + "/layer-palette"] = layerPalette;

					UserPaletteCache userPaletteCache = new UserPaletteCache();
					userPaletteCache.loadFromDisk();
					// restoreForCache is called right after loading, mirroring the prepareForCache
					// call made before saving in SaveUserPaletteToCache.
					userPaletteCache.restoreForCache();
					// A palette cache belonging to another user is skipped, but the draft itself
					// is still uploaded without palette entries.
					if (userPaletteCache.userId.Equals(this.userId.Value))
					{
						foreach(UserPaletteDict userPalette in userPaletteCache.palettes)
						{
							UnityEngine.Debug.Log("SaveUserDraftEditCacheToFirebase::saveGameData UserPaletteDict key:" + userPalette.key + ", count:" + userPalette.count);
							UnityEngine.Debug.Log("SaveUserDraftEditCacheToFirebase::saveGameData UserPaletteDict key:" + userPalette.key + ", max:" + userPalette.max);
							dataValues["/user-palettes/" + this.userId.Value + "/" + userPalette.key + "/count"] = userPalette.count;
							dataValues["/user-palettes/" + this.userId.Value + "/" + userPalette.key + "/max"] = userPalette.max;

							foreach(UserPaletteDraftPixels draftPixel in userPalette.draftPixels)
							{
								dataValues["/user-palettes/" + this.userId.Value + "/" + userPalette.key + "/drafts/" + draftPixel.draftKey + "/pixels"] = draftPixel.EncodeStr();
							}
						}
					}

					// All paths go in one multi-path update, so the draft layers and palette
					// entries are written together.
					FirebaseDatabase.DefaultInstance.RootReference.UpdateChildrenAsync(dataValues)
						.ContinueWith(task => MainThread.Run(() =>
						{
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
				else
				{
					// The log line for these two cases carries no reason text, unlike the
					// exception paths.
					this.OnFailure(string.Empty);
				}
			}
			else
			{
				this.OnFailure(string.Empty);
			}
		}
		catch (Exception exception)
		{
			this.OnFailure(exception.ToString());
		}
	}

	private void OnDataSaved()
	{
		UnityEngine.Debug.Log("SaveUserDraftEditCacheToFirebases::OnDataSaved");
		Fsm.Event(this.dataSaveEvent);
	}

	// if any of above action fails. fire failure event
	private void OnFailure(string err)
	{
		UnityEngine.Debug.Log("SaveUserDraftEditCacheToFirebases::OnFailure " + err.ToString());
		Fsm.Event(this.failureEvent);
	}
}
